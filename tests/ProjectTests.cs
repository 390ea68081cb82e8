/*
 * Checks a project's life cycle in the editor: creating one, the delayed autosave, the error
 * window for an unreadable project file, and the project tab. The project tab test saves settings,
 * reopens the project to check they persisted, then compiles with joystick commands, with and
 * without an incomplete one.
 */
using System.IO;
using System.Linq;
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
            // The new value has not been written to disk yet. Only after frames pass does the
            // autosave write it.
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
            // The main window stays hidden when the project fails to load.
            Assert.False(Manager.Instance.MainWindow.gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheProjectTabSavesItsSettingsAndCompilesItsControls()
    {
        using (var editor = new Editor())
        {
            File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"amiga_ocs\", \"StartupCodeBlock\": \"startup\" }");
            File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [ { \"Category\": \"Base\", \"BasicOperationType\": \"Label\", \"Label\": \"fire\" }, { \"Category\": \"Base\", \"BasicOperationType\": \"Wait\", \"Frames\": \"10\" } ] }");
            // Reopening the project checks that the settings were persisted rather than kept in
            // memory.
            editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"),
                "ProjectManager SetValue width 288", "ProjectManager SetValue crunchmode ZX0", "ProjectManager SetValue emulatedamiga A500",
                "Manager OpenScorpionProject", editor.InFolder("game.sproject"));

            Assert.Contains("\"CrunchMode\": \"ZX0\"", File.ReadAllText(editor.InFolder("amiga_ocs.platformdata")));
            // The xfillsize of 22 is not set here. It comes from the project after the changes and
            // the reopen.
            Assert.Equal(new[] { "288", "22", "ZX0", "A500" }, new[] { "width", "xfillsize", "crunchmode", "emulatedamiga" }.Select(ProjectManager.Instance.GetValue));

            var shown = editor.Run("ProjectManager SetValue targetplatform megadrive", "ProjectManager SetValue mdsounddriver XGM",
                "ProjectManager DoAction newcommand", "ProjectManager SetValue joysticky -1", "ProjectManager SetValue megadrive_b true",
                "ProjectManager SetValue onpress fire", "ProjectManager DoAction newcommand", "key F5");
            // The first command shows up and B bound to fire. The second new command has nothing
            // set, and that empty command is what makes the compile fail.
            Assert.Equal(new[] { "J1:UB > fire", "J1: > " }, ProjectManager.Instance.CommandListRoot.GetComponentsInChildren<Binder_SingleSelector>().Select(b => b.OverrideLabel));
            Assert.Contains("[Error Compiling] Invalid command in project tab", shown);

            // With the empty command deleted, the same project compiles.
            shown = editor.Run("ProjectManager DoAction deletecommand", "key F5");
            Assert.Contains("[Success!]", shown);
        }
    }
}
