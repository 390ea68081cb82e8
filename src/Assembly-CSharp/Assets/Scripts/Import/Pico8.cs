/*
 * Converts a Pico8 cartridge text file into project assets: a palette, a 16x16 tileset with solid
 * flags, a tile map, code blocks, a label panel and one PNG per sprite. FromPico8 creates a
 * private importer and feeds it every line through ProcessLine. It then writes each asset from the
 * state that pass leaves behind. ProcessLine works as a line-driven state machine: marker lines
 * switch LineMode, and the lines that follow are parsed for that mode, advancing per-section row
 * counters and tile pointers. Every source pixel is drawn as a 2x2 block, so a 128-pixel row
 * becomes 256 pixels wide.
 */
using Assets.Scripts;
using Scorpion.Entities;
using Scorpion.XML;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Assets.Scripts.Import
{
    public class Pico8
    {
        public enum LineModes
        {
            None,
            GFX,
            Label,
            SpriteFlags,
            Lua,
            Map,
            SFX,
            Music
        }
        /// <summary>
        /// Starts as None, so lines before the first section marker are ignored.
        /// </summary>
        LineModes LineMode;

        /// <summary>
        /// Holds the 128x128 sprite sheet at double scale: 128 lines of 128 pixels each become a
        /// 2x2 block apiece.
        /// </summary>
        Bitmap GFX = new Bitmap(256, 256);
        /// <summary>
        /// Next IsSolid index to fill; it stops at 256, so extra flag data is dropped.
        /// </summary>
        int SpriteFlagOffset = 0;
        /// <summary>
        /// Count of graphics lines read so far; from 64 onward those lines also carry map data.
        /// </summary>
        int PixelY = 0;
        int LabelY = 0;
        /// <summary>
        /// The 320 width leaves a 32-pixel margin on each side of the 256-pixel doubled label.
        /// Pixels go into LabelBytes first and are copied in once at the end.
        /// </summary>
        Bitmap Label = new Bitmap(320, 256, PixelFormat.Format8bppIndexed);
        byte[] LabelBytes = new byte[320 * 256];
        int MapTilesMapPointer = 0;
        /// <summary>
        /// Indexed [x, y], 128 by 64. Rows 0-31 come from the map section and rows 32-63 come from
        /// the lower half of the graphics section.
        /// </summary>
        int[,] MapTiles = new int[128, 64];
        /// <summary>
        /// 128 * 32 = 4096 is the first cell of map row 32, where tiles taken from the graphics
        /// data begin.
        /// </summary>
        int MapTilesGFXPointer = 128 * 32;

        List<Color> Colors = new List<Color>();

        private string _currentCodeblock = null;
        /// <summary>
        /// Assigning a name also registers an empty line list under it. Dictionary.Add throws on a
        /// repeated key, so function names must be distinct and cannot be "startup".
        /// </summary>
        string CurrentCodeblock
        {
            get
            {
                return _currentCodeblock;
            }
            set
            {
                _currentCodeblock = value;
                Code.Add(value, new List<string>());
            }
        }
        Dictionary<string, List<String>> Code = new Dictionary<string, List<string>>();
        bool[] IsSolid = new bool[256];
        
        private Pico8()
        {
            // Colors must be filled before any SetPixel call, because both overloads and the label
            // palette index into it.
            Functions_Drawing.LoadPalette(Colors, Singleton<ResourceManager>.Instance.pico8Palette.bytes, "pico8palette");
            // Collects Lua lines that appear before the first function header.
            CurrentCodeblock = "startup";

            // Bitmap.Palette returns a copy, so the entries are edited on the copy and then
            // assigned back to Label.
            ColorPalette palette = Label.Palette;
            for (int i = 0; i < Colors.Count; i++)
            {
                palette.Entries[i] = Colors[i];
            }
            Label.Palette = palette;
        }

        /// <summary>
        /// All sections are parsed first, so every later save sees the final flags, tiles, code and
        /// pixels. The returned report gets no entries added here.
        /// </summary>
        internal static List<String> FromPico8(string outputFolderPath, string picoPath)
        {
            Pico8 importer = new Pico8();

            List<String> report = new List<string>();

            File.WriteAllBytes(outputFolderPath + "/amiga_ocs.palette.png", Singleton<ResourceManager>.Instance.pico8Palette.bytes);
            Directory.CreateDirectory(outputFolderPath + "/maps");
            Directory.CreateDirectory(outputFolderPath + "/code");
            Directory.CreateDirectory(outputFolderPath + "/panels");
            Directory.CreateDirectory(outputFolderPath + "/sprites");

            string[] lines = File.ReadAllLines(picoPath);
            foreach (string line in lines)
            {
                importer.ProcessLine(line);
            }


            // A 256x256 image in 16 columns of 16-pixel tiles gives the 256 tiles declared below.
            TilesetContainer tileset = new TilesetContainer
            {
                FilePath = outputFolderPath + "/maps/base.tileset.tsx"
            };
            tileset.Data.name = "base";
            tileset.Data.image = new TileSetImage
            {
                height = 256,
                width = 256,
                source = "GFX.png"
            };
            tileset.Data.tilecount = 256;
            tileset.Data.tileheight = 16;
            tileset.Data.tilewidth = 16;
            tileset.Data.columns = 16;
            tileset.Data.tiles = new List<Tile>();
            // Tile id i takes its solidity from the sprite flag at the same index.
            for (int i = 0; i < 256; i++)
            {
                tileset.Data.tiles.Add(new Tile
                {
                    id = i,
                    IsSolid = importer.IsSolid[i]
                });
            }
            tileset.Save();

            MapContainer map = new MapContainer
            {
                FilePath = outputFolderPath + "/maps/map.tmx"
            };
            map.Data = new Scorpion.XML.Map(map.FilePath, tileset.FilePath, importer.MapTiles, null, null);
            map.Save();

            // One codeblock per collected function, plus "startup". Each stored Lua line becomes a
            // comment command.
            foreach (KeyValuePair<string, List<String>> c in importer.Code)
            {
                CodeBlockContainer codeblock = new CodeBlockContainer
                {
                    FilePath = outputFolderPath + "/code/" + c.Key + ".codeblock"
                };
                // Clears whatever commands a new container starts with, so the file holds only the
                // imported lines.
                codeblock.Data.Commands.Clear();
                foreach (String cmd in c.Value)
                {
                    codeblock.Data.Add_Comment(cmd);
                }
                codeblock.Save();
            }

            PanelContainer panel = new PanelContainer
            {
                FilePath = outputFolderPath + "/panels/label.panel",
                ImagePath = "panels/label.png",
            };
            panel.Data.GFXMode = GraphicModes.BP4;
            panel.Save();


            // For 8bpp, the stride is the width rounded up to 4 bytes. Since 320 is a multiple of
            // 4, the rows are contiguous and one copy of 320*256 bytes fills them in order.
            var bmpData = importer.Label.LockBits(new Rectangle(0, 0, 320, 256), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            Marshal.Copy(importer.LabelBytes, 0, bmpData.Scan0, importer.LabelBytes.Length);
            importer.Label.UnlockBits(bmpData);
            importer.Label.Save(outputFolderPath + "/panels/label.png");

            importer.GFX.Save(outputFolderPath + "/maps/GFX.png");
            // Cuts the doubled sheet into 256 tiles in row order. For i = 17: x = 1, y = 1, so the
            // source rectangle is (16, 16, 16, 16), saved as "017.png".
            for (int i = 0; i < 256; i++)
            {
                int x = i % 16;
                int y = i / 16;

                Bitmap thisSprite = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(thisSprite))
                {
                    g.DrawImage(importer.GFX, new Rectangle(0, 0, 16, 16), new Rectangle(x * 16, y * 16, 16, 16), GraphicsUnit.Pixel);
                }
                thisSprite.Save(String.Format("{0}/sprites/{1:D3}.png", outputFolderPath, i));
            }

            return report;
        }

        /// <summary>
        /// Input is trimmed and lowercased first, so markers match in any case and hex parsing sees
        /// lowercase digits. Stored Lua lines are lowercased too.
        /// </summary>
        private void ProcessLine(String v)
        {
            v = Functions.TrimToLowerInvariant(v);
            if (String.IsNullOrWhiteSpace(v))
            {
                return;
            }
            
            // Marker lines only switch mode and are never parsed as data.
            switch (v)
            {
                case "__lua__":
                    LineMode = LineModes.Lua;
                    return;
                case "__gfx__":
                    LineMode = LineModes.GFX;
                    return;
                case "__label__":
                    LineMode = LineModes.Label;
                    return;
                case "__gff__":
                    LineMode = LineModes.SpriteFlags;
                    return;
                case "__map__":
                    LineMode = LineModes.Map;
                    return;
                case "__sfx__":
                    LineMode = LineModes.SFX;
                    return;
                case "__music__":
                    LineMode = LineModes.Music;
                    return;
                default:
                    break;
            }
            
            switch (LineMode)
            {
                case LineModes.Lua:
                    // A header such as "function _update60()" opens the block "_update60". The
                    // header line itself is not stored. Lines that don't begin with "function " go
                    // to the current block.
                    if (v.StartsWith("function "))
                    {
                        CurrentCodeblock = v.Replace("function ", "").Split('(')[0];
                    }
                    else
                    {
                        Code[CurrentCodeblock].Add(v);
                    }
                    break;
                case LineModes.Label:
                    // Each label line must hold at least 128 hex digits. A shorter line makes
                    // Substring throw here, outside SetPixel's try block.
                    for (int i = 0; i < 128; i++)
                    {
                        SetPixel(LabelBytes, 32, i, LabelY, v.Substring(i,1));
                    }
                    LabelY++;
                    break;
                case LineModes.SpriteFlags:
                    // A flag line is read as 128 two-digit hex bytes, so it needs 256 characters.
                    // Any byte other than "00" marks the sprite solid. Two lines fill all 256
                    // entries.
                    for (int i = 0; i < 128; i++)
                    {
                        if (SpriteFlagOffset < 256)
                        {
                            IsSolid[SpriteFlagOffset] = (v.Substring(i*2, 2) != "00");
                            SpriteFlagOffset++;
                        }
                    }
                    break;

                case LineModes.GFX:
                    for (int i = 0; i < 128; i++)
                    {
                        SetPixel(GFX, 0, i, PixelY, v.Substring(i,1));
                    }
                    if (PixelY >= 64) //the bottom half of GFX is mapped
                    {
                        for (int i = 0; i < v.Length; i += 2)
                        {
                            string strTilenumber = v.Substring(i, 2);
                            int tilenumber = int.Parse(strTilenumber[1] + strTilenumber[0].ToString(), NumberStyles.HexNumber);
                            // Tile 0 leaves the cell at 0, the empty value.
                            if (tilenumber > 0)
                            {
                                MapTiles[MapTilesGFXPointer % 128, MapTilesGFXPointer / 128] = tilenumber + 1+512;
                            }
                            // The pointer advances even for zero tiles so that positions stay
                            // aligned. A 128-character line yields 64 tiles, so two lines make one
                            // map row.
                            MapTilesGFXPointer++;
                        }
                    }
                    PixelY++;
                    break;
                case LineModes.Map:
                    // Map pairs are read as written, with no swap: "1a" is 26, stored as 539. A
                    // 256-character line fills one 128-tile row.
                    for (int i = 0; i < v.Length; i += 2)
                    {
                        string strTilenumber = v.Substring(i, 2);
                        int tilenumber = int.Parse(strTilenumber, NumberStyles.HexNumber);
                        if (tilenumber > 0)
                        {
                            MapTiles[MapTilesMapPointer % 128, MapTilesMapPointer / 128] = tilenumber+1 + 512;
                        }
                        MapTilesMapPointer++;
                    }
                    break;
                case LineModes.None:
                default:
                    break;
            }

        }

        /// <summary>
        /// Colour index 0 returns early, so the bitmap keeps its initial transparent pixels there.
        /// Pixel (5, 3) fills x 10-11, y 6-7. If drawing fails after the doubling, the error
        /// message shows the doubled coordinates.
        /// </summary>
        private void SetPixel(Bitmap bitmap, int xoffset, int pixelX, int pixelY, string v)
        {
            try
            {
                int colourIndex = int.Parse(v, NumberStyles.HexNumber);
                if (colourIndex == 0)
                {
                    return;
                }
                Color col = Colors[colourIndex];

                pixelX = pixelX * 2;
                pixelY = pixelY * 2;

                bitmap.SetPixel(pixelX + xoffset, pixelY, col);
                bitmap.SetPixel(pixelX + 1 + xoffset, pixelY, col);
                bitmap.SetPixel(pixelX + xoffset, pixelY + 1, col);
                bitmap.SetPixel(pixelX + 1 + xoffset, pixelY + 1, col);
            }
            catch (Exception _)
            {
                throw new SimpleException(String.Format("Invalid pixel value {0} at {1}x{2}", v, pixelX, pixelY));
            }
        }
        /// <summary>
        /// Writes the palette index itself rather than a colour, indexing rows by Label.Width
        /// (320). With xoffset 32, source column 0 lands on columns 32-33.
        /// </summary>
        private void SetPixel(byte[] bytes, int xoffset, int pixelX, int pixelY, string v)
        {
            try
            {
                int colourIndex = int.Parse(v, NumberStyles.HexNumber);
                if (colourIndex == 0)
                {
                    return;
                }

                pixelX = pixelX * 2;
                pixelY = pixelY * 2;

                for (int i = 0; i < 2; i++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        int x = i + pixelX + xoffset;
                        int y = k + pixelY;
                        bytes[x + y * Label.Width] = (byte)colourIndex;
                    }
                }
            }
            catch (Exception _)
            {
                throw new SimpleException(String.Format("Invalid pixel value {0} at {1}x{2}", v, pixelX, pixelY));
            }
        }

    }
}
