/*
 * Encodes a 16×16 block as four 8×8 Mega Drive tiles. For each tile it picks a palette line,
 * collects the pixel indices, gets a pattern number from the compiler and builds a name table word
 * holding the palette line and priority bits. The four words are packed two per header field
 * before the base class writes the header.
 */
using Assets.Scripts.Export.GameImage;
using System;
using System.Collections.Generic;
using System.Linq;
using BigGustave;
using Scorpion.Entities;
using L = System.Linq.Enumerable;
using VMLabel = Assets.Scripts.VM.VM_Label;

namespace Assets.Scripts.Export.GameBlock
{
    public class GameBlockMegaDrive : GameBlock
    {
        public class MDBlock
        {
            /// <summary>
            /// Indexed [x, y] in 8-pixel steps, so [1, 0] is the top-right tile.
            /// </summary>
            public int[,] NameTable = new int[2, 2];
        }

        protected override IEnumerable<byte> Export(Compiler.Compiler_Base compiler)
        {
            MDBlock mdBlock = new MDBlock();

            if (BlockImage != null && !Data.IsInvisible)
            {
                // With no palette, the header is written as it stands and its addresses are left
                // unset.
                if (Palette == null)
                    return Functions.GetBytes(BlockHeader, CaldaZa.Scorpion_BlockData.SizeOf);

                PaletteDictionary MainPalette = Functions_Drawing.GetPaletteDict(Palette, GraphicModes.BP6, false, 0);
                PaletteDictionary[] SubPalettes = Functions_Drawing.GetSubPaletteDictionaries(Palette, 4);

                // Draw by 8x8… there's no point in 4…
                for (int x = 0; x < 16; x += 8)
                {
                    for (int y = 0; y < 16; y += 8)
                    {
                        List<int> Pixels = new List<int>();
                        int MaxBit = 0; // Up to 2 bits per sprite index

                        PaletteDictionary PaletteToUse = PaletteDictionary.GetDictionaryForPaletteLines(Compiler.Compilers.megadrive, Container, MainPalette, SubPalettes, ref MaxBit, x / 8, y / 8);

                        // Get every index of this once-over
                        for (int suby = 0; suby < 8; ++suby)
                        {
                            for (int subx = 0; subx < 8; ++subx)
                            {
                                var currentx = x + subx;
                                var currenty = y + suby;

                                // Look in the dictionary corresponding to its palette line
                                PaletteToUse.TryGetIndex(BlockImage, Data.X + currentx, Data.Y + currenty, 16,
                                    out byte ColorIndex, false, false);
                                
                                Pixels.Add(ColorIndex);
                            }
                        }

                        int Priority = (Data.Priorities[x / 8, y / 8] ? 32768 : 0);
                        MaxBit = Math.Max(Pixels.Max() / 16, MaxBit);

                        var Found = (compiler as Compiler.Compiler_MegaDrive).FindProjectPattern(Pixels);

                        mdBlock.NameTable[x / 8, y / 8] = Found | (MaxBit << 13) | Priority;
                    }
                }
            }
            else
            {
                // Blocks that are invisible or have no image mark every tile as -1.
                for (int x = 0; x < 2; ++x)
                    for (int y = 0; y < 2; ++y)
                        mdBlock.NameTable[x, y] = -1;
            }

            // Address holds the top row, with the left tile in the high 16 bits, and MaskAddress
            // holds the bottom row; all -1 entries pack to -1.
            BlockHeader.Address = mdBlock.NameTable[0, 0] << 16 | mdBlock.NameTable[1, 0];
            BlockHeader.MaskAddress = mdBlock.NameTable[0, 1] << 16 | mdBlock.NameTable[1, 1];

            return base.Export(compiler);
        }        
    }
}
