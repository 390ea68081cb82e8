/*
 * Emits four fixed bytes followed by a jump through a table addressed from A2, where each core
 * type owns a 4-byte slot. The command registers itself and logs a debug line at the current VM
 * offset when it is built.
 */
using Assets.Scripts.Compiler;
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Used in codeblocks to represent a core operation of the engine
	/// </summary>
	class VM_Command_Core : VM_Command
	{
		public CoreTypes CoreType { get; }

		public VM_Command_Core(string codeblockName, int codeblockLine, CoreTypes coreType, DebugDatabase DebugInfo)
		{
			Compiler_Base.Instance.VM_Commands.Add(this);
			CoreType = coreType;
			DebugInfo.AddLine(codeblockName, codeblockLine, Compiler_Base.Instance.VM_Offset, $"Core operation'{coreType.ToString()}'");
		}

		public override int GetLength
		{
			get
			{
				var bytes = new List<byte>();
				GetBytes(bytes);
				return bytes.Count();
			}
		}

		public override void GetBytes(List<byte> output)
		{
			AddJump(output, CoreType);
		}

		/// <summary>
		/// This is static so the same sequence can be emitted from outside a command. Core type 3
		/// gives a JMP displacement of 12 from A2.
		/// </summary>
		public static void AddJump(List<byte> output, CoreTypes coretype)
		{
			output.AddByte(0x41);
			output.AddByte(0xfa);
			output.AddByte(0x00);
			output.AddByte(0x06);
			output.AddRange(M68K_CSharp.M68K.JMP(AddressRegisters.A2, (int)coretype * 4));
		}
	}
}
