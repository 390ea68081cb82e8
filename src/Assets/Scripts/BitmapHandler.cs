using System.Drawing;
using System.IO;

public static class BitmapHandler
{
    /// <summary>
    /// Loads an image file as a 32-bit ARGB bitmap, without keeping the file open.
    /// </summary>
    public static Bitmap LoadBitmap(string path)
    {
        using (var stream = new MemoryStream(File.ReadAllBytes(path)))
        using (var image = Image.FromStream(stream))
        {
            return new Bitmap(image);
        }
    }
}
