/*
 * Maps a packed 18-byte record of three words followed by three longs. FromByteArray reads it and
 * ToByteArray writes it at the same positions relative to offset.
 */
using System.Collections.Generic;


namespace CaldaZa
{
	public class Scorpion_CartridgeBank : BlitzType
	{
		public BlitzWord BankType;
		public BlitzWord BankId;
		public BlitzWord CrunchType;
		public BlitzLong OffsetInDisk;
		public BlitzLong SizeOnDisk;
		public BlitzLong SizeInMemory;

		public const int BankType_Offset = 0;
		public const int BankId_Offset = 2;
		public const int CrunchType_Offset = 4;
		/// <summary>
		/// The longs start at 6, 10 and 14. These are 2-byte rather than 4-byte boundaries, because
		/// no padding follows the three 2-byte words.
		/// </summary>
		public const int OffsetInDisk_Offset = 6;
		public const int SizeOnDisk_Offset = 10;
		public const int SizeInMemory_Offset = 14;
		/// <summary>
		/// SizeInMemory at 14 plus 4 bytes gives 18.
		/// </summary>
		public const int SizeOf = 18;

		public void FromByteArray(IList<byte> array, int offset)
		{
			BankType.FromByteArray(array, offset);
			BankId.FromByteArray(array, 2 + offset);
			CrunchType.FromByteArray(array, 4 + offset);
			OffsetInDisk.FromByteArray(array, 6 + offset);
			SizeOnDisk.FromByteArray(array, SizeOnDisk_Offset + offset);
			SizeInMemory.FromByteArray(array, SizeInMemory_Offset + offset);
		}

		public void ToByteArray(IList<byte> array, int offset)
		{
			BankType.ToByteArray(array, offset);
			BankId.ToByteArray(array, 2 + offset);
			CrunchType.ToByteArray(array, 4 + offset);
			OffsetInDisk.ToByteArray(array, 6 + offset);
			SizeOnDisk.ToByteArray(array, SizeOnDisk_Offset + offset);
			SizeInMemory.ToByteArray(array, SizeInMemory_Offset + offset);
		}
	}
}
