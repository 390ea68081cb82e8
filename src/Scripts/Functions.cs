/*
 * A static helper class of extension methods and utilities shared across the editor and its
 * compiler. It holds lookup tables that map entity variable names to byte offsets and sizes, and
 * GetEntityOffsets resolves names such as "actor_x" against them. It also covers look direction
 * flips, parsing and 68K value sizing, and file search and copying. Containers are loaded from the
 * project folder and then from a chain of platform asset folders into a SortedDictionary keyed by
 * ID, so later loads replace earlier entries with the same ID. Textures are cached in the shared
 * TextureCache, and the rest spans JSON cloning, external tool launching, UI rect and keyboard
 * helpers, and sound clip creation.
 */
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.VM;
using CaldaZa;
using M68K_CSharp;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Scorpion.Entities;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;


public static class Functions
{
    /// <summary>
    /// Values returned by PressedCommand. None means no command this frame, or that a focused UI
    /// element other than a copy-paste selector owns the keyboard.
    /// </summary>
    public enum PressedCommandTypes { None, SelectAll, Undo, Redo, Copy, Cut, Paste, GoUp, GoDown, GoLeft, GoRight }
    /// <summary>
    /// GetEntityOffsets uses the position of each name here as the entityType result, so the order
    /// matters: "actor" is 0, "player" 1, "projectile" 2 and "new" 3.
    /// </summary>
    public static string[] EntityTypes =  { "actor", "player", "projectile", "new" };
    /// <summary>
    /// Each entry holds a name, a description, a byte offset and, where given, an expansion mode
    /// that sets its size through ToByteSize. Entries can overlap: var12f and var12l cover the same
    /// four bytes at 28 as var1 and var2 at 28 and 30. Offsets restart at 0 for the defaultvar and
    /// control groups, so an offset only has meaning within its group. Lookup uses FindIndex by
    /// exact name, so the first entry with a given name wins.
    /// </summary>
    public static EntityVariableType[] EntityVariableTypes = {
        new EntityVariableType("x", "X position", 0, ExpansionModes.Fraction),
        new EntityVariableType("y", "Y position", 4, ExpansionModes.Fraction),
        new EntityVariableType("xspeed", "X speed", 8, ExpansionModes.Fraction),
        new EntityVariableType("yspeed", "Y speed", 12, ExpansionModes.Fraction),
		new EntityVariableType("z", "Z-Order", 16),
        new EntityVariableType("animation", "Current animation", 18),
        new EntityVariableType("lookdir", "Current look direction", 20),
		new EntityVariableType("type", "Current type", 22),
        new EntityVariableType("var1", "Generic variable", 28),
        new EntityVariableType("var2", "Generic variable", 30),
        new EntityVariableType("var3", "Generic variable", 32),
        new EntityVariableType("var4", "Generic variable", 34),
        new EntityVariableType("var5", "Generic variable", 36),
        new EntityVariableType("var6", "Generic variable", 38),
        new EntityVariableType("var12f", "Fractional actor variable (uses vars 1-2)", 28, ExpansionModes.Fraction),
        new EntityVariableType("var34f", "Fractional actor variable (uses vars 3-4)", 32, ExpansionModes.Fraction),
        new EntityVariableType("var56f", "Fractional actor variable (uses vars 5-6)", 36, ExpansionModes.Fraction),
        new EntityVariableType("var12l", "Long actor variable (uses vars 1-2)", 28, ExpansionModes.Long),
        new EntityVariableType("var34l", "Long actor variable (uses vars 3-4)", 32, ExpansionModes.Long),
        new EntityVariableType("var56l", "Long actor variable (uses vars 5-6)", 36, ExpansionModes.Long),
        new EntityVariableType("controller", "The current controller", 40),
        new EntityVariableType("isonplatform", "Is currently on a platform?", 46, ExpansionModes.Byte),
        new EntityVariableType("ismoving", "Is currently moving?", 47, ExpansionModes.Byte),
        new EntityVariableType("shrink_x", "The amount of X (width) shrink", 48, ExpansionModes.Byte),
        new EntityVariableType("shrink_y", "The amount of Y (height) shirnk", 49, ExpansionModes.Byte),
        new EntityVariableType("rendermode","The actor's render mode", 50),
        new EntityVariableType("framedelay","Delay until the next animation frame", 52),
        new EntityVariableType("attackdelay","Delay until can attack again", 54),
        new EntityVariableType("uniqueid","The Unique ID of the Actor", 56),
        new EntityVariableType("spawnerid","The Unique ID of the Actor's spawner/parent", 58),
        new EntityVariableType("frame","The current animation frame", 60),
        new EntityVariableType("origin_x","The origin x position", 42),
        new EntityVariableType("origin_y","The origin y position", 44),
        new EntityVariableType("node","The current node path node (or pattern frame)", 62),
        new EntityVariableType("timer","Number of frames until ontimer or yield expires", 64),
        new EntityVariableType("rotation","Actor rotation (0-359 degrees)", 24, ExpansionModes.Fraction),
        new EntityVariableType("tag","Category tag", 62),

        new EntityVariableType("defaultvar1", "Default var 1", 0, ExpansionModes.Word),
        new EntityVariableType("defaultvar2", "Default var 2", 2, ExpansionModes.Word),
        new EntityVariableType("defaultvar3", "Default var 3", 4, ExpansionModes.Word),
        new EntityVariableType("defaultvar4", "Default var 4", 6, ExpansionModes.Word),
        new EntityVariableType("defaultvar5", "Default var 5", 8, ExpansionModes.Word),
        new EntityVariableType("defaultvar6", "Default var 6", 10, ExpansionModes.Word),

        new EntityVariableType("controlx", "Control X Direction", 0, ExpansionModes.Word),
        new EntityVariableType("controly", "Control Y Direction", 2, ExpansionModes.Word),
        new EntityVariableType("controlfire", "Control Fire State", 4, ExpansionModes.Word),
        new EntityVariableType("controljump", "Control Jump State", 6, ExpansionModes.Word),
        new EntityVariableType("controljumpcontrols", "Control Jump Setup", 8, ExpansionModes.Word),
        new EntityVariableType("controlattackcontrols", "Control Attack Setup", 10, ExpansionModes.Word),
        new EntityVariableType("controlboostleft", "Control Boost Left", 12, ExpansionModes.Fraction),
        new EntityVariableType("controlboostright", "Control Boost Right", 16, ExpansionModes.Fraction),
        new EntityVariableType("controlboostup", "Control Boost Up", 20, ExpansionModes.Fraction),
        new EntityVariableType("controlboostdown", "Control Boost Down", 24, ExpansionModes.Fraction),
        new EntityVariableType("controlboostleftaccel", "Control Boost Left Acceleration", 28, ExpansionModes.Fraction),
        new EntityVariableType("controlboostrightaccel", "Control Boost Right Acceleration", 32, ExpansionModes.Fraction),
        new EntityVariableType("controlboostupaccel", "Control Boost Up Acceleration", 36, ExpansionModes.Fraction),
        new EntityVariableType("controlboostdownaccel", "Control Boost Down Acceleration", 40, ExpansionModes.Fraction),

        new EntityVariableType("controlmousex", "Mouse Screen X", 44, ExpansionModes.Word),
        new EntityVariableType("controlmousey", "Mouse Screen Y", 46, ExpansionModes.Word),
        new EntityVariableType("controlbuttons", "Button state (including extended buttons)", 48, ExpansionModes.Word),
        new EntityVariableType("controlhitbuttons", "Button hit state (including extended buttons)", 50, ExpansionModes.Word),

        new EntityVariableType("animationflags", "Flags for current animation", 14, ExpansionModes.Byte),
        new EntityVariableType("animationtag", "Tag in current animation", 12, ExpansionModes.Word),
        new EntityVariableType("xfacing", "-1=Left 0=Middle 1=Right", 20, ExpansionModes.Word),
        new EntityVariableType("yfacing", "-1=Up 0=Middle 1=Down", 20, ExpansionModes.Word),
    };


    /// <summary>
    /// Filled by GetTexture and keyed by the separator-fixed path. Nothing here removes entries, so
    /// a texture is read from disk only once for the life of the cache.
    /// </summary>
    public static Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>();

    public static string[] VariableForbidList = { "=", "+", "-", "/", "*", ".", "{", "}", "~", ":" };
    /// <summary>
    /// A custom numeric format: "0." followed by many optional digits. It prints a double without
    /// exponent notation and without trailing zeros, and FixDecimals then truncates the result.
    /// </summary>
    public const string DoubleFixedPoint = "0." + "###################################################################################################################################################################################################################################################################################################################################################";


    #region Extensions

    /// <summary>
    /// Calculates a suggested tag based on a base tag, and a fallback ID.
    /// The base is the baseTag.
    /// But if that's none or empty, then the tag is id.
    /// But if that ends in "_l" or "_r", the id loses those characters.
    /// </summary>
    /// <param name="baseTag"></param>
    /// <param name="id"></param>
    /// <returns>The suggested tag string</returns>
    public static string SuggestedTag(this string baseTag, string id)
    {
        // IsNoneOrEmpty also treats "0" and "none" as empty, so a base tag of "none" falls back to
        // the id. If the id is empty as well, baseTag is returned unchanged, even if null.
        if (baseTag.IsNoneOrEmpty() && !id.IsNoneOrEmpty())
        {
            // The suffix test ignores case, but Substring keeps the original casing. For example,
            // "Walk_L" becomes "Walk".
            if (id.ToLowerInvariant().EndsWith("_l") || id.ToLowerInvariant().EndsWith("_r"))
            {
                return id.Substring(0, id.Length - 2);
            }
            else
            {
                return id;
            }
        }
        else
        {
            return baseTag;
        }
    }


    /// <summary>
    /// Only the MARS and AmigaSpritePanel slots count as special. Every other slot returns false.
    /// </summary>
    public static bool IsSpecial(this PanelSlot panel)
    {
        return panel == PanelSlot.MARS || panel == PanelSlot.AmigaSpritePanel;
    }
    public static bool IsBackground(this PanelSlot panel) => panel == PanelSlot.Parallax_MD || panel.IsAmigaBackground();
    public static bool IsAmigaBackground(this PanelSlot panel) => panel == PanelSlot.AmigaCopperSky || panel == PanelSlot.AmigaSpriteParallax;
    /// <summary>
    /// Diagonals count for both of their axes. For example, upleft is both LeftFacing and UpFacing,
    /// so a diagonal is flipped on whichever axis is asked for.
    /// </summary>
    public static bool LeftFacing(this LookDirs lookdir) => lookdir == LookDirs.left || lookdir == LookDirs.upleft || lookdir == LookDirs.downleft;
    public static bool RightFacing(this LookDirs lookdir) => lookdir == LookDirs.right || lookdir == LookDirs.upright || lookdir == LookDirs.downright;
    public static bool UpFacing(this LookDirs lookdir) => lookdir == LookDirs.up || lookdir == LookDirs.upright || lookdir == LookDirs.upleft;
    public static bool DownFacing(this LookDirs lookdir) => lookdir == LookDirs.down || lookdir == LookDirs.downright || lookdir == LookDirs.downleft;
    /// <summary>
    /// Depends on the numeric layout of LookDirs: each right-facing value sits exactly 2 above its
    /// left-facing counterpart, so subtracting or adding 2 mirrors it horizontally. For example,
    /// upright becomes upleft. Pure up and down are returned unchanged.
    /// </summary>
    public static LookDirs XFlipped(this LookDirs lookdir)
    {
        if (lookdir.RightFacing()) return lookdir - 2;
        if (lookdir.LeftFacing()) return lookdir + 2;
        return lookdir;
    }

    /// <summary>
    /// Same arithmetic as XFlipped, but down-facing values sit 6 above their up-facing
    /// counterparts. The down test comes first, so downleft maps to upleft and keeps its horizontal
    /// side.
    /// </summary>
    public static LookDirs YFlipped(this LookDirs lookdir)
    {
        if (lookdir.DownFacing()) return lookdir - 6;
        if (lookdir.UpFacing()) return lookdir + 6;
        return lookdir;
    }
    public static bool IsBox(this FrameEventType frameEventType) => frameEventType == FrameEventType.MeleeBox || frameEventType == FrameEventType.HurtBox;

    /// <summary>
    /// A suffix of "_l" or "_r" marks a name as a mirrored pair. The tests trim and ignore case,
    /// and a null or blank value never counts.
    /// </summary>
    public static bool CanAutoFlip(this string value) => value.IsAutoFlipLeft() || value.IsAutoFlipRight();
    public static bool IsAutoFlipLeft(this string value) => string.IsNullOrWhiteSpace(value) ? false : value.TrimToLowerInvariant().EndsWith("_l");
    public static bool IsAutoFlipRight(this string value) => string.IsNullOrWhiteSpace(value) ? false : value.TrimToLowerInvariant().EndsWith("_r");

    /// <summary>
    /// Replaces the last two characters of the trimmed value with "_l" without checking what they
    /// were, so callers check CanAutoFlip first. For example, "run_R" becomes "run_l". A trimmed
    /// value shorter than two characters makes Substring throw.
    /// </summary>
    public static string AutoFlipLeft(this string value)
    {
        value = value.Trim();
        return value.Substring(0, value.Length - 2) + "_l";
    }
    public static string AutoFlipRight(this string value)
    {
        value = value.Trim();
        return value.Substring(0, value.Length - 2) + "_r";
    }


    /// <summary>
    /// For megadrive and neogeo only, this adds 4 and clears the low three bits, which rounds to
    /// the nearest multiple of 8. For example, 13 becomes 17 &amp; 0xFFF8 = 16, and 11 becomes 15
    /// &amp; 0xFFF8 = 8. The mask also clears every bit above bit 15. Other compilers get the value
    /// unchanged.
    /// </summary>
    public static int RoundToNearest8(this int value, Compilers compiler)
    {
        if (compiler.IsMegaNeo()) return (value + 4) & 0xFFF8;
        return value;
    }

    public static bool IsMegaNeo(this Compilers compiler) => compiler == Compilers.megadrive || compiler == Compilers.neogeo;

    /// <summary>
    /// Determines either string or empty
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string TrimToLowerInvariant(this string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "";
        return value.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Gives a sign multiplier: -1 when any left-facing direction is set, including diagonals, and
    /// 1 otherwise, including up and down. FlipY does the same for up-facing directions.
    /// </summary>
    public static int FlipX(this Scorpion.Entities.LookDirs lookDir) => lookDir == Scorpion.Entities.LookDirs.left || lookDir == Scorpion.Entities.LookDirs.upleft || lookDir == Scorpion.Entities.LookDirs.downleft ? -1 : 1;
    public static int FlipY(this Scorpion.Entities.LookDirs lookDir) => lookDir == Scorpion.Entities.LookDirs.up || lookDir == Scorpion.Entities.LookDirs.upleft || lookDir == Scorpion.Entities.LookDirs.upright ? -1 : 1;

    internal static bool SafeEndsWith(this string variable, string value)
    {
        if (variable == null) return false;
        return variable.EndsWith(value);
    }
    internal static bool IsNullOrWhiteSpace(this string variable) => string.IsNullOrWhiteSpace(variable);
    /// <summary>
    /// Null, whitespace, "0" and "none" all count as empty, in any case and with surrounding spaces
    /// ignored. Many callers use this to treat "0" as "no value".
    /// </summary>
    internal static bool IsNoneOrEmpty(this string variable)
    {
        if (string.IsNullOrWhiteSpace(variable)) return true;
        var newVariable = variable.TrimToLowerInvariant();
        return newVariable == "0" || newVariable == "none";
    }

    /// <summary>
    /// Normalises every IsNoneOrEmpty spelling to the literal "0", so generated code always gets a
    /// usable operand.
    /// </summary>
    internal static string ExpressionOrZero(this string expression)
    {
        if (expression.IsNoneOrEmpty()) return "0";
        return expression;
    }

    /// <summary>
    /// Commas become dots before parsing with the invariant culture, so "1,5" reads as 1.5 on any
    /// system locale. A grouped "1,000" also becomes 1.000, which is 1. Blank input returns false
    /// with value 0, and a failed TryParse also leaves 0.
    /// </summary>
    public static bool ParseToDouble(this string s, out double value)
    {
        if (s.IsNullOrWhiteSpace())
        {
            value = 0;
            return false;
        }
        return double.TryParse(s.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Copies length elements starting at index into a new array. Array.Copy throws if that range
    /// runs past the end of data.
    /// </summary>
    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
        var result = new T[length];
        Array.Copy(data, index, result, 0, length);
        return result;
    }
    /// <summary>
    /// Word is 2 bytes and Byte is 1. Every other mode, Long and Fraction included, is 4 bytes,
    /// because a fraction is stored as 32-bit fixed point.
    /// </summary>
    public static int ToByteSize(this ExpansionModes expansionMode)
    {
        if (expansionMode == ExpansionModes.Word) return 2;
        if (expansionMode == ExpansionModes.Byte) return 1;
        return 4;
    }

    /// <summary>
    /// Mirrors ToByteSize: Word becomes W, Byte becomes B, and anything else becomes L.
    /// </summary>
    public static M68K_CSharp.Sizes ToSize(this ExpansionModes expansionMode)
    {
        if (expansionMode == ExpansionModes.Word) return Sizes.W;
        if (expansionMode == ExpansionModes.Byte) return Sizes.B;
        return Sizes.L;
    }

    /// <summary>
    /// Fraction values become 16.16 fixed point, truncated toward zero. For example, 1.5 becomes
    /// 98304 and -0.5 becomes -32768. All other modes just truncate to an int.
    /// </summary>
    public static int To68K(this double value, ExpansionModes expansionMode)
    {
        if (expansionMode == ExpansionModes.Fraction) return (int)(value * 65536);
        return (int)value;
    }
    public static int To68K(this ExpansionModes expansionMode, double value) => value.To68K(expansionMode);
    /// <summary>
    /// Any value with a fractional part needs a long operand because it is encoded as 16.16. Whole
    /// values get word size here.
    /// </summary>
    public static M68K_CSharp.Sizes Size(this double value)
    {
        if (value.IsFractional()) return Sizes.L;
        return Sizes.W;
    }
    /// <summary>
    /// Always converts to 16.16 fixed point, whatever the mode. For example, 2.25 becomes 147456.
    /// </summary>
    public static int ToQuick(this double value)
    {
        return (int)(value * 65536);
    }
    /// <summary>
    /// A fraction is chosen only when the caller allows it and the value has a fractional part.
    /// Otherwise anything outside the signed 16-bit range is Long, and the rest is Word. For
    /// example, 2.5 with fractions disallowed is Word, and 40000 is Long.
    /// </summary>
    public static ExpansionModes ToExpansionMode(this double value, bool fractionAllowed)
    {
        if (fractionAllowed && value.IsFractional()) return ExpansionModes.Fraction;
        if (value.IsLong()) return ExpansionModes.Long;
        return ExpansionModes.Word;
    }
    public static bool IsLong(this double value) => value < -32768 || value > 32767;
    public static bool IsFractional(this double value) => value % 1 != 0;
    public static bool IsNotFractional(this double value) => value % 1 == 0;
    /// <summary>
    /// The subdirectory list is read before the destination is created, so a destination made
    /// inside the source is not copied into itself. Existing files in the destination are
    /// overwritten.
    /// </summary>
    public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive = true)
    {
        var dir = new DirectoryInfo(sourceDir);

        // A missing source is treated as an error rather than a no-op.
        if (!dir.Exists) throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

        DirectoryInfo[] dirs = dir.GetDirectories();
        Directory.CreateDirectory(destinationDir);

        foreach (FileInfo file in dir.GetFiles())
        {
            string targetFilePath = Path.Combine(destinationDir, file.Name);
            file.CopyTo(targetFilePath, true);
        }

        if (recursive)
        {
            foreach (DirectoryInfo subDir in dirs)
            {
                string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir, true);
            }
        }
    }

    /// <summary>
    /// Strictly says if the Variable property of the given CodeBlockCommand is an array or not.
    /// </summary>
    /// <param name="command"></param>
    /// <returns>If the variable is not given or is simple, false. Else, specific check for array-type behaviour.</returns>
    public static bool IsArray(this CodeBlockCommand command)
    {
        // A non-variable command, or one with no variable name, is never an array. Arrays, strings
        // and lookup tables count as indexed types.
        if (string.IsNullOrEmpty(command.Variable) || command.Category != CodeBlockCommand.Categories.Variable) return false;
        return command.VariableType == VariableTypes.Array || command.VariableType == VariableTypes.String || command.VariableType == VariableTypes.LookUpTable;
    }

    /// <summary>
    /// Collapses the look, move and strafe variants of a direction onto the plain LookDirs value.
    /// Any LookMoveDirs value that is not one of the eight directional variants returns
    /// defaultLookDir.
    /// </summary>
    public static LookDirs Normalise(this LookMoveDirs dir, LookDirs defaultLookDir)
    {
        switch (dir)
        {
            case LookMoveDirs.look_upleft:
            case LookMoveDirs.move_upleft:
            case LookMoveDirs.strafe_upleft:
                return LookDirs.upleft;
            case LookMoveDirs.look_up:
            case LookMoveDirs.move_up:
            case LookMoveDirs.strafe_up:
                return LookDirs.up;
            case LookMoveDirs.look_upright:
            case LookMoveDirs.move_upright:
            case LookMoveDirs.strafe_upright:
                return LookDirs.upright;
            case LookMoveDirs.look_left:
            case LookMoveDirs.move_left:
            case LookMoveDirs.strafe_left:
                return LookDirs.left;
            case LookMoveDirs.look_right:
            case LookMoveDirs.move_right:
            case LookMoveDirs.strafe_right:
                return LookDirs.right;
            case LookMoveDirs.look_downleft:
            case LookMoveDirs.move_downleft:
            case LookMoveDirs.strafe_downleft:
                return LookDirs.downleft;
            case LookMoveDirs.look_down:
            case LookMoveDirs.move_down:
            case LookMoveDirs.strafe_down:
                return LookDirs.down;
            case LookMoveDirs.look_downright:
            case LookMoveDirs.move_downright:
            case LookMoveDirs.strafe_downright:
                return LookDirs.downright;
            default:
                return defaultLookDir;
        }
    }

    /// <summary>
    /// Mirrors left and right while keeping the look, move or strafe kind. Pure up and down, and
    /// any non-directional value, come back unchanged.
    /// </summary>
    public static LookMoveDirs XFlip(this LookMoveDirs dir)
    {
        switch (dir)
        {
            case LookMoveDirs.look_upleft: return LookMoveDirs.look_upright;
            case LookMoveDirs.move_upleft: return LookMoveDirs.move_upright;
            case LookMoveDirs.strafe_upleft: return LookMoveDirs.strafe_upright;
            case LookMoveDirs.look_upright: return LookMoveDirs.look_upleft;
            case LookMoveDirs.move_upright: return LookMoveDirs.move_upleft;
            case LookMoveDirs.strafe_upright: return LookMoveDirs.strafe_upleft;
            case LookMoveDirs.look_left: return LookMoveDirs.look_right;
            case LookMoveDirs.move_left: return LookMoveDirs.move_right;
            case LookMoveDirs.strafe_left: return LookMoveDirs.strafe_right;
            case LookMoveDirs.look_right: return LookMoveDirs.look_left;
            case LookMoveDirs.move_right: return LookMoveDirs.move_left;
            case LookMoveDirs.strafe_right: return LookMoveDirs.strafe_left;
            case LookMoveDirs.look_downleft: return LookMoveDirs.look_downright;
            case LookMoveDirs.move_downleft: return LookMoveDirs.move_downright;
            case LookMoveDirs.strafe_downleft: return LookMoveDirs.strafe_downright;
            case LookMoveDirs.look_downright: return LookMoveDirs.look_downleft;
            case LookMoveDirs.move_downright: return LookMoveDirs.move_downleft;
            case LookMoveDirs.strafe_downright: return LookMoveDirs.strafe_downleft;
            default: return dir;
        }
    }

    /// <summary>
    /// Null and 0 both give false, so an unset value and an explicit zero are treated alike.
    /// </summary>
    public static bool HasValueNotZero(this double? value)
    {
        if (!value.HasValue) return false;
        return value != 0;
    }

    /// <summary>
    /// Truncates rather than rounds to at most three digits after the point. For example, 1.23456
    /// formats as "1.23456", the point is at index 1, and the cut at index 5 gives "1.234". Values
    /// that already have three or fewer decimals, or none, come back whole.
    /// </summary>
    public static string FixDecimals(this double value)
    {
        var text = value.ToString(DoubleFixedPoint);
        if (text.Contains(".")) 
        {
            var index = text.IndexOf(".") + 4;
            if (index < text.Length) return text.Substring(0, index);
        }
        return text;
    }
    /// <summary>
    /// Null stays null, so an unset optional value keeps being written as absent.
    /// </summary>
    public static string FixDecimals(this double? value)
    {
        if (!value.HasValue) return null;
        return value.Value.FixDecimals();
    }
    #endregion

    #region Utils


    /// <summary>
    /// Plain concatenation with no separator added, so value must already start with one.
    /// </summary>
    public static string OldChildPath(this string value) => SaveData.ProjectPath + value;

    /// <summary>
    /// Null stays null and blank becomes "". A plain integer is converted now through the project
    /// container. Any other text, such as a constant or an expression, is wrapped as text for later
    /// evaluation. For example, "delay" with output speed 50 and logic speed 25 becomes "delay * 50
    /// / 25".
    /// </summary>
    internal static string FixFrames(this string frames)
    {
        if (frames == null) return null;

        if (string.IsNullOrWhiteSpace(frames)) return "";
        if (int.TryParse(frames, out int result)) return ProjectManager.ProjectContainer.FixFrames(result).ToString();
        return frames + " * " + ProjectManager.ProjectContainer.Data.OutputSpeed.Frames() + " / " + ProjectManager.ProjectContainer.Data.LogicSpeed.Frames();
    }

    /// <summary>
    /// This is equivalent to the number of output frames, but provided as a float for convenient division
    /// </summary>
    /// <param name="speedMode"></param>
    /// <returns></returns>
    internal static float Frames(this SpeedModes speedMode) => ((int)speedMode);
    /// <summary>
    /// Both overloads return the enum's underlying integer as a float, so dividing two of them does
    /// not do integer division.
    /// </summary>
    internal static float Frames(this LogicSpeedModes logicSpeedMode) => ((int)logicSpeedMode);

    /// <summary>
    /// Adds one to result when both strings are non-blank and equal once trimmed and lowercased.
    /// Callers can count matching fields across several calls.
    /// </summary>
    internal static void Match(this string s1, string s2, ref int result)
    {
        if (string.IsNullOrWhiteSpace(s1) || string.IsNullOrWhiteSpace(s2)) return;
        if (s1.TrimToLowerInvariant() == s2.TrimToLowerInvariant()) result++;
    }

    /// <summary>
    /// Patches file in place. Length equality is enforced, so the array never changes size. Every
    /// position is tested, including ones that overlap an earlier replacement. The return value is
    /// the number of patches made.
    /// </summary>
    internal static int ByteReplacement(byte[] file, byte[] original, byte[] replacement)
    {
        int retCount = 0;

        if (original.Length != replacement.Length) throw new Exception("Byte replacement error");

        for (int i = 0; i < file.Length - replacement.Length; ++i)
        {
            bool IsValid = true;
            for (int k = 0; k < original.Length; ++k)
            {
                if (file[i + k] != original[k])
                {
                    IsValid = false;
                    break;
                }
            }
            if (IsValid)
            {
                ++retCount;
                for (int k = 0; k < replacement.Length; ++k)
                {
                    file[i + k] = replacement[k];
                }
            }
        }
        return retCount;
    }

    /// <summary>
    /// Reads the whole file, checks three header fields against fixed chunk IDs and rejects
    /// compressed data, each with a SimpleException. It then locates the BODY chunk and reads
    /// samples from 8 bytes past it, skipping the chunk's 4-byte ID and 4-byte length. For example,
    /// samples 0,0,5,7,9,0 become 5,7,9 once zeros are stripped from both ends, then 5,7,9,0 after
    /// padding to an even count, before the two closing AddByte(0) calls.
    /// </summary>
    internal static SVXHeader ParseIFF(string Source, string ID, out List<byte> sampleData)
    {
        var bytes = File.ReadAllBytes(Source);

        var header = new SVXHeader();
        header.FromByteArray(bytes);
        if ((int)header.Form != 0x464F524D || (int)header.Typ1 != 0x38535658 || (int)header.Typ2 != 0x56484452) throw new SimpleException("Cannot parse 8SVX file " + ID);
        if (header.Compression) throw new SimpleException("Unsupported compression on 8SVX file " + ID);

        var chunkOffset = Functions_Drawing.FindChunk("BODY", bytes, "Could not find BODY on 8SVX file " + ID, true, out int arrayOffset);

        var body = new SVXBody();
        body.FromByteArray(bytes, chunkOffset);
        // The capacity leaves room for the trailing padding added below.
        sampleData = new List<byte>((int)body.BodySamples + 10);

        bool foundNonZero = false;
        for (int i = 0; i < body.BodySamples; ++i)
        {
            var fileOffset = chunkOffset + 8 + i;
            // Sample indices that run past the end of the file are skipped rather than throwing,
            // so a declared length that overstates the data just yields fewer samples.
            if (fileOffset >= bytes.Length) continue;
            var value = bytes[fileOffset];
            if (!foundNonZero)
            {
                if (value == 0) continue;
                foundNonZero = true;
            }
            sampleData.Add(value);
        }

        //Remove Zeros
        while (sampleData.Count > 0 && sampleData[sampleData.Count - 1] == 0) sampleData.RemoveAt(sampleData.Count - 1);
        // Padding to an even count is done before the two closing zeros are added, so the total
        // stays even.
        if (sampleData.Count % 2 != 0) sampleData.Add(0);

        //Add ending zeros
        sampleData.AddByte(0);
        sampleData.AddByte(0);
        return header;
    }

    /// <summary>
    /// Directories are created first so that every file copy has a target folder. Target paths are
    /// built by replacing the source prefix with the target one. Files ending in ".meta" are
    /// skipped, and existing files are overwritten.
    /// </summary>
    internal static void CopyFilesRecursively(string sourcePath, string targetPath)
    {
        //Now Create all of the directories
        foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));

        //Copy all the files & Replaces any files with the same name
        foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            if (!newPath.EndsWith(".meta")) File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
    }

    /// <summary>
    /// Always throws. A SimpleException keeps its message and becomes the inner exception, so "Load
    /// failed" with "Bad header" becomes "Load failed. Bad header". Any other exception type is
    /// replaced by a SimpleException carrying only error, and its details are dropped.
    /// </summary>
    public static void Rethrow(this Exception ex, string error)
    {
        if (ex is SimpleException) throw new SimpleException(error + ". " + ex.Message, ex);
        throw new SimpleException(error);
    }

    /// <summary>
    /// "controller" is excluded because it is an ordinary actor field at offset 40. The other
    /// "control..." names address the control group, whose offsets start at 0.
    /// </summary>
    public static bool IsActorControlPointer(this string variable) => variable != "controller" && variable.StartsWith("control");
    public static bool IsActorAnimationPointer(this string variable) => variable != "animation" && variable.StartsWith("animation");
    public static int TryGetOffsetSafe(this string id, string context) => VM_Label.TryGetOffsetSafe(id, context);
    /// <summary>
    /// Tag, the defaultvar entries, the animation pointer fields other than "animation", and the
    /// facing values are read-only.
    /// </summary>
    public static bool IsActorReadOnly(this string variable) => variable == "tag" || variable.StartsWith("defaultvar") || variable.IsActorAnimationPointer() || variable == "xfacing" || variable == "yfacing";

    /// <summary>
    /// Sees if the supplied variable string is an actual entity variable
    /// </summary>
    /// <param name="variable">String to check</param>
    /// <param name="entityType">Resulting entityType. -1 means not valid</param>
    /// <param name="entityVariable">Resulting entityVariable. -1 means not valid</param>
    /// <returns></returns>
    public static bool GetEntityOffsets(this string variable, out int entityType, out int entityVariable, out string[] split, out int size, out ExpansionModes expansionMode)
    {
        // These defaults are kept on every failure path, so callers still get word size even when
        // false is returned.
        size = 2;
        expansionMode = ExpansionModes.Word;
        if (variable.IsNullOrWhiteSpace())
        {
            entityType = -1;
            entityVariable = -1;
            split = new string[0];
            return false;
        }
        // Alias names are resolved first by recursing on the alias's value, so an alias behaves
        // exactly like the name it stands for.
        if (Compiler_Base.Instance.VM_Alias.ContainsKey(variable)) return Compiler_Base.Instance.VM_Alias[variable].GetEntityOffsets(out entityType, out entityVariable, out split, out size, out expansionMode);
        // Splits at the first underscore only, so names with underscores still work. For example,
        // "player_shrink_x" gives "player" and "shrink_x", which is type 1, offset 49, Byte, size
        // 1. Both parts must match exactly and are case-sensitive.
        if (variable.Contains("_"))
        {
            var partA = variable.Substring(0, variable.IndexOf("_"));
            var partB = variable.Substring(variable.IndexOf("_") + 1);

            entityType = Array.IndexOf(EntityTypes, partA);
            entityVariable = Functions.EntityVariableTypes.ToList().FindIndex(p => p.Name == partB);
            split = new[] { partA, partB };

            if (entityType > -1 && entityVariable > -1)
            {
                var prop = EntityVariableTypes[entityVariable];
                // On success, entityVariable is switched from the table index to the byte offset.
                // On failure it keeps the raw FindIndex result instead.
                entityVariable = prop.Offset;
                expansionMode = prop.ExpansionMode;
                size = expansionMode.ToByteSize();
                return true;
            }
            else return false;
        }
        else
        {
            split = new string[0];
            entityType = -1;
            entityVariable = -1;
            return false;
        }
    }
    #endregion

    #region File Functions
    /// <summary>
    /// Copies only the top level of sourceDir. File.Copy is called without overwrite, so it throws
    /// if a file of the same name already exists in targetDir.
    /// </summary>
    public static void Copy(string sourceDir, string targetDir)
    {
        Directory.CreateDirectory(targetDir);

        foreach (var file in Directory.GetFiles(sourceDir))
        {
            System.IO.File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));
        }
    }

    #endregion

    #region List Functions
    /// <summary>
    /// Returns the index of the added line so the caller can go back and rewrite that line later.
    /// </summary>
    public static int AppendLine(this List<string> s, string value)
    {
        s.Add(value);
        return s.Count - 1;
    }

    public static int AppendLine(this List<string> s)
    {
        s.Add("");
        return s.Count - 1;
    }
    #endregion

    #region Parsing Extensions
    /// <summary>
    /// Enum.TryParse is case-sensitive here, and an unparsable string yields default(T), usually
    /// the first enum value, without signalling an error.
    /// </summary>
    public static T ToEnum<T>(this string value) where T : struct
    {
        Enum.TryParse(value, out T result);
        return result;
    }
    /// <summary>
    /// Blank input gives null, but non-numeric text gives 0. So "abc" cannot be told apart from an
    /// explicit "0".
    /// </summary>
    public static int? ToNullInt(this string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        if (!int.TryParse(s, out int value)) return 0;
        return value;
    }
    /// <summary>
    /// Blank and unparsable input both give 0.
    /// </summary>
    public static int ToInt(this string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return 0;
        if (!int.TryParse(s, out int value)) return 0;
        return value;
    }
    /// <summary>
    /// Uses ParseToDouble, so commas are accepted as decimal points, and failures give 0.
    /// </summary>
    public static double ToDouble(this string s)
    {
        s.ParseToDouble(out double result);
        return result;
    }

    /// <summary>
    /// Only text bool.TryParse accepts, "true" or "false" in any case, overrides defaultValue.
    /// </summary>
    public static bool ToBool(this string s, bool defaultValue = false)
    {
        if (string.IsNullOrWhiteSpace(s)) return defaultValue;
        if (!bool.TryParse(s, out bool value)) return defaultValue;
        return value;
    }

    #endregion

    #region Math

    /// <summary>
    /// Adding m before the second modulo keeps the result non-negative for positive m, unlike C#'s
    /// %. For example, mod(-1, 8) is (-1 + 8) % 8 = 7.
    /// </summary>
    public static int mod(int x, int m)
    {
        return (x % m + m) % m;
    }
    #endregion

    #region MVVM

    /// <summary>
    /// Points every Binder_Base on this object and its active children at the view model, so those
    /// binders read from and write to vm.
    /// </summary>
    public static void BindChildren<T>(this T vm) where T : MonoBehaviour, IViewModel
    {
        var binders = vm.GetComponentsInChildren<Binder_Base>();
        foreach (var b in binders) b.ViewModel = vm;
    }

    /// <summary>
    /// size must be large enough for ToByteArray to fill. The buffer starts zeroed.
    /// </summary>
    public static byte[] GetBytes<T>(this T t, int size) where T : CaldaZa.BlitzType
    {
        var result = new byte[size];
        t.ToByteArray(result);
        return result;
    }

    #endregion

    #region Sorting
    /// <summary>
    /// Compares the text with digits and hyphens removed first, then the digits read as one number.
    /// For example, "frame9" sorts before "frame10" because 9 - 10 is negative, and plain string
    /// order would put them the other way. All digits are joined, so "a1b2" counts as 12.
    /// </summary>
    internal static int SortDigits(string x, string y)
    {
        var xNoDigits = Regex.Replace(x, @"[\d-]", string.Empty);
        var yNoDigits = Regex.Replace(y, @"[\d-]", string.Empty);

        if (xNoDigits != yNoDigits) return string.Compare(xNoDigits, yNoDigits);

        var xNumbers = Regex.Replace(x, @"[^0-9]", "").ToInt();
        var yNumbers = Regex.Replace(y, @"[^0-9]", "").ToInt();

        return xNumbers - yNumbers;
    }
    #endregion

    #region Entity Loading
    /// <summary>
    /// Subfolders are searched recursively, except platform_assets, output and temp, which are
    /// matched case-insensitively. Top-level files are then added separately and the list is
    /// sorted. A missing path gives an empty list.
    /// </summary>
    public static List<string> FindFiles(string pattern, string path = null)
    {
        if (path == null) path = SaveData.ProjectPath;
        var result = new List<string>();
        if (!Directory.Exists(path)) return result;
        var subPaths = Directory.GetDirectories(path);
        foreach (var subPath in subPaths)
        {
            var dir = new DirectoryInfo(subPath);
            var name = dir.Name.TrimToLowerInvariant();
            if (name == "platform_assets" || name == "output" || name == "temp") continue; //Skip previously compiled output
            result.AddRange(Directory.GetFiles(subPath, pattern, SearchOption.AllDirectories));
        }
        result.AddRange(Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly));
        result.Sort();
        return result;
    }
    public static string[] GetAllFiles(string extension) => Directory.GetFiles(SaveData.ProjectPath, "*." + extension, SearchOption.AllDirectories);

    /// <summary>
    /// Clears the dictionary, then loads from the project, then from the platform folders. Because
    /// entries are stored by ID, a platform asset replaces a project file with the same ID.
    /// </summary>
    public static void LoadEntities<T, K>(string pattern, SortedDictionary<string, T> dictionary, bool LoadFromPlatformFolders = true) where T : ContainerBase<K>, new()
    {
        dictionary.Clear();
        LoadEntitiesFromFolder<T, K>(pattern, dictionary, null, false);
        if (LoadFromPlatformFolders) LoadPlatformAssets<T, K>(pattern, dictionary, SaveData.ProjectPath, false);
    }

    /// <summary>
    /// Walks from the target platform up through its parents, inserting each at the front, so the
    /// root ancestor is loaded first and the most specific platform last. That way a child
    /// platform's files replace its parents'. An unknown target platform is reset to "amiga_ocs"
    /// and the project is marked dirty so the change gets saved.
    /// </summary>
    static void LoadPlatformAssets<T, K>(string pattern, SortedDictionary<string, T> dictionary, string path, bool isStandardLibrary) where T : ContainerBase<K>, new()
    {
        List<string> ParentPlatforms = new List<string>();
        string CurrentPlatform = Singleton<Manager>.Instance.ProjectBase.Data.TargetPlatform;

        if (Manager.GetPlatform(CurrentPlatform) == null)
        {
            CurrentPlatform = Singleton<Manager>.Instance.ProjectBase.Data.TargetPlatform = "amiga_ocs";
            Singleton<Manager>.Instance.ProjectBase.IsDirty = true;
        }

        while (CurrentPlatform != null)
        {
            ParentPlatforms.Insert(0, CurrentPlatform);
            CurrentPlatform = Manager.GetPlatform(CurrentPlatform).Data.ParentPlatform;
        }

        foreach (var dir in ParentPlatforms)
        {
            string platformFolder = path + "//platform_assets//" + dir;

            // Missing platform folders are created so the expected layout exists for later asset
            // drops.
            if (!Directory.Exists(platformFolder))
            {
                Directory.CreateDirectory(platformFolder);
            }

            LoadEntitiesFromFolder<T, K>(pattern, dictionary, platformFolder, isStandardLibrary);
        }
    }

    internal static void LoadEntitiesFromFolder<T, K>(string pattern, SortedDictionary<string, T> dictionary, string folder, bool isStandardLibrary) where T : ContainerBase<K>, new()
    {
        var files = Functions.FindFiles(pattern, folder);
        foreach (var file in files)
        {
            // ID is read after FilePath is set, and dictionary[...] = replaces any earlier
            // container with the same ID.
            var container = new T() { FilePath = file };
            dictionary[container.ID] = container;
            container.IsStandardLibrary = isStandardLibrary;
            container.Verify(); // We call verify here as the actor now has an ID and won't crash the compiler.
        }
    }

    /// <summary>
    /// Does not clear the dictionary, so standard library containers are added to what is already
    /// loaded. Any existing entry with the same ID is replaced.
    /// </summary>
    public static void AppendEntities<T, K>(string pattern, SortedDictionary<string, T> dictionary) where T : ContainerBase<K>, new()
    {
        //For this, we only want the standard library.
        Functions.LoadEntitiesFromFolder<T, K>(pattern, dictionary, Application.streamingAssetsPath, true);
        Functions.LoadPlatformAssets<T, K>(pattern, dictionary, Application.streamingAssetsPath, true);
    }

    /// <summary>
    /// Runs as a coroutine: each yield return null resumes on the following frame, so action runs
    /// two frames after the coroutine starts.
    /// </summary>
    public static IEnumerator NextFrame(UnityAction action)
    {
        yield return null;
        yield return null;
        action();
    }

    /// <summary>
    /// Disabling and re-enabling each active LayoutGroup forces Unity to recalculate its layout.
    /// </summary>
    internal static void FixLayout()
    {
        foreach (var layoutGroup in GameObject.FindObjectsOfType<LayoutGroup>()) { layoutGroup.enabled = false; layoutGroup.enabled = true; }
    }
    #endregion

    #region File Fetcher

    /// <summary>
    /// GameObject.Destroy is deferred until the end of the frame, so the children are still present
    /// during the loop and later that frame.
    /// </summary>
    public static void DestroyChildren(this Transform transform)
    {
        foreach (Transform child in transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Both paths must be absolute for Uri. MakeRelativeUri treats the last segment of fromPath as
    /// a file unless it ends with a separator, so a folder path without one gives a result relative
    /// to its parent. Escaped characters such as %20 are decoded, and separators are fixed for the
    /// current platform.
    /// </summary>
    internal static string GetRelativePath(string fromPath, string toPath)
    {
        if (string.IsNullOrWhiteSpace(fromPath) || string.IsNullOrWhiteSpace(toPath))
            return null;

        Uri fromUri = new Uri(fromPath);
        Uri toUri = new Uri(toPath);

        return Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString()).FixPath();
    }

    internal static string FixPath(this string path)
    {
        // Both slash kinds become the platform separator, so paths saved on one OS work on
        // another.
        return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
    }

    internal static string FixPathUnix(this string path)
    {
        return path.Replace('\\', '/');
    }

    /// <summary>
    /// point is taken in world space and converted into the rect's local space before the
    /// containment test.
    /// </summary>
    internal static bool ContainsPoint(this RectTransform t, Vector2 point)
    {
        var local_point = t.InverseTransformPoint(point);
        return t.rect.Contains(local_point);
    }

    /// <summary>
    /// Textures come from the shared cache, but a new Sprite is made on each call. The pivot is the
    /// bottom-left corner, and a missing file gives null.
    /// </summary>
    internal static Sprite GetSprite(string framePath)
    {
        framePath = framePath.FixPath();
        var tex = GetTexture(framePath);
        if (tex == null) return null;
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
    }

    /// <summary>
    /// The input is trimmed and lowercased first. A named constant wins over a numeric parse. When
    /// neither applies, false is returned with the lowered text in outVar and outConst at 0.
    /// </summary>
    internal static bool ParseValueIsConst(string value, out double outConst, out string outVar)
    {
        value = value.TrimToLowerInvariant();

        if (Compiler_Base.Instance.VM_Constants.ContainsKey(value)) { outVar = null; outConst = Compiler_Base.Instance.VM_Constants[value].Value; return true; }
        if (value.ParseToDouble(out outConst)) { outVar = null; return true; }
        if (int.TryParse(value, out int result)) throw new SimpleException("Cannot parse number " + value + " outside of 16 bit range?");
        outVar = value; return false;
    }

    /// <summary>
    /// Counts digits in the given radix by repeated division. For example, 255 in radix 16 goes to
    /// 15 after one step, which gives 2. Zero and negative values give 1.
    /// </summary>
    internal static int GetDigits(int value, int radix)
    {
        var result = 1;
        while (value >= radix) { value /= radix; ++result; }
        return result;
    }

    /// <summary>
    /// Each float is truncated toward zero by the int casts.
    /// </summary>
    internal static Scorpion.Entities.Box ToBox(this Rect Rect)
    {
        return new Scorpion.Entities.Box((int)Rect.x, (int)Rect.y, (int)Rect.width, (int)Rect.height);
    }

    internal static void SafeDelete(string path)
    {
        if (File.Exists(path)) File.Delete(path);
    }

    /// <summary>
    /// The file must still exist even when a cached copy is present, so a deleted file gives null.
    /// The 2x2 texture is only a placeholder that LoadImage resizes. Point filtering and clamping
    /// keep pixel art sharp at the edges.
    /// </summary>
    internal static Texture2D GetTexture(string framePath)
    {
        framePath = framePath.FixPath();
        if (!File.Exists(framePath)) return null;
        if (TextureCache.ContainsKey(framePath)) return TextureCache[framePath];

        var data = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        var bytes = File.ReadAllBytes(framePath.FixPath());

        data.wrapMode = TextureWrapMode.Clamp;
        data.filterMode = FilterMode.Point; //Pixel Art
        data.LoadImage(bytes);

        TextureCache[framePath] = data;
        return data;
    }
    #endregion

    #region File Access
    /// <summary>
    /// Every error is marked handled, so members that fail to deserialize are skipped and a partial
    /// object comes back instead of an exception.
    /// </summary>
    internal static T Deserialize<T>(this string source)
    {
        var jsonSerializerSettings = new JsonSerializerSettings
        {
            Error = (se, ev) => { ev.ErrorContext.Handled = true; } // Ignores Serialisation error...
        };

        return JsonConvert.DeserializeObject<T>(source, jsonSerializerSettings);
    }

    /// <summary>
    /// A deep copy made by a JSON round trip with default settings, so only what Json.NET
    /// serializes by default survives, and unlike Deserialize, errors are not suppressed.
    /// </summary>
    public static T JSONClone<T>(this T Source)
    {
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(Source));
    }

    public static string ToJSON<T>(this T Source) => JsonConvert.SerializeObject(Source, Formatting.Indented);

    #endregion

    #region External

    /// <summary>
    /// If the path is not found, Manager.FindPath gets one chance to resolve it, and otherwise the
    /// call quietly does nothing. The current user's Explorer registry key for the extension
    /// decides whether an association exists. When none does and this extension has not been warned
    /// about yet, a confirm dialog is shown whose action still opens the file.
    /// </summary>
    public static void EditWithExternalTool(string path)
    {
        path = path.FixPath();

        if (!File.Exists(path))
        {
            path = Singleton<Manager>.Instance.FindPath(path);
            if (!File.Exists(path)) return;
        }

        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + extension, true) == null && SaveData.HasNotBeenWarnedAboutExt(extension))
        {
            string message = "No editor for format " + extension + " found.";

            switch (extension)
            {
                case ".tsx":
                case ".tmx":
                    message += " Please install Tiled (https://mapeditor.org)";
                    break;
            }
            Singleton<OverlayManager>.Instance.Confirm("File Association error", message, () => FinishOpenExternalFile(path), true, true, null);
        }
        else FinishOpenExternalFile(path);
    }

    /// <summary>
    /// The file path itself is the process FileName, so the OS picks the program. ErrorDialog lets
    /// the OS report a launch failure. Disposing the Process object frees only the handle, and the
    /// launched program keeps running.
    /// </summary>
    private static void FinishOpenExternalFile(string path)
    {
        Debug.Log("Opening " + path);
        using (var p = new Process())
        {
            p.StartInfo.FileName = path;
            p.StartInfo.ErrorDialog = true;
            p.Start();
        }
    }
    #endregion

    #region Random Extensions
    public static double? ToNullableDouble(this string value)
    {
        value.TryParseNullDouble(out double? result);
        return result;
    }

    public static void TryParseNullDouble(this string value, out double? nullable)
    {
        if (value.ParseToDouble(out double result))
        {
            nullable = result;
        }
        else nullable = null;
    }

    /// <summary>
    /// Deep copy through BinaryFormatter. The check uses the static type T, so T must be marked
    /// serializable even when the value is null. A null source returns default(T) before any
    /// serialization.
    /// </summary>
    public static T Clone<T>(T source)
    {
        if (!typeof(T).IsSerializable)
        {
            throw new ArgumentException("The type must be serializable.", nameof(source));
        }

        // Don't serialize a null object, simply return the default for that object
        if (object.ReferenceEquals(source, null))
        {
            return default(T);
        }

        IFormatter formatter = new BinaryFormatter();
        Stream stream = new MemoryStream();
        using (stream)
        {
            formatter.Serialize(stream, source);
            stream.Seek(0, SeekOrigin.Begin);
            return (T)formatter.Deserialize(stream);
        }
    }

    /// <summary>
    /// result is only ever set to true, never reset, so it can collect "something changed" across
    /// many calls. A fix is reported only when the standardized form differs and that key exists in
    /// the dictionary. Otherwise the original symbol is returned.
    /// </summary>
    public static string FixSymbolReference<T>(this string symbol, ref bool result, SortedDictionary<string, T> dictionary)
    {
        string fixedSymbol = StandardizeSymbol(symbol);
        if (fixedSymbol != symbol && dictionary.ContainsKey(fixedSymbol))
        {
            result = true;
            return fixedSymbol;
        }
        return symbol;
    }

    /// <summary>
    /// Always returns the standardized form. result is set to true only when that form differs from
    /// the input.
    /// </summary>
    public static string FixSymbol(this string symbol, ref bool result)
    {
        string fixedSymbol = StandardizeSymbol(symbol);
        if (fixedSymbol != symbol) result = true; // A fix was found.
        return fixedSymbol;
    }

    public static string StandardizeSymbolIfNotNull(this string s) => s == null ? null : StandardizeSymbol(s);
    /// <summary>
    /// For example, " My-Actor 2" becomes "my_actor_2". Null becomes "", while the IfNotNull
    /// variant keeps null.
    /// </summary>
    public static string StandardizeSymbol(this string s) => s == null ? "" : s.TrimToLowerInvariant().Replace(' ', '_').Replace('-', '_');
    public static string ContainerID(this string filename) => StandardizeSymbol(filename.FileNameOnly());

    /// <summary>
    /// Everything after the first remaining dot is also dropped. For example, "Hero-Walk.mgl.json"
    /// becomes "hero-walk.mgl", then "hero-walk", and ContainerID then gives "hero_walk".
    /// </summary>
    public static string FileNameOnly(this string filename)
    {
        if (filename == null) return "";
        return Path.GetFileNameWithoutExtension(filename).TrimToLowerInvariant().Split('.')[0]; //Because MGL files have the .mgl in the filename without extension, for some reason?!
    }


    /// <summary>
    /// After trimming and lowercasing, "0x" text is read as 32-bit hex, where "0xffffffff" gives
    /// -1. "0b" text is read as binary after the prefix is stripped. Other text is tried as a
    /// number, then as an exact key in the constants table. Single throws when the key is missing,
    /// and every failure becomes a SimpleException carrying context.
    /// </summary>
    internal static double ParseValue(this string value, string context)
    {
        var result = 0d;
        try
        {
            value = value.TrimToLowerInvariant();
            if (value.StartsWith("0x")) result = Convert.ToInt32(value, 16);
            else if (value.StartsWith("0b")) result = Convert.ToInt32(value.Substring(2), 2);
            else if (!ParseToDouble(value, out result)) result = Compiler_Base.Instance.VM_Constants.Single(p => p.Key == value).Value.Value;
        }
        catch (Exception e)
        {
            throw new SimpleException("Cannot parse value " + context, e);
        }
        return result;
    }
    #endregion

    #region File Opening

    /// <summary>
    /// The callback runs asynchronously with the single chosen full path, or "" when nothing was
    /// picked, since multiselect is off.
    /// </summary>
    public static void OpenFileFullPath(string prompt, Action<string> callback, string extension = "png", string rootPath = null)
    {
        if (rootPath == null) rootPath = SaveData.ProjectPath;
        StandaloneFileBrowser.OpenFilePanelAsync(prompt, rootPath, extension, false, (paths) =>
        {
            if (paths.Length == 1) callback(paths[0]);
            else callback("");
        });
    }
    /// <summary>
    /// The dialog always opens at the project path. rootPath is used only to make the chosen file's
    /// path relative, and cancelling gives "".
    /// </summary>
    public static void OpenImage(string prompt, Action<string> callback, string rootPath = null)
    {
        if (rootPath == null) rootPath = SaveData.ProjectPath;
        StandaloneFileBrowser.OpenFilePanelAsync(prompt, SaveData.ProjectPath, "png", false, (paths) =>
        {
            if (paths.Length == 1) callback(Functions.GetRelativePath(rootPath, paths[0]));
            else callback("");
        });
    }


    #endregion

    #region RectTransform Extensions
    public static void SetLeft(this RectTransform rt, float left)
    {
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
    }

    /// <summary>
    /// offsetMax is measured from the top-right anchor, so right and top insets are negated to move
    /// the edge inward.
    /// </summary>
    public static void SetRight(this RectTransform rt, float right)
    {
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    public static void SetTop(this RectTransform rt, float top)
    {
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }

    public static void SetBottom(this RectTransform rt, float bottom)
    {
        rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
    }
    #endregion

    #region Strings
    /// <summary>
    /// Throws if num exceeds the string length.
    /// </summary>
    public static string RemoveLastCharacters(this string s, int num) => s.Substring(0, s.Length - num);

    /// <summary>
    /// Hyphens, dots, plus signs and spaces become underscores. Case and surrounding spaces are
    /// kept, unlike StandardizeSymbol.
    /// </summary>
    public static string SymbolSafe(this string s) => s.Replace("-", "_").Replace(".", "_").Replace("+", "_").Replace(" ", "_");

    /// <summary>
    /// A subsequence match: the filter's characters must appear in order in the name but need not
    /// be adjacent. For example, "wlk" matches "walk". A blank filter or blank name always matches.
    /// </summary>
    internal static bool MatchesFilter(this string name, string filter)
    {
        if (string.IsNullOrWhiteSpace(filter) || string.IsNullOrWhiteSpace(name)) return true;
        filter = filter.TrimToLowerInvariant();
        name = name.TrimToLowerInvariant();

        var currentFilterIndex = 0;
        for (int i = 0; i < name.Length; ++i)
        {
            if (name[i] == filter[currentFilterIndex])
            {
                currentFilterIndex++;
                if (currentFilterIndex >= filter.Length) return true;
            }
        }
        return false;
    }
    #endregion
    #region External Processes

    /// <summary>
    /// Runs a tool from the streaming assets folder, by default in a temp folder under the cache
    /// path that is created if missing. Standard error is read asynchronously while standard output
    /// is read to its end. Reading both streams this way keeps the tool from blocking on a full
    /// pipe. The working directory is returned so the caller can find the files the tool wrote.
    /// </summary>
    internal static string ConvertFile(string toolPath, string arguments, string workingDirectory = null)
    {
        if (workingDirectory == null)
        {
            workingDirectory = Application.temporaryCachePath + "/temp/";
            if (!Directory.Exists(workingDirectory)) Directory.CreateDirectory(workingDirectory);
        }

        Process process = new Process();
        process.StartInfo.FileName = Application.streamingAssetsPath + "/" + toolPath;
        process.StartInfo.WorkingDirectory = workingDirectory;

        process.StartInfo.Arguments = arguments;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;

        MonoBehaviour.print("Tool path:" + toolPath);
        MonoBehaviour.print("Arguments: " + arguments);
        process.Start();
      
        var errorRead = process.StandardError.ReadToEndAsync();
        MonoBehaviour.print(process.StandardOutput.ReadToEnd());
        var error = errorRead.Result;
        if (!string.IsNullOrWhiteSpace(error))
        {
            MonoBehaviour.print(error);
        }

        return workingDirectory;
    }

    /// <summary>
    /// The output file name is appended to the arguments and to the returned working directory. The
    /// default directory ends in "/", so simple concatenation gives the file's full path.
    /// </summary>
    internal static List<byte> ConvertFileToBytes(string toolPath, string arguments, string output)
    {
        return File.ReadAllBytes(ConvertFile(toolPath, arguments + " " + output) + output).ToList();
    }

    #endregion
    /// <summary>
    /// Input is read directly, so this must be called from an Update-style loop on the frame a key
    /// goes down.
    /// </summary>
    public static PressedCommandTypes PressedCommand()
    {
        //Early out.
        var selectable = EventSystem.current.currentSelectedGameObject;
        if (selectable != null)
        {
            var single = selectable.GetComponent<Binder_SingleSelector>();
            // Anything focused other than a copy-paste selector owns the keyboard, so no shortcut
            // is reported while typing. A focused object that is no longer active is also
            // deselected.
            if (single == null || !single.CopyPaste) // This will cover a couple of missed cases, such as a mispasted dropped item/collectible, and also checks for an InputField.
            {
                if (!selectable.activeInHierarchy) EventSystem.current.SetSelectedGameObject(null); //Clean up input field focus?
                return PressedCommandTypes.None;
            }
        }

        // Arrow keys are checked before the Control test, so they work without a modifier.
        if (Input.GetKeyDown(KeyCode.UpArrow)) { return PressedCommandTypes.GoUp; }
        if (Input.GetKeyDown(KeyCode.DownArrow)) { return PressedCommandTypes.GoDown; }
        if (Input.GetKeyDown(KeyCode.LeftArrow)) { return PressedCommandTypes.GoLeft; }
        if (Input.GetKeyDown(KeyCode.RightArrow)) { return PressedCommandTypes.GoRight; }

        if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))  return PressedCommandTypes.None;

        // With Control held, the first matching letter in this order wins when several go down in
        // the same frame.
        if (Input.GetKeyDown(KeyCode.A)) { return PressedCommandTypes.SelectAll; }
        if (Input.GetKeyDown(KeyCode.Z)) { return PressedCommandTypes.Undo; }
        if (Input.GetKeyDown(KeyCode.Y)) { return PressedCommandTypes.Redo; }
        if (Input.GetKeyDown(KeyCode.C)) { return PressedCommandTypes.Copy; }
        if (Input.GetKeyDown(KeyCode.X)) { return PressedCommandTypes.Cut; }
        if (Input.GetKeyDown(KeyCode.V)) { return PressedCommandTypes.Paste; }

        return PressedCommandTypes.None;
    }

    internal static AudioClip ConvertSound(string ID, float[] data, int sourceFrequency, int period, int channels)
    {
        int frequency;
        // A period of 0 means the source frequency is used as is. Otherwise the playback frequency
        // is a fixed constant divided by the period, with integer division.
        if (period == 0) frequency = sourceFrequency; else frequency = 3546895 / period;
        var retClip = AudioClip.Create(ID, data.Length, channels, frequency, false);
        retClip.SetData(data, 0);
        return retClip;
    }

    /// <summary>
    /// Rejects none or empty values, including "0", and any text that parses as an integer. For
    /// example, "12" is rejected and "enemy" is accepted.
    /// </summary>
    public static bool IsValidTag(this string tag)
    {
        if (tag.IsNoneOrEmpty()) return false;

        if (int.TryParse(tag, out _)) return false;
        return true;        
    }
}
