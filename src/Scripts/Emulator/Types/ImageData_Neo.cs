/*
 * Maps a packed 10-byte record of five consecutive 2-byte words. FromByteArray reads it and
 * ToByteArray writes it at offset, offset + 2, and so on up to offset + 8.
 */
using System.Collections.Generic;


namespace CaldaZa
{
	public class Scorpion_ImageData_Neo : BlitzType
	{
		public BlitzWord FullWidth;
		public BlitzWord FullHeight;
		public BlitzWord HandleX;
		public BlitzWord HandleY;
		public BlitzWord SubframeCount;

		public const int FullWidth_Offset = 0;
		public const int FullHeight_Offset = 2;
		public const int HandleX_Offset = 4;
		public const int HandleY_Offset = 6;
		public const int SubframeCount_Offset = 8;
		/// <summary>
		/// Five words of 2 bytes each give 10, so callers need at least offset + 10 bytes in the
		/// list.
		/// </summary>
		public const int SizeOf = 10;

		public void FromByteArray(IList<byte> array, int offset)
		{
			FullWidth.FromByteArray(array, offset);
			FullHeight.FromByteArray(array, 2 + offset);
			HandleX.FromByteArray(array, 4 + offset);
			HandleY.FromByteArray(array, 6 + offset);
			SubframeCount.FromByteArray(array, 8 + offset);
		}

		public void ToByteArray(IList<byte> array, int offset)
		{
			FullWidth.ToByteArray(array, offset);
			FullHeight.ToByteArray(array, 2 + offset);
			HandleX.ToByteArray(array, 4 + offset);
			HandleY.ToByteArray(array, 6 + offset);
			SubframeCount.ToByteArray(array, 8 + offset);
		}
	}
}
