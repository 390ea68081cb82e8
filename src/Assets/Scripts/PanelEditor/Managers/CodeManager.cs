/*
 * Drives a code-block editor panel. It lists the code blocks held by the shared Manager, shows the
 * commands of the selected block as a pool of row objects, and reads and writes command fields
 * through string parameters. Selection is a set of line indices, and SelectedLineID derives one
 * current line from it. Most field edits go through UpdateAll, so they apply to every selected
 * line at once. After a change to the command list the code marks the block dirty and reassigns
 * SelectedCodeBlockID to itself, which grows the row pool, renumbers and re-indents rows and
 * rebuilds the layout. Update turns keyboard commands into navigation, undo, redo and JSON
 * clipboard operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Generic;
using Newtonsoft.Json;
using Scorpion.Entities;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Scorpion.Entities.CodeBlockCommand;

/// <summary>
/// Singleton manager for the code-block editor. It also implements IConditionalViewModel, and
/// DoAction passes this instance to AdvancedConditionManager.Open together with the selected
/// command.
/// </summary>
public class CodeManager : ManagerBase<CodeManager>, IConditionalViewModel
{
    public Scrollbar Scrollbar;
    public Transform EmptyCommand;

    /// <summary>
    /// Text field for typing a new command. Intellibox clears it, inserts the command and focuses
    /// it again, so several commands can be typed one after another.
    /// </summary>
    public TMP_InputField IntelliboxField;

    /// <summary>
    /// Zero-based indices into the selected block's command list. It can hold 0 even when the block
    /// has no commands, so readers such as SelectedCommand check the range before they index.
    /// </summary>
    public HashSet<int> SelectedLines = new HashSet<int>();

    /// <summary>
    /// this is the pool that holds Binder_SingleSelector objects for codeblocks
    /// </summary>
    public Pool<Binder_SingleSelector> codeblockPool = new Pool<Binder_SingleSelector>();

    /// <summary>
    /// Parent of the code block list entries that ResetView requests from codeblockPool.
    /// </summary>
    [Header("CodeBlock List")]
    public Transform CodeBlockListRoot;

    /// <summary>
    /// Parent for command rows. RefreshCommandObjects numbers the rows in their sibling order under
    /// this transform.
    /// </summary>
    [Header("CommandList")]
    public Transform CommandListRoot;
    /// <summary>
    /// Row objects for the command list, one per command index. Rows are created only in the
    /// SelectedCodeBlockID setter and are never removed; RefreshCommandObjects hides the surplus
    /// ones instead.
    /// </summary>
    private List<CommandTemplate> _commandPool = new List<CommandTemplate>();

    [Header("Auto Popups")]
    public Binder_DropDownList PopupListGoto;
    /// <summary>
    /// AddCommand opens this right after a SetVariable line is added.
    /// </summary>
    public Binder_DropDownList PopupListVariable;

    /// <summary>
    /// Prefab cloned for each new row in _commandPool.
    /// </summary>
    public CommandTemplate CommandTemplate;

    /// <summary>
    /// Backing field for SelectedCodeBlockID. The filter branch of SetValue writes it directly,
    /// which drops the selection without running the setter's refresh.
    /// </summary>
    private string _selectedCodeBlockID;

    /// <summary>
    /// this is the current codeblock filter
    /// </summary>
    private string Filter;

    /// <summary>
    /// Filled on the first call to RefreshGrids. Inactive children are included, so groups that
    /// become active later are toggled as well.
    /// </summary>
    private VerticalLayoutGroup[] ForceResetLayoutGroups;

    public void Awake()
    {
        // Binds the code block list pool to the shared list template and to CodeBlockListRoot,
        // which ResetView then fills.
        codeblockPool.Initialise(Singleton<Manager>.Instance.GenericListTemplate, CodeBlockListRoot);
    }



    /// <summary>
    /// Selects the block first, which refreshes the rows, and only then clears the line selection
    /// before the base Open runs. Calling it with no id opens the panel with no block selected.
    /// </summary>
    internal void Open(string id = null)
    {
        SelectedCodeBlockID = id;
        SelectedLines.Clear();
        base.Open();
    }

    /// <summary>
    /// Assigning this, even to its current value, is the refresh step used throughout the class. It
    /// makes sure a row exists for every command, renumbers and re-indents the rows, and forces the
    /// layout groups to rebuild. Example: a block with 12 commands and 8 existing rows gets 4 new
    /// rows parented under CommandListRoot.
    /// </summary>
    public string SelectedCodeBlockID
    {
        get { return _selectedCodeBlockID; }
        set
        {
            _selectedCodeBlockID = value;
            if (SelectedCodeBlock != null)
            {
                // Rows are only added here. When the block has fewer commands than there are rows,
                // RefreshCommandObjects hides the extra ones.
                for (int i = 0; i < SelectedCodeBlock.Data.Commands.Count; i++)
                {
                    if (_commandPool.Count <= i)
                    {
                        var newCommand = Instantiate(CommandTemplate);
                        newCommand.transform.SetParent(CommandListRoot, false);
                        _commandPool.Add(newCommand);
                    }
                }
                RefreshCommandObjects(_commandPool);
            }
            else
            {
                // When no block is found (a null id, or an id missing from the dictionary), only
                // the bound UI is refreshed and the existing rows keep their state.
                RefreshUI();
            }

            // Runs in both branches, so the layout matches whatever rows are now visible.
            RefreshGrids();
        }
    }

    /// <summary>
    /// Marks the block dirty and redraws rows and bindings after its commands were changed
    /// elsewhere. Unlike the SelectedCodeBlockID setter, it adds no rows to the pool. It reads
    /// SelectedCodeBlock directly, so a block must be selected.
    /// </summary>
    public void OnExternalChange()
    {
        SelectedCodeBlock.IsDirty = true;
        RefreshUI();
        RefreshCommandObjects(_commandPool);
    }

    public CodeBlockCommand SelectedCommand
    {
        // Returns null when no block is selected or when the index falls outside the list. One
        // such case is an empty block, where SelectedLineID is still 0.
        get { return SelectedCodeBlock == null || SelectedLineID < 0 || SelectedLineID >= SelectedCodeBlock.Data.Commands.Count ? null : SelectedCodeBlock.Data.Commands[SelectedLineID]; }
    }

    public int SelectedLineID
    {
        // The current line is the highest selected index, or 0 when nothing is selected. For the
        // selection {2, 5, 7} it is 7.
        get { return SelectedLines.Count > 0 ? SelectedLines.Max() : 0; }
        // Replaces the whole selection with one line and wraps out-of-range values. With 5
        // commands, 5 becomes 0 and -1 becomes 4, which gives the up and down keys in Update their
        // wrap-around. With 0 commands, any value of 0 or more becomes 0. Does nothing when no
        // block is selected.
        set
        {
            if (SelectedCodeBlock == null)
            {
                return;
            }
            if (value >= SelectedCodeBlock.Data.Commands.Count)
            {
                value = 0;
            }
            else if (value < 0)
            {
                value = SelectedCodeBlock.Data.Commands.Count - 1;
            }
            SelectedLines.Clear();
            SelectedLines.Add(value);
        }
    }

    /// <summary>
    /// Activates one row per command, hides the rest, and numbers and indents the active rows. Rows
    /// are taken in on-screen sibling order rather than pool order, so after a drag reorder the top
    /// row still gets ID 0. The sorted list is a local copy, and _commandPool keeps its own order.
    /// </summary>
    private void RefreshCommandObjects(List<CommandTemplate> commandTemplates)
    {
        int displayOffset = 0;
        int id = -1;
        commandTemplates = commandTemplates.OrderBy(p => p.transform.GetSiblingIndex()).ToList();
        foreach (var template in commandTemplates)
        {
            id++;
            if (id < SelectedCodeBlock.Data.Commands.Count)
            {
                if (!template.gameObject.activeSelf)
                {
                    template.gameObject.SetActive(true);
                }
            }
            else
            {
                if (template.gameObject.activeSelf)
                {
                    template.gameObject.SetActive(false);
                }
                continue;
            }
            
            // The row's index is set before RefreshDetails redraws it.
            template.ID = id;
            // displayOffset is the running indent. A command with DecreaseOffset lowers it before
            // its own row is drawn, and one with IncreaseOffset raises it after, so only the lines
            // that follow are indented. Example: an opening line, a plain line and a closing line
            // are drawn at offsets 0, 1 and 0.
            if (template.gameObject.activeSelf)
            {
                if (template.Command.DecreaseOffset)
                {
                    displayOffset--;
                }
                template.RefreshDetails(displayOffset);
                if (template.Command.IncreaseOffset)
                {
                    displayOffset++;
                }
            }
        }
        RefreshUI();
    }

    public void Update()
    {
        // Keyboard commands are polled each frame, but only while a block is selected.
        if (SelectedCodeBlock != null)
        {
            // Functions.PressedCommand reports which editor command was pressed this frame; the
            // switch handles each case.
            var action = Functions.PressedCommand();
            switch (action)
            {
                case Functions.PressedCommandTypes.GoUp:
                    SelectedLineID--;
                    RefreshUI();
                    break;
                case Functions.PressedCommandTypes.GoDown:
                    SelectedLineID++;
                    RefreshUI();
                    break;
                case Functions.PressedCommandTypes.SelectAll:
                    // Adds every index to the current selection. The set ignores indices that are
                    // already present.
                    for (int i = 0; i < SelectedCodeBlock.Data.Commands.Count; i++)
                    {
                        SelectedLines.Add(i);
                    }
                    RefreshUI();
                    break;
                // After undo the list may be shorter, so selected indices past its end are dropped
                // before anything indexes with them. Reassigning the ID then rebuilds the rows.
                case Functions.PressedCommandTypes.Undo:
                    SelectedCodeBlock.PopFromUndoBuffer();
                    SelectedLines.RemoveWhere(i => i >= SelectedCodeBlock.Data.Commands.Count);
                    SelectedCodeBlockID = SelectedCodeBlockID;
                    break;
                case Functions.PressedCommandTypes.Redo:
                    // Redo restores commands from the block's redo buffer and rebuilds the rows
                    // the same way.
                    SelectedCodeBlock.PopFromRedoBuffer();
                    SelectedCodeBlockID = SelectedCodeBlockID;
                    break;
                case Functions.PressedCommandTypes.Copy:
                    // Copy and cut do nothing on an empty block.
                    if (SelectedCodeBlock.Data.Commands.Count > 0)
                    {
                        CopyToClipboard();
                    }
                    break;
                case Functions.PressedCommandTypes.Cut:
                    if (SelectedCodeBlock.Data.Commands.Count > 0)
                    {
                        // Copies first, so the clipboard holds the lines before
                        // DeleteSelectedCommand removes them.
                        CopyToClipboard();
                        DeleteSelectedCommand();
                    }
                    break;
                case Functions.PressedCommandTypes.Paste:
                    List<CodeBlockCommand> clipboard;
                    try
                    {
                        // The system clipboard is read as a JSON list of commands. Text that fails
                        // to parse ends this frame's handling without any change.
                        clipboard = JsonConvert.DeserializeObject<List<CodeBlockCommand>>(GUIUtility.systemCopyBuffer);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    
                    if (clipboard != null)
                    {
                        clipboard.Reverse();
                        // The anchor line and the count are read once before any insertion, so the
                        // insertion point does not move as the list grows.
                        var selectedLineID = SelectedLineID;
                        var codeCount = SelectedCodeBlock.Data.Commands.Count;
                        foreach (var clip in clipboard)
                        {
                            if (codeCount == 0)
                            {
                                SelectedCodeBlock.Data.Commands.Insert(0,clip);
                            }
                            else
                            {
                                SelectedCodeBlock.Data.Commands.Insert(selectedLineID + 1, clip);
                            }
                        }
                        // The new selection is the pasted commands, found by their positions in
                        // the list after insertion.
                        SelectedLines.Clear();
                        foreach (var clip in clipboard)
                        {
                            SelectedLines.Add(SelectedCodeBlock.Data.Commands.IndexOf(clip));   
                        }
                        
                        
                        // The block is marked dirty before the ID is reassigned, and that
                        // reassignment adds rows for the pasted commands.
                        SelectedCodeBlock.IsDirty = true;
                        SelectedCodeBlockID = SelectedCodeBlockID;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    private void CopyToClipboard()
    {
        List<CodeBlockCommand> newList = new List<CodeBlockCommand>();
        // Selected lines are taken in ascending index order, whatever order they were selected in,
        // so a paste keeps the code order.
        foreach (var i in SelectedLines.OrderBy(p => p))
        {
            newList.Add(SelectedCodeBlock.Data.Commands[i]);   
        }
        // Stored as JSON text, the same format that the Paste case in Update reads back.
        GUIUtility.systemCopyBuffer = newList.ToJSON();


    }

    /// <summary>
    /// Forces a full layout rebuild. The canvases are updated, each cached vertical layout group is
    /// switched off and on, and the canvases are updated again, so the new sizes apply within this
    /// frame.
    /// </summary>
    private void RefreshGrids()
    {
        Canvas.ForceUpdateCanvases();
        if (ForceResetLayoutGroups == null)
        {
            ForceResetLayoutGroups = transform.GetComponentsInChildren<VerticalLayoutGroup>(true);
        }
        foreach (var item in ForceResetLayoutGroups)
        {
            item.enabled = false;
            item.enabled = true;
        }
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Moves a command to newIndex after a drag. newIndex counts positions in the list after the
    /// removal: moving X in A, X, B, C, D to newIndex 3 gives A, B, C, X, D. The moved line becomes
    /// the only selection.
    /// </summary>
    internal void OnReorderedCode(CodeBlockCommand command, int newIndex)
    {
        SelectedCodeBlock.Data.Commands.Remove(command);
        SelectedCodeBlock.Data.Commands.Insert(newIndex, command);
        RefreshCommandObjects(_commandPool);
        SelectedLineID = newIndex;
        SelectedCodeBlock.IsDirty = true;

        RefreshUI();
    }

    public CodeBlockContainer SelectedCodeBlock
    {
        get
        {
            // Looked up in the Manager's dictionary on every access. It is null whenever the
            // stored id is null or has no entry, for example after DoAction's delete clears it.
            if (_selectedCodeBlockID == null)
            {
                return null;
            }
            Singleton<Manager>.Instance.CodeBlockDictionary.TryGetValue(_selectedCodeBlockID, out CodeBlockContainer codeBlock);
            return codeBlock;
        }
    }

    public override void ResetView()
    {
        // Orders blocks by StandardLibrarySortLast and then by ID. Standard library blocks are
        // left out entirely while the project's SafetyRails is on, and only blocks that match
        // Filter get an entry.
        foreach (var p in Singleton<Manager>.Instance.CodeBlockDictionary.Values.OrderBy(p => p.StandardLibrarySortLast).ThenBy(p=>p.ID))
        {
            if (p.IsStandardLibrary && Singleton<Manager>.Instance.ProjectBase.Data.SafetyRails)
            {
                continue;
            }
            if (p.MatchesFilter(Filter))
            {
                var newBox = codeblockPool.RequestFromPool();
                // Every entry gets this same ID, the name that GetValue and SetValue handle
                // case-insensitively as 'selectedcodeblock'. Value carries the block's own ID.
                newBox.ID = "SelectedCodeBlock";
                // Standard library blocks are shown in italics.
                newBox.Text.fontStyle = p.IsStandardLibrary ? FontStyles.Italic : FontStyles.Normal;
                newBox.Value = p.ID;
            }
        }

        // Called after the last request, which closes this pass over the pool.
        codeblockPool.ClosePool();
        // Reassigning the ID refreshes the command rows for the current selection. After a filter
        // change that selection is null.
        SelectedCodeBlockID = SelectedCodeBlockID;

    }

    /// <summary>
    /// Answers bound UI parameters as strings, matched case-insensitively. Block-level parameters
    /// are answered first. Every parameter after that needs a selected command and returns an empty
    /// string when there is none.
    /// </summary>
    public override string GetValue(string parameter)
    {
        if (parameter.ToLowerInvariant().StartsWith("line_"))
        {
            // 'line_N' reports N when line N is selected and '-1' otherwise; for example, 'line_4'
            // gives '4' or '-1'. The suffix is read with int.Parse.
            var line = int.Parse(parameter.Substring(5));
            return SelectedLines.Contains(line) ? line.ToString() : "-1";
        }
        if (parameter.ToLowerInvariant().StartsWith("button_"))
        {
            // Button numbers in parameters are one-based, so 'button_1' asks for name 0.
            return CodeBlockCommand.GetNameForButton(Functions.ToInt(parameter.Substring(7)) - 1);
        }
        switch (parameter.ToLowerInvariant())
        {
            case "filter":
                return Filter;
            case "selectedcodeblock":
                return SelectedCodeBlockID;
            case "caneditcodeblock":
                // Boolean results use bool.ToString, so bindings receive 'True' or 'False'.
                return (SelectedCodeBlock != null).ToString();
            case "hascommands":
                return (SelectedCodeBlock != null && SelectedCodeBlock.Data.Commands.Count > 0).ToString();
        }
        // The fields below describe one command: the current line, which is the highest selected
        // index.
        if (SelectedCommand == null)
        {
            return "";
        }
        // 'attack_N' and 'jump_N' both read button N-1 through the same GetButton call.
        if (parameter.ToLowerInvariant().StartsWith("attack_"))
        {
            var id = Functions.ToInt(parameter.Substring(7)) - 1;
            return SelectedCommand.GetButton(id).ToString();
        }
        if (parameter.ToLowerInvariant().StartsWith("jump_"))
        {
            var id = Functions.ToInt(parameter.Substring(5)) - 1;
            return SelectedCommand.GetButton(id).ToString();
        }
        switch (parameter.ToLowerInvariant())
        {
            case "xaxis":
                return SelectedCommand.UseXAxis.ToString();
            case "yaxis":
                return SelectedCommand.UseYAxis.ToString();
            case "autoflip":
                return SelectedCommand.AutoFlip.ToString();
            case "platform":
                return SelectedCommand.Platform;
            case "commandpanelslot":
                return SelectedCommand.PanelSlot.ToString();
            case "commandvariableexpansion":
                return SelectedCommand.VariableExpansionMode.ToString();
            case "commandiscenter":
                return SelectedCommand.IsCenter.ToString();
            case "commandloopanimation":
                return SelectedCommand.LoopAnimation.ToString();
            case "commandsnapcamera":
                return SelectedCommand.SnapCamera.ToString();
            case "commandshootdir":
                return SelectedCommand.ShootDirType.ToString();
            case "commandplayerid":
                return SelectedCommand.PlayerId.ToString();
            case "commandbreakpoint":
                return SelectedCommand.Breakpoint.ToString();
            case "commanddisabled":
                return SelectedCommand.Disabled.ToString();
            case "commanddecay":
                return SelectedCommand.Decay.ToString();
            case "commandcamerawarp":
                return SelectedCommand.CameraWarp.ToString();
            case "commandcamerawarpfast":
                return SelectedCommand.CameraWarpFast.ToString();
            case "commandresetmovement":
                return SelectedCommand.ResetMovement.ToString();
            case "commandresetanimations":
                return SelectedCommand.ResetAnimations.ToString();
            case "commandcategory":
                return SelectedCommand.Category.ToString();
            case "commandcomment":
                return SelectedCommand.Comment;
            case "commandgoto":
                return SelectedCommand.Goto;
            case "commandsetasnew":
                return SelectedCommand.SetAsNew.ToString();
            case "commandcoretype":
                return SelectedCommand.CoreType.ToString();
            case "commandvariable":
                return SelectedCommand.Variable;
            case "commandpadding":
                return SelectedCommand.Padding.ToString();
            case "commandexpression":
                return SelectedCommand.Expression;
            case "commandscreentop":
                return SelectedCommand.ScreenTop;
            case "commandmaxcamerafollow":
                return SelectedCommand.MaxCameraFollow;
            case "commandsmoothing":
                return SelectedCommand.Smoothing.ToString();
            case "commandspeakdelay":
                return SelectedCommand.SpeakDelay.ToString();
            case "commandlabel":
                return SelectedCommand.Label;
            case "commandcontrolmode":
                return SelectedCommand.ControlMode.ToString();
            case "commandframes":
                return SelectedCommand.Frames.ToString();
            case "commandlookdir":
                return SelectedCommand.LookDirection.ToString();
            case "commandpushxpixels":
                return SelectedCommand.PushXPixels;
            case "commandpushypixels":
                return SelectedCommand.PushYPixels;
            case "commanddice":
                return SelectedCommand.DiceSides.ToString();
            case "commanddiceminside":
                return SelectedCommand.DiceMinSide.ToString();
            case "commandleftside":
                // The condition fields read, and SetValue writes, only the first entry of
                // FilteredConditions.
                return SelectedCommand.FilteredConditions()[0].LeftSide;
            case "commandcomparison":
                return SelectedCommand.FilteredConditions()[0].Comparison.ToString();
            case "commandrightside":
                return SelectedCommand.FilteredConditions()[0].RightSide;
            case "commandwaitfire":
                return SelectedCommand.WaitForFireHit.ToString();
            case "commandpanel":
                return SelectedCommand.Panel.ToString();
            case "commandyres":
                return SelectedCommand.YRes;
            // AGASScan2 is tri-state. When it is null, both checkbox parameters are False, so
            // neither box is ticked.
            case "commandsscan2enabled":
                return (SelectedCommand.AGASScan2 == true).ToString();
            case "commandsscan2disabled":
                return (SelectedCommand.AGASScan2 == false).ToString();
            case "commandcolumnscrollenabled":
                return (SelectedCommand.VerticalColumnScroll == true).ToString();
            case "commandcolumnscrolldisabled":
                return (SelectedCommand.VerticalColumnScroll == false).ToString();
            // FrameWait is stored as a string. '2' ticks the 25hz box, '1' ticks the 50hz box, and
            // any other value ticks neither.
            case "command25hz":
                return (SelectedCommand.FrameWait == "2").ToString();
            case "command50hz":
                return (SelectedCommand.FrameWait == "1").ToString();
            case "commandcameraleft":
                return SelectedCommand.CameraFollowLeft.ToString();
            case "commandcameraright":
                return SelectedCommand.CameraFollowRight.ToString();
            case "commandcameraup":
                return SelectedCommand.CameraFollowUp.ToString();
            case "commandcameradown":
                return SelectedCommand.CameraFollowDown.ToString();
            case "commandcamerainterpolatecamera":
                return SelectedCommand.CameraFollowInterpolateCamera.ToString();
            case "commandcamerainterpolatesprites":
                return SelectedCommand.CameraFollowInterpolateSprites.ToString();
            case "left":
                return SelectedCommand.CameraBox.Left.ToString();
            case "right":
                return SelectedCommand.CameraBox.Right.ToString();
            case "up":
                return SelectedCommand.CameraBox.Up.ToString();
            case "down":
                return SelectedCommand.CameraBox.Down.ToString();
            case "lookleft":
                return SelectedCommand.LookAhead.Left.ToString();
            case "lookright":
                return SelectedCommand.LookAhead.Right.ToString();
            case "lookup":
                return SelectedCommand.LookAhead.Up.ToString();
            case "lookdown":
                return SelectedCommand.LookAhead.Down.ToString();
            case "commandcamerax":
                return SelectedCommand.CameraX;
            case "commandcameray":
                return SelectedCommand.CameraY;
            case "commandindex":
                return SelectedCommand.Index.ToString();
            case "commandcolorindex":
                return SelectedCommand.ColorIndex.ToString();
            case "commandcolor":
                // The colour goes out as the string from To24BitString and comes back through
                // ToColor in SetValue.
                return Functions_Drawing.To24BitString(SelectedCommand.Color);
            case "commandsound":
                return SelectedCommand.SuggestedSound;
            case "commandmusic":
                return SelectedCommand.SuggestedMusic;
            case "commandmusicpos":
                return SelectedCommand.MusicPos;
            case "commandvolume":
                return SelectedCommand.Volume;
            case "commandlevel":
                return SelectedCommand.Level;
            case "commandbackground":
                // The background is read for the active Manager.Compiler, and SetValue writes it
                // for the same one.
                return SelectedCommand.GetBackgroundForCompiler(Manager.Compiler);
            case "commandblock":
                return SelectedCommand.NewBlock;
            case "commandxposition":
                return SelectedCommand.XPosition;
            case "commandzposition":
                return SelectedCommand.ZPosition;
            case "commandwidth":
                return SelectedCommand.Width;
            case "commandheight":
                return SelectedCommand.Height;
            case "mathx":
                return SelectedCommand.MathX;
            case "mathy":
                return SelectedCommand.MathY;
            case "commandyposition":
                return SelectedCommand.YPosition;
            case "commandactortype":
                return SelectedCommand.ActorType;
            case "actorclass2":
                return SelectedCommand.ActorClass2.ToString();
            case "commandteleport":
                return SelectedCommand.TeleportName;
            case "commandanimation":
                return SelectedCommand.Animation;
            case "xfloat":
                return SelectedCommand.XFloat;
            case "yfloat":
                return SelectedCommand.YFloat;
            case "autofire":
                return SelectedCommand.AutoFire.ToString();
            case "commandfrom":
                return SelectedCommand.From;
            case "commandto":
                return SelectedCommand.To;
            case "commandstep":
                return SelectedCommand.Step;
            case "strafe":
                return SelectedCommand.LockDirection.ToString();
            case "jumponhold":
                return SelectedCommand.JumpOnHold.ToString();
            case "jumptodropdown":
                return SelectedCommand.JumpToDropDown.ToString();
            case "noairdeceleration":
                return SelectedCommand.NoAirDeceleration.ToString();
            case "jumpheightcontrol":
                // The UI shows the positive flag, so the stored NoJumpHeightControl is inverted
                // here and again in SetValue.
                return (!SelectedCommand.NoJumpHeightControl).ToString();
            case "tileproperty":
                return SelectedCommand.TileProperty.ToString();
            case "paneltop":
                return SelectedCommand.PanelTop;
            case "panelbottom":
                return SelectedCommand.PanelBottom;
            case "panelspecial":
                return SelectedCommand.PanelSpecial;
            case "commandtype":
                // Which enum names the command's type depends on its category. Player, Actor,
                // Projectile and New share ActorOperationType. SetCommandType writes these same
                // fields.
                switch (SelectedCommand.Category)
                {
                    case Categories.Player:
                    case Categories.Actor:
                    case Categories.Projectile:
                    case Categories.New:
                        return SelectedCommand.ActorOperationType.ToString();
                    case Categories.Audio:
                        return SelectedCommand.AudioOperationType.ToString();
                    case Categories.Base:
                        return SelectedCommand.BasicOperationType.ToString();
                    case Categories.Conditional:
                        return SelectedCommand.ConditionType.ToString();
                    case Categories.Dialogue:
                        return SelectedCommand.DialogueOperationType.ToString();
                    case Categories.Palette:
                        return SelectedCommand.PaletteOperationType.ToString();
                    case Categories.Display:
                        return SelectedCommand.DisplayOperationType.ToString();
                    case Categories.Level:
                        return SelectedCommand.LevelOperationType.ToString();
                    case Categories.Data:
                        return SelectedCommand.DataOperationType.ToString();
                    case Categories.Controls:
                        return SelectedCommand.ControlOperationType.ToString();
                    case Categories.Maths:
                        return SelectedCommand.MathsOperationType.ToString();
                    case Categories.Variable:
                        return SelectedCommand.VariableType.ToString();
                    default:
                        // A category with no type field logs a warning and shows as empty.
                        Debug.LogWarning("unknown parameter " + parameter);
                        return "";
                }
            case "commandparallaxx":
                return SelectedCommand.ParallaxX;
            case "commandparallaxy":
                return SelectedCommand.ParallaxY;

        }
        // Anything not matched above is passed to the command itself, with an empty default.
        return SelectedCommand.GetValue(parameter, "");
    }

    public void Intellibox(string desiredCommand)
    {
        IntelliboxField.text = "";
        if (SelectedCodeBlock == null || desiredCommand.IsNullOrWhiteSpace())
        {
            return;
        }
        if (SelectedCodeBlock.Data.Commands.Count > 0)
        {
            SelectedCodeBlock.Data.Commands.Insert(SelectedLineID + 1, new CodeBlockCommand(desiredCommand));
            SelectedLineID++;
        }
        else
        {
            SelectedCodeBlock.Data.Commands.Add(new CodeBlockCommand(desiredCommand));
            SelectedLineID = 0;
        }
        SelectedCodeBlock.IsDirty = true;
        SelectedCodeBlockID = SelectedCodeBlockID;
        RefreshUI();
        // Focus returns to the field so the next command can be typed straight away.
        IntelliboxField.ActivateInputField();
    }

    /// <summary>
    /// Writes a bound UI parameter. The value is trimmed first, and a null value stays null.
    /// Filter, block and line parameters return early. Command parameters go through UpdateAll to
    /// every selected line, after which FinishedUpdatingCode rebuilds the rows and the base
    /// SetValue runs.
    /// </summary>
    public override void SetValue(string parameter, string value)
    {
        value = value?.Trim();
        switch (parameter.ToLowerInvariant())
        {
            case "filter":
                // The id is cleared through the field, so the reassignment inside ResetView
                // refreshes with no block rather than the old one.
                _selectedCodeBlockID = null;
                Filter = value;
                ResetView();
                return;
            case "selectedcodeblock":
                SelectedLines.Clear();
                SelectedLines.Add(0);
                EventSystem.current.SetSelectedGameObject(null);
                SelectedCodeBlockID = value;
                return;
        }
        if (parameter.StartsWith("line_"))
        {
            // Here the line number comes from the value, not from the parameter suffix as in
            // GetValue.
            var line = int.Parse(value);
            // Shift selects the range between the current line and the clicked one, inclusive.
            // Example: with {2} selected, shift-clicking 5 gives {2, 3, 4, 5}. With {2, 7} the
            // range starts from 7, the highest index, so clicking 5 gives {5, 6, 7}.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                
                var minLine = Mathf.Min(line, SelectedLineID);
                var maxLine = Mathf.Max(line, SelectedLineID);
                SelectedLines.Clear();
                for (int i = minLine; i <= maxLine; i++)
                {
                    SelectedLines.Add(i);
                }
                
            }
            else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                // Control toggles only the clicked line and leaves the rest of the selection as it
                // is.
                if (SelectedLines.Contains(line))
                {
                    SelectedLines.Remove(line);
                }
                else
                {
                    SelectedLines.Add(line);
                }
            }
            else
            {
                // A plain click replaces the selection with one line, which the setter wraps into
                // range.
                SelectedLineID = line;    
            }
            RefreshUI();
            return;
        }
        
        
        // Command edits need the current line to be within the list. The edit itself still goes to
        // every selected line.
        if (SelectedCommand == null)
        {
            return;
        }

        // 'attack_N' and 'jump_N' set button N-1 on every selected line. These parameters then
        // reach the switch below as well, fall into its default branch, and are also passed to
        // each command's SetValue.
        if (parameter.ToLowerInvariant().StartsWith("attack_"))
        {
            UpdateAll(p => p.SetAttack(Functions.ToInt(parameter.Substring(7)) - 1, Functions.ToBool(value)));
        }
        if (parameter.ToLowerInvariant().StartsWith("jump_"))
        {
            UpdateAll(p => p.SetJump(Functions.ToInt(parameter.Substring(5)) - 1, Functions.ToBool(value)));
        }
        switch (parameter.ToLowerInvariant())
        {
            case "xaxis":
                UpdateAll(p => p.UseXAxis = Functions.ToBool(value));
                break;
            case "yaxis":
                UpdateAll(p => p.UseYAxis = Functions.ToBool(value));
                break;
            case "autoflip":
                UpdateAll(p => p.AutoFlip = Functions.ToBool(value));
                break;

            case "commandpanelslot":
                UpdateAll(p => p.PanelSlot = Functions.ToEnum<PanelSlot>(value));
                break;
            case "platform":
                UpdateAll(p => p.Platform = value);
                break;
            case "commanddisabled":
                UpdateAll(p => p.Disabled = Functions.ToBool(value));
                break;
            case "commandbreakpoint":
                UpdateAll(p => p.Breakpoint = Functions.ToBool(value));
                break;
            case "commandplayerid":
                UpdateAll(p => p.PlayerId = Functions.ToEnum<Players>(value));
                break;
            case "commanddecay":
                UpdateAll(p => p.Decay = Functions.ToBool(value));
                break;
            case "commandcamerawarp":
                UpdateAll(p => p.CameraWarp = Functions.ToBool(value));
                break;
            case "commandcamerawarpfast":
                UpdateAll(p => p.CameraWarpFast = Functions.ToBool(value));
                break;
            case "commandresetmovement":
                UpdateAll(p => p.ResetMovement = Functions.ToBool(value));
                break;
            case "commandresetanimations":
                UpdateAll(p => p.ResetAnimations = Functions.ToBool(value));
                break;
            case "commandcategory":
                UpdateAll(p => p.Category = Functions.ToEnum<CodeBlockCommand.Categories>(value));
                break;
            case "commandcoretype":
                UpdateAll(p => p.CoreType = Functions.ToEnum<CoreTypes>(value));
                break;
            case "commandcomment":
                UpdateAll(p => p.Comment = value);
                break;
            case "commandvariable":
                UpdateAll(p => p.Variable = value);
                break;
            case "commandexpression":
                UpdateAll(p => p.Expression = value);
                break;
            case "commandscreentop":
                UpdateAll(p => p.ScreenTop = value);
                break;
            case "commandmaxcamerafollow":
                UpdateAll(p => p.MaxCameraFollow = value);
                break;
            case "commandsmoothing":
                UpdateAll(p => p.Smoothing = Functions.ToEnum<Scorpion.Entities.Smoothing>(value));
                break;
            case "commandspeakdelay":
                UpdateAll(p => p.SpeakDelay = Functions.ToInt(value));
                break;
            case "commandlabel":
                UpdateAll(p => p.Label = value);
                break;
            case "commandcontrolmode":
                UpdateAll(p => p.ControlMode = Functions.ToEnum<ControlModes>(value));
                break;
            case "commandframes":
                UpdateAll(p => p.Frames = value);
                break;
            case "commandlookdir":
                UpdateAll(p => p.LookDirection = Functions.ToEnum<LookMoveDirs>(value));
                break;
            case "commandloopanimation":
                UpdateAll(p => p.LoopAnimation = Functions.ToBool(value));
                break;
            case "commandvariableexpansion":
                UpdateAll(p => p.VariableExpansionMode = Functions.ToEnum<ExpansionModes>(value));
                break;
            case "commandiscenter":
                UpdateAll(p => p.IsCenter = Functions.ToBool(value));
                break;
            case "commandsnapcamera":
                UpdateAll(p => p.SnapCamera = Functions.ToBool(value));
                break;
            case "commandshootdir":
                UpdateAll(p => p.ShootDirType = Functions.ToEnum<ShootDirTypes>(value));
                break;
            case "commandpushxpixels":
                UpdateAll(p => p.PushXPixels = value);
                break;
            case "commandpushypixels":
                UpdateAll(p => p.PushYPixels = value);
                break;
            case "commanddice":
                UpdateAll(p => p.DiceSides = value);
                break;
            case "commanddiceminside":
                UpdateAll(p => p.DiceMinSide = value);
                break;
            case "commandbasictype":
                UpdateAll(p => p.BasicOperationType = Functions.ToEnum<CodeBlockCommand.BasicOperationTypes>(value));
                break;
            case "commandcomparison":
                UpdateAll(p => p.FilteredConditions()[0].Comparison = Functions.ToEnum<Comparisons>(value));
                break;
            case "commandleftside":
                UpdateAll(p => p.FilteredConditions()[0].LeftSide = value);
                break;
            case "commandrightside":
                UpdateAll(p => p.FilteredConditions()[0].RightSide = value);
                break;
            case "commandwaitfire":
                UpdateAll(p => p.WaitForFireHit = Functions.ToBool(value));
                break;
            case "commandpanel":
                UpdateAll(p => p.Panel = value);
                break;
            case "commandgoto":
                UpdateAll(p => p.Goto = value);
                break;
            case "commandsetasnew":
                UpdateAll(p => p.SetAsNew = Functions.ToEnum<SetAsNewTypes>(value));
                break;
            case "commandyres":
                UpdateAll(p => p.YRes = value);
                break;
            case "commandsscan2enabled":
                // The two scan checkboxes share one nullable field. Ticking one sets it to true or
                // false, and unticking either sets it back to null.
                if (Functions.ToBool(value))
                {
                    UpdateAll(p => p.AGASScan2 = true);
                }
                else
                {
                    UpdateAll(p => p.AGASScan2 = null);
                }
                break;
            case "commandsscan2disabled":
                if (Functions.ToBool(value))
                {
                    UpdateAll(p => p.AGASScan2 = false);
                }
                else
                {
                    UpdateAll(p => p.AGASScan2 = null);
                }
                break;
            case "commandcolumnscrollenabled":
                if (Functions.ToBool(value))
                {
                    UpdateAll(p => p.VerticalColumnScroll = true);
                }
                else
                {
                    UpdateAll(p => p.VerticalColumnScroll = null);
                }
                break;
            case "commandcolumnscrolldisabled":
                if (Functions.ToBool(value))
                {
                    UpdateAll(p => p.VerticalColumnScroll = false);
                }
                else
                {
                    UpdateAll(p => p.VerticalColumnScroll = null);
                }
                break;
            case "command50hz":
                // Ticking 50hz stores '1' and ticking 25hz stores '2'. Unticking either one stores
                // '0'.
                if (Functions.ToBool(value))
                {
                    UpdateAll(p => p.FrameWait = "1");
                }
                else
                {
                    UpdateAll(p => p.FrameWait = "0");
                }
                break;
            case "command25hz":
                if (Functions.ToBool(value))
                {
                    UpdateAll(p => p.FrameWait = "2");
                }
                else
                {
                    UpdateAll(p => p.FrameWait = "0");
                }
                break;
            case "commandcameraleft":
                UpdateAll(p => p.CameraFollowLeft = Functions.ToBool(value));
                break;
            case "commandcameraright":
                UpdateAll(p => p.CameraFollowRight = Functions.ToBool(value));
                break;
            case "commandcameraup":
                UpdateAll(p => p.CameraFollowUp = Functions.ToBool(value));
                break;
            case "commandcameradown":
                UpdateAll(p => p.CameraFollowDown = Functions.ToBool(value));
                break;
            case "commandcamerainterpolatecamera":
                UpdateAll(p => p.CameraFollowInterpolateCamera = Functions.ToBool(value));
                break;
            case "commandcamerainterpolatesprites":
                UpdateAll(p => p.CameraFollowInterpolateSprites = Functions.ToBool(value));
                break;
            case "xfloat":
                UpdateAll(p => p.XFloat = value);
                break;
            case "yfloat":
                UpdateAll(p => p.YFloat = value);
                break;
            case "left":
                UpdateAll(p => p.CameraBox.Left = value);
                break;
            case "right":
                UpdateAll(p => p.CameraBox.Right = value);
                break;
            case "up":
                UpdateAll(p => p.CameraBox.Up = value);
                break;
            case "down":
                UpdateAll(p => p.CameraBox.Down = value);
                break;
            case "lookleft":
                UpdateAll(p => p.LookAhead.Left = value);
                break;
            case "lookright":
                UpdateAll(p => p.LookAhead.Right = value);
                break;
            case "lookup":
                UpdateAll(p => p.LookAhead.Up = value);
                break;
            case "lookdown":
                UpdateAll(p => p.LookAhead.Down = value);
                break;

            case "paneltop":
                UpdateAll(p => p.PanelTop = value);
                break;
            case "panelbottom":
                UpdateAll(p => p.PanelBottom = value);
                break;
            case "panelspecial":
                UpdateAll(p => p.PanelSpecial = value);
                break;
            case "commandcamerax":
                UpdateAll(p => p.CameraX = value);
                break;
            case "commandcameray":
                UpdateAll(p => p.CameraY = value);
                break;
            case "commandindex":
                UpdateAll(p => p.Index = value);
                break;
            case "commandcolorindex":
                UpdateAll(p => p.ColorIndex = value);
                break;
            case "commandcolor":
                // Parsed from the same string form that GetValue produces with To24BitString.
                UpdateAll(p => p.Color = Functions_Drawing.ToColor(value));
                break;
            case "commandpadding":
                UpdateAll(p => p.Padding = Functions.ToInt(value));
                break;
            case "commandsound":
                UpdateAll(p => p.SuggestedSound = value);
                break;
            case "commandmusic":
                UpdateAll(p => p.SuggestedMusic = value);
                break;
            case "commandmusicpos":
                UpdateAll(p => p.MusicPos = value);
                break;
            case "commandvolume":
                UpdateAll(p => p.Volume = value);
                break;
            case "commandlevel":
                UpdateAll(p => p.Level = value);
                break;
            case "commandbackground":
                UpdateAll(p => p.SetBackgroundForCompiler(Manager.Compiler, value));
                break;
            case "commandblock":
                UpdateAll(p => p.NewBlock = value);
                break;
            case "commandxposition":
                UpdateAll(p => p.XPosition = value);
                break;
            case "commandzposition":
                UpdateAll(p => p.ZPosition = value);
                break;
            case "commandyposition":
                UpdateAll(p => p.YPosition = value);
                break;
            case "commandwidth":
                UpdateAll(p => p.Width = value);
                break;
            case "commandheight":
                UpdateAll(p => p.Height = value);
                break;
            case "mathx":
                UpdateAll(p => p.MathX = value);
                break;
            case "mathy":
                UpdateAll(p => p.MathY = value);
                break;
            case "commandactortype":
                UpdateAll(p => p.ActorType = value);
                break;
            case "actorclass2":
                UpdateAll(p => p.ActorClass2 = Functions.ToEnum<Scorpion.Entities.CodeBlockCommand.ActorClasses>(value));
                break;
            case "commandteleport":
                UpdateAll(p => p.TeleportName = value);
                break;
            case "commandanimation":
                UpdateAll(p => p.Animation = value);
                break;
            case "autofire":
                UpdateAll(p => p.AutoFire = Functions.ToBool(value));
                break;
            case "commandfrom":
                UpdateAll(p => p.From = value);
                break;
            case "commandto":
                UpdateAll(p => p.To = value);
                break;
            case "commandstep":
                UpdateAll(p => p.Step = value);
                break;
            case "strafe":
                UpdateAll(p => p.LockDirection = Functions.ToBool(value));
                break;
            case "jumponhold":
                UpdateAll(p => p.JumpOnHold = Functions.ToBool(value));
                break;
            case "jumptodropdown":
                UpdateAll(p => p.JumpToDropDown = Functions.ToBool(value));
                break;
            case "noairdeceleration":
                UpdateAll(p => p.NoAirDeceleration = Functions.ToBool(value));
                break;
            case "jumpheightcontrol":
                UpdateAll(p => p.NoJumpHeightControl = !Functions.ToBool(value));
                break;
            case "tileproperty":
                UpdateAll(p => p.TileProperty = Functions.ToEnum<TileProperties>(value));
                break;
            case "commandtype":
                // The type text is parsed against the enum that matches each selected command's
                // own category, so commands in a mixed selection can end up with different fields
                // set.
                UpdateAll(p => SetCommandType(p, value));
                break;
            case "commandparallaxx":
                UpdateAll(p => p.ParallaxX = value);
                break;
            case "commandparallaxy":
                UpdateAll(p => p.ParallaxY = value);
                break;
            default:
                // Parameters not listed above are handed to each command's own SetValue, with an
                // empty default.
                UpdateAll(p => p.SetValue(parameter, value, ""));
                break;
        }
        // Runs after every command edit, the default branch included.
        FinishedUpdatingCode();
        base.SetValue(parameter, value);
    }

    /// <summary>
    /// Common tail for field edits: it marks the block dirty, redraws the existing rows in place
    /// and refreshes the bindings. It adds no rows, so it suits edits that leave the command count
    /// unchanged.
    /// </summary>
    private void FinishedUpdatingCode()
    {
        SelectedCodeBlock.IsDirty = true;
        RefreshCommandObjects(_commandPool);
        RefreshUI();
    }

    /// <summary>
    /// Parses commandValue into the type field for the command's category, then calls Repair.
    /// Enum.TryParse writes the enum's default value when the text does not parse, so an unknown
    /// name resets the field instead of leaving it unchanged. Categories without a case keep their
    /// fields, but Repair still runs.
    /// </summary>
    private static void SetCommandType(CodeBlockCommand command, string commandValue)
    {
        switch (command.Category)
        {
            case Categories.Player:
            case Categories.Actor:
            case Categories.Projectile:
            case Categories.New:
                Enum.TryParse(commandValue, out command.ActorOperationType);
                break;
            case Categories.Palette:
                Enum.TryParse(commandValue, out command.PaletteOperationType);
                break;
            case Categories.Audio:
                Enum.TryParse(commandValue, out command.AudioOperationType);
                break;
            case Categories.Base:
                Enum.TryParse(commandValue, out command.BasicOperationType);
                break;
            case Categories.Conditional:
                Enum.TryParse(commandValue, out command.ConditionType);
                break;
            case Categories.Dialogue:
                Enum.TryParse(commandValue, out command.DialogueOperationType);
                break;
            case Categories.Display:
                Enum.TryParse(commandValue, out command.DisplayOperationType);
                break;
            case Categories.Level:
                Enum.TryParse(commandValue, out command.LevelOperationType);
                break;
            case Categories.Data:
                Enum.TryParse(commandValue, out command.DataOperationType);
                break;
            case Categories.Controls:
                Enum.TryParse(commandValue, out command.ControlOperationType);
                break;
            case Categories.Maths:
                // The parsed value goes through a local variable and is then assigned to
                // MathsOperationType.
                Enum.TryParse(commandValue, out MathOperationTypes mathOperationType);
                command.MathsOperationType = mathOperationType;
                break;
            case Categories.Variable:
                // Variable types are parsed with Functions.ToEnum instead of TryParse.
                command.VariableType = Functions.ToEnum<VariableTypes>(commandValue);
                break;
        }
        command.Repair();
    }

    /// <summary>
    /// Runs named UI actions. The 'jump_' prefix and the cases in the outer switch run without
    /// checking for a selected block. The cases in the default branch need one. The data list is
    /// filled for the lookup popups, and the addcommand case clears and refills it inside its first
    /// callback.
    /// </summary>
    public override void DoAction(string parameter)
    {
        List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();

        if (parameter.StartsWith("jump_"))
        {
            // Toggles button N-1 on each selected line based on that line's own current state, so
            // in a mixed selection each line flips separately. The prefix match is case-sensitive,
            // and the number is read with int.Parse.
            var toggleID = int.Parse(parameter.Substring(5)) - 1;
            UpdateAll(p => p.SetButton(toggleID, !p.GetButton(toggleID)));
            FinishedUpdatingCode();
            return;
        }

        switch (parameter.ToLowerInvariant())
        {
            case "assignfile":
                // The file filter comes from the selected command's FileType. The callback runs
                // later and returns on an empty array, which means the dialog was cancelled.
                // Otherwise only the first path is applied to every selected line, using the block
                // that is selected at that time.
                StandaloneFileBrowser.OpenFilePanelAsync("Select file", SaveData.ProjectPath, SelectedCommand.FileType, false, path =>
                {
                    if (path.Length == 0)
                    {
                        return;
                    }
                    UpdateAll(p => p.SetFile(SelectedCodeBlock, path[0]));
                    SelectedCodeBlock.IsDirty = true;
                    SelectedCodeBlockID = SelectedCodeBlockID;
                    RefreshUI();
                });
                break;
            case "advancedcondition":
                AdvancedConditionManager.Instance.Open(this, SelectedCommand);
                break;
            case "clearbreakpoints":
                {
                    // Clears breakpoints on every command in the block, not only on the selected
                    // lines.
                    foreach (var command in SelectedCodeBlock.Data.Commands)
                    {
                        command.Breakpoint = false;
                    }
                    SelectedCodeBlock.IsDirty = true;
                    SelectedCodeBlockID = SelectedCodeBlockID;
                    RefreshUI();
                }
                break;
            case "findreferences":
                if (SelectedCodeBlock != null)
                {
                    // Opens the references popup for the selected block's ID, and does nothing
                    // when no block is selected.
                    Manager.ReferencesPopUp(SelectedCodeBlock.ID, 0);
                }
                break;
            case "newcodeblock":
                StandaloneFileBrowser.SaveFilePanelAsync("New codeblock", SaveData.ProjectPath, "new_codeblock", "codeblock", savePath =>
                {
                    if (string.IsNullOrWhiteSpace(savePath))
                    {
                        return;
                    }

                    // Saves a new container with only FilePath set, then has the Manager reload
                    // its data so the new block appears in its dictionary. A blank path means the
                    // dialog was cancelled.
                    CodeBlockContainer newCodeBlock = new CodeBlockContainer { FilePath = savePath };
                    newCodeBlock.Save();
                    Singleton<Manager>.Instance.RefreshData();
                    RefreshUI();
                });
                break;
            default:
                if (SelectedCodeBlock != null)
                {
                    switch (parameter.ToLowerInvariant())
                    {
                        case "testsound":
                            // Opens the sound tester on the selected command's sound, passing this
                            // manager and the 'commandexpression' parameter.
                            SoundTestManager.Instance.Open(SelectedCommand.SuggestedSound, this, "commandexpression");
                            return;
                        case "copy":
                            // Copy and rename report the resulting id through a callback, and that
                            // id then becomes the selection.
                            SelectedCodeBlock.Copy(newid =>
                            {
                                SelectedCodeBlockID = newid;
                            });
                            return;
                        case "rename":
                            SelectedCodeBlock.Rename(newid =>
                            {
                                SelectedCodeBlockID = newid;
                            });
                            return;
                        case "delete":
                            SelectedCodeBlock.Delete();
                            // After deletion the selection is cleared, so the rows and bindings
                            // refresh with no block.
                            SelectedCodeBlockID = null;
                            return;
                        case "addblank":
                            // The add actions insert the new line below the current one and select
                            // it through AddCommand.
                            AddCommand(new CodeBlockCommand { Category = Categories.Base, BasicOperationType = BasicOperationTypes.CommentOnly }, true);
                            return;
                        case "addcondition":
                            AddCommand(new CodeBlockCommand { Category = Categories.Conditional, ConditionType = ConditionalOperationTypes.Condition }, true);
                            return;
                        case "addgoto":
                            AddCommand(new CodeBlockCommand { Category = Categories.Base, BasicOperationType = BasicOperationTypes.Goto }, true);
                            return;
                        case "adddecvar":
                            // Two prompts run one after the other. An empty name stops before the
                            // value prompt, whose default is '0'.
                            Singleton<OverlayManager>.Instance.Prompt("Variable name", "Set the name of your new variable", "", varname =>
                            {
                                if (!string.IsNullOrEmpty(varname))
                                {
                                    Singleton<OverlayManager>.Instance.Prompt("Variable value", "Set the default value of your new variable", "0", varvalue =>
                                    {
                                        AddCommand(new CodeBlockCommand { Category = Categories.Variable, VariableType = VariableTypes.Variable, Variable = varname, Expression = varvalue }, true);
                                    }, null, null);
                                }
                            }, null, null);
                            return;
                        case "addgosub":
                            AddCommand(new CodeBlockCommand { Category = Categories.Base, BasicOperationType = BasicOperationTypes.Gosub }, true);
                            return;
                        case "addreturn":
                            AddCommand(new CodeBlockCommand { Category = Categories.Base, BasicOperationType = BasicOperationTypes.Return }, true);
                            return;
                        case "addsetvar":
                            AddCommand(new CodeBlockCommand { Category = Categories.Base, BasicOperationType = BasicOperationTypes.SetVariable }, true);
                            return;
                        case "addload":
                            {
                                // Builds one lookup list of loadable items. SortedSet keeps each
                                // group alphabetical and free of repeats, and MML keys are merged
                                // into the music set. Background panels are those whose slot
                                // IsBackground, and special panels those whose slot IsSpecial.
                                SortedSet<string> mapHashSet = new SortedSet<string>(Singleton<Manager>.Instance.MapDictionary.Keys);
                                SortedSet<string> musicHashset = new SortedSet<string>(Singleton<Manager>.Instance.MusicDictionary.Keys);
                                foreach (var item in Singleton<Manager>.Instance.MMLDictionary.Keys)
                                {
                                    musicHashset.Add(item);
                                }
                                SortedSet<string> assetBundleHashSet = new SortedSet<string>(Singleton<Manager>.Instance.AssetBundleDictionary.Keys);
                                SortedSet<string> bottomPanelHashSet = new SortedSet<string>(Singleton<Manager>.Instance.PanelDictionary.Where(p => p.Value.Data.PanelSlot == PanelSlot.Bottom).Select(p => p.Key));
                                SortedSet<string> mainPanelHashset = new SortedSet<string>(Singleton<Manager>.Instance.PanelDictionary.Where(p => p.Value.Data.PanelSlot == PanelSlot.Middle).Select(p => p.Key));
                                SortedSet<string> topPanelHashSet = new SortedSet<string>(Singleton<Manager>.Instance.PanelDictionary.Where(p => p.Value.Data.PanelSlot == PanelSlot.Top).Select(p => p.Key));
                                SortedSet<string> specialPanelHashSet = new SortedSet<string>(Singleton<Manager>.Instance.PanelDictionary.Where(p => p.Value.Data.PanelSlot.IsSpecial()).Select(p => p.Key));
                                SortedSet<string> backgroundPanelHashSet = new SortedSet<string>(Singleton<Manager>.Instance.PanelDictionary.Where(p => p.Value.Data.PanelSlot.IsBackground()).Select(p => p.Key));
                                // Groups appear in this order, each only when it has items. All of
                                // them except backgrounds start with a 'None' entry whose value is
                                // a 'None+' key.
                                data.Clear();
                                if (assetBundleHashSet.Count > 0)
                                {
                                    data.Add(new KeyValuePair<string, string>("Asset Bundle: (Unload All)", "None+AssetBundle"));
                                    foreach (var item in assetBundleHashSet)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Asset Bundle: {item}", item));
                                    }
                                }
                                if (backgroundPanelHashSet.Count > 0)
                                {
                                    foreach (var item in backgroundPanelHashSet)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Background: {item}", item));
                                    }
                                }
                                if (mapHashSet.Count > 0)
                                {
                                    data.Add(new KeyValuePair<string, string>("Map: None (Unload Level)", "None+Map"));
                                    foreach (var item in mapHashSet)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Map: {item}", item));
                                    }
                                }
                                if (musicHashset.Count > 0)
                                {
                                    data.Add(new KeyValuePair<string, string>("Music: None (Stop Music)", "None+Music"));
                                    foreach (var item in musicHashset)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Music: {item}", item));
                                    }
                                }

                                if (bottomPanelHashSet.Count > 0)
                                {
                                    data.Add(new KeyValuePair<string, string>("Panel (Bottom): None (Unload bottom panel)", "None+PanelBottom"));
                                    foreach (var item in bottomPanelHashSet)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Panel (Bottom): {item}", item));
                                    }
                                }
                                if (mainPanelHashset.Count > 0)
                                {
                                    data.Add(new KeyValuePair<string, string>("Panel (Main): None (Unload main panel)", "None+Panel"));
                                    foreach (var item in mainPanelHashset)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Panel (Main): {item}", item));
                                    }
                                }
                                if (specialPanelHashSet.Count > 0)
                                {
                                    data.Add(new KeyValuePair<string, string>("Panel (Special): None (Unload special panel)", "None+PanelSpecial"));
                                    foreach (var item in specialPanelHashSet)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Panel (Special): {item}", item));
                                    }
                                }
                                if (topPanelHashSet.Count > 0)
                                {
                                    data.Add(new KeyValuePair<string, string>("Panel (Top): None (Unload top panel)", "None+PanelTop"));
                                    foreach (var item in topPanelHashSet)
                                    {
                                        data.Add(new KeyValuePair<string, string>($"Panel (Top): {item}", item));
                                    }
                                }


                                // The chosen value is checked against the groups in a fixed order
                                // (map, music, main, bottom, top and special panel, background,
                                // asset bundle). A name found in more than one set therefore
                                // becomes the first match, so a name in both the map and panel
                                // sets loads as a map.
                                LookupManager.Instance.PopUp(data, "", type =>
                                {
                                    if (mapHashSet.Contains(type) || type == "None+Map")
                                    {
                                        // 'None+' keys become the literal 'none', so the command
                                        // unloads instead of naming an item.
                                        AddCommand(new CodeBlockCommand { Category = Categories.Level, LevelOperationType = LevelOperationTypes.LoadLevel, Level = type == "None+Map" ? "none" : type }, true);
                                    }
                                    else if (musicHashset.Contains(type) || type == "None+Music")
                                    {
                                        AddCommand(new CodeBlockCommand { Category = Categories.Audio, AudioOperationType = AudioOperationTypes.PlayMusic, Music = type == "None+Music" ? "none" : type }, true);
                                    }
                                    else if (mainPanelHashset.Contains(type) || type == "None+Panel")
                                    {
                                        AddCommand(new CodeBlockCommand { Category = Categories.Display, DisplayOperationType = DisplayOperationTypes.SetPanel, Panel = type == "None+Panel" ? "none" : type }, true);
                                    }
                                    else if (bottomPanelHashSet.Contains(type) || type == "None+PanelBottom")
                                    {
                                        AddCommand(new CodeBlockCommand { Category = Categories.Display, DisplayOperationType = DisplayOperationTypes.SetPanelBottom, PanelBottom = type == "None+PanelBottom" ? "none" : type }, true);
                                    }
                                    else if (topPanelHashSet.Contains(type) || type == "None+PanelTop")
                                    {
                                        AddCommand(new CodeBlockCommand { Category = Categories.Display, DisplayOperationType = DisplayOperationTypes.SetPanelTop, PanelTop = type == "None+PanelTop" ? "none" : type }, true);
                                    }
                                    else if (specialPanelHashSet.Contains(type) || type == "None+PanelSpecial")
                                    {
                                        AddCommand(new CodeBlockCommand { Category = Categories.Display, DisplayOperationType = DisplayOperationTypes.SetPanelSpecial, PanelSpecial = type == "None+PanelSpecial" ? "none" : type }, true);
                                    }
                                    else if (backgroundPanelHashSet.Contains(type))
                                    {
                                        // A background choice sets both the Amiga and MD
                                        // background fields to the chosen name.
                                        AddCommand(new CodeBlockCommand { Category = Categories.Level, LevelOperationType = LevelOperationTypes.LoadBackground, BackgroundAmiga = type, BackgroundMD = type }, true);
                                    }
                                    else if (assetBundleHashSet.Contains(type) || type == "None+AssetBundle")
                                    {
                                        // Unloading asset bundles stores an empty expression with
                                        // ResetMovement false. Loading one stores its name with
                                        // ResetMovement true.
                                        AddCommand(new CodeBlockCommand { Category = Categories.Level, LevelOperationType = LevelOperationTypes.AssetBundle, Expression = type == "None+AssetBundle" ? "" : type, ResetMovement = type == "None+AssetBundle" ? false : true }, true);

                                    }
                                }, "Load Command");
                            }
                            return;
                        case "addcommand":
                            // A two-step picker: first a category from the enum, then the types
                            // GetOptionsForCategory lists for it. The list is cleared between the
                            // steps, and a choice for which IsNoneOrEmpty holds adds nothing at
                            // either step.
                            Manager.AddEnum<CodeBlockCommand.Categories>(data);
                            LookupManager.Instance.PopUp(data, "comment", category =>
                            {
                                if (category.IsNoneOrEmpty())
                                {
                                    return;
                                }
                                var categoryEnum = Functions.ToEnum<CodeBlockCommand.Categories>(category);
                                data.Clear();
                                Manager.GetOptionsForCategory(categoryEnum, data);
                                LookupManager.Instance.PopUp(data, "", type =>
                                {
                                    if (type.IsNoneOrEmpty())
                                    {
                                        return;
                                    }
                                    // The command is built with its category first, so
                                    // SetCommandType parses the type against the right enum.
                                    CodeBlockCommand newCommand = new CodeBlockCommand { Category = categoryEnum };
                                    SetCommandType(newCommand, type);
                                    AddCommand(newCommand, true);
                                }, "New Type", true);
                            }, "New Command", true);
                            return;
                        case "deletecommand":
                            DeleteSelectedCommand();
                            return;
                        case "duplicatecommand":
                            CodeBlockCommand dupeCommand = SelectedCodeBlock.Data.Commands[SelectedLineID].JSONClone();
                            SelectedCodeBlock.Data.Commands.Insert(SelectedLineID, dupeCommand);
                            SelectedLineID++;
                            SelectedCodeBlock.IsDirty = true;
                            SelectedCodeBlockID = SelectedCodeBlockID;
                            RefreshUI();
                            return;
                        default:
                            base.DoAction(parameter);
                            break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Final step after adding a command. It marks the block dirty, rebuilds rows through the
    /// setter so a row exists for the new command, and refreshes the bindings.
    /// </summary>
    private void FinishSetCommand()
    {
        SelectedCodeBlock.IsDirty = true;
        SelectedCodeBlockID = SelectedCodeBlockID;
        RefreshUI();
    }

    private void AddCommand(CodeBlockCommand command, bool changeLine)
    {
        if (SelectedCodeBlock.Data.Commands.Count > 0)
        {
            SelectedCodeBlock.Data.Commands.Insert(SelectedLineID + 1, command);
            if (changeLine)
            {
                SelectedLineID++;
            }
        }
        else
        {
            SelectedCodeBlock.Data.Commands.Add(command);
            if (changeLine)
            {
                SelectedLineID = 0;
            }
        }
        
        if (changeLine)
        {
            if (command.IncreaseOffset)
            {
                AddCommand(new CodeBlockCommand { Category = Categories.Conditional, ConditionType = ConditionalOperationTypes.EndCondition }, false);
            }
            FinishSetCommand();
            // Only Base commands open a picker, and only the jump types and SetVariable.
            if (command.Category == CodeBlockCommand.Categories.Base)
            {
                switch (command.BasicOperationType)
                {
                    case BasicOperationTypes.Goto:
                    case BasicOperationTypes.Gosub:
                    case BasicOperationTypes.ifGoto:
                    case BasicOperationTypes.ifGosub:
                        PopupListGoto.BigListOpen();
                        break;
                    case BasicOperationTypes.SetVariable:
                        PopupListVariable.BigListOpen();
                        break;
                }
            }
        }
    }

    private void DeleteSelectedCommand()
    {
        if (SelectedLines.Count == 0)
        {
            return;
        }
        var newLine = Math.Max(SelectedLines.Min() - 1, 0);
        // Lines are removed from the end backwards, so each removal leaves the indices still to be
        // checked unchanged.
        for (int i = SelectedCodeBlock.Data.Commands.Count-1; i >= 0; i--)
        {
            if (SelectedLines.Contains(i))
            {
                SelectedCodeBlock.Data.Commands.RemoveAt(i);
            }
        }
        
        SelectedCodeBlock.IsDirty = true;
        // newLine lies below every removed index, so it still exists unless the list is now empty.
        // In that case the setter leaves 0 selected.
        SelectedLineID = newLine;
        SelectedCodeBlockID = SelectedCodeBlockID;
        RefreshUI();
    }

    /// <summary>
    /// Applies one edit to every selected line, in the set's enumeration order, which is not
    /// sorted.
    /// </summary>
    private void UpdateAll(Action<CodeBlockCommand> action)
    {
        foreach (var item in SelectedLines)
        {
            action(SelectedCodeBlock.Data.Commands[item]);
        }
    }
}
