using Assets.Scripts.Compiler;
using M68K_CSharp;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Used in codeblocks to represent a jump to another location
	/// ex. GOTO, GOSUB etc.
	/// </summary>
	public class VM_Command_Divert : VM_Command
	{
		/// <summary>
		/// GetLength always returns this, whichever form GetBytes emits, so both the
		/// branch-plus-NOP form and the JMP form must produce 6 bytes.
		/// </summary>
		internal const int LENGTH = 6;

		private bool IsTunnel;

		private int ThisAddress;
		public string Destination;
		public int? DestinationAddress;
		private DebugDatabaseLineData DebugLine;

		public VM_Command_Divert(string destination, DebugDatabaseLineData lineData, bool isTunnel, int? destinationAddress = null)
		{
			IsTunnel = isTunnel;
			// Skips the 2-byte command group, so branch offsets and redirects refer to the address
			// after it.
			ThisAddress = Compiler_Base.Instance.VM_Offset + 2; // 2 byte command group
			if (!string.IsNullOrWhiteSpace(destination))
				Destination = destination.TrimToLowerInvariant();

			if (destinationAddress.HasValue)
				DestinationAddress = destinationAddress;

			DebugLine = lineData;
			ResetDebugLine();

			Compiler_Base.Instance.VM_Commands.Add(this);
		}

		public void ResetDebugLine()
		{
			var type = !IsTunnel ? "GOTO" : "GOSUB TO";
			// Falls back to "Error" when there is neither a name nor an address. An address, if
			// present, replaces the name and is printed as 8 digits.
			var destination = Destination ?? "Error";
			if (DestinationAddress.HasValue)
				destination = $"{DestinationAddress.Value:D8}";
			DebugLine.Description = $"{type} '{destination.ToUpperInvariant()}'";
		}

		public override void AddRedirects(List<int> redirects)
		{
			// Only far diverts record their position. Close ones use a relative branch.
			if (IsClose)
				return;

			redirects.Add(ThisAddress);
		}

		/// <summary>
		/// Length is known at any point and takes into account whether it's near or far
		/// </summary>
		public override int GetLength => LENGTH;
		/// <summary>
		/// If the offset is at least -32768 and the absolute destination is at most 32767 then it is close enough to use a branch
		/// </summary>
		public bool IsClose => AbsoluteDestinationOffset >= -0x8000 && AbsoluteDestination <= 0x7FFF;
		public int AbsoluteDestinationOffset => AbsoluteDestination - ThisAddress;
		public int AbsoluteDestination
		{
			get
			{
				if (DestinationAddress != null)
					return DestinationAddress.Value;

				// The label is resolved when the length or bytes are requested, not at
				// construction, using the trimmed lowercase name.
				return VM_Label.TryGetOffset(Destination, "Goto/Gosub in code");
			}
		}

		public override void GetBytes(List<byte> output)
		{
			if (IsClose)
			{
				// The offset is passed plus 2. For example, destination 0x120 from ThisAddress
				// 0x100 gives 0x22.
				output.AddRange(M68K_CSharp.M68K.B(ConditionCodes.True, AbsoluteDestinationOffset+2));
				output.AddRange(M68K_CSharp.M68K.NOP());
				return;
			}
			output.AddRange(M68K_CSharp.M68K.JMP(AbsoluteDestination));
		}
	}
}
