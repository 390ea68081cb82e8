using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Compiler;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Used to add an arbitrary string of bytes to the output
	/// </summary>
	public class VM_Command_RawString : VM_Command
	{
		public List<byte> bytes;

		public VM_Command_RawString(string codeblockName, int codeblockLine, string s, DebugDatabase DebugInfo)
		{
			// Zero-terminated, then padded to even length. For example, "AB" becomes 3 bytes then
			// 4, and "ABC" becomes 4.
			bytes = new List<byte>(Encoding.ASCII.GetBytes(s));
			bytes.Add(0);
			if (bytes.Count % 2 == 1)
				bytes.Add(0); // word pad
			Compiler_Base.Instance.VM_Commands.Add(this);
			// The debug line uses the current VM_Offset. This constructor never advances it.
			DebugInfo.AddLine(codeblockName, codeblockLine, Compiler_Base.Instance.VM_Offset, $"Raw string '{s}'");
		}

		public override int GetLength => bytes.Count;
		public override void GetBytes(List<byte> output)
		{
			output.AddRange(bytes);
		}
	}
}
