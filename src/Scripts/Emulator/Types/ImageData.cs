/*
 * Maps a packed 16-byte record of three 4-byte fields, a 2-byte Tag and two 1-byte fields.
 * FromByteArray decodes it and ToByteArray encodes it at matching positions counted from offset.
 */
using System;
using System.Collections.Generic;


namespace CaldaZa
{
	public class Scorpion_Animation : BlitzType
	{
		public BlitzLong FirstFrame;
		public BlitzLong EndTrigger;
		public BlitzLong LoopFrame;
		public BlitzWord Tag;
		public BlitzByte Flags;
		/// <summary>
		/// Stored in the single byte at 15, so it can hold only 256 distinct values.
		/// </summary>
		public BlitzByte TotalFrameCount;

		public const int FirstFrame_Offset = 0;
		public const int EndTrigger_Offset = 4;
		public const int LoopFrame_Offset = 8;
		public const int Tag_Offset = 12;
		public const int Flags_Offset = 14;
		public const int TotalFrameCount_Offset = 15;
		/// <summary>
		/// TotalFrameCount at 15 is the last byte, which makes the record 16 bytes.
		/// </summary>
		public const int SizeOf = 16;

		public void FromByteArray(IList<byte> array, int offset)
		{
			FirstFrame.FromByteArray(array, offset);
			EndTrigger.FromByteArray(array, 4 + offset);
			LoopFrame.FromByteArray(array, 8 + offset);
			Tag.FromByteArray(array, Tag_Offset + offset);
			Flags.FromByteArray(array, Flags_Offset + offset);
			TotalFrameCount.FromByteArray(array, TotalFrameCount_Offset + offset);
		}

		public void ToByteArray(IList<byte> array, int offset)
		{
			FirstFrame.ToByteArray(array, offset);
			EndTrigger.ToByteArray(array, 4 + offset);
			LoopFrame.ToByteArray(array, 8 + offset);
			Tag.ToByteArray(array, Tag_Offset + offset);
			Flags.ToByteArray(array, Flags_Offset + offset);
			TotalFrameCount.ToByteArray(array, TotalFrameCount_Offset + offset);
		}
	}
}
