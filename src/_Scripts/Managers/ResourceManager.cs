/*
 * Holds the editor-assigned resources used elsewhere: binary templates, palettes, fonts, icons,
 * splash screens and licence key texts. GetVersion finds the edition by checking for a tier-named
 * text file and comparing its contents to the matching key asset. A context-menu tool packs glyphs
 * from the error font image into a bit file.
 */
using System;
using System.IO;
using BigGustave;
using System.Collections.Generic;

using UnityEngine;

public class ResourceManager : Singleton<ResourceManager> {
    public enum Version {
        free,
        supporter,
        gold,
        ultimate
    }

    /// <summary>
    /// Tiers are tested from highest to lowest and the first match wins, so holding both
    /// ultimate.txt and gold.txt that match gives ultimate; with none, free.
    /// </summary>
    public static Version GetVersion() {
        if (IsVersion(Version.ultimate, ResourceManager.Instance.key_Ultimate.text)) return Version.ultimate;
        if (IsVersion(Version.gold, ResourceManager.Instance.key_Gold.text)) return Version.gold;
        if (IsVersion(Version.supporter, ResourceManager.Instance.key_Supporter.text)) return Version.supporter;
        return Version.free;
    }

    /// <summary>
    /// A file beside the executable decides on its own: if it exists but does not match, the
    /// project folder copy is never checked. The comparison is exact, so any extra whitespace or
    /// newline makes it fail.
    /// </summary>
    static bool IsVersion(Version version, string text) {
        var file_name = version.ToString() + ".txt";
        var path = SaveData.ExePath + file_name;
        if (File.Exists(path)) {
            return (File.ReadAllText(path) == text);
        }
        path = SaveData.ProjectPath + "/" + file_name;
        if (File.Exists(path)) {
            return (File.ReadAllText(path) == text);
        }
        return false;
    }

    public TextAsset game;
    public TextAsset gamecrunched;
    public TextAsset gamecustomdisk;
    public TextAsset megadriverom;
    public TextAsset megadriverom32x;
    public TextAsset neogeorom;

    public TextAsset defaultPalette;
    public TextAsset defaultFont;
    public TextAsset errorFont;
    public TextAsset defaultNumberFont;
    public TextAsset defaultIcon;
    public TextAsset defaultFolderIcon;
    public TextAsset templateBGSource;
    public TextAsset bigTemplateBGSource;

    /// <summary>
    /// Each read decodes a new Bitmap from a fresh stream over the asset bytes, so callers get a
    /// distinct object every time.
    /// </summary>
    public System.Drawing.Bitmap TilesetTemplateBG => new System.Drawing.Bitmap(new MemoryStream(templateBGSource.bytes));
    public System.Drawing.Bitmap BigTemplateTemplateBG => new System.Drawing.Bitmap(new MemoryStream(bigTemplateBGSource.bytes));

    public TextAsset splashScreenText;
    public TextAsset splashScreenCopper;
    public TextAsset tiledProject;
    public TextAsset sega32X_header;
    public SplashScreenGroup splashScreensAmiga;
    public SplashScreenGroup splashScreensMegaDrive;
    public SplashScreenGroup splashScreensNeoGeo;

    [Header("Backbone")]
    public TextAsset hazardTileSource;

    [Header("Pico 8")]
    public TextAsset pico8Palette;

    [Header("Licence Keys")]
    public TextAsset key_Supporter;
    public TextAsset key_Gold;
    public TextAsset key_Ultimate;

    [ContextMenu("Generate Error bitmap for Amiga")]
    public void GenerateErrorBitmap() {
        var image = PngOpener.Open(new MemoryStream(errorFont.bytes), null);
        // 64 glyphs of 8×8 pixels give 4096 bits, which becomes 512 bytes below.
        var data = new System.Collections.BitArray(64 * 64);
        int index = 0;
        for (int i = 0; i < 64; i++) {
            // Glyphs sit in a grid 32 cells wide, e.g. i = 33 gives x = 8, y = 8, the second cell
            // of the second row.
            var x = (i % 32) * 8;
            var y = (i / 32) * 8;
            for (int yy = 0; yy < 8; yy++) {
                for (int xx = 0; xx < 8; xx++) {
                    // A pixel counts as set only when its red channel is exactly 0xff. Bits are
                    // stored row by row within each glyph.
                    if (image.GetPixel(x + xx, y + yy).R == 0xff) {
                        data[index] = true;
                    }
                    index++;
                }
            }
        }

        // BitArray.CopyTo puts bit index n into bit n % 8 of byte n / 8, lowest bit first. The
        // bits go through ReverseBitOrder before that packing.
        Functions_ByteSerialization.ReverseBitOrder(data);

        byte[] bytes = new byte[data.Count / 8];
        data.CopyTo(bytes, 0);

        // This is a relative path, so the file lands in the process's current working directory.
        File.WriteAllBytes("QuitCharacters.bin", bytes);
    }
}
