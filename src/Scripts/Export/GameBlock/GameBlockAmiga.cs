/*
 * Writes an Amiga block's 16×16 image into the asset bundle as interleaved bitplane data plus a
 * mask. It records the two positions in the header, then lets the base class serialize the header.
 */
using System.Collections.Generic;
using BigGustave;
using Scorpion.Entities;
using System.Drawing;
using VMLabel = Assets.Scripts.VM.VM_Label;

namespace Assets.Scripts.Export.GameBlock
{
    public class GameBlockAmiga : GameBlock
    {
        protected override IEnumerable<byte> Export(Compiler.Compiler_Base compiler)
        {            
            // The builder is fetched even for invisible blocks, whose header addresses stay
            // unchanged.
            var ExportBuilder = compiler.GetAssetBundle(AssetBundleId, Functions_Drawing.BPDepth(compiler.Project.GFXMode));

            if (BlockImage != null && !Data.IsInvisible)
            {
                PaletteDictionary AmigaPalette = Functions_Drawing.GetPaletteDict(Palette, GfxMode, false, 0);
                List<byte> MainData = new List<byte>();
                List<byte> MaskData = new List<byte>();

                Functions_ByteSerialization.AddImageInterleavedMask(MainData, MaskData, AmigaPalette, BlockImage, null, GfxMode,
                    Functions_Drawing.GetModulusForGFXMode(GfxMode, Data.ZeroIsTransparent),
                    new Rectangle(Data.X, Data.Y, 16, 16), false, (compiler as Assets.Scripts.Compiler.Compiler_Amiga).ImageSizeLog, null);

                // Both ranges go through FindOrAddRange on the same builder, and the returned
                // positions become the header's image and mask addresses.
                BlockHeader.Address = Functions_ByteSerialization.FindOrAddRange(ExportBuilder, MainData, 2, true);
                BlockHeader.MaskAddress = Functions_ByteSerialization.FindOrAddRange(ExportBuilder, MaskData, 2, true);
            }

            return base.Export(compiler);
        }
    }
}
