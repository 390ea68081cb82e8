/*
 * Maps a packed 68-byte record onto typed fields, decoding with FromByteArray and encoding with
 * ToByteArray at matching positions counted from offset. The order of fields in the bytes differs
 * from their declaration order: Slope is declared first but is stored after the four single-byte
 * fields. Named _Offset constants give the positions of the later fields, while literals give
 * those of the early fields and the Slope run, so both sets must be kept in step.
 */
using System;
using System.Collections.Generic;


namespace CaldaZa
{
	/// <summary>
	/// Layout: AssetBundle word at 0, four 1-byte fields at 2–5, sixteen 2-byte Slope entries at
	/// 6–37, Tag word at 38, then seven 4-byte fields from 40 to 67.
	/// </summary>
	public class Scorpion_BlockData : BlitzType
	{
		/// <summary>
		/// Sixteen entries, indexed 0–15 by the unrolled calls. Slope[i] lives at 6 + 2 × i, so
		/// Slope[15] sits at 36 and ends just before Tag_Offset 38.
		/// </summary>
		public BlitzWord[] Slope = new BlitzWord[16];
		public BlitzWord AssetBundle;
		public BlitzByte IsSolid;
		public BlitzByte IsSlope;
		public BlitzByte IsPlatform;
		public BlitzByte Flags;
		public BlitzWord Tag;
		public BlitzLong HitDivert;
		public BlitzLong PlayerDivert;
		public BlitzLong ColliderDivert;
		public BlitzLong OverlapDivert;
		public BlitzLong OnAnimationFrame;
		public BlitzLong Address;
		public BlitzLong MaskAddress;

		public const int AssetBundle_Offset = 0;
		public const int IsSolid_Offset = 2;
		public const int IsSlope_Offset = 3;
		public const int IsPlatform_Offset = 4;
		public const int Flags_Offset = 5;
		public const int Slope_Offset = 6;
		/// <summary>
		/// Equals Slope_Offset + 16 × 2 = 6 + 32, the first byte after the Slope array.
		/// </summary>
		public const int Tag_Offset = 38;
		public const int HitDivert_Offset = 40;
		public const int PlayerDivert_Offset = 44;
		public const int ColliderDivert_Offset = 48;
		public const int OverlapDivert_Offset = 52;
		public const int OnAnimationFrame_Offset = 56;
		public const int Address_Offset = 60;
		public const int MaskAddress_Offset = 64;
		/// <summary>
		/// MaskAddress starts at 64 and is 4 bytes wide, so the record ends at 68.
		/// </summary>
		public const int SizeOf = 68;

		/// <summary>
		/// Reads every field. The literal positions 2–5 and 6–36 repeat the IsSolid through Flags
		/// and Slope offsets declared above, so a change to those constants alone does not move the
		/// reads.
		/// </summary>
		public void FromByteArray(IList<byte> array, int offset)
		{
			AssetBundle.FromByteArray(array, offset);
			IsSolid.FromByteArray(array, 2 + offset);
			IsSlope.FromByteArray(array, 3 + offset);
			IsPlatform.FromByteArray(array, 4 + offset);
			Flags.FromByteArray(array, 5 + offset);
			Slope[0].FromByteArray(array, 6 + offset);
			Slope[1].FromByteArray(array, 8 + offset);
			Slope[2].FromByteArray(array, 10 + offset);
			Slope[3].FromByteArray(array, 12 + offset);
			Slope[4].FromByteArray(array, 14 + offset);
			Slope[5].FromByteArray(array, 16 + offset);
			Slope[6].FromByteArray(array, 18 + offset);
			Slope[7].FromByteArray(array, 20 + offset);
			Slope[8].FromByteArray(array, 22 + offset);
			Slope[9].FromByteArray(array, 24 + offset);
			Slope[10].FromByteArray(array, 26 + offset);
			Slope[11].FromByteArray(array, 28 + offset);
			Slope[12].FromByteArray(array, 30 + offset);
			Slope[13].FromByteArray(array, 32 + offset);
			Slope[14].FromByteArray(array, 34 + offset);
			Slope[15].FromByteArray(array, 36 + offset);
			Tag.FromByteArray(array, Tag_Offset + offset);
			HitDivert.FromByteArray(array, HitDivert_Offset + offset);
			PlayerDivert.FromByteArray(array, PlayerDivert_Offset + offset);
			ColliderDivert.FromByteArray(array, ColliderDivert_Offset + offset);
			OverlapDivert.FromByteArray(array, OverlapDivert_Offset + offset);
			OnAnimationFrame.FromByteArray(array, OnAnimationFrame_Offset + offset);
			Address.FromByteArray(array, Address_Offset + offset);
			MaskAddress.FromByteArray(array, MaskAddress_Offset + offset);
		}

		/// <summary>
		/// Writes the same positions FromByteArray reads. A change to the layout must be applied to
		/// both methods and to the constants.
		/// </summary>
		public void ToByteArray(IList<byte> array, int offset)
		{
			AssetBundle.ToByteArray(array, offset);
			IsSolid.ToByteArray(array, 2 + offset);
			IsSlope.ToByteArray(array, 3 + offset);
			IsPlatform.ToByteArray(array, 4 + offset);
			Flags.ToByteArray(array, 5 + offset);
			Slope[0].ToByteArray(array, 6 + offset);
			Slope[1].ToByteArray(array, 8 + offset);
			Slope[2].ToByteArray(array, 10 + offset);
			Slope[3].ToByteArray(array, 12 + offset);
			Slope[4].ToByteArray(array, 14 + offset);
			Slope[5].ToByteArray(array, 16 + offset);
			Slope[6].ToByteArray(array, 18 + offset);
			Slope[7].ToByteArray(array, 20 + offset);
			Slope[8].ToByteArray(array, 22 + offset);
			Slope[9].ToByteArray(array, 24 + offset);
			Slope[10].ToByteArray(array, 26 + offset);
			Slope[11].ToByteArray(array, 28 + offset);
			Slope[12].ToByteArray(array, 30 + offset);
			Slope[13].ToByteArray(array, 32 + offset);
			Slope[14].ToByteArray(array, 34 + offset);
			Slope[15].ToByteArray(array, 36 + offset);
			Tag.ToByteArray(array, Tag_Offset + offset);
			HitDivert.ToByteArray(array, HitDivert_Offset + offset);
			PlayerDivert.ToByteArray(array, PlayerDivert_Offset + offset);
			ColliderDivert.ToByteArray(array, ColliderDivert_Offset + offset);
			OverlapDivert.ToByteArray(array, OverlapDivert_Offset + offset);
			OnAnimationFrame.ToByteArray(array, OnAnimationFrame_Offset + offset);
			Address.ToByteArray(array, Address_Offset + offset);
			MaskAddress.ToByteArray(array, MaskAddress_Offset + offset);
		}
	}
}
