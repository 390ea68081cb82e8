/*
 * Converts a fixed 4376-byte header record between a byte list and named fields, reading or
 * writing it at any starting offset the caller gives. The record opens with an embedded shared
 * block. It continues with a packed run of one-, two- and four-byte values plus three padding
 * bytes, and ends with a table of 256 four-byte entries. FromByteArray pulls every field from its
 * constant offset, and ToByteArray pushes every field back to the same offset, so the two form a
 * matched pair over one layout. The _Offset constants and SizeOf are the only record of that
 * layout, and each method repeats it by hand.
 */
using System.Collections.Generic;

namespace CaldaZa
{
    /// <summary>
    /// Holds one header as individual Blitz-typed fields, each paired with a constant giving its
    /// byte position from the start of the record. The gaps between those constants give each
    /// type's width: MaxLevelWidth at 3278 and MaxLevelHeight at 3280 put a BlitzWord at two bytes,
    /// the MD5 entries stepping by 4 put a BlitzLong at four, and the five bytes at 3282 through
    /// 3286 put a BlitzByte at one. Every word and long starts on an even offset. The class does no
    /// range or consistency checks of its own on any value it reads or writes.
    /// </summary>
    public class Scorpion_Project_Header : BlitzType
    {
        /// <summary>
        /// The embedded shared block is the only field created with new, so both methods can call
        /// into it at once. The Blitz value fields below are used without ever being assigned, and
        /// the array slots are fresh. That only works if those types are value types, because a
        /// reference type would leave the fields and slots null. Setting Base to null makes either
        /// method throw on its first statement, before any other field is touched.
        /// </summary>
        public Scorpion_Project_Header_Shared Base = new Scorpion_Project_Header_Shared();
        /// <summary>
        /// Zero places the shared block at the very start of the record. Its size is not stated
        /// here; it follows from MD5_Offset, so the block has to fit in the 3258 bytes before MD5
        /// for the two regions not to overlap.
        /// </summary>
        public const int Base_Offset = 0;


        /// <summary>
        /// Four four-byte entries that both methods read and write one by one by index 0 to 3.
        /// Resizing this array means editing both methods and moving every offset after it.
        /// Together the entries fill 16 bytes, 3258 through 3273.
        /// </summary>
        public BlitzLong[] MD5 = new BlitzLong[4];
        /// <summary>
        /// 3258 is where the shared block ends. Example: in a record stored at offset 200, MD5[2]
        /// sits at 200 + 3258 + 8 = 3466.
        /// </summary>
        public const int MD5_Offset = 3258;


        /// <summary>
        /// Four bytes at 3274 through 3277, directly after the last MD5 entry at 3270. The value is
        /// stored and written back as it stands, with no conversion or limit applied in this class.
        /// </summary>
        public BlitzLong PanelMemorySize;
        /// <summary>
        /// 3274 = 3258 + 4 × 4, the first byte past the four MD5 entries.
        /// </summary>
        public const int PanelMemorySize_Offset = 3274;


        /// <summary>
        /// Two-byte value at 3278. It and MaxLevelHeight are taken as plain words, so nothing here
        /// checks them against each other or against any level data.
        /// </summary>
        public BlitzWord MaxLevelWidth;
        public const int MaxLevelWidth_Offset = 3278;


        /// <summary>
        /// Ends at 3281 and is followed directly by the run of single bytes starting at 3282.
        /// </summary>
        public BlitzWord MaxLevelHeight;
        public const int MaxLevelHeight_Offset = 3280;


        /// <summary>
        /// First of five consecutive one-byte fields at 3282 through 3286 with no gap between them:
        /// AGARequired, BPDepth, AGASpriteMode, XFillSizeM1 and CopListFlags. Each is a whole
        /// BlitzByte, so this class keeps the full byte and does not unpack individual bits from
        /// it.
        /// </summary>
        public BlitzByte AGARequired;
        public const int AGARequired_Offset = 3282;


        public BlitzByte BPDepth;
        public const int BPDepth_Offset = 3283;


        public BlitzByte AGASpriteMode;
        public const int AGASpriteMode_Offset = 3284;


        /// <summary>
        /// XFillSizeM1 is one byte wide, while YFillSizeM1 at 3296 is a two-byte word. Code that
        /// handles the two together has to allow for the different widths and therefore different
        /// ranges.
        /// </summary>
        public BlitzByte XFillSizeM1;
        public const int XFillSizeM1_Offset = 3285;


        public BlitzByte CopListFlags;
        public const int CopListFlags_Offset = 3286;


        /// <summary>
        /// Three one-byte slots with no name of their own. They are read in and written back like
        /// any other field, so whatever a loaded record holds here goes out again on save instead
        /// of being set to a fixed value.
        /// </summary>
        public BlitzByte[] Padding = new BlitzByte[3];
        /// <summary>
        /// 3287 follows CopListFlags at 3286. The three bytes 3287, 3288 and 3289 move ScreenModulo
        /// to 3290. Without them it would start at the odd offset 3287, and every offset after it
        /// would shift by three, breaking the even placement kept by all words and longs.
        /// </summary>
        public const int Padding_Offset = 3287;


        /// <summary>
        /// Two-byte value at 3290, the first field after the padding, followed by BPSize at 3292.
        /// </summary>
        public BlitzWord ScreenModulo;
        public const int ScreenModulo_Offset = 3290;


        /// <summary>
        /// BPSize is a two-byte value ending at 3293, so the byte pair at 3294 follows with no gap.
        /// </summary>
        public BlitzWord BPSize;
        public const int BPSize_Offset = 3292;


        /// <summary>
        /// XWidthAdjust and XCenterAdjust are a pair of single bytes at 3294 and 3295. Together
        /// they keep YFillSizeM1 on the even offset 3296. Adding or removing one of them would need
        /// a padding byte to keep the later words even.
        /// </summary>
        public BlitzByte XWidthAdjust;
        public const int XWidthAdjust_Offset = 3294;


        public BlitzByte XCenterAdjust;
        public const int XCenterAdjust_Offset = 3295;


        /// <summary>
        /// Two bytes at 3296 and 3297, directly after the byte pair.
        /// </summary>
        public BlitzWord YFillSizeM1;
        public const int YFillSizeM1_Offset = 3296;


        /// <summary>
        /// CopListColors at 3298 and BPLCon4 at 3300 are plain words, closing the block of display
        /// values before the counts start at 3302.
        /// </summary>
        public BlitzWord CopListColors;
        public const int CopListColors_Offset = 3298;


        public BlitzWord BPLCon4;
        public const int BPLCon4_Offset = 3300;


        /// <summary>
        /// First of eleven consecutive two-byte counts, MusicCount through MapCount, at 3302
        /// through 3323. Each sits two bytes after the previous one, so FrameCount is at 3302 + 7 ×
        /// 2 = 3316. As words they hold at most 65536 distinct values. This class neither checks
        /// them nor sizes any collection from them.
        /// </summary>
        public BlitzWord MusicCount;
        public const int MusicCount_Offset = 3302;


        public BlitzWord ActorCount;
        public const int ActorCount_Offset = 3304;


        public BlitzWord BlockCount;
        public const int BlockCount_Offset = 3306;


        public BlitzWord AnimFiveCount;
        public const int AnimFiveCount_Offset = 3308;


        public BlitzWord SoundCount;
        public const int SoundCount_Offset = 3310;


        public BlitzWord TeleporterCount;
        public const int TeleporterCount_Offset = 3312;


        public BlitzWord AnimationCount;
        public const int AnimationCount_Offset = 3314;


        public BlitzWord FrameCount;
        public const int FrameCount_Offset = 3316;


        public BlitzWord ImageCount;
        public const int ImageCount_Offset = 3318;


        public BlitzWord SpriteCount;
        public const int SpriteCount_Offset = 3320;


        /// <summary>
        /// MapCount at 3322 is the last count. Its two bytes end at 3323, so the single byte IsEHB
        /// can start at 3324.
        /// </summary>
        public BlitzWord MapCount;
        public const int MapCount_Offset = 3322;


        /// <summary>
        /// IsEHB and DoubleCopper occupy single bytes at 3324 and 3325. They are kept as BlitzByte
        /// values, and no conversion to true or false happens in this class.
        /// </summary>
        public BlitzByte IsEHB;
        public const int IsEHB_Offset = 3324;


        public BlitzByte DoubleCopper;
        public const int DoubleCopper_Offset = 3325;


        /// <summary>
        /// Three words in a row: BufferHeight at 3326, BufferHeightCork at 3328 and MaxBufferHeight
        /// at 3330. Nothing in this class relates them, so keeping one within another is left to
        /// whatever code sets them.
        /// </summary>
        public BlitzWord BufferHeight;
        public const int BufferHeight_Offset = 3326;


        public BlitzWord BufferHeightCork;
        public const int BufferHeightCork_Offset = 3328;


        public BlitzWord MaxBufferHeight;
        public const int MaxBufferHeight_Offset = 3330;


        /// <summary>
        /// Four single bytes at 3332 through 3335: ControlWordSize, ControlWordTotalSize,
        /// SpriteMoves and ReadCD32Buttons. The run ends on the byte just before the even offset
        /// 3336 used by CopperLeftStart.
        /// </summary>
        public BlitzByte ControlWordSize;
        public const int ControlWordSize_Offset = 3332;


        public BlitzByte ControlWordTotalSize;
        public const int ControlWordTotalSize_Offset = 3333;


        public BlitzByte SpriteMoves;
        public const int SpriteMoves_Offset = 3334;


        public BlitzByte ReadCD32Buttons;
        public const int ReadCD32Buttons_Offset = 3335;


        /// <summary>
        /// CopperLeftStart at 3336 and CopperRightEnd at 3338 are two words read and written
        /// independently; no order between their values is enforced here.
        /// </summary>
        public BlitzWord CopperLeftStart;
        public const int CopperLeftStart_Offset = 3336;


        public BlitzWord CopperRightEnd;
        public const int CopperRightEnd_Offset = 3338;


        /// <summary>
        /// Three four-byte values in sequence: SpriteParallaxStart at 3340, OriginalSplashLength at
        /// 3344 and NewSplashLength at 3348. They are the only longs between PanelMemorySize and
        /// the KeyCommands table.
        /// </summary>
        public BlitzLong SpriteParallaxStart;
        public const int SpriteParallaxStart_Offset = 3340;


        public BlitzLong OriginalSplashLength;
        public const int OriginalSplashLength_Offset = 3344;


        /// <summary>
        /// NewSplashLength is the last single field. Its four bytes at 3348 through 3351 end
        /// exactly where the KeyCommands table begins. This class keeps it apart from
        /// OriginalSplashLength and never compares the two.
        /// </summary>
        public BlitzLong NewSplashLength;
        public const int NewSplashLength_Offset = 3348;


        /// <summary>
        /// A table of 256 four-byte entries filling 1024 bytes, 3352 through 4375, which is the
        /// rest of the record. Entry i lives at 3352 + 4 × i. Both methods spell out all 256 calls
        /// by hand, so the array length, the unrolled calls and SizeOf must change together.
        /// </summary>
        public BlitzLong[] KeyCommands = new BlitzLong[256];
        /// <summary>
        /// 3352 = 3348 + 4, the first byte after NewSplashLength. Example: for a record at offset
        /// 0, KeyCommands[10] is read from 3352 + 40 = 3392.
        /// </summary>
        public const int KeyCommands_Offset = 3352;


        /// <summary>
        /// Fills this object from the record that begins at offset in array. It calls each field's
        /// own FromByteArray at offset plus that field's constant, in layout order, and returns
        /// nothing. The record spans offset through offset + 4375, and the highest start position
        /// used is the last KeyCommands entry at offset + 4372. If a call throws partway, the
        /// fields read before it already hold new values and the later ones keep their old values,
        /// so the object can be left half loaded. Example: with offset 100, MaxLevelWidth comes
        /// from 3378 and KeyCommands[0] from 3452.
        /// </summary>
        public void FromByteArray(IList<byte> array, int offset)
        {
            // The shared block decodes its own region first. Its internal layout belongs to its
            // own type, and this method relies only on that region starting at offset.
            Base.FromByteArray(array, offset + Base_Offset);
            // The four MD5 entries are read at offset + 3258, + 3262, + 3266 and + 3270, four
            // bytes apart.
            MD5[0].FromByteArray(array, offset + MD5_Offset);
            MD5[1].FromByteArray(array, offset + MD5_Offset + 4);
            MD5[2].FromByteArray(array, offset + MD5_Offset + 8);
            MD5[3].FromByteArray(array, offset + MD5_Offset + 12);
            // The single values follow, each at offset plus its constant. Their order matches the
            // layout, but it does not affect the result, because each call reads its own range and
            // the ranges do not overlap.
            PanelMemorySize.FromByteArray(array, offset + PanelMemorySize_Offset);
            MaxLevelWidth.FromByteArray(array, offset + MaxLevelWidth_Offset);
            MaxLevelHeight.FromByteArray(array, offset + MaxLevelHeight_Offset);
            AGARequired.FromByteArray(array, offset + AGARequired_Offset);
            BPDepth.FromByteArray(array, offset + BPDepth_Offset);
            AGASpriteMode.FromByteArray(array, offset + AGASpriteMode_Offset);
            XFillSizeM1.FromByteArray(array, offset + XFillSizeM1_Offset);
            CopListFlags.FromByteArray(array, offset + CopListFlags_Offset);
            // The padding bytes are read into fields too, so that ToByteArray has the same values
            // to write back.
            Padding[0].FromByteArray(array, offset + Padding_Offset);
            Padding[1].FromByteArray(array, offset + Padding_Offset + 1);
            Padding[2].FromByteArray(array, offset + Padding_Offset + 2);
            // ScreenModulo is read from offset + 3290, four bytes after CopListFlags at offset +
            // 3286 because of the padding in between.
            ScreenModulo.FromByteArray(array, offset + ScreenModulo_Offset);
            BPSize.FromByteArray(array, offset + BPSize_Offset);
            XWidthAdjust.FromByteArray(array, offset + XWidthAdjust_Offset);
            XCenterAdjust.FromByteArray(array, offset + XCenterAdjust_Offset);
            YFillSizeM1.FromByteArray(array, offset + YFillSizeM1_Offset);
            CopListColors.FromByteArray(array, offset + CopListColors_Offset);
            BPLCon4.FromByteArray(array, offset + BPLCon4_Offset);
            // The counts are loaded as plain values. This method does not use them to read any
            // further data, so a count that disagrees with other parts of the file is accepted as
            // it is.
            MusicCount.FromByteArray(array, offset + MusicCount_Offset);
            ActorCount.FromByteArray(array, offset + ActorCount_Offset);
            BlockCount.FromByteArray(array, offset + BlockCount_Offset);
            AnimFiveCount.FromByteArray(array, offset + AnimFiveCount_Offset);
            SoundCount.FromByteArray(array, offset + SoundCount_Offset);
            TeleporterCount.FromByteArray(array, offset + TeleporterCount_Offset);
            AnimationCount.FromByteArray(array, offset + AnimationCount_Offset);
            FrameCount.FromByteArray(array, offset + FrameCount_Offset);
            ImageCount.FromByteArray(array, offset + ImageCount_Offset);
            SpriteCount.FromByteArray(array, offset + SpriteCount_Offset);
            MapCount.FromByteArray(array, offset + MapCount_Offset);
            IsEHB.FromByteArray(array, offset + IsEHB_Offset);
            DoubleCopper.FromByteArray(array, offset + DoubleCopper_Offset);
            // BufferHeight, BufferHeightCork and MaxBufferHeight are read separately at offset +
            // 3326, + 3328 and + 3330, with no check that one lies within another.
            BufferHeight.FromByteArray(array, offset + BufferHeight_Offset);
            BufferHeightCork.FromByteArray(array, offset + BufferHeightCork_Offset);
            MaxBufferHeight.FromByteArray(array, offset + MaxBufferHeight_Offset);
            // The four one-byte values at offset + 3332 through + 3335 are read one byte apart.
            ControlWordSize.FromByteArray(array, offset + ControlWordSize_Offset);
            ControlWordTotalSize.FromByteArray(array, offset + ControlWordTotalSize_Offset);
            SpriteMoves.FromByteArray(array, offset + SpriteMoves_Offset);
            ReadCD32Buttons.FromByteArray(array, offset + ReadCD32Buttons_Offset);
            // CopperLeftStart and CopperRightEnd are read from offset + 3336 and + 3338.
            CopperLeftStart.FromByteArray(array, offset + CopperLeftStart_Offset);
            CopperRightEnd.FromByteArray(array, offset + CopperRightEnd_Offset);
            // The three longs are read at offset + 3340, + 3344 and + 3348; they are the last
            // single fields before the table.
            SpriteParallaxStart.FromByteArray(array, offset + SpriteParallaxStart_Offset);
            OriginalSplashLength.FromByteArray(array, offset + OriginalSplashLength_Offset);
            NewSplashLength.FromByteArray(array, offset + NewSplashLength_Offset);
            // The KeyCommands table is read entry by entry with explicit offsets, entry i at
            // offset + 3352 + 4 × i. Index 0 takes no extra term.
            KeyCommands[0].FromByteArray(array, offset + KeyCommands_Offset);
            KeyCommands[1].FromByteArray(array, offset + KeyCommands_Offset + 4);
            KeyCommands[2].FromByteArray(array, offset + KeyCommands_Offset + 8);
            KeyCommands[3].FromByteArray(array, offset + KeyCommands_Offset + 12);
            KeyCommands[4].FromByteArray(array, offset + KeyCommands_Offset + 16);
            KeyCommands[5].FromByteArray(array, offset + KeyCommands_Offset + 20);
            KeyCommands[6].FromByteArray(array, offset + KeyCommands_Offset + 24);
            KeyCommands[7].FromByteArray(array, offset + KeyCommands_Offset + 28);
            KeyCommands[8].FromByteArray(array, offset + KeyCommands_Offset + 32);
            KeyCommands[9].FromByteArray(array, offset + KeyCommands_Offset + 36);
            KeyCommands[10].FromByteArray(array, offset + KeyCommands_Offset + 40);
            KeyCommands[11].FromByteArray(array, offset + KeyCommands_Offset + 44);
            KeyCommands[12].FromByteArray(array, offset + KeyCommands_Offset + 48);
            KeyCommands[13].FromByteArray(array, offset + KeyCommands_Offset + 52);
            KeyCommands[14].FromByteArray(array, offset + KeyCommands_Offset + 56);
            KeyCommands[15].FromByteArray(array, offset + KeyCommands_Offset + 60);
            KeyCommands[16].FromByteArray(array, offset + KeyCommands_Offset + 64);
            KeyCommands[17].FromByteArray(array, offset + KeyCommands_Offset + 68);
            KeyCommands[18].FromByteArray(array, offset + KeyCommands_Offset + 72);
            KeyCommands[19].FromByteArray(array, offset + KeyCommands_Offset + 76);
            KeyCommands[20].FromByteArray(array, offset + KeyCommands_Offset + 80);
            KeyCommands[21].FromByteArray(array, offset + KeyCommands_Offset + 84);
            KeyCommands[22].FromByteArray(array, offset + KeyCommands_Offset + 88);
            KeyCommands[23].FromByteArray(array, offset + KeyCommands_Offset + 92);
            KeyCommands[24].FromByteArray(array, offset + KeyCommands_Offset + 96);
            KeyCommands[25].FromByteArray(array, offset + KeyCommands_Offset + 100);
            KeyCommands[26].FromByteArray(array, offset + KeyCommands_Offset + 104);
            KeyCommands[27].FromByteArray(array, offset + KeyCommands_Offset + 108);
            KeyCommands[28].FromByteArray(array, offset + KeyCommands_Offset + 112);
            KeyCommands[29].FromByteArray(array, offset + KeyCommands_Offset + 116);
            KeyCommands[30].FromByteArray(array, offset + KeyCommands_Offset + 120);
            KeyCommands[31].FromByteArray(array, offset + KeyCommands_Offset + 124);
            KeyCommands[32].FromByteArray(array, offset + KeyCommands_Offset + 128);
            KeyCommands[33].FromByteArray(array, offset + KeyCommands_Offset + 132);
            KeyCommands[34].FromByteArray(array, offset + KeyCommands_Offset + 136);
            KeyCommands[35].FromByteArray(array, offset + KeyCommands_Offset + 140);
            KeyCommands[36].FromByteArray(array, offset + KeyCommands_Offset + 144);
            KeyCommands[37].FromByteArray(array, offset + KeyCommands_Offset + 148);
            KeyCommands[38].FromByteArray(array, offset + KeyCommands_Offset + 152);
            KeyCommands[39].FromByteArray(array, offset + KeyCommands_Offset + 156);
            KeyCommands[40].FromByteArray(array, offset + KeyCommands_Offset + 160);
            KeyCommands[41].FromByteArray(array, offset + KeyCommands_Offset + 164);
            KeyCommands[42].FromByteArray(array, offset + KeyCommands_Offset + 168);
            KeyCommands[43].FromByteArray(array, offset + KeyCommands_Offset + 172);
            KeyCommands[44].FromByteArray(array, offset + KeyCommands_Offset + 176);
            KeyCommands[45].FromByteArray(array, offset + KeyCommands_Offset + 180);
            KeyCommands[46].FromByteArray(array, offset + KeyCommands_Offset + 184);
            KeyCommands[47].FromByteArray(array, offset + KeyCommands_Offset + 188);
            KeyCommands[48].FromByteArray(array, offset + KeyCommands_Offset + 192);
            KeyCommands[49].FromByteArray(array, offset + KeyCommands_Offset + 196);
            KeyCommands[50].FromByteArray(array, offset + KeyCommands_Offset + 200);
            KeyCommands[51].FromByteArray(array, offset + KeyCommands_Offset + 204);
            KeyCommands[52].FromByteArray(array, offset + KeyCommands_Offset + 208);
            KeyCommands[53].FromByteArray(array, offset + KeyCommands_Offset + 212);
            KeyCommands[54].FromByteArray(array, offset + KeyCommands_Offset + 216);
            KeyCommands[55].FromByteArray(array, offset + KeyCommands_Offset + 220);
            KeyCommands[56].FromByteArray(array, offset + KeyCommands_Offset + 224);
            KeyCommands[57].FromByteArray(array, offset + KeyCommands_Offset + 228);
            KeyCommands[58].FromByteArray(array, offset + KeyCommands_Offset + 232);
            KeyCommands[59].FromByteArray(array, offset + KeyCommands_Offset + 236);
            KeyCommands[60].FromByteArray(array, offset + KeyCommands_Offset + 240);
            KeyCommands[61].FromByteArray(array, offset + KeyCommands_Offset + 244);
            KeyCommands[62].FromByteArray(array, offset + KeyCommands_Offset + 248);
            // Entry 63 is at +252, which is offset + 3604, and ends the first quarter of the
            // table.
            KeyCommands[63].FromByteArray(array, offset + KeyCommands_Offset + 252);
            KeyCommands[64].FromByteArray(array, offset + KeyCommands_Offset + 256);
            KeyCommands[65].FromByteArray(array, offset + KeyCommands_Offset + 260);
            KeyCommands[66].FromByteArray(array, offset + KeyCommands_Offset + 264);
            KeyCommands[67].FromByteArray(array, offset + KeyCommands_Offset + 268);
            KeyCommands[68].FromByteArray(array, offset + KeyCommands_Offset + 272);
            KeyCommands[69].FromByteArray(array, offset + KeyCommands_Offset + 276);
            KeyCommands[70].FromByteArray(array, offset + KeyCommands_Offset + 280);
            KeyCommands[71].FromByteArray(array, offset + KeyCommands_Offset + 284);
            KeyCommands[72].FromByteArray(array, offset + KeyCommands_Offset + 288);
            KeyCommands[73].FromByteArray(array, offset + KeyCommands_Offset + 292);
            KeyCommands[74].FromByteArray(array, offset + KeyCommands_Offset + 296);
            KeyCommands[75].FromByteArray(array, offset + KeyCommands_Offset + 300);
            KeyCommands[76].FromByteArray(array, offset + KeyCommands_Offset + 304);
            KeyCommands[77].FromByteArray(array, offset + KeyCommands_Offset + 308);
            KeyCommands[78].FromByteArray(array, offset + KeyCommands_Offset + 312);
            KeyCommands[79].FromByteArray(array, offset + KeyCommands_Offset + 316);
            KeyCommands[80].FromByteArray(array, offset + KeyCommands_Offset + 320);
            KeyCommands[81].FromByteArray(array, offset + KeyCommands_Offset + 324);
            KeyCommands[82].FromByteArray(array, offset + KeyCommands_Offset + 328);
            KeyCommands[83].FromByteArray(array, offset + KeyCommands_Offset + 332);
            KeyCommands[84].FromByteArray(array, offset + KeyCommands_Offset + 336);
            KeyCommands[85].FromByteArray(array, offset + KeyCommands_Offset + 340);
            KeyCommands[86].FromByteArray(array, offset + KeyCommands_Offset + 344);
            KeyCommands[87].FromByteArray(array, offset + KeyCommands_Offset + 348);
            KeyCommands[88].FromByteArray(array, offset + KeyCommands_Offset + 352);
            KeyCommands[89].FromByteArray(array, offset + KeyCommands_Offset + 356);
            KeyCommands[90].FromByteArray(array, offset + KeyCommands_Offset + 360);
            KeyCommands[91].FromByteArray(array, offset + KeyCommands_Offset + 364);
            KeyCommands[92].FromByteArray(array, offset + KeyCommands_Offset + 368);
            KeyCommands[93].FromByteArray(array, offset + KeyCommands_Offset + 372);
            KeyCommands[94].FromByteArray(array, offset + KeyCommands_Offset + 376);
            KeyCommands[95].FromByteArray(array, offset + KeyCommands_Offset + 380);
            KeyCommands[96].FromByteArray(array, offset + KeyCommands_Offset + 384);
            KeyCommands[97].FromByteArray(array, offset + KeyCommands_Offset + 388);
            KeyCommands[98].FromByteArray(array, offset + KeyCommands_Offset + 392);
            KeyCommands[99].FromByteArray(array, offset + KeyCommands_Offset + 396);
            KeyCommands[100].FromByteArray(array, offset + KeyCommands_Offset + 400);
            KeyCommands[101].FromByteArray(array, offset + KeyCommands_Offset + 404);
            KeyCommands[102].FromByteArray(array, offset + KeyCommands_Offset + 408);
            KeyCommands[103].FromByteArray(array, offset + KeyCommands_Offset + 412);
            KeyCommands[104].FromByteArray(array, offset + KeyCommands_Offset + 416);
            KeyCommands[105].FromByteArray(array, offset + KeyCommands_Offset + 420);
            KeyCommands[106].FromByteArray(array, offset + KeyCommands_Offset + 424);
            KeyCommands[107].FromByteArray(array, offset + KeyCommands_Offset + 428);
            KeyCommands[108].FromByteArray(array, offset + KeyCommands_Offset + 432);
            KeyCommands[109].FromByteArray(array, offset + KeyCommands_Offset + 436);
            KeyCommands[110].FromByteArray(array, offset + KeyCommands_Offset + 440);
            KeyCommands[111].FromByteArray(array, offset + KeyCommands_Offset + 444);
            KeyCommands[112].FromByteArray(array, offset + KeyCommands_Offset + 448);
            KeyCommands[113].FromByteArray(array, offset + KeyCommands_Offset + 452);
            KeyCommands[114].FromByteArray(array, offset + KeyCommands_Offset + 456);
            KeyCommands[115].FromByteArray(array, offset + KeyCommands_Offset + 460);
            KeyCommands[116].FromByteArray(array, offset + KeyCommands_Offset + 464);
            KeyCommands[117].FromByteArray(array, offset + KeyCommands_Offset + 468);
            KeyCommands[118].FromByteArray(array, offset + KeyCommands_Offset + 472);
            KeyCommands[119].FromByteArray(array, offset + KeyCommands_Offset + 476);
            KeyCommands[120].FromByteArray(array, offset + KeyCommands_Offset + 480);
            KeyCommands[121].FromByteArray(array, offset + KeyCommands_Offset + 484);
            KeyCommands[122].FromByteArray(array, offset + KeyCommands_Offset + 488);
            KeyCommands[123].FromByteArray(array, offset + KeyCommands_Offset + 492);
            KeyCommands[124].FromByteArray(array, offset + KeyCommands_Offset + 496);
            KeyCommands[125].FromByteArray(array, offset + KeyCommands_Offset + 500);
            KeyCommands[126].FromByteArray(array, offset + KeyCommands_Offset + 504);
            // Entry 127 is at +508, which is offset + 3860. It is the midpoint, and the next entry
            // starts at offset + 3864.
            KeyCommands[127].FromByteArray(array, offset + KeyCommands_Offset + 508);
            KeyCommands[128].FromByteArray(array, offset + KeyCommands_Offset + 512);
            KeyCommands[129].FromByteArray(array, offset + KeyCommands_Offset + 516);
            KeyCommands[130].FromByteArray(array, offset + KeyCommands_Offset + 520);
            KeyCommands[131].FromByteArray(array, offset + KeyCommands_Offset + 524);
            KeyCommands[132].FromByteArray(array, offset + KeyCommands_Offset + 528);
            KeyCommands[133].FromByteArray(array, offset + KeyCommands_Offset + 532);
            KeyCommands[134].FromByteArray(array, offset + KeyCommands_Offset + 536);
            KeyCommands[135].FromByteArray(array, offset + KeyCommands_Offset + 540);
            KeyCommands[136].FromByteArray(array, offset + KeyCommands_Offset + 544);
            KeyCommands[137].FromByteArray(array, offset + KeyCommands_Offset + 548);
            KeyCommands[138].FromByteArray(array, offset + KeyCommands_Offset + 552);
            KeyCommands[139].FromByteArray(array, offset + KeyCommands_Offset + 556);
            KeyCommands[140].FromByteArray(array, offset + KeyCommands_Offset + 560);
            KeyCommands[141].FromByteArray(array, offset + KeyCommands_Offset + 564);
            KeyCommands[142].FromByteArray(array, offset + KeyCommands_Offset + 568);
            KeyCommands[143].FromByteArray(array, offset + KeyCommands_Offset + 572);
            KeyCommands[144].FromByteArray(array, offset + KeyCommands_Offset + 576);
            KeyCommands[145].FromByteArray(array, offset + KeyCommands_Offset + 580);
            KeyCommands[146].FromByteArray(array, offset + KeyCommands_Offset + 584);
            KeyCommands[147].FromByteArray(array, offset + KeyCommands_Offset + 588);
            KeyCommands[148].FromByteArray(array, offset + KeyCommands_Offset + 592);
            KeyCommands[149].FromByteArray(array, offset + KeyCommands_Offset + 596);
            KeyCommands[150].FromByteArray(array, offset + KeyCommands_Offset + 600);
            KeyCommands[151].FromByteArray(array, offset + KeyCommands_Offset + 604);
            KeyCommands[152].FromByteArray(array, offset + KeyCommands_Offset + 608);
            KeyCommands[153].FromByteArray(array, offset + KeyCommands_Offset + 612);
            KeyCommands[154].FromByteArray(array, offset + KeyCommands_Offset + 616);
            KeyCommands[155].FromByteArray(array, offset + KeyCommands_Offset + 620);
            KeyCommands[156].FromByteArray(array, offset + KeyCommands_Offset + 624);
            KeyCommands[157].FromByteArray(array, offset + KeyCommands_Offset + 628);
            KeyCommands[158].FromByteArray(array, offset + KeyCommands_Offset + 632);
            KeyCommands[159].FromByteArray(array, offset + KeyCommands_Offset + 636);
            KeyCommands[160].FromByteArray(array, offset + KeyCommands_Offset + 640);
            KeyCommands[161].FromByteArray(array, offset + KeyCommands_Offset + 644);
            KeyCommands[162].FromByteArray(array, offset + KeyCommands_Offset + 648);
            KeyCommands[163].FromByteArray(array, offset + KeyCommands_Offset + 652);
            KeyCommands[164].FromByteArray(array, offset + KeyCommands_Offset + 656);
            KeyCommands[165].FromByteArray(array, offset + KeyCommands_Offset + 660);
            KeyCommands[166].FromByteArray(array, offset + KeyCommands_Offset + 664);
            KeyCommands[167].FromByteArray(array, offset + KeyCommands_Offset + 668);
            KeyCommands[168].FromByteArray(array, offset + KeyCommands_Offset + 672);
            KeyCommands[169].FromByteArray(array, offset + KeyCommands_Offset + 676);
            KeyCommands[170].FromByteArray(array, offset + KeyCommands_Offset + 680);
            KeyCommands[171].FromByteArray(array, offset + KeyCommands_Offset + 684);
            KeyCommands[172].FromByteArray(array, offset + KeyCommands_Offset + 688);
            KeyCommands[173].FromByteArray(array, offset + KeyCommands_Offset + 692);
            KeyCommands[174].FromByteArray(array, offset + KeyCommands_Offset + 696);
            KeyCommands[175].FromByteArray(array, offset + KeyCommands_Offset + 700);
            KeyCommands[176].FromByteArray(array, offset + KeyCommands_Offset + 704);
            KeyCommands[177].FromByteArray(array, offset + KeyCommands_Offset + 708);
            KeyCommands[178].FromByteArray(array, offset + KeyCommands_Offset + 712);
            KeyCommands[179].FromByteArray(array, offset + KeyCommands_Offset + 716);
            KeyCommands[180].FromByteArray(array, offset + KeyCommands_Offset + 720);
            KeyCommands[181].FromByteArray(array, offset + KeyCommands_Offset + 724);
            KeyCommands[182].FromByteArray(array, offset + KeyCommands_Offset + 728);
            KeyCommands[183].FromByteArray(array, offset + KeyCommands_Offset + 732);
            KeyCommands[184].FromByteArray(array, offset + KeyCommands_Offset + 736);
            KeyCommands[185].FromByteArray(array, offset + KeyCommands_Offset + 740);
            KeyCommands[186].FromByteArray(array, offset + KeyCommands_Offset + 744);
            KeyCommands[187].FromByteArray(array, offset + KeyCommands_Offset + 748);
            KeyCommands[188].FromByteArray(array, offset + KeyCommands_Offset + 752);
            KeyCommands[189].FromByteArray(array, offset + KeyCommands_Offset + 756);
            KeyCommands[190].FromByteArray(array, offset + KeyCommands_Offset + 760);
            // Entry 191 is at +764, which is offset + 4116, the last entry of the third quarter.
            KeyCommands[191].FromByteArray(array, offset + KeyCommands_Offset + 764);
            KeyCommands[192].FromByteArray(array, offset + KeyCommands_Offset + 768);
            KeyCommands[193].FromByteArray(array, offset + KeyCommands_Offset + 772);
            KeyCommands[194].FromByteArray(array, offset + KeyCommands_Offset + 776);
            KeyCommands[195].FromByteArray(array, offset + KeyCommands_Offset + 780);
            KeyCommands[196].FromByteArray(array, offset + KeyCommands_Offset + 784);
            KeyCommands[197].FromByteArray(array, offset + KeyCommands_Offset + 788);
            KeyCommands[198].FromByteArray(array, offset + KeyCommands_Offset + 792);
            KeyCommands[199].FromByteArray(array, offset + KeyCommands_Offset + 796);
            KeyCommands[200].FromByteArray(array, offset + KeyCommands_Offset + 800);
            KeyCommands[201].FromByteArray(array, offset + KeyCommands_Offset + 804);
            KeyCommands[202].FromByteArray(array, offset + KeyCommands_Offset + 808);
            KeyCommands[203].FromByteArray(array, offset + KeyCommands_Offset + 812);
            KeyCommands[204].FromByteArray(array, offset + KeyCommands_Offset + 816);
            KeyCommands[205].FromByteArray(array, offset + KeyCommands_Offset + 820);
            KeyCommands[206].FromByteArray(array, offset + KeyCommands_Offset + 824);
            KeyCommands[207].FromByteArray(array, offset + KeyCommands_Offset + 828);
            KeyCommands[208].FromByteArray(array, offset + KeyCommands_Offset + 832);
            KeyCommands[209].FromByteArray(array, offset + KeyCommands_Offset + 836);
            KeyCommands[210].FromByteArray(array, offset + KeyCommands_Offset + 840);
            KeyCommands[211].FromByteArray(array, offset + KeyCommands_Offset + 844);
            KeyCommands[212].FromByteArray(array, offset + KeyCommands_Offset + 848);
            KeyCommands[213].FromByteArray(array, offset + KeyCommands_Offset + 852);
            KeyCommands[214].FromByteArray(array, offset + KeyCommands_Offset + 856);
            KeyCommands[215].FromByteArray(array, offset + KeyCommands_Offset + 860);
            KeyCommands[216].FromByteArray(array, offset + KeyCommands_Offset + 864);
            KeyCommands[217].FromByteArray(array, offset + KeyCommands_Offset + 868);
            KeyCommands[218].FromByteArray(array, offset + KeyCommands_Offset + 872);
            KeyCommands[219].FromByteArray(array, offset + KeyCommands_Offset + 876);
            KeyCommands[220].FromByteArray(array, offset + KeyCommands_Offset + 880);
            KeyCommands[221].FromByteArray(array, offset + KeyCommands_Offset + 884);
            KeyCommands[222].FromByteArray(array, offset + KeyCommands_Offset + 888);
            KeyCommands[223].FromByteArray(array, offset + KeyCommands_Offset + 892);
            KeyCommands[224].FromByteArray(array, offset + KeyCommands_Offset + 896);
            KeyCommands[225].FromByteArray(array, offset + KeyCommands_Offset + 900);
            KeyCommands[226].FromByteArray(array, offset + KeyCommands_Offset + 904);
            KeyCommands[227].FromByteArray(array, offset + KeyCommands_Offset + 908);
            KeyCommands[228].FromByteArray(array, offset + KeyCommands_Offset + 912);
            KeyCommands[229].FromByteArray(array, offset + KeyCommands_Offset + 916);
            KeyCommands[230].FromByteArray(array, offset + KeyCommands_Offset + 920);
            KeyCommands[231].FromByteArray(array, offset + KeyCommands_Offset + 924);
            KeyCommands[232].FromByteArray(array, offset + KeyCommands_Offset + 928);
            KeyCommands[233].FromByteArray(array, offset + KeyCommands_Offset + 932);
            KeyCommands[234].FromByteArray(array, offset + KeyCommands_Offset + 936);
            KeyCommands[235].FromByteArray(array, offset + KeyCommands_Offset + 940);
            KeyCommands[236].FromByteArray(array, offset + KeyCommands_Offset + 944);
            KeyCommands[237].FromByteArray(array, offset + KeyCommands_Offset + 948);
            KeyCommands[238].FromByteArray(array, offset + KeyCommands_Offset + 952);
            KeyCommands[239].FromByteArray(array, offset + KeyCommands_Offset + 956);
            KeyCommands[240].FromByteArray(array, offset + KeyCommands_Offset + 960);
            KeyCommands[241].FromByteArray(array, offset + KeyCommands_Offset + 964);
            KeyCommands[242].FromByteArray(array, offset + KeyCommands_Offset + 968);
            KeyCommands[243].FromByteArray(array, offset + KeyCommands_Offset + 972);
            KeyCommands[244].FromByteArray(array, offset + KeyCommands_Offset + 976);
            KeyCommands[245].FromByteArray(array, offset + KeyCommands_Offset + 980);
            KeyCommands[246].FromByteArray(array, offset + KeyCommands_Offset + 984);
            KeyCommands[247].FromByteArray(array, offset + KeyCommands_Offset + 988);
            KeyCommands[248].FromByteArray(array, offset + KeyCommands_Offset + 992);
            KeyCommands[249].FromByteArray(array, offset + KeyCommands_Offset + 996);
            KeyCommands[250].FromByteArray(array, offset + KeyCommands_Offset + 1000);
            KeyCommands[251].FromByteArray(array, offset + KeyCommands_Offset + 1004);
            KeyCommands[252].FromByteArray(array, offset + KeyCommands_Offset + 1008);
            KeyCommands[253].FromByteArray(array, offset + KeyCommands_Offset + 1012);
            KeyCommands[254].FromByteArray(array, offset + KeyCommands_Offset + 1016);
            // The last entry, 255, is read at offset + 3352 + 1020 = offset + 4372 and runs
            // through offset + 4375, the final byte of the 4376-byte record. For a record at
            // offset 4376, directly after another one, that is positions 8748 through 8751.
            KeyCommands[255].FromByteArray(array, offset + KeyCommands_Offset + 1020);
        }


        /// <summary>
        /// Writes every field back into array starting at offset, using the same constants and the
        /// same order as FromByteArray. A record read and then written at the same offset therefore
        /// goes back to the same positions. The record occupies offset through offset + 4375, so
        /// the list has to reach that far. A throw partway leaves some fields written and the rest
        /// of the list as it was.
        /// </summary>
        public void ToByteArray(IList<byte> array, int offset)
        {
            // The shared block is written first. Any byte it placed at 3258 or beyond, relative to
            // offset, would be overwritten by the MD5 writes that follow, so its region has to
            // stay within the 3258 bytes before MD5_Offset.
            Base.ToByteArray(array, offset + Base_Offset);
            // The MD5 entries go to offset + 3258 through offset + 3273, four bytes each.
            MD5[0].ToByteArray(array, offset + MD5_Offset);
            MD5[1].ToByteArray(array, offset + MD5_Offset + 4);
            MD5[2].ToByteArray(array, offset + MD5_Offset + 8);
            MD5[3].ToByteArray(array, offset + MD5_Offset + 12);
            // PanelMemorySize goes to offset + 3274, directly after the last MD5 entry.
            PanelMemorySize.ToByteArray(array, offset + PanelMemorySize_Offset);
            MaxLevelWidth.ToByteArray(array, offset + MaxLevelWidth_Offset);
            MaxLevelHeight.ToByteArray(array, offset + MaxLevelHeight_Offset);
            AGARequired.ToByteArray(array, offset + AGARequired_Offset);
            BPDepth.ToByteArray(array, offset + BPDepth_Offset);
            AGASpriteMode.ToByteArray(array, offset + AGASpriteMode_Offset);
            XFillSizeM1.ToByteArray(array, offset + XFillSizeM1_Offset);
            CopListFlags.ToByteArray(array, offset + CopListFlags_Offset);
            // The padding bytes are written back from the values loaded into them, covering record
            // bytes 3287 through 3289.
            Padding[0].ToByteArray(array, offset + Padding_Offset);
            Padding[1].ToByteArray(array, offset + Padding_Offset + 1);
            Padding[2].ToByteArray(array, offset + Padding_Offset + 2);
            ScreenModulo.ToByteArray(array, offset + ScreenModulo_Offset);
            BPSize.ToByteArray(array, offset + BPSize_Offset);
            XWidthAdjust.ToByteArray(array, offset + XWidthAdjust_Offset);
            XCenterAdjust.ToByteArray(array, offset + XCenterAdjust_Offset);
            YFillSizeM1.ToByteArray(array, offset + YFillSizeM1_Offset);
            CopListColors.ToByteArray(array, offset + CopListColors_Offset);
            BPLCon4.ToByteArray(array, offset + BPLCon4_Offset);
            // The eleven counts go back to offset + 3302 through offset + 3323 with whatever
            // values the fields hold. This method does not recompute them from any collection.
            MusicCount.ToByteArray(array, offset + MusicCount_Offset);
            ActorCount.ToByteArray(array, offset + ActorCount_Offset);
            BlockCount.ToByteArray(array, offset + BlockCount_Offset);
            AnimFiveCount.ToByteArray(array, offset + AnimFiveCount_Offset);
            SoundCount.ToByteArray(array, offset + SoundCount_Offset);
            TeleporterCount.ToByteArray(array, offset + TeleporterCount_Offset);
            AnimationCount.ToByteArray(array, offset + AnimationCount_Offset);
            FrameCount.ToByteArray(array, offset + FrameCount_Offset);
            ImageCount.ToByteArray(array, offset + ImageCount_Offset);
            SpriteCount.ToByteArray(array, offset + SpriteCount_Offset);
            MapCount.ToByteArray(array, offset + MapCount_Offset);
            IsEHB.ToByteArray(array, offset + IsEHB_Offset);
            DoubleCopper.ToByteArray(array, offset + DoubleCopper_Offset);
            BufferHeight.ToByteArray(array, offset + BufferHeight_Offset);
            BufferHeightCork.ToByteArray(array, offset + BufferHeightCork_Offset);
            MaxBufferHeight.ToByteArray(array, offset + MaxBufferHeight_Offset);
            ControlWordSize.ToByteArray(array, offset + ControlWordSize_Offset);
            ControlWordTotalSize.ToByteArray(array, offset + ControlWordTotalSize_Offset);
            SpriteMoves.ToByteArray(array, offset + SpriteMoves_Offset);
            ReadCD32Buttons.ToByteArray(array, offset + ReadCD32Buttons_Offset);
            CopperLeftStart.ToByteArray(array, offset + CopperLeftStart_Offset);
            CopperRightEnd.ToByteArray(array, offset + CopperRightEnd_Offset);
            // The three longs are the last single fields written before the table, at offset +
            // 3340, + 3344 and + 3348.
            SpriteParallaxStart.ToByteArray(array, offset + SpriteParallaxStart_Offset);
            OriginalSplashLength.ToByteArray(array, offset + OriginalSplashLength_Offset);
            NewSplashLength.ToByteArray(array, offset + NewSplashLength_Offset);
            // The table is written in the same explicit pattern as it is read, entry i at offset +
            // 3352 + 4 × i. Adding or removing an entry means matching edits here, in
            // FromByteArray, in the array length and in SizeOf.
            KeyCommands[0].ToByteArray(array, offset + KeyCommands_Offset);
            KeyCommands[1].ToByteArray(array, offset + KeyCommands_Offset + 4);
            KeyCommands[2].ToByteArray(array, offset + KeyCommands_Offset + 8);
            KeyCommands[3].ToByteArray(array, offset + KeyCommands_Offset + 12);
            KeyCommands[4].ToByteArray(array, offset + KeyCommands_Offset + 16);
            KeyCommands[5].ToByteArray(array, offset + KeyCommands_Offset + 20);
            KeyCommands[6].ToByteArray(array, offset + KeyCommands_Offset + 24);
            KeyCommands[7].ToByteArray(array, offset + KeyCommands_Offset + 28);
            KeyCommands[8].ToByteArray(array, offset + KeyCommands_Offset + 32);
            KeyCommands[9].ToByteArray(array, offset + KeyCommands_Offset + 36);
            KeyCommands[10].ToByteArray(array, offset + KeyCommands_Offset + 40);
            KeyCommands[11].ToByteArray(array, offset + KeyCommands_Offset + 44);
            KeyCommands[12].ToByteArray(array, offset + KeyCommands_Offset + 48);
            KeyCommands[13].ToByteArray(array, offset + KeyCommands_Offset + 52);
            KeyCommands[14].ToByteArray(array, offset + KeyCommands_Offset + 56);
            KeyCommands[15].ToByteArray(array, offset + KeyCommands_Offset + 60);
            KeyCommands[16].ToByteArray(array, offset + KeyCommands_Offset + 64);
            KeyCommands[17].ToByteArray(array, offset + KeyCommands_Offset + 68);
            KeyCommands[18].ToByteArray(array, offset + KeyCommands_Offset + 72);
            KeyCommands[19].ToByteArray(array, offset + KeyCommands_Offset + 76);
            KeyCommands[20].ToByteArray(array, offset + KeyCommands_Offset + 80);
            KeyCommands[21].ToByteArray(array, offset + KeyCommands_Offset + 84);
            KeyCommands[22].ToByteArray(array, offset + KeyCommands_Offset + 88);
            KeyCommands[23].ToByteArray(array, offset + KeyCommands_Offset + 92);
            KeyCommands[24].ToByteArray(array, offset + KeyCommands_Offset + 96);
            KeyCommands[25].ToByteArray(array, offset + KeyCommands_Offset + 100);
            KeyCommands[26].ToByteArray(array, offset + KeyCommands_Offset + 104);
            KeyCommands[27].ToByteArray(array, offset + KeyCommands_Offset + 108);
            KeyCommands[28].ToByteArray(array, offset + KeyCommands_Offset + 112);
            KeyCommands[29].ToByteArray(array, offset + KeyCommands_Offset + 116);
            KeyCommands[30].ToByteArray(array, offset + KeyCommands_Offset + 120);
            KeyCommands[31].ToByteArray(array, offset + KeyCommands_Offset + 124);
            KeyCommands[32].ToByteArray(array, offset + KeyCommands_Offset + 128);
            KeyCommands[33].ToByteArray(array, offset + KeyCommands_Offset + 132);
            KeyCommands[34].ToByteArray(array, offset + KeyCommands_Offset + 136);
            KeyCommands[35].ToByteArray(array, offset + KeyCommands_Offset + 140);
            KeyCommands[36].ToByteArray(array, offset + KeyCommands_Offset + 144);
            KeyCommands[37].ToByteArray(array, offset + KeyCommands_Offset + 148);
            KeyCommands[38].ToByteArray(array, offset + KeyCommands_Offset + 152);
            KeyCommands[39].ToByteArray(array, offset + KeyCommands_Offset + 156);
            KeyCommands[40].ToByteArray(array, offset + KeyCommands_Offset + 160);
            KeyCommands[41].ToByteArray(array, offset + KeyCommands_Offset + 164);
            KeyCommands[42].ToByteArray(array, offset + KeyCommands_Offset + 168);
            KeyCommands[43].ToByteArray(array, offset + KeyCommands_Offset + 172);
            KeyCommands[44].ToByteArray(array, offset + KeyCommands_Offset + 176);
            KeyCommands[45].ToByteArray(array, offset + KeyCommands_Offset + 180);
            KeyCommands[46].ToByteArray(array, offset + KeyCommands_Offset + 184);
            KeyCommands[47].ToByteArray(array, offset + KeyCommands_Offset + 188);
            KeyCommands[48].ToByteArray(array, offset + KeyCommands_Offset + 192);
            KeyCommands[49].ToByteArray(array, offset + KeyCommands_Offset + 196);
            KeyCommands[50].ToByteArray(array, offset + KeyCommands_Offset + 200);
            KeyCommands[51].ToByteArray(array, offset + KeyCommands_Offset + 204);
            KeyCommands[52].ToByteArray(array, offset + KeyCommands_Offset + 208);
            KeyCommands[53].ToByteArray(array, offset + KeyCommands_Offset + 212);
            KeyCommands[54].ToByteArray(array, offset + KeyCommands_Offset + 216);
            KeyCommands[55].ToByteArray(array, offset + KeyCommands_Offset + 220);
            KeyCommands[56].ToByteArray(array, offset + KeyCommands_Offset + 224);
            KeyCommands[57].ToByteArray(array, offset + KeyCommands_Offset + 228);
            KeyCommands[58].ToByteArray(array, offset + KeyCommands_Offset + 232);
            KeyCommands[59].ToByteArray(array, offset + KeyCommands_Offset + 236);
            KeyCommands[60].ToByteArray(array, offset + KeyCommands_Offset + 240);
            KeyCommands[61].ToByteArray(array, offset + KeyCommands_Offset + 244);
            KeyCommands[62].ToByteArray(array, offset + KeyCommands_Offset + 248);
            KeyCommands[63].ToByteArray(array, offset + KeyCommands_Offset + 252);
            // Entry 64 is at +256, which is offset + 3608, and begins the second quarter of the
            // table.
            KeyCommands[64].ToByteArray(array, offset + KeyCommands_Offset + 256);
            KeyCommands[65].ToByteArray(array, offset + KeyCommands_Offset + 260);
            KeyCommands[66].ToByteArray(array, offset + KeyCommands_Offset + 264);
            KeyCommands[67].ToByteArray(array, offset + KeyCommands_Offset + 268);
            KeyCommands[68].ToByteArray(array, offset + KeyCommands_Offset + 272);
            KeyCommands[69].ToByteArray(array, offset + KeyCommands_Offset + 276);
            KeyCommands[70].ToByteArray(array, offset + KeyCommands_Offset + 280);
            KeyCommands[71].ToByteArray(array, offset + KeyCommands_Offset + 284);
            KeyCommands[72].ToByteArray(array, offset + KeyCommands_Offset + 288);
            KeyCommands[73].ToByteArray(array, offset + KeyCommands_Offset + 292);
            KeyCommands[74].ToByteArray(array, offset + KeyCommands_Offset + 296);
            KeyCommands[75].ToByteArray(array, offset + KeyCommands_Offset + 300);
            KeyCommands[76].ToByteArray(array, offset + KeyCommands_Offset + 304);
            KeyCommands[77].ToByteArray(array, offset + KeyCommands_Offset + 308);
            KeyCommands[78].ToByteArray(array, offset + KeyCommands_Offset + 312);
            KeyCommands[79].ToByteArray(array, offset + KeyCommands_Offset + 316);
            KeyCommands[80].ToByteArray(array, offset + KeyCommands_Offset + 320);
            KeyCommands[81].ToByteArray(array, offset + KeyCommands_Offset + 324);
            KeyCommands[82].ToByteArray(array, offset + KeyCommands_Offset + 328);
            KeyCommands[83].ToByteArray(array, offset + KeyCommands_Offset + 332);
            KeyCommands[84].ToByteArray(array, offset + KeyCommands_Offset + 336);
            KeyCommands[85].ToByteArray(array, offset + KeyCommands_Offset + 340);
            KeyCommands[86].ToByteArray(array, offset + KeyCommands_Offset + 344);
            KeyCommands[87].ToByteArray(array, offset + KeyCommands_Offset + 348);
            KeyCommands[88].ToByteArray(array, offset + KeyCommands_Offset + 352);
            KeyCommands[89].ToByteArray(array, offset + KeyCommands_Offset + 356);
            KeyCommands[90].ToByteArray(array, offset + KeyCommands_Offset + 360);
            KeyCommands[91].ToByteArray(array, offset + KeyCommands_Offset + 364);
            KeyCommands[92].ToByteArray(array, offset + KeyCommands_Offset + 368);
            KeyCommands[93].ToByteArray(array, offset + KeyCommands_Offset + 372);
            KeyCommands[94].ToByteArray(array, offset + KeyCommands_Offset + 376);
            KeyCommands[95].ToByteArray(array, offset + KeyCommands_Offset + 380);
            KeyCommands[96].ToByteArray(array, offset + KeyCommands_Offset + 384);
            KeyCommands[97].ToByteArray(array, offset + KeyCommands_Offset + 388);
            KeyCommands[98].ToByteArray(array, offset + KeyCommands_Offset + 392);
            KeyCommands[99].ToByteArray(array, offset + KeyCommands_Offset + 396);
            KeyCommands[100].ToByteArray(array, offset + KeyCommands_Offset + 400);
            KeyCommands[101].ToByteArray(array, offset + KeyCommands_Offset + 404);
            KeyCommands[102].ToByteArray(array, offset + KeyCommands_Offset + 408);
            KeyCommands[103].ToByteArray(array, offset + KeyCommands_Offset + 412);
            KeyCommands[104].ToByteArray(array, offset + KeyCommands_Offset + 416);
            KeyCommands[105].ToByteArray(array, offset + KeyCommands_Offset + 420);
            KeyCommands[106].ToByteArray(array, offset + KeyCommands_Offset + 424);
            KeyCommands[107].ToByteArray(array, offset + KeyCommands_Offset + 428);
            KeyCommands[108].ToByteArray(array, offset + KeyCommands_Offset + 432);
            KeyCommands[109].ToByteArray(array, offset + KeyCommands_Offset + 436);
            KeyCommands[110].ToByteArray(array, offset + KeyCommands_Offset + 440);
            KeyCommands[111].ToByteArray(array, offset + KeyCommands_Offset + 444);
            KeyCommands[112].ToByteArray(array, offset + KeyCommands_Offset + 448);
            KeyCommands[113].ToByteArray(array, offset + KeyCommands_Offset + 452);
            KeyCommands[114].ToByteArray(array, offset + KeyCommands_Offset + 456);
            KeyCommands[115].ToByteArray(array, offset + KeyCommands_Offset + 460);
            KeyCommands[116].ToByteArray(array, offset + KeyCommands_Offset + 464);
            KeyCommands[117].ToByteArray(array, offset + KeyCommands_Offset + 468);
            KeyCommands[118].ToByteArray(array, offset + KeyCommands_Offset + 472);
            KeyCommands[119].ToByteArray(array, offset + KeyCommands_Offset + 476);
            KeyCommands[120].ToByteArray(array, offset + KeyCommands_Offset + 480);
            KeyCommands[121].ToByteArray(array, offset + KeyCommands_Offset + 484);
            KeyCommands[122].ToByteArray(array, offset + KeyCommands_Offset + 488);
            KeyCommands[123].ToByteArray(array, offset + KeyCommands_Offset + 492);
            KeyCommands[124].ToByteArray(array, offset + KeyCommands_Offset + 496);
            KeyCommands[125].ToByteArray(array, offset + KeyCommands_Offset + 500);
            KeyCommands[126].ToByteArray(array, offset + KeyCommands_Offset + 504);
            KeyCommands[127].ToByteArray(array, offset + KeyCommands_Offset + 508);
            KeyCommands[128].ToByteArray(array, offset + KeyCommands_Offset + 512);
            KeyCommands[129].ToByteArray(array, offset + KeyCommands_Offset + 516);
            KeyCommands[130].ToByteArray(array, offset + KeyCommands_Offset + 520);
            KeyCommands[131].ToByteArray(array, offset + KeyCommands_Offset + 524);
            KeyCommands[132].ToByteArray(array, offset + KeyCommands_Offset + 528);
            KeyCommands[133].ToByteArray(array, offset + KeyCommands_Offset + 532);
            KeyCommands[134].ToByteArray(array, offset + KeyCommands_Offset + 536);
            KeyCommands[135].ToByteArray(array, offset + KeyCommands_Offset + 540);
            KeyCommands[136].ToByteArray(array, offset + KeyCommands_Offset + 544);
            KeyCommands[137].ToByteArray(array, offset + KeyCommands_Offset + 548);
            KeyCommands[138].ToByteArray(array, offset + KeyCommands_Offset + 552);
            KeyCommands[139].ToByteArray(array, offset + KeyCommands_Offset + 556);
            KeyCommands[140].ToByteArray(array, offset + KeyCommands_Offset + 560);
            KeyCommands[141].ToByteArray(array, offset + KeyCommands_Offset + 564);
            KeyCommands[142].ToByteArray(array, offset + KeyCommands_Offset + 568);
            KeyCommands[143].ToByteArray(array, offset + KeyCommands_Offset + 572);
            KeyCommands[144].ToByteArray(array, offset + KeyCommands_Offset + 576);
            KeyCommands[145].ToByteArray(array, offset + KeyCommands_Offset + 580);
            KeyCommands[146].ToByteArray(array, offset + KeyCommands_Offset + 584);
            KeyCommands[147].ToByteArray(array, offset + KeyCommands_Offset + 588);
            KeyCommands[148].ToByteArray(array, offset + KeyCommands_Offset + 592);
            KeyCommands[149].ToByteArray(array, offset + KeyCommands_Offset + 596);
            KeyCommands[150].ToByteArray(array, offset + KeyCommands_Offset + 600);
            KeyCommands[151].ToByteArray(array, offset + KeyCommands_Offset + 604);
            KeyCommands[152].ToByteArray(array, offset + KeyCommands_Offset + 608);
            KeyCommands[153].ToByteArray(array, offset + KeyCommands_Offset + 612);
            KeyCommands[154].ToByteArray(array, offset + KeyCommands_Offset + 616);
            KeyCommands[155].ToByteArray(array, offset + KeyCommands_Offset + 620);
            KeyCommands[156].ToByteArray(array, offset + KeyCommands_Offset + 624);
            KeyCommands[157].ToByteArray(array, offset + KeyCommands_Offset + 628);
            KeyCommands[158].ToByteArray(array, offset + KeyCommands_Offset + 632);
            KeyCommands[159].ToByteArray(array, offset + KeyCommands_Offset + 636);
            KeyCommands[160].ToByteArray(array, offset + KeyCommands_Offset + 640);
            KeyCommands[161].ToByteArray(array, offset + KeyCommands_Offset + 644);
            KeyCommands[162].ToByteArray(array, offset + KeyCommands_Offset + 648);
            KeyCommands[163].ToByteArray(array, offset + KeyCommands_Offset + 652);
            KeyCommands[164].ToByteArray(array, offset + KeyCommands_Offset + 656);
            KeyCommands[165].ToByteArray(array, offset + KeyCommands_Offset + 660);
            KeyCommands[166].ToByteArray(array, offset + KeyCommands_Offset + 664);
            KeyCommands[167].ToByteArray(array, offset + KeyCommands_Offset + 668);
            KeyCommands[168].ToByteArray(array, offset + KeyCommands_Offset + 672);
            KeyCommands[169].ToByteArray(array, offset + KeyCommands_Offset + 676);
            KeyCommands[170].ToByteArray(array, offset + KeyCommands_Offset + 680);
            KeyCommands[171].ToByteArray(array, offset + KeyCommands_Offset + 684);
            KeyCommands[172].ToByteArray(array, offset + KeyCommands_Offset + 688);
            KeyCommands[173].ToByteArray(array, offset + KeyCommands_Offset + 692);
            KeyCommands[174].ToByteArray(array, offset + KeyCommands_Offset + 696);
            KeyCommands[175].ToByteArray(array, offset + KeyCommands_Offset + 700);
            KeyCommands[176].ToByteArray(array, offset + KeyCommands_Offset + 704);
            KeyCommands[177].ToByteArray(array, offset + KeyCommands_Offset + 708);
            KeyCommands[178].ToByteArray(array, offset + KeyCommands_Offset + 712);
            KeyCommands[179].ToByteArray(array, offset + KeyCommands_Offset + 716);
            KeyCommands[180].ToByteArray(array, offset + KeyCommands_Offset + 720);
            KeyCommands[181].ToByteArray(array, offset + KeyCommands_Offset + 724);
            KeyCommands[182].ToByteArray(array, offset + KeyCommands_Offset + 728);
            KeyCommands[183].ToByteArray(array, offset + KeyCommands_Offset + 732);
            KeyCommands[184].ToByteArray(array, offset + KeyCommands_Offset + 736);
            KeyCommands[185].ToByteArray(array, offset + KeyCommands_Offset + 740);
            KeyCommands[186].ToByteArray(array, offset + KeyCommands_Offset + 744);
            KeyCommands[187].ToByteArray(array, offset + KeyCommands_Offset + 748);
            KeyCommands[188].ToByteArray(array, offset + KeyCommands_Offset + 752);
            KeyCommands[189].ToByteArray(array, offset + KeyCommands_Offset + 756);
            KeyCommands[190].ToByteArray(array, offset + KeyCommands_Offset + 760);
            KeyCommands[191].ToByteArray(array, offset + KeyCommands_Offset + 764);
            // Entry 192 is at +768, which is offset + 4120, and begins the last quarter.
            KeyCommands[192].ToByteArray(array, offset + KeyCommands_Offset + 768);
            KeyCommands[193].ToByteArray(array, offset + KeyCommands_Offset + 772);
            KeyCommands[194].ToByteArray(array, offset + KeyCommands_Offset + 776);
            KeyCommands[195].ToByteArray(array, offset + KeyCommands_Offset + 780);
            KeyCommands[196].ToByteArray(array, offset + KeyCommands_Offset + 784);
            KeyCommands[197].ToByteArray(array, offset + KeyCommands_Offset + 788);
            KeyCommands[198].ToByteArray(array, offset + KeyCommands_Offset + 792);
            KeyCommands[199].ToByteArray(array, offset + KeyCommands_Offset + 796);
            KeyCommands[200].ToByteArray(array, offset + KeyCommands_Offset + 800);
            KeyCommands[201].ToByteArray(array, offset + KeyCommands_Offset + 804);
            KeyCommands[202].ToByteArray(array, offset + KeyCommands_Offset + 808);
            KeyCommands[203].ToByteArray(array, offset + KeyCommands_Offset + 812);
            KeyCommands[204].ToByteArray(array, offset + KeyCommands_Offset + 816);
            KeyCommands[205].ToByteArray(array, offset + KeyCommands_Offset + 820);
            KeyCommands[206].ToByteArray(array, offset + KeyCommands_Offset + 824);
            KeyCommands[207].ToByteArray(array, offset + KeyCommands_Offset + 828);
            KeyCommands[208].ToByteArray(array, offset + KeyCommands_Offset + 832);
            KeyCommands[209].ToByteArray(array, offset + KeyCommands_Offset + 836);
            KeyCommands[210].ToByteArray(array, offset + KeyCommands_Offset + 840);
            KeyCommands[211].ToByteArray(array, offset + KeyCommands_Offset + 844);
            KeyCommands[212].ToByteArray(array, offset + KeyCommands_Offset + 848);
            KeyCommands[213].ToByteArray(array, offset + KeyCommands_Offset + 852);
            KeyCommands[214].ToByteArray(array, offset + KeyCommands_Offset + 856);
            KeyCommands[215].ToByteArray(array, offset + KeyCommands_Offset + 860);
            KeyCommands[216].ToByteArray(array, offset + KeyCommands_Offset + 864);
            KeyCommands[217].ToByteArray(array, offset + KeyCommands_Offset + 868);
            KeyCommands[218].ToByteArray(array, offset + KeyCommands_Offset + 872);
            KeyCommands[219].ToByteArray(array, offset + KeyCommands_Offset + 876);
            KeyCommands[220].ToByteArray(array, offset + KeyCommands_Offset + 880);
            KeyCommands[221].ToByteArray(array, offset + KeyCommands_Offset + 884);
            KeyCommands[222].ToByteArray(array, offset + KeyCommands_Offset + 888);
            KeyCommands[223].ToByteArray(array, offset + KeyCommands_Offset + 892);
            KeyCommands[224].ToByteArray(array, offset + KeyCommands_Offset + 896);
            KeyCommands[225].ToByteArray(array, offset + KeyCommands_Offset + 900);
            KeyCommands[226].ToByteArray(array, offset + KeyCommands_Offset + 904);
            KeyCommands[227].ToByteArray(array, offset + KeyCommands_Offset + 908);
            KeyCommands[228].ToByteArray(array, offset + KeyCommands_Offset + 912);
            KeyCommands[229].ToByteArray(array, offset + KeyCommands_Offset + 916);
            KeyCommands[230].ToByteArray(array, offset + KeyCommands_Offset + 920);
            KeyCommands[231].ToByteArray(array, offset + KeyCommands_Offset + 924);
            KeyCommands[232].ToByteArray(array, offset + KeyCommands_Offset + 928);
            KeyCommands[233].ToByteArray(array, offset + KeyCommands_Offset + 932);
            KeyCommands[234].ToByteArray(array, offset + KeyCommands_Offset + 936);
            KeyCommands[235].ToByteArray(array, offset + KeyCommands_Offset + 940);
            KeyCommands[236].ToByteArray(array, offset + KeyCommands_Offset + 944);
            KeyCommands[237].ToByteArray(array, offset + KeyCommands_Offset + 948);
            KeyCommands[238].ToByteArray(array, offset + KeyCommands_Offset + 952);
            KeyCommands[239].ToByteArray(array, offset + KeyCommands_Offset + 956);
            KeyCommands[240].ToByteArray(array, offset + KeyCommands_Offset + 960);
            KeyCommands[241].ToByteArray(array, offset + KeyCommands_Offset + 964);
            KeyCommands[242].ToByteArray(array, offset + KeyCommands_Offset + 968);
            KeyCommands[243].ToByteArray(array, offset + KeyCommands_Offset + 972);
            KeyCommands[244].ToByteArray(array, offset + KeyCommands_Offset + 976);
            KeyCommands[245].ToByteArray(array, offset + KeyCommands_Offset + 980);
            KeyCommands[246].ToByteArray(array, offset + KeyCommands_Offset + 984);
            KeyCommands[247].ToByteArray(array, offset + KeyCommands_Offset + 988);
            KeyCommands[248].ToByteArray(array, offset + KeyCommands_Offset + 992);
            KeyCommands[249].ToByteArray(array, offset + KeyCommands_Offset + 996);
            KeyCommands[250].ToByteArray(array, offset + KeyCommands_Offset + 1000);
            KeyCommands[251].ToByteArray(array, offset + KeyCommands_Offset + 1004);
            KeyCommands[252].ToByteArray(array, offset + KeyCommands_Offset + 1008);
            KeyCommands[253].ToByteArray(array, offset + KeyCommands_Offset + 1012);
            KeyCommands[254].ToByteArray(array, offset + KeyCommands_Offset + 1016);
            // Entry 255 at offset + 4372 is the last write. With it, all 4376 bytes of the record
            // have been covered.
            KeyCommands[255].ToByteArray(array, offset + KeyCommands_Offset + 1020);
        }


        /// <summary>
        /// Total record length: 3352 + 256 × 4 = 4376, the first position past the KeyCommands
        /// table. Neither method refers to it, so it has to be kept in step with the offsets by
        /// hand. A caller laying records end to end would find record n at start + n × 4376, for
        /// example record 2 at start + 8752.
        /// </summary>
        public const int SizeOf = 4376;
    }
}
