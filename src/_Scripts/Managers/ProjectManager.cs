/*
 * Backs the project settings screen. The UI reads and writes project and platform settings by
 * parameter name through GetValue and SetValue, and edits the command list through DoAction. A
 * name that no case handles is matched by reflection against the public fields of the selected
 * project command; only GetValue then falls back to the base manager. SelectedCommandID is the
 * shared cursor that the list rows, the getters and the setters all use, and the list is rebuilt
 * after commands are added, removed or edited. ShortcutCompile compiles for the chosen target and
 * reports in an overlay, and GenerateCUE writes a CD cue sheet for the ISO and its music files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Scorpion.Entities;
using UnityEngine;

public class ProjectManager : ManagerBase<ProjectManager>
{
    public enum ExportOption
    {
        CompileOnly
    }

    [Header("Palette")]
    public PaletteEntry PaletteEntryTemplate;
    public Transform PaletteRoot;

    [Header("Controls")]
    public Transform CommandListRoot;
    /// <summary>
    /// -1 means nothing is selected. The value is not range-checked when it is set, so
    /// SelectedCommand tests its bounds and gives null for any index outside the list.
    /// </summary>
    private int SelectedCommandID = -1;

    /// <summary>
    /// Static, and read through Manager.Instance. ResetView and RefreshCommandList allow it to be
    /// null before they use it.
    /// </summary>
    public static ProjectContainer ProjectContainer
    {
        get
        {
            return Manager.Instance.ProjectBase;
        }
    }

    static PlatformDataContainer PlatformData
    {
        get
        {
            return ProjectContainer.PlatformData;
        }
    }

    ProjectCommand SelectedCommand
    {
        get
        {
            var commands = ProjectContainer.Commands;
            return SelectedCommandID >= 0 && SelectedCommandID < commands.Count ? commands[SelectedCommandID] : null;
        }
    }

    /// <summary>
    /// A field of the selected control, by its name in lower case (key, joystickport, the buttons, onpress, onrelease ...).
    /// </summary>
    static FieldInfo CommandField(string parameter)
    {
        // IgnoreCase lets a lower-case name from the UI find the field whatever its casing; only
        // public instance fields are searched.
        var field = typeof(ProjectCommand).GetField(parameter, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        // The Compiler field is reported as no field, so the generic get and set paths can neither
        // read nor change it.
        return field?.Name == nameof(ProjectCommand.Compiler) ? null : field;
    }

    public static string ProjectPalettePath
    {
        get
        {
            return ProjectContainer.PalettePath();
        }
    }

    public static void GenerateCUE(string cuePath)
    {
        var sb = new StringBuilder();
        // Data track: the ISO gets the CUE's name with .iso and is referenced by bare file name,
        // so it is expected in the same folder as the CUE.
        sb.AppendLine("FILE \"" + Path.GetFileName(Path.ChangeExtension(cuePath, ".iso")) + "\" BINARY");
        sb.AppendLine("  TRACK 01 MODE1/2048");
        sb.AppendLine("    INDEX 01 00:00:00");
        // CD music is numbered from track 2 in the order the compiler gives it (Compiler_Base)
        int track = 1;
        // Only sounds whose metadata marks them as music become tracks; with none, the sheet holds
        // just the data track.
        foreach (ISoundContainer container in Manager.Instance.SoundDictionary.Values)
        {
            if (container.MetaData().IsMusic)
            {
                ++track;
                // Each music file is referenced relative to the folder of the CUE sheet, which is
                // passed with a trailing separator.
                sb.AppendLine("FILE \"" + Functions.GetRelativePath(Path.GetDirectoryName(cuePath) + Path.DirectorySeparatorChar, container.FilePath) + "\" WAVE");
                // The {0:00} format pads to two digits: two music sounds give TRACK 02 and TRACK
                // 03.
                sb.AppendLine(string.Format("  TRACK {0:00} AUDIO", track));
                sb.AppendLine("    INDEX 01 00:00:00");
            }
        }
        // An existing file at cuePath is overwritten.
        File.WriteAllText(cuePath, sb.ToString());
    }

    public void InstantiatePaletteColors()
    {
        // One entry per palette index 0..255, each placed under PaletteRoot with its local layout
        // kept.
        for (int i = 0; i < 256; i++)
        {
            var entry = Instantiate(PaletteEntryTemplate, PaletteRoot, false);
            entry.Index = i;
        }
    }

    public void ShortcutCompile()
    {
        Manager.Instance.RefreshData();
        try
        {
            // Only these three targets compile. Any other returns silently with no overlay, but
            // the finally block still runs.
            switch (Manager.Compiler)
            {
                case Compilers.amiga:
                    Manager.SetDefaultIcon(SaveData.ProjectPath);
                    // Nothing is kept from the new compiler object; constructing it is the whole
                    // call here.
                    new Compiler_Amiga(ProjectContainer.PlatformData.MemorySaver, false);
                    break;
                case Compilers.megadrive:
                    new Compiler_MegaDrive(false);
                    break;
                case Compilers.neogeo:
                    new Compiler_NeoGeo(false, ProjectContainer.HasFeature(TargetPlatformFeatures.cd_music));
                    break;
                default:
                    return;
            }
        }
        catch (SimpleException e)
        {
            Singleton<OverlayManager>.Instance.Confirm("Error Compiling", e.Message, () => { });
            return;
        }
        finally
        {
            // Runs on every exit, including errors and the default return, so
            // Compiler_Base.Instance never outlives one compile call.
            Compiler_Base.Instance = null;
        }
        // Reached only when one of the three compile cases finished without throwing.
        Singleton<OverlayManager>.Instance.Confirm("Success!", "Compiled to " + SaveData.ProjectOutputPath, () => { });
    }

    public override void ResetView()
    {
        // The default palette is written only when a project is loaded and has no palette file
        // yet; an existing palette is never overwritten.
        if (ProjectContainer != null && !File.Exists(ProjectPalettePath))
        {
            File.WriteAllBytes(ProjectPalettePath, Singleton<ResourceManager>.Instance.defaultPalette.bytes);
        }
        RefreshCommandList();
        RefreshUI();
    }

    void RefreshCommandList()
    {
        // The list is rebuilt from scratch each time, so row order always matches command indices.
        Functions.DestroyChildren(CommandListRoot);
        if (ProjectContainer == null)
            return;
        var commands = ProjectContainer.Commands;
        for (int i = 0; i < commands.Count; i++)
        {
            var data = Instantiate(Manager.Instance.GenericListTemplate);
            data.transform.SetParent(CommandListRoot, false);
            // Each row carries the parameter name SelectedCommandID and its index as the value.
            // GetValue and SetValue match that name case-insensitively, so picking a row moves the
            // cursor.
            data.ID = nameof(SelectedCommandID);
            data.Value = i.ToString();
            data.OverrideLabel = commands[i].Name;
        }
    }

    public override void DoAction(string parameter)
    {
        // Lower-casing makes every action and parameter name case-insensitive here, in GetValue
        // and in SetValue.
        switch (parameter.ToLowerInvariant())
        {
            case "newcommand":
                ProjectContainer.Data.Commands.Add(new ProjectCommand(Manager.Compiler));
                // The new command is selected: with three commands it gets index 3.
                SelectedCommandID = ProjectContainer.Commands.Count - 1;
                break;
            case "deletecommand":
                // With nothing selected, the method returns before marking the project dirty or
                // refreshing.
                if (SelectedCommand == null)
                    return;
                ProjectContainer.Data.Commands.Remove(SelectedCommand);
                // The index is kept unless it now lies past the end. Deleting index 2 of three
                // gives min(2, 1) = 1, and deleting the only command gives -1, which means no
                // selection.
                SelectedCommandID = Mathf.Min(SelectedCommandID, ProjectContainer.Commands.Count - 1);
                break;
            default:
                // Unknown actions go to the base manager and skip the dirty flag and refresh
                // below.
                base.DoAction(parameter);
                return;
        }
        // Shared tail for both list edits: mark the project dirty, then rebuild the list and the
        // UI.
        ProjectContainer.IsDirty = true;
        RefreshCommandList();
        RefreshUI();
    }

    public override string GetValue(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "targetplatform":
                return ProjectContainer.Data.TargetPlatform;
            case "startupcodeblock":
                return ProjectContainer.Data.StartupCodeBlock;
            case "splashscreen":
                return ProjectContainer.Data.SplashScreen;
            case "logicspeed":
                return ProjectContainer.Data.LogicSpeed.ToString();
            case "safetyrails":
                return ProjectContainer.Data.SafetyRails.ToString();
            case "mdregion":
                return ProjectContainer.Data.MDRegion.ToString();
            case "mdsounddriver":
                return ProjectContainer.Data.MDSoundDriver.ToString();
            case "ngh":
                return ProjectContainer.NGH;
            case "splashscreenframes":
                return ProjectContainer.SplashScreenFrames.ToString();
            case "maxactiveactors":
                return ProjectContainer.MaxActiveActors.ToString();
            case "maxdormantactors":
                return ProjectContainer.MaxDormantActors.ToString();
            case "xfillsize":
                return ProjectContainer.XFillSize.ToString();
            case "yfillsize":
                return ProjectContainer.YFillSize.ToString();
            case "startingpaletteline":
                return ProjectContainer.StartingPaletteLine.ToString();
            case "spritecolorbank":
                return ProjectContainer.SpriteColorBank.ToString();
            case "uses24bitcolor":
            // Both names read and write the same setting.
            case "suggested24bitcolor":
                return ProjectContainer.Suggested24BitColor.ToString();
            case "ntsc":
                return PlatformData.NTSC.ToString();
            case "outputspeed":
                return PlatformData.OutputSpeed.ToString();
            case "spritemode":
                return PlatformData.SpriteMode.ToString();
            case "gfxmode":
                return PlatformData.GFXMode.ToString();
            case "mdplanemode":
                return PlatformData.MDPlaneMode.ToString();
            case "emulatedamiga":
                return PlatformData.EmulatedAmiga;
            case "emulatedfastram":
                return PlatformData.EmulatedFastRam.ToString();
            case "winuaeconfiguration":
                return PlatformData.WinUAEConfiguration;
            case "xoffset":
                return PlatformData.XOffset.ToString();
            case "fmode":
                return PlatformData.FMode.ToString();
            case "smoothscrolling":
                return PlatformData.SmoothScrolling.ToString();
            case "width":
                return PlatformData.Width.ToString();
            case "doublecopper":
                return PlatformData.SuggestedDoubleCopper.ToString();
            case "memorysaver":
                return PlatformData.MemorySaver.ToString();
            case "crunchmode":
                return PlatformData.CrunchMode.ToString();
            case "selectedcommandid":
                return SelectedCommandID.ToString();
        }
        // Not a project or platform setting, so try a field of the selected command. With no
        // selection the result is an empty string. Invariant culture keeps numbers such as 1.5
        // free of a local decimal comma.
        var field = CommandField(parameter);
        if (field != null)
            return SelectedCommand == null ? "" : Convert.ToString(field.GetValue(SelectedCommand), CultureInfo.InvariantCulture);
        return base.GetValue(parameter);
    }

    public override void SetValue(string parameter, string value)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "targetplatform":
                ProjectContainer.SetTargetPlatform(value);
                // Changing the target platform also refreshes the manager's data.
                Manager.Instance.RefreshData();
                break;
            case "startupcodeblock":
                ProjectContainer.Data.StartupCodeBlock = value;
                ProjectContainer.IsDirty = true;
                break;
            case "splashscreen":
                ProjectContainer.Data.SplashScreen = value;
                ProjectContainer.IsDirty = true;
                break;
            case "logicspeed":
                ProjectContainer.Data.LogicSpeed = value.ToEnum<LogicSpeedModes>();
                ProjectContainer.IsDirty = true;
                break;
            case "safetyrails":
                ProjectContainer.Data.SafetyRails = value.ToBool();
                ProjectContainer.IsDirty = true;
                break;
            case "mdregion":
                ProjectContainer.Data.MDRegion = value.ToEnum<MDRegions>();
                ProjectContainer.IsDirty = true;
                break;
            case "mdsounddriver":
                ProjectContainer.Data.MDSoundDriver = value.ToEnum<MDSoundDrivers>();
                ProjectContainer.IsDirty = true;
                break;
            case "ngh":
                ProjectContainer.NGH = value;
                break;
            case "splashscreenframes":
                ProjectContainer.SplashScreenFrames = value.ToInt();
                ProjectContainer.IsDirty = true;
                break;
            case "maxactiveactors":
                ProjectContainer.MaxActiveActors = value.ToInt();
                break;
            case "maxdormantactors":
                ProjectContainer.MaxDormantActors = value.ToInt();
                break;
            case "xfillsize":
                ProjectContainer.XFillSize = value.ToInt();
                break;
            case "yfillsize":
                ProjectContainer.YFillSize = value.ToInt();
                break;
            case "startingpaletteline":
                ProjectContainer.StartingPaletteLine = value.ToInt();
                PlatformData.IsDirty = true;
                break;
            case "spritecolorbank":
                ProjectContainer.SpriteColorBank = value.ToInt();
                break;
            case "uses24bitcolor":
            case "suggested24bitcolor":
                ProjectContainer.Suggested24BitColor = value.ToBool();
                break;
            case "ntsc":
                PlatformData.NTSC = value.ToBool();
                break;
            case "outputspeed":
                PlatformData.OutputSpeed = value.ToEnum<SpeedModes>();
                break;
            case "spritemode":
                PlatformData.SpriteMode = value.ToEnum<SpriteModes>();
                break;
            case "gfxmode":
                PlatformData.GFXMode = value.ToEnum<GraphicModes>();
                break;
            case "mdplanemode":
                // Written through PlatformData.Data, so the platform data is marked dirty here
                // explicitly.
                PlatformData.Data.MDPlaneMode = value.ToEnum<MegaDrivePlaneModes>();
                PlatformData.IsDirty = true;
                break;
            case "emulatedamiga":
                PlatformData.EmulatedAmiga = value;
                break;
            case "emulatedfastram":
                PlatformData.EmulatedFastRam = value.ToInt();
                break;
            case "winuaeconfiguration":
                PlatformData.WinUAEConfiguration = value;
                break;
            case "xoffset":
                PlatformData.XOffset = value.ToInt();
                break;
            case "fmode":
                PlatformData.FMode = value.ToInt();
                break;
            case "smoothscrolling":
                PlatformData.SmoothScrolling = value.ToBool();
                break;
            case "width":
                PlatformData.Width = value.ToInt();
                PlatformData.Data.FixBufferWidth();
                break;
            case "doublecopper":
                PlatformData.DoubleCopper = value.ToBool();
                break;
            case "memorysaver":
                PlatformData.MemorySaver = value.ToEnum<MemorySaver>();
                break;
            case "crunchmode":
                PlatformData.CrunchMode = value.ToEnum<CrunchMode>();
                break;
            case "selectedcommandid":
                // Not range-checked here; an out-of-range value simply makes SelectedCommand null.
                SelectedCommandID = value.ToInt();
                break;
            default:
                var field = CommandField(parameter);
                // An unknown name, or no selected command, is ignored silently, and RefreshUI is
                // skipped.
                if (field == null || SelectedCommand == null)
                    return;
                // Enum fields are parsed by member name, ignoring case; other types go through
                // Convert.ChangeType with invariant culture, so "3" becomes int 3. Text that does
                // not parse throws from Enum.Parse or Convert.
                field.SetValue(SelectedCommand, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, value, true) : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
                ProjectContainer.IsDirty = true;
                // The list is rebuilt because an edited field can change a row's label, which is
                // the command's Name.
                RefreshCommandList();
                break;
        }
        // Every handled case ends here, so the UI always reflects the new value.
        RefreshUI();
    }
}
