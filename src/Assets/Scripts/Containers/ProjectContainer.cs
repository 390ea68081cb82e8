/*
 * Wraps the JSON-stored Project and exposes settings that depend on the active Manager.Compiler or
 * target platform features. Many of them are forwarded to the separate PlatformData container.
 * Setters that write into PlatformData mark that container dirty rather than this one, while
 * project-level setters such as NGH and SetTargetPlatform mark this container. Timing helpers turn
 * LogicSpeed and OutputSpeed into frame rates through Functions.Frames, and FixFrames rescales
 * frame counts between them. SetTargetPlatform copies the per-platform palette and platform data
 * files before switching, so a new target starts from the current settings.
 */
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.Entities;
using BigGustave;
using Scorpion.Entities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System.Globalization;

public class ProjectContainer : ContainerBaseJSON<Project>
{
    public List<ProjectCommand> Commands
    {
        get
        {
            // Builds a new list filtered to the active compiler on every call, so adding to or
            // removing from the result does not change Data.Commands.
            return Data.Commands.Where(p => p.Compiler == Manager.Compiler).ToList();
        }
    }

    public float FPS
    {
        get
        {
            return Functions.Frames(Data.LogicSpeed);
        }
    }

    public override string Extension
    {
        get
        {
            return "sproject";
        }
    }

    public float SpeedAdjust
    {
        get
        {
            // Ratio of logic frame rate to the platform data's output rate. FrameAdjust below uses
            // Data.OutputSpeed instead, and inverts the ratio.
            return Functions.Frames(Data.LogicSpeed) / Functions.Frames(PlatformData.OutputSpeed);
        }
    }

    public float FrameAdjust
    {
        get
        {
            return Functions.Frames(Data.OutputSpeed) / Functions.Frames(Data.LogicSpeed);
        }
    }

    internal int MatchWord(string word)
    {
        var count = 0;

        Functions.Match(Data.StartupCodeBlock, word, ref count);

        foreach (var item in Commands)
        {
            Functions.Match(item.OnPress, word, ref count);
            Functions.Match(item.OnRelease, word, ref count);
        }
        return count;
    }
    
    /// <summary>
    /// Raises the count to minFrames, scales it by FrameAdjust and rounds up, then clamps it to
    /// minFrames..32767. Example: FrameAdjust 1.2 turns 10 into 12, and 0 with minFrames 1 becomes
    /// ceil(1.2) = 2.
    /// </summary>
    internal int FixFrames(int sourceFrames, int minFrames = 0)
    {
        sourceFrames = Mathf.Max(minFrames, sourceFrames);

        int fixedFrames = Mathf.CeilToInt(sourceFrames * FrameAdjust);

        fixedFrames = Mathf.Clamp(fixedFrames, minFrames, 32767);
        return fixedFrames;
    }

    public TargetPlatformContainer TargetPlatformContainer
    {
        get
        {
            return Data.TargetPlatformContainer;
        }
    }

    public PlatformDataContainer PlatformData
    {
        get
        {
            return Data.PlatformData;
        }
    }

    public GraphicModes GetGFXMode
    {
        get
        {
            return PlatformData.GetGFXMode;
        }
    }

    public bool Suggested24BitColor
    {
        get
        {
            // With no explicit choice stored, 24-bit colour follows whether the target requires
            // AGA. After any assignment, the stored value wins from then on.
            if (PlatformData.Uses24BitColor == null)
            {
                return TargetPlatformContainer.Amiga_AGARequired;
            }
            else
            {
                return PlatformData.Uses24BitColor.Value;
            }
        }
        set
        {
            PlatformData.Uses24BitColor = value;
        }
    }

    public int SpriteColorBank
    {
        get
        {
            return PlatformData.SpriteColorBank;
        }
        set
        {
            PlatformData.SpriteColorBank = value;
        }
    }

    public bool HasFeature(TargetPlatformFeatures feature)
    {
        return TargetPlatformContainer.HasFeature(feature);
    }

    public int StartingPaletteLine
    {
        get
        {
            return PlatformData.Data.StartingPaletteLine;
        }
        set
        {
            // Clamped to 0..MaxPaletteLines of the current line count; the getter returns the
            // stored value unchanged.
            PlatformData.Data.StartingPaletteLine = Mathf.Clamp(value, 0, TargetPlatformContainer.MaxPaletteLines(PlatformData.Data.PaletteLines));
        }
    }

    public int PaletteLines
    {
        get
        {
            return PlatformData.Data.PaletteLines;
        }
    }

    public int SplashScreenFrames
    {
        get
        {
            // Test mode always uses 2 frames, and ResourceManager versions below 2 always use 50.
            // Otherwise the stored value is used, but never below 10.
            if (Data.IsTestMode)
            {
                return 2;
            }
            else if ((int)ResourceManager.GetVersion() >= 2)
            {
                return Mathf.Max(Data.SplashScreenFrames, 10);
            }
            else
            {
                return 50;
            }
        }
        set
        {
            Data.SplashScreenFrames = Mathf.Max(value, 10);
        }
    }

    public int MaxActiveActors
    {
        get
        {
            // Stored unclamped, but always read back clamped to 1..256; the same holds for
            // MaxDormantActors.
            return Mathf.Clamp(PlatformData.Data.MaxActiveActors, 1, 256);
        }
        set
        {
            PlatformData.Data.MaxActiveActors = value;
            PlatformData.IsDirty = true;
        }
    }

    public int MaxDormantActors
    {
        get
        {
            return Mathf.Clamp(PlatformData.Data.MaxDormantActors, 1, 256);
        }
        set
        {
            PlatformData.Data.MaxDormantActors = value;
            PlatformData.IsDirty = true;
        }
    }

    /// <summary>
    /// Auto-detect version for games without music
    /// </summary>
    public MDSoundDrivers Suggested_MDSoundDriver
    {
        get
        {
            // Pico targets always get the Pico driver. MDSDRV falls back to XGM when the MML
            // dictionary is empty, so projects without music do not select it.
            if (HasFeature(TargetPlatformFeatures.pico))
            {
                return MDSoundDrivers.Pico;
            }
            if (Data.MDSoundDriver == MDSoundDrivers.MDSDRV && Manager.Instance.MMLDictionary.Count == 0)
            {
                return MDSoundDrivers.XGM;
            }
            return Data.MDSoundDriver;
        }
    }

    /// <summary>
    /// Mega Drive keeps separate fill sizes. JsonIgnore keeps these forwarding properties out of
    /// the project's serialized data, since the values live in PlatformData.
    /// </summary>
    [JsonIgnore]
    public int XFillSize
    {
        get
        {
            if (Manager.Compiler == Compilers.megadrive)
            {
                return PlatformData.Data.XFillSizeMD;
            }
            else
            {
                return PlatformData.Data.XFillSize;
            }
        }
        set
        {
            if (Manager.Compiler == Compilers.megadrive)
            {
                PlatformData.Data.XFillSizeMD = value;
            }
            else
            {
                PlatformData.Data.XFillSize = value;
            }
            PlatformData.IsDirty = true;
        }
    }

    [JsonIgnore]
    public int YFillSize
    {
        get
        {
            if (Manager.Compiler == Compilers.megadrive)
            {
                return PlatformData.Data.YFillSizeMD;
            }
            else
            {
                return PlatformData.Data.YFillSize;
            }
        }
        set
        {
            if (Manager.Compiler == Compilers.megadrive)
            {
                PlatformData.Data.YFillSizeMD = value;
            }
            else
            {
                PlatformData.Data.YFillSize = value;
            }
            PlatformData.IsDirty = true;
        }
    }

    public string NGH
    {
        get
        {
            // Shown as uppercase hex with no prefix.
            return $"{Data.NGH:X}";
        }
        set
        {
            // The text is parsed as hex. If parsing fails, int.TryParse writes 0 into Data.NGH,
            // and the container is still marked dirty.
            int.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out Data.NGH);
            IsDirty = true;
        }
    }

    public bool ADPCMB
    {
        get
        {
            // CD music disables ADPCM-B even on Neo Geo; otherwise it follows the neogeo feature.
            if (HasFeature(TargetPlatformFeatures.cd_music))
            {
                return false;
            }
            return HasFeature(TargetPlatformFeatures.neogeo);
        }
    }

    /// <summary>
    /// A null target means the current platform, so the file name is the platform name plus
    /// ".palette.png" under the project path.
    /// </summary>
    public string PalettePath(string target = null)
    {
        if (target == null)
        {
            target = Data.TargetPlatform;
        }
        return SaveData.ProjectPath + target + ".palette.png";
    }

    public string PlatformDataPath(string target = null)
    {
        if (target == null)
        {
            target = Data.TargetPlatform;
        }

        return SaveData.ProjectPath + target + ".platformdata";
    }

    /// <summary>
    /// Both "original" paths must be taken before Data.TargetPlatform changes, because
    /// PalettePath() and PlatformDataPath() read it. Existing files for the new target are never
    /// overwritten.
    /// </summary>
    public void SetTargetPlatform(string value)
    {
        var original = PalettePath();
        var dest = PalettePath(value);

        if (File.Exists(original) && !File.Exists(dest))
        {
            File.Copy(original, dest);
        }

        original = PlatformDataPath();
        dest = PlatformDataPath(value);

        if (File.Exists(original) && !File.Exists(dest))
        {
            File.Copy(original, dest);
        }

        Data.TargetPlatform = value;
        IsDirty = true;
    }
}
