/*
 * Defines the enumerations that entity settings in the editor are stored as. Every enum here
 * carries StringEnumConverter, so Json.NET writes and reads members by name: renaming a member
 * breaks reading JSON written earlier, while renumbering does not. Most members carry an
 * InlineDocument description and some are marked Dangerous. Several enums give two names the same
 * number, so code comparing by value cannot tell those names apart.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Windows.Forms;

namespace Scorpion.Entities {
    /// <summary>
    /// Bit flags meant to be OR-ed together, e.g. moveBlockPushX | moveBlockPushY gives 6, which
    /// Json.NET writes as a comma-separated list of names because of the Flags attribute; no member
    /// has 0, so "no flags set" has no name of its own.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [Flags]
    public enum Moveblock {
        oneShotAnimation = 1,
        moveBlockPushX = 2,
        moveBlockPushY = 4,
        moveAnyway = 8,
    }
    /// <summary>
    /// Default, Off and Blink take 0, 1 and 2 implicitly; values 3 to 8 are declared twice, once
    /// with Amiga names and once with MegaDrive names, so only one name can come back out when such
    /// a value is written.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RenderModes {
        [InlineDocument("Default: Render the actor as normal.")]
        RenderMode_Default,
        [InlineDocument("Off: Make the actor invisible until changed.")]
        RenderMode_Off,
        [InlineDocument("Blink: Hide and show the actor. Controlled by BlinkTime variable.")]
        RenderMode_Blink,
        [InlineDocument("Highlight [Amiga]: Render the actor with the highest palette color. Sprites require custom mask.")]
        RenderMode_Highlight = 3,
        [InlineDocument("Flash [Amiga]: Same as highlight, but flashes based on BlinkTime setting.")]
        RenderMode_Flash = 4,
        [InlineDocument("Shadow [Amiga]: Render the actor wtih the lowest palette color. Not for sprites.")]
        RenderMode_Shadow = 5,
        [InlineDocument("Shadow Flash [Amiga]: Same as shadow, but flashes based on BlinkTime setting. Not for sprites.")]
        RenderMode_ShadowFlash = 6,
        [InlineDocument("Invert [Amiga]: Invert the background. Not for sprites.")]
        RenderMode_Invert = 7,
        [InlineDocument("Invert Flash [Amiga]: Same as invert, but flashes based on BlinkTime setting. Not for sprites.")]
        RenderMode_InvertFlash = 8,

        /// <summary>
        /// MegaDrive names restart at 3 and pair with the Amiga names by number, e.g.
        /// RenderMode_PaletteLine1 == RenderMode_Highlight == 3, up to PaletteLine3Flash ==
        /// InvertFlash == 8.
        /// </summary>
        [InlineDocument("Increase Palette Line 1 [MegaDrive]: Increase the usual palette line by 1.")]
        RenderMode_PaletteLine1 = 3,
        [InlineDocument("Flash Increase Palette Line 1 [MegaDrive].")]
        RenderMode_PaletteLine1Flash = 4,
        [InlineDocument("Increase Palette Line 2 [MegaDrive]: Increase the usual palette line by 2.")]
        RenderMode_PaletteLine2 = 5,
        [InlineDocument("Flash Increase Palette Line 2 [MegaDrive].")]
        RenderMode_PaletteLine2Flash = 6,
        [InlineDocument("Increase Palette Line 3 [MegaDrive]: Increase the usual palette line by 3.")]
        RenderMode_PaletteLine3 = 7,
        [InlineDocument("Flash Increase Palette Line 3 [MegaDrive].")]
        RenderMode_PaletteLine3Flash = 8,
        /// <summary>
        /// Numbering resumes at 9 after the shared block, so Destroyed, BlinkAlternative and Parent
        /// collide with neither platform's names.
        /// </summary>
        [Dangerous]
        [InlineDocument("Destroyed: For advanced use only.")]
        RenderMode_Destroyed = 9,
        [InlineDocument("Blink Alternative: Blink out-of-sync with regular Blink.")]
        RenderMode_BlinkAlternative = 10,
        [InlineDocument("Parent: Use the parent's render mode")]
        RenderMode_Parent = 11,
    }

    #region RenderTypes
    /// <summary>
    /// Implicit values run from 0 (Normal) to 9 (GhostMaskless) in declaration order, so inserting
    /// a member shifts every later number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RenderTypes {
        [InlineDocument("Normal: Blitter-Only rendering")]
        Normal,
        [InlineDocument("Auto Sprite: Prefer Sprite, Blitter if no sprites free")]
        AutoSprite,
        [InlineDocument("Only Sprite: Don't display if no sprites free")]
        OnlySprite,
        [InlineDocument("Maskless: Fast Blit without cookie-cutter mask")]
        Maskless,
        [InlineDocument("Sliced: High memory savings at the cost of performance")]
        Sliced,
        [InlineDocument("Sliced Fast: Faster version of slice with lower memory savings")]
        SlicedFast,
        [InlineDocument("RetroAnimator: Only for animations made with the RetroAnimator editor")]
        RetroAnimator,
        [InlineDocument("RetroAnimator Fast: Faster version of RetroAnimator with lower memory savings")]
        RetroAnimatorFast,
        [InlineDocument("Ghost: Blit only a single bitplane. Useful for transparency effects")]
        Ghost,
        [InlineDocument("Ghost Maskless: Same as ghost, but no mask for faster effects")]
        GhostMaskless,
    }
    #endregion

    /// <summary>
    /// Members take 0 to 9 in order; None is an alias of none (0), so the two compare equal.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TargetPlatformFeatures {
        none,
        amiga_ocs,
        amiga_aga,
        megadrive,
        megadrive_32x,
        neogeo,
        cd_music,
        pico,
        track_disk,
        neogeo_aes,
        [Dangerous]
        None = none
    }

    #region SpriteModes
    /// <summary>
    /// The value is the mode index 0 to 2; the width appears only in the name, e.g.
    /// (int)Mode_1_32_Wide is 1, not 32.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SpriteModes {
        Mode_0_16_Wide,
        Mode_1_32_Wide,
        Mode_2_64_Wide,
    }
    #endregion

    /// <summary>
    /// Implicit values 0 to 3, so default(RespawnModes) is FirstSpawn.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RespawnModes {
        FirstSpawn,
        Respawned_NotReady,
        Respawned_Ready,
        Reset
    }
    /// <summary>
    /// Numbering starts at 1, so default(Players), which is 0, matches no member; 1 to 4 name fixed
    /// players, while 5 to 8 name whoever currently fills that role.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Players {
        [InlineDocument("Player 1")]
        Player1 = 1,
        [InlineDocument("Player 2")]
        Player2 = 2,
        [InlineDocument("Player 3: Amiga parallel adapter / Multitap Mega Drive")]
        Player3 = 3,
        [InlineDocument("Player 4: Amiga parallel adapter / Multitap Mega Drive")]
        Player4 = 4,
        [InlineDocument("Player: Current Player")]
        Player = 5,
        [InlineDocument("Actor: Current Actor")]
        Actor = 6,
        [InlineDocument("Projectile: Current Projectile")]
        Projectile = 7,
        [InlineDocument("New Actor: Most recent actor")]
        New = 8
    }

    /// <summary>
    /// Each value equals its frame rate in hertz, e.g. (int)PAL_50HZ is 50; 0 has no member.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SpeedModes {
        PAL_25HZ = 25,
        NTSC_30HZ = 30,
        PAL_50HZ = 50,
        NTSC_60HZ = 60,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SetAsNewTypes {
        [InlineDocument("Self: Set NEW to being this actor")]
        Self,
        [InlineDocument("Parent: Set NEW to being this actor's parent")]
        Parent,
    }

    /// <summary>
    /// Declaration order is not numeric order: _control_autonavigate (2) and control_mouse (3) come
    /// last and cpu_platform (32) follows 33 to 36; many numbers are unused, e.g. 15, 16 and 38 to
    /// 63.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MoveTypes {
        [InlineDocument("None: Never move")]
        none = 0,
        [InlineDocument("Control: Eight directional movement")]
        control = 1,
        /// <summary>
        /// Members whose C# names start with an underscore carry an EnumMember value, which
        /// StringEnumConverter uses as the JSON name, so _control_p4 is stored as "control_p4".
        /// </summary>
        [InlineDocument("Control P4: Eight directional movement for player four")]
        [System.Runtime.Serialization.EnumMember(Value = "control_p4")]
        _control_p4 = 4,
        [InlineDocument("CPU Parallax Lock: Per Camera lock, but rotates around screen.")]
        [System.Runtime.Serialization.EnumMember(Value = "cpu_parallaxlock")]
        _cpu_parallaxlock = 5,
        [InlineDocument("CPU: Simple movement [Can pursue player]")]
        cpu = 6,
        [InlineDocument("CPU Path: Follows a path. Aligned to tiles. [Can pursue player]")]
        cpu_path = 7,
        [InlineDocument("CPU Pattern: Draw a repeating pattern for the actor to follow")]
        cpu_pattern = 8,
        [Dangerous]
        [InlineDocument("CPU Pursuit Direct: Follows the player. Moves in all eight directions")]
        cpu_pursuit_direct = 9,
        [InlineDocument("CPU Wave: Moves in a smooth 'sine wave' like motion")]
        cpu_wave = 10,
        [InlineDocument("CPU Ghost: Fastest move type, no wall/block/level collisions [can pursue player]")]
        [System.Runtime.Serialization.EnumMember(Value = "cpu_ghost")]
        _cpu_ghost = 11,
        [InlineDocument("CPU Camera Lock: Fixed to camera for UI and Parallax effects.")]
        cpu_cameralock = 12,
        [InlineDocument("CPU Parent Lock: Fixed to spawning actor, can rotate around it.")]
        cpu_parentlock = 13,
        [InlineDocument("CPU Parent Orbit: orbits spawning actor.")]
        [System.Runtime.Serialization.EnumMember(Value = "cpu_parentorbit")]
        _cpu_parentorbit = 14,
        [InlineDocument("Control Tile Based: Player is restricted to grid movement")]
        control_tilebased = 17,
        [InlineDocument("Control Platform Classic: Gravity increases when jump is released")]
        control_platform = 33,
        [InlineDocument("Control Platform Maryo: Gravity lessens when jump is held")]
        control_platform_maryo = 34,
        [InlineDocument("Control Platform Sonyc: Maximum up speed is clamped when jump is released")]
        control_platform_sonyc = 35,
        [InlineDocument("Control Platform Jetpack: Accelerates upwards to maximum of jump speed")]
        control_platform_jetpack = 36,
        [InlineDocument("CPU Platform: Move along platforms and slopes. [Can pursue player]")]
        cpu_platform = 32,
        [System.Runtime.Serialization.EnumMember(Value = "cpu_platform_accelerate")]
        _cpu_platform_accelerate = 37,
        [Dangerous]
        [InlineDocument("CPU Pursuit: Follows the player. Aligned to tiles, only moves in four directions")]
        cpu_pursuit = 64,
        [InlineDocument("CPU Patrol: Walks randomly in four directions. [Can pursue player]")]
        cpu_patrol = 65,
        [System.Runtime.Serialization.EnumMember(Value = "control_autonavigate")]
        _control_autonavigate = 2,
        [InlineDocument("Control Mouse: Mouse in Port 1")]
        control_mouse = 3,
    }

    /// <summary>
    /// Default is -1 and Never is 0, so default(RecycleTypes) or a stored integer 0 means Never,
    /// not Default; Always to Reset follow as 1 to 4.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RecycleTypes {
        [InlineDocument("Default: Scorpion will use a default value based on other settings")]
        Default = -1,
        [InlineDocument("Never: Actor will not be deactivated after going offscreen. Use sparingly")]
        Never = 0,
        [InlineDocument("Always: Actor will be frozen in place after going offscreen")]
        Always,
        [InlineDocument("Trash: Actor will be destroyed after going offscreen")]
        Trash,
        [Dangerous]
        [InlineDocument("Respawn: Actor will respawn at the original position after going offscreen or being destroyed")]
        Respawn,
        [Dangerous]
        [InlineDocument("Reset: Actor will respawn at the original position after going offscreen")]
        Reset,
    }

    /// <summary>
    /// None is 0 and EndRun is 2; 1 has no member.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MemorySaver {
        [InlineDocument("None (no memory saved)")]
        None,
        [InlineDocument("Endrun (approx 40KB saved on 1.3 kickstart)")]
        EndRun = 2,
    }

    /// <summary>
    /// Middle to Debug take 0 to 11 in order; Main is an alias of Middle (0), so both names mean
    /// the same slot.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PanelSlot {
        [InlineDocument("Main middle panel")]
        Middle,
        [InlineDocument("Top panel")]
        Top,
        [InlineDocument("Bottom panel")]
        Bottom,
        [InlineDocument("Mega Drive Parallax")]
        Parallax_MD,
        [InlineDocument("32X panel")]
        MARS,
        [Dangerous]
        MDWindow,
        [Dangerous]
        MDPlaneA,
        [Dangerous]
        MDPlaneB,
        [InlineDocument("Amiga Copper Sky")]
        AmigaCopperSky,
        [InlineDocument("Amiga Sprite Parallax")]
        AmigaSpriteParallax,
        [InlineDocument("Amiga Sprite Panel (WORK IN PROGRESS")]
        AmigaSpritePanel,
        [Dangerous]
        Debug,
        [Dangerous]
        Main = Middle,
    }

    /// <summary>
    /// Implicit values 0 to 2, with Dynamic as the default.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TileModesMD
    {
        [InlineDocument("Dynamic One Plane - Tiles are streamed to VDP, allowing for large tilesets")]
        Dynamic,
        [InlineDocument("Static One Plane - All tiles/blocks/foregrounds share the same Plane")]
        OnePlane,
        [InlineDocument("Static Two Plane - Tiles/blocks/foregrounds are split across two Planes. Not compatible with parallax")]
        TwoPlane,
    }

    /// <summary>
    /// Powers of two from 1 to 16 so several can be combined, e.g. CameraFixed | Parallax is 9; no
    /// member has 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [Flags]
    public enum PredrawMask {
        CameraFixed = 1,
        ParentFixed = 2,
        ParentRotate = 4,
        Parallax = 8,
        Mouse = 16
    }

    /// <summary>
    /// Values sit in bits 13 and 14: aim_at_player is 0x2000, projectile_direction 0x4000, and
    /// player_in_front 0x6000 equals both OR-ed together, while actor_direction is 0 with neither
    /// bit; there is no Flags attribute, so these are plain values.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ShootDirTypes {
        [InlineDocument("Use actor's current direction")]
        actor_direction = 0,
        [InlineDocument("Use the projectile's default direction")]
        projectile_direction = 0x4000,
        [InlineDocument("Aim towards the player")]
        aim_at_player = 0x2000,
        [InlineDocument("Fire forward if player in front")]
        player_in_front = 0x6000,
    }

    /// <summary>
    /// Values skip 4: None to Medium are 0 to 3, then High is 5 and Higher to Max are 6 to 8, so a
    /// value is not a count of steps.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Smoothing {
        [InlineDocument("None")]
        None,
        [InlineDocument("Lowest")]
        Lowest,
        [InlineDocument("Low")]
        Low,
        [InlineDocument("Medium")]
        Medium,
        [InlineDocument("High")]
        High = 5,
        [InlineDocument("Higher")]
        Higher,
        [InlineDocument("Extreme")]
        Extreme,
        [InlineDocument("Max")]
        Max,
    }

    /// <summary>
    /// Values 8 to 15 are not powers of two, so they cannot be OR-ed as masks; 14 has no member,
    /// and the Dangerous members sit at 12, 13 and 15.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TileProperties {
        [Dangerous]
        TileBit_HasBlock = 15,
        [Dangerous]
        TileBit_HasForeground = 13,
        [Dangerous]
        TileBit_HasAnimation = 12,
        [InlineDocument("Spare: Currently unused tile property free for custom use")]
        TileBit_Spare = 11,
        [InlineDocument("AI Block: Tile has the AI block flag (only used by CPU Patrol/Pursuit)")]
        TileBit_AIBlock = 10,
        [InlineDocument("Is platform: Tile is a platform")]
        TileBit_IsPlatform = 9,
        [InlineDocument("Is solid: Tile is solid")]
        TileBit_IsSolid = 8,
    }
}
