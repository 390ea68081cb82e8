/*
 * Builds small Mega Drive and Pico projects from hand-written files, compiles them with F5 and
 * reads the ROM back. WritePng, WriteWav and WriteProject write indexed images, PCM sound and
 * project JSON into the editor's folder, all before the Run that opens the project and presses F5.
 * Word and Long read big-endian values, and Banks uses them to walk the cartridge's bank table, so
 * each check can find a sound bank or table by tag and id. The checks cover header fields, the
 * checksum, sample encoding and a compile error that leaves no ROM.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

public class MegaDriveCompileTests
{
    /// <summary>
    /// Six colours; every pixel function below returns an index under six.
    /// </summary>
    static readonly Color[] Palette = { Color.Black, Color.White, Color.Red, Color.Lime, Color.Blue, Color.Yellow };

    /// <summary>An indexed PNG of the palette's colours; pixel(x, y) gives the index.</summary>
    static void WritePng(string path, int width, int height, Func<int, int, int> pixel)
    {
        using (var bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed))
        {
            var palette = bitmap.Palette;
            // Entries past the sixth keep the bitmap's defaults. The Palette getter returns a
            // copy, so the edited palette is assigned back.
            for (int i = 0; i < Palette.Length; i++) palette.Entries[i] = Palette[i];
            bitmap.Palette = palette;
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            // Rows are Stride bytes apart and Stride can exceed the width, so the buffer spans
            // Stride * height and each pixel goes at y * Stride + x.
            var bytes = new byte[data.Stride * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) bytes[y * data.Stride + x] = (byte)pixel(x, y);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bitmap.UnlockBits(data);
            bitmap.Save(path, ImageFormat.Png);
        }
    }

    /// <summary>
    /// Mono 16-bit PCM at the caller's rate, with byte rate rate * 2 and block align 2.
    /// </summary>
    static void WriteWav(string path, int rate, short[] samples)
    {
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples.Length * 2); writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(rate); writer.Write(rate * 2);
            writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(samples.Length * 2);
            foreach (var s in samples) writer.Write(s);
        }
    }

    /// <summary>A project for the target: startup codeblock, a block, an actor with its animation and a sound.</summary>
    static void WriteProject(Editor editor, string target, string sound = "jump")
    {
        // Sets the target, the startup block, the XGM driver and the Europe region; the region
        // reappears in the header checked below.
        File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"" + target + "\", \"StartupCodeBlock\": \"startup\", \"MDSoundDriver\": \"XGM\", \"MDRegion\": \"Europe\" }");
        // A 16x1 palette image whose pixels cycle through the six indices.
        WritePng(editor.InFolder(target + ".palette.png"), 16, 1, (x, y) => x % Palette.Length);
        // The startup block plays the named sound and then waits 10 frames.
        File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [ { \"Category\": \"Audio\", \"AudioOperationType\": \"PlaySound\", \"Sound\": \"" + sound + "\" }, { \"Category\": \"Base\", \"BasicOperationType\": \"Wait\", \"Frames\": \"10\" } ] }");
        // A checkerboard of indices 2 and 3 in 4x4-pixel squares: at (5, 1), 2 + (1 + 0) % 2 = 3.
        WritePng(editor.InFolder("brick.png"), 16, 16, (x, y) => 2 + (x / 4 + y / 4) % 2);
        File.WriteAllText(editor.InFolder("brick.block"), "{ \"TileID\": 1, \"BlockImagePath\": \"brick.png\" }");
        // A diamond of index 5 where |x - 8| + |y - 8| < 6, with index 0 elsewhere; the
        // animation's handle is its centre (8, 8).
        WritePng(editor.InFolder("hero0.png"), 16, 16, (x, y) => Math.Abs(x - 8) + Math.Abs(y - 8) < 6 ? 5 : 0);
        File.WriteAllText(editor.InFolder("hero_idle.animstrip"), "{ \"Frames\": [ { \"Path\": \"hero0.png\", \"Duration\": 5, \"HandleX\": 8, \"HandleY\": 8 } ] }");
        File.WriteAllText(editor.InFolder("hero.actor"), "{ \"TileID\": 1, \"Idles\": { \"Left\": \"hero_idle\" }, \"Moves\": { \"Left\": \"hero_idle\" } }");
    }

    /// <summary>
    /// A big-endian word from two bytes; Long joins two words, high word first.
    /// </summary>
    static int Word(byte[] rom, int at) => rom[at] << 8 | rom[at + 1];
    static int Long(byte[] rom, int at) => Word(rom, at) << 16 | Word(rom, at + 2);

    /// <summary>The cartridge's banks (tag, id) → (offset, size), read from the table the long at 0x31a points at.</summary>
    static Dictionary<(string, int), (int offset, int size)> Banks(byte[] rom)
    {
        // The long at 0x31a is the table's address. The first long of the table is its length in
        // bytes, counted from its start, and 18-byte entries follow from table + 4.
        int table = Long(rom, 0x31a);
        var banks = new Dictionary<(string, int), (int, int)>();
        // Each entry holds two tag characters, a signed word id, a long offset at +6 and a long
        // size at +10. With a length of 40, the loop reads entries at table + 4 and table + 22.
        for (int entry = table + 4; entry < table + Long(rom, table); entry += 18)
            banks[("" + (char)rom[entry] + (char)rom[entry + 1], (short)Word(rom, entry + 2))] = (Long(rom, entry + 6), Long(rom, entry + 10));
        return banks;
    }

    [Fact]
    public void F5CompilesAMegaDriveRomWithItsHeaderCartridgeAndChecksum()
    {
        using (var editor = new Editor())
        {
            WriteProject(editor, "megadrive");
            // 2000 samples of a sine with amplitude 8000, one cycle per about 25 samples (2π * 4)
            // at 11025 Hz.
            WriteWav(editor.InFolder("jump.wav"), 11025, Enumerable.Range(0, 2000).Select(i => (short)(8000 * Math.Sin(i / 4.0))).ToArray());
            // a VGM of two frames (converted to XGM at load), played as music, a Bottom panel loaded by the startup codeblock, and a maths and a direction command
            var vgm = new byte[0x43];
            Array.Copy(new byte[] { (byte)'V', (byte)'g', (byte)'m', (byte)' ', 0x3f, 0, 0, 0, 0x50, 1 }, vgm, 10);
            vgm[0x34] = 0x0c;
            Array.Copy(new byte[] { 0x62, 0x62, 0x66 }, 0, vgm, 0x40, 3);
            File.WriteAllBytes(editor.InFolder("theme.vgm"), vgm);
            WritePng(editor.InFolder("hud.png"), 320, 32, (x, y) => (x / 8 + y / 8) % Palette.Length);
            File.WriteAllText(editor.InFolder("hud.panel"), "{ \"PanelImagePath\": \"hud.png\", \"PanelSlot\": \"Bottom\" }");
            File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [ { \"Category\": \"Audio\", \"AudioOperationType\": \"PlayMusic\", \"Music\": \"theme\" }, "
                + "{ \"Category\": \"Audio\", \"AudioOperationType\": \"PlaySound\", \"Sound\": \"jump\" }, { \"Category\": \"Display\", \"DisplayOperationType\": \"SetPanelBottom\", \"Values\": { \"PanelBottom\": \"hud\" } }, "
                + "{ \"Category\": \"Maths\", \"Values\": { \"MathsOperationType\": \"DistanceManhattan\", \"MathX\": \"dice\", \"MathY\": \"1\" }, \"Variable\": \"option\", \"XPosition\": \"3\", \"YPosition\": \"4\" }, "
                + "{ \"Category\": \"Actor\", \"ActorOperationType\": \"SetDirection\", \"LookDirection\": \"look_left\" } ] }");

            // The path line answers the open dialog, and then F5 compiles.
            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            // Passing the output as the message shows the build log when the check fails.
            Assert.True(output.Contains("[Success!]"), output);
            var name = Path.GetFileName(editor.Folder);
            var rom = File.ReadAllBytes(editor.InFolder("output/megadrive/" + name + ".bin"));
            // The ROM is padded to whole units of 128 KiB.
            Assert.Equal(0, rom.Length % (128 * 1024));
            // The folder name fills both 48-byte title fields at 0x120 and 0x150, padded with
            // spaces.
            Assert.Equal(name, System.Text.Encoding.ASCII.GetString(rom, 0x120, 48).TrimEnd());
            Assert.Equal(name, System.Text.Encoding.ASCII.GetString(rom, 0x150, 48).TrimEnd());
            // Europe gives "E" followed by two spaces in the region field.
            Assert.Equal("E  ", System.Text.Encoding.ASCII.GetString(rom, 0x1f0, 3));
            // The long at 0x1a4 is the address of the last byte, the length minus one.
            Assert.Equal(rom.Length - 1, Long(rom, 0x1a4));
            int sum = 0;
            // The checksum word at 0x18e is the low 16 bits of the sum of every word from 0x200 to
            // the end.
            for (int i = 0x200; i < rom.Length; i += 2) sum += Word(rom, i);
            Assert.Equal(sum & 0xffff, Word(rom, 0x18e));

            var banks = Banks(rom);
            // Every bank ends between the table's address and the end of the ROM.
            Assert.All(banks.Values, bank => Assert.InRange(bank.offset + bank.size, Long(rom, 0x31a), rom.Length));
            // the sound bank holds the sine's 8-bit samples, negative half included
            var (soundOffset, soundSize) = banks[("XG", 2)];
            // Bytes with the top bit set are the negative samples, and a sine puts between two
            // fifths and three fifths of the bank there.
            Assert.InRange(rom.Skip(soundOffset).Take(soundSize).Count(b => b >= 0x80), soundSize * 2 / 5, soundSize * 3 / 5);
            // resampled to 14 kHz as signed samples, the sine stays smooth through zero
            var sine = rom.Skip(soundOffset + 2).Take(2000).Select(b => (int)(sbyte)b).ToArray();
            Assert.True(sine.Zip(sine.Skip(1), (a, b) => Math.Abs(a - b)).Max() < 16);
            Assert.True(File.Exists(editor.InFolder("output/build.megadrive.log")));
            Assert.True(File.Exists(editor.InFolder("output/debug.megadrive.json")));
        }
    }

    [Fact]
    public void PicoSoundIsAdpcmAtTheNearestDividerWithSilenceAsNoChangeCodes()
    {
        using (var editor = new Editor())
        {
            WriteProject(editor, "pico");
            // 1000 zero samples at 8000 Hz, which is pure silence.
            WriteWav(editor.InFolder("jump.wav"), 8000, new short[1000]);

            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.Contains("[Success!]", output);
            var rom = File.ReadAllBytes(editor.InFolder("output/pico/" + Path.GetFileName(editor.Folder) + ".bin"));
            Assert.Equal("SEGA PICO", System.Text.Encoding.ASCII.GetString(rom, 0x100, 9));
            var (offset, size) = Banks(rom)[("XG", 2)];
            // GetBestDiv returns the divider for 8000 Hz, whose Frequency is exactly 8000. The
            // bank's second byte holds 0x40 with divider - 1 in its low bits.
            int divider = PicoAdp.PicoAdpManager.GetBestDiv(8000).Value;
            Assert.Equal(8000, PicoAdp.PicoAdpManager.GetBestDiv(8000).Frequency);
            Assert.Equal(0x40 | (divider - 1), rom[offset + 1]);
            // Silence encodes as zero bytes: the first 128 after the two-byte lead-in are all 0.
            Assert.All(rom.Skip(offset + 2).Take(128), b => Assert.Equal(0, b));

            // the sound table row of the sound points at its samples and gives their length in words
            var (table, _) = Banks(rom)[("PS", 0)];
            Assert.Equal(offset, Long(rom, table + 28));
            Assert.Equal(size / 2, Word(rom, table + 28 + 4));
        }
    }

    [Fact]
    public void TwoSaveCodeblocksStopTheCompileWithoutARom()
    {
        using (var editor = new Editor())
        {
            // No WAV is written; the startup block names a sound called none.
            WriteProject(editor, "megadrive", "none");
            foreach (var n in new[] { "1", "2" })
            {
                // Each slot block declares one variable, saved1 or saved2, and each save block
                // points at its slot through a Data Save command, giving two save targets.
                File.WriteAllText(editor.InFolder("slot" + n + ".codeblock"), "{ \"Commands\": [ { \"Category\": \"Variable\", \"VariableType\": \"Variable\", \"Variable\": \"saved" + n + "\", \"Expression\": \"0\" } ] }");
                File.WriteAllText(editor.InFolder("save" + n + ".codeblock"), "{ \"Commands\": [ { \"Category\": \"Data\", \"DataOperationType\": \"Save\", \"Goto\": \"slot" + n + "\" } ] }");
            }

            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            // The error names both slot blocks, and the compile stops without writing the binary.
            Assert.Contains("[Error Compiling] More than one save codeblock not supported - slot1, slot2", output);
            Assert.False(File.Exists(editor.InFolder("output/megadrive/" + Path.GetFileName(editor.Folder) + ".bin")));
        }
    }
}
