/*
 * Stores application settings as string key/value pairs in one SaveDataContainer whose file lives
 * beside the executable. Every typed property reads through GetValue and writes through SetValue,
 * which also marks the container dirty. Most project and output paths derive from the stored
 * ProjectFile setting, and output paths also depend on the current project's target platform.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Formatters;
using System.Text.RegularExpressions;

using Assets.Scripts.Containers;

using UnityEngine;

using static ProjectManager;
using Scorpion.Entities;

public static class SaveData {
    /// <summary>
    /// After Functions.TrimToLowerInvariant, every character outside a-z and 0-9 becomes an
    /// underscore, e.g. "my game!" gives "my_game_".
    /// </summary>
    internal static string ProjectNameSafe => Regex.Replace(Functions.TrimToLowerInvariant(ProjectName), "[^a-z0-9]", "_");
    internal static string ProjectNameSafeShort {
        get {
            var v = ProjectNameSafe;
            // Cut to 8 characters, e.g. "space_shooter" gives "space_sh".
            if (v.Length > 8) {
                return v.Substring(0, 8);
            }
            return v;
        }
    }

    /// <summary>
    /// The default applies only when the key is absent; a stored empty value is returned as is.
    /// </summary>
    internal static string GetValue(string key, string defaultValue = null) {
        if (!Instance.Data.Values.ContainsKey(key)) {
            return defaultValue;
        }
        return Instance.Data.Values[key];
    }

    internal static void SetValue(string key, string value) {
        Instance.Data.Values[key] = value;
        Instance.IsDirty = true;
    }

    /// <summary>
    /// Only the key's presence matters. The first call for an extension records it and returns
    /// true, and later calls return false.
    /// </summary>
    internal static bool HasNotBeenWarnedAboutExt(string ext) {
        string key = "extWarning" + ext;

        if (Instance.Data.Values.ContainsKey(key)) return false;

        SetValue(key, true.ToString());
        return true;
    }

    public static string WorkbenchExportPath {
        get => GetValue("WorkbenchExportPath", "game.lha");
        set => SetValue("WorkbenchExportPath", value);
    }

    /// <summary>
    /// When ProjectFile is unset, Path.GetDirectoryName(null) returns null and this yields just
    /// "/".
    /// </summary>
    public static string ProjectPath => Path.GetDirectoryName(ProjectFile) + "/";

    public static string SafeProjectPath {
        get {
            // Returns null instead of a path whose folder does not exist.
            if (Directory.Exists(ProjectPath)) return ProjectPath;
            return null;
        }
    }

    public static string PlatformAssetsPath {
        get {
            var path = ProjectPath + "/platform_assets/";
            // Reading this property creates the folder as a side effect.
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }

    public static string ProjectFile {
        get => GetValue("ProjectFile");
        set => SetValue("ProjectFile", value);
    }

    public static string TiledProjectPath => ProjectPath + "/" + Path.GetFileNameWithoutExtension(ProjectFile) + ".tiled-project";

    public static string WebExportPath {
        get {
            var path = GetValue("WebExportPath");
            // Falls back to the project folder when unset or whitespace.
            if (string.IsNullOrWhiteSpace(path)) return ProjectPath;
            return path;
        }
        set => SetValue("WebExportPath", value);
    }

    public static string WinUAE { get => GetValue("WinUAE"); set => SetValue("WinUAE", value); }
    public static string FSUAE { get => GetValue("FSUAE"); set => SetValue("FSUAE", value); }
    public static string Pico8Path { get => GetValue("Pico8Path"); set => SetValue("Pico8Path", value); }
    public static string Win64Export { get => GetValue("Win64Export"); set => SetValue("Win64Export", value); }

    public static string BackbonePath { get => GetValue("BackbonePath"); set => SetValue("BackbonePath", value); }

    public static ExportOption LastExport {
        // Stored per compiler under the compiler name plus "Export", e.g. "amigaExport". It
        // defaults to CompileOnly.
        get => Functions.ToEnum<ExportOption>(GetValue(Manager.Compiler.ToString() + "Export", ExportOption.CompileOnly.ToString()));
        set => SetValue(Manager.Compiler.ToString() + "Export", value.ToString());
    }

    public static string ProjectOutputBasePath => Functions.FixPath(ProjectPath + "output\\");
    public static string ProjectOutputPath => Functions.FixPath(ProjectOutputBasePath + Singleton<Manager>.Instance.ProjectBase.Data.TargetPlatform + "\\");
    public static string ProjectOutputNeoHashPath => ProjectOutputPath + "NeoGeo.xml";
    public static string StartupSequencePath => ProjectOutputPath + @"/S/Startup-Sequence";
    /// <summary>
    /// Uses the raw ProjectName, while the ISO, CUE and CHD paths below use ProjectNameSafe.
    /// </summary>
    public static string ADFPath => ProjectOutputPath + (ProjectName + ".adf");
    /// <summary>
    /// Decides the .32x versus .bin extension of the Mega Drive output.
    /// </summary>
    public static bool Is32X => Singleton<Manager>.Instance.ProjectBase.TargetPlatformContainer.HasFeature(TargetPlatformFeatures.megadrive_32x);
    public static string ProjectMegaDriveFile => Is32X ? ProjectName + ".32x" : ProjectName + ".bin";
    public static string ProjectMegaDrivePath => ProjectOutputPath + ProjectMegaDriveFile;
    /// <summary>
    /// ProjectPath ends in "/", so GetDirectoryName strips only that slash and GetFileName returns
    /// the last folder, e.g. "C:/games/foo/" gives "foo".
    /// </summary>
    public static string ProjectName => Path.GetFileName(Path.GetDirectoryName(ProjectPath));
    public static string ExePath => Application.dataPath + "/../";

    /// <summary>
    /// Created on first use of the class; every Get and SetValue call goes through it.
    /// </summary>
    private static SaveDataContainer Instance = new SaveDataContainer { FilePath = ExePath + "settings.savedata" };
    public static double Scale {
        get {
            double ret;
            // An unset value parses from "0", so the default scale is 0.
            Functions.ParseToDouble(GetValue("Scale", "0"), out ret);
            return ret;
        }
        set => SetValue("Scale", value.ToString());
    }

    /// <summary>
    /// Logs sit in the output folder and are named per platform, e.g. build.&lt;platform&gt;.log
    /// and debug.&lt;platform&gt;.json.
    /// </summary>
    public static string BuildLogPath => Functions.FixPath(ProjectPath + @"output\build." + Singleton<Manager>.Instance.ProjectBase.Data.TargetPlatform + ".log");
    public static string DebugLogPath => Functions.FixPath(ProjectPath + @"output\debug." + Singleton<Manager>.Instance.ProjectBase.Data.TargetPlatform + ".json");

    public static string ISOPath => ProjectOutputPath + ProjectNameSafe + ".iso";
    public static string CUEPath => ProjectOutputPath + ProjectNameSafe + ".cue";
    public static string CHDPath => ProjectOutputPath + ProjectNameSafe + ".chd";
}
