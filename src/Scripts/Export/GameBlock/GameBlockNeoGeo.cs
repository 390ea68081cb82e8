/*
 * Exports a block as one Neo Geo sprite tile. It picks the 16-colour palette line dictionary for
 * the block's only tile and requests the sprite from the compiler unless the block is invisible.
 * The result is stored as the header address before the base class writes the header.
 */
using CaldaZa;
using System.Collections.Generic;

namespace Assets.Scripts.Export.GameBlock
{
    public class GameBlockNeoGeo : GameBlock
    {
        protected override IEnumerable<byte> Export(Compiler.Compiler_Base compiler)
        {
            PaletteDictionary DrawingPalette = Functions_Drawing.GetPaletteDict(Palette, Scorpion.Entities.GraphicModes.BP8, false, 0);
            PaletteDictionary[] DrawingPalettes = Functions_Drawing.GetSubPaletteDictionaries(Palette, 16);

            int MaxBit = 0; // Up to 2 bits per sprite index

            PaletteDictionary PaletteToUse = PaletteDictionary.GetDictionaryForPaletteLines(Compiler.Compilers.neogeo, Container, DrawingPalette, DrawingPalettes, ref MaxBit, 0, 0);

            // Only one needed
            if (!Data.IsInvisible)
                BlockHeader.Address = (compiler as Assets.Scripts.Compiler.Compiler_NeoGeo).RequestSprite(PaletteToUse, BlockImage, Data.PaletteLineNeo, Data.X, Data.Y, false);

            return base.Export(compiler);
        }
    }
}
