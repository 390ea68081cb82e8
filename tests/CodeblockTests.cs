/*
 * Drives the code block editor through the same action lines a user types, then checks the
 * in-memory lists, the selection, the clipboard and the files written to the test folder. Open
 * writes a minimal Amiga OCS project whose startup code block holds the given commands, then opens
 * it. Each test works inside that one project until the Editor is disposed. A path line straight
 * after an action such as newcodeblock, copy or rename answers that action's file dialog, so the
 * order of lines within each Run call matters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scorpion.Entities;
using UnityEngine;
using Xunit;

public class CodeblockTests
{
    /// <summary>
    /// startupCommands is spliced between the brackets of the Commands array as raw JSON, so
    /// callers pass comma-separated objects; the default empty string gives an empty array. Both
    /// files are written before the open action runs.
    /// </summary>
    static Editor Open(string startupCommands = "")
    {
        var editor = new Editor();
        File.WriteAllText(editor.InFolder("game.sproject"), "{ \"TargetPlatform\": \"amiga_ocs\", \"StartupCodeBlock\": \"startup\" }");
        File.WriteAllText(editor.InFolder("startup.codeblock"), "{ \"Commands\": [" + startupCommands + "] }");
        editor.Run("Manager OpenScorpionProject", editor.InFolder("game.sproject"));
        return editor;
    }

    /// <summary>
    /// Evaluated on each access, so after a selection change it returns the newly selected block's
    /// list; it needs some code block to be selected.
    /// </summary>
    static List<CodeBlockCommand> Commands => CodeManager.Instance.SelectedCodeBlock.Data.Commands;

    [Fact]
    public void CodeblocksAreCreatedFilteredCopiedRenamedDeletedAndFound()
    {
        // The startup block starts with one Goto to level1, which is the single reference that
        // find-references looks for at the end.
        using (var editor = Open("{ \"Category\": \"Base\", \"BasicOperationType\": \"Goto\", \"Goto\": \"level1\" }"))
        {
            var code = CodeManager.Instance;
            // The filter "lev" leaves only level1 in the list, because "startup" does not contain
            // it.
            editor.Run("CodeManager DoAction newcodeblock", editor.InFolder("level1.codeblock"), "CodeManager SetValue filter lev");
            Assert.Equal(new[] { "level1" }, code.CodeBlockListRoot.GetComponentsInChildren<Binder_SingleSelector>().Select(b => b.Value));

            // Copy asks for a path and the copy becomes the selection, so rename and delete below
            // act on level2 and then level3, never on level1.
            editor.Run("CodeManager SetValue selectedcodeblock level1", "CodeManager DoAction copy", editor.InFolder("level2.codeblock"));
            Assert.Equal("level2", code.SelectedCodeBlockID);
            editor.Run("CodeManager DoAction rename", editor.InFolder("level3.codeblock"));
            Assert.Equal("level3", code.SelectedCodeBlockID);
            Assert.False(File.Exists(editor.InFolder("level2.codeblock")));
            // Delete waits for a confirm line; afterwards only level1 and startup remain outside
            // the standard library, in that dictionary order.
            editor.Run("CodeManager DoAction delete", "confirm");
            Assert.False(File.Exists(editor.InFolder("level3.codeblock")));
            Assert.Equal(new[] { "level1", "startup" }, Manager.Instance.CodeBlockDictionary.Where(p => !p.Value.IsStandardLibrary).Select(p => p.Key));

            var shown = editor.Run("CodeManager SetValue selectedcodeblock level1", "CodeManager DoAction findreferences", "pick startup");
            Assert.Contains("startup: Codeblock: startup (1 refs)", shown);
            Assert.Equal("startup", code.SelectedCodeBlockID);
            Assert.Equal(new[] { 0 }, code.SelectedLines);
        }
    }

    [Fact]
    public void CommandsAreAddedEditedCopiedPastedAndUndone()
    {
        using (var editor = Open())
        {
            // Builds, in order, a declaration score = 0, a set score = score + 1 and a condition
            // score > 3, which brings its own EndCondition. A Label and a Goto follow, and both
            // land before that EndCondition. For the Goto, "type loo" narrows the list, and the
            // output notes that startup, the picked block, is outside it.
            var shown = editor.Run("CodeManager SetValue selectedcodeblock startup",
                "CodeManager DoAction adddecvar", "type score", "confirm", "type 0", "confirm",
                "CodeManager DoAction addsetvar", "pick score", "CodeManager SetValue commandexpression score + 1",
                "CodeManager DoAction addcondition", "CodeManager SetValue commandleftside score",
                "CodeManager SetValue commandcomparison GreaterThan", "CodeManager SetValue commandrightside 3",
                "CodeManager DoAction addcommand", "pick Base", "pick Label", "CodeManager SetValue commandlabel loop",
                "CodeManager DoAction addgoto", "type loo", "pick startup", "pick loop");
            Assert.Contains("<Goto>\n  loop\n(not shown in the list: startup)", shown);
            // A condition shows as its first term, other conditional commands by their type,
            // labels and gotos by name or target, and everything else as Variable = Expression, so
            // the two "loop" entries are the Label and the Goto.
            Assert.Equal(new[] { "score = 0", "score = score + 1", "score > 3", "loop", "loop", "EndCondition" },
                Commands.Select(c => c.Category == CodeBlockCommand.Categories.Conditional ? (c.ConditionType == CodeBlockCommand.ConditionalOperationTypes.Condition ? c.Conditions[0].ToString() : c.ConditionType.ToString())
                    : c.BasicOperationType == CodeBlockCommand.BasicOperationTypes.Label ? c.Label : c.BasicOperationType == CodeBlockCommand.BasicOperationTypes.Goto ? c.Goto : c.Variable + " = " + c.Expression));

            editor.Run("CodeManager SetValue line_1 1", "hold shift", "CodeManager SetValue line_3 3", "hold ctrl", "CodeManager SetValue line_2 2");
            Assert.Equal(new[] { 1, 3 }, CodeManager.Instance.SelectedLines.OrderBy(l => l));
            editor.Run("key C ctrl");
            // The clipboard holds the selected commands as a JSON list, so it deserializes back
            // into exactly two commands.
            Assert.Equal(2, JsonConvert.DeserializeObject<List<CodeBlockCommand>>(GUIUtility.systemCopyBuffer).Count);

            editor.Run("CodeManager SetValue line_5 5", "key V ctrl");
            Assert.Equal(8, Commands.Count);
            Assert.Equal("loop", Commands[7].Label);
            // the undone lines are no longer selected, so a copy after the undo copies nothing
            Assert.DoesNotContain("Exception", editor.Run("key Z ctrl", "key C ctrl"));
            Assert.Equal(6, Commands.Count);
            Assert.Empty(JsonConvert.DeserializeObject<List<CodeBlockCommand>>(GUIUtility.systemCopyBuffer));
            editor.Run("key Y ctrl");
            Assert.Equal(8, Commands.Count);
            editor.Run("CodeManager SetValue line_6 6", "hold shift", "CodeManager SetValue line_7 7", "key X ctrl");
            Assert.Equal(6, Commands.Count);

            editor.Run("CodeManager SetValue line_0 0", "CodeManager Intellibox wait 10", "frames 200");
            Assert.Equal(CodeBlockCommand.BasicOperationTypes.Wait, Commands[1].BasicOperationType);
            var saved = JObject.Parse(File.ReadAllText(editor.InFolder("startup.codeblock")));
            Assert.Equal(7, ((JArray)saved["Commands"]).Count);
            // a click on a line takes the focus from the Intellibox field, so Ctrl+C copies that line
            editor.Run("CodeManager SetValue line_1 1", "key C ctrl");
            Assert.Equal(CodeBlockCommand.BasicOperationTypes.Wait, Assert.Single(JsonConvert.DeserializeObject<List<CodeBlockCommand>>(GUIUtility.systemCopyBuffer)).BasicOperationType);

            // the new command list filters by the labels shown; Up with one row shown keeps it
            Assert.Contains("Audio: Audio: Commands that affect sound and music", editor.Run("CodeManager DoAction addcommand", "type sound and music"));
            Assert.DoesNotContain("Exception", editor.Run("key UpArrow"));
            Assert.Equal("Audio", LookupManager.Instance.LastSelectedValue);
            editor.Run("key Escape");

            // typed commands: an animation for the player, and a bare ELSE IF
            File.WriteAllText(editor.InFolder("walk.animstrip"), "{ \"Frames\": [] }");
            // RefreshData loads the new walk animation so that "player walk" can name it. The
            // ElseIf lands at index 2, after the Player command, so the second Intellibox insert
            // follows the line the first one added.
            Assert.DoesNotContain("Exception", editor.Run("Manager RefreshData", "CodeManager SetValue line_0 0", "CodeManager Intellibox player walk", "CodeManager Intellibox elseif"));
            Assert.Equal(CodeBlockCommand.Categories.Player, Commands[1].Category);
            Assert.Equal("walk", Commands[1].Animation);
            Assert.Equal(CodeBlockCommand.ConditionalOperationTypes.ElseIf, Commands[2].ConditionType);
        }
    }

    [Fact]
    public void TheAdvancedConditionAddsAndRemovesAnAndTerm()
    {
        // Two commands: a one-term condition score > 3 at index 0 and its EndCondition.
        using (var editor = Open("{ \"Category\": \"Conditional\", \"ConditionType\": \"Condition\", \"Conditions\": [ { \"LeftSide\": \"score\", \"Comparison\": \"GreaterThan\", \"RightSide\": \"3\" } ] },"
            + "{ \"Category\": \"Conditional\", \"ConditionType\": \"EndCondition\" }"))
        {
            var dialog = AdvancedConditionManager.Instance;
            // Setting the first row's ComparisonNext to And adds a second row, index 1, which the
            // next three lines fill with lives == 0.
            editor.Run("CodeManager SetValue selectedcodeblock startup", "CodeManager DoAction advancedcondition",
                "AdvancedConditionManager SetValue comparisonnext_0 And", "AdvancedConditionManager SetValue leftside_1 lives",
                "AdvancedConditionManager SetValue comparison_1 Equals", "AdvancedConditionManager SetValue rightside_1 0");
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal(2, dialog.ConditionListRoot.childCount);
            // GetValue prints the value behind a two-character prefix, which Substring(2) drops
            // after trimming.
            Assert.Equal("Equals", editor.Run("AdvancedConditionManager GetValue comparison_1").Trim().Substring(2));
            Assert.Contains("score > 3 AND lives == 0", CodeManager.Instance.CommandListRoot.GetComponentsInChildren<CommandTemplate>()[0].Text.text);

            // Closing the dialog and letting 200 frames pass writes the code block, whose terms
            // then carry And on the first and End on the last.
            editor.Run("AdvancedConditionManager DoAction close", "frames 200");
            Assert.False(dialog.gameObject.activeSelf);
            var conditions = JObject.Parse(File.ReadAllText(editor.InFolder("startup.codeblock")))["Commands"][0]["Conditions"];
            Assert.Equal(new[] { "And", "End" }, conditions.Select(c => (string)c["ComparisonNext"]));
            Assert.Equal("lives", (string)conditions[1]["LeftSide"]);

            // Reopening the dialog and setting the first row back to End drops the second row, so
            // FilteredConditions returns one term.
            editor.Run("CodeManager DoAction advancedcondition", "AdvancedConditionManager SetValue comparisonnext_0 End");
            Assert.Equal(1, dialog.ConditionListRoot.childCount);
            Assert.Single(Commands[0].FilteredConditions());
        }
    }
}
