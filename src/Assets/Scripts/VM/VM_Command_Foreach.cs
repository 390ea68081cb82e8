using Assets.Scripts.Compiler;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Used in codeblocks to store the return address for a tunnel
	/// </summary>
	public class VM_Command_Foreach : VM_Command
	{
		public int Destination;

		public override int GetLength => 4;

		public override void GetBytes(List<byte> output)
		{
			// Destination must be set before serialization. It is written as a 4-byte long.
			output.AddLong(Destination);
		}

		public VM_Command_Foreach()
		{
			Compiler_Base.Instance.VM_Commands.Add(this);
			// Unlike most commands, this one advances VM_Offset by its own 4 bytes.
			Compiler_Base.Instance.VM_Offset += GetLength;
		}
	}
}
