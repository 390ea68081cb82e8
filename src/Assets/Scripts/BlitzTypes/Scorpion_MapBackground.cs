/*
 * Maps a fixed 1296-byte record onto typed fields and back. FromByteArray reads every field from a
 * byte list at a caller-given base offset, and ToByteArray writes each field to the same position.
 * A field's position is its offset constant plus the base offset plus, for arrays, the index times
 * the element width (2 for words, 4 for longs, 1 for bytes).
 */
using System.Collections.Generic;

namespace CaldaZa {
    public class Scorpion_MapBackground : BlitzType {
        /// <summary>
        /// Offsets are relative to the record start, and each field begins where the previous one
        /// ends: Rainbow's 256 two-byte words fill 0 to 511, so CopperLineType begins at 512.
        /// </summary>
        public const int Rainbow_Offset = 0;
        public const int CopperLineType_Offset = 512;
        public const int CustomCopperOperations_Offset = 768;
        public const int SPLeft_Offset = 1024;
        /// <summary>
        /// SPLeft holds 32 four-byte values in 1024 to 1151, so SPRight starts at 1152 and ends at
        /// 1279.
        /// </summary>
        public const int SPRight_Offset = 1152;
        public const int SpriteParallaxHeight_Offset = 1280;
        public const int ParallaxSliceCount_Offset = 1282;
        public const int HasSpriteParallax_Offset = 1284;
        public const int MaxSpriteChannel_Offset = 1286;
        /// <summary>
        /// The four two-byte fields before this one occupy 1280 to 1287, so this four-byte value
        /// spans 1288 to 1291.
        /// </summary>
        public const int ParallaxOffset_Offset = 1288;
        public const int HasCopperRainbow_Offset = 1292;
        public const int Padding_Offset = 1293;
        /// <summary>
        /// Padding starts at 1293 and its three bytes end at 1296, which is a multiple of four.
        /// </summary>
        public const int SizeOf = 1296;

        /// <summary>
        /// Each array length must match the literal loop bound used for it in both methods.
        /// </summary>
        public BlitzWord[] Rainbow = new BlitzWord[256];
        public BlitzByte[] CopperLineType = new BlitzByte[256];
        public BlitzByte[] CustomCopperOperations = new BlitzByte[256];
        public BlitzLong[] SPLeft = new BlitzLong[32];
        public BlitzLong[] SPRight = new BlitzLong[32];
        public BlitzWord SpriteParallaxHeight;
        public BlitzWord ParallaxSliceCount;
        public BlitzWord HasSpriteParallax;
        public BlitzWord MaxSpriteChannel;
        public BlitzLong ParallaxOffset;

        public BlitzByte HasCopperRainbow;
        public BlitzByte[] Padding = new BlitzByte[3];

        /// <summary>
        /// Touches bytes from offset through offset + 1295. For example, with offset 1296,
        /// Rainbow[3] is read at 1296 + 0 + 3 * 2 = 1302.
        /// </summary>
        public void FromByteArray(IList<byte> array, int offset) {
            for (int i = 0; i < 256; i++)
                Rainbow[i].FromByteArray(array, Rainbow_Offset + i * 2 + offset);
            for (int i = 0; i < 256; i++)
                CopperLineType[i].FromByteArray(array, CopperLineType_Offset + i + offset);
            for (int i = 0; i < 256; i++)
                CustomCopperOperations[i].FromByteArray(array, CustomCopperOperations_Offset + i + offset);
            for (int i = 0; i < 32; i++)
                SPLeft[i].FromByteArray(array, SPLeft_Offset + i * 4 + offset);
            for (int i = 0; i < 32; i++)
                SPRight[i].FromByteArray(array, SPRight_Offset + i * 4 + offset);
            SpriteParallaxHeight.FromByteArray(array, SpriteParallaxHeight_Offset + offset);
            ParallaxSliceCount.FromByteArray(array, ParallaxSliceCount_Offset + offset);
            HasSpriteParallax.FromByteArray(array, HasSpriteParallax_Offset + offset);
            MaxSpriteChannel.FromByteArray(array, MaxSpriteChannel_Offset + offset);
            ParallaxOffset.FromByteArray(array, ParallaxOffset_Offset + offset);
            HasCopperRainbow.FromByteArray(array, HasCopperRainbow_Offset + offset);
            for (int i = 0; i < 3; i++)
                Padding[i].FromByteArray(array, Padding_Offset + i + offset);
        }

        /// <summary>
        /// Uses the same positions as FromByteArray, so a change to the layout must be made in both
        /// methods and in the constants.
        /// </summary>
        public void ToByteArray(IList<byte> array, int offset) {
            for (int i = 0; i < 256; i++)
                Rainbow[i].ToByteArray(array, Rainbow_Offset + i * 2 + offset);
            for (int i = 0; i < 256; i++)
                CopperLineType[i].ToByteArray(array, CopperLineType_Offset + i + offset);
            for (int i = 0; i < 256; i++)
                CustomCopperOperations[i].ToByteArray(array, CustomCopperOperations_Offset + i + offset);
            for (int i = 0; i < 32; i++)
                SPLeft[i].ToByteArray(array, SPLeft_Offset + i * 4 + offset);
            for (int i = 0; i < 32; i++)
                SPRight[i].ToByteArray(array, SPRight_Offset + i * 4 + offset);
            SpriteParallaxHeight.ToByteArray(array, SpriteParallaxHeight_Offset + offset);
            ParallaxSliceCount.ToByteArray(array, ParallaxSliceCount_Offset + offset);
            HasSpriteParallax.ToByteArray(array, HasSpriteParallax_Offset + offset);
            MaxSpriteChannel.ToByteArray(array, MaxSpriteChannel_Offset + offset);
            ParallaxOffset.ToByteArray(array, ParallaxOffset_Offset + offset);
            HasCopperRainbow.ToByteArray(array, HasCopperRainbow_Offset + offset);
            for (int i = 0; i < 3; i++)
                Padding[i].ToByteArray(array, Padding_Offset + i + offset);
        }
    }
}
