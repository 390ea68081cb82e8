/*
 * Drives the editor through scripted sessions on Amiga targets and checks what the F5 compile
 * leaves on disk. Each test creates a fresh Editor in a using block and writes a project into its
 * folder with WriteProject. It then runs a command script that opens the project and presses F5,
 * and inspects the returned output text and the built files. The checks cover the hard-disk
 * build's bank table, verifying imploded banks with the external ancient decoder, and the ADF boot
 * block checksum. They also look for instruction bytes at the variables' offsets, and check that a
 * bad startup codeblock is refused while the same session can still compile afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class AmigaCompileTests
{
    /// <summary>
    /// A minimal valid program that declares score, then loops forever, waiting 10 frames and
    /// adding one to score. Three of the tests use it.
    /// </summary>
    const string Startup = @"{ ""Commands"": [
        { ""Category"": ""Variable"", ""VariableType"": ""Variable"", ""Variable"": ""score"", ""Expression"": ""0"" },
        { ""Category"": ""Base"", ""BasicOperationType"": ""Label"", ""Label"": ""mainloop"" },
        { ""Category"": ""Base"", ""BasicOperationType"": ""Wait"", ""Frames"": ""10"" },
        { ""Category"": ""Base"", ""BasicOperationType"": ""SetVariable"", ""Variable"": ""score"", ""Expression"": ""score + 1"" },
        { ""Category"": ""Base"", ""BasicOperationType"": ""Goto"", ""Goto"": ""mainloop"" } ] }";

    /// <summary>A project for the target: startup codeblock, indexed palette; no icon, which the hard-disk compile writes.</summary>
    static void WriteProject(Editor editor, string target, string startup)
    {
        // StartupCodeBlock names "startup", which matches the codeblock file written on the next
        // line.
        File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"" + target + "\", \"StartupCodeBlock\": \"startup\" }");
        File.WriteAllText(editor.InFolder("startup.codeblock"), startup);
        // The palette file takes the target's name, so the ADF target gets
        // amiga_ocs_adf.palette.png; true lets the copy overwrite an existing file.
        File.Copy(Path.Combine(EditorScene.ResourcesPath, "splashScreensAmiga.Free.png"), editor.InFolder(target + ".palette.png"), true);
    }

    /// <summary>
    /// Reads a big-endian 32-bit value, so the bytes 00 00 01 2A give 298. A first byte of 0x80 or
    /// above makes the result negative.
    /// </summary>
    static int Long(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

    [Fact]
    public void F5CompilesTheHardDiskGameWithItsCartridgeBankTable()
    {
        using (var editor = new Editor())
        {
            WriteProject(editor, "amiga_ocs", Startup);
            // Run's returned text is what the success and error assertions search.
            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.True(output.Contains("[Success!] Compiled to"), output);
            var folder = editor.InFolder("output/amiga_ocs/");
            // The hard-disk build must leave three files: the game, a crunched copy and its .info
            // file.
            foreach (var file in new[] { "game", "game-crunched", "game.info" }) Assert.True(File.Exists(folder + file), file);
            var cartridge = File.ReadAllBytes(folder + "cartridge.se");
            var version = Encoding.UTF8.GetBytes(Manager.Instance.Version);
            // The cartridge must end with the editor's version string in UTF-8.
            Assert.Equal(version, cartridge.Skip(cartridge.Length - version.Length));

            // the bank table: a long (its end), then 18 bytes a bank: type, id, crunch, offset, size on disk, size in memory
            int end = Long(cartridge, 0);
            // The first long is the table's end, so the bank count is taken from it. For example,
            // end 130 gives (130-4)/18 = 7 banks, with records at 4, 22, 40 and so on.
            var banks = Enumerable.Range(0, (end - 4) / 18).Select(i => 4 + i * 18).ToList();
            // This catches an end whose table part is not a whole number of records. End 131 also
            // yields 7 banks, but 4+7*18 = 130 does not equal 131.
            Assert.Equal(4 + banks.Count * 18, end);
            var types = banks.Select(b => Encoding.ASCII.GetString(cartridge, b, 2)).ToList();
            // Each of these type codes must appear at least once; their order is not checked.
            foreach (var type in new[] { "PH", "PD", "VC", "VR", "PL", "DB", "AB" }) Assert.Contains(type, types);
            foreach (var b in banks)
            {
                // Within a record, the crunch flag is at +5, the data offset at +6, the on-disk
                // size at +10 and the in-memory size at +14.
                int offset = Long(cartridge, b + 6), size = Long(cartridge, b + 10);
                // A bank's data must start after the table and end before the trailing version
                // string.
                Assert.InRange(offset, end, cartridge.Length - version.Length - size);
                // an imploded bank holds the "IMP!" data and unpacks to its size in memory, by Debian's ancient (an independent decoder) too
                if (cartridge[b + 5] == 1)
                {
                    Assert.Equal("IMP!", Encoding.ASCII.GetString(cartridge, offset, 4));
                    // The long after the "IMP!" tag must equal the record's in-memory size.
                    Assert.Equal(Long(cartridge, b + 14), Long(cartridge, offset + 4));
                    File.WriteAllBytes(editor.InFolder("bank.imp"), cartridge.Skip(offset).Take(size).ToArray());
                    // Removing any bank.raw left from the previous bank stops a stale file from
                    // passing the size check below.
                    File.Delete(editor.InFolder("bank.raw"));
                    // The decoder is started by name in the editor's folder, so both file names
                    // resolve there; it must exit with 0.
                    using (var ancient = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ancient", "decompress bank.imp bank.raw") { WorkingDirectory = editor.Folder, UseShellExecute = false }))
                    {
                        ancient.WaitForExit();
                        Assert.Equal(0, ancient.ExitCode);
                    }
                    Assert.Equal(Long(cartridge, b + 14), new FileInfo(editor.InFolder("bank.raw")).Length);
                }
            }

            // The build log must carry the memory total and the per-codeblock size listing that
            // includes the startup codeblock.
            var log = File.ReadAllText(editor.InFolder("output/build.amiga_ocs.log"));
            Assert.Contains("Accounted memory total", log);
            Assert.Contains("=== Codeblocks by compiled size ===", log);
            Assert.Contains("startup: ", log);
            Assert.True(File.Exists(editor.InFolder("output/debug.amiga_ocs.json")));
        }
    }

    [Fact]
    public void F5OnTheTrackDiskTargetWritesABootableAdf()
    {
        using (var editor = new Editor())
        {
            WriteProject(editor, "amiga_ocs_adf", Startup);
            // The platform data file picks ZX0 crunching for the track-disk target.
            File.WriteAllText(editor.InFolder("amiga_ocs_adf.platformdata"), "{ \"CrunchMode\": \"ZX0\" }");
            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.True(output.Contains("[Success!] Compiled to"), output);
            // The ADF is named after the project folder.
            var adf = File.ReadAllBytes(editor.InFolder("output/amiga_ocs_adf/" + Path.GetFileName(editor.Folder) + ".adf"));
            // 901120 bytes is 1760 blocks of 512 bytes.
            Assert.Equal(901120, adf.Length);
            Assert.Equal("DOS\0", Encoding.ASCII.GetString(adf, 0, 4));
            // the boot block checksum: the sum of its 256 longs with carry comes to all ones
            ulong sum = 0;
            for (int i = 0; i < 256; i++)
            {
                // The uint cast turns a negative Long back into its unsigned value before it is
                // added.
                sum += (uint)Long(adf, i * 4);
                // This is an end-around carry: a carry out of 32 bits is dropped and 1 is added
                // back. For example, 0xFFFFFFFF + 2 = 0x100000001 becomes 2.
                if (sum > 0xffffffff) sum = (sum + 1) & 0xffffffff;
            }
            Assert.Equal(0xffffffffUL, sum);
            // the cartridge follows the code and filesystem, at the block the boot block names
            int cartridge = (adf[30] << 8 | adf[31]) * 512;
            // The first record's offset field sits at +4+6, past the table-end long. Its value
            // must fall between the table's end, counted from the cartridge start, and the end of
            // the image.
            Assert.InRange(Long(adf, cartridge + 4 + 6), cartridge + Long(adf, cartridge), adf.Length);
            // The version string must appear somewhere from the cartridge start to the end of the
            // image.
            Assert.Contains(Manager.Instance.Version, Encoding.ASCII.GetString(adf, cartridge, adf.Length - cartridge));
        }
    }

    [Fact]
    public void F5CompilesAMapInAnAssetBundleAByteLookUpTableAnElseIfOnABlockAndASpriteParallaxPanel()
    {
        using (var editor = new Editor())
        {
            // Combines a byte look-up table loaded from a file, a condition with an ELSE IF on
            // block_type, and a counter update.
            WriteProject(editor, "amiga_ocs", @"{ ""Commands"": [
                { ""Category"": ""Variable"", ""VariableType"": ""LookUpTable"", ""VariableExpansionMode"": ""Byte"", ""Variable"": ""table"", ""Values"": { ""File"": ""table.txt"" } },
                { ""Category"": ""Variable"", ""VariableType"": ""Variable"", ""Variable"": ""score"", ""Expression"": ""0"" },
                { ""Category"": ""Conditional"", ""ConditionType"": ""Condition"", ""Conditions"": [ { ""LeftSide"": ""score"", ""Comparison"": ""Equals"", ""RightSide"": ""3"" } ] },
                { ""Category"": ""Conditional"", ""ConditionType"": ""ElseIf"", ""Conditions"": [ { ""LeftSide"": ""block_type"", ""Comparison"": ""Equals"", ""RightSide"": ""2"" } ] },
                { ""Category"": ""Base"", ""BasicOperationType"": ""SetVariable"", ""Variable"": ""score"", ""Expression"": ""score + 1"" },
                { ""Category"": ""Conditional"", ""ConditionType"": ""EndCondition"" },
                { ""Category"": ""Base"", ""BasicOperationType"": ""Wait"", ""Frames"": ""10"" } ] }");
            // The table file holds three values, one per line.
            File.WriteAllText(editor.InFolder("table.txt"), "1\n2\n3\n");
            // The empty asset bundle is named forest, the name the map's parent property gives.
            File.WriteAllText(editor.InFolder("forest.assetbundle"), "{}");
            // The map is 20 by 20 tiles of 16 pixels; its blocks layer is all zeros, and its
            // second tileset starts at gid 257.
            File.WriteAllText(editor.InFolder("level.tmx"), "<map version=\"1.2\" orientation=\"orthogonal\" width=\"20\" height=\"20\" tilewidth=\"16\" tileheight=\"16\">"
                + "<properties><property name=\"parent\" type=\"string\" value=\"forest\"/></properties>"
                + "<tileset firstgid=\"1\" source=\"Actors.tsx\"/><tileset firstgid=\"257\" source=\"Blocks.tsx\"/>"
                + "<layer id=\"1\" name=\"blocks\" width=\"20\" height=\"20\"><data encoding=\"csv\">\n" + string.Join(",\n", Enumerable.Repeat(string.Join(",", Enumerable.Repeat("0", 20)), 20)) + "\n</data></layer>"
                + "<objectgroup id=\"2\" name=\"events\"/></map>");
            // a sprite parallax row whose first pixels (the sprite colour registers) are transparent
            using (var bitmap = new System.Drawing.Bitmap(1056, 4))
            {
                // Only row 1's first 32 pixels are transparent; every other pixel is opaque black.
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 1056; x++)
                        bitmap.SetPixel(x, y, y == 1 && x < 32 ? System.Drawing.Color.Transparent : System.Drawing.Color.Black);
                bitmap.Save(editor.InFolder("sky.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            File.WriteAllText(editor.InFolder("sky.panel"), "{ \"PanelImagePath\": \"sky.png\", \"PanelSlot\": \"AmigaSpriteParallax\" }");

            // xoffset is set to 16 in the same session before F5 is pressed.
            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "ProjectManager SetValue xoffset 16", "key F5");

            Assert.True(output.Contains("[Success!] Compiled to"), output);
            // the ELSE IF reads the block under the actor before it compares it
            Assert.Contains("Core operation'BlockGet'", File.ReadAllText(editor.InFolder("output/debug.amiga_ocs.json")));
        }
    }

    [Fact]
    public void F5CompilesExpressionsOnLongByteAndActorVariablesAtTheSizesTheyAreStoredIn()
    {
        using (var editor = new Editor())
        {
            // Each SetVariable command ends with a comma, so the concatenated commands still form
            // a valid array closed by the final Wait.
            string Set(string variable, string expression) => "{ \"Category\": \"Base\", \"BasicOperationType\": \"SetVariable\", \"Variable\": \"" + variable + "\", \"Expression\": \"" + expression + "\" },";
            WriteProject(editor, "amiga_ocs", @"{ ""Commands"": [
                { ""Category"": ""Variable"", ""VariableType"": ""Variable"", ""Variable"": ""w"", ""Expression"": ""3"" },
                { ""Category"": ""Variable"", ""VariableType"": ""Variable"", ""VariableExpansionMode"": ""Long"", ""Variable"": ""big"", ""Expression"": ""70000"" },
                { ""Category"": ""Variable"", ""VariableType"": ""Variable"", ""VariableExpansionMode"": ""Byte"", ""Variable"": ""b"", ""Expression"": ""2"" },"
                + Set("w", "w | big") + Set("w", "w ^ big") + Set("big", "big << actor_var1") + Set("big", "big >> actor_var1") + Set("w", "w << b")
                + Set("w", "w * big") + Set("w", "w / big") + Set("w", "w % big") + Set("w", "1 + actor_controlboostleft") + Set("w", "w % actor_shrink_x") + @"
                { ""Category"": ""Base"", ""BasicOperationType"": ""Wait"", ""Frames"": ""10"" } ] }");
            // NoCrunch keeps the banks uncompressed, so the emitted instruction bytes appear
            // verbatim in cartridge.se.
            File.WriteAllText(editor.InFolder("amiga_ocs.platformdata"), "{ \"CrunchMode\": \"NoCrunch\" }");
            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.True(output.Contains("[Success!] Compiled to"), output);
            // Converts the cartridge to uppercase hex with the dashes removed, two characters per
            // byte, so opcode sequences can be searched as text.
            var code = BitConverter.ToString(File.ReadAllBytes(editor.InFolder("output/amiga_ocs/cartridge.se"))).Replace("-", "");
            var variables = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(editor.InFolder("output/debug.amiga_ocs.json")))["Variables"];
            // Turns a variable's MemoryOffset from the debug file into a 4-digit displacement. For
            // example, offset 5 gives 10, which is "000A", and plus 2 gives "000C".
            string At(string name, int plus = 0) => ((int)variables.First(v => (string)v["Name"] == name)["MemoryOffset"] * 2 + plus).ToString("X4");
            // OR and EOR widen the word to a long first: EXT.L D0, then OR.L big(A0),D0 / MOVE.L big(A0),D7, EOR.L D7,D0
            Assert.Contains("48C080A8" + At("big"), code);
            Assert.Contains("48C02E28" + At("big") + "BF80", code);
            // a long shifted by an actor variable stays long: ASL.L / ASR.L D7,D0, then MOVE.L D0,big(A0)
            Assert.Contains("3E2B001CEFA02140" + At("big"), code);
            Assert.Contains("3E2B001CEEA02140" + At("big"), code);
            // a byte shift count is read as a byte: MOVE.B b(A0),D7
            Assert.Contains("1E28" + At("b") + "EF60", code);
            // MULS and DIVS read a long's low word
            Assert.Contains("C1E8" + At("big", 2), code);
            Assert.Contains("81E8" + At("big", 2) + "3140", code);
            Assert.Contains("81E8" + At("big", 2) + "42404840", code);
            // a fractional control field without a dot is added by its whole part: MOVE.W 12(A3),D7, ADD.W D7,D0
            Assert.Contains("3E2B000CD047", code);
            // a byte divisor is widened (EXT.W D7) and the remainder stays a word (no EXT.W D0 before it is stored)
            Assert.Contains("1E2B0030488781C7424048403140" + At("w"), code);
        }
    }

    [Fact]
    public void AStartupCodeblockWithoutCommandsOrPrintingAnUnknownVariableIsRefusedAndTheNextCompileWorks()
    {
        using (var editor = new Editor())
        {
            // A startup codeblock with an empty command list.
            WriteProject(editor, "amiga_ocs", "{ \"Commands\": [] }");
            var output = editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"), "key F5");

            Assert.Contains("[Error Compiling] Startup codeblock has no commands", output);
            // A refused compile must not leave a cartridge behind.
            Assert.False(File.Exists(editor.InFolder("output/amiga_ocs/cartridge.se")));

            // A Print_Panel command whose text names a variable that was never declared.
            File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [ { \"Category\": \"Dialogue\", \"DialogueOperationType\": \"Print_Panel\", \"Expression\": \"Lives {nosuch}\" } ] }");
            // Run is called again on the same editor, with confirm sent before F5.
            output = editor.Run("confirm", "key F5");
            Assert.Contains("[Error Compiling] Cannot compile line codeblock startup / line 1. Unknown print variable 'nosuch'", output);

            // the editor saves the codeblock it repaired before the file is written again
            editor.Run("confirm", "frames 200");
            // Restores the valid program, so the final F5 must succeed and write the cartridge.
            File.WriteAllText(editor.InFolder("startup.codeblock"), Startup);
            output = editor.Run("key F5");
            Assert.True(output.Contains("[Success!] Compiled to"), output);
            Assert.True(File.Exists(editor.InFolder("output/amiga_ocs/cartridge.se")));
        }
    }
}
