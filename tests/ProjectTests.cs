using System.IO;
using Xunit;

public class ProjectTests
{
    [Fact]
    public void ANewProjectWritesItsStarterFilesAndOpens()
    {
        using (var editor = new Editor())
        {
            editor.Run("Manager NewScorpionProject", editor.InFolder("game.sproject"));

            foreach (var file in new[] { "game.sproject", "defaulticon.info", "defaultfont.font.png", "defaultnumberfont.numberfont.png", "startup.codeblock" })
                Assert.True(File.Exists(editor.InFolder(file)), file);
            Assert.True(Manager.Instance.MainWindow.gameObject.activeSelf);
            Assert.Contains("startup", Manager.Instance.CodeBlockDictionary.Keys);
            Assert.Equal(editor.InFolder("game.sproject"), SaveData.ProjectFile);
        }
    }

    [Fact]
    public void AChangedSettingIsSavedByTheAutosave()
    {
        using (var editor = new Editor())
        {
            editor.Run("Manager NewScorpionProject", editor.InFolder("game.sproject"),
                "FontManager SetValue selectedfontid defaultfont", "FontManager SetValue lineheight 12");
            Assert.DoesNotContain("\"LineHeight\": 12", File.ReadAllText(editor.InFolder("game.sproject")));

            editor.Run("frames 200");

            Assert.Contains("\"LineHeight\": 12", File.ReadAllText(editor.InFolder("game.sproject")));
        }
    }

    [Fact]
    public void AProjectFileThatIsNotJsonShowsItsErrorInAWindow()
    {
        using (var editor = new Editor())
        {
            File.WriteAllText(editor.InFolder("broken.sproject"), "this is not json");

            var shown = editor.Run("Manager OpenScorpionProject", editor.InFolder("broken.sproject"));

            Assert.Contains("[ERROR] Cannot parse " + editor.InFolder("broken.sproject"), shown);
            Assert.False(Manager.Instance.MainWindow.gameObject.activeSelf);
        }
    }
}
