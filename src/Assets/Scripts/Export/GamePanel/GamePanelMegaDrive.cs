/*
 * Turns a panel image into Mega Drive cartridge bytes. A MARS panel becomes a header, a size
 * record and one 16-bit colour word per pixel. Every other panel becomes 8x8 patterns, a name
 * table, element, option and parallax slice records, with the header put in front last. Initialise
 * in the base class runs first and may already add icon patterns to the shared Patterns list
 * through GetDataTable. Export then adds the panel's own cells, and the final pattern count fixes
 * TileBase, which every stored tile reference is offset by. Font names are only recorded during
 * setup, and the fonts are added to the cartridge at the end of Export.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using BigGustave;

using CaldaZa;

using Scorpion.Entities;

using static Scorpion.Entities.PanelElement;


using Assets.Scripts.Compiler;

namespace Assets.Scripts.Export.GamePanel
{
    public class GamePanelMegaDrive : GamePanelMegaNeo<Compiler_MegaDrive>
    {
        /// <summary>
        /// Pattern pool shared by GetDataTable (icons, counters, bars, indicators) and Export's
        /// cell loop; its final count becomes PatternCount and, for non-main slots, sets TileBase.
        /// </summary>
        private List<List<int>> Patterns = Functions_MegaDrive.CreatePatternList(64, false);
        /// <summary>
        /// Set by RequestFont while Initialise runs and read at the end of Export, where the font
        /// is loaded into the cartridge.
        /// </summary>
        private string TalkpadFont;
        /// <summary>
        /// Set by RequestNumberFont for Digits elements and read at the end of Export in the same
        /// way as TalkpadFont.
        /// </summary>
        private string SavedNumberFont;

        protected override int NumOfPaletteLines => 4;
        protected override Scorpion.Entities.GraphicModes PaletteLineGFXMode => Scorpion.Entities.GraphicModes.BP6;
        protected override Compilers CompilerType => Compilers.megadrive;

        /// <summary>
        /// Parallax panels write to the background plane when MDPlane is 1 and to the foreground
        /// plane otherwise; every other slot writes to the window name table.
        /// </summary>
        protected override int NameTableAddress
        {
            get
            {
                if (Data.PanelSlot == PanelSlot.Parallax_MD)
                {
                    if (Data.MDPlane == 1)
                    {
                        return Compiler.BackgroundNameTable;
                    }
                    else
                    {
                        return Compiler.ForegroundNameTable;
                    }
                }
                else
                {
                    return Compiler.FixWindowNameTable;
                }
            }
        }

        protected override int NameTableDeltaX => 2;
        /// <summary>
        /// Byte stride between name table rows; each entry is two bytes (NameTableDeltaX), so 128
        /// is a 64-entry row and 64 a 32-entry row. Parallax rows follow the compiler's CellWidth,
        /// and the wide row is chosen for a main panel or project wider than 256 pixels.
        /// </summary>
        protected override int NameTableDeltaY
        {
            get
            {
                if (Data.PanelSlot == PanelSlot.Parallax_MD)
                {
                    return Compiler.CellWidth * 2;
                }
                if (((Data.PanelSlot == PanelSlot.Main) && (Bitmap.Width > 256)) || (Singleton<Manager>.Instance.ProjectBase.Data.Width > 256))
                {
                    return 128;
                }
                return 64;
            }
        }

        /// <summary>
        /// Main and parallax panels number their patterns from tile 0. Other slots pack theirs at
        /// the top of pattern space, ending just below MaxPatterns; with MaxPatterns N and 300
        /// patterns, names start at N - 300. The value changes as Patterns grows, so it is only
        /// read once the pattern list is final.
        /// </summary>
        protected override int TileBase
        {
            get
            {
                switch (Data.PanelSlot)
                {
                    case PanelSlot.Main:
                    case PanelSlot.Parallax_MD:
                        return 0;

                    default:
                        return Compiler.MaxPatterns - Patterns.Count;
                }
            }
        }

        /// <summary>
        /// Produces the whole panel blob; shapeBytes is always null here. The header is serialised
        /// last so that it carries the offsets and counts filled in while the sections are
        /// appended.
        /// </summary>
        public override List<byte> Export(out List<byte> shapeBytes)
        {
            shapeBytes = null;

            // The height limits are checked only for Top, Bottom and Main slots: 240 rows for any
            // region, and 224 unless the project region is Europe.
            if (Compiler.Project.SafetyRails)
            {
                if (Data.PanelSlot is PanelSlot.Bottom or PanelSlot.Top or PanelSlot.Main)
                {
                    if (Bitmap.Height > 240)
                    {
                        throw new SimpleException("NO EXTRA BUGS: Panel " + Container.ID + " is too tall for any Mega Drive or Genesis. 240 is the maximum height for PAL, 224 is the maximum height for NTSC models");
                    }
                    if ((Compiler.Project.MDRegion != MDRegions.Europe) && (Bitmap.Height > 224))
                    {
                        throw new SimpleException("NO EXTRA BUGS: Panel " + Container.ID + " is too tall. 224 is the maximum height for NTSC Mega Drive / Genesis. Consider changing the region to Europe if PAL is intentional!");
                    }
                }
            }

            Initialise();

            // Records the row stride so the runtime can step through the name table by rows.
            Panel.WindowDelta = NameTableDeltaY;

            // MARS panels skip patterns and name tables entirely. OutBytes is still empty here, so
            // the header goes first, then the size record, then the pixels.
            if (Data.PanelSlot == PanelSlot.MARS)
            {
                OutBytes.InsertRange(0, Functions.GetBytes(Panel, Scorpion_Panel_MD.SizeOf));

                // PanelLength counts two bytes per pixel, so a 320x224 panel stores 143360 bytes.
                Scorpion_Panel_MD_Mars marsStruct = new()
                {
                    PanelWidth = Bitmap.Width,
                    PanelHeight = Bitmap.Height,
                    PanelLength = Bitmap.Width * Bitmap.Height * 2,
                    PanelRenderMode = (byte)Data.MarsRenderMode,
                };
                OutBytes.AddRange(Functions.GetBytes(marsStruct, Scorpion_Panel_MD_Mars.SizeOf));

                for (int y = 0; y < Bitmap.Height; ++y)
                {
                    for (int x = 0; x < Bitmap.Width; ++x)
                    {
                        Pixel pixel = Bitmap.GetPixel(x, y);
                        // Packs bit 15 for a fully opaque pixel, then five bits each of blue,
                        // green and red. For example, R 255, G 128, B 0, A 255 gives 0x8000 | (16
                        // << 5) | 31 = 0x821F.
                        int blastEmPixel = 0;
                        if (pixel.A == 255) //Alpha bit
                        {
                            blastEmPixel |= 0x8000;
                        }
                        blastEmPixel |= pixel.B >> 3 << 10;
                        blastEmPixel |= pixel.G >> 3 << 5;
                        blastEmPixel |= pixel.R >> 3;
                        _ = OutBytes.AddWord(blastEmPixel);
                    }
                }

                return OutBytes;
            }

            // One entry per 8x8 cell in row order, holding the pattern index with palette and
            // priority bits; TileBase is added later, once the pattern count is final.
            List<int> nameMetaTiles = new();
            //Parallax overlays
            Png overlayBitmap = null;
            // An overlay is only used for parallax panels, and only if its file exists.
            if (Data.PanelSlot == PanelSlot.Parallax_MD)
            {
                if (File.Exists(Container.ParallaxOverlayPath))
                {
                    overlayBitmap = Functions_Drawing.LoadPng(Container.ParallaxOverlayPath);
                }
            }

            // Reused buffer of 64 palette indices for the current cell, in row-major order (column
            // + row * 8).
            int[] tileIndices = new int[64];
            for (int y = 0; y < Bitmap.Height / 8; ++y)
            {
                for (int x = 0; x < Bitmap.Width / 8; ++x)
                {
                    // The priority bit (bit 15) comes from the panel's high-priority setting at
                    // the cell's top pixel row.
                    int priority = Data.IsHighPriorityAtLine(y * 8) ? 1 << 15 : 0;
                    bool useBitmap = true;

                    // If any overlay pixel in the cell resolves to a palette index, the whole cell
                    // is taken from the overlay and forced to high priority. Otherwise the buffer
                    // is refilled from the panel bitmap below.
                    if (overlayBitmap is not null)
                    {
                        for (int row = 0; row < 8; ++row)
                        {
                            int pixelY = (y * 8) + row;
                            for (int column = 0; column < 8; ++column)
                            {
                                int pixelX = (x * 8) + column;
                                if (BasePaletteDict.TryGetIndex(overlayBitmap, pixelX, pixelY, 16, out byte overlayIndex, false, false))
                                {
                                    priority = 1 << 15;
                                    useBitmap = false;
                                }
                                tileIndices[column + (row * 8)] = overlayIndex;
                            }
                        }
                    }

                    if (useBitmap)
                    {
                        for (int row = 0; row < 8; ++row)
                        {
                            int pixelY = (y * 8) + row;
                            for (int column = 0; column < 8; ++column)
                            {
                                int pixelX = (x * 8) + column;
                                BasePaletteDict.TryGetIndex(Bitmap, pixelX, pixelY, 16, out byte bitmapIndex, false, false);
                                tileIndices[column + (row * 8)] = bitmapIndex;
                            }
                        }
                    }

                    // The palette line comes from the highest colour index in the cell (0-15 gives
                    // 0, 16-31 gives 1). It is then shifted by the container's first palette line
                    // and clamped to 0-3. For example, a maximum of 37 gives 2, and a start of 1
                    // makes that 3; a start of 2 would give 4, which is clamped to 3.
                    int paletteLine = tileIndices.Max() / 16;
                    paletteLine = UnityEngine.Mathf.Clamp(paletteLine + Container.GetPaletteLines(CompilerType).Start, 0, 3);
                    // Name word layout: bit 15 is priority, bits 13-14 are the palette line, and
                    // the low bits are the index FindPattern returns for this cell in Patterns.
                    nameMetaTiles.Add(MegaDriveExtensions.FindPattern(tileIndices.ToList(), Patterns) | (paletteLine << 13) | priority);
                }
            }

            // Checked only after every cell and every icon image has added its patterns.
            if (Patterns.Count > Compiler.MaxPatterns)
            {
                throw new SimpleException($"Too many patterns in panel {Container.ID}");
            }

            // The indicators' tile references get TileBase now that the count is final; options
            // and elements get it in AddOptionBytes and AddElementBytes.
            Panel.FireIndicator.Bob.DataTable += TileBase;
            Panel.ChoiceIndicator.DataTable += TileBase;

            foreach (int nameMetaTile in nameMetaTiles)
            {
                // Each name is written as a big-endian 16-bit word.
                int newName = TileBase + nameMetaTile;
                NameTableBytes.Add((byte)(newName >> 8));
                NameTableBytes.Add((byte)(newName & 0xFF));
            }

            // Patterns start straight after the header because InsertHeader later puts
            // Scorpion_Panel_MD.SizeOf bytes in front.
            Panel.PatternAddress = Scorpion_Panel_MD.SizeOf;
            Panel.PatternCount = (ushort)Patterns.Count;
            byte[] patternBytes = Functions_MegaDrive.ConvertPatternsToBytes(Patterns);

            OutBytes.AddRange(patternBytes);

            // Each section starts where the previous one ends, in this order: patterns, name
            // table, elements, options, then slices.
            AddNameTableBytes(Panel.PatternAddress + patternBytes.Length);
            AddElementBytes(Panel.NameTableAddress + NameTableBytes.Count);
            AddOptionBytes(Panel.ElementOffset + ElementBytes.Count());

            Panel.SliceAddress = Panel.OptionOffset + OptionBytes.Count;

            List<byte> sliceBytes = new();
            Panel.SliceMode = (ushort)Data.SliceMode;
            if (Data.PanelSlot == PanelSlot.Parallax_MD)
            {
                Panel.ParallaxPlane = Data.MDPlane;
                // The tile plane is always the other plane from the parallax one (MDPlane 0 or 1).
                Panel.TilePlane = (byte)(1 - Data.MDPlane);

                if (Data.SliceMode == MD_SliceModes.Tile)
                {
                    GetSlices(sliceBytes, division: 8);
                }
            }

            OutBytes.AddRange(sliceBytes);
            InsertHeader();

            // Fonts are looked up by their trimmed, lower-case name; a name missing from the
            // dictionary adds nothing.
            if (!String.IsNullOrWhiteSpace(TalkpadFont))
            {
                TalkpadFont = TalkpadFont.TrimToLowerInvariant();
                if (Singleton<Manager>.Instance.FontDictionary.TryGetValue(TalkpadFont, out FontContainer font))
                {
                    Compiler_Base.Instance_MegaDrive.AddFontToCartridge(Functions_Drawing.LoadPng(font.FilePath), NumericID, GetPaletteDictionary(Container.GetPaletteLines(Compilers.megadrive).Talkpad));
                }
            }

            if (!String.IsNullOrWhiteSpace(SavedNumberFont))
            {
                SavedNumberFont = SavedNumberFont.TrimToLowerInvariant();
                if (Singleton<Manager>.Instance.NumberFontDictionary.TryGetValue(SavedNumberFont, out NumberFontContainer numberFont))
                {
                    Compiler_Base.Instance_MegaDrive.AddNumberFontToMegaDrive(Functions_Drawing.LoadPng(numberFont.FilePath), NumericID, GetPaletteDictionary(Container.GetPaletteLines(Compilers.megadrive).NumberFont));
                }
            }

            return OutBytes;
        }

        /// <summary>
        /// Writes one slice record per panel slice and counts them in SliceCount. A slice's size is
        /// the gap to the next slice's top divided by division, and the last slice runs to row 240.
        /// For example, tops 0, 64 and 160 with division 8 give sizes 8, 12 and 10. Scroll speeds
        /// are passed negated.
        /// </summary>
        private void GetSlices(List<byte> sliceBytes, int division)
        {
            for (int i = 0; i < Data.PanelSlices.Count; ++i)
            {
                Scorpion_Panel_ParallaxSlice scorpionPanelParallaxSlice = new();

                if (i < Data.PanelSlices.Count - 1)
                {
                    scorpionPanelParallaxSlice.SliceSize = (byte)((Data.PanelSlices[i + 1].GetTop(Data) - Data.PanelSlices[i].GetTop(Data)) / division);
                }
                else
                {
                    scorpionPanelParallaxSlice.SliceSize = (byte)((240 - Data.PanelSlices[i].GetTop(Data)) / division);
                }

                Assets.Scripts.Entities.PanelSlice.FixParallaxScrollSpeeds(scorpionPanelParallaxSlice.ScrollRate, -Data.PanelSlices[i].CalculatedLeft, -Data.PanelSlices[i].CalculatedIdle, -Data.PanelSlices[i].CalculatedRight);

                sliceBytes.AddRange(Functions.GetBytes(scorpionPanelParallaxSlice, Scorpion_Panel_ParallaxSlice.SizeOf));
                ++Panel.SliceCount;
            }
        }

        /// <summary>
        /// Same bit layout as the name words: bit 15 for priority and bits 13-14 for the palette
        /// line.
        /// </summary>
        protected override int ConvertPalLine(int palLine, bool isHighPriority)
        {
            return (isHighPriority ? 1 << 15 : 0) | (palLine << 13);
        }

        /// <summary>
        /// Image patterns go into the same Patterns list as the panel cells, so the returned start
        /// index still needs TileBase added later.
        /// </summary>
        protected override int GetDataTable(Png bm, PaletteDictionary paletteDictionary, int columns)
        {
            return Functions_MegaDrive.AppendPatterns(bm, Patterns, paletteDictionary, columns);
        }

        /// <summary>
        /// Only the name is stored; an empty Bob is returned and the font is placed at the end of
        /// Export. Each call overwrites the stored name, so the last font requested during
        /// Initialise is the one exported (a Text element's font comes after the talkpad's).
        /// </summary>
        protected override Scorpion_Panel_Bob RequestFont(string font, int paletteLine)
        {
            TalkpadFont = font;
            return new Scorpion_Panel_Bob();
        }

        /// <summary>
        /// As with RequestFont, only the name is kept, so the last Digits element's number font is
        /// the one exported.
        /// </summary>
        protected override Scorpion_Panel_Bob RequestNumberFont(string numberFont, int paletteLine)
        {
            SavedNumberFont = numberFont;
            
            return new Scorpion_Panel_Bob();
        }
    }
}
