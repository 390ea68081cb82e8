/*
 * Covers the font editor and the sound tools through editor actions. It creates a font image from
 * a TrueType file and renames fonts and sounds. It also stores their settings in the project file,
 * deletes a number font behind a confirmation, tests a sound and imports WAV files for the Mega
 * Drive target. Each test starts from a fresh project made by NewProject and checks the files in
 * its folder and the manager dictionaries.
 */
using System.IO;
using System.Linq;
using Xunit;

public class FontAndAudioTests
{
    /// <summary>
    /// A font file on the machine that runs the tests; the font tests need it at this path.
    /// </summary>
    const string Ttf = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

    /// <summary>
    /// When a target is given, the project text is rewritten with a plain string replace of
    /// amiga_ocs and then reopened; the new target takes effect only through that second open.
    /// </summary>
    static void NewProject(Editor editor, string target = null)
    {
        editor.Run("Manager NewScorpionProject", editor.InFolder("game.sproject"));
        if (target == null) return;
        File.WriteAllText(editor.InFolder("game.sproject"), File.ReadAllText(editor.InFolder("game.sproject")).Replace("amiga_ocs", target));
        editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"));
    }

    /// <summary>
    /// Mono 16-bit PCM at 11025 Hz, with byte rate 22050, block align 2 and a data chunk of samples
    /// * 2 bytes; the RIFF size is 36 plus that. The samples form a sawtooth that rises by 400 per
    /// sample over 50 steps and peaks at 49 * 400 = 19600, inside the range of a short.
    /// </summary>
    static void WriteWav(string path, int samples)
    {
        using (var w = new BinaryWriter(File.Create(path)))
        {
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(11025); w.Write(22050); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(samples * 2);
            for (var i = 0; i < samples; i++) w.Write((short)(i % 50 * 400));
        }
    }

    [Fact]
    public void NewFontIsRenderedIntoAGridAndRenamed()
    {
        using (var editor = new Editor())
        {
            NewProject(editor);
            // With "wide" as the first answer, no new font file appears; only the project's
            // default font image exists.
            editor.Run("FontManager DoAction newfont", Ttf, "type wide", "confirm");
            Assert.Equal(new[] { editor.InFolder("defaultfont.font.png") }, Directory.GetFiles(editor.Folder, "*.font.png"));

            // The answers 12 and 10 give the cell width and height, followed by a confirm and the
            // save path.
            editor.Run("FontManager DoAction newfont", Ttf, "type 12", "confirm", "type 10", "confirm", "confirm", editor.InFolder("sans.font.png"));
            using (var image = new System.Drawing.Bitmap(editor.InFolder("sans.font.png")))
            {
                // A grid of 32 by 7 cells, each 12x10, with room for characters 32 to 255.
                Assert.Equal(new[] { 12 * 32, 10 * 7 }, new[] { image.Width, image.Height });
                // the printable characters 33-126 are drawn into their cells (32 a row, from character 32) with their own glyphs
                string Cell(int c) => string.Concat(Enumerable.Range(0, 12 * 10)
                    .Select(i => image.GetPixel(c % 32 * 12 + i % 12, (c - 32) / 32 * 10 + i / 12).A > 0 ? '#' : '.'));
                // For 'A' (65), the cell is column 65 % 32 = 1 and row (65 - 32) / 32 = 1,
                // covering x 12 to 23 and y 10 to 19. Each cell reads as 120 characters, with '#'
                // for any non-zero alpha.
                Assert.NotEqual(Cell('A'), Cell('B'));
                var distinct = Enumerable.Range(33, 94).Select(Cell).Distinct().Count();
                // A few identical cells are tolerated: at least 90 of the 94 printable characters
                // must differ.
                Assert.True(distinct >= 90, distinct + " of 94 cells distinct");
            }
            Assert.Contains("sans", Manager.Instance.FontDictionary.Keys);

            // The line height set before the rename still reads back as 12 afterwards, and the
            // selection follows the font to its new ID.
            editor.Run("FontManager SetValue selectedfontid sans", "FontManager SetValue lineheight 12", "FontManager DoAction renamefont", editor.InFolder("body.font.png"));
            Assert.Contains("= 12", editor.Run("FontManager GetValue lineheight"));
            Assert.False(File.Exists(editor.InFolder("sans.font.png")));
            Assert.Equal(new[] { "body", "defaultfont" }, Manager.Instance.FontDictionary.Keys.OrderBy(k => k));
            Assert.Equal("body", FontManager.Instance.SelectedFontID);
        }
    }

    [Fact]
    public void FontSettingsAreStoredInTheProjectAndANumberFontIsDeletedOnlyOnConfirm()
    {
        using (var editor = new Editor())
        {
            NewProject(editor);
            // The 200 frames come after the settings, so the project file read below already holds
            // them.
            editor.Run("FontManager SetValue selectedfontid defaultfont", "FontManager SetValue lineheight 12",
                "FontManager SetValue spacewidth 5", "FontManager SetValue ismonospaced true",
                "FontManager SetValue selectednumberfontid defaultnumberfont", "FontManager SetValue radix 16", "frames 200");
            var project = File.ReadAllText(editor.InFolder("game.sproject"));
            Assert.Contains("\"LineHeight\": 12", project);
            Assert.Contains("\"SpaceWidth\": 5", project);
            Assert.Contains("\"IsMonoSpaced\": true", project);
            Assert.Contains("\"Radix\": 16", project);

            // A cancel line answers the confirmation and leaves the file in place; only confirm
            // deletes it and empties the dictionary.
            editor.Run("FontManager DoAction deletenumberfont", "cancel");
            Assert.True(File.Exists(editor.InFolder("defaultnumberfont.numberfont.png")));
            editor.Run("FontManager DoAction deletenumberfont", "confirm");
            Assert.False(File.Exists(editor.InFolder("defaultnumberfont.numberfont.png")));
            Assert.Empty(Manager.Instance.NumberFontDictionary);
        }
    }

    [Fact]
    public void SoundIsRenamedSetAndTestedWithItsDecodedSamples()
    {
        using (var editor = new Editor())
        {
            NewProject(editor);
            Directory.CreateDirectory(editor.InFolder("sounds"));
            WriteWav(editor.InFolder("sounds/beep.wav"), 5000);
            // RefreshData picks up the WAV under sounds; its ID is the file name without the
            // extension.
            editor.Run("Manager RefreshData", "AudioAnim5Manager SetValue selectedsoundid beep",
                "AudioAnim5Manager DoAction renamesound", editor.InFolder("sounds/jump.wav"));
            Assert.False(File.Exists(editor.InFolder("sounds/beep.wav")));
            Assert.Equal("jump", AudioAnim5Manager.Instance.SelectedSoundID);

            // The played clip keeps the WAV's 5000 samples and 11025 Hz rate, and the priority and
            // channel set beforehand appear in the project under the sound's new ID.
            editor.Run("AudioAnim5Manager SetValue priority 3", "AudioAnim5Manager SetValue channel 2", "AudioAnim5Manager DoAction testsound", "frames 200");
            var clip = SoundTestManager.Instance.AudioSource.PlayedClips.Last();
            Assert.Equal(new[] { 5000, 11025 }, new[] { clip.samples, clip.frequency });
            var project = File.ReadAllText(editor.InFolder("game.sproject"));
            Assert.Contains("\"jump\": {", project);
            Assert.Contains("\"Priority\": 3", project);
            Assert.Contains("\"Channel\": 2", project);

            // the sound test of a Play Sound command plays at the command's period and keeps it
            File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [ { \"Category\": \"Audio\", \"AudioOperationType\": \"PlaySound\", \"Sound\": \"jump\", \"Expression\": \"300\" } ] }");
            editor.Run("Manager RefreshData", "CodeManager SetValue selectedcodeblock startup", "CodeManager SetValue line_0 0", "CodeManager DoAction testsound");
            Assert.Equal("300", CodeManager.Instance.SelectedCodeBlock.Data.Commands[0].Expression);
        }
    }

    [Fact]
    public void ImportWavWritesAnMmlBesideEachWav()
    {
        using (var editor = new Editor())
        {
            // The import runs on a megadrive project, with the confirm line answering its prompt;
            // the MML is written into the WAV's own sfx folder under the same base name.
            NewProject(editor, "megadrive");
            Directory.CreateDirectory(editor.InFolder("sfx"));
            WriteWav(editor.InFolder("sfx/hit.wav"), 2205);
            editor.Run("AudioAnim5Manager DoAction importwav", "confirm");
            Assert.Contains("@1 pcm \"hit.wav\"", File.ReadAllText(editor.InFolder("sfx/hit.mml")));
            Assert.Contains("hit", Manager.Instance.MMLDictionary.Keys);
        }
    }
}
