// Stand-in for ColorMine (not served): colour spaces and comparisons, real maths.
namespace ColorMine.ColorSpaces
{
    public class Rgb
    {
    }
}

namespace ColorMine.ColorSpaces.Conversions
{
    internal static class RgbConverter
    {
    }
}

namespace ColorMine.ColorSpaces.Comparisons
{
    internal static class Comparisons
    {
    }
}
