/*
 * Converts an IScorpionImage to a System.Drawing bitmap or a Unity texture, and measures the
 * bounding box of its visible pixels. The bounding-box methods scan every pixel and reduce the
 * hits to min/max coordinates. They throw a SimpleException naming the container when nothing is
 * visible, and mirror the X origin for flipped frames. ScorpionImageRGB answers the opacity
 * queries those scans make from its alpha channel.
 */
using Assets.Scripts.Containers.ContainerInterfaces;

using BigGustave;

using System.Drawing;
using System.Linq;

using UnityEngine;

namespace Assets.Scripts.ScorpionImage
{
    public static class IScorpionImageExtensions
    {  
        /// <summary>
        /// Copies pixel by pixel with the same orientation, so (0,0) stays top-left in the bitmap.
        /// </summary>
        public static Bitmap ToBitmap(this IScorpionImage image)
        {
            var bitmap = new Bitmap(image.Width, image.Height);

            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    var pixel = image.GetPixel(x, y);
                    bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(pixel.A, pixel.R, pixel.G, pixel.B));
                }
            }

            return bitmap;
        }

        public static Texture2D ToTexture2D(this IScorpionImage image)
        {
            var tex = new Texture2D(image.Width, image.Height)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Repeat
            };

            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    // Unity textures count rows from the bottom, so each texture row y reads image
                    // row Height - y - 1. With Height 10, texture row 0 takes image row 9.
                    var pixel = image.GetPixel(x, image.Height - y - 1);
                    tex.SetPixel(x, y, new Color32(pixel.R, pixel.G, pixel.B, pixel.A));
                }
            }

            tex.Apply();
            return tex;
        }

        public static Rectangle FullRectangle(this IScorpionImage image)
        {
            return new Rectangle(0, 0, image.Width, image.Height);
        }

        /// <summary>
        /// Treats the image as bpDepth bands stacked vertically, each division rows high. It takes
        /// the union of the pixels whose red channel is 255 in every band, using band-relative Y.
        /// Example: Height 64 and bpDepth 4 give division 16, so a hit at row 20 counts as y 4.
        /// Rows past bpDepth * division are not scanned, and bpDepth 0 throws a
        /// DivideByZeroException.
        /// </summary>
        public static Rectangle EdgeRectangleMasked(this IScorpionImage image, IAnimationStripContainer container, bool xFlipped, int bpDepth)
        {
            // Mins start at the far edge and maxes at zero, so the first hit sets all four.
            var minX = image.Width - 1;
            var minY = image.Height - 1;
            var maxX = 0;
            var maxY = 0;
            var hasPixel = false;

            var division = image.Height / bpDepth;

            for (var p = 0; p < bpDepth; p++)
            {
                for (var x = 0; x < image.Width; x++)
                {
                    for (var y = 0; y < division; y++)
                    {
                        var pixel = image.GetPixel(x, y + p * division);
                        if (pixel.R == byte.MaxValue)
                        {
                            minX = System.Math.Min(minX, x);
                            minY = System.Math.Min(minY, y);
                            maxX = System.Math.Max(maxX, x);
                            maxY = System.Math.Max(maxY, y);
                            hasPixel = true;
                        }
                    }
                }
            }

            if (!hasPixel)
            {
                throw new SimpleException("Mask image has no visible pixels, please check: " + container.ID + ". Please switch that frame to [ blank ] image.");
            }

            var width = (maxX - minX) + 1;
            var height = (maxY - minY) + 1;

            if (xFlipped)
            {
                // Mirrors the box horizontally. With Width 32 and hits spanning x 4..10, minX
                // becomes 21, and the unchanged width 7 covers 21..27.
                minX = image.Width - maxX - 1;
            }

            return new Rectangle(minX, minY, width, height);
        }

        /// <summary>
        /// Get bounding rectangle
        /// </summary>
        public static Rectangle EdgeRectangle(this IScorpionImage image, IAnimationStripContainer container, bool xFlipped, int transparentModulus, int squareMax = int.MaxValue)
        {
            // Same scan as the masked version but over the whole image, with IsPixelOpaque
            // deciding visibility under the given transparentModulus.
            var minX = image.Width - 1;
            var minY = image.Height - 1;
            var maxX = 0;
            var maxY = 0;
            var hasPixel = false;

            for (var x = 0; x < image.Width; x++)
            {
                for (var y = 0; y < image.Height; y++)
                {
                    if (image.IsPixelOpaque(x, y, transparentModulus, out _))
                    {
                        minX = System.Math.Min(minX, x);
                        minY = System.Math.Min(minY, y);
                        maxX = System.Math.Max(maxX, x);
                        maxY = System.Math.Max(maxY, y);
                        hasPixel = true;
                    }
                }
            }

            if (!hasPixel)
            {
                throw new SimpleException("Image has no visible pixels, please check: " + container.ID + ". Please switch that frame to [ blank ] image.");
            }

            var width = (maxX - minX) + 1;
            var height = (maxY - minY) + 1;

            if (xFlipped)
            {
                minX = (image.Width - maxX) - 1;
            }

            // When a dimension reaches squareMax, the box on that axis is replaced by 0..squareMax
            // regardless of content. With the default int.MaxValue this happens only for an image
            // that wide or tall.
            if (image.Width >= squareMax)
            {
                minX = 0;
                width = squareMax;
            }

            if (image.Height >= squareMax)
            {
                minY = 0;
                height = squareMax;
            }

            return new Rectangle(minX, minY, width, height);
        }
    }

    /// <summary>
    /// An image plus its anchor point; HandleX and HandleY stay 0 with the two-argument
    /// constructor.
    /// </summary>
    public class ScorpionImagePart
    {
        public IScorpionImage Image;
        public int HandleX;
        public int HandleY;
        public bool XFlipped;

        public ScorpionImagePart(IScorpionImage img, bool xFlipped)
        {
            Image = img;
            XFlipped = xFlipped;
        }

        public ScorpionImagePart(IScorpionImage img, int handleX, int handleY, bool xFlipped)
        {
            Image = img;
            HandleX = handleX;
            HandleY = handleY;
            XFlipped = xFlipped;
        }
    }

    public class ScorpionImageRGB : IScorpionImage
    {
        public Pixel[] Palette;
        public Pixel[,] RGBPixels;

        public int Width { get; set; }
        public int Height { get; set; }

        public ScorpionImageRGB(int width, int height)
        {
            Width = width;
            Height = height;
            RGBPixels = new Pixel[width, height];
        }

        /// <summary>
        /// Alpha alone decides: 255 yields rgb with the pixel, and anything lower yields none.
        /// index is always 0 here because no palette lookup takes place.
        /// </summary>
        public Png.TryGetPixelResult TryGetPixelRgb(int x, int y, int transparentModulus, out Pixel pixel, out byte index)
        {
            index = 0;

            pixel = RGBPixels[x, y];

            if (pixel.A < 255)
            {
                return Png.TryGetPixelResult.none;
            }

            return Png.TryGetPixelResult.rgb;
        }

        internal void SetPixel(int x, int y, Pixel pixel)
        {
            RGBPixels[x, y] = pixel;
        }

        public Pixel GetPixel(int x, int y)
        {
            return RGBPixels[x, y];
        }

        /// <summary>
        /// Opaque means alpha exactly 255, matching TryGetPixelRgb.
        /// </summary>
        public bool IsPixelOpaque(int x, int y, int transparentModulus, out byte index)
        {
            index = 0;

            return RGBPixels[x, y].A == 255;
        }
    }
}
