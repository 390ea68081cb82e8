/*
 * Maps a fixed 3258-byte record onto typed fields and back. FromByteArray reads each field from a
 * byte list starting at a caller-given base offset, and ToByteArray writes each field to the same
 * positions. A field's position is its _Offset constant plus that base, so the constants and both
 * methods must stay in step. The three 360-entry tables come first, then the scalar fields, packed
 * with no gaps.
 */
namespace CaldaZa
{
	public class Scorpion_Project_Header_Shared : BlitzType
	{
		public BlitzQuick[] SinTable = new BlitzQuick[360];

		public BlitzQuick[] CosTable = new BlitzQuick[360];

		public BlitzByte[] RotationToLookDir = new BlitzByte[360];

		public BlitzLong MapMemorySize;

		public BlitzWord MaxActors;

		public BlitzWord MaxDormantActors;

		public BlitzWord XRes;

		public BlitzByte CDMusic;

		public BlitzByte Padding;

		public BlitzByte CommandCount1;

		public BlitzByte CommandCount2;

		public BlitzByte CommandCount3;

		public BlitzByte CommandCount4;

		public BlitzByte XFillSize;

		public BlitzByte YFillSize;

		/// <summary>
		/// Equals YFillSize_Offset 3257 plus its one byte.
		/// </summary>
		public const int SizeOf = 3258;

		public const int SinTable_Offset = 0;

		/// <summary>
		/// 1440 is 360 SinTable entries of 4 bytes each.
		/// </summary>
		public const int CosTable_Offset = 1440;

		/// <summary>
		/// 2880 is 1440 plus another 1440 bytes of CosTable entries.
		/// </summary>
		public const int RotationToLookDir_Offset = 2880;

		/// <summary>
		/// 3240 is 2880 plus 360 one-byte RotationToLookDir entries; this field spans 4 bytes, up
		/// to 3244.
		/// </summary>
		public const int MapMemorySize_Offset = 3240;

		public const int MaxActors_Offset = 3244;

		public const int MaxDormantActors_Offset = 3246;

		public const int XRes_Offset = 3248;

		public const int CDMusic_Offset = 3250;

		public const int Padding_Offset = 3251;

		public const int CommandCount1_Offset = 3252;

		public const int CommandCount2_Offset = 3253;

		public const int CommandCount3_Offset = 3254;

		public const int CommandCount4_Offset = 3255;

		public const int XFillSize_Offset = 3256;

		public const int YFillSize_Offset = 3257;

		public void FromByteArray(System.Collections.Generic.IList<byte> array, int offset)
		{
			for (int i = 0; i < 360; i++)
			{
				// With base offset 100, entry 10 is read from 0 + 10 * 4 + 100 = 140.
				SinTable[i].FromByteArray(array, SinTable_Offset + i * 4 + offset);
			}
			for (int i = 0; i < 360; i++)
			{
				CosTable[i].FromByteArray(array, CosTable_Offset + i * 4 + offset);
			}
			for (int i = 0; i < 360; i++)
			{
				RotationToLookDir[i].FromByteArray(array, RotationToLookDir_Offset + i + offset);
			}
			// The scalar fields use literal positions equal to their _Offset constants, so
			// changing a constant also means changing these literals here and in ToByteArray.
			MapMemorySize.FromByteArray(array, 3240 + offset);
			MaxActors.FromByteArray(array, 3244 + offset);
			MaxDormantActors.FromByteArray(array, 3246 + offset);
			XRes.FromByteArray(array, 3248 + offset);
			CDMusic.FromByteArray(array, 3250 + offset);
			Padding.FromByteArray(array, 3251 + offset);
			CommandCount1.FromByteArray(array, 3252 + offset);
			CommandCount2.FromByteArray(array, 3253 + offset);
			CommandCount3.FromByteArray(array, 3254 + offset);
			CommandCount4.FromByteArray(array, 3255 + offset);
			XFillSize.FromByteArray(array, 3256 + offset);
			YFillSize.FromByteArray(array, 3257 + offset);
		}

		/// <summary>
		/// Writes positions offset through offset + 3257, in the same layout FromByteArray reads.
		/// </summary>
		public void ToByteArray(System.Collections.Generic.IList<byte> array, int offset)
		{
			for (int i = 0; i < 360; i++)
			{
				SinTable[i].ToByteArray(array, SinTable_Offset + i * 4 + offset);
			}
			for (int i = 0; i < 360; i++)
			{
				CosTable[i].ToByteArray(array, CosTable_Offset + i * 4 + offset);
			}
			for (int i = 0; i < 360; i++)
			{
				RotationToLookDir[i].ToByteArray(array, RotationToLookDir_Offset + i + offset);
			}
			// These literals mirror the _Offset constants, just as in FromByteArray.
			MapMemorySize.ToByteArray(array, 3240 + offset);
			MaxActors.ToByteArray(array, 3244 + offset);
			MaxDormantActors.ToByteArray(array, 3246 + offset);
			XRes.ToByteArray(array, 3248 + offset);
			CDMusic.ToByteArray(array, 3250 + offset);
			Padding.ToByteArray(array, 3251 + offset);
			CommandCount1.ToByteArray(array, 3252 + offset);
			CommandCount2.ToByteArray(array, 3253 + offset);
			CommandCount3.ToByteArray(array, 3254 + offset);
			CommandCount4.ToByteArray(array, 3255 + offset);
			XFillSize.ToByteArray(array, 3256 + offset);
			YFillSize.ToByteArray(array, 3257 + offset);
		}
	}
}
