/*
 * Converts a map into Neo Geo data, where each map tile becomes one 32-bit sprite entry taken from
 * the compiler. The background tiles are visited in BGTilesDict value order. Each layered tile is
 * passed to RequestTileSprite with an 8-bit base palette lookup and sub-palettes of 16 colours.
 * Auto-animated tiles are handled frame by frame and limited to 4 or 8 frames. After that, one
 * 32-bit entry per tile forms the name table, and the header, blocks, tile data and objects are
 * written as banks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Scorpion.Entities;
using Scorpion.Import.Tiled;
using CaldaZa;

namespace Assets.Scripts.Export.GameMap
{
    public class GameMapNeoGeo : GameMapMegaNeo<Compiler_NeoGeo>
    {


        public GameMapNeoGeo(Compiler_NeoGeo Compiler) : base(Compiler)
        {
        }

        /// <summary>
        /// Parallax panels are not used on this platform, so the panel ID is always 0.
        /// </summary>
        public override int BackgroundPanelId => 0;
        
        public override void Export()
        {
            ProcessMapTiles(Compilers.neogeo);
            var basePaletteDictionary =
                Functions_Drawing.GetPaletteDict(CustomPalette, GraphicModes.BP8, false, 0);
            var subPaletteDictionaries = Functions_Drawing.GetSubPaletteDictionaries(CustomPalette, 16);
            var maxAnim = 0;
            foreach (var pair in BGTilesDict.OrderBy(p => p.Value))
            {
                var td = LookUp[pair.Key];
                var bitmaps  =
                    td.GetTileBitmaps(this, out var indexList, out var tiledDataList);

                // Only 4- and 8-frame animations are accepted, and only when animated properties
                // are off; any other frame count stops the export with the map ID.
                if (td.IsNeoAutoAnim(this))
                {
                    var frameCount = td.AnimationFrameCount(this);
                    switch (frameCount)
                    {
                        case 4:
                        case 8:
                            if (td.IsAnimatedProperty(this))
                            {
                                throw new SimpleException(string.Format("NeoGeo Auto Animation does not support Animate Properties flag, check map {0}", Container.ID));
                            }
                            
                            // The sprite allocation is aligned to the frame count first, so that
                            // each animation frame gets a sprite of its own.
                            compiler.AlignSprites(frameCount);
                            var frames = td.GetAnimatedFrames(this);
                            // The first frame's delay is turned into output frames with integer
                            // division. For example, a 100 ms delay at an output speed of 50 gives
                            // 100 / (1000 / 50) = 5; a later animated tile replaces this value.
                            maxAnim = frames[0].RawDelay / (1000 / (int)compiler.Project.OutputSpeed);
                            for (var x = 0; x < frames.Count; x++)
                            {
                                indexList.Clear();
                                foreach (var ti in td.GetCombinedTileAnimation(this, x))
                                {
                                    indexList.Add(GetTileData(ti).RelativeId);
                                }

                                td.NeoGeoNameTable = compiler.RequestTileSprite(basePaletteDictionary,
                                    subPaletteDictionaries,
                                    bitmaps,
                                    indexList,
                                    tiledDataList,
                                    frameCount);
                            }
                            break;
                        default:
                            throw new SimpleException(string.Format("NeoGeo Auto Animation is only supported on 4 and 8 tile frame animations, check map {0}", Container.ID));
                    }
                }
                else
                {
                    // A tile that is not animated passes frame count 0 and gets one sprite entry.
                    td.NeoGeoNameTable = compiler.RequestTileSprite(basePaletteDictionary,
                        subPaletteDictionaries, bitmaps, indexList, tiledDataList,0);
                }
            }
            // The speed is stored in the high byte and is at least 1. For example, 5 becomes 5 <<
            // 8 = 1280, and with no animation it is 1 << 8 = 256.
            MapRoot.AutoAnim = Math.Max(1, maxAnim) << 8;
            ProcessObjects(GraphicModes.BP4,out var objects, out var objectPropertyData);
            FinishHeaderSetup();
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
                    // Each cell holds one 32-bit entry, unlike the four 16-bit words per tile
                    // written for the Mega Drive.
                    tileBytes.AddLong(tileData.NeoGeoNameTable);
                    compiler.AddToNameTable(nametable, tileBytes);
                }
            }

            ExportBlocks(compiler, BlockCrunchModeMD);
            ExportHeaderAndActors(compiler, CrunchMode.NoCrunch);
            ExportMapTileData(compiler, TileCrunchModeMD);
            
            ExportMapData(compiler, nametable.ToArray());
            ExportMiscData(compiler, objectPropertyData, objects);
        }
    }
}
