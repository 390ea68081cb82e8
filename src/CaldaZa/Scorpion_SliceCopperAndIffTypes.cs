using System.Collections.Generic;

namespace CaldaZa {
/// <summary>
/// Fields run to 0x5E (94): nine 4-byte rates from 0x12 end at 0x36, and nine more from 0x3A end at
/// 0x5E. Bytes 94..107 of SizeOf are not touched by these methods.
/// </summary>
public class Scorpion_ParallaxSlice : BlitzType {
	public BlitzWord SliceLine;
	public const int SliceLine_Offset = 0x00;
	public BlitzWord SliceLineOffset;
	public const int SliceLineOffset_Offset = 0x02;
	public BlitzByte IsForeground;
	public const int IsForeground_Offset = 0x04;
	public BlitzByte SliceType;
	public const int SliceType_Offset = 0x05;
	public BlitzQuick Offset;
	public const int Offset_Offset = 0x06;
	public BlitzLong MaxValue;
	public const int MaxValue_Offset = 0x0A;
	public BlitzWord Divisions;
	public const int Divisions_Offset = 0x0E;
	public BlitzWord VariableAddress;
	public const int VariableAddress_Offset = 0x10;
	public BlitzQuick[] ScrollRate = new BlitzQuick[9];
	public const int ScrollRate_Offset = 0x12;
	public BlitzQuick CloudOffset;
	public const int CloudOffset_Offset = 0x36;
	public BlitzQuick[] CloudAnimRate = new BlitzQuick[9];
	public const int CloudAnimRate_Offset = 0x3A;
	
	public const int SizeOf = 108;
	
	public void FromByteArray(IList<byte> array, int offset) {
		SliceLine.FromByteArray(array, SliceLine_Offset + offset);
		SliceLineOffset.FromByteArray(array, SliceLineOffset_Offset + offset);
		IsForeground.FromByteArray(array, IsForeground_Offset + offset);
		SliceType.FromByteArray(array, SliceType_Offset + offset);
		Offset.FromByteArray(array, Offset_Offset + offset);
		MaxValue.FromByteArray(array, MaxValue_Offset + offset);
		Divisions.FromByteArray(array, Divisions_Offset + offset);
		VariableAddress.FromByteArray(array, VariableAddress_Offset + offset);
		// Element i is at base + 4*i; for example, ScrollRate[8] is at 0x12 + 32 = 0x32.
		for (int i = 0; i < 9; i++)
			ScrollRate[i].FromByteArray(array, ScrollRate_Offset + i * 4 + offset);
		CloudOffset.FromByteArray(array, CloudOffset_Offset + offset);
		for (int i = 0; i < 9; i++)
			CloudAnimRate[i].FromByteArray(array, CloudAnimRate_Offset + i * 4 + offset);
	}
	
	public void ToByteArray(IList<byte> array, int offset) {
		SliceLine.ToByteArray(array, SliceLine_Offset + offset);
		SliceLineOffset.ToByteArray(array, SliceLineOffset_Offset + offset);
		IsForeground.ToByteArray(array, IsForeground_Offset + offset);
		SliceType.ToByteArray(array, SliceType_Offset + offset);
		Offset.ToByteArray(array, Offset_Offset + offset);
		MaxValue.ToByteArray(array, MaxValue_Offset + offset);
		Divisions.ToByteArray(array, Divisions_Offset + offset);
		VariableAddress.ToByteArray(array, VariableAddress_Offset + offset);
		for (int i = 0; i < 9; i++)
			ScrollRate[i].ToByteArray(array, ScrollRate_Offset + i * 4 + offset);
		CloudOffset.ToByteArray(array, CloudOffset_Offset + offset);
		for (int i = 0; i < 9; i++)
			CloudAnimRate[i].ToByteArray(array, CloudAnimRate_Offset + i * 4 + offset);
	}
}

/// <summary>
/// 4+1+1 = 6 bytes.
/// </summary>
public class Scorpion_BobSliceHeader : BlitzType {
	public BlitzLong BobSliceState;
	public const int BobSliceState_Offset = 0x00;
	public BlitzByte Interleaved;
	public const int Interleaved_Offset = 0x04;
	public BlitzByte BPDepth;
	public const int BPDepth_Offset = 0x05;
	
	public const int SizeOf = 6;
	
	public void FromByteArray(IList<byte> array, int offset) {
		BobSliceState.FromByteArray(array, BobSliceState_Offset + offset);
		Interleaved.FromByteArray(array, Interleaved_Offset + offset);
		BPDepth.FromByteArray(array, BPDepth_Offset + offset);
	}
	
	public void ToByteArray(IList<byte> array, int offset) {
		BobSliceState.ToByteArray(array, BobSliceState_Offset + offset);
		Interleaved.ToByteArray(array, Interleaved_Offset + offset);
		BPDepth.ToByteArray(array, BPDepth_Offset + offset);
	}
}

/// <summary>
/// Five words fill 0..9 and MaskAddr is a long at 10, for 14. MaskAddr is word-aligned but not
/// long-aligned.
/// </summary>
public class Scorpion_BobSlice : BlitzType {
	public BlitzWord BltSize;
	public const int BltSize_Offset = 0x00;
	public BlitzWord Height;
	public const int Height_Offset = 0x02;
	public BlitzWord FullHeight;
	public const int FullHeight_Offset = 0x04;
	public BlitzWord X;
	public const int X_Offset = 0x06;
	public BlitzWord Y;
	public const int Y_Offset = 0x08;
	public BlitzLong MaskAddr;
	public const int MaskAddr_Offset = 0x0A;
	
	public const int SizeOf = 14;
	
	public void FromByteArray(IList<byte> array, int offset) {
		BltSize.FromByteArray(array, BltSize_Offset + offset);
		Height.FromByteArray(array, Height_Offset + offset);
		FullHeight.FromByteArray(array, FullHeight_Offset + offset);
		X.FromByteArray(array, X_Offset + offset);
		Y.FromByteArray(array, Y_Offset + offset);
		MaskAddr.FromByteArray(array, MaskAddr_Offset + offset);
	}
	
	public void ToByteArray(IList<byte> array, int offset) {
		BltSize.ToByteArray(array, BltSize_Offset + offset);
		Height.ToByteArray(array, Height_Offset + offset);
		FullHeight.ToByteArray(array, FullHeight_Offset + offset);
		X.ToByteArray(array, X_Offset + offset);
		Y.ToByteArray(array, Y_Offset + offset);
		MaskAddr.ToByteArray(array, MaskAddr_Offset + offset);
	}
}

// 8SVX file start: FORM, size, 8SVX, VHDR chunk
public class SVXHeader : BlitzType {
	/// <summary>
	/// The size long at 4 is not mapped. Typ1 at 8 is the form type and Typ2 at 12 is the first
	/// chunk id.
	/// </summary>
	public BlitzLong Form;
	public const int Form_Offset = 0x00;
	public BlitzLong Typ1;
	public const int Typ1_Offset = 0x08;
	public BlitzLong Typ2;
	public const int Typ2_Offset = 0x0C;
	/// <summary>
	/// VHDR data starts at 0x14, so samples-per-second falls at 0x20 and compression at 0x23. The
	/// header ends after the 4-byte volume, at 40.
	/// </summary>
	public BlitzWord Frequency;
	public const int Frequency_Offset = 0x20;
	public BlitzByte Compression;
	public const int Compression_Offset = 0x23;
	
	public const int SizeOf = 40;
	
	/// <summary>
	/// Only this type gives offset a default of 0.
	/// </summary>
	public void FromByteArray(IList<byte> array, int offset = 0) {
		Form.FromByteArray(array, Form_Offset + offset);
		Typ1.FromByteArray(array, Typ1_Offset + offset);
		Typ2.FromByteArray(array, Typ2_Offset + offset);
		Frequency.FromByteArray(array, Frequency_Offset + offset);
		Compression.FromByteArray(array, Compression_Offset + offset);
	}
	
	public void ToByteArray(IList<byte> array, int offset) {
		Form.ToByteArray(array, Form_Offset + offset);
		Typ1.ToByteArray(array, Typ1_Offset + offset);
		Typ2.ToByteArray(array, Typ2_Offset + offset);
		Frequency.ToByteArray(array, Frequency_Offset + offset);
		Compression.ToByteArray(array, Compression_Offset + offset);
	}
}

// 8SVX BODY chunk header
public class SVXBody : BlitzType {
	/// <summary>
	/// The BODY id is at 0 and its chunk size at 4, making an 8-byte chunk header.
	/// </summary>
	public BlitzLong BodySamples;
	public const int BodySamples_Offset = 0x04;
	
	public const int SizeOf = 8;
	
	public void FromByteArray(IList<byte> array, int offset) {
		BodySamples.FromByteArray(array, BodySamples_Offset + offset);
	}
	
	public void ToByteArray(IList<byte> array, int offset) {
		BodySamples.ToByteArray(array, BodySamples_Offset + offset);
	}
}

// ILBM BMHD chunk with its id and size
public class ILBM_BMHDHeader : BlitzType {
	/// <summary>
	/// An 8-byte chunk header comes first, so width is at 8, height at 0x0A and plane count at
	/// 0x10. The 20 data bytes end at 28.
	/// </summary>
	public BlitzWord Width;
	public const int Width_Offset = 0x08;
	public BlitzWord Height;
	public const int Height_Offset = 0x0A;
	public BlitzByte BP;
	public const int BP_Offset = 0x10;
	
	public const int SizeOf = 28;
	
	public void FromByteArray(IList<byte> array, int offset) {
		Width.FromByteArray(array, Width_Offset + offset);
		Height.FromByteArray(array, Height_Offset + offset);
		BP.FromByteArray(array, BP_Offset + offset);
	}
	
	public void ToByteArray(IList<byte> array, int offset) {
		Width.ToByteArray(array, Width_Offset + offset);
		Height.ToByteArray(array, Height_Offset + offset);
		BP.ToByteArray(array, BP_Offset + offset);
	}
}

// Copper line types of Scorpion_MapBackground.CopperLineType
public enum ParallaxCopperLineMode {
	/// <summary>
	/// Members are pinned to the CopperType constants, so casting to int gives the stored value.
	/// </summary>
	Static = BlitzConstants.CopperType_RainbowOCS,
	Palette = BlitzConstants.CopperType_SpriteParallax,
	StaticPalette = BlitzConstants.CopperType_SpriteParallax_Slice,
	StaticPaletteLine = BlitzConstants.CopperType_SpriteParallax_SingleSlice,
	CloudPaletteLine = BlitzConstants.CopperType_CloudParallax,
	StaticCloudPaletteLine = BlitzConstants.CopperType_CloudParallax_Slice,
	StaticUnscaled = BlitzConstants.CopperType_Null,
	HorizonPaletteLine = BlitzConstants.CopperType_Horizon,
	StaticHorizonPaletteLine = BlitzConstants.CopperType_Horizon_Slice
}

public enum CopperFunctions {
	/// <summary>
	/// These alias copper types 7 and 0.
	/// </summary>
	CopyInstructionList = ParallaxCopperLineMode.StaticUnscaled,
	Color0 = ParallaxCopperLineMode.Static
}

public static class DynCopMacro {
	public enum Register {
		/// <summary>
		/// The offset of BPLCON3 in Amiga custom chip register space ($DFF106).
		/// </summary>
		BPLCON3 = 0x106
	}
}
}
