/*
 * Copies a Bitmap's pixels once, as 32-bit ARGB, into a managed int array, so that GetPixel reads
 * become array lookups instead of calls on the Bitmap. Dispose only drops the array.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// Fast pixel reads of a Bitmap: its pixels are copied once as 32-bit ARGB.
/// </summary>
public class BmpPixelSnoopScorpion : IDisposable
{
    public readonly int width;
    public readonly int height;
    private int[] pixels;

    public BmpPixelSnoopScorpion(Bitmap bitmap)
    {
        width = bitmap.Width;
        height = bitmap.Height;
        pixels = new int[width * height];

        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            for (var y = 0; y < height; y++)
            {
                // The bitmap's rows can be padded out to Stride bytes, so each row is copied on
                // its own, from Scan0 + y*Stride into the array at slot y*width.
                Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * width, width);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    public Color GetPixel(int x, int y)
    {
        // The array is row-major: in a 10-wide image, (3, 2) reads pixels[23].
        return Color.FromArgb(pixels[x + y * width]);
    }

    public void Dispose()
    {
        pixels = null;
    }
}
