using Assets.Scripts.Compiler;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Used to clone codeblocks
	/// </summary>
	public class VM_Command_Marker : VM_Command
	{
		public string Codeblock { get; }
		public int Line { get; }
		public int Offset { get; }

		public VM_Command_Marker(string codeblock, int line)
		{
			Codeblock = codeblock;
			Line = line;
			Offset = Compiler_Base.Instance.VM_Offset;
			Compiler_Base.Instance.VM_Commands.Add(this);
		}

		/// <summary>
		/// Emits no bytes. It only checks its position.
		/// </summary>
		public override int GetLength => 0;

		/// <summary>
		/// If you're getting this exception then a command isn't used correctly and you're reverting 
		/// to the compiler's internal number of bytes
		/// </summary>
		/// <param name="output"></param>
		public override void GetBytes(List<byte> output)
		{
			// Output must hold the script from offset 0. A count differing from the VM_Offset
			// captured at construction means an earlier command wrote a different byte count than
			// the offset was advanced by.
			if (output.Count != Offset)
				throw new SimpleException($"Unknown compilation error, codeblock {Codeblock} line {Line}. Contact Scorpion Engine devs for support.");
		}
	}
}
