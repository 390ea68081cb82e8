// Stand-in for ColorMine (not served): colour spaces and comparisons, real maths.
using ColorMine.ColorSpaces.Comparisons;
using ColorMine.ColorSpaces.Conversions;

namespace ColorMine.ColorSpaces
{
    /// <summary>
    /// This stub has only ToRgb and Compare; ColorMine's IColorSpace also converts between spaces.
    /// </summary>
    public interface IColorSpace
    {
        Rgb ToRgb();

        double Compare(IColorSpace compareToValue, IColorSpaceComparison comparer);
    }

    /// <summary>
    /// sRGB colour, each channel 0..255.
    /// </summary>
    public class Rgb : IColorSpace
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }

        public Rgb ToRgb()
        {
            return this;
        }

        public double Compare(IColorSpace compareToValue, IColorSpaceComparison comparer)
        {
            return comparer.Compare(this, compareToValue);
        }
    }

    /// <summary>
    /// CIE L*a*b* colour (D65 white point).
    /// </summary>
    public class Lab
    {
        /// <summary>
        /// Here Lab is a plain holder of three values and cannot convert or compare itself, unlike
        /// ColorMine's Lab, which is a full colour space.
        /// </summary>
        public double L { get; set; }
        public double A { get; set; }
        public double B { get; set; }
    }
}

namespace ColorMine.ColorSpaces.Conversions
{
    internal static class LabConverter
    {
        private const double WhiteX = 95.047;
        private const double WhiteY = 100.000;
        private const double WhiteZ = 108.883;

        internal static Lab ToLab(Rgb color)
        {
            var r = PivotRgb(color.R / 255.0);
            var g = PivotRgb(color.G / 255.0);
            var b = PivotRgb(color.B / 255.0);

            // sRGB (D65) to XYZ
            var x = PivotXyz((r * 0.4124 + g * 0.3576 + b * 0.1805) / WhiteX);
            var y = PivotXyz((r * 0.2126 + g * 0.7152 + b * 0.0722) / WhiteY);
            var z = PivotXyz((r * 0.0193 + g * 0.1192 + b * 0.9505) / WhiteZ);

            return new Lab
            {
                L = System.Math.Max(0, 116 * y - 16),
                A = 500 * (x - y),
                B = 200 * (y - z)
            };
        }

        private static double PivotRgb(double n)
        {
            return (n > 0.04045 ? System.Math.Pow((n + 0.055) / 1.055, 2.4) : n / 12.92) * 100.0;
        }

        private static double PivotXyz(double n)
        {
            return n > 0.008856 ? System.Math.Pow(n, 1.0 / 3.0) : (7.787 * n) + 16.0 / 116.0;
        }
    }
}

namespace ColorMine.ColorSpaces.Comparisons
{
    public interface IColorSpaceComparison
    {
        double Compare(IColorSpace a, IColorSpace b);
    }

    /// <summary>
    /// CIE76: the distance between the two colours in L*a*b*.
    /// </summary>
    public class Cie1976Comparison : IColorSpaceComparison
    {
        public double Compare(IColorSpace a, IColorSpace b)
        {
            var labA = LabConverter.ToLab(a.ToRgb());
            var labB = LabConverter.ToLab(b.ToRgb());
            var dl = labA.L - labB.L;
            var da = labA.A - labB.A;
            var db = labA.B - labB.B;
            return System.Math.Sqrt(dl * dl + da * da + db * db);
        }
    }
}
