/*
 * Maps a fixed 844-byte record onto typed fields at constant byte offsets from the record's start.
 * FromByteArray fills each field by reading its slice of a byte list, starting from a
 * caller-supplied base position. ToByteArray writes the same slices back. Both methods use the
 * same offset constants, so a record read and then written at the same base rewrites the same byte
 * positions. Each field's width follows from the gap to the next constant: 2 bytes for a
 * BlitzWord, 1 for a BlitzByte and 4 for a BlitzLong.
 */
using System.Collections.Generic;

namespace CaldaZa
{
    /// <summary>
    /// Record whose layout is defined entirely by the *_Offset constants below. Each constant is
    /// relative to the record's first byte, not to the start of the list.
    /// </summary>
    public class Scorpion_MapRoot : BlitzType 
    {
        /// <summary>
        /// Nested block at the very start of the record. It is created eagerly, so FromByteArray
        /// and ToByteArray can call into it without a null check.
        /// </summary>
        public Scorpion_Interface Interface = new Scorpion_Interface();
        /// <summary>
        /// Zero because the nested block begins the record. The first scalar field starts at 788,
        /// so bytes 0 to 787 fall before any field this class reads itself.
        /// </summary>
        public const int Interface_Offset = 0;

        /// <summary>
        /// Each trailing comment gives the same offset as the constant beneath it, in hex and
        /// decimal; 0x0314 is 788. When moving a field, change both so they stay in agreement.
        /// </summary>
        public BlitzWord WidthM1; // 0x0314 - Offset 788
        public const int WidthM1_Offset = 788;
        
        public BlitzWord HeightM1; // 0x0316 - Offset 790
        public const int HeightM1_Offset = 790;
        
        public BlitzWord WidthPadded; // 0x0318 - Offset 792
        public const int WidthPadded_Offset = 792;
        
        public BlitzWord HeightPadded; // 0x031A - Offset 794
        public const int HeightPadded_Offset = 794;
        
        /// <summary>
        /// The four padding bytes sit at consecutive offsets 796 to 799, so each is one byte wide.
        /// </summary>
        public BlitzByte TopPadding; // 0x031C - Offset 796
        public const int TopPadding_Offset = 796;
        
        public BlitzByte BottomPadding; // 0x031D - Offset 797
        public const int BottomPadding_Offset = 797;
        
        public BlitzByte LeftPadding; // 0x031E - Offset 798
        public const int LeftPadding_Offset = 798;
        
        public BlitzByte RightPadding; // 0x031F - Offset 799
        public const int RightPadding_Offset = 799;
        
        /// <summary>
        /// Words resume at 800 after the four single bytes, keeping the run of 2-byte fields at
        /// even offsets.
        /// </summary>
        public BlitzWord MapBoundsX; // 0x0320 - Offset 800
        public const int MapBoundsX_Offset = 800;
        
        public BlitzWord MapBoundsY; // 0x0322 - Offset 802
        public const int MapBoundsY_Offset = 802;
        
        public BlitzWord AnimationCount; // 0x0324 - Offset 804
        public const int AnimationCount_Offset = 804;
        
        public BlitzWord AnimationFrameCount; // 0x0326 - Offset 806
        public const int AnimationFrameCount_Offset = 806;
        
        public BlitzWord EventCount; // 0x0328 - Offset 808
        public const int EventCount_Offset = 808;
        
        public BlitzByte CameraBoundsCount; // 0x032A - Offset 810
        public const int CameraBoundsCount_Offset = 810;
        
        public BlitzByte CameraBoundsCustom; // 0x032B - Offset 811
        public const int CameraBoundsCustom_Offset = 811;
        
        /// <summary>
        /// The four BlitzLong fields are 4 bytes apart, from 812 to 824, ending at 828 where
        /// PatternCount starts.
        /// </summary>
        public BlitzLong Yield; // 0x032C - Offset 812
        public const int Yield_Offset = 812;
        
        public BlitzLong YieldTo; // 0x0330 - Offset 816
        public const int YieldTo_Offset = 816;
        
        public BlitzLong StartYield; // 0x0334 - Offset 820
        public const int StartYield_Offset = 820;
        
        public BlitzLong StartYieldTo; // 0x0338 - Offset 824
        public const int StartYieldTo_Offset = 824;
        
        public BlitzWord PatternCount; // 0x033C - Offset 828
        public const int PatternCount_Offset = 828;
        
        public BlitzWord AnimPatternCount; // 0x033E - Offset 830
        public const int AnimPatternCount_Offset = 830;
        
        public BlitzWord DynamicPatternCount; // 0x0340 - Offset 832
        public const int DynamicPatternCount_Offset = 832;
        
        public BlitzWord NodeCount; // 0x0342 - Offset 834
        public const int NodeCount_Offset = 834;
        
        /// <summary>
        /// AssetBundleID at 836 is followed by two single-byte fields at 838 and 839, then words
        /// again from 840.
        /// </summary>
        public BlitzWord AssetBundleID; // 0x0344 - Offset 836
        public const int AssetBundleID_Offset = 836;
        
        public BlitzByte MapRestrictions; // 0x0346 - Offset 838
        public const int MapRestrictions_Offset = 838;
        
        public BlitzByte TileMode; // 0x0347 - Offset 839
        public const int TileMode_Offset = 839;
        
        public BlitzWord BackgroundPanel; // 0x0348 - Offset 840
        public const int BackgroundPanel_Offset = 840;
        
        public BlitzWord AutoAnim; // 0x034A - Offset 842
        public const int AutoAnim_Offset = 842;
        /// <summary>
        /// Total record length: the last field, AutoAnim, starts at 842 and is a 2-byte word, so
        /// 842 + 2 = 844. Use this as the stride when records sit back to back, and update it if
        /// fields are added after AutoAnim.
        /// </summary>
        public const int SizeOf = 844;

        /// <summary>
        /// Loads every field from array, treating offset as the record's first byte. For example,
        /// with offset 1000, WidthM1 is read from 1788 and AutoAnim from 1842. The list must
        /// therefore reach at least offset + 844 bytes. Each read uses only its own constant, so
        /// the order of the calls does not change the result.
        /// </summary>
        public void FromByteArray(IList<byte> array, int offset)
        {
            // The nested block gets the raw base offset because its own offset constant is 0.
            Interface.FromByteArray(array, offset);
            // Each field adds its constant to the base, so the same class can parse a record at
            // any position in a larger buffer.
            WidthM1.FromByteArray(array, WidthM1_Offset + offset);
            HeightM1.FromByteArray(array, HeightM1_Offset + offset);
            WidthPadded.FromByteArray(array, WidthPadded_Offset + offset);
            HeightPadded.FromByteArray(array, HeightPadded_Offset + offset);
            TopPadding.FromByteArray(array, TopPadding_Offset + offset);
            BottomPadding.FromByteArray(array, BottomPadding_Offset + offset);
            LeftPadding.FromByteArray(array, LeftPadding_Offset + offset);
            RightPadding.FromByteArray(array, RightPadding_Offset + offset);
            MapBoundsX.FromByteArray(array, MapBoundsX_Offset + offset);
            MapBoundsY.FromByteArray(array, MapBoundsY_Offset + offset);
            AnimationCount.FromByteArray(array, AnimationCount_Offset + offset);
            AnimationFrameCount.FromByteArray(array, AnimationFrameCount_Offset + offset);
            EventCount.FromByteArray(array, EventCount_Offset + offset);
            CameraBoundsCount.FromByteArray(array, CameraBoundsCount_Offset + offset);
            CameraBoundsCustom.FromByteArray(array, CameraBoundsCustom_Offset + offset);
            Yield.FromByteArray(array, Yield_Offset + offset);
            YieldTo.FromByteArray(array, YieldTo_Offset + offset);
            StartYield.FromByteArray(array, StartYield_Offset + offset);
            StartYieldTo.FromByteArray(array, StartYieldTo_Offset + offset);
            PatternCount.FromByteArray(array, PatternCount_Offset + offset);
            AnimPatternCount.FromByteArray(array, AnimPatternCount_Offset + offset);
            DynamicPatternCount.FromByteArray(array, DynamicPatternCount_Offset + offset);
            NodeCount.FromByteArray(array, NodeCount_Offset + offset);
            AssetBundleID.FromByteArray(array, AssetBundleID_Offset + offset);
            MapRestrictions.FromByteArray(array, MapRestrictions_Offset + offset);
            TileMode.FromByteArray(array, TileMode_Offset + offset);
            BackgroundPanel.FromByteArray(array, BackgroundPanel_Offset + offset);
            AutoAnim.FromByteArray(array, AutoAnim_Offset + offset);
        }

        /// <summary>
        /// Mirror of FromByteArray: writes every field into array at the same positions
        /// FromByteArray reads from. Any bytes between or after fields that no field covers are
        /// left as they were in the list.
        /// </summary>
        public void ToByteArray(IList<byte> array, int offset)
        {
            // Writes the nested block at the base, then each scalar at base plus its constant, in
            // the same order as the read path.
            Interface.ToByteArray(array, offset);
            WidthM1.ToByteArray(array, WidthM1_Offset + offset);
            HeightM1.ToByteArray(array, HeightM1_Offset + offset);
            WidthPadded.ToByteArray(array, WidthPadded_Offset + offset);
            HeightPadded.ToByteArray(array, HeightPadded_Offset + offset);
            TopPadding.ToByteArray(array, TopPadding_Offset + offset);
            BottomPadding.ToByteArray(array, BottomPadding_Offset + offset);
            LeftPadding.ToByteArray(array, LeftPadding_Offset + offset);
            RightPadding.ToByteArray(array, RightPadding_Offset + offset);
            MapBoundsX.ToByteArray(array, MapBoundsX_Offset + offset);
            MapBoundsY.ToByteArray(array, MapBoundsY_Offset + offset);
            AnimationCount.ToByteArray(array, AnimationCount_Offset + offset);
            AnimationFrameCount.ToByteArray(array, AnimationFrameCount_Offset + offset);
            EventCount.ToByteArray(array, EventCount_Offset + offset);
            CameraBoundsCount.ToByteArray(array, CameraBoundsCount_Offset + offset);
            CameraBoundsCustom.ToByteArray(array, CameraBoundsCustom_Offset + offset);
            Yield.ToByteArray(array, Yield_Offset + offset);
            YieldTo.ToByteArray(array, YieldTo_Offset + offset);
            StartYield.ToByteArray(array, StartYield_Offset + offset);
            StartYieldTo.ToByteArray(array, StartYieldTo_Offset + offset);
            PatternCount.ToByteArray(array, PatternCount_Offset + offset);
            AnimPatternCount.ToByteArray(array, AnimPatternCount_Offset + offset);
            DynamicPatternCount.ToByteArray(array, DynamicPatternCount_Offset + offset);
            NodeCount.ToByteArray(array, NodeCount_Offset + offset);
            AssetBundleID.ToByteArray(array, AssetBundleID_Offset + offset);
            MapRestrictions.ToByteArray(array, MapRestrictions_Offset + offset);
            TileMode.ToByteArray(array, TileMode_Offset + offset);
            BackgroundPanel.ToByteArray(array, BackgroundPanel_Offset + offset);
            // Last write, covering bytes offset + 842 and offset + 843, the end of the 844-byte
            // record.
            AutoAnim.ToByteArray(array, AutoAnim_Offset + offset);
        }
    }
}
