/*
 * Static helpers for images, palettes and colour values in a tile and palette pipeline. Bitmaps
 * are cut into 16x16 tiles, deduplicated by exact pixel match and repacked into a sheet 16 tiles
 * wide. Indexed PNG palettes are read and rewritten directly in the file bytes. The IHDR and PLTE
 * chunks are found by scanning for their ASCII type, and a rewritten PLTE gets a freshly computed
 * CRC-32 before the whole file is written back. The rest converts colours to 12-bit values, hex
 * strings and ramp-mapped strings, builds palette dictionaries for graphic modes and finds the
 * opaque bounds of sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using ColorMine.ColorSpaces;
using Scorpion.Entities;
using Assets.Scripts;
using System.IO;
using BigGustave;

public static class Functions_Drawing
{
    public static int GetPaletteLine(IEnumerable<int> colors)
    {
        var result = -1;

        foreach (var color in colors.Where(p => p > 0))
        {
        }

        if (result == -1)
            return 0;

        return result;
    }

    /// <summary>
    /// Copies the red, green and blue channels into ColorMine's Rgb; alpha is dropped.
    /// </summary>
    public static Rgb ToRgb(this Color color)
    {
        return new Rgb
        {
            R = color.R,
            G = color.G,
            B = color.B,
        };
    }

    /// <summary>
    /// Reads the 16x16 tile at tile column xTile and tile row yTile. The pixel at (x, y) inside the
    /// tile lands at index x + y * 16, so the array is row-major. The bitmap must cover the whole
    /// tile because no bounds are checked here, and the pixel reader is disposed when the loops
    /// end.
    /// </summary>
    public static Color[] GetTile(this Bitmap sourceBM, int xTile, int yTile)
    {
        var result = new Color[16 * 16];
        using (var snoop = new BmpPixelSnoopScorpion(sourceBM))
        {
            for (var j = 0; j < 16; j++)
            {
                for (var k = 0; k < 16; k++)
                {
                    result[j + k * 16] = snoop.GetPixel(xTile * 16 + j, yTile * 16 + k);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the index of the first stored tile whose colours equal tile element by element, or
    /// -1 if there is none. The comparison runs over tile.Length, so every stored tile is expected
    /// to be at least that long.
    /// </summary>
    public static int FindTile(this List<Color[]> tiles, Color[] tile)
    {
        for (var i = 0; i < tiles.Count; i++)
        {
            var checkTile = tiles[i];
            var allMatch = true;
            for (var j = 0; j < tile.Length; j++)
            {
                if (tile[j] != checkTile[j])
                {
                    allMatch = false;
                    break;
                }
            }
            if(allMatch)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Appends tile only if no equal tile is already stored, so the list keeps first-occurrence
    /// order. Each push scans every stored tile.
    /// </summary>
    public static void PushUniqueTile(this List<Color[]> tiles, Color[] tile)
    {
        var result = FindTile(tiles, tile);
        if (result == -1)
            tiles.Add(tile);
    }

    /// <summary>
    /// Walks whole tiles row by row, left to right. Integer division drops any partial strip: a
    /// 40x35 bitmap yields 2 columns and 2 rows, and its right 8 and bottom 3 pixels are never
    /// read.
    /// </summary>
    public static List<Color[]> GetUniqueTiles(this Bitmap sourceBM)
    {
        var tileRows = sourceBM.Height / 16;
        var tileColumns = sourceBM.Width / 16;
        var result = new List<Color[]>();
        for (var i = 0; i < tileRows; i++)
        {
            for (var j = 0; j < tileColumns; j++)
            {
                Functions_Drawing.PushUniqueTile(result, Functions_Drawing.GetTile(sourceBM, j, i));
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a new sheet 16 tiles (256 pixels) wide holding the unique tiles in first-seen order.
    /// Its height in tiles is the count divided by 16, rounded up: 20 tiles give 2 rows, a 256x32
    /// bitmap, with slots 20 to 31 left unset. The parameter is reassigned, so the caller's bitmap
    /// is left as it was and the new one is returned.
    /// </summary>
    public static Bitmap RemoveDuplicateTiles(this Bitmap sourceBM)
    {
        var uniqueTiles = GetUniqueTiles(sourceBM);
        var width = 16;
        var height = uniqueTiles.Count / 16;
        if (uniqueTiles.Count % 16 > 0)
            height++;

        sourceBM = new Bitmap(width * 16, height * 16);
        for (var i=0;i<uniqueTiles.Count;i++)
        {
            var tile = uniqueTiles[i];
            // Slot i goes to column i % 16 and row i / 16; the tile's index j + k * 16 is read in
            // the same layout GetTile wrote it.
            var x = i % 16;
            var y = i / 16;
            for (var j = 0; j < 16; j++)
            {
                for (var k = 0; k < 16; k++)
                {
                    sourceBM.SetPixel(x * 16 + j, y * 16 + k, tile[j + k * 16]);
                }
            }
        }

        return sourceBM;
    }

    /// <summary>
    /// Picks the smallest mode whose colour count holds the given number: 5 to 8 colours give BP3
    /// and 20 gives BP5. Anything above 32 maps to EHB, and 0, 1 or negative counts fall through to
    /// BP1.
    /// </summary>
    public static GraphicModes ColorsToGFXMode(int colors)
    {
        if (colors > 32)
            return GraphicModes.EHB;
        else if (colors > 16)
            return GraphicModes.BP5;
        else if (colors > 8)
            return GraphicModes.BP4;
        else if (colors > 4)
            return GraphicModes.BP3;
        else if (colors > 2)
            return GraphicModes.BP2;
        else
            return GraphicModes.BP1;
    }

    /// <summary>
    /// Replaces the list with the bitmap's palette entries and pads it to at least 32 entries.
    /// Below 16 the padding is black; from 16 on, each new entry repeats the one 16 slots earlier.
    /// A 4-colour palette becomes those 4 colours, 12 blacks, then the same 16 again. Palettes of
    /// 32 or more entries keep their length. An empty palette, as from a non-indexed image, throws
    /// before the list is cleared.
    /// </summary>
    public static void SetPalette(this List<Color> palette, Bitmap bitmap)
    {
        if (bitmap.Palette.Entries.Length == 0)
            throw new SimpleException("WARNING - unable to process palette. Assuming blank, but likely to be a non-indexed PNG");

        palette.Clear();
        while (palette.Count < bitmap.Palette.Entries.Length)
            palette.Add(bitmap.Palette.Entries[palette.Count]);

        while (palette.Count < 32)
        {
            if (palette.Count >= 16)
                palette.Add(palette[palette.Count - 16]);
            else
                palette.Add(Color.Black);
        }
    }

    /// <summary>
    /// Scans data for the first occurrence of the ASCII header string, a PNG chunk type, wherever
    /// it appears in the raw bytes. It reads the chunk length from the 4 bytes before the type,
    /// which PNG stores big-endian; the bytes are reversed for BitConverter. Returns the index of
    /// the type when includeHeaderInStruct is true, else the index just after it, where the chunk
    /// data starts. Throws SimpleException with errorMsg when there is no match.
    /// </summary>
    public static int FindChunk(string headerString, byte[] data, string errorMsg, bool includeHeaderInStruct,out int size)
    {
        var headerBytes = System.Text.Encoding.ASCII.GetBytes(headerString);
        for (var i = 0; i < data.Length - headerBytes.Length; i++)
        {
            var found = true;
            for (var h = 0;h<headerBytes.Length;h++)
            {
                if (headerBytes[h] != data[i + h])
                {
                    found = false;
                    break;
                }
            }
            if (found)
            {
                // The length field is the 4 bytes just before the type: for IHDR at index 12 of a
                // PNG, the length comes from bytes 8 to 11.
                var sizeIndex = i - 4;
                size = BitConverter.ToInt32(new byte[]
                {
                    data[3 + sizeIndex],
                    data[2 + sizeIndex],
                    data[1 + sizeIndex],
                    data[0 + sizeIndex],
                }, 0);
                if (includeHeaderInStruct)
                    return i;
                else
                    return i + headerBytes.Length;
            }
        }
        throw new SimpleException(errorMsg);
    }

    /// <summary>
    /// CRC-32 lookup table, built on the first Crc32 call and shared by every later call.
    /// </summary>
    static uint[] crcTable;

    /// <summary>
    /// Calculates the CRC32 Checksum of the byte stream.
    /// crc is the starting value of the checksum (0 works fine here).
    /// </summary>
    internal static uint Crc32(byte[] stream, int offset, int length, uint crc)
    {
        // Each entry is the CRC of one byte value, made by eight shift-and-xor steps with the
        // reflected polynomial 0xEDB88320 used by PNG and zlib.
        if (crcTable == null)
        {
            crcTable = new uint[256];
            for (uint n = 0; n <= 255; n++)
            {
                uint c = n;
                for (var k = 0; k <= 7; k++)
                {
                    if ((c & 1) == 1)
                        c = 0xedb88320 ^ ((c >> 1) & 0x7fffffff);
                    else
                        c = ((c >> 1) & 0x7fffffff);
                }
                crcTable[n] = c;
            }
        }

        // The running value is inverted on the way in and on the way out, so passing a previous
        // result as crc continues that checksum over more bytes. The four bytes IEND with crc 0
        // give 0xAE426082, the CRC stored in a PNG's IEND chunk.
        var result = crc ^ 0xffffffff;
        var end = offset + length;
        // Handles one byte per step: the low byte of the running value, xored with the input byte,
        // picks a table entry, which is xored into the value shifted right 8 bits.
        for (var index = offset; index < end; ++index)
            result = crcTable[(result ^ stream[index]) & 0xff] ^ ((result >> 8) & 0xffffff);
        return result ^ 0xffffffff;
    }

    /// <summary>
    /// Reads the PNG file, locates its PLTE data and refills the list with one opaque colour per
    /// RGB triple. The list is cleared first, so a read or format error leaves it empty.
    /// </summary>
    public static void LoadPalette(this List<Color> palette, string bitmapPath)
    {
        palette.Clear();
        var bytes = LoadPaletteFromFile(bitmapPath, out int offset, out int size);
        ReadPaletteFromBytes(palette, bytes, offset, size);
    }

    /// <summary>
    /// Works like the path overload but on bytes already in memory; fileName appears only in error
    /// messages.
    /// </summary>
    public static void LoadPalette(this List<Color> palette, byte[] bytes, string fileName)
    {
        palette.Clear();
        GetPaletteOffset(out int offset, out int size, bytes, fileName);
        ReadPaletteFromBytes(palette, bytes, offset, size);
    }

    /// <summary>
    /// Turns size bytes starting at offset into colours, three bytes (R, G, B) each, with alpha
    /// forced to 255; a 48-byte PLTE gives 16 colours. A size not divisible by 3 throws before
    /// anything is added.
    /// </summary>
    private static void ReadPaletteFromBytes(List<Color> palette, byte[] bytes, int offset, int size)
    {
        if (size % 3 != 0)
            throw new SimpleException("Palette size not a multiple of 3");
        for (var i = 0; i < size; i += 3)
        {
            palette.Add(Color.FromArgb(255, bytes[offset+i], bytes[offset+i + 1], bytes[offset+i + 2]));
        }
    }

    /// <summary>
    /// Overwrites the PLTE colours of an existing indexed PNG in place, and the chunk keeps its
    /// size. With a 16-entry PLTE and a 20-colour list, only the first 16 colours are written. With
    /// a shorter list, the remaining chunk entries keep their old values. The chunk CRC is then
    /// recomputed and the whole file rewritten.
    /// </summary>
    public static void SavePalette(this List<Color> palette, string bitmapPath)
    {
        var bytes = LoadPaletteFromFile(bitmapPath, out int offset, out int size);
        if (size % 3 != 0)
            throw new SimpleException("Palette size not a multiple of 3");

        for(var i=0;i<size;i+=3)
        {
            if (i / 3 >= palette.Count)
                break;

            bytes[offset + i] = palette[i / 3].R;
            bytes[offset + i + 1] = palette[i / 3].G;
            bytes[offset + i + 2] = palette[i / 3].B;
        }

        // The chunk CRC covers the 4 type bytes and the data, so it starts at offset - 4 and runs
        // size + 4 bytes. It must be recomputed after any colour change, or the chunk no longer
        // matches its stored CRC.
        var checksum = BitConverter.GetBytes(Crc32(bytes, offset - 4, size + 4, 0));

        // The CRC directly follows the data and is stored big-endian, so the BitConverter bytes
        // are written back to front.
        bytes[offset + size + 3] = checksum[0];
        bytes[offset + size + 2] = checksum[1];
        bytes[offset + size + 1] = checksum[2];
        bytes[offset + size + 0] = checksum[3];

        File.WriteAllBytes(bitmapPath, bytes);
    }

    /// <summary>
    /// Reads the whole file into memory and returns that array with the PLTE data offset and
    /// length, so SavePalette can edit and write back the same bytes.
    /// </summary>
    static private byte[] LoadPaletteFromFile(string bitmapPath, out int offset, out int size)
    {

        var data = File.ReadAllBytes(bitmapPath);

        return LoadPaletteFromBytes(bitmapPath, out offset, out size, data);
    }

    /// <summary>
    /// Only the file-name part of the path is passed on, for use in error messages.
    /// </summary>
    private static byte[] LoadPaletteFromBytes(string bitmapPath, out int offset, out int size, byte[] data)
    {
        var filename = Path.GetFileName(bitmapPath);

        GetPaletteOffset(out offset, out size, data, filename);

        return data;
    }

    /// <summary>
    /// Checks IHDR before looking for PLTE. Byte 8 of the IHDR data is the bit depth and must be 8
    /// or 4; byte 9 is the PNG colour type and must be 3, indexed colour. Any other value throws
    /// SimpleException naming the file.
    /// </summary>
    private static void GetPaletteOffset(out int offset, out int size, byte[] data, string filename)
    {
        var headerOffset = FindChunk("IHDR", data, "Could not find header in " + filename,false,out var _);
        var bitsOfColor = data[headerOffset + 8];
        if (bitsOfColor != 8 && bitsOfColor != 4)
            throw new SimpleException(filename + " must be 256 color png");

        var colorType = data[headerOffset + 9];
        if (colorType != 3)
            throw new SimpleException(filename + " must be indexed png");

        offset = FindChunk("PLTE", data, "Could not find palette in " + filename,false,out size);
    }

    /// <summary>
    /// Opens a PNG through BigGustave. A missing file, or any failure while opening, becomes a
    /// SimpleException carrying the path and the inner message.
    /// </summary>
    public static Png LoadPng(string path)
    {
        if (path == null || !File.Exists(path))
            throw new SimpleException("Missing image: " + path);
        try
        {
            return PngOpener.Open(path);
        }
        catch (Exception ex)
        {
            throw new SimpleException("Could not open PNG " + path + ". Detail: " + ex.Message);
        }
    }

    /// <summary>
    /// Keeps the top 4 bits of each channel, packed as 0xRGB: (0xAB, 0xCD, 0xEF) becomes 0xACE.
    /// Alpha is ignored.
    /// </summary>
    public static int To12Bit(this Color color)
    {
        var r = color.R >> 4;
        var g = color.G >> 4;
        var b = color.B >> 4;
        return (r << 8) | (g << 4) | b;
    }

    /// <summary>
    /// Packs the low 4 bits of each channel in the same layout, so the same colour gives 0xBDF;
    /// with To12Bit this splits each channel into its two nibbles.
    /// </summary>
    public static int To12BitLow(this Color color)
    {
        var r = color.R & 0xF;
        var g = color.G & 0xF;
        var b = color.B & 0xF;
        return (r << 8) | (g << 4) | b;
    }

    /// <summary>
    /// The double is truncated toward zero before the lookup.
    /// </summary>
    public static int VDP_Lookup(double original, int[] lut)
    {
        return VDP_Lookup((int)original, lut);
    }
    /// <summary>
    /// Maps a 0 to 255 channel value onto one of the 8 ramp entries by its top 3 bits: 200 &gt;&gt;
    /// 5 is 6, so the normal ramp gives 206. Values above 255 or below 0 index outside the 8-entry
    /// table.
    /// </summary>
    public static int VDP_Lookup(int original, int[] lut)
    {
        return lut[original >> 5];
    }

    /// <summary>
    /// Uses the same 0xRGB packing as the System.Drawing overload, for Unity colours.
    /// </summary>
    public static int To12Bit(this UnityEngine.Color32 color)
    {
        var r = color.r >> 4;
        var g = color.g >> 4;
        var b = color.b >> 4;
        return (r << 8) | (g << 4) | b;
    }

    /// <summary>
    /// Ramps of 8 output levels indexed by VDP_Lookup.
    /// </summary>
    public static int[] VDP_Ramp_Normal = new int[] 
        { 0,52,87,116,144,172,206,255 };
    public static int[] VDP_Ramp_Shadow = new int[]
        { 0,29,52,70,87,101,116,130 };
    public static int[] VDP_Ramp_Highlight = new int[]
        { 130,144,158,172,187,206,228,255 };

    /// <summary>
    /// Formats the colour as #RRGGBB after passing each channel through the normal ramp, so (200,
    /// 0, 255) gives #CE00FF.
    /// </summary>
    public static string ToVDPString(this Color color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}",
            VDP_Lookup(color.R, VDP_Ramp_Normal),
            VDP_Lookup(color.G, VDP_Ramp_Normal),
            VDP_Lookup(color.B, VDP_Ramp_Normal)
            );
    }

    /// <summary>
    /// Uses the shadow ramp, so (200, 0, 255) gives #740082.
    /// </summary>
    public static string ToVDPString_Shadow(this Color color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}",
            VDP_Lookup(color.R, VDP_Ramp_Shadow),
            VDP_Lookup(color.G, VDP_Ramp_Shadow),
            VDP_Lookup(color.B, VDP_Ramp_Shadow)
            );
    }

    /// <summary>
    /// Uses the highlight ramp, so (200, 0, 255) gives #E482FF.
    /// </summary>
    public static string ToVDPString_Highlight(this Color color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}",
            VDP_Lookup(color.R, VDP_Ramp_Highlight),
            VDP_Lookup(color.G, VDP_Ramp_Highlight),
            VDP_Lookup(color.B, VDP_Ramp_Highlight)
            );
    }

    /// <summary>
    /// Writes one hex digit per channel from its top nibble, so (0xAB, 0xCD, 0xEF) gives #ACE. X
    /// needs no width because each value is 0 to 15.
    /// </summary>
    public static string To12BitString(this UnityEngine.Color32 color)
    {
        return string.Format("#{0:X}{1:X}{2:X}",
            color.r >> 4,
            color.g >> 4,
            color.b >> 4);
    }

    /// <summary>
    /// Writes the full 8-bit channels as #RRGGBB; alpha is dropped.
    /// </summary>
    public static string To24BitString(this UnityEngine.Color32 color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b);
    }

    public static string To12BitString(this Color color)
    {
        return string.Format("#{0:X}{1:X}{2:X}",
            color.R>>4,
            color.G >> 4,
            color.B >> 4);
    }

    public static string To24BitString(this Color color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}",color.R,color.G,color.B);
    }

    /// <summary>
    /// Parses hex digit pairs into red, green and blue in that order; alpha starts at 255 and any
    /// unparsed channel stays 0. A two-character window that fails to parse, such as one starting
    /// with '#', is passed one character at a time, while a parsed pair is passed whole. For
    /// "#FF8000", "#F" fails, then "FF", "80" and "00" fill r, g and b. Pairs after the third are
    /// parsed but ignored.
    /// </summary>
    public static UnityEngine.Color32 ToColor(this string s)
    {
        var col = new UnityEngine.Color32(0, 0, 0, 255);
        var colourNo = 0;
        for (var i = 0; i < (s.Length - 1); i++)
        {
            try
            {
                var colour = Byte.Parse(s.Substring(i, 2),
                    System.Globalization.NumberStyles.HexNumber);
                switch (colourNo)
                {
                    case 0: col.r = colour; break;
                    case 1: col.g = colour; break;
                    case 2: col.b = colour; break;
                }
                colourNo++;
                i++;
            }
            catch (System.Exception)
            {
            }
        }
        return col;
    }

    /// <summary>
    /// Builds number dictionaries, the i-th reading the palette from entry i * 16 in BP4 mode. Keys
    /// in each dictionary are local indices, not positions in the full palette.
    /// </summary>
    public static PaletteDictionary[] GetSubPaletteDictionaries(this List<Color> palette, int number)
    {
        var result = new PaletteDictionary[number];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = palette.GetPaletteDict(GraphicModes.BP4,false,i * 16);
        }
        return result;
    }

    /// <summary>
    /// Pushes entries 1 up to the mode's RealColors count minus one, read from offset + i and
    /// stopping early at the end of the palette, then pushes entry 0 last unless skipTransparent is
    /// set. Keys are relative to offset: a mode with 4 real colours over a 10-colour palette at
    /// offset 0 pushes 1, 2, 3, then 0. An offset at or past the palette's end pushes nothing.
    /// </summary>
    public static PaletteDictionary GetPaletteDict(this List<Color> palette, GraphicModes gfxMode,bool skipTransparent = false, int offset = 0)
    {
        var i = 1;
        var paletteDictionary = new PaletteDictionary();
        while (i + offset < palette.Count && i < gfxMode.RealColors())
        {
            AddToPalette(palette, gfxMode, paletteDictionary, i, offset);
            i = i + 1;
        }
        if (palette.Count > offset && !skipTransparent)
            AddToPalette(palette, gfxMode, paletteDictionary, 0, offset);
        return paletteDictionary;

    }

    /// <summary>
    /// In EHB mode a second entry is pushed at i + 32. Each of its channels takes the top 3 bits v
    /// of the original and stores v * 17 (v in both nibbles): 255 gives 7, which becomes 0x77 =
    /// 119, and 128 gives 4, which becomes 0x44 = 68.
    /// </summary>
    private static void AddToPalette(List<Color> palette,
        GraphicModes gfxMode, PaletteDictionary paletteDictionary,
        int i, int offset = 0)
    {
        var color = palette[i + offset];
        paletteDictionary.PushColor(i, color);
        if (gfxMode == GraphicModes.EHB)
        {
            var r = ((color.R >> 5) << 4) | (color.R >> 5);
            var g = ((color.G >> 5) << 4) | (color.G >> 5);
            var b = ((color.B >> 5) << 4) | (color.B >> 5);
            var color2 = Color.FromArgb(r, g, b);
            paletteDictionary.PushColor(i + 32, color2);
        }
    }

    public static Rectangle FullRectangle(this Bitmap srcBitmap)
    {
        return new Rectangle(0, 0, srcBitmap.Width, srcBitmap.Height);
    }

    /// <summary>
    /// Finds the smallest rectangle covering every pixel with alpha above 0; a fully transparent
    /// image gives a 1x1 rectangle at the origin. With xFlipped the left edge is mirrored across
    /// the width: width 32 with opaque columns 4 to 9 gives left 22, covering columns 22 to 27. The
    /// caller keeps ownership of the pixel reader.
    /// </summary>
    public static Rectangle EdgeRectangle(this BmpPixelSnoopScorpion srcBitmap, bool xFlipped)
    {
        // The bounds start inverted, with left and top at the far edge and right and bottom at 0,
        // so the first opaque pixel sets them. Left still greater than right afterwards means
        // nothing was found.
        var left = srcBitmap.width - 1;
        var top = srcBitmap.height - 1;
        var right = 0;
        var bottom = 0;

        for (var i = 0; i < srcBitmap.width; i++)
        {
            for (var j = 0; j < srcBitmap.height; j++)
            {
                if (srcBitmap.GetPixel(i, j).A > 0)
                {
                    left = Math.Min(left, i);
                    top = Math.Min(top, j);
                    right = Math.Max(right, i);
                    bottom = Math.Max(bottom, j);
                }
            }
        }

        if (left > right || top > bottom)
            return new Rectangle(0, 0, 1, 1);

        var width = right - left + 1;
        var height = bottom - top + 1;

        if (xFlipped)
            left = srcBitmap.width - right - 1;

        return new Rectangle(left, top, width, height);
    }

    /// <summary>
    /// Performs the same bounds search without mirroring, opening and disposing its own pixel
    /// reader over the bitmap.
    /// </summary>
    public static Rectangle EdgeRectangle(this Bitmap srcBitmap)
    {
        var left = srcBitmap.Width - 1;
        var top = srcBitmap.Height - 1;
        var right = 0;
        var bottom = 0;

        using (var bitmapPixelSnoopScorpion = new BmpPixelSnoopScorpion(srcBitmap))
        {
            for (var i = 0; i < srcBitmap.Width; i++)
            {
                for (var j = 0; j < srcBitmap.Height; j++)
                {
                    if (bitmapPixelSnoopScorpion.GetPixel(i, j).A > 0)
                    {
                        left = Math.Min(left, i);
                        top = Math.Min(top, j);
                        right = Math.Max(right, i);
                        bottom = Math.Max(bottom, j);
                    }
                }
            }
        }

        if (left > right || top > bottom)
            return new Rectangle(0, 0, 1, 1);

        var width = right - left + 1;
        var height = bottom - top + 1;

        return new Rectangle(left, top, width, height);
    }

    /// <summary>
    /// Draws srcRegion of srcBitmap into destRegion through GDI+, so rectangles of different sizes
    /// scale the pixels.
    /// </summary>
    public static void CopyToAnotherBitmap(this Bitmap srcBitmap, Rectangle srcRegion, Bitmap destBitmap, Rectangle destRegion)
    {
        using (var gr = Graphics.FromImage(destBitmap))
            gr.DrawImage(srcBitmap, destRegion, srcRegion, GraphicsUnit.Pixel);
    }

    /// <summary>
    /// This code dictates how the GFXMode affects the palette.
    /// For example, BP3 means 3 bits deep, so max 8 colors.
    /// EHB is 6 bits deep.
    /// (and actually generates 64 colors due to the 32 colors
    /// being copied and half-toned to the second 32)
    /// </summary>
    public static int BPDepth(this GraphicModes graphicsMode)
    {
        // EHB = 6 bits deep
        if (graphicsMode == GraphicModes.EHB)
            return 6;

        // Every mode other than EHB uses its enum value as the bit depth.
        return (int)graphicsMode;
    }

    /// <summary>
    /// Colour count per bit depth: the entry at index n is 2 to the power n.
    /// </summary>
    private static int[] BPColorsArray = new int[]
    {
      1, 2, 4, 8, 16, 32, 64, 128, 256
    };
    /// <summary>
    /// Returns 0 when zeroIsTransparent is false, else the mode's full colour count, which is 64
    /// for EHB's depth of 6.
    /// </summary>
    public static int GetModulusForGFXMode(this GraphicModes graphicsMode, bool zeroIsTransparent)
    {
        if (!zeroIsTransparent)
            return 0;
        return BPColorsArray[BPDepth(graphicsMode)];
    }
    public static int BPColors(this GraphicModes graphicsMode)
    {
        return BPColorsArray[BPDepth(graphicsMode)];
    }
    /// <summary>
    /// EHB stores only 32 palette entries, the other 32 being derived from them, so this reports 32
    /// while BPColors reports 64.
    /// </summary>
    public static int RealColors(this GraphicModes graphicsMode)
    {
        if (graphicsMode == GraphicModes.EHB)
            return 32;
        return graphicsMode.BPColors();
    }

    /// <summary>
    /// This generates a 16x16 palette image for preview purposes,
    /// one pixel per palette entry.
    /// </summary>
    public static System.Drawing.Image GetPaletteImage(this List<Color> PaletteList)
    {
        var asBitmap = new System.Drawing.Bitmap(16, 16, PixelFormat.Format8bppIndexed);
        var pal = asBitmap.Palette;

        // Pixel indices: pixel i shows entry i for each entry in the list, and pixels past the
        // list's count keep index 0. A list longer than 256 runs past both arrays.
        var b = new Byte[256];

        for (var i = 0; i < PaletteList.Count; i++)
        {
            pal.Entries[i] = Color.FromArgb(255, PaletteList[i]);
            b[i] = (byte)i;
        }

        for (var i = PaletteList.Count; i < 256; i++)
        {
            pal.Entries[i] = Color.Black;
        }

        // Palette returns a copy, so the edited entries take effect only when assigned back.
        asBitmap.Palette = pal;

        var data = asBitmap.LockBits(
            new Rectangle(0, 0, asBitmap.Width, asBitmap.Height),
            ImageLockMode.ReadWrite, asBitmap.PixelFormat);
        // Each 16-pixel row of 1-byte pixels has a stride of 16, so the 256 bytes fill the 16 rows
        // contiguously.
        System.Runtime.InteropServices.Marshal.Copy(b, 0, data.Scan0, b.Length);
        asBitmap.UnlockBits(data);

        return asBitmap;
    }

    /// <summary>
    /// Reads the width straight from the IHDR chunk without decoding the image; in a PNG it sits at
    /// byte 16 as a big-endian 32-bit value. Returns 0 when the file does not exist.
    /// FileShare.ReadWrite allows reading a file that another process has open for writing.
    /// </summary>
    public static int GetWidthOfPng(string path)
    {
        if (!File.Exists(path))
            return 0;

        using (var fs = new System.IO.FileStream(
            path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
        {
            fs.Position += 16;

            return (fs.ReadByte() << 24 | fs.ReadByte() << 16 | fs.ReadByte() << 8 | fs.ReadByte());
        }
    }

    /// <summary>
    /// Works like the width read, from the height field at byte 20.
    /// </summary>
    public static int GetHeightOfPng(string path)
    {
        if (!File.Exists(path))
            return 0;

        using (var fs = new System.IO.FileStream(
            path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
        {
            fs.Position += 20;

            return (fs.ReadByte() << 24 | fs.ReadByte() << 16 | fs.ReadByte() << 8 | fs.ReadByte());
        }
    }

    /// <summary>
    /// Returns the index of the first row, from the top, that holds a pixel with a non-zero colour
    /// channel; alpha is not considered. Both loops stop at the first hit. An image with no such
    /// pixel returns 0, the same result as one whose first row has colour.
    /// </summary>
    internal static int TopTrimBitmap(string path)
    {
        var result = 0;
        var image = Functions_Drawing.LoadPng(path);
        var foundSomething = false;
        for (var i = 0; i < image.Height && !foundSomething; i++)
        {
            for (var j = 0; j < image.Width && !foundSomething; j++)
            {
                var pixel = image.GetPixel(j, i);
                if (pixel.R > 0 || pixel.G > 0 || pixel.B > 0)
                {
                    foundSomething = true;
                    result = i;
                }
            }
        }
        return result;
    }
}
