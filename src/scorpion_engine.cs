/*
 * Declares the enums and interfaces that describe a game project's settings: actor behaviour,
 * collisions, animation events, controls, and per-platform graphics and sound options. Every enum
 * carries StringEnumConverter, so Json.NET stores members by name rather than number, and
 * EnumMember attributes replace that name where present. Renaming a member therefore breaks
 * reading JSON that uses the old name, while the explicit numbers matter wherever a value is cast
 * to int. Several enums repeat the numbers of BlitzConstants groups, and many values pack bit
 * fields, such as LookMoveDirs and MegaDrivePlaneModes.
 */
using System;
using UnityEngine;
using Newtonsoft.Json; //helps convert to/from JSON
using CaldaZa;
using System.Collections.Generic;
using ColorMine.ColorSpaces.Comparisons;
using ColorMine.ColorSpaces;
using ColorMine.ColorSpaces.Conversions;
using Newtonsoft.Json.Converters;
using UnityEngine.UI;
using SFB;
using Newtonsoft.Json.Linq;
using Assets.Scripts.Entities;
using Newtonsoft.Json.Serialization;
using Scorpion.Entities;

namespace Scorpion.Entities {
    /// <summary>
    /// Members are numbered implicitly from 0 to 3 in declaration order. Since JSON holds names,
    /// reordering keeps saved files readable but changes the numbers each member casts to.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AmigaParallaxSliceModes {
        [InlineDocument("Repeating - Repeats every 32 pixels")]
        Repeating,
        [InlineDocument("Cloud - 32 pixel wide, does not repeat. Can be moved or animated")]
        Cloud,
        [Dangerous]
        CloudNoAnim,
        [InlineDocument("Horizon - Whole screen width, 2 colors and static. 2-16 colors modes only.")]
        Horizon
    }
    
    /// <summary>
    /// na takes -1 so that idle, move and attack keep 0, 1 and 2.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AnimationTypes {
        na = -1,
        idle,
        move,
        attack
    }
    
    /// <summary>
    /// Numbered explicitly from 0 to 2, so Default is the zero value an unset field holds.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BlockCollisionOverRide {
        [InlineDocument("Default: Don't override collision")]
        Default = 0,
        [InlineDocument("Blocked: Force collisions")]
        Blocked = 1,
        [InlineDocument("Pass Through: Force no collision")]
        PassThrough = 2
    }
    
    /// <summary>
    /// Implicit numbering from 0 to 5 follows declaration order, so inserting a member before Slope
    /// shifts the number of every member after it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BlockSolidType {
        [InlineDocument("Not solid: Doesn't block movement")]
        NotSolid,
        [InlineDocument("Solid: Blocks movement")]
        Solid,
        [Dangerous]
        [InlineDocument("Solid shoot through: Projectiles can pass through this block")]
        SolidShootThrough,
        [InlineDocument("Platform: Only blocks movement from top")]
        Platform,
        [InlineDocument("Platform drop through: Press down to fall through")]
        PlatformDropThrough,
        [InlineDocument("Slope: Smooth slope that matches the block shape")]
        Slope
    }
    
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ActorLayers {
        [InlineDocument("Background: Amiga and NeoGeo sprites appear behind the map tiles (Z < -999)")]
        Background,
        [InlineDocument("Midground: Default setting (Z between -999 and 999)")]
        Midground,
        [InlineDocument("Foreground: Amiga BOBs on foreground, Mega Drive sprites high priority (Z > 999)")]
        Foreground,
    }
    
    /// <summary>
    /// EnumMember values set the JSON names, so _player is written as "Player". DefaultClass has no
    /// EnumMember and is written under its own name. The numbers skip 1, 3 and 6, so casting one of
    /// those ints gives a value with no named member.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClassTypes {
        [InlineDocument("Default: Scorpion will use a default value based on other settings")]
        DefaultClass = -1,
        [System.Runtime.Serialization.EnumMember(Value = "Actor")]
        _actor = 0,
        [System.Runtime.Serialization.EnumMember(Value = "Camera")]
        _camera = 2,
        [System.Runtime.Serialization.EnumMember(Value = "Projectile")]
        _projectile = 4,
        [System.Runtime.Serialization.EnumMember(Value = "PlayerNoCamera")]
        _playerNoCamera = 5,
        [System.Runtime.Serialization.EnumMember(Value = "Player")]
        _player = 7,
        [System.Runtime.Serialization.EnumMember(Value = "Platform")]
        _platform = 8,
    }
    
    /// <summary>
    /// Each value equals the BlitzConstants CollType_ constant of the same kind, from -8 to -1. The
    /// -1 member is CollType_SpecialOld there and is written to JSON as "special_stayonplatform".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CollisionTypes {
        [InlineDocument("Block Don't Stop: Same as block, but doesn't stop momentum")]
        blockDontStop = -8,
        [InlineDocument("Block: Prevent walking through solid tiles")]
        block = -7,
        [InlineDocument("None: Allow walking through solid tiles")]
        none = -6,
        [InlineDocument("Bounce: Bounce off solid tiles")]
        bounce = -5,
        [InlineDocument("Destroy: Destroy on collision with solid tiles")]
        destroy = -4,
        [InlineDocument("Expire timer: Immediately do the action in On Timer Expired")]
        expiretimer = -3,
        [InlineDocument("Reflect: Similar to bounce, but uses the actor's fixed speed")]
        reflect = -2,
        [System.Runtime.Serialization.EnumMember(Value = "special_stayonplatform")]
        _special_stayonplatform = -1
    }
    
    /// <summary>
    /// With End as 0, a field left unset holds End.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ComparisonNext {
        End = 0,
        And = 1,
        Or = 2
    }
    
    /// <summary>
    /// NotZero is the zero value. BitTest and BitTestZero (7 and 8) follow the six ordered
    /// comparisons.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Comparisons {
        NotZero = 0,
        Equals = 1,
        NotEquals = 2,
        LessThan = 3,
        LessThanOrEqual = 4,
        GreaterThan = 5,
        GreaterThanOrEqual = 6,
        BitTest = 7,
        BitTestZero = 8
    }
    
    /// <summary>
    /// For members 1 to 4 the number equals the joystick count, so (int)Joys_3 is 3. Members 5 to 7
    /// are mixed or shared setups that do not follow that count.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ControlModes {
        [InlineDocument("No Joysticks (Controls off)")]
        None = 0,
        [InlineDocument("Joysticks X1")]
        Joys_1 = 1,
        [InlineDocument("Joysticks X2")]
        Joys_2 = 2,
        [InlineDocument("Joysticks X3 (Amiga parallel port adapter OR Mega Drive multitap)")]
        Joys_3 = 3,
        [InlineDocument("Joysticks X4 (Amiga parallel port adapter OR Mega Drive multitap)")]
        Joys_4 = 4,
        [InlineDocument("Mouse X1 + Joystick X1")]
        Joys_And_Mouse = 5,
        [InlineDocument("Mouse X2")]
        Mouse_2 = 6,
        [InlineDocument("Shared CD32 (Four players on two CD32 pads. Falls back to parallel port if not present)")]
        CD32_Shared = 7
    }
    
    /// <summary>
    /// Numbers are written out explicitly and run from 0 to 65 with no gaps, so a new command must
    /// take 66 onward. Renumbering an existing member changes the int it casts to, even though its
    /// JSON name stays the same.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CoreTypes {
        [Dangerous]
        ActorSetType = 0,
        [Dangerous]
        ActorSetAnimation = 1,      //set an actor's animation, movement, etc
        [Dangerous]
        ActorSetLookdir = 2,
        [Dangerous]
        ActorLookAt = 3,
        [Dangerous]
        [InlineDocument("Set an actor to draw or not (DO NOT USE DIRECTLY)")]
        RefreshActorNoClear = 4,    //refresh an actor and potentially clear sprites from display
        [Dangerous]
        [InlineDocument("Set an actor's push (DO NOT USE DIRECTLY)")]
        RefreshActorPush = 5,
        [Dangerous]
        ActorSeparate = 6,          //separate this actor from an actor it's currently overlapping
        [Dangerous]
        [InlineDocument("ActorRenderMode")]
        RefreshActorRenderMode = 7,
        [Dangerous]
        [InlineDocument("ActorController")]
        RefreshActorController = 8,
        [Dangerous]
        [InlineDocument("ActorMelee")]
        ActorMelee = 9,
        [Dangerous]
        [InlineDocument("ActorFreeze")]
        ActorFreeze = 10,
        [Dangerous]
        [InlineDocument("ActorUnfreeze")]
        ActorUnfreeze = 11,
        [Dangerous]
        [InlineDocument("ActorSetAsNew")]
        ActorSetAsNew = 12,
        [InlineDocument("Synchronize actor animation")]
        ActorSyncAnim = 13,
        [Dangerous]
        [InlineDocument("Refresh elements on all UI panels")]
        RefreshUI = 14,
        [Dangerous]
        [InlineDocument("Sound Trigger (DO NOT USE DIRECTLY)")]
        Sound = 15,
        [Dangerous]
        [InlineDocument("Roll Dice: Random number (DO NOT USE DIRECTLY)")]
        RollDice = 16,
        [Dangerous]
        [InlineDocument("Push to stack (DO NOT USE DIRECTLY)")]
        PushToStack = 17,
        [Dangerous]
        [InlineDocument("Pop from stack (DO NOT USE DIRECTLY)")]
        PopFromStack = 18,
        [InlineDocument("Get Block: Force a refresh of the block_type variable")]
        BlockGet = 19,
        [Dangerous]
        [InlineDocument("Set Block: Change block_type (DO NOT USE DIRECTLY)")]
        BlockSet = 20,
        [Dangerous]
        [InlineDocument("Set Tile: Change tile property (DO NOT USE DIRECTLY)")]
        TileSet = 21,
        [Dangerous]
        [InlineDocument("Spawn on pixel: Spawns an actor on a pixel (DO NOT USE DIRECTLY)")]
        PixelSpawn = 22,
        [Dangerous]
        [InlineDocument("Block on pixel: Spawns an actor on a block (DO NOT USE DIRECTLY)")]
        BlockSpawn = 23,
        [Dangerous]
        [InlineDocument("Spawn on actor: Spawns an actor on a actor (DO NOT USE DIRECTLY)")]
        ActorSpawn = 24,
        [Dangerous]
        [InlineDocument("Shoot on actor: Shoots an actor on a actor (DO NOT USE DIRECTLY)")]
        ActorShoot = 25,
        [Dangerous]
        [InlineDocument("Foreach: trigger a foreach loop (DO NOT USE DIRECTLY)")]
        Foreach = 26,
        [InlineDocument("RefreshFrame: Wait for 1 frame")]
        RefreshFrame = 27,
        [InlineDocument("RefreshCameraFollow: Force the camera to snap to the followed player")]
        RefreshCameraFollow = 28,
        [InlineDocument("Teleport: Trigger a teleport")]
        TeleportTrigger = 29,
        [InlineDocument("Music Vol: refresh the music volume")]
        MusicVolReset = 30,
        [InlineDocument("Music Start: force the music to play from current position and volume")]
        MusicStart = 31,
        [InlineDocument("Music Stop: force the music to stop playing")]
        MusicStop = 32,
        [InlineDocument("Music Resume: resume music from wherever it was stopped")]
        MusicResume = 33,
        [Dangerous]
        [InlineDocument("PRINT")]
        Print = 34,
        [Dangerous]
        [InlineDocument("PRESENTCHOICE")]
        PresentChoice = 35,
        [InlineDocument("FadeOutPanel: Force the panel to fade out")]
        FadeOutPanel = 36,
        [InlineDocument("ClearImageBuffers: Force the front and back buffer to refresh")]
        ClearImageBuffers = 37,
        [Dangerous]
        [InlineDocument("Palette Get: Get from the palette (DO NOT USE DIRECTLY)")]
        PaletteGet = 38,
        [Dangerous]
        [InlineDocument("Palette Set: Set to the palette (DO NOT USE DIRECTLY)")]
        PaletteSet = 39,
        [Dangerous]
        [InlineDocument("Palette Set Fast: Set to the palette fast mode (DO NOT USE DIRECTLY)")]
        PaletteSetFast = 40,
        [Dangerous]
        [InlineDocument("Configure Palette Swap (DO NOT USE DIRECTLY)")]
        ConfigurePaletteSwap = 41,
        [Dangerous]
        [InlineDocument("Trigger Palette Swap: Triggers a swap of two colors (DO NOT USE DIRECTLY)")]
        TriggerPaletteSwap = 42,
        [InlineDocument("Load Media: Load files that are queued to be loaded")]
        LoadMedia = 43,
        [Dangerous]
        [InlineDocument("Trigger an anim5 (DO NOT USE DIRECTLY)")]
        Anim5 = 44,
        [InlineDocument("Reload Level: Force the level to unload or reload")]
        ReloadLevel = 45,
        [InlineDocument("Reload Level GFX: Reload level GFX (only if needed)")]
        ReloadLevelGFX = 46,
        [Dangerous]
        [InlineDocument("Set Parallax Pointer")]
        SetParallaxPointer = 47,
        [Dangerous]
        [InlineDocument("Set Parallax Scroll")]
        ParallaxScroll = 48,
        [Dangerous]
        [InlineDocument("Set Parallax Cloud Frame")]
        ParallaxCloudFrame = 49,
        [Dangerous]
        [InlineDocument("Set Control Mode")]
        SetControlMode = 50,
        [Dangerous]
        [InlineDocument("LoadOrSave: Trigger a load or save (DO NOT USE DIRECTLY)")]
        LoadOrSave = 51,
        [Dangerous]
        [InlineDocument("Asset Bundle load or save: (DO NOT USE DIRECTLY)")]
        AssetBundle = 52,
        [Dangerous]
        [InlineDocument("Maths Angle: (DO NOT USE DIRECTLY)")]
        Maths_Angle = 53,
        [Dangerous]
        [InlineDocument("Maths ATan2: (DO NOT USE DIRECTLY)")]
        Maths_ATan2 = 54,
        [Dangerous]
        Maths_SqrRoot = 55,
        [Dangerous]
        Maths_Distance = 56,
        [Dangerous]
        SelectPlayer = 57,
        [Dangerous]
        CameraWarp = 58,
        [Dangerous]
        Nop = 59,
        [InlineDocument("Wait No Actors: Wait until no actors are actively running code")]
        WaitForNoActors = 60,
        [Dangerous]
        CDMusic = 61,
        [InlineDocument("Flush keyboard cache: Clears keyboard buffer to prevent events reoccuring")]
        FlushKeyboardEvents = 62,
        [Dangerous]
        ReplaceString = 63,
        [InlineDocument("Flush memory cache: Forces an immediate unload of all unneeded assets")]
        FlushMemoryCache = 64,
        [InlineDocument("Regenerate Screen: Create game and panel displays")]
        RegenerateScreen = 65
    }
    
    /// <summary>
    /// Values equal the BlitzConstants CrunchType_NA, CrunchType_IMP and CrunchType_ZX0 constants
    /// (0, 1, 2).
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CrunchMode {
        [InlineDocument("No Compression. No compression, fast compile time.")]
        NoCrunch = 0,
        [InlineDocument("Implode!. Medium compression, medium compile time.")]
        Implode = 1,
        [InlineDocument("ZX0/Salvador. Maximum compression, worst compile time.")]
        ZX0 = 2
    }
    
    /// <summary>
    /// None is declared as Byte, so the two share 0. Reading "None" yields the same value as
    /// "Byte", and writing a 0 can produce only one of the two names.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExpansionModes {
        [InlineDocument("Byte: 1 byte, fast, -128 to 127. Only recommended for arrays.")]
        Byte = 0,
        [InlineDocument("Word: 2 bytes, fast. Recommended for most variables")]
        Word = 1,
        [InlineDocument("Long: 4 Four, slower. Recommended for large score variables")]
        Long = 2,
        [InlineDocument("Fractional: 4 bytes, slower. Use '.' or ',' on end of variable name for fraction mode")]
        Fraction = 3,
        [Dangerous]
        None = Byte
    }
    
    /// <summary>
    /// With [Flags], each member owns one bit, from 1 &lt;&lt; 0 to 1 &lt;&lt; 19, so settings
    /// combine by OR. For example, player | cameraFollow is 128 + 32 = 160, and Json.NET writes
    /// such a combination as a comma-separated list of names.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter)), Flags]
    public enum Flags {
        rideablePlatform = 1 << 0,
        autoNavigate = 1 << 1,
        canRidePlatform = 1 << 2,
        canUseParentAnim = 1 << 3,
        canCollideWithBlocks = 1 << 4,
        cameraFollow = 1 << 5,
        projectile = 1 << 6,
        player = 1 << 7,
        autoScroll = 1 << 8,
        moveByDefault = 1 << 9,
        autoSpawn = 1 << 10,
        canUseSlopes = 1 << 11,
        recycleOnDestroy = 1 << 12,
        recycleToOriginalPosition = 1 << 13,
        onspawnAfterRecycle = 1 << 14,
        pursuesPlayer = 1 << 15,
        accelerate = 1 << 16,
        ghostThruWalls = 1 << 17,
        autoClearChildren = 1 << 18,
        repeatAnimEvents = 1 << 19
    }
    
    /// <summary>
    /// Here pursuesPlayer is bit 0 (value 1), whereas in Flags it is bit 15 (32768), so casting
    /// between the two enums does not carry the setting across.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter)), Flags]
    public enum Flags2 {
        pursuesPlayer = 1 << 0
    }
    
    /// <summary>
    /// Implicit numbers from 0 to 10 follow declaration order, so the order of members fixes their
    /// int values.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FrameEventType {
        [InlineDocument("Trigger: Trigger a codeblock at the start of this frame")]
        Trigger,
        [InlineDocument("Sound: Play a sound effect")]
        Sound,
        [InlineDocument("Melee Box: Attack actors and blocks")]
        MeleeBox,
        [InlineDocument("Spawn: Spawn (Shoot) another actor")]
        Spawn,
        [InlineDocument("Direction: Set the movement or look direction of this actor")]
        Direction,
        [InlineDocument("Speed: Set the speed and angle of this actor")]
        Speed,
        [InlineDocument("Hurt Box: Override collision box for receiving melee attacks")]
        HurtBox,
        [InlineDocument("Animation: Jump to another animation/frame")]
        Animation,
        [InlineDocument("Variable: Set a single variable value")]
        SetVariable,
        [InlineDocument("Position: Set two variables to an actor-relative position")]
        SetPosition,
        [InlineDocument("Set Type: Change the actor's type to another actor")]
        SetType
    }
    
    /// <summary>
    /// For BP1 to BP8 the value equals the digit in the name, so (int)BP5 is 5. Default is 0 and
    /// EHB takes 9.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GraphicModes {
        Default = 0,
        BP1 = 1,
        BP2 = 2,
        BP3 = 3,
        BP4 = 4,
        BP5 = 5,
        BP6 = 6,
        BP7 = 7,
        BP8 = 8,
        EHB = 9
    }
    
    /// <summary>
    /// Repair here takes no argument, unlike IRepairable.Repair(IContainerBase), so a type
    /// implementing both interfaces needs both overloads.
    /// </summary>
    public interface IConditional {
        bool Repair();
        List<CodeblockCommandCondition> Conditions { get; set; }
    }
    
    public interface IConditionalViewModel {
        void OnExternalChange();
        void RefreshUI();
    }
    
    public interface IRepairable {
        bool Repair(IContainerBase ContainerBase);
    }
    
    /// <summary>
    /// Each value is the rate in hertz that its name gives, so a cast yields the number directly:
    /// (int)PAL_50HZ is 50.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LogicSpeedModes {
        VIRTUAL_5HZ = 5,
        VIRTUAL_10HZ = 10,
        PAL_25HZ = 25,
        NTSC_30HZ = 30,
        PAL_50HZ = 50,
        NTSC_60HZ = 60
    }
    
    /// <summary>
    /// Directions lie on a 3x3 grid numbered row * 3 + column, starting top-left. na is the centre
    /// cell, 4, and downright is 2 * 3 + 2 = 8.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LookDirs {
        upleft = 0,
        up = 1,
        upright = 2,
        left = 3,
        na = 4,
        right = 5,
        downleft = 6,
        down = 7,
        downright = 8
    }
    
    /// <summary>
    /// The low four bits hold the LookDirs direction, and higher bits pick the action: look adds 0,
    /// move adds 16, and strafe adds 80 (64 + 16). So move_left is 16 + 3 = 19 and strafe_left is
    /// 80 + 3 = 83. resume_moving is 16 + 15 = 31, look_atplayer is 32, move_atplayer is 48, and
    /// the negative members lie outside this scheme.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LookMoveDirs {
        [InlineDocument("Look Up Left")]
        look_upleft = 0,
        [InlineDocument("Move Up Left")]
        move_upleft = 16,
        [InlineDocument("Strafe Up Left")]
        strafe_upleft = 80,
        [InlineDocument("Look Up")]
        look_up = 1,
        [InlineDocument("Move Up")]
        move_up = 17,
        [InlineDocument("Strafe Up")]
        strafe_up = 81,
        [InlineDocument("Look Up Right")]
        look_upright = 2,
        [InlineDocument("Move Up Right")]
        move_upright = 18,
        [InlineDocument("Strafe Up Right")]
        strafe_upright = 82,
        [InlineDocument("Look Left")]
        look_left = 3,
        [InlineDocument("Move Left")]
        move_left = 19,
        [InlineDocument("Strafe Left")]
        strafe_left = 83,
        [InlineDocument("Look Right")]
        look_right = 5,
        [InlineDocument("Move Right")]
        move_right = 21,
        [InlineDocument("Strafe Right")]
        strafe_right = 85,
        [InlineDocument("Look Down Left")]
        look_downleft = 6,
        [InlineDocument("Move Down Left")]
        move_downleft = 22,
        [InlineDocument("Strafe Down Left")]
        strafe_downleft = 86,
        [InlineDocument("Look Down")]
        look_down = 7,
        [InlineDocument("Move Down")]
        move_down = 23,
        [InlineDocument("Strafe Down")]
        strafe_down = 87,
        [InlineDocument("Look Down Right")]
        look_downright = 8,
        [InlineDocument("Move Down Right")]
        move_downright = 24,
        [InlineDocument("Strafe Down Right")]
        strafe_downright = 88,
        [InlineDocument("Resume Moving In Current Direction")]
        resume_moving = 31,
        [InlineDocument("Look At Player")]
        look_atplayer = 32,
        [InlineDocument("Move Towards Player")]
        move_atplayer = 32 + 16,
        [InlineDocument("Reset Movement (as though respawning actor)")]
        reset_movement = -1,
        [InlineDocument("Jump Upwards (regardless of direction faced)")]
        jump_movement = -2,
        [InlineDocument("Stop Moving")]
        stop_moving = -3
    }
    
    /// <summary>
    /// Regions are separate bits: Japan 1, Americas 4 and Europe 8. All_NTSC is 1 + 4 = 5 and
    /// Universal 0xD is 1 + 4 + 8 = 13, and neither includes Invalid (2).
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter)), Flags]
    public enum MDRegions {
        Japan = 1,
        [Dangerous]
        Invalid = 2,
        Americas = 4,
        Europe = 8,
        All_NTSC = 1 + 4,
        Universal = 0xD
    }
    
    /// <summary>
    /// Values equal the BlitzConstants Driver_ constants: NA 0, MDSDRV 1, XGM 2, Pico 3.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MDSoundDrivers {
        [InlineDocument("No Driver")]
        NoDriver = 0,
        [InlineDocument("MDSDRV: Uses MML (text file) songs")]
        MDSDRV = 1,
        [InlineDocument("XGM: Uses either XGM or VGM songs")]
        XGM = 2,
        [InlineDocument("PICO: Pico only driver")]
        Pico = 3
    }
    
    /// <summary>
    /// Tile is set to 2 and Line follows implicitly as 3, so the value 1 has no member.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MD_SliceModes {
        [InlineDocument("Unsliced: No parallax slices. Fastest speed.")]
        Unsliced,
        [InlineDocument("Tile: Sliced by 8x tall tiles. Medium speed.")]
        Tile = 2,
        [InlineDocument("Line: Manual scroll by 1x tall lines. (HScrollBuffer array or Parallax Scroll command)")]
        Line
    }
    
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MapRestrictions {
        [InlineDocument("No restrictions (no memory saved)")]
        None = 0,
        [InlineDocument("No blocks (saves 1 byte per tile)")]
        No_Blocks = 1
    }
    
    /// <summary>
    /// Full (3) is Blocks (1) plus Tiles (2), and each fixed part removes one of the two bytes a
    /// tile otherwise takes.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MapRestrictionsMD {
        [InlineDocument("No restrictions (2 bytes per tile)")]
        None = 0,
        [InlineDocument("Blocks fixed (1 byte per tile)")]
        Blocks = 1,
        [InlineDocument("Tiles fixed (1 byte per tile)")]
        Tiles = 2,
        [InlineDocument("Blocks+Tiles fixed (0 bytes per tile)")]
        Full = 3
    }
    
    /// <summary>
    /// The two values differ only in bit 7: 130 is 128 + 2.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MarsRenderModes {
        [InlineDocument("16 Bit, Foreground is opaque colors, Background is transparent colors")]
        ForegroundAlpha16bit = 2,
        [InlineDocument("16 Bit, Background is opaque colors, Foreground is transparent colors")]
        BackgroundAlpha16bit = 130
    }
    
    /// <summary>
    /// The low nibble gives the width and the high nibble the height, each 0 for 256, 1 for 512 or
    /// 3 for 1024 pixels. For example, 17 = 0x11 is 512 by 512 and 48 = 0x30 is 256 by 1024. This
    /// layout matches the Mega Drive VDP plane-size register, whose fields select 32, 64 or 128
    /// cells of 8 pixels.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MegaDrivePlaneModes {
        [InlineDocument("Width: 0256. Height: 0256. Patterns: 1536.")]
        Width_256_Height_256 = 0,
        [InlineDocument("Width: 0512. Height: 0256. Patterns: 1536.")]
        Width_512_Height_256 = 1,
        [InlineDocument("Width: 0256. Height: 0512. Patterns: 1536.")]
        Width_256_Height_512 = 16,
        [InlineDocument("Width: 0512. Height: 0512. Patterns: 1280.")]
        Width_512_Height_512 = 17,
        [InlineDocument("Width: 1024. Height: 0256. Patterns: 1280.")]
        Width_1024_Height_256 = 3,
        [InlineDocument("Width: 0256. Height: 1024. Patterns: 1280.")]
        Width_256_Height_1024 = 48
    }
}
