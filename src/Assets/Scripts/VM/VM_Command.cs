using System.Collections.Generic;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Base for every item in the compiler's command list. Each one appends to one shared output
	/// list, so GetLength must equal the number of bytes GetBytes adds.
	/// </summary>
	public abstract class VM_Command
	{
		/// <summary>
		/// Amount of bytes which will be added to the final vm script which this command adds
		/// </summary>
		public int Length => GetLength;
		/// <summary>
		/// Serializes the command into bytes ready to be added to a vm script
		/// </summary>
		/// <param name="output">List to add bytes into</param>
		public void Serialize(List<byte> output)
		{
			GetBytes(output);
		}

		/// <summary>
		/// Adds the bytes that represent this command into the output
		/// </summary>
		/// <param name="output">List to add bytes into</param>
		public abstract void GetBytes(List<byte> output);

		/// <summary>
		/// Amount of bytes which will be added to the final vm script which this command adds
		/// </summary>
		public abstract int GetLength { get; }

		/// <summary>
		/// Adds the bytes representing saved offsets that return to this command
		/// </summary>
		/// <param name="redirects">Bytes where this command's offset is saved</param>
		public virtual void AddRedirects(List<int> redirects) { }
	}
}
