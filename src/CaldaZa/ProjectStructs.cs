/*
 * Maps three fixed-size binary records onto classes whose fields are read from or written to a
 * byte list at a base offset chosen by the caller. Each field has a matching _Offset constant
 * giving its byte position within the record. SizeOf gives the total length, so a caller can step
 * through packed records by adding SizeOf to the offset. In each class, FromByteArray and
 * ToByteArray visit the same fields at the same positions, so the read and write layouts agree.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CaldaZa
{

	/// <summary>
	/// Twelve-byte layout: two longs at 0 and 4, a word at 8, and two padding bytes at 10 and 11
	/// that fill the record out to SizeOf.
	/// </summary>
	public class Scorpion_Project_JoyCommand : BlitzType
	{
		public BlitzLong OnPress;
		public const int OnPress_Offset = 0;
		public BlitzLong OnRelease;
		public const int OnRelease_Offset = 4;
		public BlitzWord ButtonState;
		public const int ButtonState_Offset = 8;
		public BlitzByte[] Padding = new BlitzByte[2];
		public const int Padding_Offset = 10;
		public const int SizeOf = 12;
		
		/// <summary>
		/// Offsets 4, 8 and 11 are written as literals equal to the constants, so a layout change
		/// must edit both the constants and these calls, here and in ToByteArray.
		/// </summary>
		public void FromByteArray(IList<byte> array, int offset)
		{
			OnPress.FromByteArray(array, offset);
			OnRelease.FromByteArray(array, 4 + offset);
			ButtonState.FromByteArray(array, 8 + offset);
			Padding[0].FromByteArray(array, Padding_Offset + offset);
			Padding[1].FromByteArray(array, 11 + offset);

		}
		public void ToByteArray(IList<byte> array, int offset)
		{
			OnPress.ToByteArray(array, offset);
			OnRelease.ToByteArray(array, 4 + offset);
			ButtonState.ToByteArray(array, 8 + offset);
			Padding[0].ToByteArray(array, Padding_Offset + offset);
			Padding[1].ToByteArray(array, 11 + offset);

		}
	}
	/// <summary>
	/// The offsets advance by four after each long, by two after each word and by one after each
	/// byte. OnType starts at 18, so the four trailing bytes sit at 22 to 25 and bring the total to
	/// 26.
	/// </summary>
	public class PrintableArea : BlitzType
	{
		public BlitzLong Address;
		public const int Address_Offset = 0;
		public BlitzWord X;
		public const int X_Offset = 4;
		public BlitzWord Y;
		public const int Y_Offset = 6;
		public BlitzWord Width;
		public const int Width_Offset = 8;
		public BlitzWord Height;
		public const int Height_Offset = 10;
		public BlitzWord Modifier;
		public const int Modifier_Offset = 12;
		public BlitzWord XDelta;
		public const int XDelta_Offset = 14;
		public BlitzWord YDelta;
		public const int YDelta_Offset = 16;
		public BlitzLong OnType;
		public const int OnType_Offset = 18;
		public BlitzByte CharacterWidth;
		public const int CharacterWidth_Offset = 22;
		public BlitzByte LineHeight;
		public const int LineHeight_Offset = 23;
		public BlitzByte AlignRight;
		public const int AlignRight_Offset = 24;
		public BlitzByte AlignBottom;
		public const int AlignBottom_Offset = 25;
		public const int SizeOf = 26;
		
		/// <summary>
		/// Fields are read at the same positions ToByteArray writes them, so adding a field means
		/// adding it to both methods.
		/// </summary>
		public void FromByteArray(IList<byte> array, int offset)
		{
			Address.FromByteArray(array, offset);
			X.FromByteArray(array, 4 + offset);
			Y.FromByteArray(array, 6 + offset);
			Width.FromByteArray(array, 8 + offset);
			Height.FromByteArray(array, Height_Offset + offset);
			Modifier.FromByteArray(array, Modifier_Offset + offset);
			XDelta.FromByteArray(array, XDelta_Offset + offset);
			YDelta.FromByteArray(array, YDelta_Offset + offset);
			OnType.FromByteArray(array, OnType_Offset + offset);
			CharacterWidth.FromByteArray(array, CharacterWidth_Offset + offset);
			LineHeight.FromByteArray(array, LineHeight_Offset + offset);
			AlignRight.FromByteArray(array, AlignRight_Offset + offset);
			AlignBottom.FromByteArray(array, AlignBottom_Offset + offset);

		}
		public void ToByteArray(IList<byte> array, int offset)
		{
			Address.ToByteArray(array, offset);
			X.ToByteArray(array, 4 + offset);
			Y.ToByteArray(array, 6 + offset);
			Width.ToByteArray(array, 8 + offset);
			Height.ToByteArray(array, Height_Offset + offset);
			Modifier.ToByteArray(array, Modifier_Offset + offset);
			XDelta.ToByteArray(array, XDelta_Offset + offset);
			YDelta.ToByteArray(array, YDelta_Offset + offset);
			OnType.ToByteArray(array, OnType_Offset + offset);
			CharacterWidth.ToByteArray(array, CharacterWidth_Offset + offset);
			LineHeight.ToByteArray(array, LineHeight_Offset + offset);
			AlignRight.ToByteArray(array, AlignRight_Offset + offset);
			AlignBottom.ToByteArray(array, AlignBottom_Offset + offset);

		}
	}
	/// <summary>
	/// One long followed by 224 longs: 4 + 224 × 4 = 900 bytes, which matches SizeOf.
	/// </summary>
	public class CharTable : BlitzType
	{
		public BlitzLong Offset;
		public const int Offset_Offset = 0;
		public BlitzLong[] Characters = new BlitzLong[224];
		public const int Characters_Offset = 4;
		public const int SizeOf = 900;
		
		/// <summary>
		/// Character i sits 4 + i × 4 bytes past the base offset. For a base of 100 and i = 10,
		/// that is byte 144.
		/// </summary>
		public void FromByteArray(IList<byte> array, int offset)
		{
			Offset.FromByteArray(array, offset);
			for (int index = 0; index < 224; index++)
			{
				Characters[index].FromByteArray(array, Characters_Offset + index * 4 + offset);
			}

		}
		/// <summary>
		/// The loop bound 224 must stay equal to the Characters array length and to the bound in
		/// FromByteArray.
		/// </summary>
		public void ToByteArray(IList<byte> array, int offset)
		{
			Offset.ToByteArray(array, offset);
			for (int index = 0; index < 224; index++)
			{
				Characters[index].ToByteArray(array, Characters_Offset + index * 4 + offset);
			}

		}
	}
}
