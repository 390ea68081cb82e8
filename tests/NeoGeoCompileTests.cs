/*
 * Compiles a small Neo Geo project for the cartridge and CD targets by pressing F5 in the editor,
 * then checks the files written under the output folder. WriteProject sets up the project,
 * palette, startup codeblock and two WAV files that every test opens. WriteWav produces the audio
 * input. Crc32 lets the cartridge test check each ROM's crc attribute in NeoGeo.xml against the
 * file's bytes. A third test checks that a logic speed above the target speed stops the compile
 * before any file is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

public class NeoGeoCompileTests
{
    /// <summary>A project for the target: the palette, a startup codeblock playing a sound effect, and the music.</summary>
    static void WriteProject(Editor editor, string target, string logicSpeed = "PAL_50HZ")
    {
        File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"" + target + "\", \"StartupCodeBlock\": \"startup\", \"NGH\": 4660, \"LogicSpeed\": \"" + logicSpeed + "\", \"SoundMetaData\": { \"theme\": { \"IsMusic\": true } } }");
        File.Copy(Path.Combine(EditorScene.ResourcesPath, "defaultFont.png"), editor.InFolder(target + ".palette.png"));
        File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [ { \"Category\": \"Audio\", \"AudioOperationType\": \"PlaySound\", \"Sound\": \"jump\", \"Expression\": \"\" }, { \"Category\": \"Base\", \"BasicOperationType\": \"Wait\", \"Frames\": \"1\" } ] }");
        WriteWav(editor.InFolder("jump.wav"), 22050, 1, 0.1);
        WriteWav(editor.InFolder("theme.wav"), 44100, 2, 0.2);
    }

    /// <summary>A 16-bit sine tone.</summary>
    static void WriteWav(string path, int rate, int channels, double seconds)
    {
        // For jump.wav, 22050 * 0.1 gives 2205 frames, so its mono data chunk is 4410 bytes. For
        // theme.wav, 44100 * 0.2 gives 8820 frames, so its stereo data chunk is 17640 bytes.
        var frames = (int)(rate * seconds);
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field: 36 header bytes plus the data. For
            // jump.wav that is 36 + 4410 = 4446.
            writer.Write(36 + frames * channels * 2);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // This is a 16-byte PCM fmt chunk with format tag 1, followed by channels, sample
            // rate, byte rate, block align and bits per sample.
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(rate);
            writer.Write(rate * channels * 2);
            writer.Write((short)(channels * 2));
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(frames * channels * 2);
            // Samples are interleaved. i / channels is the frame index, so both channels of a
            // stereo frame get the same 440 Hz value with amplitude 10000.
            for (int i = 0; i < frames * channels; i++)
                writer.Write((short)(10000 * Math.Sin(2 * Math.PI * 440 * (i / channels) / rate)));
        }
    }

    /// <summary>
    /// Standard reflected CRC-32, computed one bit at a time: start at all ones, use polynomial
    /// 0xedb88320, invert at the end.
    /// </summary>
    static uint Crc32(byte[] bytes)
    {
        uint crc = 0xffffffff;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xedb88320 & (uint)-(int)(crc & 1));
        }
        return ~crc;
    }

    [Fact]
    public void CartridgeCompileWritesTheRomsListedInNeoGeoXml()
    {
        using (var editor = new Editor())
        {
            WriteProject(editor, "neogeo");

            // F5 starts the compile once the project has been opened.
            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.Contains("[Success!]", output);
            var folder = editor.InFolder("output/neogeo/");
            var roms = XDocument.Parse(File.ReadAllText(folder + "NeoGeo.xml")).Descendants("rom").ToList();
            // The order is checked too, not just which ROMs are present.
            Assert.Equal(new[] { "scorpion.p1", "scorpion.s1", "scorpion.c1", "scorpion.c2", "mzs_driver.m1", "scorpion.v1" }, roms.Select(r => (string)r.Attribute("name")));
            foreach (var rom in roms)
            {
                var bytes = File.ReadAllBytes(folder + (string)rom.Attribute("name"));
                // NeoGeo.xml gives size and crc in hexadecimal and sha1 as lowercase hex without
                // separators, so each value is converted to the same form before it is compared.
                Assert.Equal(bytes.Length, Convert.ToInt32((string)rom.Attribute("size"), 16));
                Assert.Equal(Crc32(bytes), Convert.ToUInt32((string)rom.Attribute("crc"), 16));
                using (var sha1 = SHA1.Create())
                    Assert.Equal(BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant(), (string)rom.Attribute("sha1"));
            }

            var p1 = File.ReadAllBytes(folder + "scorpion.p1");
            // The program ROM is padded to a whole number of 512 KiB blocks.
            Assert.Equal(0, p1.Length % (512 * 1024));
            // Byte 264 is the low byte and byte 265 the high byte, so 4660 (0x1234) needs 0x34 at
            // 264 and 0x12 at 265.
            Assert.Equal(4660, p1[264] | p1[265] << 8); // the NGH, word-swapped
            // the sound effect (ADPCM-A) and the music (ADPCM-B) are encoded into the V ROM
            Assert.True(File.ReadAllBytes(folder + "scorpion.v1").Count(b => b != 0 && b != 0x80) > 1000);
        }
    }

    [Fact]
    public void CDCompileWritesTheIsoAndACueNamingItAndTheMusic()
    {
        using (var editor = new Editor())
        {
            WriteProject(editor, "neogeo_cd");

            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.Contains("[Success!]", output);
            var folder = editor.InFolder("output/neogeo_cd/");
            // Single throws unless exactly one .cue and one .iso exist. Lines are trimmed so the
            // check ignores indentation.
            var cue = File.ReadAllLines(Directory.GetFiles(folder, "*.cue").Single()).Select(l => l.Trim()).ToArray();
            var iso = Path.GetFileName(Directory.GetFiles(folder, "*.iso").Single());
            // The music track refers to the source WAV by a relative path. output/neogeo_cd/ is
            // two folders below the project folder, hence "../../".
            Assert.Equal(new[] { "FILE \"" + iso + "\" BINARY", "TRACK 01 MODE1/2048", "INDEX 01 00:00:00", "FILE \"../../theme.wav\" WAVE", "TRACK 02 AUDIO", "INDEX 01 00:00:00" }, cue);
            // Reading the ISO as ASCII lets a plain substring search find each file name.
            var isoText = Encoding.ASCII.GetString(File.ReadAllBytes(folder + iso));
            foreach (var name in new[] { "SCORPION.PRG", "SCORPION.FIX", "SCORPION.SPR", "SCORPION.Z80", "SCORPION.PCM", "IPL.TXT", "ABS.TXT", "BIB.TXT", "CPY.TXT" })
                Assert.Contains(name, isoText);
            Assert.Single(Directory.GetFiles(folder, "*.chd"));
        }
    }

    [Fact]
    public void LogicSpeedAboveTheTargetSpeedStopsTheCompile()
    {
        using (var editor = new Editor())
        {
            // NTSC_60HZ is faster than the neogeo target, so the compile must stop.
            WriteProject(editor, "neogeo", "NTSC_60HZ");

            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.Contains("[Error Compiling] Logic speed cannot be larger than target speed", output);
            // Directory.GetFiles throws if the folder does not exist, so this expects the output
            // folder to exist but hold no file at any depth.
            Assert.Empty(Directory.GetFiles(editor.InFolder("output"), "*", SearchOption.AllDirectories));
        }
    }
}
