using System.IO;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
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

    public static ProjectContainer ProjectContainer
    {
        get
        {
            return Manager.Instance.ProjectBase;
        }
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
        sb.AppendLine("FILE \"" + Path.GetFileName(Path.ChangeExtension(cuePath, ".iso")) + "\" BINARY");
        sb.AppendLine("  TRACK 01 MODE1/2048");
        sb.AppendLine("    INDEX 01 00:00:00");
        // CD music is numbered from track 2 in the order the compiler gives it (Compiler_Base)
        int track = 1;
        foreach (ISoundContainer container in Manager.Instance.SoundDictionary.Values)
        {
            if (container.MetaData().IsMusic)
            {
                ++track;
                sb.AppendLine("FILE \"" + Functions.GetRelativePath(Path.GetDirectoryName(cuePath) + Path.DirectorySeparatorChar, container.FilePath) + "\" WAVE");
                sb.AppendLine(string.Format("  TRACK {0:00} AUDIO", track));
                sb.AppendLine("    INDEX 01 00:00:00");
            }
        }
        File.WriteAllText(cuePath, sb.ToString());
    }

    public void InstantiatePaletteColors()
    {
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
            switch (Manager.Compiler)
            {
                case Compilers.amiga:
                    Manager.SetDefaultIcon(SaveData.ProjectPath);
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
            Compiler_Base.Instance = null;
        }
        Singleton<OverlayManager>.Instance.Confirm("Success!", "Compiled to " + SaveData.ProjectOutputPath, () => { });
    }

    public override void ResetView()
    {
        if (ProjectContainer != null && !File.Exists(ProjectPalettePath))
        {
            File.WriteAllBytes(ProjectPalettePath, Singleton<ResourceManager>.Instance.defaultPalette.bytes);
        }
        RefreshUI();
    }

    public override string GetValue(string parameter)
    {
        switch (parameter)
        {
            case "targetplatform":
                return ProjectContainer.Data.TargetPlatform;
        }
        return base.GetValue(parameter);
    }

    public override void SetValue(string parameter, string value)
    {
        switch (parameter)
        {
            case "targetplatform":
                ProjectContainer.SetTargetPlatform(value);
                Manager.Instance.RefreshData();
                break;
        }
    }
}
