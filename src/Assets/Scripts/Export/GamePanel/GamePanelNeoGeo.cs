/*
 * Exports Neo Geo panels. A main panel is cut into 16x16 blocks that become sprites requested from
 * the Neo Geo compiler and are stored as 32-bit entries. Other slots become 8x8 fix-layer patterns
 * stored as 16-bit words. After the shared Initialise, sections are appended as name table,
 * options, then elements, with the header put in front last. Unlike the Mega Drive exporter, fonts
 * are requested from the compiler at once and return a real tile reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BigGustave;

using CaldaZa;

using Scorpion.Entities;


using Assets.Scripts.Compiler;

namespace Assets.Scripts.Export.GamePanel
{
    class GamePanelNeoGeo : GamePanelMegaNeo<Compiler_NeoGeo>
    {
        protected override int NumOfPaletteLines => 16;

        protected override GraphicModes PaletteLineGFXMode => GraphicModes.BP8;

        protected override Compilers CompilerType => Compilers.neogeo;

        protected override int TileBase => 0;

        protected override int NameTableAddress => 0x7000;

        protected override int NameTableDeltaX => 32;

        protected override int NameTableDeltaY => 1;
        /// <summary>
        /// Neo Geo tiles start at 0 (TileBase), so the TileBase additions in the shared section
        /// writers change nothing here.
        /// </summary>
        public override List<byte> Export(out List<byte> shapeBytes)
        {
            shapeBytes = null;

            Initialise();

            // Main panels are built from 16-pixel sprite tiles, so their size must divide by 16 on
            // top of the 8-pixel check in Initialise.
            if (Container.Data.PanelSlot == PanelSlot.Main)
            {
                if ((Bitmap.Width & 15) != 0)
                {
                    throw new SimpleException($"Main panels on Neo Geo must be multiples of 16 wide, check {Container.ID}");
                }

                if ((Bitmap.Height & 15) != 0)
                {
                    throw new SimpleException($"Main panels on Neo Geo must be multiples of 16 tall, check {Container.ID}");
                }

                int paletteLine = Container.GetPaletteLines(Compilers.neogeo).Start;

                for (int y = 0; y < Bitmap.Height; y += 16)
                {
                    for (int x = 0; x < Bitmap.Width; x += 16)
                    {
                        List<int> spriteIndices = new();
                        int highestIndex = 0;
                        for (int row = 0; row < 16; ++row)
                        {
                            for (int column = 0; column < 16; ++column)
                            {
                                if (BasePaletteDict.TryGetIndex(Bitmap, x + column, y + row, 16, out byte index, false, false))
                                {
                                    spriteIndices.Add(index);
                                    highestIndex = Math.Max(highestIndex, index);
                                }
                                else
                                {
                                    spriteIndices.Add(0);
                                }
                            }
                        }

                        _ = NameTableBytes.AddLong(Assets.Scripts.Compiler.Compiler_Base.Instance_NeoGeo.RequestSprite(spriteIndices, paletteLine + (highestIndex >> 4)));
                    }
                }
            }
            else
            {
                for (int y = 0; y < Bitmap.Height; y += 8)
                {
                    for (int x = 0; x < Bitmap.Width; x += 8)
                    {
                        _ = NameTableBytes.AddWord(Assets.Scripts.Compiler.Compiler_Base.Instance_NeoGeo.RequestFixPattern(Bitmap, BasePaletteDict, x, y, Container.GetPaletteLines(Compilers.neogeo).Start, false));
                    }
                }
            }

            AddNameTableBytes(Scorpion_Panel_MD.SizeOf);
            AddOptionBytes(Panel.NameTableAddress + NameTableBytes.Count());
            AddElementBytes(Panel.OptionOffset + OptionBytes.Count());

            // Adds the talkpad font's tile reference to the palette bits Initialise already put in
            // the modifier.
            Panel.Talkpad.Modifier += Compiler.RequestFont(Container.Data.TalkpadFont, GetPaletteDictionary(Container.GetPaletteLines(Compilers.neogeo).Talkpad));

            InsertHeader();

            return OutBytes;
        }

        protected override int ConvertPalLine(int palLine, bool isHighPriority = true)
        {
            return palLine << 12;
        }

        protected override int GetDataTable(Png bm, PaletteDictionary paletteDictionary, int columns)
        {
            return Compiler.RequestFixPatternDataTable(bm, paletteDictionary, columns);
        }

        protected override Scorpion_Panel_Bob RequestFont(string font, int paletteLine)
        {
            return new Scorpion_Panel_Bob
            {
                DataTable = Compiler.RequestFont(font, GetPaletteDictionary(paletteLine)) | ConvertPalLine(paletteLine, true),
            };
        }

        protected override Scorpion_Panel_Bob RequestNumberFont(string numberFont, int paletteLine)
        {
            return new Scorpion_Panel_Bob
            {
                DataTable = Compiler.RequestNumberFont(numberFont, GetPaletteDictionary(paletteLine)) | ConvertPalLine(paletteLine, true),
            };
        }
    }
}
