/*
 * Represents one image frame to be exported and handles the shared steps of image export for every
 * target platform. Import makes the platform-specific subclass for the current compiler, fills in
 * the palette and source frame, and appends it to the compiler's image list, whose position
 * becomes its NumericID. ExportAll then calls Export on every registered image; the subclasses
 * override Export and end with FinishExport, which places their bytes in compiler.ImageBytes and
 * records the offset under the image's ID. When a cartridge is wanted, the collected bytes become
 * one image bank.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.ScorpionImage;
using BigGustave;
using Scorpion.Entities;

namespace Assets.Scripts.Export.GameImage
{
    public class GameImage
    {
        public List<Color> Palette;
        public int NumericID;
        internal int AssetBundleId;
        internal IAnimationStripFrame SourceFrame;
        internal IAnimationStripContainer SourceContainer;

        /// <summary>
        /// An image counts as blank when it has no palette, no source frame, or a source frame that
        /// reports itself blank.
        /// </summary>
        public bool IsBlank => Palette == null || SourceFrame == null || SourceFrame.IsBlank;

        /// <summary>
        /// Takes the frame's default image, measures its edge rectangle (taking the frame's X flip
        /// into account) and builds the palette lookup for the requested graphics mode, so a
        /// subclass can start converting pixels.
        /// </summary>
        public Assets.Scripts.ScorpionImage.IScorpionImage PrepareConversion(out Rectangle EdgeRectangle,
            out PaletteDictionary PaletteDictionary, bool skipTransparent, int offset, int transparentModulus, GraphicModes gfxMode, int squareSize = int.MaxValue)
        {
            var image = SourceFrame.GetDefaultScorpionImage(SourceContainer);
            EdgeRectangle = image.EdgeRectangle(SourceContainer, SourceFrame.XFlipped, transparentModulus, squareSize);
            PaletteDictionary =  Functions_Drawing.GetPaletteDict(Palette, gfxMode, skipTransparent, offset);
            return image;
        }

        /// <summary>
        /// Export must run for every image before the byte count is read, because each subclass
        /// adds its data to compiler.ImageBytes during that call.
        /// </summary>
        public static Compiler.CartridgeBank ExportAll(Compiler_Base compiler, bool toCartridge)
        {
            foreach (var i in compiler.Images)
            {
                i.Export(compiler);
            }
            if (compiler is Compiler_Amiga amiga)
            {

                // The Amiga header stores a frame count rather than a byte count; for example, 480
                // bytes with a record size of 48 gives 10.
                amiga.Header_Amiga.ImageCount = amiga.ImageBytes.Count / CaldaZa.Scorpion_ImageData.SizeOf;
                amiga.Log.AppendLine("ImageFrames: " + (int)amiga.Header_Amiga.ImageCount);
            }

            
            compiler.Log.AppendLine("ImageFrame Data Size: " + compiler.ImageBytes.Count);
            
            if (toCartridge)
            {
                // All image bytes go into one uncompressed "PI" bank; without a cartridge the
                // caller gets null.
                return compiler.Cartridge.AddBank("PI", 0, compiler.ImageBytes.ToArray(), CrunchMode.NoCrunch,
                    "Images", -1);
            }

            return null;
        }

        public virtual void Export(Compiler_Base compiler)
        {
            
        }

        /// <summary>
        /// Returns the new image's NumericID, which is its index in Compiler_Base.Instance.Images
        /// at the moment it is added, so IDs run 0, 1, 2 in import order.
        /// </summary>
        internal static int Import(List<Color> palette, int mapId, IAnimationStripFrame frame,
            IAnimationStripContainer container, GraphicModes gfxMode)
        {
            Png mask = null;
            Png flash = null;
            if (frame is Frame f)
            {
                var mp = f.MaskPath(container as AnimationStripContainer);
                if (File.Exists(mp))
                {
                    // Mask PNGs are cached by path, so a mask file shared by several frames is
                    // loaded only once.
                    if (!Compiler_Base.Instance.UniqueMasks.ContainsKey(mp))
                    {
                        mask = Compiler_Base.Instance.UniqueMasks[mp] = Functions_Drawing.LoadPng(mp);
                    }
                    else
                    {
                        mask = Compiler_Base.Instance.UniqueMasks[mp];
                    }

                }

                var fl = f.FlashPath(container as AnimationStripContainer);
                if (File.Exists(fl))
                {
                    if (!Compiler_Base.Instance.UniqueMasks.ContainsKey(fl))
                    {
                        flash = Compiler_Base.Instance.UniqueFlashes[fl] = Functions_Drawing.LoadPng(fl);
                    }
                    else
                    {
                        flash = Compiler_Base.Instance.UniqueFlashes[fl];
                    }
                    
                }
            }

            // A frame with its own mask may not use a sprite render type; the import fails with
            // the animation ID so the user can find it.
            if (mask != null)
            {
                if (frame.RenderType == RenderTypes.AutoSprite || frame.RenderType == RenderTypes.OnlySprite)
                {
                    throw new SimpleException("Images with custom masks cannot be sprites, check animation " +
                                              container.ID);
                }
            }
            GameImage gImage;
            switch (Manager.Compiler)
            {
                case Compilers.amiga:
                    gImage = new GameImageAmiga(mask, flash, palette, gfxMode);
                    break;
                case Compilers.megadrive:
                    gImage = new GameImageMegaDrive();
                    break;
                default:
                    gImage = new GameImageNeoGeo();
                    break;
            }
            
            gImage.Palette = palette;
            gImage.NumericID = Compiler_Base.Instance.Images.Count;
            gImage.AssetBundleId = mapId;
            gImage.SourceFrame = frame;
            gImage.SourceContainer = container;
            Compiler_Base.Instance.Images.Add(gImage);
            return gImage.NumericID;
        }

        /// <summary>
        /// With addToEnd the bytes are always appended and r is the old length; otherwise
        /// FindOrAddRange may reuse an identical run that is already stored. In both cases the
        /// offset is recorded in ImgByteMemoryDict under this image's NumericID.
        /// </summary>
        protected int FinishExport(Compiler_Base compiler, List<byte> result, bool addToEnd = true)
        {
            int r;

            if (addToEnd)
            {
                r = compiler.ImageBytes.Count;
                compiler.ImageBytes.AddRange(result);
            }
            else
            {
                r = compiler.ImageBytes.FindOrAddRange(result);
            }

            compiler.ImgByteMemoryDict[NumericID] = r;
            return r;
        }
    }
}
