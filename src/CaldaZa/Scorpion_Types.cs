/*
 * Maps fixed-size binary records onto C# objects and back. Each class holds one Blitz field per
 * record member, a constant giving that member's byte position from the record start, and a SizeOf
 * constant equal to the record's total length. FromByteArray fills the fields by reading each
 * member at offset plus its position in a caller-supplied byte list, and ToByteArray writes them
 * back to the same positions, so the two methods of a class always use one layout. The spacing of
 * the offsets gives the widths: the next member starts two bytes after a BlitzWord, four after a
 * BlitzLong and one after a BlitzByte, so no two members share a byte. No method here interprets a
 * member's value or links one record to another.
 */
using System.Collections.Generic;

namespace CaldaZa {
// Scorpion Engine Graphics Types
public class Scorpion_ImageData_Subframe_Neo : BlitzType {
	/// <summary>
	/// Twelve-byte record of six BlitzWord members packed back to back from 0x00 to 0x0B, with no
	/// gaps.
	/// </summary>
	public BlitzWord SubframeIndex;
	public const int SubframeIndex_Offset = 0x00;
	public BlitzWord DeltaX;
	public const int DeltaX_Offset = 0x02;
	public BlitzWord DeltaY;
	public const int DeltaY_Offset = 0x04;
	public BlitzWord Width;
	public const int Width_Offset = 0x06;
	public BlitzWord SubframeBytes;
	public const int SubframeBytes_Offset = 0x08;
	public BlitzWord SCB3_Height;
	public const int SCB3_Height_Offset = 0x0A;
	
	/// <summary>
	/// The last member, SCB3_Height, starts at 0x0A and is two bytes long, so the record ends at
	/// 0x0B and SizeOf is 0x0A + 2 = 12.
	/// </summary>
	public const int SizeOf = 12;
	
	/// <summary>
	/// Reads every member at offset plus its position; for offset 24, DeltaY comes from bytes 28–29
	/// and SCB3_Height from 34–35. The list must hold indices offset through offset + 11. The
	/// literals 2, 4, 6 and 8 equal the matching _Offset constants, so moving a member means
	/// changing both the constant and this call.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		SubframeIndex.FromByteArray(array, offset);
		DeltaX.FromByteArray(array, 2 + offset);
		DeltaY.FromByteArray(array, 4 + offset);
		Width.FromByteArray(array, 6 + offset);
		SubframeBytes.FromByteArray(array, 8 + offset);
		SCB3_Height.FromByteArray(array, SCB3_Height_Offset + offset);
	}
	
	/// <summary>
	/// Writes each member at the same position FromByteArray reads it from, covering the twelve
	/// bytes that start at offset.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		SubframeIndex.ToByteArray(array, offset);
		DeltaX.ToByteArray(array, 2 + offset);
		DeltaY.ToByteArray(array, 4 + offset);
		Width.ToByteArray(array, 6 + offset);
		SubframeBytes.ToByteArray(array, 8 + offset);
		SCB3_Height.ToByteArray(array, SCB3_Height_Offset + offset);
	}
}

/// <summary>
/// Ten-byte record: four BlitzWord members at 0x00–0x07, followed by two single-byte members,
/// SubframeCount at 0x08 and Streamed at 0x09.
/// </summary>
public class Scorpion_ImageData_MD : BlitzType {
	public BlitzWord FullWidth;
	public const int FullWidth_Offset = 0x00;
	public BlitzWord FullHeight;
	public const int FullHeight_Offset = 0x02;
	public BlitzWord HandleX;
	public const int HandleX_Offset = 0x04;
	public BlitzWord HandleY;
	public const int HandleY_Offset = 0x06;
	public BlitzByte SubframeCount;
	public const int SubframeCount_Offset = 0x08;
	public BlitzByte Streamed;
	public const int Streamed_Offset = 0x09;
	
	/// <summary>
	/// Streamed, the last member, is one byte at 0x09, so SizeOf is 0x09 + 1 = 10. Because the
	/// final two members are BlitzByte, the record is ten bytes rather than twelve.
	/// </summary>
	public const int SizeOf = 10;
	
	/// <summary>
	/// Reads in ascending position order; for offset 0, HandleY comes from bytes 6–7, SubframeCount
	/// from byte 8 and Streamed from byte 9. The members' byte ranges don't overlap, so the order
	/// of these calls doesn't change the result.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		FullWidth.FromByteArray(array, offset);
		FullHeight.FromByteArray(array, 2 + offset);
		HandleX.FromByteArray(array, 4 + offset);
		HandleY.FromByteArray(array, 6 + offset);
		SubframeCount.FromByteArray(array, 8 + offset);
		Streamed.FromByteArray(array, 9 + offset);
	}
	
	/// <summary>
	/// Writes the members to the positions FromByteArray reads. A new member needs a call in both
	/// methods and a larger SizeOf.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		FullWidth.ToByteArray(array, offset);
		FullHeight.ToByteArray(array, 2 + offset);
		HandleX.ToByteArray(array, 4 + offset);
		HandleY.ToByteArray(array, 6 + offset);
		SubframeCount.ToByteArray(array, 8 + offset);
		Streamed.ToByteArray(array, 9 + offset);
	}
}

/// <summary>
/// Fourteen-byte record: five BlitzWord members at 0x00–0x09, then one BlitzLong, PatternOffset, at
/// 0x0A–0x0D.
/// </summary>
public class Scorpion_ImageData_Subframe_MD : BlitzType {
	public BlitzWord DeltaX;
	public const int DeltaX_Offset = 0x00;
	public BlitzWord DeltaY;
	public const int DeltaY_Offset = 0x02;
	public BlitzWord Pattern;
	public const int Pattern_Offset = 0x04;
	public BlitzWord Size;
	public const int Size_Offset = 0x06;
	public BlitzWord PatternCount;
	public const int PatternCount_Offset = 0x08;
	public BlitzLong PatternOffset;
	public const int PatternOffset_Offset = 0x0A;
	
	/// <summary>
	/// PatternOffset starts at 0x0A and is four bytes long, so SizeOf is 0x0A + 4 = 14. The long
	/// sits directly after the fifth word, so it starts on a two-byte boundary rather than a
	/// four-byte one.
	/// </summary>
	public const int SizeOf = 14;
	
	/// <summary>
	/// Reads each member at offset plus its position; for offset 14, the second record in a
	/// back-to-back run, Pattern comes from bytes 18–19 and PatternOffset from 24–27. PatternOffset
	/// is copied as a number only; this class reads no bytes at the place it names.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		DeltaX.FromByteArray(array, offset);
		DeltaY.FromByteArray(array, 2 + offset);
		Pattern.FromByteArray(array, 4 + offset);
		Size.FromByteArray(array, 6 + offset);
		PatternCount.FromByteArray(array, 8 + offset);
		PatternOffset.FromByteArray(array, PatternOffset_Offset + offset);
	}
	
	/// <summary>
	/// Writes the members back at the positions FromByteArray reads. Only the last call uses its
	/// named constant; the other calls use literals that must stay equal to their _Offset values.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		DeltaX.ToByteArray(array, offset);
		DeltaY.ToByteArray(array, 2 + offset);
		Pattern.ToByteArray(array, 4 + offset);
		Size.ToByteArray(array, 6 + offset);
		PatternCount.ToByteArray(array, 8 + offset);
		PatternOffset.ToByteArray(array, PatternOffset_Offset + offset);
	}
}

/// <summary>
/// Forty-four-byte record: four BlitzWord members at 0x00–0x07, four BlitzByte members at
/// 0x08–0x0B, two words at 0x0C–0x0F, three BlitzLong members at 0x10–0x1B, two words at 0x1C–0x1F
/// and three longs at 0x20–0x2B.
/// </summary>
public class Scorpion_ImageData : BlitzType {
	public BlitzWord FullHeight;
	public const int FullHeight_Offset = 0x00;
	public BlitzWord WidthM1;
	public const int WidthM1_Offset = 0x02;
	public BlitzWord HeightM1;
	public const int HeightM1_Offset = 0x04;
	public BlitzWord AssetBundle;
	public const int AssetBundle_Offset = 0x06;
	/// <summary>
	/// The four single-byte members Multiplexes, MaxSprite, OnlySprite and LineHeight fill
	/// 0x08–0x0B exactly. That puts HandleX at 0x0C, and every later BlitzLong then starts on a
	/// multiple of four.
	/// </summary>
	public BlitzByte Multiplexes;
	public const int Multiplexes_Offset = 0x08;
	public BlitzByte MaxSprite;
	public const int MaxSprite_Offset = 0x09;
	public BlitzByte OnlySprite;
	public const int OnlySprite_Offset = 0x0A;
	public BlitzByte LineHeight;
	public const int LineHeight_Offset = 0x0B;
	public BlitzWord HandleX;
	public const int HandleX_Offset = 0x0C;
	public BlitzWord HandleY;
	public const int HandleY_Offset = 0x0E;
	public BlitzLong GfxAddr;
	public const int GfxAddr_Offset = 0x10;
	public BlitzLong MaskAddr;
	public const int MaskAddr_Offset = 0x14;
	public BlitzLong FlashAddr;
	public const int FlashAddr_Offset = 0x18;
	public BlitzWord BltSize;
	public const int BltSize_Offset = 0x1C;
	public BlitzWord ScreenModulo;
	public const int ScreenModulo_Offset = 0x1E;
	public BlitzLong RenderType;
	public const int RenderType_Offset = 0x20;
	public BlitzLong SpriteInfo;
	public const int SpriteInfo_Offset = 0x24;
	public BlitzLong SpriteFlashInfo;
	public const int SpriteFlashInfo_Offset = 0x28;
	
	/// <summary>
	/// SpriteFlashInfo starts at 0x28 and is four bytes long, so the record ends at 0x2B and SizeOf
	/// is 0x28 + 4 = 44.
	/// </summary>
	public const int SizeOf = 44;
	
	/// <summary>
	/// Reads every member at offset plus its position; for offset 0x100, GfxAddr comes from
	/// 0x110–0x113, BltSize from 0x11C–0x11D and SpriteFlashInfo from 0x128–0x12B. From OnlySprite
	/// onward the positions come from the _Offset constants; the first six calls use literals equal
	/// to those constants.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		FullHeight.FromByteArray(array, offset);
		WidthM1.FromByteArray(array, 2 + offset);
		HeightM1.FromByteArray(array, 4 + offset);
		AssetBundle.FromByteArray(array, 6 + offset);
		Multiplexes.FromByteArray(array, 8 + offset);
		MaxSprite.FromByteArray(array, 9 + offset);
		OnlySprite.FromByteArray(array, OnlySprite_Offset + offset);
		LineHeight.FromByteArray(array, LineHeight_Offset + offset);
		HandleX.FromByteArray(array, HandleX_Offset + offset);
		HandleY.FromByteArray(array, HandleY_Offset + offset);
		// The six BlitzLong members are copied as four-byte values only; no other bytes of the
		// list are read for them.
		GfxAddr.FromByteArray(array, GfxAddr_Offset + offset);
		MaskAddr.FromByteArray(array, MaskAddr_Offset + offset);
		FlashAddr.FromByteArray(array, FlashAddr_Offset + offset);
		BltSize.FromByteArray(array, BltSize_Offset + offset);
		ScreenModulo.FromByteArray(array, ScreenModulo_Offset + offset);
		RenderType.FromByteArray(array, RenderType_Offset + offset);
		SpriteInfo.FromByteArray(array, SpriteInfo_Offset + offset);
		SpriteFlashInfo.FromByteArray(array, SpriteFlashInfo_Offset + offset);
	}
	
	/// <summary>
	/// Writes every member back at the position FromByteArray uses, covering bytes offset through
	/// offset + 43.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		FullHeight.ToByteArray(array, offset);
		WidthM1.ToByteArray(array, 2 + offset);
		HeightM1.ToByteArray(array, 4 + offset);
		AssetBundle.ToByteArray(array, 6 + offset);
		Multiplexes.ToByteArray(array, 8 + offset);
		MaxSprite.ToByteArray(array, 9 + offset);
		OnlySprite.ToByteArray(array, OnlySprite_Offset + offset);
		LineHeight.ToByteArray(array, LineHeight_Offset + offset);
		HandleX.ToByteArray(array, HandleX_Offset + offset);
		HandleY.ToByteArray(array, HandleY_Offset + offset);
		GfxAddr.ToByteArray(array, GfxAddr_Offset + offset);
		MaskAddr.ToByteArray(array, MaskAddr_Offset + offset);
		FlashAddr.ToByteArray(array, FlashAddr_Offset + offset);
		BltSize.ToByteArray(array, BltSize_Offset + offset);
		ScreenModulo.ToByteArray(array, ScreenModulo_Offset + offset);
		RenderType.ToByteArray(array, RenderType_Offset + offset);
		SpriteInfo.ToByteArray(array, SpriteInfo_Offset + offset);
		SpriteFlashInfo.ToByteArray(array, SpriteFlashInfo_Offset + offset);
	}
}

/// <summary>
/// Fourteen-byte record: a BlitzLong at 0x00, a BlitzWord at 0x04, two BlitzByte members at 0x06
/// and 0x07, then three words at 0x08–0x0D.
/// </summary>
public class Scorpion_SpriteInfo : BlitzType {
	public BlitzLong _data;
	public const int _data_Offset = 0x00;
	public BlitzWord _height;
	public const int _height_Offset = 0x04;
	public BlitzByte _channels;
	public const int _channels_Offset = 0x06;
	/// <summary>
	/// Padding is read and written like any other member rather than skipped, and its byte at 0x07
	/// makes _flags start at the even offset 0x08.
	/// </summary>
	public BlitzByte Padding;
	public const int Padding_Offset = 0x07;
	public BlitzWord _flags;
	public const int _flags_Offset = 0x08;
	public BlitzWord _nextoff;
	public const int _nextoff_Offset = 0x0A;
	public BlitzWord AssetBundle;
	public const int AssetBundle_Offset = 0x0C;
	
	/// <summary>
	/// AssetBundle, the last member, starts at 0x0C and is two bytes long, giving SizeOf 0x0C + 2 =
	/// 14.
	/// </summary>
	public const int SizeOf = 14;
	
	/// <summary>
	/// Reads each member at offset plus its position; for offset 28, _data comes from bytes 28–31,
	/// _channels from 34, Padding from 35 and AssetBundle from 40–41. _nextoff is copied as a
	/// number and not followed.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		_data.FromByteArray(array, offset);
		_height.FromByteArray(array, 4 + offset);
		_channels.FromByteArray(array, 6 + offset);
		Padding.FromByteArray(array, 7 + offset);
		_flags.FromByteArray(array, 8 + offset);
		_nextoff.FromByteArray(array, _nextoff_Offset + offset);
		AssetBundle.FromByteArray(array, AssetBundle_Offset + offset);
	}
	
	/// <summary>
	/// Writes the members to the positions FromByteArray reads. The last two calls use named
	/// constants; the first five use literals equal to them.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		_data.ToByteArray(array, offset);
		_height.ToByteArray(array, 4 + offset);
		_channels.ToByteArray(array, 6 + offset);
		Padding.ToByteArray(array, 7 + offset);
		_flags.ToByteArray(array, 8 + offset);
		_nextoff.ToByteArray(array, _nextoff_Offset + offset);
		AssetBundle.ToByteArray(array, AssetBundle_Offset + offset);
	}
}

/// <summary>
/// Sixteen-byte record: a BlitzLong at 0x00, two BlitzWord members at 0x04 and 0x06, and two longs
/// at 0x08 and 0x0C.
/// </summary>
public class Scorpion_AnimationFrame : BlitzType {
	public BlitzLong ImageData;
	public const int ImageData_Offset = 0x00;
	public BlitzWord Delay;
	public const int Delay_Offset = 0x04;
	/// <summary>
	/// IsLastFrame takes a full word. This class only moves it between the list and the field and
	/// never tests its value.
	/// </summary>
	public BlitzWord IsLastFrame;
	public const int IsLastFrame_Offset = 0x06;
	public BlitzLong FrameTrigger;
	public const int FrameTrigger_Offset = 0x08;
	public BlitzLong HurtBoxes;
	public const int HurtBoxes_Offset = 0x0C;
	
	/// <summary>
	/// HurtBoxes starts at 0x0C and is four bytes long, so SizeOf is 0x0C + 4 = 16. All three longs
	/// here begin on a multiple of four.
	/// </summary>
	public const int SizeOf = 16;
	
	/// <summary>
	/// Reads each member at offset plus its position; with offset 32, the third of three
	/// back-to-back frames, Delay comes from bytes 36–37 and HurtBoxes from 44–47.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		ImageData.FromByteArray(array, offset);
		Delay.FromByteArray(array, 4 + offset);
		IsLastFrame.FromByteArray(array, 6 + offset);
		FrameTrigger.FromByteArray(array, 8 + offset);
		HurtBoxes.FromByteArray(array, HurtBoxes_Offset + offset);
	}
	
	/// <summary>
	/// Writes the members at the same positions. The members' byte ranges don't overlap, so
	/// reordering these calls wouldn't change the bytes written.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		ImageData.ToByteArray(array, offset);
		Delay.ToByteArray(array, 4 + offset);
		IsLastFrame.ToByteArray(array, 6 + offset);
		FrameTrigger.ToByteArray(array, 8 + offset);
		HurtBoxes.ToByteArray(array, HurtBoxes_Offset + offset);
	}
}

/// <summary>
/// Sixteen-byte record: two BlitzLong members at 0x00 and 0x04, followed by four BlitzWord members
/// at 0x08–0x0F.
/// </summary>
public class Scorpion_TileAnim : BlitzType {
	public BlitzLong FirstFrame;
	public const int FirstFrame_Offset = 0x00;
	public BlitzLong CurrentFrame;
	public const int CurrentFrame_Offset = 0x04;
	public BlitzWord FrameDelay;
	public const int FrameDelay_Offset = 0x08;
	public BlitzWord FrameIndex;
	public const int FrameIndex_Offset = 0x0A;
	public BlitzWord LastFrameIndex;
	public const int LastFrameIndex_Offset = 0x0C;
	public BlitzWord FrameDirty;
	public const int FrameDirty_Offset = 0x0E;
	
	/// <summary>
	/// FrameDirty starts at 0x0E and is two bytes long, so SizeOf is 0x0E + 2 = 16. That matches
	/// Scorpion_AnimationFrame in length but not in layout.
	/// </summary>
	public const int SizeOf = 16;
	
	/// <summary>
	/// Reads each member at offset plus its position; for offset 16, FrameDelay comes from bytes
	/// 24–25 and FrameDirty from 30–31. This class only transfers values: it doesn't advance
	/// CurrentFrame, count down FrameDelay or compare FrameIndex with LastFrameIndex.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		FirstFrame.FromByteArray(array, offset);
		CurrentFrame.FromByteArray(array, 4 + offset);
		FrameDelay.FromByteArray(array, 8 + offset);
		FrameIndex.FromByteArray(array, FrameIndex_Offset + offset);
		LastFrameIndex.FromByteArray(array, LastFrameIndex_Offset + offset);
		FrameDirty.FromByteArray(array, FrameDirty_Offset + offset);
	}
	
	/// <summary>
	/// Writes each member at the position FromByteArray reads it from. The last three calls use the
	/// named constants.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		FirstFrame.ToByteArray(array, offset);
		CurrentFrame.ToByteArray(array, 4 + offset);
		FrameDelay.ToByteArray(array, 8 + offset);
		FrameIndex.ToByteArray(array, FrameIndex_Offset + offset);
		LastFrameIndex.ToByteArray(array, LastFrameIndex_Offset + offset);
		FrameDirty.ToByteArray(array, FrameDirty_Offset + offset);
	}
}

/// <summary>
/// Eight-byte record: one BlitzLong, Tile, at 0x00–0x03, then two BlitzWord members at 0x04 and
/// 0x06.
/// </summary>
public class Scorpion_TileAnimFrame : BlitzType {
	public BlitzLong Tile;
	public const int Tile_Offset = 0x00;
	public BlitzWord FrameDelay;
	public const int FrameDelay_Offset = 0x04;
	public BlitzWord AnimateProperties;
	public const int AnimateProperties_Offset = 0x06;
	
	/// <summary>
	/// AnimateProperties starts at 0x06 and is two bytes long, so SizeOf is 0x06 + 2 = 8.
	/// </summary>
	public const int SizeOf = 8;
	
	/// <summary>
	/// Reads the three members at offset, offset + 4 and offset + 6; for offset 40, the sixth
	/// record in a back-to-back run, Tile comes from bytes 40–43 and AnimateProperties from 46–47.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		Tile.FromByteArray(array, offset);
		FrameDelay.FromByteArray(array, 4 + offset);
		AnimateProperties.FromByteArray(array, 6 + offset);
	}
	
	/// <summary>
	/// Writes the same three members at the same positions, using literals that match the _Offset
	/// constants.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		Tile.ToByteArray(array, offset);
		FrameDelay.ToByteArray(array, 4 + offset);
		AnimateProperties.ToByteArray(array, 6 + offset);
	}
}

/// <summary>
/// Four-byte record of two BlitzWord members, VDPOffset at 0x00 and Tiles at 0x02. Tiles ends at
/// 0x03, so SizeOf is 0x02 + 2 = 4.
/// </summary>
public class Scorpion_TileAnim_MD : BlitzType {
	public BlitzWord VDPOffset;
	public const int VDPOffset_Offset = 0x00;
	public BlitzWord Tiles;
	public const int Tiles_Offset = 0x02;
	
	public const int SizeOf = 4;
	
	/// <summary>
	/// For offset 8, VDPOffset is read from bytes 8–9 and Tiles from bytes 10–11.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		VDPOffset.FromByteArray(array, offset);
		Tiles.FromByteArray(array, 2 + offset);
	}
	
	/// <summary>
	/// Writes both members back to the same four bytes FromByteArray reads.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		VDPOffset.ToByteArray(array, offset);
		Tiles.ToByteArray(array, 2 + offset);
	}
}

/// <summary>
/// The only record here with an array member: a BlitzWord at 0x00, two BlitzByte members at 0x02
/// and 0x03, then 128 BlitzByte elements, one byte each, starting at 0x04.
/// </summary>
public class Scorpion_TileAnimFrame_MD : BlitzType {
	public BlitzWord Delay;
	public const int Delay_Offset = 0x00;
	public BlitzByte TileData;
	public const int TileData_Offset = 0x02;
	public BlitzByte LastFrame;
	public const int LastFrame_Offset = 0x03;
	/// <summary>
	/// Element i of Pattern sits at Pattern_Offset + i, so Pattern[0] is at 0x04 and Pattern[127]
	/// is at 0x04 + 127 = 131.
	/// </summary>
	public const int Pattern_Offset = 0x04;
	/// <summary>
	/// The array gets 128 slots when the object is built, and the calls below use indices 0 through
	/// 127. If Pattern were replaced with a shorter array, those calls would throw
	/// IndexOutOfRangeException; slots past 127 would never be read or written.
	/// </summary>
	public BlitzByte[] Pattern = new BlitzByte[128];
	
	/// <summary>
	/// Adds the four header bytes (0x04 - 0x00) to the 128 pattern bytes, giving 132, so the last
	/// byte of the record is at offset + 131.
	/// </summary>
	public const int SizeOf = (0x04-0x00)+128;
	
	/// <summary>
	/// Reads the header, then each Pattern element i from offset + 4 + i, with one call per
	/// element. For offset 132, the second record in a back-to-back run, LastFrame comes from byte
	/// 135 and Pattern[127] from byte 263.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset) {
		Delay.FromByteArray(array, offset);
		TileData.FromByteArray(array, 2 + offset);
		LastFrame.FromByteArray(array, 3 + offset);
		// Pattern[0] is at offset + 4, directly after LastFrame, so there is no gap between the
		// header and the array.
		Pattern[0].FromByteArray(array, 4 + offset);
		Pattern[1].FromByteArray(array, 5 + offset);
		Pattern[2].FromByteArray(array, 6 + offset);
		Pattern[3].FromByteArray(array, 7 + offset);
		Pattern[4].FromByteArray(array, 8 + offset);
		Pattern[5].FromByteArray(array, 9 + offset);
		Pattern[6].FromByteArray(array, 10 + offset);
		Pattern[7].FromByteArray(array, 11 + offset);
		Pattern[8].FromByteArray(array, 12 + offset);
		Pattern[9].FromByteArray(array, 13 + offset);
		Pattern[10].FromByteArray(array, 14 + offset);
		Pattern[11].FromByteArray(array, 15 + offset);
		Pattern[12].FromByteArray(array, 16 + offset);
		Pattern[13].FromByteArray(array, 17 + offset);
		Pattern[14].FromByteArray(array, 18 + offset);
		Pattern[15].FromByteArray(array, 19 + offset);
		Pattern[16].FromByteArray(array, 20 + offset);
		Pattern[17].FromByteArray(array, 21 + offset);
		Pattern[18].FromByteArray(array, 22 + offset);
		Pattern[19].FromByteArray(array, 23 + offset);
		Pattern[20].FromByteArray(array, 24 + offset);
		Pattern[21].FromByteArray(array, 25 + offset);
		Pattern[22].FromByteArray(array, 26 + offset);
		Pattern[23].FromByteArray(array, 27 + offset);
		Pattern[24].FromByteArray(array, 28 + offset);
		Pattern[25].FromByteArray(array, 29 + offset);
		Pattern[26].FromByteArray(array, 30 + offset);
		Pattern[27].FromByteArray(array, 31 + offset);
		Pattern[28].FromByteArray(array, 32 + offset);
		Pattern[29].FromByteArray(array, 33 + offset);
		Pattern[30].FromByteArray(array, 34 + offset);
		Pattern[31].FromByteArray(array, 35 + offset);
		Pattern[32].FromByteArray(array, 36 + offset);
		Pattern[33].FromByteArray(array, 37 + offset);
		Pattern[34].FromByteArray(array, 38 + offset);
		Pattern[35].FromByteArray(array, 39 + offset);
		Pattern[36].FromByteArray(array, 40 + offset);
		Pattern[37].FromByteArray(array, 41 + offset);
		Pattern[38].FromByteArray(array, 42 + offset);
		Pattern[39].FromByteArray(array, 43 + offset);
		Pattern[40].FromByteArray(array, 44 + offset);
		Pattern[41].FromByteArray(array, 45 + offset);
		Pattern[42].FromByteArray(array, 46 + offset);
		Pattern[43].FromByteArray(array, 47 + offset);
		Pattern[44].FromByteArray(array, 48 + offset);
		Pattern[45].FromByteArray(array, 49 + offset);
		Pattern[46].FromByteArray(array, 50 + offset);
		Pattern[47].FromByteArray(array, 51 + offset);
		Pattern[48].FromByteArray(array, 52 + offset);
		Pattern[49].FromByteArray(array, 53 + offset);
		Pattern[50].FromByteArray(array, 54 + offset);
		Pattern[51].FromByteArray(array, 55 + offset);
		Pattern[52].FromByteArray(array, 56 + offset);
		Pattern[53].FromByteArray(array, 57 + offset);
		Pattern[54].FromByteArray(array, 58 + offset);
		Pattern[55].FromByteArray(array, 59 + offset);
		Pattern[56].FromByteArray(array, 60 + offset);
		Pattern[57].FromByteArray(array, 61 + offset);
		Pattern[58].FromByteArray(array, 62 + offset);
		Pattern[59].FromByteArray(array, 63 + offset);
		Pattern[60].FromByteArray(array, 64 + offset);
		Pattern[61].FromByteArray(array, 65 + offset);
		Pattern[62].FromByteArray(array, 66 + offset);
		// Halfway through the array: Pattern[63] is at offset + 67. On every line the literal is
		// the index plus 4.
		Pattern[63].FromByteArray(array, 67 + offset);
		Pattern[64].FromByteArray(array, 68 + offset);
		Pattern[65].FromByteArray(array, 69 + offset);
		Pattern[66].FromByteArray(array, 70 + offset);
		Pattern[67].FromByteArray(array, 71 + offset);
		Pattern[68].FromByteArray(array, 72 + offset);
		Pattern[69].FromByteArray(array, 73 + offset);
		Pattern[70].FromByteArray(array, 74 + offset);
		Pattern[71].FromByteArray(array, 75 + offset);
		Pattern[72].FromByteArray(array, 76 + offset);
		Pattern[73].FromByteArray(array, 77 + offset);
		Pattern[74].FromByteArray(array, 78 + offset);
		Pattern[75].FromByteArray(array, 79 + offset);
		Pattern[76].FromByteArray(array, 80 + offset);
		Pattern[77].FromByteArray(array, 81 + offset);
		Pattern[78].FromByteArray(array, 82 + offset);
		Pattern[79].FromByteArray(array, 83 + offset);
		Pattern[80].FromByteArray(array, 84 + offset);
		Pattern[81].FromByteArray(array, 85 + offset);
		Pattern[82].FromByteArray(array, 86 + offset);
		Pattern[83].FromByteArray(array, 87 + offset);
		Pattern[84].FromByteArray(array, 88 + offset);
		Pattern[85].FromByteArray(array, 89 + offset);
		Pattern[86].FromByteArray(array, 90 + offset);
		Pattern[87].FromByteArray(array, 91 + offset);
		Pattern[88].FromByteArray(array, 92 + offset);
		Pattern[89].FromByteArray(array, 93 + offset);
		Pattern[90].FromByteArray(array, 94 + offset);
		Pattern[91].FromByteArray(array, 95 + offset);
		Pattern[92].FromByteArray(array, 96 + offset);
		Pattern[93].FromByteArray(array, 97 + offset);
		Pattern[94].FromByteArray(array, 98 + offset);
		Pattern[95].FromByteArray(array, 99 + offset);
		Pattern[96].FromByteArray(array, 100 + offset);
		Pattern[97].FromByteArray(array, 101 + offset);
		Pattern[98].FromByteArray(array, 102 + offset);
		Pattern[99].FromByteArray(array, 103 + offset);
		Pattern[100].FromByteArray(array, 104 + offset);
		Pattern[101].FromByteArray(array, 105 + offset);
		Pattern[102].FromByteArray(array, 106 + offset);
		Pattern[103].FromByteArray(array, 107 + offset);
		Pattern[104].FromByteArray(array, 108 + offset);
		Pattern[105].FromByteArray(array, 109 + offset);
		Pattern[106].FromByteArray(array, 110 + offset);
		Pattern[107].FromByteArray(array, 111 + offset);
		Pattern[108].FromByteArray(array, 112 + offset);
		Pattern[109].FromByteArray(array, 113 + offset);
		Pattern[110].FromByteArray(array, 114 + offset);
		Pattern[111].FromByteArray(array, 115 + offset);
		Pattern[112].FromByteArray(array, 116 + offset);
		Pattern[113].FromByteArray(array, 117 + offset);
		Pattern[114].FromByteArray(array, 118 + offset);
		Pattern[115].FromByteArray(array, 119 + offset);
		Pattern[116].FromByteArray(array, 120 + offset);
		Pattern[117].FromByteArray(array, 121 + offset);
		Pattern[118].FromByteArray(array, 122 + offset);
		Pattern[119].FromByteArray(array, 123 + offset);
		Pattern[120].FromByteArray(array, 124 + offset);
		Pattern[121].FromByteArray(array, 125 + offset);
		Pattern[122].FromByteArray(array, 126 + offset);
		Pattern[123].FromByteArray(array, 127 + offset);
		Pattern[124].FromByteArray(array, 128 + offset);
		Pattern[125].FromByteArray(array, 129 + offset);
		Pattern[126].FromByteArray(array, 130 + offset);
		// Pattern[127] at offset + 131 is the final byte of the record, SizeOf - 1.
		Pattern[127].FromByteArray(array, 131 + offset);
	}
	
	/// <summary>
	/// Writes the header and then every Pattern element at offset + 4 + i, the same positions
	/// FromByteArray reads, so all 132 bytes of the record are written.
	/// </summary>
	public void ToByteArray(IList<byte> array, int offset) {
		Delay.ToByteArray(array, offset);
		TileData.ToByteArray(array, 2 + offset);
		LastFrame.ToByteArray(array, 3 + offset);
		Pattern[0].ToByteArray(array, 4 + offset);
		Pattern[1].ToByteArray(array, 5 + offset);
		Pattern[2].ToByteArray(array, 6 + offset);
		Pattern[3].ToByteArray(array, 7 + offset);
		Pattern[4].ToByteArray(array, 8 + offset);
		Pattern[5].ToByteArray(array, 9 + offset);
		Pattern[6].ToByteArray(array, 10 + offset);
		Pattern[7].ToByteArray(array, 11 + offset);
		Pattern[8].ToByteArray(array, 12 + offset);
		Pattern[9].ToByteArray(array, 13 + offset);
		Pattern[10].ToByteArray(array, 14 + offset);
		Pattern[11].ToByteArray(array, 15 + offset);
		Pattern[12].ToByteArray(array, 16 + offset);
		Pattern[13].ToByteArray(array, 17 + offset);
		Pattern[14].ToByteArray(array, 18 + offset);
		Pattern[15].ToByteArray(array, 19 + offset);
		Pattern[16].ToByteArray(array, 20 + offset);
		Pattern[17].ToByteArray(array, 21 + offset);
		Pattern[18].ToByteArray(array, 22 + offset);
		Pattern[19].ToByteArray(array, 23 + offset);
		Pattern[20].ToByteArray(array, 24 + offset);
		Pattern[21].ToByteArray(array, 25 + offset);
		Pattern[22].ToByteArray(array, 26 + offset);
		Pattern[23].ToByteArray(array, 27 + offset);
		Pattern[24].ToByteArray(array, 28 + offset);
		Pattern[25].ToByteArray(array, 29 + offset);
		Pattern[26].ToByteArray(array, 30 + offset);
		Pattern[27].ToByteArray(array, 31 + offset);
		Pattern[28].ToByteArray(array, 32 + offset);
		Pattern[29].ToByteArray(array, 33 + offset);
		Pattern[30].ToByteArray(array, 34 + offset);
		Pattern[31].ToByteArray(array, 35 + offset);
		Pattern[32].ToByteArray(array, 36 + offset);
		Pattern[33].ToByteArray(array, 37 + offset);
		Pattern[34].ToByteArray(array, 38 + offset);
		Pattern[35].ToByteArray(array, 39 + offset);
		Pattern[36].ToByteArray(array, 40 + offset);
		Pattern[37].ToByteArray(array, 41 + offset);
		Pattern[38].ToByteArray(array, 42 + offset);
		Pattern[39].ToByteArray(array, 43 + offset);
		Pattern[40].ToByteArray(array, 44 + offset);
		Pattern[41].ToByteArray(array, 45 + offset);
		Pattern[42].ToByteArray(array, 46 + offset);
		Pattern[43].ToByteArray(array, 47 + offset);
		Pattern[44].ToByteArray(array, 48 + offset);
		Pattern[45].ToByteArray(array, 49 + offset);
		Pattern[46].ToByteArray(array, 50 + offset);
		Pattern[47].ToByteArray(array, 51 + offset);
		Pattern[48].ToByteArray(array, 52 + offset);
		Pattern[49].ToByteArray(array, 53 + offset);
		Pattern[50].ToByteArray(array, 54 + offset);
		Pattern[51].ToByteArray(array, 55 + offset);
		Pattern[52].ToByteArray(array, 56 + offset);
		Pattern[53].ToByteArray(array, 57 + offset);
		Pattern[54].ToByteArray(array, 58 + offset);
		Pattern[55].ToByteArray(array, 59 + offset);
		Pattern[56].ToByteArray(array, 60 + offset);
		Pattern[57].ToByteArray(array, 61 + offset);
		Pattern[58].ToByteArray(array, 62 + offset);
		Pattern[59].ToByteArray(array, 63 + offset);
		Pattern[60].ToByteArray(array, 64 + offset);
		Pattern[61].ToByteArray(array, 65 + offset);
		Pattern[62].ToByteArray(array, 66 + offset);
		Pattern[63].ToByteArray(array, 67 + offset);
		Pattern[64].ToByteArray(array, 68 + offset);
		Pattern[65].ToByteArray(array, 69 + offset);
		Pattern[66].ToByteArray(array, 70 + offset);
		Pattern[67].ToByteArray(array, 71 + offset);
		Pattern[68].ToByteArray(array, 72 + offset);
		Pattern[69].ToByteArray(array, 73 + offset);
		Pattern[70].ToByteArray(array, 74 + offset);
		Pattern[71].ToByteArray(array, 75 + offset);
		Pattern[72].ToByteArray(array, 76 + offset);
		Pattern[73].ToByteArray(array, 77 + offset);
		Pattern[74].ToByteArray(array, 78 + offset);
		Pattern[75].ToByteArray(array, 79 + offset);
		Pattern[76].ToByteArray(array, 80 + offset);
		Pattern[77].ToByteArray(array, 81 + offset);
		Pattern[78].ToByteArray(array, 82 + offset);
		Pattern[79].ToByteArray(array, 83 + offset);
		Pattern[80].ToByteArray(array, 84 + offset);
		Pattern[81].ToByteArray(array, 85 + offset);
		Pattern[82].ToByteArray(array, 86 + offset);
		Pattern[83].ToByteArray(array, 87 + offset);
		Pattern[84].ToByteArray(array, 88 + offset);
		Pattern[85].ToByteArray(array, 89 + offset);
		Pattern[86].ToByteArray(array, 90 + offset);
		Pattern[87].ToByteArray(array, 91 + offset);
		Pattern[88].ToByteArray(array, 92 + offset);
		Pattern[89].ToByteArray(array, 93 + offset);
		Pattern[90].ToByteArray(array, 94 + offset);
		Pattern[91].ToByteArray(array, 95 + offset);
		Pattern[92].ToByteArray(array, 96 + offset);
		Pattern[93].ToByteArray(array, 97 + offset);
		Pattern[94].ToByteArray(array, 98 + offset);
		Pattern[95].ToByteArray(array, 99 + offset);
		Pattern[96].ToByteArray(array, 100 + offset);
		Pattern[97].ToByteArray(array, 101 + offset);
		Pattern[98].ToByteArray(array, 102 + offset);
		Pattern[99].ToByteArray(array, 103 + offset);
		Pattern[100].ToByteArray(array, 104 + offset);
		Pattern[101].ToByteArray(array, 105 + offset);
		Pattern[102].ToByteArray(array, 106 + offset);
		Pattern[103].ToByteArray(array, 107 + offset);
		Pattern[104].ToByteArray(array, 108 + offset);
		Pattern[105].ToByteArray(array, 109 + offset);
		Pattern[106].ToByteArray(array, 110 + offset);
		Pattern[107].ToByteArray(array, 111 + offset);
		Pattern[108].ToByteArray(array, 112 + offset);
		Pattern[109].ToByteArray(array, 113 + offset);
		Pattern[110].ToByteArray(array, 114 + offset);
		Pattern[111].ToByteArray(array, 115 + offset);
		Pattern[112].ToByteArray(array, 116 + offset);
		Pattern[113].ToByteArray(array, 117 + offset);
		Pattern[114].ToByteArray(array, 118 + offset);
		Pattern[115].ToByteArray(array, 119 + offset);
		Pattern[116].ToByteArray(array, 120 + offset);
		Pattern[117].ToByteArray(array, 121 + offset);
		Pattern[118].ToByteArray(array, 122 + offset);
		Pattern[119].ToByteArray(array, 123 + offset);
		Pattern[120].ToByteArray(array, 124 + offset);
		Pattern[121].ToByteArray(array, 125 + offset);
		Pattern[122].ToByteArray(array, 126 + offset);
		Pattern[123].ToByteArray(array, 127 + offset);
		Pattern[124].ToByteArray(array, 128 + offset);
		Pattern[125].ToByteArray(array, 129 + offset);
		Pattern[126].ToByteArray(array, 130 + offset);
		// The last write lands on offset + 131, the final byte covered by SizeOf.
		Pattern[127].ToByteArray(array, 131 + offset);
	}
}
}
