/*
 * Emits a subroutine return. Without a call stack this is a plain RTS. Otherwise the code first
 * compares the call-stack pointer, stored at an A1 offset, against the stack start. While the
 * pointer is above the start, it steps back 4 bytes, reads the saved address there and jumps to it
 * instead of returning.
 */
using Assets.Scripts.Compiler;
using M68K_CSharp;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Used in codeblocks to return to the end of the running codeblock.
	/// Different from a VM_Command_Divert.
	/// </summary>
	public class VM_Command_Return : VM_Command
	{
		/// <summary>
		/// These must equal the byte counts of the two emitted forms, since GetLength reports them
		/// without serializing. The branch displacement of 6 is tied to the same sequence.
		/// </summary>
		public const int FullLength = 26;
		public const int SmallLength = 2;

		bool ReturnFromStack;

		public VM_Command_Return(bool returnFromStack)
		{
			ReturnFromStack = returnFromStack;
			Compiler_Base.Instance.VM_Commands.Add(this);
		}

		public override int GetLength
		{
			get
			{
				if (!ReturnFromStack)
					return SmallLength;
				else
					return FullLength;
			}
		}

		public override void GetBytes(List<byte> output)
		{
			if (ReturnFromStack)
			{
				// if (StackPointer > ScriptOffset_Toggle) { ReturnFromStack; }
				output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_CallStackPointer, DataRegisters.D0));
				output.AddRange(M68K.CMP(Sizes.L, AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_CallStackStart, DataRegisters.D0));
				output.AddRange(M68K.B(ConditionCodes.GreaterThan, 6));
			}

			// Stack has not reached toggle, return as normal
			output.AddRange(M68K.RTS());

			if (ReturnFromStack)
			{
				//ReturnFromStack:
				output.AddRange(M68K.SUBQ(Sizes.L, 4, AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_CallStackPointer));
				output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_CallStackPointer, AddressRegisters.A3));
				output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, MoveModes.An_In, AddressRegisters.A3, MoveModes.An));
				output.AddRange(M68K.JMP(AddressRegisters.A3));
			}
		}
	}
}
