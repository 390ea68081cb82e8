/*
 * Finds a ".copper.png" image beside the container's file, reads it as raw bytes or as a decoded
 * Png, and keeps FirstCopper between MinimumCopper and 255. Each reader returns null when the file
 * is absent.
 */
using BigGustave;
using System.IO;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public static class ICopperRainbowContainerExtensions
    {
        public static string CopperPath(this ICopperRainbowContainer container)
        {
            // The extra 1 strips one separator character before the extension, e.g. FilePath
            // "lvl/a.map" with Extension "map" gives "lvl/a.copper.png".
            int extLength = container.Extension.Length + 1;
            return $"{container.FilePath.Substring(0, container.FilePath.Length - extLength)}.copper.png";
        }
        public static bool CopperPathExists(this ICopperRainbowContainer container)
        {
            return File.Exists(container.CopperPath());
        }
        public static byte[] CopperBytes(this ICopperRainbowContainer container)
        {
            if (!container.CopperPathExists()) return null;
            return File.ReadAllBytes(container.CopperPath());
        }

        public static Png CopperPng(this ICopperRainbowContainer container)
        {
            byte[] bytes = container.CopperBytes();
            // A missing copper file flows through as null instead of reaching the PNG decoder.
            if (bytes == null) return null;

            using (var ms = new MemoryStream(bytes))
            {
                return PngOpener.Open(ms);
            }
        }
        public static void SafeSetFirstCopper(this ICopperRainbowContainer container, int value)
        {
            // The same clamp is applied on read as well, so a stored value outside the range still
            // comes back in range.
            container.FirstCopper = UnityEngine.Mathf.Clamp(value, container.MinimumCopper, 255);
        }
        public static int SafeGetFirstCopper(this ICopperRainbowContainer container)
        {
            return UnityEngine.Mathf.Clamp(container.FirstCopper, container.MinimumCopper, 255);
        }
    }
}
