/*
 * Contract for readable images: their size, direct pixel reads, and transparency-aware reads that
 * also report a palette index.
 */
using BigGustave;

namespace Assets.Scripts.ScorpionImage
{
    public interface IScorpionImage
    {
        int Width { get; }
        int Height { get; }

        Pixel GetPixel(int x, int y);

        Png.TryGetPixelResult TryGetPixelRgb(int x, int y, int transparentModulus, out Pixel pixel, out byte index);

        bool IsPixelOpaque(int x, int y, int transparentModulus, out byte index);
    }
}
