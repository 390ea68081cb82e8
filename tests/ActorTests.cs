/*
 * Exercises the actor screen end to end by feeding command strings to an Editor over a throwaway
 * project folder, then checking the live dictionaries and the files it leaves behind. Each test
 * first calls OpenProject. AddStrips must come after it, because strips are only picked up by the
 * Manager RefreshData that AddStrips ends with, and NewActor needs at least one strip to pick. The
 * tests cover creating, copying and deleting actors, editing and playing timeline keyframes, and
 * the references pop-up that links codeblocks, strips and actors.
 */
using System.IO;
using System.Linq;
using Xunit;

public class ActorTests
{
    /// <summary>A project with a codeblock and two frame images, opened; then animation strips over the images.</summary>
    static void OpenProject(Editor editor)
    {
        // The project and its startup codeblock are written before OpenScorpionProject runs, since
        // opening reads them from the folder; both frame images are copies of one template.
        File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"amiga_ocs\", \"StartupCodeBlock\": \"startup\" }");
        File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [] }");
        File.Copy(Path.Combine(EditorScene.ResourcesPath, "templateBGSource.png"), editor.InFolder("walk1.png"));
        File.Copy(Path.Combine(EditorScene.ResourcesPath, "templateBGSource.png"), editor.InFolder("walk2.png"));
        editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"));
    }

    /// <summary>
    /// Each strip has two frames, the second with Duration 0, and names startup as its OnFinish.
    /// The reference count and the "Frame 1 (∞)" label in the references test depend on both. The
    /// closing refresh makes strips written after the project was opened visible to the managers.
    /// </summary>
    static void AddStrips(Editor editor, params string[] strips)
    {
        foreach (var strip in strips)
            File.WriteAllText(editor.InFolder(strip + ".animstrip"),
                "{ \"OnFinish\": \"startup\", \"Frames\": [ { \"Path\": \"walk1.png\", \"Duration\": 5 }, { \"Path\": \"walk2.png\", \"Duration\": 0 } ] }");
        editor.Run("Manager RefreshData");
    }

    /// <summary>
    /// Starts the new-actor action, answers its animation picker with the given strip and its save
    /// dialog with the file, and returns the editor's output.
    /// </summary>
    static string NewActor(Editor editor, string animation, string file) =>
        editor.Run("ActorManager DoAction newactor", "pick " + animation, editor.InFolder(file));

    [Fact]
    public void NewActorFillsEveryDirectionAndCopyAndDeleteKeepToTheRules()
    {
        using (var editor = new Editor())
        {
            OpenProject(editor);
            // With no strips on disk the action is refused before any dialog opens.
            Assert.Contains("[No animations!] Please create an animation before you create an actor", editor.Run("ActorManager DoAction newactor"));

            AddStrips(editor, "hero_l", "hero_r");
            NewActor(editor, "hero_l", "hero.actor");
            var hero = Manager.Instance.ActorDictionary["hero"];
            Assert.Equal("hero", ActorManager.Instance.SelectedActorID);
            // Only hero_l was picked, yet the expectation has hero_r in every right-facing slot
            // checked and hero_l in all the others; the last entry reads Moves.DownRight, not
            // Idles.
            Assert.Equal(new[] { "hero_l", "hero_l", "hero_r", "hero_l", "hero_r", "hero_l", "hero_l", "hero_r" },
                new[] { hero.Data.Idles.UpLeft, hero.Data.Idles.Up, hero.Data.Idles.UpRight, hero.Data.Idles.Left, hero.Data.Idles.Right, hero.Data.Idles.DownLeft, hero.Data.Idles.Down, hero.Data.Moves.DownRight });

            editor.Run("ActorManager DoAction copyactor", editor.InFolder("hero_copy.actor"));
            Assert.Equal("hero_copy", ActorManager.Instance.SelectedActorID);
            // The copy becomes the selected actor and gets its own tile id, so a map cell can tell
            // the two apart.
            Assert.NotEqual(hero.TileID, Manager.Instance.ActorDictionary["hero_copy"].TileID);
            // frames 200 lets the editor settle before the delete, and confirm answers its
            // confirmation prompt.
            editor.Run("frames 200", "ActorManager DoAction deleteactor", "confirm");
            Assert.False(File.Exists(editor.InFolder("hero_copy.actor")));
            Assert.DoesNotContain("hero_copy", Manager.Instance.ActorDictionary.Keys);

            // A map placing the actor (its tile id + 1) keeps it from being deleted.
            File.WriteAllText(editor.InFolder("level1.tmx"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><map version=\"1.2\" orientation=\"orthogonal\" renderorder=\"right-down\" width=\"2\" height=\"2\" tilewidth=\"16\" tileheight=\"16\" infinite=\"0\" nextobjectid=\"1\">"
                + "<tileset firstgid=\"1\" source=\"Actors.tsx\"/><layer id=\"1\" name=\"Actors\" width=\"2\" height=\"2\"><data encoding=\"csv\">\n0," + (hero.TileID + 1) + ",\n0,0\n</data></layer></map>");
            // The refresh loads the new map, and hero is selected explicitly because the deleted
            // copy was the selected actor.
            var output = editor.Run("Manager RefreshData", "ActorManager SetValue selectedactorid hero", "ActorManager DoAction deleteactor");
            // The text is matched exactly as the editor prints it, spelling included.
            Assert.Contains("[Error] Cannont delete, actor is still present in level level1", output);
            Assert.True(File.Exists(editor.InFolder("hero.actor")));
        }
    }

    [Fact]
    public void TimelineKeyframesMoveAndPlayWithinTheTimeline()
    {
        using (var editor = new Editor())
        {
            OpenProject(editor);
            AddStrips(editor, "hero_walk");
            NewActor(editor, "hero_walk", "hero.actor");
            // The later assertions read this same dictionary, so they rely on the editor changing
            // it in place rather than replacing it.
            var timeline = Manager.Instance.ActorDictionary["hero"].Data.ActorTimeline.TimelineFrames;
            // After switching to cpu_pattern, can_insert_keyframe reads False while the slider has
            // not yet been moved.
            Assert.Contains("= False", editor.Run("ActorManager SetValue movetype cpu_pattern", "ActorManager GetValue can_insert_keyframe"));

            editor.Run("ActorManager SetValue timeline_slider 10", "ActorManager DoAction insertkeyframe",
                "ActorManager SetValue timeline_slider 30", "ActorManager DoAction insertkeyframe");
            // Frame 50 is present without being inserted, because the timeline ends on it.
            Assert.Equal(new[] { 10, 30, 50 }, timeline.Keys);
            // The keyframe bar is 500 wide for 50 frames: keyframe 10 sits at 100, dragged to 200 it lands on frame 20.
            Assert.Contains("= 100,0", editor.Run("ActorManager GetVector2 keyframe_10"));
            // Dragging to 200 moves the keyframe from 10 to 20 at 10 pixels a frame. The slider is
            // then put on 20 so the ease setting lands on the moved keyframe.
            editor.Run("ActorManager SetVector2 keyframe_10 200,0", "ActorManager SetValue timeline_slider 20", "ActorManager SetValue easex EaseInQuad");
            Assert.Equal(new[] { 20, 30, 50 }, timeline.Keys);
            Assert.Equal(Assets.Scripts.Tweening.EaseType.EaseInQuad, timeline[20].EaseX);

            // The closing keyframe at 50 can't be deleted.
            Assert.Contains("= False", editor.Run("ActorManager SetValue timeline_slider 50", "ActorManager GetValue can_delete_keyframe"));
            editor.Run("ActorManager SetValue timeline_slider 30", "ActorManager DoAction deletekeyframe");
            Assert.Equal(new[] { 20, 50 }, timeline.Keys);

            // Played at the project's 50 frames a second against 60 drawn: stops at the last keyframe.
            editor.Run("ActorManager DoAction playpattern", "frames 10");
            // Ten drawn frames after playback starts, the slider reads 10.
            Assert.Equal("10", ActorManager.Instance.GetValue("timeline_slider"));
            editor.Run("frames 60");
            // Sixty more drawn frames would run past the end, but the slider stays on 50.
            Assert.Equal("50", ActorManager.Instance.GetValue("timeline_slider"));
        }
    }

    [Fact]
    public void FindReferencesListsTheUsersAndPickingOneOpensItsScreen()
    {
        using (var editor = new Editor())
        {
            OpenProject(editor);
            AddStrips(editor, "hero_walk");
            NewActor(editor, "hero_walk", "hero.actor");
            // The divert hook is set on hero, the actor just created and still selected; villain
            // gets none.
            editor.Run("ActorManager SetValue divertspawn startup");
            NewActor(editor, "hero_walk", "villain.actor");

            // A codeblock's references: the actor's divert hook and the strip's OnFinish use it.
            var output = editor.Run("Manager ReferencesPopUp startup");
            // Each entry names the item, its kind and how many references it makes to the
            // codeblock.
            Assert.Contains("hero: Actor: hero (1 refs)", output);
            Assert.Contains("hero_walk: Animation: hero_walk (1 refs)", output);
            // Picking an entry switches to the screen that edits that item and selects it there.
            Assert.Contains("(screen AnimationManager", editor.Run("pick hero_walk"));
            Assert.Equal("hero_walk", AnimationManager.Instance.SelectedAnimationID);
            // Each frame label shows its duration, with 0 shown as ∞.
            Assert.Equal(new[] { "Frame 0 (5)", "Frame 1 (∞)" },
                AnimationManager.Instance.FrameListRoot.GetComponentsInChildren<Binder_SingleSelector>().Select(r => r.OverrideLabel));

            output = editor.Run("Manager ReferencesPopUp hero_walk", "pick hero");
            // Both actors report the same count, each having been created with hero_walk as its
            // only strip; picking hero then opens the actor screen with hero selected.
            Assert.Contains("hero: Actor: hero (16 refs)", output);
            Assert.Contains("villain: Actor: villain (16 refs)", output);
            Assert.Contains("(screen ActorManager", output);
            Assert.Equal("hero", ActorManager.Instance.SelectedActorID);
        }
    }
}
