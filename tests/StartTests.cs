/*
 * Checks the editor at startup and when a project is opened. It covers the canvas scale taken from
 * SaveData, the dictionaries filled from the project folder, font ids taken from file names, and
 * the tileset files written on open.
 */
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void OpeningAProjectFillsTheDictionariesAndWritesTheTilesets()
    {
        // Scale is set before the Editor is created, because the reference resolution of 1100 is
        // checked straight after startup.
        SaveData.Scale = 0.5;
        using (var editor = new Editor())
        {
            Assert.Equal(1100, Manager.Instance.CanvasScaler.referenceResolution.y);
            File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"amiga_ocs\", \"StartupCodeBlock\": \"startup\" }");
            File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [] }");
            File.Copy(Path.Combine(EditorScene.ResourcesPath, "defaultFont.png"), editor.InFolder("My Font.font.png"));

            editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"));

            var manager = Manager.Instance;
            Assert.Contains("startup", manager.CodeBlockDictionary.Keys);
            // The file "My Font.font.png" gets the id my_font: lowercased, with its space turned
            // into an underscore.
            Assert.Contains("my_font", manager.FontDictionary.Keys);
            Assert.Equal("amiga_ocs", manager.ProjectBase.TargetPlatformContainer.ID);
            foreach (var tileset in new[] { "Actors.tsx", "Blocks.tsx", "Template.tsx" })
                Assert.True(File.Exists(editor.InFolder(tileset)), tileset);
        }
    }
}
