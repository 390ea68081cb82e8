/*
 * Exports one image frame for the Neo Geo as a header followed by one subframe record per part.
 * Each part is cut into 16-pixel tiles, and every tile is requested as a sprite from the compiler,
 * with its address appended after that subframe's header. The whole byte list then goes to
 * FinishExport. A blank image writes only the header, with FullWidth -1.
 */
using Assets.Scripts.ScorpionImage;
using CaldaZa;
using System.Collections.Generic;


namespace Assets.Scripts.Export.GameImage
{
    public class GameImageNeoGeo : GameImage
    {
        public override void Export(Compiler.Compiler_Base compiler)
        {

            List<byte> SubframeData = new List<byte>();
            Scorpion_ImageData_Neo Final = new Scorpion_ImageData_Neo();                                
                          

            if (IsBlank)
            {
                // Write blank image
                Final.FullWidth = -1;
            }
            else
            {
                PrepareConversion(out System.Drawing.Rectangle FullSize, out PaletteDictionary DrawingPalette, true, 
                    SourceFrame.PaletteLineNeo * 16, 16, Scorpion.Entities.GraphicModes.BP4, 512);

                // For images not flagged IsRetroAnimator, the frame handle is stored offset by the
                // left edge of the conversion area; retro-animator images apply their offset per
                // part below instead.
                if (!SourceContainer.IsRetroAnimator)
                {
                    Final.HandleX = -SourceFrame.HandleX - FullSize.X;
                    Final.HandleY = -SourceFrame.HandleY;
                }

                Final.FullWidth = FullSize.Width;
                Final.FullHeight = FullSize.Height;
                
                // Write compiled sub-frames
                foreach (Assets.Scripts.ScorpionImage.ScorpionImagePart part in SourceFrame.GetParts(SourceContainer))
                {
                    // Number of subframes
                    Final.SubframeCount++;

                    // Subframe size, need an outer rectangle in case the given rectangle size exceeds the maximum
                    System.Drawing.Rectangle SubRectangle = part.Image.EdgeRectangle(SourceContainer, part.XFlipped, 16, 512);

                    // Check for maximum subframe size
                    if (SubRectangle.Height > 512)
                    {
                        throw new SimpleException("Sprites taller than 512 pixels are not currently supported!");
                    }                   

                    // Width and height in 16 px blocks
                    short SubframeWidth = (short)((SubRectangle.Width + 15) / 16);
                    // Both sizes round up to whole tiles; for example, a 33-pixel-wide part is 3
                    // tiles wide.
                    int SubframeHeight = ((SubRectangle.Height + 15) / 16);

                    int xMod = 0; int yMod = SubRectangle.Y;

                    // For retro-animator images, the part's left edge is added to DeltaX and is
                    // negated when the part is flipped.
                    if (SourceContainer.IsRetroAnimator)
                    {   //Fix for retro animator anchor position with center aligned images
                        xMod = SubRectangle.X;
                        if (part.XFlipped)
                            xMod *= -1;
                    }

                    // Each tile needs one 4-byte address, so SubframeBytes is width × height × 4,
                    // and a 3×2 subframe takes 24 bytes. The subframe index is requested from the
                    // compiler using the part's width.
                    Scorpion_ImageData_Subframe_Neo Subframe = new Scorpion_ImageData_Subframe_Neo()
                    {
                        Width = SubframeWidth,
                        SCB3_Height = SubframeHeight,
                        DeltaX = part.HandleX + xMod,
                        DeltaY = part.HandleY + yMod - 0x10,
                        SubframeIndex = (compiler as Assets.Scripts.Compiler.Compiler_NeoGeo).RequestSubframeIndex(SubframeWidth),
                        SubframeBytes = SubframeWidth * SubframeHeight * 4
                    };

                    // Flip the part if needed
                    Subframe.DeltaX = SourceFrame.FlipOnX(Subframe.DeltaX, part.Image.Width);

                    // Write header info for the current subframe
                    SubframeData.AddRange(Functions.GetBytes(Subframe, Scorpion_ImageData_Subframe_Neo.SizeOf));

                    // Write address table for the current subframe
                    for (int i = 0; i < SubframeWidth; i++)
                        for (int j = 0; j < SubframeHeight; j++) {

                            // Addresses are written column by column, all rows of column 0 and
                            // then column 1, following the outer i loop and inner j loop.
                            int tileAddress = (compiler as Assets.Scripts.Compiler.Compiler_NeoGeo).RequestSprite(DrawingPalette, part.Image, SourceFrame.PaletteLineNeo,
                                   SubRectangle.X + (i * 16), SubRectangle.Y + (j * 16), part.XFlipped);

                            Functions_ByteSerialization.AddLong(SubframeData, tileAddress);
                        }
                }
            }

            // The frame header goes first, followed by every subframe record in part order; Final
            // is complete only after the loop has counted the subframes.
            List<byte> ExportBuilder = new List<byte>();
            ExportBuilder.AddRange(Functions.GetBytes(Final, Scorpion_ImageData_Neo.SizeOf));
            ExportBuilder.AddRange(SubframeData);

            FinishExport(compiler, ExportBuilder, true);
        }
    }
}
