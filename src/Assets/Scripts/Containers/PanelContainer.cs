/*
 * Wraps a JSON-stored Panel and derives export values from it, combining the panel's own fields
 * with project-wide state read through Manager.Instance and the active Manager.Compiler. Positions
 * and sizes are rounded to 8 with Functions.RoundToNearest8 when stored and again when read. On
 * read they are clamped either to fixed screen bounds or to the panel image, whose size is read
 * from the PNG at ImagePath on every access. SuggestedGap picks the colour or bitplane depth for
 * the panel's slot and hands it to CalculateGap to size the copper gap. Palette lines and centre
 * adjustment switch on the target compiler.
 */
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Scorpion.Entities;
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Assets.Scripts;

public class PanelContainer : ContainerBaseJSON<Panel>, ICopperRainbowContainer
{
    /// <summary>
    /// True only when the project targets the amiga_aga feature and the panel itself asks for
    /// Copper24; the panel flag alone is ignored on other targets.
    /// </summary>
    internal bool SuggestedCopper24
    {
        get
        {
            return (Manager.Instance.ProjectBase.HasFeature(TargetPlatformFeatures.amiga_aga) && Data.Copper24);
        }
    }

    public override string Extension
    {
        get
        {
            return "panel";
        }
    }

    public int MinimumCopper
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns false when no talkpad font is set. When the named font is missing from
    /// FontDictionary, it throws if verify is set and otherwise returns false.
    /// </summary>
    public bool HasTalkpad(bool verify)
    {
        if (string.IsNullOrWhiteSpace(Data.TalkpadFont))
        {
            return false;
        }
        if (!Manager.Instance.FontDictionary.ContainsKey(Data.TalkpadFont))
        {
            if (verify)
            {
                throw new SimpleException("Invalid font for talkpad " + ID);
            }
            return false;
        }
        return true;
    }

    public int SuggestedGap
    {
        get
        {
            // With SafetyRails off, the stored Gap is returned as entered, even if it is too small
            // for the palette.
            if (!Manager.Instance.ProjectBase.Data.SafetyRails)
            {
                return Data.Gap;
            }

            int suggestedGap;
            // A top panel is sized with the project's screen mode and palette, and a bottom panel
            // with its own mode and that mode's colour count. Any other slot keeps its stored gap
            // but never goes below 1.
            if (Data.PanelSlot == PanelSlot.Top)
            {
                suggestedGap = CalculateGap(Manager.Instance.ProjectBase.Data.GFXMode, Manager.Instance.ProjectBase.Data.PaletteColors);
            }
            else if (Data.PanelSlot == PanelSlot.Bottom)
            {
                suggestedGap = CalculateGap(Data.GFXMode, Data.GFXMode.RealColors());
            }
            else
            {
                return Mathf.Max(1, Data.Gap);
            }
            return suggestedGap;
        }
    }

    /// <summary>
    /// Returns the larger of the stored Gap and a gap computed from the work that must fit in it,
    /// in units of 57. Example: BPDepth 5 and 32 colours, without 24-bit colour, give
    /// requiredVBlank 10+41+6+5 = 62 and palette 33, so colorGap = (62+33+57)/57 = 2.
    /// </summary>
    private int CalculateGap(GraphicModes gfxMode, int palColors)
    {
        var gap = Data.Gap;

        int doubleBPL = gfxMode.BPDepth() * 2;
        int sprites = 9 + 32; //16x16 + 16x8 sprites
        int audio = 6;
        int convert = 5;
        int requiredVBlank = doubleBPL + sprites + audio + convert;

        // Adds one extra entry per 32 colours, so 64 colours count as 66.
        int palette = palColors + (palColors / 32);
        // The palette count is doubled above 32 colours (unless EHB) or whenever 24-bit colour is
        // suggested. For example, 64 colours become 132, which lifts the example above to
        // (62+132+57)/57 = 4.
        if ((palColors > 32 && gfxMode != GraphicModes.EHB) || Manager.Instance.ProjectBase.Suggested24BitColor) //EHB doesn't need double copies
        {
            palette *= 2;
        }

        // Adding 57 before the integer division is floor(x/57)+1, so the result is at least 1 even
        // when nothing is needed.
        int colorGap = (requiredVBlank + palette + 57) / 57;
        return Mathf.Max(gap, colorGap);
    }

    public int FirstCopper
    {
        get
        {
            return Data.FirstCopper;
        }
        set
        {
            Data.FirstCopper = value;
        }
    }

    public string ImagePath
    {
        get
        {
            return GetChildPath(Data.PanelImagePath);
        }
        set
        {
            Data.PanelImagePath = SetChildPath(value);
        }
    }

    public string FireIndicatorPath
    {
        get
        {
            return GetChildPath(Data.FireIndicatorPath);
        }
        set
        {
            Data.FireIndicatorPath = SetChildPath(value);
        }
    }

    public string ChoiceIndicatorPath
    {
        get
        {
            return GetChildPath(Data.ChoiceIndicatorPath);
        }
        set
        {
            Data.ChoiceIndicatorPath = SetChildPath(value);
        }
    }

    public string ParallaxOverlayPath
    {
        get
        {
            // Unlike the other image paths, this one joins FolderPath directly instead of using
            // GetChildPath.
            return FolderPath + "/" + Data.ParallaxOverlayPath;
        }
        set
        {
            // The incoming value is treated as relative to SaveData.ProjectPath and is stored
            // relative to this panel's folder.
            Data.ParallaxOverlayPath = Functions.GetRelativePath(FolderPath, SaveData.ProjectPath + value);
        }
    }

    public string SuggestedOptionSound
    {
        get
        {
            return Data.PanelOptionSound;
        }
        set
        {
            Data.PanelOptionSound = value;
        }
    }

    /// <summary>
    /// How many lines we need to trim off the top for rounding up panel height to 8 pixels. Placed in this field by PanelConversion at export time.
    /// </summary>
    public int TopTrim { get; internal set; }

    /// <summary>
    /// Neo Geo reads NeoGeoPaletteLines and calls Fix(16) on it, and every other compiler reads
    /// MegaDrivePaletteLines and calls Fix(4). The stored collection itself is returned, not a new
    /// one.
    /// </summary>
    public PaletteLineCollection GetPaletteLines(Compilers compiler)
    {
        PaletteLineCollection lines;
        if (compiler == Compilers.neogeo)
        {
            lines = Data.NeoGeoPaletteLines;
            lines.Fix(16);
        }
        else
        {
            lines = Data.MegaDrivePaletteLines;
            lines.Fix(4);
        }
        return lines;
    }

    public int FireIndicatorX
    {
        get
        {
            // Rounded, then clamped to 0..320 horizontally; the Y getter below clamps to 0..256.
            return Mathf.Clamp(Functions.RoundToNearest8(Data.FireIndicatorX, Manager.Compiler), 0, 320);
        }
        set
        {
            Data.FireIndicatorX = Functions.RoundToNearest8(value, Manager.Compiler);
        }
    }

    public int FireIndicatorY
    {
        get
        {
            return Mathf.Clamp(Functions.RoundToNearest8(Data.FireIndicatorY, Manager.Compiler), 0, 256);
        }
        set
        {
            Data.FireIndicatorY = Functions.RoundToNearest8(value, Manager.Compiler);
        }
    }

    public int ImageWidth
    {
        get
        {
            return Functions_Drawing.GetWidthOfPng(ImagePath);
        }
    }

    public int ImageHeight
    {
        get
        {
            return Functions_Drawing.GetHeightOfPng(ImagePath);
        }
    }

    public int TalkpadX
    {
        get
        {
            // Clamped to the last pixel of the panel image, so reading it opens the PNG each time.
            return Mathf.Clamp(Functions.RoundToNearest8(Data.TalkpadX, Manager.Compiler), 0, ImageWidth - 1);
        }
        set
        {
            Data.TalkpadX = Functions.RoundToNearest8(value, Manager.Compiler);
        }
    }

    public int TalkpadY
    {
        get
        {
            return Mathf.Clamp(Functions.RoundToNearest8(Data.TalkpadY, Manager.Compiler), 0, ImageHeight - 1);
        }
        set
        {
            Data.TalkpadY = Functions.RoundToNearest8(value, Manager.Compiler);
        }
    }

    public int TalkpadWidth
    {
        get
        {
            // Width is cut to ImageWidth - TalkpadX so the talkpad cannot run past the image's
            // right edge. Example: a 320-wide image with TalkpadX 304 limits the width to 16.
            return Mathf.Min(Functions.RoundToNearest8(Data.TalkpadWidth, Manager.Compiler), ImageWidth - TalkpadX);
        }
        set
        {
            Data.TalkpadWidth = Functions.RoundToNearest8(value, Manager.Compiler);
        }
    }

    public int TalkpadHeight
    {
        get
        {
            // Same limit vertically: the height is cut at the image's bottom edge below TalkpadY.
            return Mathf.Min(Functions.RoundToNearest8(Data.TalkpadHeight, Manager.Compiler), ImageHeight - TalkpadY);
        }
        set
        {
            Data.TalkpadHeight = Functions.RoundToNearest8(value, Manager.Compiler);
        }
    }

    /// <summary>
    /// Amiga/SScopeDAC has separate adjustments for hires and lowres, while MD has one
    /// </summary>
    public int PanelCenterAdjustment
    {
        get
        {
            // Mega Drive keeps one value, while the others keep one per project FMode.
            if (Manager.Compiler == Compilers.megadrive)
            {
                return Data.CenterAdjust_MegaDrive;
            }
            else
            {
                // If the current FMode has no entry, TryGetValue leaves value at 0, so the getter
                // returns 0 without adding a key.
                Data.CenterAdjustments.TryGetValue(Manager.Instance.ProjectBase.Data.FMode, out int value);
                return value;
            }
        }
        set
        {
            if (Manager.Compiler == Compilers.megadrive)
            {
                Data.CenterAdjust_MegaDrive = value;
            }
            else
            {
                Data.CenterAdjustments[Manager.Instance.ProjectBase.Data.FMode] = value;
            }
        }
    }

    public int SuggestedFadeOutFrames
    {
        get
        {
            // Never less than 1 frame, even when the stored value is 0 or negative.
            return Math.Max(1, Data.FadeOutFrames);
        }
    }

    internal void Select()
    {
        Singleton<PanelManager>.Instance.Open(ID);
    }

    /// <summary>
    /// Counts the word in the talkpad font and in each element's font. Digits elements check
    /// NumberFont, Text elements check Font, and other element types are skipped.
    /// </summary>
    internal int MatchWord(string word)
    {
        var count = 0;

        Functions.Match(Data.TalkpadFont, word, ref count);
        foreach (var element in Data.Elements)
        {
            switch (element.PanelElementType)
            {
                case PanelElement.PanelElementTypes.Digits:
                    Functions.Match(element.NumberFont, word, ref count);
                    break;
                case PanelElement.PanelElementTypes.Text:
                    Functions.Match(element.Font, word, ref count);
                    break;
            }
        }

        return count;
    }

    internal int FixPaletteLine(Compilers compiler, int paletteLine)
    {
        // Clamps a palette line into the Start..Max range of the compiler's collection;
        // GetPaletteLines, and its Fix call, runs once for each bound.
        return Mathf.Clamp(paletteLine, GetPaletteLines(compiler).Start, GetPaletteLines(compiler).Max);
    }
}
