/*
 * Checks low-level rules of the build pipeline without starting the editor: the big-endian layout
 * of serialized structures and of the List<byte> helpers, the semicolon CSV reader, the AMOS
 * sample bank loader, the 68000 instruction encoder, container IDs and palette lookups. Tests that
 * need files write them to a temporary path and delete it in a finally block, whether their
 * assertions pass or not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.ScorpionCSV;
using BigGustave;
using CaldaZa;
using M68K_CSharp;
using Scorpion.Import;
using Xunit;

public class CoreRuleTests
{
    [Fact]
    public void StructuresAndTheByteSerializerWriteBigEndianAsThe68000ReadsThem()
    {
        // X comes first, Right sits at Right_Offset, and the nested Icon's DataTable sits at
        // Icon_Offset plus its own DataTable_Offset, so the expected slices come from the
        // generated offset constants.
        var option = new Scorpion_Panel_Option { X = 0x1234, Right = -2, RestoreWidth = 7 };
        option.Icon.DataTable = 0x01020304;
        var bytes = new byte[Scorpion_Panel_Option.SizeOf];
        option.ToByteArray(bytes, 0);
        Assert.Equal(new byte[] { 0x12, 0x34 }, bytes.Take(2));
        // -2 as a two-byte two's-complement value is 0xfffe, high byte first.
        Assert.Equal(new byte[] { 0xff, 0xfe }, bytes.Skip(Scorpion_Panel_Option.Right_Offset).Take(2));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytes.Skip(Scorpion_Panel_Option.Icon_Offset + Scorpion_Panel_Bob.DataTable_Offset).Take(4));

        var read = new Scorpion_Panel_Option();
        // Reading the same bytes back must restore every field, including RestoreWidth, which none
        // of the byte slices above checks.
        read.FromByteArray(bytes, 0);
        Assert.Equal(0x1234, (int)read.X);
        Assert.Equal(-2, (int)read.Right);
        Assert.Equal(0x01020304, (int)read.Icon.DataTable);
        Assert.Equal(7, (int)read.RestoreWidth);

        // Each helper returns the list so calls can chain; a word adds two bytes and a long four,
        // high byte first, giving 1 + 2 + 4 = 7 bytes.
        var list = new List<byte>().AddByte(0x80).AddWord(0x1234).AddLong(0x56789abc);
        Assert.Equal(new byte[] { 0x80, 0x12, 0x34, 0x56, 0x78, 0x9a, 0xbc }, list);
    }

    public class Row
    {
        public string Name { get; set; }
        public int Speed { get; set; }
        public bool Foreground { get; set; }
    }

    [Fact]
    public void ScorpionCsvReadsTypedColumnsAndFailsOnAShortRow()
    {
        var file = Path.GetTempFileName();
        try
        {
            // Values are separated by semicolons, under a header row naming the properties. The
            // blank third line is skipped, so two rows come back, with "true", "false" and "-1"
            // converted to the property types.
            File.WriteAllLines(file, new[] { "Name;Speed;Foreground", "clouds;3;true", "", "hills;-1;false" });
            var rows = ScorpionCSV.Deserialize<Row>(file);
            Assert.Equal(new[] { "clouds", "hills" }, rows.Select(r => r.Name));
            Assert.Equal(new[] { 3, -1 }, rows.Select(r => r.Speed));
            Assert.Equal(new[] { true, false }, rows.Select(r => r.Foreground));

            File.WriteAllLines(file, new[] { "Name;Speed;Foreground", "clouds;3" });
            // A row with fewer fields than the header throws an ArgumentException or one of its
            // subclasses.
            Assert.ThrowsAny<ArgumentException>(() => ScorpionCSV.Deserialize<Row>(file));

            // a value holding the delimiter reads back whole; an empty file has no rows
            ScorpionCSV.Serialize(file, new List<Row> { new Row { Name = "far, hills", Speed = 2 } });
            // The round trip compares only Name and Speed; Foreground stays false.
            Assert.Equal(new[] { "far, hills:2" }, ScorpionCSV.Deserialize<Row>(file).Select(r => r.Name + ":" + r.Speed));
            File.WriteAllText(file, "");
            Assert.Empty(ScorpionCSV.Deserialize<Row>(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void AnAmosSampleBankGivesItsSamplesAndRefusesATruncatedBank()
    {
        var bank = new List<byte>();
        // Built with the same big-endian helpers: a 20-byte zero lead-in, a word 1 and a long 6,
        // an 8-byte space-padded name, the frequency word, a length long of 5 and those five
        // bytes.
        bank.AddRange(new byte[20]);
        bank.AddWord(1).AddLong(6);
        bank.AddRange(System.Text.Encoding.ASCII.GetBytes("boom    "));
        bank.AddWord(8363).AddLong(5).AddRange(new byte[] { 0, 9, 8, 7, 0 });
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(file, bank.ToArray());
            // Single also requires that the bank yields exactly one sample; the padded name comes
            // back trimmed.
            var sample = new AMBK_SampleBank(file).Samples.Single();
            Assert.Equal("boom", sample.Name);
            Assert.Equal(8363, sample.Frequency);
            // The expected 24 bytes hold the five data bytes at indices 9 to 13, with zeros before
            // and after them.
            Assert.Equal(new byte[10].Concat(new byte[] { 9, 8, 7 }).Concat(new byte[11]), sample.Bytes);

            // Cutting three bytes ends the file inside the sample data, which must raise
            // SimpleException with this exact message.
            File.WriteAllBytes(file, bank.Take(bank.Count - 3).ToArray());
            Assert.Equal("Could not read sample bank", Assert.Throws<SimpleException>(() => new AMBK_SampleBank(file)).Message);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void The68000EncoderReadsMemoryByAbsoluteLongAndWritesConstantsAndEorAsTheCpuReadsThem()
    {
        // ADD, SUB, AND and OR with an absolute long source each encode as a two-byte operation
        // word followed by the address 0x00dff180 as four big-endian bytes, six bytes in all.
        Assert.Equal(new byte[] { 0xd0, 0x79, 0x00, 0xdf, 0xf1, 0x80 }, M68K.ADD(Sizes.W, 0xdff180, DataRegisters.D0));
        Assert.Equal(new byte[] { 0x92, 0x79, 0x00, 0xdf, 0xf1, 0x80 }, M68K.SUB(Sizes.W, 0xdff180, DataRegisters.D1));
        Assert.Equal(new byte[] { 0xc0, 0x79, 0x00, 0xdf, 0xf1, 0x80 }, M68K.AND(Sizes.W, 0xdff180, DataRegisters.D0));
        Assert.Equal(new byte[] { 0x80, 0x79, 0x00, 0xdf, 0xf1, 0x80 }, M68K.OR(Sizes.W, 0xdff180, DataRegisters.D0));
        // Because the size is W, the immediate 0x1234 follows the operation word as a single word.
        Assert.Equal(new byte[] { 0x0a, 0x42, 0x12, 0x34 }, M68K.EORConstant(Sizes.W, 0x1234, DataRegisters.D2));
        Assert.Equal(new byte[] { 0xbf, 0x41 }, M68K.EOR(Sizes.W, DataRegisters.D7, DataRegisters.D1));
        // a constant into a hardware register: an immediate of the move's size
        Assert.Equal(new byte[] { 0x33, 0xfc, 0x00, 0x04, 0x00, 0xdf, 0xf1, 0x80 }, M68K.MOVE(Sizes.W, 4, 0xdff180));
        // The .L move widens 0x10000 to the long 0x00010000, so the same move grows from 8 bytes
        // to 10.
        Assert.Equal(new byte[] { 0x23, 0xfc, 0x00, 0x01, 0x00, 0x00, 0x00, 0xdf, 0xf1, 0x80 }, M68K.MOVE(Sizes.L, 0x10000, 0xdff180));
    }

    [Fact]
    public void AContainerIdIsTheLowerCaseFileNameUpToItsFirstDot()
    {
        // The directory and everything from the first dot are dropped, letters are lower-cased,
        // and both the space and the hyphen become underscores.
        Assert.Equal("my_font_1", "/game/fonts/My Font-1.font.png".ContainerID());
        Assert.Equal("startup", "startup.codeblock".ContainerID());
    }

    [Fact]
    public void ThePaletteDictionaryFindsIndicesByColourAndSkipsTransparentOnes()
    {
        var file = Path.GetTempFileName();
        try
        {
            using (var bitmap = new System.Drawing.Bitmap(3, 1))
            {
                bitmap.SetPixel(0, 0, System.Drawing.Color.FromArgb(255, 10, 20, 30));
                bitmap.SetPixel(1, 0, System.Drawing.Color.FromArgb(255, 200, 100, 0));
                // The third pixel has the same RGB as palette index 5 but alpha 0.
                bitmap.SetPixel(2, 0, System.Drawing.Color.FromArgb(0, 10, 20, 30));
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            var image = PngOpener.Open(file);

            var palette = new PaletteDictionary();
            // Indices need not be contiguous; black at index 0 matches none of these pixels.
            palette.PushColor(0, System.Drawing.Color.FromArgb(0, 0, 0));
            palette.PushColor(5, System.Drawing.Color.FromArgb(10, 20, 30));
            palette.PushColor(6, System.Drawing.Color.FromArgb(200, 100, 0));

            Assert.True(palette.TryGetIndex(image, 0, 0, 0, out var index));
            Assert.Equal(5, index);
            Assert.True(palette.TryGetIndex(image, 1, 0, 0, out index));
            Assert.Equal(6, index);
            // A fully transparent pixel finds no index by default; passing true as the last
            // argument matches its RGB instead and gives 5.
            Assert.False(palette.TryGetIndex(image, 2, 0, 0, out index));
            Assert.True(palette.TryGetIndex(image, 2, 0, 0, out index, true));
            Assert.Equal(5, index);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
