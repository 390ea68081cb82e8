/*
 * Drives the panel editor through scripted commands and checks the .panel JSON files and manager
 * state it leaves behind. Project builds an amiga_ocs project with generated PNGs and opens it,
 * and each test then works on that editor inside a using block. Tests cover creating, copying,
 * renaming and deleting panels, and editing a panel's elements, options, parallax slices and gap.
 * A third test covers generating pre-shifted parallax images, including the errors given when the
 * image does not fit the chosen pattern.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

public class PanelTests
{
    /// <summary>An amiga project with a few PNGs of the given sizes, striped in up to four colours a line.</summary>
    static Editor Project(params (string name, int width, int height)[] images)
    {
        var editor = new Editor();
        File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"amiga_ocs\", \"StartupCodeBlock\": \"startup\" }");
        File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [] }");
        var colors = new[] { Color.Black, Color.Red, Color.Lime, Color.Blue };
        foreach (var (name, width, height) in images)
            using (var bitmap = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, colors[(x / 8 + y) % 4]);
                bitmap.Save(editor.InFolder(name), ImageFormat.Png);
            }
        editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"));
        return editor;
    }

    /// <summary>
    /// Reads the panel file from disk, so it shows only what the editor has saved.
    /// </summary>
    static JObject Panel(Editor editor, string id) => JObject.Parse(File.ReadAllText(editor.InFolder(id + ".panel")));

    [Fact]
    public void PanelsAreCreatedCopiedRenamedAndDeleted()
    {
        using (var editor = Project(("hud.png", 320, 64)))
        {
            // newpanel takes the source image first and then the path the panel is saved to. The
            // panel id comes from that file name.
            editor.Run("PanelManager DoAction newpanel", editor.InFolder("hud.png"), editor.InFolder("hud.panel"));
            Assert.Equal("hud.png", (string)Panel(editor, "hud")["PanelImagePath"]);
            Assert.Equal("hud", PanelManager.Instance.SelectedPanelID);

            // The copy becomes the selected panel. The later rename and delete therefore act on
            // hud2, not on hud.
            editor.Run("PanelManager DoAction copypanel", editor.InFolder("hud2.panel"));
            Assert.Equal("hud2", PanelManager.Instance.SelectedPanelID);
            Assert.Equal("hud.png", (string)Panel(editor, "hud2")["PanelImagePath"]);

            editor.Run("PanelManager DoAction renamepanel", editor.InFolder("menu.panel"));
            Assert.False(File.Exists(editor.InFolder("hud2.panel")));
            Assert.Equal("hud.png", (string)Panel(editor, "menu")["PanelImagePath"]);

            // Delete asks for confirmation, and "confirm" answers it. Afterwards only the first
            // panel is left in the dictionary.
            Assert.Contains("[Warning] Are you sure you wish to delete menu", editor.Run("PanelManager DoAction deletepanel", "confirm"));
            Assert.False(File.Exists(editor.InFolder("menu.panel")));
            Assert.Equal(new[] { "hud" }, Manager.Instance.PanelDictionary.Keys);
        }
    }

    [Fact]
    public void ElementsOptionsAndSlicesAreEditedAndSaved()
    {
        using (var editor = Project(("hud.png", 320, 64), ("lives.png", 8, 8), ("option.png", 16, 16)))
        {
            // The panel is written straight to disk, so RefreshData has to load it before it can
            // be selected.
            File.WriteAllText(editor.InFolder("hud.panel"), "{ \"PanelImagePath\": \"hud.png\" }");
            // Element 0 is configured, copied, and then deleted, so the single element left is the
            // copy and must carry every value set before the copy. "frames 200" gives the editor
            // time to run before the file is read.
            editor.Run("Manager RefreshData", "PanelManager SetValue selectedpanelid hud",
                "PanelManager DoAction newelement", "PanelManager SetValue selectedelementid 0",
                "PanelManager SetValue panelelementtype Counter", "PanelManager SetValue panelelementvariable lives",
                "PanelManager SetValue panelelementmaxvalue 6", "PanelManager SetValue panelelementcounterdivisions 2",
                "PanelManager DoAction counterimage1", editor.InFolder("lives.png"), "PanelManager SetVector2 panelelement 16,24",
                "PanelManager DoAction copyelement", "PanelManager SetValue selectedelementid 0", "PanelManager DoAction deleteelement",
                "PanelManager DoAction newoption", editor.InFolder("option.png"), "PanelManager SetValue selectedoptionid 0",
                "PanelManager SetValue paneloptioncolumns 2", "PanelManager SetValue paneloptionright 0",
                "PanelManager SetValue paneltype AmigaSpriteParallax", "PanelManager DoAction newparallaxslice",
                "PanelManager SetValue selectedparallaxsliceid 1", "PanelManager SetValue parallaxsliceleft 2",
                "frames 200");
            // Substring(2) skips the first two characters of the output, so only the info text is
            // compared.
            Assert.Equal("Element X:16 Y:24", editor.Run("PanelManager SetValue selectedelementid 0", "PanelManager GetValue info").Trim().Substring(2));

            var panel = Panel(editor, "hud");
            var element = (JObject)Assert.Single(panel["Elements"]);
            // The Counter element type is saved as its number, 1.
            Assert.Equal(1, (int)element["PanelElementType"]);
            Assert.Equal("lives", (string)element["Variable"]);
            Assert.Equal(6, (int)element["MaxValue"]);
            Assert.Equal("lives.png", (string)element["CounterImage1"]);
            Assert.Equal(16, (int)element["X"]);
            Assert.Equal(24, (int)element["Y"]);
            var option = (JObject)Assert.Single(panel["Options"]);
            Assert.Equal("option.png", (string)option["OptionIconPath"]);
            Assert.Equal(2, (int)option["Columns"]);
            Assert.Equal(0, (int)option["Right"]);
            // Adding a parallax slice leaves two slices. The second starts at row 32, and only its
            // Left value was set, to 2.
            Assert.Equal(new[] { 0, 32 }, new[] { (int)panel["PanelSlices"][0]["Top"], (int)panel["PanelSlices"][1]["Top"] });
            Assert.Equal(2.0, (double)panel["PanelSlices"][1]["Left"]);

            // A bottom panel's gap below the one the project needs is kept, with a warning.
            Assert.DoesNotContain("Panel gap is too small", editor.Run("PanelManager SetValue gap 1"));
            Assert.Contains("[NO EXTRA BUGS] Panel gap is too small", editor.Run("PanelManager SetValue paneltype Bottom", "PanelManager SetValue gap 1", "confirm"));
            Assert.Equal(1, PanelManager.Instance.SelectedPanelContainer.Data.Gap);
        }
    }

    [Fact]
    public void GenerateParallaxSavesThePreShiftedImage()
    {
        using (var editor = Project(("stripes.png", 32, 48), ("tile.png", 32, 32), ("wide.png", 320, 64)))
        {
            File.WriteAllText(editor.InFolder("sky.panel"), "{ \"PanelImagePath\": \"stripes.png\" }");
            File.WriteAllText(editor.InFolder("wall.panel"), "{ \"PanelImagePath\": \"tile.png\" }");
            File.WriteAllText(editor.InFolder("wide.panel"), "{ \"PanelImagePath\": \"wide.png\" }");
            // "pick horizontal32" chooses the pattern. The two confirms pass the dialogs before
            // the save path is entered.
            editor.Run("Manager RefreshData", "PanelManager SetValue selectedpanelid sky", "PanelManager DoAction generateparallax",
                "pick horizontal32", "confirm", "confirm", editor.InFolder("sky_shifted.png"), "frames 200");
            using (var image = new Bitmap(editor.InFolder("sky_shifted.png")))
                Assert.Equal(new Size(1056, 48), image.Size);
            Assert.Equal("sky_shifted.png", (string)Panel(editor, "sky")["PanelImagePath"]);

            editor.Run("PanelManager SetValue selectedpanelid wall", "PanelManager DoAction generateparallax",
                "pick vertical", "type 100", "confirm", editor.InFolder("wall_shifted.png"));
            using (var image = new Bitmap(editor.InFolder("wall_shifted.png")))
                Assert.Equal(new Size(1056, 100), image.Size);
            // a tile of fewer than four colours too
            using (var plain = new Bitmap(32, 32)) plain.Save(editor.InFolder("plain.png"), ImageFormat.Png);
            File.WriteAllText(editor.InFolder("plain.panel"), "{ \"PanelImagePath\": \"plain.png\" }");
            editor.Run("Manager RefreshData", "PanelManager SetValue selectedpanelid plain", "PanelManager DoAction generateparallax",
                "pick vertical", "type 100", "confirm", editor.InFolder("plain_shifted.png"));
            Assert.True(File.Exists(editor.InFolder("plain_shifted.png")));

            // The wrong image for the chosen pattern stops before the save dialog.
            var output = editor.Run("PanelManager SetValue selectedpanelid wide", "PanelManager DoAction generateparallax", "pick vertical", "confirm", "frames 5");
            Assert.Contains("[ERROR] Image must be 32x32 pixels wide", output);
            Assert.DoesNotContain("Save new image to", output);
            // The 32-pixel-wide sky image is rejected for the 16-pixel horizontal pattern.
            output = editor.Run("PanelManager SetValue selectedpanelid sky", "PanelManager DoAction generateparallax", "pick horizontal16");
            Assert.Contains("[ERROR] Parallax image must be exactly 16 pixels wide", output);
        }
    }
}
