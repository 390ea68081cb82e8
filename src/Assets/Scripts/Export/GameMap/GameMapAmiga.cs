/*
 * Converts one tile map into the Amiga map blob and records its size and extent in the compiler's
 * shared header. Export drives the work: after ProcessMapTiles, AddTileGraphics_Amiga runs three
 * passes that write tile graphics into the map's asset bundle and fill bgTileToMemory, fgTiles and
 * animsList. The tile grid and the animation tables then read those three collections. The blob is
 * laid out as tile grid, optional blocks, padding, animation records, frame records, events, a Y
 * lookup and per-row buffer offsets. GenerateBackgroundPanel sets the fallback panel id that
 * BackgroundPanelId returns when the container gives no positive value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Export.GamePanel;
using Assets.Scripts.VM;
using CaldaZa;
using BigGustave;
using Scorpion;
using Scorpion.Entities;
using Scorpion.Import.Tiled;

namespace Assets.Scripts.Export.GameMap
{
    public class GameMapAmiga : GameMap<Compiler_Amiga>
    {
        /// <summary>
        /// Panel id chosen by GenerateBackgroundPanel; it stays 0 until that method runs.
        /// </summary>
        private int overrideBackgroundPanelId;

        public GameMapAmiga(Compiler_Amiga Compiler) : base(Compiler)
        {
        }
        /// <summary>
        /// A positive Amiga_Background value from the container wins. Zero or below falls back to
        /// the generated panel, so GenerateBackgroundPanel has to run first in that case.
        /// </summary>
        public override int BackgroundPanelId
        {
            get
            {
                VM_Constant.TryParse(this.Container.Amiga_Background, out double result, false);
                return result <= 0 ? overrideBackgroundPanelId : (int)result;
            }
        }

        /// <summary>
        /// Root keys (the part before ':') of animated tiles, in the order they are found. An
        /// animation's position plus one is its slot, since slot 0 is the empty record written
        /// first in Export.
        /// </summary>
        private List<string> animsList = new();

        /// <summary>
        /// Maps a tile index from BGTilesDict to the byte offset of that tile's data inside the
        /// asset bundle. The grid writer and the animation frames both read it.
        /// </summary>
        private Dictionary<int, int> bgTileToMemory = new();

        private enum AddTileGraphicsMode
        {
            foreground,
            animated,
            background
        }
        
        /// <summary>
        /// Writes the graphics of one subset of tiles, in ascending tile index order, and records
        /// where each one landed. The two skip checks pick the subset: foreground mode takes
        /// non-animated tiles with foreground layers, animated mode takes animated tiles without
        /// them, and background mode takes the rest without them. Each tile is therefore written in
        /// at most one pass.
        /// </summary>
        private void AddTileGraphics_Amiga(GraphicModes gfxMode, List<byte> outputGFX, HashSet<int> fgTiles, AddTileGraphicsMode mode)
        {
            foreach (var valuePair in this.BGTilesDict.OrderBy(p => p.Value))
            {
                CombinedTileData combinedTileData = this.LookUp[valuePair.Key];

                bool isForeground = combinedTileData.ForegroundTiles.Count > 0;
                if (isForeground != (mode == AddTileGraphicsMode.foreground)) { continue; }
                if (AnimFrames.ContainsKey(valuePair.Key) != (mode == AddTileGraphicsMode.animated)) { continue;  }

                List<byte> tilesData = new List<byte>();

                List<Png> bitmaps = combinedTileData.GetTileBitmaps(this, out List<int> tileIndices, out _);

                try
                {
                    if (isForeground)
                    {
                        List<byte> output = new();
                        // Foreground tiles are stored with a mask. The mask bytes come back in
                        // output, and the result tells whether the tile needs a mask at all.
                        var result = Functions_ByteSerialization.AddTileInterleavedMask(tilesData, tileIndices, combinedTileData.BackgroundTiles.Count, bitmaps, this.PaletteDictionary, gfxMode, Functions_Drawing.GetModulusForGFXMode(gfxMode, Container.ZeroIsTransparent), out output);
                        if (result == Functions_ByteSerialization.AddTileInterleavedResult.masked)
                        {
                            fgTiles.Add(valuePair.Value);
                            // The mask is placed in the bundle on its own, and the tile data gets
                            // a long holding its offset. The tile index is marked as foreground
                            // for GetTileData.
                            Functions_ByteSerialization.AddLong(tilesData, Functions_ByteSerialization.FindOrAddRange(outputGFX, output, 2));
                        }
                        else if (result == Functions_ByteSerialization.AddTileInterleavedResult.solid)
                        {
                            fgTiles.Add(valuePair.Value);
                            // A solid tile needs no mask, so -1 fills the mask slot. For any other
                            // result nothing is appended and the tile is not marked as foreground.
                            Functions_ByteSerialization.AddLong(tilesData, -1);
                        }
                    }
                    else
                    {
                        Functions_ByteSerialization.AddTileInterleave(tilesData, tileIndices, bitmaps, this.PaletteDictionary, gfxMode, Functions_Drawing.GetModulusForGFXMode(gfxMode, Container.ZeroIsTransparent));

                        // Animated frame keys have the form "name:frame", so the part before ':'
                        // names the animation and ":0" is its first frame.
                        var animatedTileId = valuePair.Key.Split(':')[0];
                        var firstFrameId = animatedTileId + ":0";
                        if (AnimFrames.ContainsKey(firstFrameId) && AnimFrames[firstFrameId].Frames.Count > 0)
                        {
                            if (!this.animsList.Contains(animatedTileId)) { this.animsList.Add(animatedTileId); }
                            // Slots are 1-based, and the word written is the byte offset of the
                            // animation's record in the table Export builds. For example, the
                            // second animation found gives 2 * Scorpion_TileAnim.SizeOf.
                            int index = this.animsList.IndexOf(animatedTileId) + 1;
                            Functions_ByteSerialization.AddWord(tilesData, (index * Scorpion_TileAnim.SizeOf));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while serializing the tile is rethrown as a SimpleException
                    // naming the map.
                    throw new SimpleException("Could not add tile to map " + this.ID + ", error with tileset? Please check all layers: " + ex.Message);
                }

                // Every selected tile gets an entry here, including foreground tiles whose result
                // was neither masked nor solid. Export reports the number of distinct offsets
                // stored here as the tile count.
                bgTileToMemory[valuePair.Value] = Functions_ByteSerialization.FindOrAddRange(outputGFX, tilesData, 2);
            }
        }

        public override int MapRestrictionInt => (int)MapRestriction;

        /// <summary>
        /// With fewer than two blocks the map is exported as No_Blocks, whatever the container asks
        /// for.
        /// </summary>
        private MapRestrictions MapRestriction
        {
            get
            {
                return this.compiler.Blocks.Count < 2 ? MapRestrictions.No_Blocks : this.Container.MapRestrictions;
            }
        }

        public override void Export()
        {
            GraphicModes gfxMode = this.compiler.Project.GFXMode;
            // The shared tile data is cleared so entries from an earlier export are not reused.
            CombinedTileData.SharedDataDict.Clear();
            this.PaletteDictionary = Functions_Drawing.GetPaletteDict(this.CustomPalette, gfxMode, this.Container.ZeroIsTransparent, 0);
            List<byte> tileGfx = this.compiler.GetAssetBundle(this.GetBundleId(), Functions_Drawing.BPDepth(gfxMode));
            Manager.Output("Exporting level " + this.NumericID);

            // With safety rails on, a map larger than MaxMapWidth by MaxMapHeight stops the export
            // instead of being written.
            if (Manager.Instance.ProjectBase.Data.SafetyRails)
            {
                if (this.Container.Data.height > MaxMapHeight)
                {
                    throw new SimpleException(string.Format("NO EXTRA BUGS: Map " + this.ID + " too tall (max {0}x{1}).", MaxMapWidth, MaxMapHeight));
                }
                if (this.Container.Data.width > MaxMapWidth)
                {
                    throw new SimpleException(string.Format("NO EXTRA BUGS: Map " + this.ID + " too wide (max {0}x{1}).", MaxMapWidth, MaxMapHeight));
                }
            }

            this.ProcessMapTiles(Compilers.amiga);

            // The passes run after ProcessMapTiles and in a fixed order, so foreground graphics
            // come first in the bundle, then animated, then background. All three must finish
            // before the grid below reads bgTileToMemory and fgTiles.
            HashSet<int> fgTiles = new HashSet<int>();
            this.AddTileGraphics_Amiga(gfxMode, tileGfx, fgTiles, AddTileGraphicsMode.foreground);
            this.AddTileGraphics_Amiga(gfxMode, tileGfx, fgTiles, AddTileGraphicsMode.animated);
            this.AddTileGraphics_Amiga(gfxMode, tileGfx, fgTiles, AddTileGraphicsMode.background);

            this.MapRoot.AssetBundleID = this.GetBundleId();
            
            List<byte> mapData = new List<byte>();

            // Writes one long per cell, row by row.
            for (int i = 0; i < this.fullHeight; i++)
            {
                for (int j = 0; j < this.fullWidth; j++)
                {
                    int tileData = this.GetTileData(this.bgTileToMemory, fgTiles, j, i, Compilers.amiga);
                    Functions_ByteSerialization.AddLong(mapData, tileData);
                }
            }

            if (MapRestriction != MapRestrictions.No_Blocks)
            {
                byte[] mapBlocks = this.GetMapBlocks();
                mapData.AddRange(mapBlocks);
            }
            // Padding to an even length keeps the word and long tables that follow on even
            // offsets; at most one byte is added.
            while (mapData.Count % 2 == 1)
            {
                Functions_ByteSerialization.AddByte(mapData, 0);
            }

            int animNumber = 1;
            List<byte> bytes_MapAnims = new List<byte>();
            List<byte> bytes_MapAnimFrames = new List<byte>();
            int count = 0;

            // Slot 0 of the animation table is an empty record. This matches the 1-based slots
            // written into the tile data and the +1 in AnimationCount.
            bytes_MapAnims.AddRange(Functions.GetBytes(new Scorpion_TileAnim(), Scorpion_TileAnim.SizeOf));
            foreach (string animName in this.animsList)
            {
                TileAnimation tileAnimation = this.LookUp[animName].GetAnimation(this);
                if (animNumber > 0 && tileAnimation.Frames.Count < 2)
                {
                    throw new SimpleException("Map animation has less than 2 frames");
                }
                if (tileAnimation.Frames.Count > 0)
                {
                    for (int k = 0; k < tileAnimation.Frames.Count; k++)
                    {
                        count++;

                        var frame = tileAnimation.Frames[k];
                        frame.Data = GetTileData(frame.TileID);

                        string frameKey = animName + ":" + k;
                        // Every frame must already have been written by the graphics passes;
                        // otherwise its memory offset is unknown.
                        if (!this.BGTilesDict.ContainsKey(frameKey) || !this.bgTileToMemory.ContainsKey(this.BGTilesDict[frameKey]))
                        {
                            throw new SimpleException("Map animation error " + frameKey + " " + this.Container.ID);
                        }
                        // A frame's tile value is its graphics offset with the solid and platform
                        // bits ORed in.
                        frame.MemoryOffset = this.bgTileToMemory[this.BGTilesDict[frameKey]];
                        if (frame.Data.IsSolid)
                        {
                            frame.MemoryOffset |= 1 << GameMap<Compiler_Amiga>.TileFlag_IsSolid;
                        }
                        if (frame.Data.IsPlatform)
                        {
                            frame.MemoryOffset |= 1 << GameMap<Compiler_Amiga>.TileFlag_IsPlatform;
                        }
                    }
                }


                // FirstFrame and CurrentFrame are byte offsets into the frame table, not frame
                // indices. For example, if the first animation has 3 frames, the second starts at
                // 3 * Scorpion_TileAnimFrame.SizeOf.
                Scorpion_TileAnim scorpion_TileAnim = new Scorpion_TileAnim
                {
                    FirstFrame = bytes_MapAnimFrames.Count,
                    CurrentFrame = bytes_MapAnimFrames.Count,
                    LastFrameIndex = tileAnimation.Frames.Count - 1,
                };
                if (animNumber > 0)
                {
                    scorpion_TileAnim.FrameDelay = tileAnimation.Frames[0].Delay;
                }
                bytes_MapAnims.AddRange(Functions.GetBytes(scorpion_TileAnim, Scorpion_TileAnim.SizeOf));
                foreach (TileAnimationFrame tileAnimationFrame in tileAnimation.Frames)
                {
                    int tile = tileAnimationFrame.MemoryOffset;
                    // Frames that do not animate properties keep only the low 24 bits of the
                    // value, which clears any flag bits at position 24 and above.
                    if (!tileAnimationFrame.Data.AnimateProperties)
                    {
                        tile &= 0xffffff;
                    }
                    Scorpion_TileAnimFrame scorpion_TileAnimFrame = new Scorpion_TileAnimFrame
                    {
                        Tile = tile,
                        FrameDelay = tileAnimationFrame.Delay,
                        AnimateProperties = tileAnimationFrame.Data.AnimateProperties,
                    };
                    bytes_MapAnimFrames.AddRange(Functions.GetBytes(scorpion_TileAnimFrame, Scorpion_TileAnimFrame.SizeOf));
                }
                animNumber++;
            }

            // count totals the frames across all animations, and AnimationCount includes the empty
            // slot 0.
            this.MapRoot.AnimationFrameCount = count;
            this.MapRoot.AnimationCount = this.animsList.Count + 1;

            mapData.AddRange(bytes_MapAnims);
            mapData.AddRange(bytes_MapAnimFrames);

            this.ProcessObjects(gfxMode, out byte[] eventData, out byte[] bytes_Events_Noninteractive);
            mapData.AddRange(eventData);
            mapData.AddRange(bytes_Events_Noninteractive);
            this.FinishHeaderSetup();
            mapData.AddRange(this.GetYTileLookup());

            // These are per-row byte offsets into a wrapping buffer of YFillSize rows, each
            // xfillSize * 32 * depth bytes long. Row y uses slot (y - 1) mod YFillSize, so row 0
            // wraps to the last slot. For example, with depth 5, XFillSize 20 and YFillSize 16,
            // ySize is 3200, row 0 gets 15 * 3200 = 48000 and row 1 gets 0.
            var xfillSize =  this.compiler.ProjectContainer.XFillSize;
            var modulus = 32*Functions_Drawing.BPDepth(gfxMode);
            var ySize = xfillSize * modulus;

            for (int y = 0; y < fullHeight; y++)
            {
                var bytePos = ((y - 1 + compiler.ProjectContainer.YFillSize) % compiler.ProjectContainer.YFillSize) * ySize;
                Functions_ByteSerialization.AddLong(mapData, bytePos);
            }

            Manager.Output("Depth: " + Functions_Drawing.BPDepth(gfxMode));
            Manager.Output("Tiles: " + new HashSet<int>(bgTileToMemory.Values).Count);
            Manager.Output("Animated tiles: " + (this.animsList.Count - 1));
            Manager.Output("Events: " + (MapRoot.EventCount - 1));
            Manager.Output("Path nodes: " + (MapRoot.NodeCount - 1));

            base.ExportHeaderAndActors(this.compiler, Manager.Instance.ProjectBase.Data.CrunchMode, Manager.Instance.ProjectBase.Data.CrunchMode);
            base.ExportMapData(this.compiler, mapData.ToArray(), Manager.Instance.ProjectBase.Data.CrunchMode, MapRestriction);

            // The shared header keeps the largest uncrunched blob size, height and width seen
            // across the exported maps.
            this.compiler.Header_Amiga.Base.MapMemorySize = Math.Max((int)this.compiler.Header_Amiga.Base.MapMemorySize, mapData.Count);
            this.compiler.Header_Amiga.MaxLevelHeight = Math.Max(this.Container.Data.height, this.compiler.Header_Amiga.MaxLevelHeight);
            this.compiler.Header_Amiga.MaxLevelWidth = Math.Max(this.Container.Data.width, this.compiler.Header_Amiga.MaxLevelWidth);
        }

        /// <summary>
        /// Gives the map a background panel filled with palette colour 0, taken as a 12-bit value.
        /// Panels are cached per colour in the compiler, so maps that share a colour share one
        /// panel.
        /// </summary>
        internal void GenerateBackgroundPanel()
        {
            int backgroundColor12Bit = Functions_Drawing.To12Bit(CustomPalette[0]);
            if (this.compiler.DefaultBackgroundPanelDict.ContainsKey(backgroundColor12Bit)) 
            {
                this.overrideBackgroundPanelId = this.compiler.DefaultBackgroundPanelDict[backgroundColor12Bit];
                return;
            }
            Scorpion_MapBackground scorpion_MapBackground = GamePanelAmiga.ConstructMapBackground();
            for (int i = 0; i < scorpion_MapBackground.CopperLineType.Length; i++)
            {
                // Colour 0 (black) uses the copy-instruction line type. Any other colour sets
                // colour 0 on every line from Rainbow.
                if (backgroundColor12Bit == 0)
                {
                    scorpion_MapBackground.CopperLineType[i] = (byte)CopperFunctions.CopyInstructionList;
                }
                else
                {
                    scorpion_MapBackground.CopperLineType[i] = (byte)CopperFunctions.Color0;
                    scorpion_MapBackground.Rainbow[i] = backgroundColor12Bit;
                }
            }
            List<byte> backgroundBytes = Functions.GetBytes(scorpion_MapBackground, Scorpion_MapBackground.SizeOf).ToList<byte>();
            // The id is one past the current panel list, and a null placeholder reserves that slot
            // so the next generated panel gets the following id.
            int panelId = this.compiler.Panels.Count + 1;
            this.compiler.DefaultBackgroundPanelDict[backgroundColor12Bit] = panelId;
            this.compiler.Panels.Add(null);
            this.compiler.Cartridge.AddBank("PL", panelId, backgroundBytes.ToArray(), CrunchMode.Implode, string.Format("Panel (background color #{0:X3})", backgroundColor12Bit));
            // The compiler keeps the largest background panel size it has seen.
            this.compiler.AccountedForBackgroundMemorySize = Math.Max(this.compiler.AccountedForBackgroundMemorySize, backgroundBytes.Count);
            this.overrideBackgroundPanelId = this.compiler.DefaultBackgroundPanelDict[backgroundColor12Bit];
        }
    }
}
