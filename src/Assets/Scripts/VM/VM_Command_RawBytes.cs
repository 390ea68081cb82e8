/*
 * Emits a given byte sequence verbatim and registers itself when built. Its length is counted from
 * the sequence on each call, so a lazy sequence is enumerated again every time.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Scorpion.Entities;

namespace Assets.Scripts.VM
{
	public class VM_Command_RawBytes : VM_Command
	{
		System.Collections.Generic.IEnumerable<byte> Bytes;

		public override int GetLength => Bytes.Count();

		public override void GetBytes(List<byte> output)
		{
			output.AddRange(Bytes);
		}

		public VM_Command_RawBytes(System.Collections.Generic.IEnumerable<byte> bytes)
		{
			Bytes = bytes;
			Compiler_Base.Instance.VM_Commands.Add(this);
		}
	}
}
