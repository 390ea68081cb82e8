using System.Collections.Generic;
using System.Drawing;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.ScorpionImage;
using BigGustave;
using ColorMine.ColorSpaces;
using ColorMine.ColorSpaces.Comparisons;

namespace Assets.Scripts
{
    /// <summary>
    /// The palette indices of a palette's colours; a colour pushed twice keeps its first index.
    /// </summary>
    public class PaletteDictionary
    {
        private readonly Dictionary<int, byte> indexByColor = new Dictionary<int, byte>();
        private readonly Dictionary<byte, Color> colorByIndex = new Dictionary<byte, Color>();

        public void PushColor(int index, Color color)
        {
            var key = ColorKey(color.R, color.G, color.B);
            if (!indexByColor.ContainsKey(key))
                indexByColor[key] = (byte)index;
            colorByIndex[(byte)index] = color;
        }

        /// <summary>
        /// Palette index of a pixel (read mirrored when xFlipped). False, with index 0, when the pixel is transparent:
        /// alpha below 255, or an index that is a multiple of modulus when that is above 0.
        /// A colour missing from the palette is false too, unless nearestColor picks the closest opaque colour (CIE76).
        /// </summary>
        public bool TryGetIndex(IScorpionImage img, int x, int y, int modulus, out byte index, bool xFlipped = false, bool nearestColor = false)
        {
            index = 0;
            if (xFlipped)
                x = img.Width - 1 - x;

            var result = img.TryGetPixelRgb(x, y, modulus, out Pixel pixel, out byte imageIndex);
            if (result == Png.TryGetPixelResult.none)
                return false;

            if (result == Png.TryGetPixelResult.indexed && colorByIndex.TryGetValue(imageIndex, out var indexColor)
                && ColorKey(indexColor.R, indexColor.G, indexColor.B) == ColorKey(pixel.R, pixel.G, pixel.B))
            {
                index = imageIndex;
            }
            else if (!indexByColor.TryGetValue(ColorKey(pixel.R, pixel.G, pixel.B), out index))
            {
                if (!nearestColor)
                    return false;

                var rgb = new Rgb { R = pixel.R, G = pixel.G, B = pixel.B };
                var comparison = new Cie1976Comparison();
                var best = double.MaxValue;
                foreach (var entry in colorByIndex)
                {
                    if (modulus > 0 && entry.Key % modulus == 0)
                        continue;
                    var distance = rgb.Compare(entry.Value.ToRgb(), comparison);
                    if (distance < best)
                    {
                        best = distance;
                        index = entry.Key;
                    }
                }
                return best != double.MaxValue;
            }

            if (modulus > 0 && index % modulus == 0)
            {
                index = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The dictionary of the palette line the container sets for this tile (and that line in paletteLine),
        /// or the whole palette's when it sets none.
        /// </summary>
        public static PaletteDictionary GetDictionaryForPaletteLines(Compilers compiler, IHasPaletteLines container,
            PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries, ref int paletteLine, int tilex, int tiley)
        {
            var line = container.GetPaletteLine(compiler, tilex, tiley);
            if (line == null)
                return basePaletteDictionary;

            paletteLine = line.Value;
            return subPaletteDictionaries[line.Value];
        }

        private static int ColorKey(byte r, byte g, byte b)
        {
            return r << 16 | g << 8 | b;
        }
    }
}
