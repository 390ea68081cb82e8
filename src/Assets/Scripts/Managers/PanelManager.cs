/*
 * Drives the panel editor screen by tracking which panel is open and which option, element or
 * parallax slice inside it is selected. It answers string-keyed get, set and action requests from
 * the UI by reading or changing the selected PanelContainer's data. Panels come from
 * Manager.Instance.PanelDictionary. Changing SelectedPanelID rebuilds the selector lists through
 * ResetView, while smaller edits only call RefreshUI and mark the container dirty. Setting one of
 * the three sub-selections to a valid index clears the other two. Parallax generation chains
 * prompts into coroutines that render a 1056-pixel-wide strip image and then ask where to save it.
 */
using Assets.Scripts;
using Compiler = Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Newtonsoft.Json;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using UnityEngine;

public class PanelManager : Assets.Scripts.ZoomableManager<PanelManager>
{
    [Header("Panel List")]
    public Transform PanelListRoot;

    [Header("Option List")]
    public Transform OptionListRoot;

    public Transform ElementListRoot;

    public Transform ParallaxListRoot;

    /// <summary>
    /// Key into PanelDictionary. Null or whitespace means no panel is open, and
    /// SelectedPanelContainer then returns null.
    /// </summary>
    private string _selectedPanelID;

    public string SelectedPanelID
    {
        get
        {
            return _selectedPanelID;
        }
        set
        {
            _selectedPanelID = value;
            RefreshUI();
            ResetView();
        }
    }

    /// <summary>
    /// The panel is selected before Open is called, so the screen is already built for that panel
    /// when it is shown.
    /// </summary>
    internal void Open(string id)
    {
        SelectedPanelID = id;
        Open();
    }

    /// <summary>
    /// Index into Data.Elements, or -1 for none. Out-of-range values are accepted here, and
    /// SelectedElement turns them into null.
    /// </summary>
    private int _selectedElementID = -1;

    public int SelectedElementID
    {
        get
        {
            return _selectedElementID;
        }

        set
        {
            // Only a real index clears the other selections. Clearing assigns -1, which fails this
            // check in the other setters, so the chain stops after one level. For example, setting
            // this to 2 sets the slice and option indices to -1 and changes nothing more.
            if (value >= 0)
            {
                SelectedParallaxSliceID = -1;
                SelectedOptionID = -1;
            }
            _selectedElementID = value;
        }
    }

    /// <summary>
    /// Index into Data.PanelSlices. It uses the same -1 convention and the same mutual exclusion as
    /// the element index.
    /// </summary>
    private int _selectedParallaxSliceId = -1;

    public int SelectedParallaxSliceID
    {
        get
        {
            return _selectedParallaxSliceId;
        }

        set
        {
            if (value >= 0)
            {
                SelectedElementID = -1;
                SelectedOptionID = -1;
            }

            _selectedParallaxSliceId = value;
        }
    }

    /// <summary>
    /// Index into Data.Options, with the same rules as the other two selection indices.
    /// </summary>
    private int _selectedOptionID = -1;

    public int SelectedOptionID
    {
        get
        {
            return _selectedOptionID;
        }

        set
        {
            if (value >= 0)
            {
                SelectedElementID = -1;
                SelectedParallaxSliceID = -1;
            }
            _selectedOptionID = value;
        }
    }

    public override void Update()
    {
        base.Update();

        // One command is read per frame. Up and down move through the panel dictionary with
        // wraparound, stepping -1 or +1 from the current container.
        switch (Functions.PressedCommand())
        {
            case Functions.PressedCommandTypes.GoUp:
                // WrapSelection takes the current container, the dictionary and a step. Its result
                // becomes the new ID, and the setter then rebuilds the screen.
                SelectedPanelID = this.WrapSelection(SelectedPanelContainer, Manager.Instance.PanelDictionary, -1);
                break;

            case Functions.PressedCommandTypes.GoDown:
                SelectedPanelID = this.WrapSelection(SelectedPanelContainer, Manager.Instance.PanelDictionary, 1);
                break;

            case Functions.PressedCommandTypes.Undo:
                // The undo buffer changes the container in place. Reassigning the same ID then
                // rebuilds the lists and UI from the restored data.
                this.SelectedPanelContainer.PopFromUndoBuffer();
                this.SelectedPanelID = this.SelectedPanelID;
                break;

            case Functions.PressedCommandTypes.Redo:
                this.SelectedPanelContainer.PopFromRedoBuffer();
                this.SelectedPanelID = this.SelectedPanelID;
                break;
        }
    }


    /// <summary>
    /// The selected ID is looked up in PanelDictionary each time this is read, so a key missing
    /// from the dictionary yields null. TryGetValue leaves result at null for a missing key.
    /// </summary>
    public PanelContainer SelectedPanelContainer
    {
        get
        {
            if (string.IsNullOrWhiteSpace(SelectedPanelID))
            {
                return null;
            }
            Manager.Instance.PanelDictionary.TryGetValue(SelectedPanelID, out var result);
            return result;
        }
    }

    public PanelElement SelectedElement
    {
        get
        {
            // Requires a selected panel, since SelectedPanelContainer is dereferenced directly.
            // Any index outside 0..Count-1, including the -1 "none" value, gives null rather than
            // an exception.
            if (SelectedElementID < 0 || SelectedElementID >= SelectedPanelContainer.Data.Elements.Count)
            {
                return null;
            }
            return SelectedPanelContainer.Data.Elements[SelectedElementID];
        }
    }

    public PanelOption SelectedOption
    {
        get
        {
            // Same range check as SelectedElement, applied to the options list.
            if (SelectedOptionID < 0 || SelectedOptionID >= SelectedPanelContainer.Data.Options.Count)
            {
                return null;
            }
            return SelectedPanelContainer.Data.Options[SelectedOptionID];
        }
    }

    public Assets.Scripts.Entities.PanelSlice SelectedParallaxSlice
    {
        get
        {
            // Same range check, applied to PanelSlices.
            if (SelectedParallaxSliceID < 0 || SelectedParallaxSliceID >= SelectedPanelContainer.Data.PanelSlices.Count)
            {
                return null;
            }
            return SelectedPanelContainer.Data.PanelSlices[SelectedParallaxSliceID];
        }
    }

    public override void ResetView()
    {
        base.ResetView();

        // The panel list is rebuilt even when no panel is selected, so a panel can always be
        // picked. Keys are sorted so the list order does not follow dictionary order.
        Functions.DestroyChildren(PanelListRoot);
        List<string> orderedPanels = Manager.Instance.PanelDictionary.Keys.OrderBy(p => p).ToList();
        foreach (var panel in orderedPanels)
        {
            // Each entry gets its own selector from the shared template. SetParent with false
            // keeps the template's local layout rather than its world position.
            Binder_SingleSelector newItem = UnityEngine.Object.Instantiate<Binder_SingleSelector>(Manager.Instance.GenericListTemplate);
            newItem.transform.SetParent(PanelListRoot, false);
            // ID names the property the selector item targets, and Value is what it carries. For
            // panels, Value is the dictionary key itself.
            newItem.ID = "SelectedPanelID";
            newItem.Value = panel;
        }

        Functions.DestroyChildren(OptionListRoot);
        Functions.DestroyChildren(ElementListRoot);
        Functions.DestroyChildren(ParallaxListRoot);
        // The option, element and slice lists stay empty when no panel is selected. Their three
        // roots were cleared above either way.
        if (SelectedPanelContainer != null)
        {
            // c is both the index sent as Value and the number in the label, so "Option 0" selects
            // Options[0].
            var c = 0;
            foreach (var option in SelectedPanelContainer.Data.Options)
            {
                Binder_SingleSelector newItem = UnityEngine.Object.Instantiate<Binder_SingleSelector>(Manager.Instance.GenericListTemplate);
                newItem.transform.SetParent(OptionListRoot, false);
                newItem.ID = "SelectedOptionID";
                newItem.Value = c.ToString();
                newItem.OverrideLabel = "Option " + c;
                c++;
            }

            c = 0;
            foreach (var element in SelectedPanelContainer.Data.Elements)
            {
                Binder_SingleSelector newItem = UnityEngine.Object.Instantiate<Binder_SingleSelector>(Manager.Instance.GenericListTemplate);
                newItem.transform.SetParent(ElementListRoot, false);
                newItem.ID = "SelectedElementID";
                newItem.Value = c.ToString();
                newItem.OverrideLabel = "Element " + c;
                // Elements that have a variable get it appended to the label. For example, index 2
                // with variable "lives" is labelled "Element 2 lives".
                if (string.IsNullOrWhiteSpace(element.Variable) == false)
                {
                    newItem.OverrideLabel += " " + element.Variable;
                }
                c++;
            }

            // Slices are normalised before they are listed, so labels and indices match what later
            // selections index into.
            SelectedPanelContainer.Data.FixPanelSlices();

            c = 0;
            foreach (var slice in SelectedPanelContainer.Data.PanelSlices)
            {
                Binder_SingleSelector newItem = UnityEngine.Object.Instantiate<Binder_SingleSelector>(Manager.Instance.GenericListTemplate);
                newItem.transform.SetParent(ParallaxListRoot, false);
                newItem.ID = "SelectedParallaxSliceID";
                newItem.Value = c.ToString();
                // Slice labels are one-based while Value is zero-based: the first slice shows
                // "Slice 1 (…px)" but selects index 0. The pixel figure is the slice top computed
                // from the panel data.
                newItem.OverrideLabel = "Slice " + (c + 1) + " (" + slice.GetTop(SelectedPanelContainer.Data) + "px)";
                c++;
            }
        }

        // The lists have just been recreated, so the UI is refreshed once they exist.
        RefreshUI();
    }

    /// <summary>
    /// Keys are matched case-insensitively, and booleans come back as "True" or "False" from
    /// bool.ToString. Keys about the selected option, element or slice return null when nothing of
    /// that kind is selected. Unknown keys go to the base manager.
    /// </summary>
    public override string GetValue(string parameter)
    {
        // With no panel open, every key returns null, including keys the base class would
        // otherwise handle.
        if (SelectedPanelContainer == null)
            return null;

        parameter = parameter.ToLowerInvariant();
        switch (parameter)
        {
            // PANEL
            case "mdforeground":
                // MD plane 0 reads as foreground. SetValue writes 0 for true and 1 for false, so
                // the two mappings stay inverse.
                return (SelectedPanelContainer.Data.MDPlane == 0).ToString();
            case "overridegamepalette":
                return SelectedPanelContainer.Data.OverrideGamePalette.ToString();
            case "canberightaligned":
                // Right alignment is offered only for panels in the Top or Bottom slot.
                return ((SelectedPanelContainer.Data.PanelSlot == PanelSlot.Bottom || SelectedPanelContainer.Data.PanelSlot == PanelSlot.Top)).ToString();
            case "rightaligned":
                return (SelectedPanelContainer.Data.IsRightAligned).ToString();
            case "ontype":
                return SelectedPanelContainer.Data.OnType;
            case "is32x":
                return (SelectedPanelContainer.Data.PanelSlot == PanelSlot.MARS).ToString();
            case "hasparallax":
                return (SelectedPanelContainer.Data.PanelSlot == PanelSlot.Parallax_MD).ToString();
            case "showhighpriority":
                if (SelectedElement == null) return (false).ToString();
                // High priority is offered only when the compiler is megadrive and the selected
                // element is a Bar or a Counter.
                return (
                    Manager.Compiler == Compiler.Compilers.megadrive &&
                    (
                        SelectedElement.PanelElementType == PanelElement.PanelElementTypes.Bar ||
                        SelectedElement.PanelElementType == PanelElement.PanelElementTypes.Counter
                    )
                ).ToString();
            case "info":
                // Each present item adds a line that starts with a newline, and Trim removes the
                // leading one. With only an element at 10,20 the result is "Element X:10 Y:20".
                // The fire indicator line appears only when its image file exists.
                var info = "";
                if (SelectedElement != null)
                {
                    info += Environment.NewLine + string.Format("Element X:{0} Y:{1}", SelectedElement.SuggestedX, SelectedElement.SuggestedY);
                }

                if (SelectedOption != null)
                {
                    info += Environment.NewLine + string.Format("Option X:{0} Y:{1}", SelectedOption.SuggestedX, SelectedOption.SuggestedY);
                }

                if (SelectedPanelContainer != null && !string.IsNullOrWhiteSpace(SelectedPanelContainer.Data.TalkpadFont))
                {
                    info += Environment.NewLine + string.Format("Talkpad X:{0} Y:{1} W:{2} H:{3}", SelectedPanelContainer.TalkpadX, SelectedPanelContainer.TalkpadY, SelectedPanelContainer.TalkpadWidth, SelectedPanelContainer.TalkpadHeight);
                }

                // File.Exists returns false for a null or empty path, so no fire indicator line
                // appears when no image is set.
                if (File.Exists(SelectedPanelContainer.FireIndicatorPath))
                {
                    info += Environment.NewLine + string.Format("Fire Indicator X:{0} Y:{1}", SelectedPanelContainer.FireIndicatorX, SelectedPanelContainer.FireIndicatorY);
                }
                return info.Trim();
            case "selectedpanelid":
                return SelectedPanelID;
            case "overlapsgameview":
                return SelectedPanelContainer.Data.OverlapsGameView.ToString();
            case "firstcopper":
                return SelectedPanelContainer.SafeGetFirstCopper().ToString();
            case "copper24":
                return SelectedPanelContainer.SuggestedCopper24.ToString();
            case "paneltype":
                return SelectedPanelContainer.Data.PanelSlot.ToString();
            case "parallaxx":
                return SelectedPanelContainer.Data.ParallaxMultiplierX.ToString();
            case "parallaxy":
                return SelectedPanelContainer.Data.ParallaxMultiplierY.ToString();
            case "gap":
                return SelectedPanelContainer.SuggestedGap.ToString();
            case "isamigaparallax":
                return (SelectedPanelContainer.Data.PanelSlot == PanelSlot.AmigaSpriteParallax).ToString();
            case "gfxmode":
                // On amiga and atari this key shows the palette line total instead of the graphics
                // mode enum. SetValue writes to the same place for each compiler.
                switch (Manager.Compiler)
                {
                    case Compiler.Compilers.amiga:
                    case Compiler.Compilers.atari:
                        return SelectedPanelContainer.GetPaletteLines(Manager.Compiler).Total.ToString();

                    default:
                        return SelectedPanelContainer.Data.GFXMode.ToString();
                }
            case "startpaletteline":
                return SelectedPanelContainer.GetPaletteLines(Manager.Compiler).Start.ToString();
            case "talkpadpaletteline":
                return SelectedPanelContainer.GetPaletteLines(Manager.Compiler).Talkpad.ToString();
            case "fireindicatorpaletteline":
                return SelectedPanelContainer.GetPaletteLines(Manager.Compiler).FireIndicator.ToString();
            case "choiceindicatorpaletteline":
                return SelectedPanelContainer.GetPaletteLines(Manager.Compiler).ChoiceIndicator.ToString();
            case "optionpaletteline":
                if (SelectedOption == null)
                    return null;
                // The element and option palette lines are resolved through the container and the
                // current compiler, not read from a stored field.
                return SelectedOption.GetPaletteLine(SelectedPanelContainer, Manager.Compiler).ToString();
            case "elementpaletteline":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.GetPaletteLine(SelectedPanelContainer, Manager.Compiler).ToString();
            case "selectedelementid":
                return SelectedElementID.ToString();
            case "selectedparallaxsliceid":
                return SelectedParallaxSliceID.ToString();
            case "selectedoptionid":
                return SelectedOptionID.ToString();
            case "parallaxsliceinitialoffset":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.InitialOffset.FixDecimals();
            case "panelparallaxiscloud":
                if (SelectedParallaxSlice == null)
                    return null;
                return (SelectedParallaxSlice.AmigaSliceMode == AmigaParallaxSliceModes.Cloud).ToString();
            case "amigaparallaxslicetype":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.AmigaSliceMode.ToString();
            case "parallaxslicecloudoffset":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.InitialCloudOffset.FixDecimals();
            case "parallaxslicecloudleft":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.CloudAnimLeft.FixDecimals();
            case "parallaxslicecloudidle":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.CloudAnimIdle.FixDecimals();
            case "parallaxslicecloudright":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.CloudAnimRight.FixDecimals();
            case "parallaxsliceleft":
                if (SelectedParallaxSlice == null)
                    return null;
                // Left, Idle and Right show blank for a slice with a non-zero Pseudo3DDistance.
                // The 3D speed and distance keys below show blank when it is zero, so only one set
                // of fields has values at a time.
                if (SelectedParallaxSlice.Pseudo3DDistance != 0)
                    return "";
                return SelectedParallaxSlice.Left.FixDecimals();
            case "parallaxsliceidle":
                if (SelectedParallaxSlice == null)
                    return null;
                if (SelectedParallaxSlice.Pseudo3DDistance != 0)
                    return "";
                return SelectedParallaxSlice.Idle.FixDecimals();
            case "parallaxsliceright":
                if (SelectedParallaxSlice == null)
                    return null;
                if (SelectedParallaxSlice.Pseudo3DDistance != 0)
                    return "";
                return SelectedParallaxSlice.Right.FixDecimals();
            case "parallaxslice3dspeed":
                if (SelectedParallaxSlice == null)
                    return null;
                // This is the inverse of the check on the simple speeds: the field is blank when
                // the distance is zero.
                if (SelectedParallaxSlice.Pseudo3DDistance == 0)
                    return "";
                return SelectedParallaxSlice.Pseudo3DSpeed.FixDecimals();
            case "parallaxslice3ddistance":
                if (SelectedParallaxSlice == null)
                    return null;
                if (SelectedParallaxSlice.Pseudo3DDistance == 0)
                    return "";
                return SelectedParallaxSlice.Pseudo3DDistance.FixDecimals();
            case "hasparallaxslices":
                // Slices apply to Amiga sprite parallax and to Mega Drive parallax in Tile mode.
                // Unsliced Mega Drive parallax is reported by the next key instead.
                return ((SelectedPanelContainer.Data.PanelSlot == PanelSlot.AmigaSpriteParallax) || (SelectedPanelContainer.Data.PanelSlot == PanelSlot.Parallax_MD && SelectedPanelContainer.Data.SliceMode == MD_SliceModes.Tile)).ToString();
            case "notparallaxsliced":
                return ((SelectedPanelContainer.Data.PanelSlot == PanelSlot.Parallax_MD && SelectedPanelContainer.Data.SliceMode == MD_SliceModes.Unsliced)).ToString();
            case "slicemode":
                return SelectedPanelContainer.Data.SliceMode.ToString();
            case "hasselectedelement":
                return (SelectedElement != null).ToString();
            case "hasselectedoption":
                return (SelectedOption != null).ToString();
            case "hasselectedparallaxslice":
                return (SelectedParallaxSlice != null).ToString();
            case "optionsound":
                return SelectedPanelContainer.SuggestedOptionSound;
            case "panelimage":
                // Shown relative to the project folder rather than as the stored path.
                return Functions.GetRelativePath(SaveData.ProjectPath, SelectedPanelContainer.ImagePath);
            case "fadeinmusic":
                return SelectedPanelContainer.Data.FadeInMusic.ToString();
            case "fadeoutmusic":
                return SelectedPanelContainer.Data.FadeOutMusic.ToString();
            case "fadeinframes":
                return SelectedPanelContainer.Data.FadeInFrames.ToString();
            case "fadeoutframes":
                return SelectedPanelContainer.Data.FadeOutFrames.ToString();
            case "centeradjust":
                return SelectedPanelContainer.PanelCenterAdjustment.ToString();
            case "talkpad":
                return SelectedPanelContainer.Data.TalkpadFont;
            case "fireindicator":
                return SelectedPanelContainer.FireIndicatorPath;
            case "choiceindicator":
                return SelectedPanelContainer.ChoiceIndicatorPath;
            case "parallaxoverlay":
                // The overlay is reported only for Parallax_MD panels; other slots get null.
                if (SelectedPanelContainer.Data.PanelSlot != PanelSlot.Parallax_MD)
                    return null;
                return SelectedPanelContainer.ParallaxOverlayPath;


            case "panelelementtype":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.PanelElementType.ToString();
            case "panelelementhighpriority":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.IsHighPriority.ToString();
            case "panelelementrighttoleft":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.IsRightToLeft.ToString();

            case "panelelementpadzeroes":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.PadZeroes.ToString();

            case "panelelement_isrighttoleft":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.CanBeRightToLeft.ToString();
            case "panelelementvariable":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.Variable;
            case "panelparallaxvariable":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.Variable;
            case "panelparallaxdivisions":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.Divisions.ToString();
            case "panelparallaxmaxvalue":
                if (SelectedParallaxSlice == null)
                    return null;
                return SelectedParallaxSlice.MaxValue.ToString();
            case "panelelementmaxvalue":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.MaxValue.ToString();
            case "panelelementfont":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.Font;
            case "panelelementnumberfont":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.NumberFont;
            case "panelelementimage":
                if (SelectedElement == null)
                    return null;
                // Without a variable no image is shown. Bar shows the bar image, and Digits and
                // Text show the named number font or font. Counter and any other type show counter
                // image 1.
                if (!string.IsNullOrWhiteSpace(SelectedElement.Variable))
                {
                    switch (SelectedElement.PanelElementType)
                    {
                        case PanelElement.PanelElementTypes.Bar:
                            return SelectedPanelContainer.GetChildPath(SelectedElement.BarImage);

                        case PanelElement.PanelElementTypes.Digits:
                            if (!string.IsNullOrWhiteSpace(SelectedElement.NumberFont))
                                return Manager.Instance.NumberFontDictionary[SelectedElement.NumberFont].GetProjectRelativePath();
                            return null;

                        case PanelElement.PanelElementTypes.Text:
                            if (!string.IsNullOrWhiteSpace(SelectedElement.Font))
                                return Manager.Instance.FontDictionary[SelectedElement.Font].GetProjectRelativePath();
                            return null;


                        default:
                            return SelectedPanelContainer.GetChildPath(SelectedElement.CounterImage1);
                    }
                }
                return null;
            case "panelelementcounterimage1":
                if (SelectedElement == null)
                    return null;
                return SelectedPanelContainer.GetChildPath(SelectedElement.CounterImage1);
            case "panelelementcounterdivisions":
                if (SelectedElement == null)
                    return null;
                return SelectedElement.CounterDivisions.ToString();
            case "panelelementbarimage":
                if (SelectedElement == null)
                    return null;
                return SelectedPanelContainer.GetChildPath(SelectedElement.BarImage);
            case "paneloptionimage":
                if (SelectedOption == null)
                    return null;
                return SelectedPanelContainer.GetChildPath(SelectedOption.OptionIconPath);
            case "paneloptionleft":
                if (SelectedOption == null)
                    return null;
                // A null neighbour index displays as an empty string. SetValue maps an empty or
                // unparseable entry back to null.
                if (SelectedOption.Left == null)
                    return "";
                return SelectedOption.Left.Value.ToString();
            case "paneloptionright":
                if (SelectedOption == null)
                    return null;
                if (SelectedOption.Right == null)
                    return "";
                return SelectedOption.Right.Value.ToString();
            case "paneloptiondown":
                if (SelectedOption == null)
                    return null;
                if (SelectedOption.Down == null)
                    return "";
                return SelectedOption.Down.Value.ToString();
            case "paneloptionup":
                if (SelectedOption == null)
                    return null;
                if (SelectedOption.Up == null)
                    return "";
                return SelectedOption.Up.Value.ToString();
            case "paneloptioncolumns":
                if (SelectedOption == null)
                    return null;
                return SelectedOption.Columns.ToString();
            case "paneloptioncolumns_repeats":
                if (SelectedOption == null)
                    return null;
                // Integer division truncates toward zero: Columns 3 gives -3, Columns 4 gives -2,
                // and Columns 20 gives 0.
                return (-10 / SelectedOption.Columns).ToString();
            case "paneloptiondelay":
                if (SelectedOption == null)
                    return null;
                return SelectedOption.FrameDelay.ToString();
            case "panelelementimage_radix":
                if (SelectedElement == null)
                    return null;
                // The radix depends on the element type. Digits with a number font uses that
                // font's radix, Counter uses its division count, and Text gives "-32". Digits
                // without a font breaks out of the switch and, like Bar, ends at "10".
                switch (SelectedElement.PanelElementType)
                {
                    case PanelElement.PanelElementTypes.Digits:
                        if (!string.IsNullOrWhiteSpace(SelectedElement.NumberFont))
                            return Manager.Instance.NumberFontDictionary[SelectedElement.NumberFont].MetaData.Radix.ToString();
                        break;
                    case PanelElement.PanelElementTypes.Counter:
                        return SelectedElement.CounterDivisions.ToString();
                    case PanelElement.PanelElementTypes.Text:
                        return "-32";
                }
                return "10";
            case "panelelementimage_repeats":
                if (SelectedElement == null)
                    return null;
                switch (SelectedElement.PanelElementType)
                {
                    case PanelElement.PanelElementTypes.Counter:
                        // Integer division: MaxValue 100 with 10 divisions gives "10", and
                        // MaxValue 7 with 2 divisions gives "3".
                        return (SelectedElement.MaxValue / SelectedElement.CounterDivisions).ToString();
                    case PanelElement.PanelElementTypes.Digits:
                        if (!string.IsNullOrWhiteSpace(SelectedElement.NumberFont))
                        {
                            var nf = Manager.Instance.NumberFontDictionary[SelectedElement.NumberFont];
                            // Gives the negated digit count of MaxValue in the font's radix, so
                            // the result for Digits is negative. Without a font it is "1".
                            return (-Functions.GetDigits(SelectedElement.MaxValue, nf.MetaData.Radix)).ToString();
                        }
                        return "1";
                    case PanelElement.PanelElementTypes.Text:
                        // For Text, repeats are MaxValue with a minus sign in front, so 8 gives
                        // "-8".
                        return "-" + SelectedElement.MaxValue;
                    default:
                        return "1";
                }
            case "panelelement_isdigits":
                if (SelectedElement == null)
                    return null;
                return (SelectedElement.PanelElementType == PanelElement.PanelElementTypes.Digits).ToString();
            case "panelelement_iscounter":
                if (SelectedElement == null)
                    return null;
                return (SelectedElement.PanelElementType == PanelElement.PanelElementTypes.Counter).ToString();
            case "panelelement_isbar":
                if (SelectedElement == null)
                    return null;
                return (SelectedElement.PanelElementType == PanelElement.PanelElementTypes.Bar).ToString();
            case "panelelement_istext":
                if (SelectedElement == null)
                    return null;
                return (SelectedElement.PanelElementType == PanelElement.PanelElementTypes.Text).ToString();
            case "panelparallaxsimplemode":
                if (SelectedParallaxSlice == null)
                    return null;
                // True when the slice uses pseudo-3D distance rather than the left, idle and right
                // speeds.
                return (SelectedParallaxSlice.Pseudo3DDistance != 0).ToString();
            case "panelparallaxforeground":
                if (SelectedParallaxSlice == null)
                    return null;
                return (SelectedParallaxSlice.IsForeground).ToString();
            case "marsrendermode":
                return (SelectedPanelContainer.Data.MarsRenderMode.ToString());
            case "maxvaluelabel":
                // For Text elements the same field is labelled as a character count.
                if (SelectedElement != null && SelectedElement.PanelElementType == PanelElement.PanelElementTypes.Text)
                {
                    return "Characters";
                }
                return "Max Value";
            default:
                return base.GetValue(parameter);
        }
    }

    /// <summary>
    /// Puts the variable in brackets after the label when there is one. "Element 1" with "hp"
    /// becomes "Element 1: [hp]", and a blank variable leaves the label unchanged.
    /// </summary>
    string FormatElementLabel(string label, string variable)
    {
        if (!string.IsNullOrWhiteSpace(variable))
        {
            return string.Format("{0}: [{1}]", label, variable);
        }
        return label;
    }

    public override Rect GetRectangle(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "talkpad":
                // Returns an empty rectangle when there is no panel or no panel data.
                if (SelectedPanelContainer != null && SelectedPanelContainer.Data != null)
                    return new Rect(SelectedPanelContainer.TalkpadX, SelectedPanelContainer.TalkpadY, SelectedPanelContainer.TalkpadWidth, SelectedPanelContainer.TalkpadHeight);
                return Rect.zero;

            default:
                return base.GetRectangle(parameter);
        }
    }

    /// <summary>
    /// Converts the string to the field's type and writes it into the selected panel, option,
    /// element or slice. Most keys then fall through to RefreshUI and mark the container dirty. The
    /// selection keys, and option keys that find no option, return early and so do not dirty the
    /// panel. Element, slice and panel keys dereference their target directly, so that target must
    /// be selected.
    /// </summary>
    public override void SetValue(string parameter, string value)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "selectedpanelid":
                // The setter already rebuilds the whole screen, so no extra refresh is needed
                // here.
                SelectedPanelID = value;
                return;
            case "selectedelementid":
                // Selection changes refresh the UI but return before IsDirty is set, since they do
                // not change the panel file.
                SelectedElementID = value.ToInt();
                RefreshUI();
                return;
            case "selectedparallaxsliceid":
                SelectedParallaxSliceID = value.ToInt();
                RefreshUI();
                return;
            case "overridegamepalette":
                SelectedPanelContainer.Data.OverrideGamePalette = value.ToBool();
                break;
            case "mdforeground":
                SelectedPanelContainer.Data.MDPlane = value.ToBool() ? 0 : 1;
                break;
            case "parallaxsliceleft":
                SelectedParallaxSlice.Left = value.ToDouble();
                break;
            case "parallaxsliceidle":
                SelectedParallaxSlice.Idle = value.ToDouble();
                break;
            case "parallaxsliceright":
                SelectedParallaxSlice.Right = value.ToDouble();
                break;
            case "parallaxslice3ddistance":
                SelectedParallaxSlice.Pseudo3DDistance = value.ToDouble();
                break;
            case "parallaxslice3dspeed":
                SelectedParallaxSlice.Pseudo3DSpeed = value.ToDouble();
                break;
            case "panelparallaxsimplemode":
                // The incoming value is ignored because this key toggles. A non-zero distance goes
                // back to 0. Otherwise the distance becomes 1, divided by Right when Right is
                // non-zero, so Right 4 gives 0.25.
                if (SelectedParallaxSlice.Pseudo3DDistance != 0)
                    SelectedParallaxSlice.Pseudo3DDistance = 0;
                else
                {
                    SelectedParallaxSlice.Pseudo3DDistance = 1;
                    if (SelectedParallaxSlice.Right != 0)
                        SelectedParallaxSlice.Pseudo3DDistance /= SelectedParallaxSlice.Right;
                }
                break;
            case "panelparallaxforeground":
                SelectedParallaxSlice.IsForeground = value.ToBool();
                break;
            case "ontype":
                SelectedPanelContainer.Data.OnType = value;
                break;
            case "selectedoptionid":
                SelectedOptionID = value.ToInt();
                RefreshUI();
                return;
            case "parallaxsliceinitialoffset":
                SelectedParallaxSlice.InitialOffset = value.ToDouble();
                break;
            case "amigaparallaxslicetype":
                SelectedParallaxSlice.AmigaSliceMode = value.ToEnum<AmigaParallaxSliceModes>();
                break;
            case "parallaxslicecloudoffset":
                SelectedParallaxSlice.InitialCloudOffset = value.ToDouble();
                break;
            case "parallaxslicecloudleft":
                SelectedParallaxSlice.CloudAnimLeft = value.ToDouble();
                break;
            case "parallaxslicecloudidle":
                SelectedParallaxSlice.CloudAnimIdle = value.ToDouble();
                break;
            case "parallaxslicecloudright":
                SelectedParallaxSlice.CloudAnimRight = value.ToDouble();
                break;
            case "slicemode":
                {
                    // When the text does not parse, Enum.TryParse writes default(MD_SliceModes)
                    // into the field, so a bad value resets the mode instead of leaving it
                    // unchanged.
                    Enum.TryParse<MD_SliceModes>(value, out SelectedPanelContainer.Data.SliceMode);
                }
                break;
            case "marsrendermode":
                SelectedPanelContainer.Data.MarsRenderMode = value.ToEnum<MarsRenderModes>();
                break;
            case "overlapsgameview":
                SelectedPanelContainer.Data.OverlapsGameView = value.ToBool();
                break;
            case "gap":
                {
                    // The gap is stored first and then compared with the container's SuggestedGap.
                    // A difference only shows a notice; it does not undo the write.
                    var gap = value.ToInt();
                    SelectedPanelContainer.Data.Gap = gap;
                    if (SelectedPanelContainer.SuggestedGap != gap)
                    {
                        Singleton<OverlayManager>.Instance.Confirm("NO EXTRA BUGS", "Panel gap is too small", () => { });
                    }
                }
                break;
            case "rightaligned":
                SelectedPanelContainer.Data.IsRightAligned = value.ToBool();
                break;
            case "firstcopper":
                SelectedPanelContainer.SafeSetFirstCopper(value.ToInt());
                break;
            case "copper24":
                SelectedPanelContainer.Data.Copper24 = value.ToBool();
                break;
            case "gfxmode":
                switch (Manager.Compiler)
                {
                    case Compiler.Compilers.amiga:
                    case Compiler.Compilers.atari:
                        // Mirrors GetValue: amiga and atari store the number as the palette line
                        // total, and other compilers parse it as a GraphicModes value.
                        SelectedPanelContainer.GetPaletteLines(Manager.Compiler).Total = value.ToInt();
                        break;

                    default:
                        SelectedPanelContainer.Data.GFXMode = value.ToEnum<GraphicModes>();
                        break;
                }
                break;
            case "paneltype":
                // TryParse behaves as it does for slice mode: unparseable text stores the enum's
                // default value.
                Enum.TryParse<PanelSlot>(value, out SelectedPanelContainer.Data.PanelSlot);
                break;
            case "parallaxx":
                value.ParseToDouble(out SelectedPanelContainer.Data.ParallaxMultiplierX);
                break;
            case "parallaxy":
                value.ParseToDouble(out SelectedPanelContainer.Data.ParallaxMultiplierY);
                break;
            case "startpaletteline":
                SelectedPanelContainer.GetPaletteLines(Manager.Compiler).Start = value.ToInt();
                break;
            case "talkpadpaletteline":
                SelectedPanelContainer.GetPaletteLines(Manager.Compiler).Talkpad = value.ToInt();
                break;
            case "fireindicatorpaletteline":
                SelectedPanelContainer.GetPaletteLines(Manager.Compiler).FireIndicator = value.ToInt();
                break;
            case "choiceindicatorpaletteline":
                SelectedPanelContainer.GetPaletteLines(Manager.Compiler).ChoiceIndicator = value.ToInt();
                break;
            case "optionpaletteline":
                SelectedOption.SetPaletteLine(SelectedPanelContainer, Manager.Compiler, value.ToInt());
                break;
            case "elementpaletteline":
                SelectedElement.SetPaletteLine(SelectedPanelContainer, Manager.Compiler, value.ToInt());
                break;
            case "centeradjust":
                SelectedPanelContainer.PanelCenterAdjustment = value.ToInt();
                break;
            case "fadeinframes":
                SelectedPanelContainer.Data.FadeInFrames = value.ToInt();
                break;
            case "fadeoutframes":
                SelectedPanelContainer.Data.FadeOutFrames = value.ToInt();
                break;
            case "fadeinmusic":
                SelectedPanelContainer.Data.FadeInMusic = value.ToBool();
                break;
            case "fadeoutmusic":
                SelectedPanelContainer.Data.FadeOutMusic = value.ToBool();
                break;
            case "talkpad":
                SelectedPanelContainer.Data.TalkpadFont = value;
                break;
            case "paneloptionleft":
                if (SelectedOption == null)
                    return;
                // Any text that is not an integer, including an empty field, clears the neighbour
                // to null.
                if (int.TryParse(value, out int valLeft))
                    SelectedOption.Left = valLeft;
                else
                    SelectedOption.Left = null;
                break;
            case "paneloptionright":
                if (SelectedOption == null)
                    return;
                if (int.TryParse(value, out int valRight))
                    SelectedOption.Right = valRight;
                else
                    SelectedOption.Right = null;
                break;
            case "paneloptionup":
                if (SelectedOption == null)
                    return;
                if (int.TryParse(value, out int valUp))
                    SelectedOption.Up = valUp;
                else
                    SelectedOption.Up = null;
                break;
            case "paneloptiondown":
                if (SelectedOption == null)
                    return;
                if (int.TryParse(value, out int valDown))
                    SelectedOption.Down = valDown;
                else
                    SelectedOption.Down = null;
                break;
            case "paneloptioncolumns":
                if (SelectedOption == null)
                    return;
                SelectedOption.Columns = value.ToInt();
                break;
            case "paneloptiondelay":
                if (SelectedOption == null)
                    return;
                SelectedOption.FrameDelay = value.ToInt();
                break;
            case "optionsound":
                SelectedPanelContainer.SuggestedOptionSound = value;
                break;
            case "panelelementtype":
                // TryParse writes straight into the element's field, so bad text sets the default
                // element type.
                Enum.TryParse<PanelElement.PanelElementTypes>(value, out SelectedElement.PanelElementType);
                break;
            case "panelelementvariable":
                SelectedElement.Variable = value;
                break;
            case "panelparallaxvariable":
                SelectedParallaxSlice.Variable = value;
                break;
            case "panelelementhighpriority":
                SelectedElement.IsHighPriority = value.ToBool();
                break;
            case "panelelementrighttoleft":
                SelectedElement.IsRightToLeft = value.ToBool();
                break;
            case "panelelementpadzeroes":
                SelectedElement.PadZeroes = value.ToBool();
                break;
            case "panelelementcounterdivisions":
                SelectedElement.CounterDivisions = value.ToInt();
                break;
            case "panelparallaxdivisions":
                SelectedParallaxSlice.Divisions = value.ToInt();
                break;
            case "panelparallaxmaxvalue":
                SelectedParallaxSlice.MaxValue = value.ToInt();
                break;
            case "panelelementmaxvalue":
                SelectedElement.MaxValue = value.ToInt();
                break;
            case "panelelementfont":
                SelectedElement.Font = value;
                break;
            case "panelelementnumberfont":
                SelectedElement.NumberFont = value;
                break;
            default:
                base.SetValue(parameter, value);
                break;
        }
        // Runs for every key that did not return early, including keys handled by the base class.
        // The container must exist at this point.
        RefreshUI();
        SelectedPanelContainer.IsDirty = true;
    }

    public override void SetRectangle(string parameter, Rect value)
    {
        // Coordinates are cast to int, which truncates toward zero, so an x of 10.7 stores 10.
        switch (parameter.ToLowerInvariant())
        {
            case "talkpad":
                SelectedPanelContainer.TalkpadX = (int)value.x;
                SelectedPanelContainer.TalkpadY = (int)value.y;
                SelectedPanelContainer.TalkpadWidth = (int)value.width;
                SelectedPanelContainer.TalkpadHeight = (int)value.height;
                break;
            default:
                base.SetRectangle(parameter, value);
                break;
        }
        RefreshUI();
        SelectedPanelContainer.IsDirty = true;
    }

    /// <summary>
    /// Runs button actions from the UI. Actions that change structure, such as adding, copying or
    /// deleting options, elements and slices, mark the container dirty and call ResetView so list
    /// indices are rebuilt. Path changes only refresh. File pickers and prompts are asynchronous,
    /// and their callbacks act on whichever panel is selected when they return.
    /// </summary>
    public override void DoAction(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "generateparallax":
                var pairs = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("16X Horizontal repeating pattern", "horizontal16"),
                    new KeyValuePair<string, string>("32X Horizontal repeating pattern", "horizontal32"),
                    new KeyValuePair<string, string>("32X32 Vertical repeating pattern", "vertical"),
                };
                // The popup returns the key from the chosen pair, with horizontal32 preselected.
                // The horizontal choices require the panel image to be 16 or 32 pixels wide
                // respectively.
                Singleton<LookupManager>.Instance.PopUp(pairs, "horizontal32", (selectedValue) =>
                {
                    switch (selectedValue)
                    {
                        case "horizontal16":
                            GenerateParallax(16);
                            break;
                        case "horizontal32":
                            GenerateParallax(32);
                            break;
                        case "vertical":
                            GenerateParallaxVertical();
                            break;
                    }
                }, "Parallax types");
                break;
            case "findreferences":
                if (SelectedPanelContainer == null)
                    return;
                Manager.ReferencesPopUp(SelectedPanelContainer.ID);
                break;
            case "newoption":
                Functions.OpenImage("Select Image for Option", (string path) =>
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        // A blank path, as from a cancelled picker, adds nothing. The icon path is
                        // stored through SetChildPath rather than as picked.
                        SelectedPanelContainer.Data.Options.Add(new PanelOption
                        {
                            OptionIconPath = SelectedPanelContainer.SetChildPath(path)
                        });
                        SelectedPanelContainer.IsDirty = true;
                        ResetView();
                    }
                });
                break;
            case "copyoption":
                // Appends a clone of the selected option to the end of the list. SelectedOption
                // must be non-null.
                SelectedPanelContainer.Data.Options.Add(SelectedOption.JSONClone());
                SelectedPanelContainer.IsDirty = true;
                ResetView();
                break;
            case "deleteoption":
                // The selection is reset after RemoveAt because later entries shift down by one,
                // so the old index would point at another option or past the end.
                SelectedPanelContainer.Data.Options.RemoveAt(SelectedOptionID);
                SelectedPanelContainer.IsDirty = true;
                SelectedOptionID = -1;
                ResetView();
                break;
            case "newelement":
                SelectedPanelContainer.Data.Elements.Add(new PanelElement());
                SelectedPanelContainer.IsDirty = true;
                ResetView();
                break;
            case "newparallaxslice":
                // Slices are normalised first, so Last() reads the normalised list.
                SelectedPanelContainer.Data.FixPanelSlices();
                var slice = new Assets.Scripts.Entities.PanelSlice();
                // The new slice top is halfway between the image height and the last slice's top,
                // using integer division. Height 224 and a last top of 160 give 192. Last() throws
                // on an empty list, so at least one slice must exist here.
                slice.SetTop((SelectedPanelContainer.ImageHeight + SelectedPanelContainer.Data.PanelSlices.Last().GetTop(SelectedPanelContainer.Data)) / 2, SelectedPanelContainer.Data);
                SelectedPanelContainer.Data.PanelSlices.Add(slice);
                SelectedPanelContainer.IsDirty = true;
                ResetView();
                break;
            case "copyelement":
                SelectedPanelContainer.Data.Elements.Add(SelectedElement.JSONClone());
                SelectedPanelContainer.IsDirty = true;
                ResetView();
                break;
            case "deleteelement":
                SelectedPanelContainer.Data.Elements.RemoveAt(SelectedElementID);
                SelectedPanelContainer.IsDirty = true;
                SelectedElementID = -1;
                ResetView();
                break;
            case "deleteparallaxslice":
                // The slice index is left unchanged. ResetView rebuilds the list, and
                // SelectedParallaxSlice returns null if the index is now out of range.
                SelectedPanelContainer.Data.PanelSlices.RemoveAt(SelectedParallaxSliceID);
                SelectedPanelContainer.IsDirty = true;
                // Slices are normalised again after the removal, before the list is rebuilt.
                SelectedPanelContainer.Data.FixPanelSlices();
                ResetView();
                break;
            case "newpanel":
                SFB.StandaloneFileBrowser.OpenFilePanelAsync("Select Image for Panel", SaveData.ProjectPath, "png", false, (paths) =>
                {
                    // Only a single chosen image continues; a cancelled picker yields no paths and
                    // stops here.
                    if (paths.Length != 1)
                    {
                        return;
                    }
                    var imgPath = paths[0];
                    SFB.StandaloneFileBrowser.SaveFilePanelAsync("Select Panel Path", SaveData.ProjectPath, "newpanel.panel", "panel", (path) =>
                    {
                        if (string.IsNullOrWhiteSpace(path))
                        {
                            return;
                        }

                        // The image path is stored relative to the new panel file, and the panel
                        // is then written as indented JSON.
                        var panel = new Panel
                        {
                            PanelImagePath = Functions.GetRelativePath(path, imgPath)
                        };

                        File.WriteAllText(
                            path,
                            JsonConvert.SerializeObject(panel, Formatting.Indented)
                        );
                        // Reloading data picks up the new file. It is then selected by its
                        // lower-cased file name without extension, so "Title.panel" becomes
                        // "title".
                        Manager.Instance.RefreshData();
                        SelectedPanelID = Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
                    });
                });
                break;
            case "copypanel":
                // Copy and rename report the new ID back so the selection follows the panel.
                SelectedPanelContainer.Copy((p) =>
                {
                    SelectedPanelID = p;
                });
                break;
            case "renamepanel":
                SelectedPanelContainer.Rename((p) =>
                {
                    SelectedPanelID = p;
                });
                break;
            case "deletepanel":
                SelectedPanelContainer.Delete();
                break;
            case "editimage":
                Functions.EditWithExternalTool(SelectedPanelContainer.ImagePath);
                break;
            case "editfireindicator":
                Functions.EditWithExternalTool(SelectedPanelContainer.FireIndicatorPath);
                break;
            case "editchoiceindicator":
                Functions.EditWithExternalTool(SelectedPanelContainer.ChoiceIndicatorPath);
                break;
            case "editparallaxoverlay":
                Functions.EditWithExternalTool(SelectedPanelContainer.ParallaxOverlayPath);
                break;
            case "editcopper":
                // When no copper file exists, a guide is generated first and the editor opens
                // after the confirmation. Otherwise the editor opens at once.
                if (!SelectedPanelContainer.CopperPathExists())
                {
                    Singleton<OverlayManager>.Instance.Prompt("Create copper guide", "How many colors to use?", "1", (result) =>
                    {
                        // A non-numeric or non-positive count cancels without creating a file.
                        if (!int.TryParse(result, out int colors))
                            return;
                        if (colors <= 0)
                            return;
                        var height = Functions_Drawing.GetHeightOfPng(SelectedPanelContainer.ImagePath);
                        // The guide has one 16-pixel column per colour and is as tall as the panel
                        // image, so 3 colours on a 200-pixel image give 48 by 200.
                        var image = new System.Drawing.Bitmap(colors * 16, height);

                        var colorTable = new List<System.Drawing.Color>();
                        Functions_Drawing.LoadPalette(colorTable, ProjectManager.ProjectPalettePath);

                        for (var x = 0; x < colors; x++)
                        {
                            // Palette indices start at the first copper index and wrap. First
                            // copper 15 with a 16-colour palette and 3 colours picks 15, 0 and 1.
                            var color = colorTable[(x + SelectedPanelContainer.SafeGetFirstCopper()) % colorTable.Count];
                            for (var dx = 0; dx < 16; dx++)
                            {
                                for (var y = 0; y < height; y++)
                                {
                                    image.SetPixel(dx + x * 16, y, color);
                                }
                            }
                        }

                        // The guide is saved at the container's copper path, which
                        // CopperPathExists checks. Later presses therefore skip the prompt as long
                        // as the file remains.
                        image.Save(SelectedPanelContainer.CopperPath());
                        Singleton<OverlayManager>.Instance.Confirm("Done", "Guide has been generated. Hint: Delete unused colors (set alpha to 0) to reduce the amount of copper changes.", () =>
                        {
                            EditCopper();
                        });
                    });

                    return;
                }
                EditCopper();
                break;
            case "changeimage":
                Functions.OpenImage("Select Image for Panel", (path) =>
                {
                    SelectedPanelContainer.ImagePath = path;
                    SelectedPanelContainer.IsDirty = true;
                    // Picking a new panel image marks the container dirty and refreshes without
                    // rebuilding the lists.
                    RefreshUI();
                });
                break;
            case "fireindicator":
                Functions.OpenImage("Select Image for Fire Indicator", (path) =>
                {
                    SelectedPanelContainer.FireIndicatorPath = path;
                    SelectedPanelContainer.IsDirty = true;
                    RefreshUI();
                });
                break;
            case "parallaxoverlay":
                Functions.OpenImage("Select Image for Parallax Overlay", (path) =>
                {
                    SelectedPanelContainer.ParallaxOverlayPath = path;
                    SelectedPanelContainer.IsDirty = true;
                    RefreshUI();
                });
                break;
            case "choiceindicator":
                Functions.OpenImage("Select Image for Choice Indicator", (path) =>
                {
                    SelectedPanelContainer.ChoiceIndicatorPath = path;
                    SelectedPanelContainer.IsDirty = true;
                    RefreshUI();
                });
                break;
            case "counterimage1":
                Functions.OpenImage("Select Image for Counter Image", (path) =>
                {
                    // Counter, bar and option images are stored through SetChildPath. Panel, fire
                    // indicator, choice indicator and overlay images are assigned as picked.
                    SelectedElement.CounterImage1 = SelectedPanelContainer.SetChildPath(path);
                    SelectedPanelContainer.IsDirty = true;
                    RefreshUI();
                });
                break;
            case "barimage":
                Functions.OpenImage("Select Image for Bar", (path) =>
                {
                    SelectedElement.BarImage = SelectedPanelContainer.SetChildPath(path);
                    SelectedPanelContainer.IsDirty = true;
                    RefreshUI();
                });
                break;
            case "optionimage":
                Functions.OpenImage("Select Image for Option", (path) =>
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        SelectedOption.OptionIconPath = SelectedPanelContainer.SetChildPath(path);
                        SelectedPanelContainer.IsDirty = true;
                        RefreshUI();
                    }
                });
                break;
            case "editoptionimage":
                Functions.EditWithExternalTool(SelectedPanelContainer.GetChildPath(SelectedOption.OptionIconPath));
                break;
            case "editcounterimage":
                Functions.EditWithExternalTool(SelectedPanelContainer.GetChildPath(SelectedElement.CounterImage1));
                break;
            case "editbarimage":
                Functions.EditWithExternalTool(SelectedPanelContainer.GetChildPath(SelectedElement.BarImage));
                break;
            default:
                base.DoAction(parameter);
                break;
        }
    }

    /// <summary>
    /// Asks for an output height, 192 by default, and starts the generator coroutine on the panel
    /// image. A non-integer height cancels.
    /// </summary>
    private void GenerateParallaxVertical()
    {
        Singleton<OverlayManager>.Instance.Prompt("Set output height", "", "192", (value) =>
        {
            if (!int.TryParse(value, out int outputHeight))
            {
                return;
            }
            // Starting the coroutine on the singleton instance lets the work run across frames as
            // a Unity coroutine.
            Singleton<PanelManager>.Instance.StartCoroutine(Singleton<PanelManager>.Instance.GenerateParallaxVertical(
                SelectedPanelContainer.ImagePath,
                outputHeight
            ));
        });
    }

    /// <summary>
    /// Turns a 32x32 tile into 32 frames side by side, each shifted one more row than the last,
    /// after a 32-pixel colour key at the left. The two yields let two frames pass before the
    /// blocking bitmap work begins.
    /// </summary>
    System.Collections.IEnumerator GenerateParallaxVertical(string imgpath, int imgHeight)
    {
        yield return null;
        yield return null;
        var image = BitmapHandler.LoadBitmap(imgpath);
        // Size is checked after loading. A wrong size stops the coroutine with a SimpleException
        // before any output is made.
        if (image.Width != 32 || image.Height != 32)
            throw new Assets.Scripts.SimpleException("Image must be 32x32 pixels wide");

        var lineColors = new HashSet<System.Drawing.Color>();
        // Width 1056 is the 32-pixel colour key plus 32 frames of 32 pixels each.
        var outputImg = new Bitmap(1056, imgHeight);
        using (var snoop = new BmpPixelSnoopScorpion(image))
        {
            for (var xx = 0; xx < 32; xx++)
                for (var yy = 0; yy < 32; yy++)
                    lineColors.Add(snoop.GetPixel(xx, yy));


            // The limit applies to the whole tile, not per line, and black counts like any other
            // colour here.
            if (lineColors.Count > 4)
                throw new Assets.Scripts.SimpleException("Must be no more than 4 colors in the image");
            // The key order is whatever order the set enumerates; it is not sorted.
            var colorsArray = lineColors.ToArray();

            // draw the colors
            for (var i = 0; i < colorsArray.Length; i++)
            {
                for (var xx = 0; xx < 8; xx++)
                {
                    // Each colour gets an 8-pixel-wide strip from row 1 down. Row 0 of the key is
                    // left unset.
                    for (var y = 1; y < imgHeight; y++)
                    {
                        outputImg.SetPixel(xx + (i * 8), y, colorsArray[i]);
                    }
                }
            }

            for (var x = 0; x < 32; x++)
            {
                for (var y = 0; y < 32; y++)
                {
                    // yPos starts at the frame number and advances one per output row, wrapping at
                    // 32. So frame 3 samples tile row 3 at output row 1 and row 0 at output row
                    // 30. Output column x*32+y+32 places frame x after the key.
                    var yPos = x;
                    for (var z = 1; z < imgHeight; z++)
                    {
                        outputImg.SetPixel(x * 32 + y + 32, z, snoop.GetPixel(y, yPos % 32));
                        yPos++;
                    }

                }
            }
        }

        SaveParallax(imgpath, outputImg);
    }

    private void EditCopper()
    {
        Functions.EditWithExternalTool(SelectedPanelContainer.CopperPath());
    }

    /// <summary>
    /// Returns zero when there is no panel or no matching selection. A slice reports only its top,
    /// as y.
    /// </summary>
    public override Vector2Int GetVector2(string parameter)
    {
        if (SelectedPanelContainer == null)
            return Vector2Int.zero;

        switch (parameter.ToLowerInvariant())
        {
            case "parallaxslice":
                if (SelectedParallaxSlice == null)
                    return Vector2Int.zero;
                return new Vector2Int(0, SelectedPanelContainer.Data.PanelSlices[SelectedParallaxSliceID].GetTop(SelectedPanelContainer.Data));
            case "fireindicator":
                return new Vector2Int(SelectedPanelContainer.FireIndicatorX, SelectedPanelContainer.FireIndicatorY);
            case "panelelement":
                if (SelectedElement == null)
                    return Vector2Int.zero;
                return new Vector2Int(SelectedElement.SuggestedX, SelectedElement.SuggestedY);
            case "paneloption":
                if (SelectedOption == null)
                    return Vector2Int.zero;
                return new Vector2Int(SelectedOption.SuggestedX, SelectedOption.SuggestedY);
        }

        return base.GetVector2(parameter);

    }

    /// <summary>
    /// Checks the current image width against 16 or 32 before asking anything. It then chains
    /// prompts for scroll rate and sine amplitude, and asks for wavelength only when the amplitude
    /// is positive. An unparseable scroll rate or wavelength cancels. Width and path are captured
    /// before the prompts return.
    /// </summary>
    private void GenerateParallax(int targetWidth)
    {
        var imgpath = SelectedPanelContainer.ImagePath;
        var width = SelectedPanelContainer.ImageWidth;

        if (width != targetWidth)
        {
            throw new Assets.Scripts.SimpleException("Parallax image must be exactly " + targetWidth + " pixels wide");
        }

        Singleton<OverlayManager>.Instance.Prompt("Set scroll offset", "Leave this at 1 unless you know what you're doing", "1", (value) =>
        {
            if (!Functions.ParseToDouble(value, out double scrollRate))
            {
                return;
            }

            Singleton<OverlayManager>.Instance.Prompt("Set sine amplitude", "Leave this at 0 unless you know what you're doing", "0", (b) =>
            {
                // The parse result is not checked here. Only an amplitude above zero leads to the
                // wavelength prompt; otherwise zeros are passed, which turns the wave off.
                Functions.ParseToDouble(b, out double sineAmplitude);

                if (sineAmplitude > 0)
                {
                    Singleton<OverlayManager>.Instance.Prompt("Set sine wavelength", "Leave this at 0 unless you know what you're doing", "0", (a) =>
                    {
                        if (!Functions.ParseToDouble(a, out double sineWavelength))
                        {
                            return;
                        }

                        Singleton<PanelManager>.Instance.StartCoroutine(Singleton<PanelManager>.Instance.GenerateParallax(
                            width,
                            imgpath,
                            scrollRate,
                            sineAmplitude,
                            sineWavelength
                        ));
                    });
                }
                else
                {
                    Singleton<PanelManager>.Instance.StartCoroutine(Singleton<PanelManager>.Instance.GenerateParallax(
                        width,
                        imgpath,
                        scrollRate,
                        0,
                        0
                    ));
                }
            });
        });
    }



    /// <summary>
    /// Builds 32 frames of a horizontally scrolling strip, each 32 pixels wide, after a 32-pixel
    /// per-line palette key. It then assigns each line's colours to four 8-pixel slots in the key.
    /// A line may hold at most four colours, with black taking one slot once it appears; more
    /// throws an exception naming the line.
    /// </summary>
    System.Collections.IEnumerator GenerateParallax(int width, string imgpath, double scrollRate, double sineamplitude, double sinewavelength)
    {
        yield return null;
        yield return null;
        var image = BitmapHandler.LoadBitmap(imgpath);
        if (image.Width != width)
            throw new Assets.Scripts.SimpleException("Image must be " + width.ToString() + " pixels wide");

        // Per-row colour sets, plus a 0/1 flag per row recording whether black has appeared on it.
        var lineColors = new HashSet<System.Drawing.Color>[image.Height];
        var lineFree = new int[image.Height];
        for (var i = 0; i < lineColors.Length; i++)
        {
            lineColors[i] = new HashSet<System.Drawing.Color>();
        }
        // The output has the same height as the source. Columns 0 to 31 hold the palette key, and
        // each frame fills 32 columns after it.
        var outputImg = new Bitmap(1056, image.Height);
        using (var snoop = new BmpPixelSnoopScorpion(image))
        {
            for (var xx = 0; xx < 32; xx++)
            {
                for (var yy = 0; yy < 32; yy++)
                {
                    // Column shift for frame xx. A scrollRate of 1 moves one pixel per frame, so
                    // frame 5, column 2 samples x 7. Fractional products truncate.
                    int xPos = yy + (int)(xx * scrollRate);

                    for (var z = 0; z < image.Height; z++)
                    {
                        // At 11.25 degrees per frame, the 32 frames take the wave through a full
                        // 360-degree turn.
                        var angle = xx * 11.25f;
                        // The wavelength is in rows: each row adds 360 / wavelength degrees, so
                        // the wave repeats every wavelength rows. A wavelength of zero disables
                        // the row term.
                        var sineangle = sinewavelength == 0 ? 0 : z * (360 / sinewavelength);
                        var sine = (int)(Mathf.Sin((angle + (float)sineangle) * Mathf.Deg2Rad) * (float)sineamplitude);
                        var pX = xPos + sine;
                        // Negative positions are wrapped into range before the modulo, since %
                        // keeps the sign in C#. With width 16, xPos 7 and sine -10, pX is -3, then
                        // 13.
                        while (pX < 0)
                        {
                            pX += width;
                        }
                        pX = pX % width;
                        var color = snoop.GetPixel(pX, z);

                        // Frame xx occupies columns 32+xx*32 to 63+xx*32.
                        outputImg.SetPixel(yy + (xx * 32) + 32, z, color);
                        // Pure black only sets the flag, so it takes one slot however often it
                        // appears. Every other distinct colour counts once.
                        if (color.R == 0 && color.G == 0 && color.B == 0)
                        {
                            lineFree[z] = 1;
                        }
                        else
                        {
                            lineColors[z].Add(color);
                            // With black on a line the limit is three other colours; without black
                            // it is four.
                            if (lineColors[z].Count + lineFree[z] > 4)
                            {
                                throw new Assets.Scripts.SimpleException("More than 4 colors on line " + z);
                            }
                        }
                    }
                }
            }
        }
        // colorsArray carries slot assignments from one line to the next, so a colour present on
        // consecutive lines keeps its slot.
        var colorsArray = new System.Drawing.Color[4];
        for (var i = 0; i < lineColors.Length; i++)
        {
            // Sorting by string gives a stable order for assigning new colours.
            var colors = lineColors[i].OrderBy(p => p.ToString()).ToList();
            var used = new bool[] { false, false, false, false };
            // Slot 0 is painted black for every line, but a fourth non-black colour can still
            // overwrite it below.
            AddColorToParallax(0, i, System.Drawing.Color.Black, outputImg);

            if (i > 0)
            {
                for (var j = (colors.Count - 1); j >= 0; j--)
                {
                    for (var k = 0; k < colorsArray.Length; k++)
                    {
                        if (colorsArray[k] == colors[j])
                        {
                            AddColorToParallax(k, i, colorsArray[k], outputImg);
                            used[k] = true;
                            colors.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            //if color is used, reuse spot and update it with this color.
            // if not, use any other spot and update it with this color.
            while (colors.Count > 0)
            {
                for (var j = 0; j < 4; j++)
                {
                    var slot = (j + 1) % 4;
                    if (!used[slot])
                    {
                        used[slot] = true;
                        colorsArray[slot] = colors[0];
                        AddColorToParallax(slot, i, colorsArray[slot], outputImg);
                        break;
                    }
                }
                // Each colour is removed after one pass. With at most four colours per line, a
                // free slot is always found.
                colors.RemoveAt(0);
            }
        }


        SaveParallax(imgpath, outputImg);
    }

    private void SaveParallax(string imgpath, Bitmap outputImg)
    {
        // The dialog proposes the source folder, name and extension. Substring(1) drops the dot,
        // so the source path must have an extension.
        SFB.StandaloneFileBrowser.SaveFilePanelAsync("Save new image to", Path.GetDirectoryName(imgpath), Path.GetFileNameWithoutExtension(imgpath), Path.GetExtension(imgpath).Substring(1), (path) =>
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            outputImg.Save(path);
            // After saving, the panel's image is switched to the new file, stored relative to the
            // panel's folder.
            SelectedPanelContainer.Data.PanelImagePath = Functions.GetRelativePath(SelectedPanelContainer.FolderPath, path);
            SelectedPanelContainer.SetDirty(true, true);
            RefreshUI();
        });
    }

    /// <summary>
    /// Paints eight pixels of row y for one palette slot; slot 3, for example, covers columns 24 to
    /// 31.
    /// </summary>
    private void AddColorToParallax(int offset, int y, System.Drawing.Color color, Bitmap outputImg)
    {
        for (var x = 0; x < 8; x++)
        {
            outputImg.SetPixel(offset * 8 + x, y, color);
        }
    }

    /// <summary>
    /// Writes a dragged position into the selected item and marks the panel dirty. Each case
    /// requires its item to be selected.
    /// </summary>
    public override void SetVector2(string parameter, Vector2Int value)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "parallaxslice":
                SelectedPanelContainer.Data.PanelSlices[SelectedParallaxSliceID].SetTop(value.y, SelectedPanelContainer.Data);
                // The top is read back after SetTop because the stored value may differ from the
                // requested y. Normalising may reorder slices, so the selection is found again by
                // that top. FindIndex returns -1 if no slice keeps that top, which clears the
                // selection.
                var newTop = SelectedPanelContainer.Data.PanelSlices[SelectedParallaxSliceID].GetTop(SelectedPanelContainer.Data);
                SelectedPanelContainer.Data.FixPanelSlices();
                SelectedParallaxSliceID = SelectedPanelContainer.Data.PanelSlices.FindIndex(p => p.GetTop(SelectedPanelContainer.Data) == newTop);
                ResetView();
                break;
            case "fireindicator":
                SelectedPanelContainer.FireIndicatorX = value.x;
                SelectedPanelContainer.FireIndicatorY = value.y;
                break;
            case "panelelement":
                SelectedElement.SuggestedX = value.x;
                SelectedElement.SuggestedY = value.y;
                break;
            case "paneloption":
                SelectedOption.X = value.x;
                SelectedOption.Y = value.y;
                break;
            default:
                base.SetVector2(parameter, value);
                break;
        }

        // Every case, including those handled by the base class, marks the panel dirty before the
        // refresh.
        SelectedPanelContainer.IsDirty = true;
        RefreshUI();
    }

}
