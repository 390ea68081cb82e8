/*
 * Maps one fixed-size binary record of 3290 bytes to typed fields and back. A shared header
 * section sits at the start, and this type's own word, long and byte fields follow it. Each field
 * has a constant giving its byte position from the record's start. FromByteArray fills the fields
 * from a byte list, and ToByteArray writes them into one. Both methods add the caller's offset to
 * every constant, so the record can sit anywhere inside a larger buffer.
 */
using System.Collections.Generic;

namespace CaldaZa {
public class Scorpion_Project_Header_MD : BlitzType {
        /// <summary>
        /// The shared section is read and written at the record's start. The first field of this
        /// type begins at 3258, so the shared part fills bytes 0 through 3257.
        /// </summary>
        public Scorpion_Project_Header_Shared Base = new Scorpion_Project_Header_Shared();
        public const int Base_Offset = 0;
        public BlitzWord MaxPatterns;
        /// <summary>
        /// Word fields are spaced 2 bytes apart, for example MaxPatterns at 3258 and PatternCount
        /// at 3260.
        /// </summary>
        public const int MaxPatterns_Offset = 3258;
        public BlitzWord PatternCount;
        public const int PatternCount_Offset = 3260;
        public BlitzLong FixWindowNameTable;
        /// <summary>
        /// Long fields take 4 bytes each: 3262, 3266 and 3270, with BottomLeft following at 3274.
        /// </summary>
        public const int FixWindowNameTable_Offset = 3262;
        public BlitzLong ForegroundNameTable;
        public const int ForegroundNameTable_Offset = 3266;
        public BlitzLong BackgroundNameTable;
        public const int BackgroundNameTable_Offset = 3270;
        public BlitzWord BottomLeft;
        public const int BottomLeft_Offset = 3274;
        public BlitzWord BottomRight;
        public const int BottomRight_Offset = 3276;
        public BlitzWord CellSize;
        public const int CellSize_Offset = 3278;
        public BlitzWord XMask;
        public const int XMask_Offset = 3280;
        public BlitzWord ParallaxTilesX;
        public const int ParallaxTilesX_Offset = 3282;
        public BlitzWord ParallaxTilesY;
        public const int ParallaxTilesY_Offset = 3284;
        public BlitzWord YMask;
        public const int YMask_Offset = 3286;
        public BlitzByte YShift;
        /// <summary>
        /// Byte fields take one byte each. ReadSixButtons at 3289 is the last byte of the record.
        /// </summary>
        public const int YShift_Offset = 3288;
        public BlitzByte ReadSixButtons;
        public const int ReadSixButtons_Offset = 3289;

        /// <summary>
        /// Equals the last field's position plus its width (3289 + 1). Both methods need the list
        /// to hold at least offset + 3290 elements.
        /// </summary>
        public const int SizeOf = 3290;

        /// <summary>
        /// Base is given the raw offset because Base_Offset is 0. With offset 100, MaxPatterns is
        /// read from element 3358.
        /// </summary>
        public void FromByteArray(IList<byte> array, int offset) {
            Base.FromByteArray(array, offset);
            MaxPatterns.FromByteArray(array, MaxPatterns_Offset + offset);
            PatternCount.FromByteArray(array, PatternCount_Offset + offset);
            FixWindowNameTable.FromByteArray(array, FixWindowNameTable_Offset + offset);
            ForegroundNameTable.FromByteArray(array, ForegroundNameTable_Offset + offset);
            BackgroundNameTable.FromByteArray(array, BackgroundNameTable_Offset + offset);
            BottomLeft.FromByteArray(array, BottomLeft_Offset + offset);
            BottomRight.FromByteArray(array, BottomRight_Offset + offset);
            CellSize.FromByteArray(array, CellSize_Offset + offset);
            XMask.FromByteArray(array, XMask_Offset + offset);
            ParallaxTilesX.FromByteArray(array, ParallaxTilesX_Offset + offset);
            ParallaxTilesY.FromByteArray(array, ParallaxTilesY_Offset + offset);
            YMask.FromByteArray(array, YMask_Offset + offset);
            YShift.FromByteArray(array, YShift_Offset + offset);
            ReadSixButtons.FromByteArray(array, ReadSixButtons_Offset + offset);
        }

        /// <summary>
        /// Visits the same fields at the same positions as FromByteArray. A new field must be added
        /// to both methods to keep them in step.
        /// </summary>
        public void ToByteArray(IList<byte> array, int offset) {
            Base.ToByteArray(array, offset);
            MaxPatterns.ToByteArray(array, MaxPatterns_Offset + offset);
            PatternCount.ToByteArray(array, PatternCount_Offset + offset);
            FixWindowNameTable.ToByteArray(array, FixWindowNameTable_Offset + offset);
            ForegroundNameTable.ToByteArray(array, ForegroundNameTable_Offset + offset);
            BackgroundNameTable.ToByteArray(array, BackgroundNameTable_Offset + offset);
            BottomLeft.ToByteArray(array, BottomLeft_Offset + offset);
            BottomRight.ToByteArray(array, BottomRight_Offset + offset);
            CellSize.ToByteArray(array, CellSize_Offset + offset);
            XMask.ToByteArray(array, XMask_Offset + offset);
            ParallaxTilesX.ToByteArray(array, ParallaxTilesX_Offset + offset);
            ParallaxTilesY.ToByteArray(array, ParallaxTilesY_Offset + offset);
            YMask.ToByteArray(array, YMask_Offset + offset);
            YShift.ToByteArray(array, YShift_Offset + offset);
            ReadSixButtons.ToByteArray(array, ReadSixButtons_Offset + offset);
        }
    }
}
