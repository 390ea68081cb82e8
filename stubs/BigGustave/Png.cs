// Stand-in for the editor maker's modified copy of BigGustave: the served BigGustave package does the PNG work.
// What the copy adds and the editor calls: Png is an IScorpionImage and tells the palette index of a pixel
// (TryGetPixelRgb, IsPixelOpaque); Pixel gives its colour as System.Drawing.Color and Amiga 12-bit values.
extern alias BigGustavePackage;

using System.IO;
using System.Text;
using Assets.Scripts.ScorpionImage;
using Package = BigGustavePackage::BigGustave;

namespace BigGustave
{
    public class Png : IScorpionImage
    {
        public enum TryGetPixelResult
        {
            none,
            rgb,
            indexed
        }

        private readonly Package.Png image;

        // PLTE entries (r, g, b) of an indexed image, whose decoded pixels hold the index in R; null for other images
        private readonly byte[] palette;

        internal Png(Package.Png image, byte[] palette)
        {
            this.image = image;
            this.palette = palette;
        }

        public int Width => image.Width;

        public int Height => image.Height;

        public Pixel GetPixel(int x, int y)
        {
            var pixel = image.GetPixel(x, y);
            if (palette == null)
                return new Pixel(pixel.R, pixel.G, pixel.B, pixel.A);

            var i = pixel.R * 3;
            return new Pixel(palette[i], palette[i + 1], palette[i + 2], 255);
        }

        /// <summary>
        /// Colour of a pixel; an indexed image also gives the palette index.
        /// none: transparent (alpha below 255, or an index that is a multiple of transparentModulus when that is above 0),
        /// or outside the image (the exporters read whole tiles past an image's edge).
        /// </summary>
        public TryGetPixelResult TryGetPixelRgb(int x, int y, int transparentModulus, out Pixel pixel, out byte index)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                pixel = default(Pixel);
                index = 0;
                return TryGetPixelResult.none;
            }
            pixel = GetPixel(x, y);
            if (palette != null)
            {
                index = image.GetPixel(x, y).R;
                return transparentModulus > 0 && index % transparentModulus == 0 ? TryGetPixelResult.none : TryGetPixelResult.indexed;
            }

            index = 0;
            return pixel.A < 255 ? TryGetPixelResult.none : TryGetPixelResult.rgb;
        }

        public bool IsPixelOpaque(int x, int y, int transparentModulus, out byte index)
        {
            return TryGetPixelRgb(x, y, transparentModulus, out _, out index) != TryGetPixelResult.none;
        }
    }

    public static class PngOpener
    {
        public static Png Open(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return Open(stream);
            }
        }

        /// <summary>
        /// An indexed image is decoded with its PLTE entries replaced by (index, 0, 0), so that its pixels give their index.
        /// </summary>
        public static Png Open(Stream stream, Package.IChunkVisitor chunkVisitor = null)
        {
            byte[] bytes;
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }

            byte[] palette = null;
            var isIndexed = false;
            var position = 8;
            while (position + 8 <= bytes.Length)
            {
                var length = bytes[position] << 24 | bytes[position + 1] << 16 | bytes[position + 2] << 8 | bytes[position + 3];
                var type = Encoding.ASCII.GetString(bytes, position + 4, 4);
                var data = position + 8;
                if (type == "IHDR")
                {
                    isIndexed = bytes[data + 9] == 3;
                }
                else if (type == "PLTE" && isIndexed)
                {
                    palette = new byte[length];
                    System.Array.Copy(bytes, data, palette, 0, length);
                    var indices = new byte[length];
                    for (var i = 0; i < length / 3; i++)
                    {
                        indices[i * 3] = (byte)i;
                    }
                    System.Array.Copy(indices, 0, bytes, data, length);
                    var crc = Package.Crc32.Calculate(Encoding.ASCII.GetBytes(type), indices);
                    bytes[data + length] = (byte)(crc >> 24);
                    bytes[data + length + 1] = (byte)(crc >> 16);
                    bytes[data + length + 2] = (byte)(crc >> 8);
                    bytes[data + length + 3] = (byte)crc;
                }
                else if (type == "IEND")
                {
                    break;
                }
                position = data + length + 4;
            }

            using (var memoryStream = new MemoryStream(bytes))
            {
                return new Png(Package.Png.Open(memoryStream, chunkVisitor), palette);
            }
        }
    }

    public readonly struct Pixel
    {
        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public Pixel(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public System.Drawing.Color ToColor()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

        public int To12Bit()
        {
            return ToColor().To12Bit();
        }

        public int To12BitLower()
        {
            return ToColor().To12BitLow();
        }
    }
}
