// Stand-in for the editor maker's modified copy of BigGustave: the served BigGustave package does the PNG work.
namespace BigGustave
{
    public class Png
    {
        public enum TryGetPixelResult
        {
        }
    }

    public struct Pixel
    {
    }
}
