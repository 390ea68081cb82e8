/*
 * Converts a map into Mega Drive data: 8x8 patterns, per-tile name-table words, tile animations
 * and the cartridge banks for the level. Export runs the animated tiles through
 * MegaDriveProcessTiles before the static ones, because the animated tiles reserve pattern slots
 * right after the shared base patterns and the static patterns are placed after those slots. Each
 * 16x16 map tile is split into four quadrants. GetMegadrivePattern flattens the tile's layers into
 * one 64-entry pattern, and FindPatternMemory deduplicates that pattern, including flipped copies,
 * against a pattern list. The NameTable and NameTableSpecial words of each tile are later written
 * out as the level's name table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.VM;
using BigGustave;
using CaldaZa;
using ColorMine.ColorSpaces;
using Scorpion.Entities;
using Scorpion.Import.Tiled;

namespace Assets.Scripts.Export.GameMap
{
    public class GameMapMegaDrive : GameMapMegaNeo<Compiler_MegaDrive>
    {
        /// <summary>
        /// 2047 is the highest value an 11-bit tile index can hold; CombinedIndex clamps to it, and
        /// in dynamic mode every main name-table entry points to it.
        /// </summary>
        private const int DynamicTileIndex = 2047;
        /// <summary>
        /// Both counters are set by Export and read by MegaDriveProcessTiles. basePatterns is the
        /// number of shared patterns present before this map, and animPatterns grows by four for
        /// each animated tile.
        /// </summary>
        private int basePatterns = 0;
        private int animPatterns = 0;

        private bool isDynamic => Container.TileModesMD == TileModesMD.Dynamic;
        /// <summary>
        /// Any mode other than TwoPlane is treated as single plane, so foreground pixels are merged
        /// into the one pattern instead of getting a second plane entry.
        /// </summary>
        private bool singlePlane => Container.TileModesMD != TileModesMD.TwoPlane;

        public GameMapMegaDrive(Compiler_MegaDrive Compiler) : base(Compiler)
        {
        }



        public override int BackgroundPanelId
        {
            get
            {
                // The parallax setting may be a constant name, so it is resolved through the VM
                // constant table; the Boolean result of TryParse is not checked.
                VM_Constant.TryParse(Container.MD_Parallax, out var result, false);
                return (int)result;
            }
        }
        
        public override void Export()
        {
            // A two-plane map already uses the second plane for foreground, which is why a
            // parallax panel ID other than zero is rejected.
            if (Container.SuggestedTileMode == TileModesMD.TwoPlane && BackgroundPanelId != 0)
            {
                throw new SimpleException("Dual plane maps do not support parallax. Check panel " +Container.ID);
            }
            MapRoot.TileMode = (int)Container.SuggestedTileMode;
            // SharedDataDict is static, so it is cleared here to keep flags from the previous map
            // out of this one.
            CombinedTileData.SharedDataDict.Clear();
            var dynamicPatterns = Functions_MegaDrive.CreatePatternList(isDynamic ? 64 : 0, false);

            // This is read before the map tiles are processed, so it counts only patterns that
            // already exist; the animated and map patterns of this level are numbered from this
            // value.
            basePatterns = compiler.MD_Pattern_Lookup.Count;
            ProcessMapTiles(Compilers.megadrive);

            // Generate the export from the background tiles
            var basePaletteDictionary =
                Functions_Drawing.GetPaletteDict(CustomPalette, GraphicModes.BP6, false, 0);
            var subPaletteDictionaries = Functions_Drawing.GetSubPaletteDictionaries(CustomPalette, 4);

            var mapPatterns = compiler.RequestMapPatterns(GetBundleId()).JSONClone();

            // The animated pass must come first: it advances animPatterns, and the static pass
            // uses basePatterns + animPatterns as the offset for its own pattern indices.
            var animationData = MegaDriveProcessTiles(compiler, dynamicPatterns, mapPatterns, basePaletteDictionary, subPaletteDictionaries, true);
            MegaDriveProcessTiles(compiler, dynamicPatterns, mapPatterns, basePaletteDictionary, subPaletteDictionaries, false);
            ExportMapTileData(compiler, TileCrunchModeMD);


            // The check happens after both passes, so the map's tile data has already been
            // exported when a map with too many animated tiles is rejected.
            if (animationData.Count > 32)
            {
                throw new SimpleException("On Mega Drive platform, number of tile animations on a level is currently limited to " + 32);
            }
            MapRoot.AnimationCount = animationData.Count;
            ProcessObjects(GraphicModes.BP4, out var objects, out var objectPropertyData);
            FinishHeaderSetup();
            

            if (isDynamic)
            {
                var proj = Manager.Instance.ProjectBase;
                // Each buffer cell needs four patterns (one 16x16 tile is 2x2 patterns). For
                // example, with a 20x14 fill size the map reserves 20*14*4 = 1120 slots, and these
                // must fit beside mapPatterns within MaxPatterns.
                MapRoot.DynamicPatternCount = proj.XFillSize * proj.YFillSize * 4;
                if (mapPatterns.Count + (int)MapRoot.DynamicPatternCount > compiler.MaxPatterns)
                {
                    throw new SimpleException("Buffer too large to support dynamic tiles. Consider shrinking buffer size on project tab.");
                }
            }
            else
            {
                if (mapPatterns.Count >compiler.MaxPatterns)
                {
                    throw new SimpleException("Too many patterns in level " + Container.ID + "! (" + mapPatterns.Count + ", max "+compiler.MaxPatterns +") Consider enabling dynamic tiles on the map.");
                }
            }
            MapRoot.PatternCount = mapPatterns.Count;
            MapRoot.AnimPatternCount = animPatterns;

            var imageBankBytes = compiler.imageBank.OutBytes;
            var framesOnLevel = compiler.RequestMapSubframes(NumericID);
            foreach (var m in framesOnLevel)
            {
                var frame = new Scorpion_ImageData_Subframe_MD();
                frame.FromByteArray(imageBankBytes, m);
                // Image subframes used on this level keep their pattern numbers relative to the
                // level's own patterns, so each is shifted past the base and animated patterns.
                // For example, 100 base patterns plus 8 animated ones move pattern 3 to 111, and
                // the result is written back into the image bank in place.
                frame.Pattern = (BlitzWord)((int)frame.Pattern + (basePatterns + animPatterns));
                frame.ToByteArray(imageBankBytes,m);
            }
            
            var nametable = new List<byte>();
            
            var tileBytes = new List<byte>();
            for (var y = 0; y < Container.Data.height; y++)
            {
                for (var x = 0; x < Container.Data.width; x++)
                {

                    var tile = TileMap[x, y];

                    if (tile == null) continue;
                    var tileData = LookUp[tile.UniqueID];
                    tileBytes.Clear();
                    // Each tile writes its four main words with the first index changing fastest,
                    // then four more words when a foreground or dynamic entry was set in
                    // NameTableSpecial.
                    tileBytes.AddWord(tileData.NameTable[0,0]);
                    tileBytes.AddWord( tileData.NameTable[1, 0]);
                    tileBytes.AddWord(tileData.NameTable[0, 1]);
                    tileBytes.AddWord(tileData.NameTable[1, 1]);
                    if (tileData.HasSpecialTiles)
                    {
                        tileBytes.AddWord(tileData.NameTableSpecial[0, 0]);
                        tileBytes.AddWord(tileData.NameTableSpecial[1, 0]);
                        tileBytes.AddWord(tileData.NameTableSpecial[0, 1]);
                        tileBytes.AddWord(tileData.NameTableSpecial[1, 1]);
                    }
                    compiler.AddToNameTable(nametable, tileBytes);
                }
            }
            ExportMapData(compiler, nametable.ToArray());


             
            

            // The dynamic pattern bank is added even when the map is not dynamic, in which case
            // the list starts with no entries.
            compiler.Cartridge.AddBank("DP", NumericID,
                Functions_MegaDrive.ConvertPatternsToBytes(dynamicPatterns),
                CrunchMode.NoCrunch, "Dynamic pattern data for " + NumericID, -1);
            compiler.Cartridge.AddBank("PP", NumericID, 
                Functions_MegaDrive.ToThreeByteArray(mapPatterns), 
                CrunchMode.NoCrunch,"Pattern data for "+NumericID,  -1);
            ExportMiscData(compiler, objectPropertyData, objects);
            
            var mapAnimationData = new List<byte>();
            
            foreach (var a in animationData)
            {
                mapAnimationData.AddRange(a.Serialize());
            }
            compiler.Cartridge.AddBank("MI", NumericID, mapAnimationData.ToArray(), CrunchMode.NoCrunch,
                "Map animation data for" + Container.ID, -1);

            ExportHeaderAndActors(compiler, CrunchMode.NoCrunch);
            ExportBlocks(compiler,BlockCrunchModeMD);
        }
        /// <summary>
        /// Runs once for animated tiles and once for the rest, filling NameTable and
        /// NameTableSpecial for every background tile in BGTilesDict value order. When isAnimated
        /// is true it returns one animation record per animated tile, holding four freshly
        /// generated patterns for each frame; when it is false the returned list is empty.
        /// </summary>
        private List<MegadriveTileAnimation> MegaDriveProcessTiles(Compiler_MegaDrive compiler, List<List<int>> dynamicPatterns, List<int> mapPatterns,
            PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries, bool isAnimated)
        {
            var animList = new List<MegadriveTileAnimation>();
            foreach (var pair in BGTilesDict.OrderBy(p => p.Value))
            {
                // 1. Convert all combined tiles in map into pattern index table, first into regular and then dynamic patterns
                var td = LookUp[pair.Key];
                if (td.IsAnimated(this) == isAnimated)
                {
                    var megabitList = td.GetTileBitmaps(this, out var megabitToTileIndexList, out var megabitTiledDataList);

                    if (megabitList.Count > 0)
                    {
                        for (var tilex = 0; tilex < 2; tilex++)
                        {
                            for (var tiley = 0; tiley < 2; tiley++)
                            {
                                if (isAnimated)
                                {
                                    // An animated tile only reserves four consecutive slots here.
                                    // For example, with 100 base patterns, the first animated tile
                                    // takes 100–103 and the second takes 104–107; the pattern data
                                    // for these slots comes from the animation frames.
                                    td.NameTable[tiley, tilex] = basePatterns + animPatterns;
                                    animPatterns++;
                                }
                                else
                                {
                                    var pattern = GetMegadrivePattern(null,
                                        basePaletteDictionary,
                                        subPaletteDictionaries,
                                        megabitList, megabitToTileIndexList, td.BackgroundTiles.Count, tiley, tilex,
                                        megabitTiledDataList, singlePlane,out var isForeground,out var paletteLine);
                                    // In static mode the search runs over the compiler-wide
                                    // streamed pattern list, so the index returned is global.
                                    // mapPatterns then keeps the global indices this level uses,
                                    // and a tile refers to a position in that list.
                                    var dynamicIndex = FindPatternMemory(pattern,
                                        isDynamic ? dynamicPatterns : compiler.MD_StreamedPatterns,
                                        out var hFlip,
                                        out var vFlip,
                                        out var isTransparent);
                                    int combinedData;

                                    if (isDynamic)
                                    {
                                        // In dynamic mode the main entry always names tile 2047,
                                        // and the real pattern index goes into NameTableSpecial
                                        // for filling in later.
                                        combinedData = DynamicTileIndex;
                                        td.HasSpecialTiles = true;
                                        td.NameTableSpecial[tiley, tilex] = dynamicIndex;
                                    }
                                    else
                                    {
                                     
                                        if (isTransparent)
                                        {
                                            // A fully transparent quadrant gets -1, which
                                            // CombinedIndex turns into tile 0 with no map pattern
                                            // used.
                                            combinedData = -1;
                                        }
                                        else
                                        {
                                            combinedData = mapPatterns.IndexOf(dynamicIndex);
                                            if (combinedData < 0)
                                            {
                                                combinedData = mapPatterns.Count;
                                                mapPatterns.Add(dynamicIndex);
                                            }
                                        }
                                    
                                    }
                                    // In dynamic mode the offset is zero because CombinedIndex
                                    // returns 2047 for the main entry anyway; in static mode the
                                    // offset puts map patterns after the base and animated ones.
                                    var showSprite = isDynamic ? 0x400 : 0;
                                    var mainPatternCount = isDynamic ? 0 : basePatterns + animPatterns;
                                    ushort nameValue;
                                    if (isForeground)
                                    {
                                        td.SharedData.HasMDForegroundTiles = true;
                                        // With two planes the foreground pixels become their own
                                        // pattern in NameTableSpecial, the main entry keeps only
                                        // the background layers, and isForeground is cleared so
                                        // the main entry takes the background priority flag.
                                        if (!singlePlane)
                                        {
                                            var fgPattern = GetMegadrivePattern(true,
                                                basePaletteDictionary,
                                                subPaletteDictionaries,
                                                megabitList, megabitToTileIndexList, td.BackgroundTiles.Count, tiley, tilex,
                                                megabitTiledDataList, singlePlane,out _,out var fgPaletteline);
                                            var fgDynamicIndex = FindPatternMemory(fgPattern,
                                                compiler.MD_StreamedPatterns,
                                                out var fgHFlip,
                                                out var fgVFlip,
                                                out var fgIsTransparent);
                                            if (isDynamic)
                                            {
                                                throw new SimpleException("Foreground not (yet) supported on levels with dynamic tiles");
                                            }
                                            int fgCombinedData;

                                            if (fgIsTransparent)
                                                fgCombinedData = -1;
                                            else
                                            {
                                                fgCombinedData = mapPatterns.IndexOf(fgDynamicIndex);
                                                if (fgCombinedData < 0)
                                                {
                                                    fgCombinedData = mapPatterns.Count;
                                                    if (!isDynamic)
                                                        mapPatterns.Add(fgDynamicIndex);
                                                }
                                            }

                                            var priority = td.HighPriorityForeground[tiley,tilex] ? 0x8000 : 0;
                                            td.HasSpecialTiles = true;
                                            // The name-table word uses the standard Mega Drive
                                            // layout: priority in bit 15, palette line in bits
                                            // 13–14, vertical flip in bit 12, horizontal flip in
                                            // bit 11, and the tile index below these.
                                            td.NameTableSpecial[tiley, tilex] = CombinedIndex(fgCombinedData, mainPatternCount) | priority | fgHFlip << 11 | fgVFlip << 12 | fgPaletteline << 13 | showSprite;
                                            isForeground = false;
                                        }
                                    }
                                    
                                    // In single-plane mode a quadrant with foreground pixels is
                                    // still one pattern, so it takes the foreground priority flag.
                                    if (isForeground)
                                    {
                                        nameValue = td.HighPriorityForeground[tiley, tilex] ? (ushort)0x8000 : (ushort)0;
                                    }
                                    else
                                    {
                                        nameValue = td.HighPriorityBackground[tiley, tilex] ? (ushort)0x8000 : (ushort)0;
                                    }
                                    td.NameTable[tiley, tilex] = CombinedIndex(combinedData, mainPatternCount) | nameValue | hFlip << 11 | vFlip << 12 | paletteLine << 13 | showSprite;
                                    
                                }
                            }
                        }
                    }
                    if (isAnimated)
                    {
                        var frames = td.GetAnimatedFrames(this);
                        var target = new MegadriveTileAnimation();
                        animList.Add(target);
                        // This points to the first of the four slots this tile has just reserved,
                        // which is where each frame's patterns are copied.
                        target.AnimationData.VDPOffset = basePatterns + animPatterns - 4;
                        // With the animated-property flag set, every map cell holding this tile is
                        // recorded as x + y * fullWidth, so the animation can also change the
                        // cell's tile data.
                        if (td.IsAnimatedProperty(this))
                        {
                            for (var ix = 0; ix < Container.Data.width; ix++)
                            {
                                for(var iy = 0; iy < Container.Data.height;iy++)
                                {
                                    if (TileMap[ix, iy] != null && TileMap[ix, iy].UniqueID == pair.Key)
                                    {
                                        target.TileAddresses.Add(ix+iy*fullWidth);
                                    }
                                }

                            }
                        }
                        for (var index = 0; index < frames.Count; index++)
                        {
                            var frame = frames[index];
                            frame.Data = GetTileData(frame.TileID);
                            // Each frame stores its own solid and platform flags along with the
                            // animation flag, so these flags can change from frame to frame.
                            var tileData = 1 << TileFlag_HasAnimation;
                            if (frame.Data.IsSolid)
                                tileData |= 1 << TileFlag_IsSolid;
                            if (frame.Data.IsPlatform)
                                tileData |= 1 << TileFlag_IsPlatform;
                            var animFrame = new Scorpion_TileAnimFrame_MD
                            {
                                Delay = frame.Delay,
                                TileData = (BlitzByte)(tileData >> 24), //remove sides, solids and hazards, as they're already set
                                LastFrame = (BlitzByte)(index == frames.Count - 1),
                                
                            };
                            target.Frames.Add(animFrame);
                            // The index list is replaced with the tile IDs of this frame's layers,
                            // while the same layer bitmaps are kept, so the pattern below is drawn
                            // from this frame's tiles.
                            megabitToTileIndexList.Clear();
                            foreach (var ti in td.GetCombinedTileAnimation(this, index))
                                megabitToTileIndexList.Add(GetTileData(ti).RelativeId);
                            var i = 0;
                            for (var tiley = 0; tiley < 2; tiley++)
                            {
                                for (var tilex = 0; tilex < 2; tilex++)
                                {
                                    var pattern = GetMegadrivePattern(null, 
                                        basePaletteDictionary, subPaletteDictionaries,
                                        megabitList,
                                        megabitToTileIndexList, td.BackgroundTiles.Count, tilex, tiley,
                                        megabitTiledDataList, singlePlane,out var isForeground, out var paletteLine);
                                    var patternBytes = pattern.ConvertPatternToBytes();
                                    if (isForeground)
                                    {
                                        isForeground = td.HighPriorityForeground[tilex, tiley];
                                    }
                                    else
                                    {
                                        isForeground = td.HighPriorityBackground[tilex, tiley];
                                    }
                                    // The palette line and priority of each frame are ORed into
                                    // the reserved entry, so bits set by any frame remain set.
                                    td.NameTable[tilex, tiley] |= paletteLine << 13 | (isForeground ? 0x8000 : 0);
                                    // Each pattern gives 32 bytes (64 four-bit pixels), and the
                                    // four quadrants together fill 128 bytes of the frame.
                                    for (var j = 0; j < 32; j++)
                                    {
                                        animFrame.Pattern[i] = (BlitzByte)patternBytes[j];
                                        i++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return animList;
        }

        /// <summary>
        /// Maps a position in mapPatterns to a VDP tile index: -1 (transparent) gives 0, 2047 or
        /// more gives 2047, and any other value is offset. For example, index 5 with offset 108
        /// gives 113.
        /// </summary>
        private int CombinedIndex(int index, int baseOffset)
        {
            if(index < 0)
            {
                return 0;
            }
            if (index >= DynamicTileIndex)
                return DynamicTileIndex;
            return index + baseOffset;
        }

        /// <summary>
        /// Returns the index of a pattern in patterns that matches, trying all four combinations of
        /// horizontal and vertical flip, and reports the flips used. If none matches, the pattern
        /// is appended and its new index is returned.
        /// </summary>
        private int FindPatternMemory(List<int> pattern, List<List<int>> patterns, out int hFlip, out int vFlip, out bool isTransparent)
        {
            isTransparent = true;
            foreach (var t in pattern)
            {
                if (t > 0)
                {
                    isTransparent = false;
                    break;
                }
            }

            // A pattern with no entry above zero is transparent: it returns 0 and is not stored,
            // so callers must check isTransparent before using the index.
            if (isTransparent)
            {
                hFlip = 0;
                vFlip = 0;
                return 0;
            }
            for (var i = 0; i < patterns.Count; i++)
            {
                for (var x = 0; x < 2; x++)
                {
                    for (var y = 0; y < 2; y++)
                    {
                        if (pattern.PatternMatches(patterns[i],x,y))
                        {
                            hFlip = x;
                            vFlip = y;
                            return i;
                        }
                    }
                }
            }

            hFlip = 0;
            vFlip = 0;
            patterns.Add(pattern);
            return patterns.Count - 1;

        }

        /// <summary>
        /// Flattens the layers of one 16x16 tile into the 64 colour indices of one 8x8 quadrant.
        /// bitmaps[i] is a tile sheet, and tiles[i] picks a 16x16 cell from it. Layers below
        /// backgroundTileCount are background; the later ones are foreground. isFg reports whether
        /// a foreground layer supplied pixels, and paletteLine reports the palette line that was
        /// chosen.
        /// </summary>
        private static List<int> GetMegadrivePattern(bool? isForeground, 
            PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries,
            List<Png> bitmaps, List<int> tiles, int backgroundTileCount, int tilex, int tiley, 
            List<TiledData> tilesDataList, bool hasParallax, out bool isFg, out int paletteLine)
        {
            if (tiles.Count != bitmaps.Count)
            {
                throw new SimpleException("Pattern error");
            }

            var pattern = new List<int>();
            
          var blackList = new bool[tiles.Count];
            paletteLine = 0;
            for (var py = 0; py < 8; py++)
            {
                for (var px = 0; px < 8; px++)
                {
                    // The tile index is turned into sheet coordinates. For example, a
                    // 256-pixel-wide sheet holds 16 tiles per row, so tile 35 is at column 3, row
                    // 2, and pixel (px, py) of quadrant (1, 0) is read at x = 48 + 8 + px, y = 32
                    // + py.
                    var image = bitmaps[0];
                    var imageWidth = image.Width / 16;
                    var imageX = tiles[0] % imageWidth * 16 + tilex * 8 + px;
                    var imageY = tiles[0] / imageWidth *16 + tiley * 8 + py;
                    var dictionary = PaletteDictionary.GetDictionaryForPaletteLines(Compilers.megadrive,tilesDataList[0],
                        basePaletteDictionary, subPaletteDictionaries, ref paletteLine, tilex, tiley);
                    byte result;
                    // When only the foreground is wanted, the base layer is treated as colour 0 so
                    // that only foreground layers fill the pattern.
                    if (isForeground == true)
                    {
                        result = 0;
                    }
                    else
                    {
                        dictionary.TryGetIndex(image,
                            imageX,
                            imageY,
                            16, out result, false, true);
                    }

                    for (var i = 1; i < bitmaps.Count; i++)
                    {
                        var newPalette = paletteLine;
                        
                        dictionary = PaletteDictionary.GetDictionaryForPaletteLines(Compilers.megadrive,tilesDataList[i], 
                            basePaletteDictionary, subPaletteDictionaries, ref newPalette, tilex, tiley);
                        // Only background layers, foreground-only mode, or single-plane mode may
                        // change the palette line, so a foreground layer going to the second plane
                        // does not change the line of the background pattern.
                        if ((isForeground == true || i < backgroundTileCount) || hasParallax)
                        {
                            paletteLine = newPalette;
                        }
                        image = bitmaps[i];
                        imageWidth = image.Width / 16;
                        imageX = tiles[i] % imageWidth * 16 + tilex * 8 + px;
                        imageY = tiles[i] / imageWidth * 16 + tiley * 8 + py;
                        // A later layer overwrites the pixel only when its palette lookup
                        // succeeds, so layers are stacked in list order. In foreground-only mode
                        // background layers are skipped, though they still count as having
                        // contributed.
                        if (dictionary.TryGetIndex(image,
                                imageX,
                                imageY,
                                16, out var megabitResult, false, true))
                        {
                            blackList[i] = true;
                            if (isForeground != true || i >= backgroundTileCount)
                            {
                                result = megabitResult;
                            }
                        }
                    }
                    pattern.Add(result);
                }
            }

            var last = 0;
            for (var i = 1; i < blackList.Length; i++)
            {
                if (blackList[i])
                {
                    last = i;
                }
            }
            // last is the highest layer after the first that supplied any pixel. For example, with
            // two background layers, a hit on layer 2 makes the quadrant a foreground quadrant.
            isFg = last > backgroundTileCount - 1;
            paletteLine = Math.Max(paletteLine, pattern.Max( )/ 16);
            return pattern;
        }
    }
}
