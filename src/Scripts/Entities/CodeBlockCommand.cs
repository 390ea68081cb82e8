/*
 * Models one command line of a codeblock script, where Category picks which of the per-category
 * operation enums and which argument fields matter. Arguments live partly in public fields and
 * partly in the string dictionary Values, which the JsonIgnore properties near the end read and
 * write with defaults, so those properties persist only through Values. A command is built empty
 * or from a typed line, which the string constructor splits with SplitFormula and matches against
 * the lookup tables on Manager.Instance; both constructors call Repair first. Repair upgrades
 * commands step by step through DataVersion and fills blanks with defaults. Description renders
 * the readable line and calls Error, which checks expressions through CheckExpression and updates
 * IsInError.
 */
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

namespace Scorpion.Entities
{
    /// <summary>
    /// With Json.NET every public field and each public property not marked JsonIgnore is written,
    /// so Conditions is saved while the many JsonIgnore properties survive only through their
    /// entries in Values.
    /// </summary>
    [Serializable]
    public class CodeBlockCommand : IConditional
    {
        /// <summary>
        /// Stored as member names by StringEnumConverter, so renaming a member changes the text
        /// written to JSON and stops older text from parsing; an EnumMember value lets a member
        /// read a different spelling. Category decides which of the OperationType fields is
        /// consulted.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Categories
        {
            [InlineDocument("Base: Commands for basic and general operations")]
            Base,

            [InlineDocument("Conditional: Commands for branching conditions and loops")]
            Conditional,

            [InlineDocument("Display: Commands that affect the resolution, screen and panels")]
            Display,

            [InlineDocument("Audio: Commands that affect sound and music")]
            Audio,

            [InlineDocument("Level: Commands for loading or affecting the current level")]
            Level,

            [InlineDocument("Player: Commands that affect the current player")]
            Player,

            [InlineDocument("Actor: Commands that affect the current actor")]
            Actor,

            [InlineDocument("Projectile: Commands that affect the current projectile")]
            Projectile,

            [InlineDocument("New: Commands that affect the most recently created or shot actor")]
            New,

            [InlineDocument("Dialogue: Commands for displaying text")]
            Dialogue,

            [InlineDocument("Data: Commands that affect data, such as loading and saving")]
            Data,

            [InlineDocument("Controls: Commands that affect controls")]
            Controls,

            [InlineDocument("Maths: Commands for mathematics")]
            Maths,

            /// <summary>
            /// Repair rewrites any command in this category to Projectile, so no repaired command
            /// keeps this value.
            /// </summary>
            [EnumMember(Value = "PlayerProjectile")]
            _oldPlayerProjectile, // used by old savefiles

            [InlineDocument("Palette: Commands that allow for fades and palette manipulation")]
            Palette,

            [InlineDocument("Variables and Constants: Declare a variable value")]
            Variable
        }
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ActorClasses
        {
            Actor = 0,
            Player = 4,
            Projectile = 8,
            New = 12
        }
        /// <summary>
        /// Also serialized by name. The explicit numbers keep each integer value distinct: members
        /// count up to _yield at 8, YieldOnLevel takes 13, RollDice restarts at 9 so Quit, Execute
        /// and DebugDump fill 10 to 12, and PushToStack resumes at 14, giving PopFromStack 15 and
        /// the rest onward.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum BasicOperationTypes
        {
            [InlineDocument("Comment: No action, only used for commenting codeblocks")]
            CommentOnly,

            [InlineDocument("Goto: Go to another codeblock or label")]
            Goto,

            [InlineDocument("Gosub: Go to another codeblock or label, return to here when return is called")]
            Gosub,

            [InlineDocument("Inline: Insert an entire codeblock into this line")]
            InlineCodeblock,

            [InlineDocument("Return: Return to game (or to the last Gosub)")]
            Return,

            [InlineDocument("Set Variable: Change the value of a variable")]
            SetVariable,

            [InlineDocument("Label: Define a point inside a codeblock for goto or gosub commands")]
            Label,

            [InlineDocument("Wait: Freeze the game for a number of frames")]
            Wait,

            /// <summary>
            /// The JSON text Yield maps to this member; Repair turns a Base command holding it into
            /// the Actor category Yield and resets BasicOperationType to CommentOnly.
            /// </summary>
            [InlineDocument("Yield: Continue this codeblock after a number of frames, using actor OnTimer")]
            [EnumMember(Value = "Yield")]
            _yield,

            [InlineDocument("Yield On Level: Continue this codeblock after a number of frames, using level OnTimer")]
            YieldOnLevel = 13,

            [InlineDocument("Roll Dice: Generate a random number by simulating a dice roll")]
            RollDice = 9,

            [InlineDocument("Quit: Exit to AmigaDOS or Workbench (set expression to other than 0 to display error code)")]
            Quit,

            [InlineDocument("Execute: Run an AmigaDOS command (use with care)")]
            Execute,

            [Dangerous]
            [InlineDocument("Debug Dump: Save debug information to the file system")]
            DebugDump,

            [InlineDocument("Push to stack: Push value on to stack (ADVANCED)")]
            PushToStack = 14,

            [InlineDocument("Pop from stack: Pop value from stack into variable (ADVANCED)")]
            PopFromStack,

            [InlineDocument("Advanced: Core Engine functions. Don't use unless you know what you're doing!")]
            Advanced,

            [InlineDocument("Schedule Event: Trigger a codeblock on this level after a number of frames")]
            ScheduleEventOnLevel,

            [Dangerous]
            ifGoto,

            [Dangerous]
            ifGosub,
        }
        /// <summary>
        /// Eight underscore-prefixed members (_setColor, _resetColor, _fadeOut, _fadeIn, _fadeTime,
        /// _paletteSwap, _readColor, _writeColor) still read their JSON spellings so that Repair
        /// can move such commands to the Palette category with the matching PaletteOperationType.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum DisplayOperationTypes
        {
            [InlineDocument("Panel: Change the panel on the main display")]
            SetPanel,

            [InlineDocument("Panel Top: Change the panel on top")]
            SetPanelTop,

            [InlineDocument("Panel Bottom: Change the panel on bottom")]
            SetPanelBottom,

            /// <summary>
            /// Repair rewrites this to ConfigureScreen, keeping YRes and clearing FrameWait.
            /// </summary>
            [Dangerous]
            [InlineDocument("Y Resolution: Set the height of the main game display")]
            SetYResolution,

            [InlineDocument("Camera Follow: Change how the camera follows the player")]
            CameraFollow,

            [InlineDocument("Camera Position: Change where the camera is")]
            SetCameraPosition,

            [EnumMember(Value = "SetColor")]
            _setColor,

            [EnumMember(Value = "ResetColor")]
            _resetColor,

            [EnumMember(Value = "FadeOut")]
            _fadeOut,

            [EnumMember(Value = "FadeIn")]
            _fadeIn,

            [Dangerous]
            [InlineDocument("Anim 5: Load and play an ANIM5 animation (Amiga Only)")]
            PlayAnim5,

            [InlineDocument("Camera Box: Change the distance of the player from the camera center")]
            SetCameraBox,

            /// <summary>
            /// Repair rewrites this to ConfigureScreen with FrameWait "1" and YRes cleared;
            /// Description shows FrameWait 1 as 50/60 HZ.
            /// </summary>
            [Dangerous]
            [InlineDocument("Refresh 50HZ: Set the game to refresh in 50HZ mode")]
            Set50HZ,

            /// <summary>
            /// Repair rewrites this to ConfigureScreen with FrameWait "2" and YRes cleared, shown
            /// as 25/30 HZ.
            /// </summary>
            [Dangerous]
            [InlineDocument("Refresh 25HZ: Set the game to refresh in 25HZ mode")]
            Set25HZ,

            [InlineDocument("Camera Scroll: Set how fast the camera auto scrolls in X and Y")]
            SetScrollSpeed,

            [EnumMember(Value = "FadeTime")]
            _fadeTime,

            [EnumMember(Value = "PaletteSwap")]
            _paletteSwap,

            /// <summary>
            /// Repair replaces a command of this type with a Base CommentOnly line carrying a
            /// notice in Comment.
            /// </summary>
            [Dangerous]
            [InlineDocument("Panel Gap: Make the gap wider if there's display glitches")]
            PanelGap,

            [InlineDocument("Camera Bounds: Change Left/Right/Up/Down bounds of the camera")]
            SetCameraBounds,

            /// <summary>
            /// Repair maps this onto SetCameraPosition with IsCenter set, which Description reports
            /// as the camera center position.
            /// </summary>
            [Dangerous]
            [InlineDocument("Camera Position Center: Change where the center of the camera is")]
            SetCameraPositionCenter,

            /// <summary>
            /// Repair replaces a command of this type with a Base CommentOnly notice about sprite Z
            /// order.
            /// </summary>
            [Dangerous]
            [InlineDocument("Background Sprite Pairs: (Advanced) Set how many additional pairs of sprites are on the background")]
            BackgroundSpritePairs,

            /// <summary>
            /// Repair converts this to ConfigureScreen and copies Expression into ScreenTop.
            /// </summary>
            [Dangerous]
            [InlineDocument("Screen Top: Set the offset of the main game/panel area from the top. Default is 0.")]
            SetScreenTop,

            [InlineDocument("Blink Time: Set the Blinking Time for RenderMode_Blink etc")]
            BlinkTime,

            [EnumMember(Value = "ReadColor")]
            _readColor,

            [EnumMember(Value = "WriteColor")]
            _writeColor,

            /// <summary>
            /// For this type Repair moves a Variable value other than none into ParallaxX and sets
            /// Variable to none.
            /// </summary>
            [InlineDocument("Parallax Pointer: Set the variable that controls parallax (default is Camera_X)")]
            ParallaxPointer,

            [Dangerous]
            [InlineDocument("Palette set from PNG: Set a range of colors from a PNG")]
            _paletteSet,

            [InlineDocument("Configure Screen: Set Y Resolution, refresh rate, screen wrap mode etc")]
            ConfigureScreen,

            [InlineDocument("Column Scroll: ADVANCED Mega Drive only. Requires Set Screen command to enable")]
            ColumnScroll,

            [InlineDocument("Talkpad: Set the talkpad, needed for Say command")]
            SetTalkpad,

            [InlineDocument("Parallax Scroll: Manually set the offset of a slice of a parallax setup")]
            ParallaxScroll,

            [Dangerous]
            [InlineDocument("Parallax Cloud Frame: Manually set the frame of a parallax cloud (Amiga only)")]
            _parallaxCloudFrame,

            [InlineDocument("Panel Special: Change the 32X panel OR Amiga Sprite Panel")]
            SetPanelSpecial,
        }
        /// <summary>
        /// Level operations; several share XPosition, YPosition, NewBlock and Variable as their
        /// position, block and result fields.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum LevelOperationTypes
        {
            [InlineDocument("Level: Load and run a new level")]
            LoadLevel,

            [InlineDocument("Block Set: Change the block in a specific location")]
            SetBlock,

            [InlineDocument("Block Spawn: Spawn an actor on a block")]
            SpawnOnBlock,

            [InlineDocument("Teleport to: Teleport to a specific teleporter configured in any map")]
            TeleportTo,

            [InlineDocument("Block Get: Get the block on tile coordinates location")]
            GetBlock,

            [Dangerous]
            [InlineDocument("Platform snap: Maximum distance to snap a player to a plaform")]
            PlatformSnap,

            /// <summary>
            /// Repair turns this into a Base CommentOnly notice and resets LevelOperationType to
            /// LoadLevel.
            /// </summary>
            [Dangerous]
            [InlineDocument("(REDUNDANT) Events to check: How many events to check collisions with each frame")]
            EventsToCheck,

            [InlineDocument("Block Get by Pixel: Get the block on pixel coordinates location")]
            GetBlockPixels,

            [InlineDocument("Background: Replace the current background with another one")]
            LoadBackground,

            [InlineDocument("Spawn Actor: Spawn an actor in the level")]
            SpawnActor,

            [InlineDocument("Asset Bundle: Load or unload an asset bundle (ADVANCED)")]
            AssetBundle,

            [InlineDocument("Tile Properties Set: Set the property of a tile")]
            SetTileProperties,

            [InlineDocument("Tile Properties Get: Get the tile properties on tile coordinates location")]
            GetTileProperties,

            [InlineDocument("Block Count: Count the number of blocks of a type in the level")]
            CountBlock,

            [InlineDocument("Block Find: Find the next block of a type, updating block_x/block_y if any matches")]
            FindBlock,
        }
        /// <summary>
        /// Shared by the Actor, Player, Projectile and New categories; the category only changes
        /// which actor the operation targets and the label in Description.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ActorOperationTypes
        {
            [InlineDocument("Type: Change the entity type")]
            SetType,

            [InlineDocument("Position: Change the entity position")]
            SetPosition,

            [InlineDocument("Animation: Trigger an animation on the entity")]
            SetAnimation,

            [InlineDocument("Shoot Projectile: Fire a projectile")]
            ShootProjectile,

            /// <summary>
            /// Read from the JSON text ShootProjectileAtPlayer; in any actor-like category Repair
            /// converts it to ShootProjectile with ShootDirType aim_at_player.
            /// </summary>
            [EnumMember(Value = "ShootProjectileAtPlayer")]
            _shootProjectileAtPlayer,

            /// <summary>
            /// Because of the EnumMember value, the JSON text SpawnActor maps to this member, not
            /// to SpawnLevelActor or to LevelOperationTypes.SpawnActor.
            /// </summary>
            [EnumMember(Value = "SpawnActor")]
            [InlineDocument("Child Spawn: Spawn a child of this actor (use Level category for spawning a new actor)")]
            SpawnChildActor,

            [InlineDocument("Push: Push this entity a certain amount over a number of frames")]
            Push,

            [InlineDocument("Direction: Set the look or movement direction of this entity")]
            SetDirection,

            [InlineDocument("Speed: Set the exact speed of this entity")]
            SetSpeed,

            [InlineDocument("Render Mode: Set the rendering mode of this entity")]
            RenderMode,

            [InlineDocument("Yield: Trigger the following code after a number of frames")]
            Yield,

            [InlineDocument("Schedule Event: Trigger a codeblock on this entity after a number of frames")]
            ScheduleEvent,

            [InlineDocument("Render Clearing: Enable or disable clearing of an actor's render")]
            NoClear,

            [InlineDocument("Set Controller: Override the joystick controller for the actor")]
            SetController,

            [InlineDocument("Set as Player: Change PLAYER to the one with a specific controller")]
            SelectPlayer,

            [InlineDocument("Z Order: Change the rendering 'Z' position of the actor")]
            SetZPosition,

            [InlineDocument("Look At Point: Look towards a specific point on the level")]
            LookAtPoint,

            /// <summary>
            /// Repair moves a command with this type in an actor-like category to the Level
            /// category SpawnActor, so a repaired command never keeps it.
            /// </summary>
            [InlineDocument("Spawn Actor: Shortcut to Level->Spawn Actor")]
            SpawnLevelActor,

            [InlineDocument("Melee: Do a manually programmed melee box attack")]
            Melee,

            [InlineDocument("Freeze: Freeze or Unfreeze the actor, preventing movement, collision and animations")]
            Freeze,

            [InlineDocument("Camera Follow: Force the camera to follow this specific actor")]
            CameraFollow,

            [InlineDocument("Separate: If overlapping, separate from another actor so they no longer overlap")]
            Separate,

            [InlineDocument("Set as NEW: Set this actor, or the actor's parent, to NEW")]
            SetAsNew,

            [InlineDocument("Origin: Change the entity relative position (parent locked)")]
            SetOrigin,
        }
        /// <summary>
        /// Audio operations; PlayMusic and PlaySound go through SuggestedMusic and SuggestedSound
        /// so that Mega Drive projects can keep their own music choice.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum AudioOperationTypes
        {
            [InlineDocument("Sound: Trigger a sound")]
            PlaySound,

            [InlineDocument("Music: Load and play a song")]
            PlayMusic,

            [InlineDocument("Music Position: Set the pattern position of a song")]
            SetMusicPos,

            /// <summary>
            /// Repair's DataVersion 4 step multiplies an integer volume Expression by 4 for this
            /// member and SetMusicVolume, so a stored 64 becomes 256.
            /// </summary>
            [InlineDocument("Sound Volume: Set the volume of sound effects (0-256)")]
            SetSoundVolume,

            [InlineDocument("Music Volume: Set the volume of music (0-256)")]
            SetMusicVolume,

            [InlineDocument("Auto Fade Music: Set whether music fades with screen")]
            AutoFadeMusic,

            [InlineDocument("Music Resume: Resume the music from wherever it left off")]
            ResumeMusic,

            [InlineDocument("Music Pause: Pause music playback")]
            PauseMusic,

            [InlineDocument("Set Music Channels: Reserve Channels specifically for music")]
            SetMusicChannels,

            [InlineDocument("Play CD Music: Play or stop CD music (or ADPCM-B on NeoGeo)")]
            PlayCDMusic,
        }
        /// <summary>
        /// Condition, While, Else, ElseIf and For open an indentation level, and Else, ElseIf and
        /// EndCondition close one; see IncreaseOffset and DecreaseOffset.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ConditionalOperationTypes
        {
            [InlineDocument("Condition: A standard IF statement")]
            Condition,

            [InlineDocument("End Condition: Close the last open condition")]
            EndCondition,

            [InlineDocument("While: Loop this condition while the IF statement is true")]
            While,

            [InlineDocument("Else: If the previous IF statement was false, do this instead")]
            Else,

            [InlineDocument("Else If: An IF statmement that only runs if the previous IF was false")]
            ElseIf,

            [InlineDocument("For Each Actor: Execute a codeblock on each actor of type (or all actors)")]
            ForeachActor,

            [InlineDocument("For: Execute a variable loop")]
            For,
        }
        /// <summary>
        /// Palette operations; eight of them can also arrive from Display commands that Repair
        /// moves into this category.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum PaletteOperationTypes
        {
            [InlineDocument("Color Set: Change the color of a palette index")]
            SetColor,

            [InlineDocument("Palette Swap: Change the index of a color on all frames of an animation")]
            PaletteSwap,

            [InlineDocument("Color Reset: Reset the color of a palette index to the original value")]
            ResetColor,

            [InlineDocument("Fade Out: Fade the screen out to black")]
            FadeOut,

            [InlineDocument("Fade In: Fade the screen in from black")]
            FadeIn,

            [InlineDocument("Fade Time: Set how many frames it takes to fade in/out a level")]
            FadeTime,

            [InlineDocument("Color Read: Load the original color of a palette index into RED, GREEN, BLUE")]
            ReadColor,

            [InlineDocument("Color Write: Save a new color from RED, GREEN, BLUE into the palette")]
            WriteColor,

            [InlineDocument("Palette Set: Set a range of colors from a PNG")]
            PaletteSet,

            [InlineDocument("Palette Read: Read a single color from a PNG into RED, GREEN and BLUE")]
            PaletteRead,
        }
        /// <summary>
        /// JumpControls and AttackControls keep their button choices as bit masks in Values, read
        /// through JumpMask, AttackMask and the flag properties.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ControlOperationTypes
        {
            [InlineDocument("Jump Controls: Change the jump button and behavior settings")]
            JumpControls,

            [InlineDocument("Control Mode: Change the number/type of active controllers")]
            ControlMode,

            [InlineDocument("Attack/Move Controls: Change the attack/move button and behavior settings")]
            AttackControls,

            [InlineDocument("Boost: Boost a controlled actor's top speed")]
            Boost,

            [InlineDocument("Boost Acceleration: Boost a controlled actor's acceleration")]
            BoostAccel
        }
        /// <summary>
        /// Save and Load use Goto and Expression; the string operations use Variable, Index and
        /// Expression.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum DataOperationTypes
        {
            [InlineDocument("Data Load: Load variables from disk. Check Success variable for result")]
            Load,

            [InlineDocument("Data Save: Save variables to disk. Check Success variable for result")]
            Save,

            [InlineDocument("String Set Character: Change any of the characters on a string (using ASCII codes)")]
            SetStringCharacter,

            [InlineDocument("String Clear: Clear an entire string")]
            ClearString,

            [InlineDocument("String Replace: Replace an entire string with another string")]
            ReplaceString
        }
        [JsonConverter(typeof(StringEnumConverter))]
        public enum DialogueOperationTypes
        {
            [InlineDocument("Speak: Print a line of dialogue to the talkpad")]
            Speak,

            [InlineDocument("Choice: Configure a dialogue option for the player")]
            DialogueChoice,

            [InlineDocument("Speak Delay: Set how long it takes each character to be printed")]
            SetSpeakDelay,

            [InlineDocument("Print: Print text to a panel")]
            Print_Panel,

            /// <summary>
            /// Repair turns this into Print_Panel with PanelSlot Top.
            /// </summary>
            [Dangerous]
            [InlineDocument("Print top: Print text to the top panel")]
            Print_TopPanel,

            /// <summary>
            /// Repair turns this into Print_Panel with PanelSlot Bottom.
            /// </summary>
            [Dangerous]
            [InlineDocument("Print bottom: Print text to the bottom panel")]
            Print_BottomPanel,
        }
        /// <summary>
        /// Unlike the other operation enums, the chosen member is kept in Values through
        /// MathsOperationType instead of in a field.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum MathOperationTypes
        {
            [InlineDocument("Angle: Rotate a value by a direction, and put the resulting value into two expressions")]
            Angle,

            [InlineDocument("ATan2: Get a 0-359 degree direction from X and Y")]
            ATan2,

            [InlineDocument("Absolute: Convert an expression, if negative, to positive")]
            Absolute,

            [InlineDocument("Distance (Manhattan - Fast): Calculate the manhattan distance between two points")]
            DistanceManhattan,

            [InlineDocument("Distance (Exact - Slow): Calculate the direct distance between two points")]
            DistanceExact,

            [InlineDocument("Square Root: Calculate the square root of an expression")]
            SquareRoot
        }

        /// <summary>
        /// Sentinel text meaning no selection; Repair writes it into blank reference fields, and
        /// Description compares against it literally, so Panel equal to none reads as Unload the
        /// current panel.
        /// </summary>
        public const string none = "none";
        /// <summary>
        /// Migration stage. Repair runs each upgrade step whose number matches and then advances
        /// it, ending at 7, so a freshly constructed command also ends at 7.
        /// </summary>
        public int DataVersion;
        public Categories Category;
        /// <summary>
        /// Only the operation field that belongs to Category is consulted; the others keep whatever
        /// value they last held, which is why Repair checks Category together with an operation
        /// field before converting anything.
        /// </summary>
        public BasicOperationTypes BasicOperationType;
        public DisplayOperationTypes DisplayOperationType;
        public AudioOperationTypes AudioOperationType;
        public ConditionalOperationTypes ConditionType;
        public LevelOperationTypes LevelOperationType;
        public ActorOperationTypes ActorOperationType;
        public DialogueOperationTypes DialogueOperationType;
        public DataOperationTypes DataOperationType;
        public ControlOperationTypes ControlOperationType;
        public PaletteOperationTypes PaletteOperationType;
        /// <summary>
        /// Read only by Description, for the Advanced basic operation.
        /// </summary>
        public CoreTypes CoreType;
        /// <summary>
        /// String bag behind most JsonIgnore properties, holding text forms of strings, numbers,
        /// booleans and enum names. A missing key means the property's default, and RepairValue and
        /// the nullable setters remove keys to fall back to it.
        /// </summary>
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        public ControlModes ControlMode = ControlModes.Joys_1;
        /// <summary>
        /// A disabled conditional command neither opens nor closes an indentation level in
        /// ConditionOffset.
        /// </summary>
        public bool Disabled;
        public bool Breakpoint;
        /// <summary>
        /// Target of Goto, Gosub and Inline, the codeblock for scheduled events and ForeachActor,
        /// the destination of a dialogue choice, and the name shown for data save and load.
        /// </summary>
        public string Goto = "";
        /// <summary>
        /// Shown after // by Description when includeComment is set; the text constructor stores
        /// the whole line here when no form returned earlier, and Repair writes notices here when
        /// it converts a command to CommentOnly.
        /// </summary>
        public string Comment = "";
        /// <summary>
        /// Target variable for SetVariable, maths results, block queries and similar, and the
        /// declared name in the Variable category. Repair turns a blank value into none.
        /// </summary>
        public string Variable = "";
        /// <summary>
        /// General-purpose argument whose meaning depends on the operation: assignment formula,
        /// volume, render mode, printed text, save slot, declared value and more.
        /// </summary>
        public string Expression = "";
        /// <summary>
        /// Column number for ColumnScroll and character position for SetStringCharacter.
        /// </summary>
        public string Index = "0";
        public string Label = "";
        public string Level = "";
        public string NewBlock = "";
        public string XPosition = "";
        public string YPosition = "";
        public string TeleportName = "";
        public string ActorType = "";
        public string Animation = "";
        /// <summary>
        /// Total pixels pushed over Frames frames, not per frame; the DataVersion 1 step converts
        /// stored values by multiplying them by Frames.
        /// </summary>
        public string PushXPixels = "";
        public string PushYPixels = "";
        /// <summary>
        /// Reused as the per-operation yes/no switch: unload level for SetPanel, auto fade in for
        /// LoadLevel, freeze or unfreeze, enable or disable a tile property or render clearing,
        /// load or unload an asset bundle, foreground column scroll, stop camera follow and fast
        /// palette mode.
        /// </summary>
        public bool ResetMovement = true;
        public bool ResetAnimations = true;
        /// <summary>
        /// Main panel name; also the talkpad name for SetTalkpad.
        /// </summary>
        public string Panel = "";
        /// <summary>
        /// Kept as text so it can hold an expression; Description shows seconds only when it parses
        /// as an integer, and Repair restores "0" when it is blank.
        /// </summary>
        public string Frames = "0";
        public string CameraX = "";
        public string CameraY = "";
        /// <summary>
        /// Four-sided value reused as camera box, camera bounds, and the values of Boost and
        /// BoostAccel.
        /// </summary>
        public CameraBox CameraBox = new CameraBox();
        public CameraBox LookAhead = new CameraBox();
        public string YRes = "";
        public string FrameWait = "";
        /// <summary>
        /// These four flags are also reused by SetMusicChannels to pick specific channels, Left1,
        /// Right1, Right2 and Left2 in that order.
        /// </summary>
        public bool CameraFollowLeft = true;
        public bool CameraFollowRight = true;
        public bool CameraFollowUp = true;
        public bool CameraFollowDown = true;
        public string ColorIndex = "0";
        public string Sound = "";
        public string Music = "";
        public string MusicPos = "";
        /// <summary>
        /// Width used in Variable-category declarations; Repair sets Byte when it converts an
        /// ArrayByte declaration to Array.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ExpansionModes VariableExpansionMode = ExpansionModes.Word;
        public string DiceSides = "6";
        public bool CameraFollowInterpolateCamera;
        public bool CameraFollowInterpolateSprites;
        /// <summary>
        /// Speeds and scroll rates as text; a blank value means that axis is left unchanged.
        /// </summary>
        public string XFloat;
        public string YFloat;
        public LookMoveDirs LookDirection;
        public ShootDirTypes ShootDirType;
        /// <summary>
        /// Lets Wait, Speak and SetPanel also end early when fire is pressed.
        /// </summary>
        public bool WaitForFireHit;
        /// <summary>
        /// Packs the camera follow flags into a bit mask: left 1, right 2, up 4, down 8,
        /// interpolate camera 16, interpolate sprites 32. All four directions give 15, and adding
        /// camera interpolation gives 31.
        /// </summary>
        [JsonIgnore]
        public int CameraFollowValue
        {
            get
            {
                int result = 0;
                if (CameraFollowLeft)
                    result += 1;
                if (CameraFollowRight)
                    result += 2;
                if (CameraFollowUp)
                    result += 4;
                if (CameraFollowDown)
                    result += 8;
                if (CameraFollowInterpolateCamera)
                    result += 16;
                if (CameraFollowInterpolateSprites)
                    result += 32;
                return result;
            }
        }

        /// <summary>
        /// Repair forces alpha to 255, so only red, green and blue carry meaning.
        /// </summary>
        public UnityEngine.Color32 Color;
        /// <summary>
        /// Repair clamps this to 1 through 9, so the default 0 becomes 1.
        /// </summary>
        public int SpeakDelay;

        /// <summary>
        /// Not saved. CheckExpression sets it, and Error clears it when no check applied or the
        /// check passed.
        /// </summary>
        [JsonIgnore]
        public bool IsInError;

        [JsonConverter(typeof(StringEnumConverter))]
        public VariableTypes VariableType;

        /// <summary>
        /// Backing list for Conditions; ParseCondition replaces its contents, while the property
        /// setter replaces the whole list.
        /// </summary>
        private List<Assets.Scripts.Entities.CodeblockCommandCondition> _conditions = new List<Assets.Scripts.Entities.CodeblockCommandCondition>();
        /// <summary>
        /// JumpMask used when no JumpMask key exists: 33 sets bits 0 and 5, the Up button and the
        /// second fire button in GetNameForButton.
        /// </summary>
        private const int defaultJumpMask = 33;
        /// <summary>
        /// AttackMask used when no AttackMask key exists: 16 sets bit 4, the first fire button in
        /// GetNameForButton.
        /// </summary>
        private const int defaultAttackMask = 16;

        /// <summary>
        /// Splits text into tokens for the text constructor and ParseCondition. Whitespace
        /// separates tokens, and inside a run a change between word characters (letters, digits,
        /// underscore) and any other character starts a new token. So x+=1 gives x, +=, 1 and
        /// a&gt;=b gives a, &gt;=, b; neighbouring symbol characters merge, so )) stays one token.
        /// </summary>
        public string[] SplitFormula(string input)
        {
            input = input.Trim();
            List<string> elements = new List<string>();
            // Empty or whitespace input yields an empty array, which the text constructor treats
            // as a blank command.
            if (input.IsNullOrWhiteSpace())
                return elements.ToArray();
            string current = "";
            bool symbol = false;
            for (int i = 0; i < input.Length; i++)
            {
                if (char.IsWhiteSpace(input[i]))
                {
                    if (!current.IsNullOrWhiteSpace())
                    {
                        elements.Add(current);
                        current = "";
                    }
                }
                else if (current.IsNullOrWhiteSpace())
                {
                    // The first character of a token decides whether it is a word run or a symbol
                    // run.
                    symbol = char.IsLetterOrDigit(input[i]) || input[i] == '_';
                    current += input[i];
                }
                else
                {
                    bool characterSymbol = char.IsLetterOrDigit(input[i]) || input[i] == '_';
                    // The run continues while the character class stays the same; otherwise the
                    // token is closed and a new one starts with this character.
                    if (symbol == characterSymbol)
                        current += input[i];
                    else
                    {
                        elements.Add(current);
                        current = input[i].ToString();
                        symbol = characterSymbol;
                    }
                }
            }
            // The input was trimmed, so the last token is never empty when the loop ran at least
            // once.
            elements.Add(current);
            return elements.ToArray();
        }

        /// <summary>
        /// Used for plain construction and, by Json.NET, before stored members are assigned, so
        /// this Repair call sees only the field initializers.
        /// </summary>
        public CodeBlockCommand()
        {
            Repair();
        }

        /// <summary>
        /// Builds a command from a typed line. It tries, in order, exact phrases, single names
        /// found in the project's lookup tables, two-part forms such as load, goto or play followed
        /// by a name, keyword forms such as wait, if or while, and assignments to a known variable.
        /// </summary>
        public CodeBlockCommand(string desiredCommand)
        {
            Repair();
            // All matching below works on the lowercased text, so names stored in Level, Goto and
            // similar fields end up lowercase.
            var strings = SplitFormula(desiredCommand.ToLowerInvariant());
            if (strings.Length == 0)
                return;
            // This switch compares the whole lowercased line, not the tokens, so the listed
            // spellings must match exactly, spaces included.
            switch (desiredCommand.ToLowerInvariant())
            {
                case "destroy block":
                case "destroyblock":
                    // NewBlock keeps the none set by Repair, so the block is replaced with none.
                    Category = Categories.Level;
                    LevelOperationType = LevelOperationTypes.SetBlock;
                    return;

                case "destroy projectile":
                case "destroyprojectile":
                case "destroy player":
                case "destroyplayer":
                case "destroy new":
                case "destroynew":
                case "destroy actor":
                case "destroyactor":
                    // Substring(7) drops the word destroy: destroyplayer gives player, and destroy
                    // player gives player with a leading space, which SetActorCategory trims.
                    // ActorType stays at the none set by Repair, which Description shows as
                    // Destroy.
                    SetActorCategory(desiredCommand.Substring(7));
                    ActorOperationType = ActorOperationTypes.SetType;
                    return;

                case "return":
                    Category = Categories.Base;
                    BasicOperationType = BasicOperationTypes.Return;
                    return;

                case "end condition":
                case "end if":
                case "endif":
                case "end":
                    Category = Categories.Conditional;
                    ConditionType = ConditionalOperationTypes.EndCondition;
                    return;

                case "else":
                    Category = Categories.Conditional;
                    ConditionType = ConditionalOperationTypes.Else;
                    return;

                // A Level of none is what Description shows as Unload the current level.
                case "unload level":
                case "unload map":
                    Category = Categories.Level;
                    LevelOperationType = LevelOperationTypes.LoadLevel;
                    Level = none;
                    return;

                case "unload panel":
                    Category = Categories.Display;
                    DisplayOperationType = DisplayOperationTypes.SetPanel;
                    Panel = none;
                    return;

                case "unload panel top":
                case "unload top panel":
                    Category = Categories.Display;
                    DisplayOperationType = DisplayOperationTypes.SetPanelTop;
                    PanelTop = none;
                    return;

                case "unload panel bottom":
                case "unload bottom panel":
                    Category = Categories.Display;
                    DisplayOperationType = DisplayOperationTypes.SetPanelBottom;
                    PanelBottom = none;
                    return;
            }
            // A single word is checked against maps, labels, panels, MML entries, sounds, music,
            // blocks, actors and animation strips in that order; the first table containing it
            // wins.
            if (strings.Length == 1)
            {
                var target = strings[0];
                if (Manager.Instance.MapDictionary.ContainsKey(target))
                {
                    Category = Categories.Level;
                    LevelOperationType = LevelOperationTypes.LoadLevel;
                    Level = target;
                    return;
                }
                // A bare label name becomes a Gosub, not a Goto.
                if (Manager.Instance.ValidLabels.Contains(target))
                {
                    Category = Categories.Base;
                    BasicOperationType = BasicOperationTypes.Gosub;
                    Goto = target;
                    return;
                }
                if (Manager.Instance.PanelDictionary.ContainsKey(target))
                {
                    SetLoadPanel(target);
                    return;
                }
                // An MML entry becomes music or a sound effect according to its IsMusic metadata.
                if (Manager.Instance.MMLDictionary.ContainsKey(target))
                {
                    if (Manager.Instance.MMLDictionary[target].MetaData.IsMusic)
                    {
                        Category = Categories.Audio;
                        AudioOperationType = AudioOperationTypes.PlayMusic;
                        Music = target;
                        return;
                    }
                    Category = Categories.Audio;
                    AudioOperationType = AudioOperationTypes.PlaySound;
                    Sound = target;
                    return;
                }
                if (Manager.Instance.SoundDictionary.ContainsKey(target))
                {
                    Category = Categories.Audio;
                    AudioOperationType = AudioOperationTypes.PlaySound;
                    Sound = target;
                    return;
                }
                if (Manager.Instance.MusicDictionary.ContainsKey(target))
                {
                    Category = Categories.Audio;
                    AudioOperationType = AudioOperationTypes.PlayMusic;
                    Music = target;
                    return;
                }
                if (Manager.Instance.BlockDictionary.ContainsKey(target))
                {
                    Category = Categories.Level;
                    LevelOperationType = LevelOperationTypes.SetBlock;
                    NewBlock = target;
                    return;
                }
                if (Manager.Instance.ActorDictionary.ContainsKey(target))
                {
                    Category = Categories.Actor;
                    ActorOperationType = ActorOperationTypes.SetType;
                    ActorType = target;
                    return;
                }
                if (Manager.Instance.AnimationStripDictionary.ContainsKey(target))
                {
                    Category = Categories.Actor;
                    ActorOperationType = ActorOperationTypes.SetAnimation;
                    Animation = target;
                    return;
                }
            }
            if (strings.Length > 1)
            {
                var target = strings[0];
                // Everything after the first word, rejoined with single spaces.
                var subExpression = GetSubExpression(strings, 1);
                switch (target)
                {
                    // load accepts a map or a panel name only.
                    case "load":
                        if (Manager.Instance.MapDictionary.ContainsKey(subExpression))
                        {
                            Category = Categories.Level;
                            LevelOperationType = LevelOperationTypes.LoadLevel;
                            Level = subExpression;
                            return;
                        }
                        if (Manager.Instance.PanelDictionary.ContainsKey(subExpression))
                        {
                            SetLoadPanel(subExpression);
                            return;
                        }
                        // If the name is neither a map nor a panel, the method returns with no
                        // operation chosen and no comment stored.
                        return;

                    case "goto":
                        Category = Categories.Base;
                        BasicOperationType = BasicOperationTypes.Goto;
                        Goto = subExpression;
                        return;

                    case "gosub":
                        Category = Categories.Base;
                        BasicOperationType = BasicOperationTypes.Gosub;
                        Goto = subExpression;
                        return;

                    case "inline":
                        Category = Categories.Base;
                        BasicOperationType = BasicOperationTypes.InlineCodeblock;
                        Goto = subExpression;
                        return;

                    case "block":
                        Category = Categories.Level;
                        LevelOperationType = LevelOperationTypes.SetBlock;
                        NewBlock = subExpression;
                        return;

                    // The first word picks the actor category; the rest becomes an animation if a
                    // strip has that name, otherwise an actor type.
                    case "new":
                    case "player":
                    case "projectile":
                    case "actor":
                        SetActorCategory(target);
                        if (Manager.Instance.AnimationStripDictionary.ContainsKey(subExpression))
                        {
                            ActorOperationType = ActorOperationTypes.SetAnimation;
                            Animation = subExpression;
                            return;
                        }
                        ActorOperationType = ActorOperationTypes.SetType;
                        ActorType = subExpression;
                        return;

                    case "spawn":
                        Category = Categories.Level;
                        LevelOperationType = LevelOperationTypes.SpawnActor;
                        ActorType = subExpression;
                        return;

                    // Category is set to Audio before the name is looked up in MML entries, sounds
                    // and music, in that order.
                    case "play":
                        Category = Categories.Audio;
                        if (Manager.Instance.MMLDictionary.ContainsKey(subExpression))
                        {
                            if (Manager.Instance.MMLDictionary[subExpression].MetaData.IsMusic)
                            {
                                AudioOperationType = AudioOperationTypes.PlayMusic;
                                Music = subExpression;
                            }
                            else
                            {
                                AudioOperationType = AudioOperationTypes.PlaySound;
                                Sound = subExpression;
                            }
                        }
                        else if (Manager.Instance.SoundDictionary.ContainsKey(subExpression))
                        {
                            AudioOperationType = AudioOperationTypes.PlaySound;
                            Sound = subExpression;
                            return;
                        }
                        else if (Manager.Instance.MusicDictionary.ContainsKey(subExpression))
                        {
                            AudioOperationType = AudioOperationTypes.PlayMusic;
                            Music = subExpression;
                            return;
                        }
                        break;
                }
            }
            // Keyword forms, also reached when a line with two or more words matched none of the
            // cases above.
            switch (strings[0])
            {
                case "wait":
                    Category = Categories.Base;
                    BasicOperationType = BasicOperationTypes.Wait;
                    Frames = GetSubExpression(strings, 1);
                    return;

                case "yield":
                    Category = Categories.Base;
                    BasicOperationType = BasicOperationTypes.YieldOnLevel;
                    Frames = GetSubExpression(strings, 1);
                    return;

                case "quit":
                    Category = Categories.Base;
                    BasicOperationType = BasicOperationTypes.Quit;
                    Expression = GetSubExpression(strings, 1);
                    return;

                case "condition":
                case "if":
                    Category = Categories.Conditional;
                    ConditionType = ConditionalOperationTypes.Condition;
                    // The text after the keyword is split again and parsed into Conditions; if
                    // lives <= 0 or energy = 0 yields two conditions joined by Or.
                    ParseCondition(SplitFormula(GetSubExpression(strings, 1)));
                    return;

                case "while":
                    Category = Categories.Conditional;
                    ConditionType = ConditionalOperationTypes.While;
                    ParseCondition(SplitFormula(GetSubExpression(strings, 1)));
                    return;

                case "elseif":
                case "else":
                    Category = Categories.Conditional;
                    ConditionType = ConditionalOperationTypes.ElseIf;
                    // else if x > 1 skips both leading words and elseif x > 1 skips one; a bare
                    // else never gets here because the exact-phrase switch caught it.
                    ParseCondition(SplitFormula(GetSubExpression(strings, strings.Length > 1 && strings[1] == "if" ? 2 : 1)));
                    return;
            }
            // Assignment form: the first word must be a variable known to Manager.Instance and at
            // least one more token must follow.
            if (strings.Length >= 2 && Manager.Instance.ValidVariables(true, false, false, false).ContainsKey(strings[0]))
            {
                Category = Categories.Base;
                BasicOperationType = BasicOperationTypes.SetVariable;
                Variable = strings[0];
                List<string> operatorStrings = new List<string>();
                operatorStrings.Add("+");
                operatorStrings.Add("-");
                operatorStrings.Add("*");
                operatorStrings.Add("/");
                operatorStrings.Add("%");
                operatorStrings.Add("&");
                operatorStrings.Add("|");
                operatorStrings.Add(">>");
                operatorStrings.Add("<<");
                operatorStrings.Add("^");
                // An operator, or its compound form with =, becomes a formula that repeats the
                // variable. score += 10 tokenizes as score, +=, 10 and gives Expression score +
                // 10; >>= works the same way because SplitFormula keeps it as one token.
                foreach (string str in operatorStrings)
                {
                    if (strings[1] == str || strings[1] == str + "=")
                    {
                        Expression = Variable + " " + str + " " + string.Join(" ", strings.SubArray(2, strings.Length - 2));
                        return;
                    }
                }
                // Checked after the operator list, so ++ and -- reach here only because neither
                // equals an operator or an operator plus =. lives-- gives lives - 1.
                switch (strings[1])
                {
                    case "++":
                        Expression = Variable + " + 1";
                        return;

                    case "--":
                        Expression = Variable + " - 1";
                        return;

                    case "=":
                        Expression = string.Join(" ", strings.SubArray(2, strings.Length - 2));
                        return;
                }
                // Without an operator the remaining tokens are the new value, so score 5 sets
                // Expression to 5.
                Expression = string.Join(" ", strings.SubArray(1, strings.Length - 1));
                return;
            }
            // Reached when no form returned earlier; the original, non-lowercased line is kept as
            // the comment.
            Comment = desiredCommand;
        }

        /// <summary>
        /// Maps PanelSlot to the bit number used for print commands: Middle 0, Top 1, Bottom 2,
        /// Debug 8, then 9 to 12 for the Mega Drive slots. Any other slot throws SimpleException.
        /// </summary>
        [JsonIgnore]
        public int GetPanelMaskBit
        {
            get
            {
                switch (PanelSlot)
                {
                    case Entities.PanelSlot.Middle: return 0;
                    case Entities.PanelSlot.Top: return 1;
                    case Entities.PanelSlot.Bottom: return 2;
                    case PanelSlot.Parallax_MD: return 9;
                    case PanelSlot.MDWindow: return 10;
                    case PanelSlot.MDPlaneA: return 11;
                    case PanelSlot.MDPlaneB: return 12;
                    case PanelSlot.Debug: return 8;
                    default: throw new SimpleException("Invalid panel slot for print: " + PanelSlot.ToString());
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no File key is stored; Description then finds no such file
        /// and asks for one to be assigned.
        /// </summary>
        public string GetFile(CodeBlockContainer container)
        {
            if (!Values.ContainsKey("File"))
                return "";
            return container.GetFullPath(GetValue("File", ""));
        }

        /// <summary>
        /// Stores the path through container.GetEntityRelativePath, and GetFile resolves it again
        /// through container.GetFullPath; a blank result is stored as an empty string.
        /// </summary>
        public void SetFile(CodeBlockContainer container, string file)
        {
            SetValue("File", container.GetEntityRelativePath(file), "");
        }

        /// <summary>
        /// "all" means every target; any other value is matched against the target platform chain
        /// in CompatiblePlatform and shown in brackets by Description.
        /// </summary>
        public string Platform = "all";
        /// <summary>
        /// Defaults to Actor and switches only for player, projectile and new, so any other word,
        /// such as actor, leaves Actor.
        /// </summary>
        private void SetActorCategory(string firstWord)
        {
            Category = Categories.Actor;
            switch (firstWord.TrimToLowerInvariant())
            {
                case "player":
                    Category = Categories.Player;
                    break;
                case "projectile":
                    Category = Categories.Projectile;
                    break;
                case "new":
                    Category = Categories.New;
                    break;
            }
        }

        /// <summary>
        /// Turns a token list into Conditions. Tokens gather until a comparison operator, which
        /// closes the left side, or until and or or, which closes the current condition and records
        /// how it joins the next. Tokens are rejoined with spaces, so x+1 becomes x + 1, and text
        /// with no operator becomes one condition with only LeftSide set.
        /// </summary>
        private void ParseCondition(string[] strings)
        {
            // Any earlier conditions are discarded.
            _conditions.Clear();
            Assets.Scripts.Entities.CodeblockCommandCondition condition = new Assets.Scripts.Entities.CodeblockCommandCondition();
            bool left = true;
            List<string> sub = new List<string>();
            foreach (var s in strings)
            {
                switch (s)
                {
                    // Each comparison token stores the gathered tokens as LeftSide, sets the
                    // comparison and switches to collecting the right side.
                    case "=":
                    case "==":
                        condition.LeftSide = string.Join(" ", sub);
                        sub.Clear();
                        left = false;
                        condition.Comparison = Comparisons.Equals;
                        continue;

                    case ">":
                        condition.LeftSide = string.Join(" ", sub);
                        sub.Clear();
                        left = false;
                        condition.Comparison = Comparisons.GreaterThan;
                        continue;

                    case ">=":
                        condition.LeftSide = string.Join(" ", sub);
                        sub.Clear();
                        left = false;
                        condition.Comparison = Comparisons.GreaterThanOrEqual;
                        continue;

                    case "<":
                        condition.LeftSide = string.Join(" ", sub);
                        sub.Clear();
                        left = false;
                        condition.Comparison = Comparisons.LessThan;
                        continue;

                    case "<=":
                        condition.LeftSide = string.Join(" ", sub);
                        sub.Clear();
                        left = false;
                        condition.Comparison = Comparisons.LessThanOrEqual;
                        continue;

                    case "<>":
                    case "!=":
                        condition.LeftSide = string.Join(" ", sub);
                        sub.Clear();
                        left = false;
                        condition.Comparison = Comparisons.NotEquals;
                        continue;

                    // The join word ends the current condition: the gathered tokens go to
                    // whichever side is open, the condition is added, and a fresh one starts on
                    // its left side.
                    case "or":
                    case "and":
                        if (left)
                            condition.LeftSide = string.Join(" ", sub);
                        else
                            condition.RightSide = string.Join(" ", sub);
                        condition.ComparisonNext = s == "and" ? ComparisonNext.And : ComparisonNext.Or;
                        _conditions.Add(condition);
                        condition = new Assets.Scripts.Entities.CodeblockCommandCondition();
                        left = true;
                        sub.Clear();
                        continue;
                }
                sub.Add(s);
            }
            // The last condition is always added, even if empty, so Conditions holds at least one
            // entry after parsing.
            if (left)
                condition.LeftSide = string.Join(" ", sub);
            else
                condition.RightSide = string.Join(" ", sub);
            _conditions.Add(condition);
        }

        /// <summary>
        /// Chooses the display operation from the slot stored in the panel's own data; slots other
        /// than Middle, Top and Bottom leave DisplayOperationType unchanged.
        /// </summary>
        private void SetLoadPanel(string panelName)
        {
            Category = Categories.Display;
            switch (Manager.Instance.PanelDictionary[panelName].Data.PanelSlot)
            {
                case Entities.PanelSlot.Middle:
                    DisplayOperationType = DisplayOperationTypes.SetPanel;
                    Panel = panelName;
                    break;

                case Entities.PanelSlot.Top:
                    DisplayOperationType = DisplayOperationTypes.SetPanelTop;
                    PanelTop = panelName;
                    break;

                case Entities.PanelSlot.Bottom:
                    DisplayOperationType = DisplayOperationTypes.SetPanelBottom;
                    PanelBottom = panelName;
                    break;
            }
            // Then, if this command's PanelSlot property reports IsSpecial, the special panel
            // operation replaces the choice made above.
            if (PanelSlot.IsSpecial())
            {
                DisplayOperationType = DisplayOperationTypes.SetPanelSpecial;
                PanelSpecial = panelName;
            }
        }

        /// <summary>
        /// Rejoins the tokens from start onward with single spaces; an empty token array gives an
        /// empty string.
        /// </summary>
        private string GetSubExpression(string[] words, int start)
        {
            if (words.Length == 0)
                return "";
            return string.Join(" ", words.SubArray(start, words.Length - start));
        }

        /// <summary>
        /// Case-insensitive whole-word search over the full Description, so a word found only in
        /// the comment or in an error message also counts.
        /// </summary>
        internal bool ContainsReference(CodeBlockContainer container, string word)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(Description(container, true), "(?i)\\b" + word + "\\b");
        }

        /// <summary>
        /// Set by the DataVersion 2 and 3 steps and read only by the version 5 step, which copies
        /// it into the first condition; outside code can only set it.
        /// </summary>
        public Comparisons Comparison
        {
            private get;
            set;
        }

        /// <summary>
        /// Json.NET sees this public property rather than the private field, so conditions are
        /// saved and restored through it.
        /// </summary>
        public List<Assets.Scripts.Entities.CodeblockCommandCondition> Conditions
        {
            get
            {
                return this._conditions;
            }
            set
            {
                this._conditions = value;
            }
        }

        /// <summary>
        /// Returns Sound, or none when Sound is none or empty; Description treats none as no sound.
        /// </summary>
        [JsonIgnore]
        public string SuggestedSound
        {
            get
            {
                if (!Sound.IsNoneOrEmpty())
                    return Sound;
                return none;
            }
            set
            {
                Sound = value;
            }
        }
        /// <summary>
        /// Mega Drive projects keep a separate MusicMD choice. There Music is used only when
        /// MusicMD is none or empty and Music names a valid song for the selected sound driver;
        /// otherwise MusicMD, and none if that is empty too. Other compilers use Music alone.
        /// </summary>
        [JsonIgnore]
        public string SuggestedMusic
        {
            get
            {
                if (Manager.Compiler == Compilers.megadrive)
                {
                    // With the MDSDRV driver a song must be an MML entry; with any other driver it
                    // must be in MusicDictionary.
                    bool validMusic = Manager.Instance.ProjectBase.Suggested_MDSoundDriver == MDSoundDrivers.MDSDRV ? Manager.Instance.MMLDictionary.ContainsKey(Music) : Manager.Instance.MusicDictionary.ContainsKey(Music);
                    if (MusicMD.IsNoneOrEmpty() && !Music.IsNoneOrEmpty() && validMusic)
                        return Music;
                    if (!MusicMD.IsNoneOrEmpty())
                        return MusicMD;
                    return none;
                }
                else
                {
                    if (!Music.IsNoneOrEmpty())
                        return Music;
                    return none;
                }
            }
            // Writes MusicMD on Mega Drive and Music elsewhere, so the two targets keep
            // independent choices.
            set
            {
                if (Manager.Compiler == Compilers.megadrive)
                    MusicMD = value;
                else Music = value;
            }
        }
        /// <summary>
        /// Returns the first validation message for the operation, or null. Only the listed
        /// operations are checked, each through CheckExpression on its argument fields, and
        /// SetVariable also needs a known variable. Description calls this and appends the message,
        /// so reading Description also updates IsInError.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get
            {
                switch (Category)
                {
                    case Categories.Base:
                        if (BasicOperationType == BasicOperationTypes.SetVariable)
                        {
                            // The array index is cut off before the lookup, so arr[3] is checked
                            // as arr.
                            if (!Manager.Instance.ValidVariables(false, true, false, false).ContainsKey(Variable.Split('[')[0].TrimToLowerInvariant()))
                                return "Missing variable: " + Variable;
                            else return this.CheckExpression(Expression);
                        }
                        break;
                    case Categories.Dialogue:
                        if (DialogueOperationType == DialogueOperationTypes.DialogueChoice)
                        {
                            if (string.IsNullOrWhiteSpace(Goto))
                                return "Destination must be set";
                        }
                        break;
                    case Categories.Conditional:
                        switch (ConditionType)
                        {
                            case ConditionalOperationTypes.Condition:
                            case ConditionalOperationTypes.While:
                            case ConditionalOperationTypes.ElseIf:
                                {
                                    // Both sides of every condition are checked in order and the
                                    // first message is returned; a blank side passes in
                                    // CheckExpression.
                                    foreach (var condition in Conditions)
                                    {
                                        string err = this.CheckExpression(condition.LeftSide);
                                        if (err != null)
                                            return err;
                                        err = this.CheckExpression(condition.RightSide);
                                        if (err != null)
                                            return err;
                                    }
                                    return null;
                                }
                        }
                        break;
                    case Categories.Level:
                        switch (LevelOperationType)
                        {
                            case LevelOperationTypes.SetBlock:
                                return this.CheckExpression(NewBlock);
                            case LevelOperationTypes.SpawnOnBlock:
                                return this.CheckExpression(ActorType);
                            case LevelOperationTypes.SpawnActor:
                                return this.CheckExpression(ActorType);
                        }
                        break;
                    case Categories.Display:
                        if (DisplayOperationType == DisplayOperationTypes.SetCameraPosition)
                        {
                            var err = this.CheckExpression(CameraX);
                            if (err != null)
                                return err;
                            return this.CheckExpression(CameraY);
                        }
                        break;
                    case Categories.Audio:
                        switch (AudioOperationType)
                        {
                            case AudioOperationTypes.PlayMusic:
                                // Music and sound are checked through the Suggested properties, so
                                // on Mega Drive the MusicMD choice is the one validated.
                                return CheckExpression(SuggestedMusic);
                            case AudioOperationTypes.PlaySound:
                                return CheckExpression(SuggestedSound);
                            case AudioOperationTypes.SetMusicPos:
                                return CheckExpression(MusicPos);
                            case AudioOperationTypes.SetMusicVolume:
                                return CheckExpression(Expression);
                            case AudioOperationTypes.AutoFadeMusic:
                                return CheckExpression(Expression);
                            case AudioOperationTypes.SetSoundVolume:
                                return CheckExpression(Expression);
                        }
                        break;
                    case Categories.Player:
                    case Categories.Actor:
                    case Categories.Projectile:
                    case Categories.New:
                        switch (ActorOperationType)
                        {
                            case ActorOperationTypes.SetType:
                                return CheckExpression(ActorType);
                            case ActorOperationTypes.RenderMode:
                                return CheckExpression(Expression);
                            case ActorOperationTypes.SetPosition:
                                {
                                    var err = CheckExpression(XPosition);
                                    if (err != null)
                                        return err;
                                    return CheckExpression(YPosition);
                                }
                            case ActorOperationTypes.ShootProjectile:
                                return CheckExpression(ActorType);
                            case ActorOperationTypes.SpawnChildActor:
                                return CheckExpression(ActorType);
                            case ActorOperationTypes.SetAnimation:
                                return CheckExpression(Animation);
                        }
                        break;
                }
                // Reached when no check applied or the only check passed, so an earlier error flag
                // is cleared.
                IsInError = false;
                return null;
            }
        }

        /// <summary>
        /// A blank expression passes without touching IsInError. Otherwise a CodeBlockExpression is
        /// parsed; a non-blank Error from it is returned and sets IsInError, and success clears it.
        /// </summary>
        private string CheckExpression(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return null;
            var parsed = new CodeBlockExpression(expression);
            if (!string.IsNullOrWhiteSpace(parsed.Error))
            {
                IsInError = true;
                return parsed.Error;
            }
            IsInError = false;
            return null;
        }

        /// <summary>
        /// Brings a command up to date and returns true when anything changed. It normalizes symbol
        /// references, then runs the DataVersion upgrade steps, whose if blocks follow one another
        /// so a version 0 command passes through all of them to 7 in one call, then maps converted
        /// operation types onto current ones and fills blanks with defaults. Later steps rely on
        /// earlier ones, so their order matters.
        /// </summary>
        public bool Repair()
        {
            bool repaired = false;
            // FixSymbol and FixSymbolReference each report a change through the shared repaired
            // flag.
            Goto = Goto.FixSymbol(ref repaired);
            Label = Label.FixSymbol(ref repaired);
            Sound = Sound.FixSymbolReference<ISoundContainer>(ref repaired, Manager.Instance.SoundDictionary);
            Animation = Animation.FixSymbolReference<IAnimationStripContainer>(ref repaired, Manager.Instance.AnimationStripDictionary);
            Music = Music.FixSymbolReference<IMusicContainer>(ref repaired, Manager.Instance.MusicDictionary);
            Level = Level.FixSymbolReference<MapContainer>(ref repaired, Manager.Instance.MapDictionary);
            ActorType = ActorType.FixSymbolReference<ActorContainer>(ref repaired, Manager.Instance.ActorDictionary);
            Panel = Panel.FixSymbolReference<PanelContainer>(ref repaired, Manager.Instance.PanelDictionary);
            // PanelTop and PanelBottom live in Values, so RepairValue removes the key when the
            // normalized name equals none and writes it otherwise.
            RepairValue(ref repaired, "PanelTop", none, PanelTop.FixSymbolReference<PanelContainer>(ref repaired, Manager.Instance.PanelDictionary));
            RepairValue(ref repaired, "PanelBottom", none, PanelBottom.FixSymbolReference<PanelContainer>(ref repaired, Manager.Instance.PanelDictionary));
            // A stored SoundMD value replaces Sound unless it is none or empty, and the key is
            // removed either way.
            if (Values.ContainsKey("SoundMD"))
            {
                if (!Values["SoundMD"].IsNoneOrEmpty())
                    Sound = Values["SoundMD"];
                Values.Remove("SoundMD");
                repaired = true;
            }
            // SpawnLevelActor becomes the Level category SpawnActor; ActorType and the position
            // fields carry over unchanged.
            if ((Category == Categories.Actor || Category == Categories.Player || Category == Categories.Projectile || Category == Categories.New) &&
                ActorOperationType == ActorOperationTypes.SpawnLevelActor)
            {
                Category = Categories.Level;
                LevelOperationType = LevelOperationTypes.SpawnActor;
                ActorOperationType = ActorOperationTypes.SetType;
                repaired = true;
            }
            // Display-category colour and fade commands move to the Palette category.
            // DisplayOperationType keeps its value, which is not consulted once Category is
            // Palette.
            if (Category == Categories.Display)
            {
                switch (DisplayOperationType)
                {
                    case DisplayOperationTypes._setColor:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.SetColor;
                        repaired = true;
                        break;
                    case DisplayOperationTypes._paletteSwap:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.PaletteSwap;
                        repaired = true;
                        break;
                    case DisplayOperationTypes._resetColor:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.ResetColor;
                        repaired = true;
                        break;
                    case DisplayOperationTypes._fadeOut:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.FadeOut;
                        repaired = true;
                        break;
                    case DisplayOperationTypes._fadeIn:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.FadeIn;
                        repaired = true;
                        break;
                    case DisplayOperationTypes._fadeTime:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.FadeTime;
                        repaired = true;
                        break;
                    case DisplayOperationTypes._readColor:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.ReadColor;
                        repaired = true;
                        break;
                    case DisplayOperationTypes._writeColor:
                        Category = Categories.Palette;
                        PaletteOperationType = PaletteOperationTypes.WriteColor;
                        repaired = true;
                        break;

                }
            }
            // Version 0 to 1: a Base RollDice command loses its Variable, which the blank check
            // further down then turns into none.
            if (DataVersion == 0)
            {
                if (BasicOperationType == BasicOperationTypes.RollDice && Category == Categories.Base)
                    Variable = null;
                DataVersion = 1;
                repaired = true;
            }
            // Version 1 to 2: push values become totals. With Frames 10 and PushXPixels 2,
            // PushXPixels becomes 20; each axis converts only if it parses, and a result of 0
            // becomes blank, which Description reads as no push on that axis.
            if (DataVersion == 1)
            {
                if (ActorOperationType == ActorOperationTypes.Push)
                {
                    if (Category == Categories.Actor || Category == Categories.Player || Category == Categories.Projectile || Category == Categories.New)
                    {
                        int frames;
                        if (int.TryParse(Frames, out frames))
                        {
                            int x, y;
                            if (int.TryParse(PushXPixels, out x))
                                PushXPixels = (x * frames).ToString();
                            if (int.TryParse(PushYPixels, out y))
                                PushYPixels = (y * frames).ToString();
                        }
                        if (PushXPixels == "0")
                            PushXPixels = "";
                        if (PushYPixels == "0")
                            PushYPixels = "";
                    }
                }
                DataVersion = 2;
                repaired = true;
            }
            // Version 2 to 3: a ForeachActor filter is rebuilt as actor_type compared with
            // ActorType, using NotZero when no type is set.
            if (DataVersion == 2)
            {
                if (Category == Categories.Conditional && ConditionType == ConditionalOperationTypes.ForeachActor)
                {
                    Variable = "actor_type";
                    Expression = ActorType;
                    if (Expression.IsNoneOrEmpty())
                        Comparison = Comparisons.NotZero;
                }
                DataVersion = 3;
                repaired = true;
            }
            // Version 3 to 4: a ForeachActor with a type compares with Equals.
            if (DataVersion == 3)
            {
                if (Category == Categories.Conditional && ConditionType == ConditionalOperationTypes.ForeachActor && !Expression.IsNoneOrEmpty())
                    Comparison = Comparisons.Equals;
                DataVersion = 4;
                repaired = true;
            }
            // Version 4 to 5: integer volumes are scaled by 4 to the 0 to 256 range, so 64 becomes
            // 256; text that is not a plain integer is left alone.
            if (DataVersion == 4)
            {
                if (Category == Categories.Audio)
                {
                    if (AudioOperationType == AudioOperationTypes.SetMusicVolume || AudioOperationType == AudioOperationTypes.SetSoundVolume)
                    {
                        int x;
                        if (int.TryParse(Expression, out x))
                        {
                            Expression = (x * 4).ToString();
                        }
                    }
                }
                DataVersion = 5;
                repaired = true;
            }
            // Version 5 to 6: Variable, Comparison and Expression are copied into the first entry
            // from FilteredConditions for each condition-style operation, moving the single
            // comparison into the Conditions form.
            if (DataVersion == 5)
            {
                if (Category == Categories.Conditional)
                {
                    if (ConditionType == ConditionalOperationTypes.Condition || ConditionType == ConditionalOperationTypes.While ||
                        ConditionType == ConditionalOperationTypes.ElseIf || ConditionType == ConditionalOperationTypes.ForeachActor)
                    {
                        var condition= this.FilteredConditions()[0];
                        condition.LeftSide = Variable;
                        condition.Comparison = Comparison;
                        condition.RightSide = Expression;
                    }
                }
                DataVersion = 6;
                repaired = true;
            }
            // Version 6 to 7: button masks are laid out again. Only stored masks change; a missing
            // key keeps reading the default and is not touched.
            if (DataVersion == 6)
            {
                if (Category == Categories.Controls)
                {
                    switch (ControlOperationType)
                    {
                        case ControlOperationTypes.JumpControls:
                            if (Values.ContainsKey("JumpMask"))
                            {
                                // Old bits 10 to 13 move up to 12 to 15, old bits 0 to 11 move up
                                // four to 4 to 15, and old bit 14 moves down to bit 0. An old mask
                                // of 1 becomes 16.
                                int rebase1 = (JumpMask << 2) & 0xf000;
                                int rebase2 = (JumpMask << 4) & 0xfff0;
                                int rebase3 = (JumpMask & (1 << 14)) >> 14;
                                JumpMask = rebase1 | rebase2 | rebase3;
                            }
                            break;

                        case ControlOperationTypes.AttackControls:
                            if (Values.ContainsKey("AttackMask"))
                            {
                                // Old bits 11 to 14 move up one to 12 to 15, and old bits 0 to 7
                                // move up four to 4 to 11. An old mask of 1 becomes 16, and old
                                // bit 14 becomes bit 15, the AutoFire flag.
                                int rebase1 = (AttackMask << 1) & 0xf000;
                                int rebase2 = (AttackMask << 4) & (255 << 4);
                                AttackMask = rebase1 | rebase2;
                            }
                            break;
                    }
                }
                DataVersion = 7;
                repaired = true;
            }
            // Not gated by version: a ForeachActor filter must test an actor_ property, so any
            // other left side is replaced with actor_type on every call.
            if (Category == Categories.Conditional && ConditionType == ConditionalOperationTypes.ForeachActor)
            {
                var conditions = this.FilteredConditions();
                if (!conditions[0].LeftSide.StartsWith("actor_"))
                {
                    conditions[0].LeftSide = "actor_type";
                    repaired = true;
                }
            }
            if(ActorOperationType == ActorOperationTypes._shootProjectileAtPlayer)
            {
                if (Category == Categories.Actor || Category == Categories.Player || Category == Categories.Projectile || Category == Categories.New)
                {
                    ActorOperationType = ActorOperationTypes.ShootProjectile;
                    ShootDirType = ShootDirTypes.aim_at_player;
                    repaired = true;
                }
            }
            // The block name tile_none, in any case, is normalized to none.
            if(Category == Categories.Level && LevelOperationType == LevelOperationTypes.SetBlock)
            {
                if(NewBlock.TrimToLowerInvariant() == "tile_none")
                {
                    NewBlock = none;
                    repaired = true;
                }
            }
            // The Base yield operation becomes the Actor category Yield.
            if(Category == Categories.Base && BasicOperationType == BasicOperationTypes._yield)
            {
                Category = Categories.Actor;
                BasicOperationType = BasicOperationTypes.CommentOnly;
                ActorOperationType = ActorOperationTypes.Yield;
                repaired = true;
            }
            if(Category == Categories._oldPlayerProjectile)
            {
                Category = Categories.Projectile;
                repaired = true;
            }
            // Any playerprojectile text in Expression, ActorType or Variable is renamed to
            // projectile; the whole value is lowercased in the process, so PlayerProjectile_X
            // becomes projectile_x.
            if(Expression != null && Expression.ToLowerInvariant().Contains("playerprojectile"))
            {
                Expression = Expression.ToLowerInvariant().Replace("playerprojectile", "projectile");
                repaired = true;
            }
            if(ActorType != null && ActorType.ToLowerInvariant().Contains("playerprojectile"))
            {
                ActorType = ActorType.ToLowerInvariant().Replace("playerprojectile", "projectile");
                repaired = true;
            }
            if(Variable != null && Variable.ToLowerInvariant().Contains("playerprojectile"))
            {
                Variable = Variable.ToLowerInvariant().Replace("playerprojectile", "projectile");
                repaired = true;
            }
            // Speak delay is clamped to 1 through 9, so 0 becomes 1 and 12 becomes 9.
            if (SpeakDelay < 1)
            {
                SpeakDelay = 1;
                repaired = true;
            }
            if (SpeakDelay > 9)
            {
                SpeakDelay = 9;
                repaired = true;
            }
            // Any transparency is dropped; the colour channels stay as they were.
            if (Color.a < 255)
            {
                Color = new Color32(Color.r, Color.g, Color.b, 255);
                repaired = true;
            }
            // Blank reference fields take the none sentinel and numeric text fields take "0", so
            // later comparisons with none and integer parsing see a defined value.
            if (string.IsNullOrWhiteSpace(Panel))
            {
                Panel = none;
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(NewBlock))
            {
                NewBlock = none;
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(ActorType))
            {
                ActorType = none;
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(Animation))
            {
                Animation = none;
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(Level))
            {
                Level = none;
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(TeleportName))
            {
                TeleportName = none;
                repaired = true;
            }
            // A null or whitespace Expression becomes an empty string; an already empty one is
            // left alone so it does not count as a repair.
            if (string.IsNullOrWhiteSpace(Expression) && Expression != string.Empty)
            {
                Expression = "";
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(MusicPos))
            {
                MusicPos = "0";
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(Variable))
            {
                Variable = none;
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(ColorIndex))
            {
                ColorIndex = "0";
                repaired = true;
            }
            if (string.IsNullOrWhiteSpace(Frames))
            {
                Frames = "0";
                repaired = true;
            }
            // Dialogue fixes run after the blank checks, so a Variable cleared here stays empty
            // until the next Repair call turns it into none.
            if (Category == Categories.Dialogue)
            {
                if (DialogueOperationType == DialogueOperationTypes.DialogueChoice && 
                    !Variable.IsNoneOrEmpty())
                {
                    // A choice guarded by a variable moves that guard into the first condition as
                    // the variable compared NotZero with right side true.
                    var conditions = this.FilteredConditions();
                    conditions[0].LeftSide = Variable;
                    conditions[0].Comparison = Comparisons.NotZero;
                    conditions[0].RightSide = "true";
                    Variable = string.Empty;
                    repaired = true;
                }
                // Top and bottom print commands become Print_Panel with PanelSlot naming the
                // panel.
                if (DialogueOperationType == DialogueOperationTypes.Print_BottomPanel)
                {
                    DialogueOperationType = DialogueOperationTypes.Print_Panel;
                    PanelSlot = Entities.PanelSlot.Bottom;
                    repaired = true;
                }
                if (DialogueOperationType == DialogueOperationTypes.Print_TopPanel)
                {
                    DialogueOperationType = DialogueOperationTypes.Print_Panel;
                    PanelSlot = Entities.PanelSlot.Top;
                    repaired = true;
                }
            }
            if (Category == Categories.Display)
            {
                switch (DisplayOperationType)
                {
                    case DisplayOperationTypes.BackgroundSpritePairs:
                        Category = Categories.Base;
                        BasicOperationType = BasicOperationTypes.CommentOnly;
                        Comment = "Background sprite pairs are no longer supported. Set the ZOrder of the sprite to be less than the BackgroundZ variable.";
                        repaired = true;
                        break;

                    // Centre positioning becomes the ordinary SetCameraPosition with the IsCenter
                    // flag stored in Values.
                    case DisplayOperationTypes.SetCameraPositionCenter:
                        DisplayOperationType = DisplayOperationTypes.SetCameraPosition;
                        IsCenter = true;
                        repaired = true;
                        break;

                    case DisplayOperationTypes.PanelGap:
                        Category = Categories.Base;
                        BasicOperationType = BasicOperationTypes.CommentOnly;
                        Comment = "Panel gap operations no longer supported, set gap in panel tab";
                        repaired = true;
                        break;

                    // A blank Variable is already none by this point, so only a real variable is
                    // moved into ParallaxX.
                    case DisplayOperationTypes.ParallaxPointer:
                        if (Variable != none)
                        {
                            ParallaxX = Variable;
                            Variable = none;
                            repaired = true;
                        }
                        break;

                    // Refresh commands become ConfigureScreen with YRes cleared and FrameWait 2
                    // here, 1 for Set50HZ, the values Description shows as 25/30 and 50/60 HZ.
                    case DisplayOperationTypes.Set25HZ:
                        YRes = "";
                        FrameWait = "2";
                        DisplayOperationType = DisplayOperationTypes.ConfigureScreen;
                        repaired = true;
                        break;

                    case DisplayOperationTypes.Set50HZ:
                        YRes = "";
                        FrameWait = "1";
                        DisplayOperationType = DisplayOperationTypes.ConfigureScreen;
                        repaired = true;
                        break;

                    // Y resolution keeps YRes and clears FrameWait, so ConfigureScreen shows only
                    // the resolution.
                    case DisplayOperationTypes.SetYResolution:
                        FrameWait = "";
                        DisplayOperationType = DisplayOperationTypes.ConfigureScreen;
                        repaired = true;
                        break;

                    // A top or bottom panel name kept in Panel moves to PanelTop or PanelBottom
                    // when those are unset, and Panel becomes none.
                    case DisplayOperationTypes.SetPanelTop:
                        if (PanelTop.IsNoneOrEmpty() && !Panel.IsNoneOrEmpty())
                        {
                            PanelTop = Panel;
                            Panel = none;
                            repaired = true;
                        }
                        break;

                    case DisplayOperationTypes.SetPanelBottom:
                        if (PanelBottom.IsNoneOrEmpty() && !Panel.IsNoneOrEmpty())
                        {
                            PanelBottom = Panel;
                            Panel = none;
                            repaired = true;
                        }
                        break;

                    case DisplayOperationTypes.SetScreenTop:
                        DisplayOperationType = DisplayOperationTypes.ConfigureScreen;
                        ScreenTop = Expression;
                        repaired = true;
                        break;
                }
            }
            if(Category == Categories.Level && LevelOperationType == LevelOperationTypes.EventsToCheck)
            {
                Category = Categories.Base;
                BasicOperationType = BasicOperationTypes.CommentOnly;
                LevelOperationType = LevelOperationTypes.LoadLevel;
                Comment = "Events to check command no longer supported";
                repaired = true;
            }
            // ArrayByte becomes an Array declaration with Byte expansion.
            if(VariableType == VariableTypes.ArrayByte)
            {
                VariableType = VariableTypes.Array;
                VariableExpansionMode = ExpansionModes.Byte;
                repaired = true;
            }
            // A LoadBackground that names a map in Level copies that map's Amiga background and
            // Mega Drive parallax into BackgroundAmiga and BackgroundMD, then clears Level.
            if(Category == Categories.Level && LevelOperationType == LevelOperationTypes.LoadBackground)
            {
                if(!Level.IsNoneOrEmpty() && Manager.Instance.MapDictionary.TryGetValue(Level, out MapContainer map))
                {
                    BackgroundAmiga = map.Amiga_Background;
                    BackgroundMD = map.MD_Parallax;
                    Level = "";
                    repaired = true;
                }
            }
            return repaired;
        }

        /// <summary>
        /// Keeps Values minimal: a value equal to defaultValue removes the key, and anything else
        /// is written only when it differs. result is set only on an actual change, so Repair does
        /// not report unchanged keys.
        /// </summary>
        private void RepairValue(ref bool result, string key, string defaultValue, string newValue)
        {
            if (newValue == defaultValue)
            {
                if (Values.ContainsKey(key))
                {
                    Values.Remove(key);
                    result = true;
                }
                return;
            }
            if (!Values.ContainsKey(key) || Values[key] != newValue)
            {
                Values[key] = newValue;
                result = true;
            }
        }

        /// <summary>
        /// Builds the one-line text shown for the command: a category-specific sentence, then a
        /// platform tag, the comment when includeComment is set, and any message from Error. Some
        /// branches have side effects: Error updates IsInError, and GetBackgroundForCompiler can
        /// rewrite background keys in Values.
        /// </summary>
        public string Description(CodeBlockContainer container, bool includeComment = true)
        {
            int v;
            var result = "";
            switch (Category)
            {
                case Categories.Base:
                    switch (BasicOperationType)
                    {
                        case BasicOperationTypes.Advanced:
                            {
                                result = "ADVANCED: " + CoreType.ToString();
                                break;
                            }
                        case BasicOperationTypes.Goto:
                            // CheckLabel puts a missing-label error into the text itself instead
                            // of returning it separately.
                            result = "Goto -> " + CheckLabel(Goto);
                            break;

                        case BasicOperationTypes.Gosub:
                            result = "Gosub -> " + CheckLabel(Goto) + " then continue from here";
                            break;

                        case BasicOperationTypes.InlineCodeblock:
                            result = "Inline entire codeblock " + CheckLabel(Goto) + " into here";
                            break;

                        case BasicOperationTypes.Return:
                            result = "Return";
                            break;

                        case BasicOperationTypes.Quit:
                            result = "Quit with message " + Expression;
                            break;

                        case BasicOperationTypes.SetVariable:
                            result = $"Set {Variable} to {Expression}";
                            break;

                        case BasicOperationTypes.Label:
                            result = " === " + Label + " === ";
                            break;

                        // A non-numeric Frames is shown quoted as an expression; 0 means wait for
                        // fire only; any other number is also shown in seconds using the project
                        // FPS.
                        case BasicOperationTypes.Wait:
                            int frames;
                            if (!int.TryParse(Frames, out frames))
                            {
                                result = $"Wait for '{Frames}' frames";
                                if (WaitForFireHit)
                                    result += " or for player to press fire";
                            }
                            else if (frames == 0 || string.IsNullOrWhiteSpace(Frames))
                                result = $"Wait for player to press fire";
                            else
                            {
                                result = $"Wait for {Frames} frames ({frames / ProjectManager.ProjectContainer.FPS} seconds)";
                                if (WaitForFireHit)
                                    result += " or for player to press fire";
                            }
                            break;

                        case BasicOperationTypes.YieldOnLevel:
                            if (!int.TryParse(Frames, out v))
                                result = $"Yield for '{Frames}' frames (interrupt Level OnTimer) then continue";
                            else
                                result = $"Yield for {Frames} frames ({v / ProjectManager.ProjectContainer.FPS} seconds) (interrupt Level OnTimer) then continue";
                            break;

                        case BasicOperationTypes.ScheduleEventOnLevel:
                            if (!int.TryParse(Frames, out v))
                                result = $"Schedule event {Goto} to happen after '{Frames}' frames (interrupt level OnTimer)";
                            else
                                result = $"Schedule event {Goto} to happen after '{Frames}' frames ({v / ProjectManager.ProjectContainer.FPS} seconds) (interrupt level OnTimer)";
                            break;

                        // DiceMinSide defaults to 1, so a default roll reads 6 sides with minimum
                        // side 1; the result variable is named only when it is set and not none.
                        case BasicOperationTypes.RollDice:
                            result = $"Roll dice with {DiceSides} sides (minimum side: {DiceMinSide})";
                            if (!string.IsNullOrWhiteSpace(Variable) && Variable != none)
                                result += " and load result into " + Variable;
                            break;

                        case BasicOperationTypes.Execute:
                            result = $"Execute the Amiga DOS expression: {Expression}";
                            break;

                        case BasicOperationTypes.DebugDump:
                            result = $"Make a debug dump here";
                            break;

                        case BasicOperationTypes.PushToStack:
                            result = $"Push value on to stack: " + Expression;
                            break;

                        case BasicOperationTypes.PopFromStack:
                            result = $"Pop value from stack into variable: " + Variable;
                            break;
                    }
                    break;

                // The chosen maths operation comes from Values; MathX and MathY default to math_x
                // and math_y.
                case Categories.Maths:
                    switch (MathsOperationType)
                    {
                        case MathOperationTypes.Angle:
                            result = $"Rotate X:{XPosition}Y:{YPosition} by {Expression} degrees, load result into X:{MathX} and Y:{MathY}";
                            break;

                        case MathOperationTypes.ATan2:
                            result = $"Get a direction to X:{XPosition} and Y:{YPosition}, load result into {Variable}";
                            break;

                        case MathOperationTypes.Absolute:
                            result = $"Convert {Expression} to positive, and save into variable {Variable}";
                            break;

                        case MathOperationTypes.SquareRoot:
                            result = $"Get the square root of {Expression}, and save into variable {Variable}";
                            break;

                        case MathOperationTypes.DistanceManhattan:
                            result = $"Get the manhattan distance between {XPosition}:{YPosition} and {MathX}:{MathY}, and load into variable {Variable}";
                            break;

                        case MathOperationTypes.DistanceExact:
                            result = $"Get the exact distance between {XPosition}:{YPosition} and {MathX}:{MathY}, and load into variable {Variable}";
                            break;
                    }
                    break;

                case Categories.Controls:
                    switch (ControlOperationType)
                    {
                        case ControlOperationTypes.ControlMode:
                            result = $"Set controller configuration to " + ControlMode.ToString();
                            break;

                        // Boost and BoostAccel reuse CameraBox for their four values.
                        case ControlOperationTypes.Boost:
                            result = $"Boost player {PlayerId}'s top speed: {CameraBox.Left}:{CameraBox.Up}:{CameraBox.Right}:{CameraBox.Down}";
                            break;

                        case ControlOperationTypes.BoostAccel:
                            result = $"Boost player {PlayerId}'s acceleration: {CameraBox.Left}:{CameraBox.Up}:{CameraBox.Right}:{CameraBox.Down}";
                            break;

                        // Only button bits 0 to 11 are listed by name; bits 12 to 15 are behaviour
                        // flags reported separately.
                        case ControlOperationTypes.AttackControls:
                            result = "Set attack controls to:";
                            for (int i = 0; i < 12; i++)
                                if (GetAttack(i))
                                    result += " " + GetNameForButton(i);
                            if (AutoFire)
                                result += " AutoFire";
                            if (LockDirection)
                                result += " Lock Direction (Strafe)";
                            result += " for " + PlayerId.ToString();
                            break;

                        // The jump mask is shown the same way; NoAirDeceleration always prints one
                        // of two words, so the text always states the air deceleration setting.
                        case ControlOperationTypes.JumpControls:
                            result = "Set jump controls to:";
                            for (int i = 0; i < 12; i++)
                                if (GetJump(i))
                                    result += " " + GetNameForButton(i);
                            if (JumpOnHold)
                                result += " JumpOnHold";
                            if (JumpToDropDown)
                                result += " JumpToDropDown";
                            if (NoAirDeceleration)
                                result += " NoAirDeceleration";
                            else result += " AirDeceleration";
                            if (NoJumpHeightControl)
                                result += " NoJumpHeightControl";
                            result += " for " + PlayerId.ToString();
                            break;
                    }
                    break;

                case Categories.Dialogue:
                    switch (DialogueOperationType)
                    {
                        // The print target comes from PanelSlot; slots without a case fall to the
                        // warning text.
                        case DialogueOperationTypes.Print_Panel:
                            {
                                string minPadding = "";
                                // The minimum padding note appears only when Padding is positive.
                                if (Padding > 0)
                                    minPadding = " (Min Padding: " + Padding.ToString() + ")";
                                switch (PanelSlot)
                                {
                                    case Entities.PanelSlot.Middle:
                                        result = $"Print \"{Expression}\" to main panel{minPadding}";
                                        if(Manager.Compiler == Compilers.amiga)
                                            result += " (Not officially supported on Amiga, consider text elements on panel instead)";
                                        break;

                                    case Entities.PanelSlot.Top:
                                        result = $"Print \"{Expression}\" to top panel{minPadding}";
                                        if (Manager.Compiler == Compilers.amiga)
                                            result += " (Not officially supported on Amiga, consider text elements on panel instead)";
                                        break;

                                    case Entities.PanelSlot.Bottom:
                                        result = $"Print \"{Expression}\" to bottom panel{minPadding}";
                                        if (Manager.Compiler == Compilers.amiga)
                                            result += " (Not officially supported on Amiga, consider text elements on panel instead)";
                                        break;

                                    case PanelSlot.Parallax_MD:
                                        result = $"Print \"{Expression}\" to parallax panel{minPadding}";
                                        break;

                                    case PanelSlot.MDWindow:
                                        result = $"Print \"{Expression}\" to Mega Drive Window{minPadding}";
                                        break;

                                    case PanelSlot.MDPlaneA:
                                        result = $"Print \"{Expression}\" to Mega Drive Plane A{minPadding}";
                                        break;

                                    case PanelSlot.MDPlaneB:
                                        result = $"Print \"{Expression}\" to Mega Drive Plane B{minPadding}";
                                        break;

                                    case PanelSlot.Debug:
                                        result = $"Print \"{Expression}\" to debug console (WinUAE and Gens KMOD ONLY){minPadding}";
                                        break;

                                    default: result = "Warning: Unsupported panel slot for print command"; break;
                                }
                                break;
                            }

                        case DialogueOperationTypes.Speak:
                            {
                                result = $"Say \"{Expression}\"";
                                if (!int.TryParse(Frames, out v))
                                {
                                    result += $" and wait for '{Frames}' frames";
                                    if (WaitForFireHit)
                                        result += " or for player to press fire";
                                } 
                                else if (v != 0 || (!string.IsNullOrWhiteSpace(Frames) && Frames != "0"))
                                {
                                    result += $" and wait for {Frames} frames ({v / ProjectManager.ProjectContainer.FPS} seconds)";
                                    if (WaitForFireHit)
                                        result += " or for player to press fire";
                                }
                                break;
                            }
                        // The guard condition is shown only when the first filtered condition
                        // reports IsValid.
                        case DialogueOperationTypes.DialogueChoice:
                            {
                                result = $"Choice: \"{Expression}\" -> {Goto} ";
                                var conditions = this.FilteredConditions();
                                if (conditions[0].IsValid)
                                    result += "IF (" + conditions[0].ToString() + ") ";
                                break;
                            }
                        case DialogueOperationTypes.SetSpeakDelay:
                            result = $"Speak delay {SpeakDelay}";
                            break;
                    }
                    break;

                // Condition-style operations share one text form: a keyword, then the conditions
                // in order. ElseIf starts with a closing brace to match the indentation, and
                // ForeachActor ends with its target codeblock instead of an opening brace.
                case Categories.Conditional:
                    switch (ConditionType)
                    {
                        case ConditionalOperationTypes.Condition:
                        case ConditionalOperationTypes.While:
                        case ConditionalOperationTypes.ElseIf:
                        case ConditionalOperationTypes.ForeachActor:
                            result = "If ";
                            if (ConditionType == ConditionalOperationTypes.While)
                                result = "While ";
                            else if (ConditionType == ConditionalOperationTypes.ElseIf)
                                result = "} Else If ";
                            else if(ConditionType == ConditionalOperationTypes.ForeachActor)
                                result = "Foreach actor where ";
                            foreach (var condition in this.FilteredConditions())
                                result += condition.ToString();
                            if(ConditionType == ConditionalOperationTypes.ForeachActor)
                                result += " then goto " + Goto;
                            else result += " then {";
                            break;

                        case ConditionalOperationTypes.Else:
                            result = "} Else {";
                            break;

                        case ConditionalOperationTypes.EndCondition:
                            result = "} End condition";
                            break;

                        // For uses Variable as the loop variable with From, To and Step from
                        // Values, defaulting to 0, 0 and 1.
                        case ConditionalOperationTypes.For:
                            result = $"For {Variable} = {From} to {To} step {Step} " + "{";
                            break;
                    }
                    break;

                case Categories.Display:
                    switch (DisplayOperationType)
                    {
                        // none means unload. Otherwise, with fire allowed, a nonzero integer
                        // Frames adds frames and seconds and anything else waits for fire alone;
                        // without fire only a nonzero integer Frames adds a wait.
                        case DisplayOperationTypes.SetPanel:
                            if (Panel == none)
                                result = "Unload the current panel";
                            else
                            {
                                result = "Load and display panel " + Panel;
                                int delay;
                                bool isInt = int.TryParse(Frames, out delay);
                                if (WaitForFireHit)
                                {
                                    if (isInt && delay != 0)
                                        result += $" then wait for {Frames} frames ({(delay / ProjectManager.ProjectContainer.FPS).ToString()} seconds) or fire hit";
                                    else if (!string.IsNullOrWhiteSpace(Frames) && delay != 0)
                                        result += $" then wait for '{Frames}' frames or fire hit";
                                    else result += " then wait for fire hit";
                                }
                                else if (isInt && delay != 0)
                                    result += $" then wait for {Frames} frames ({(delay / ProjectManager.ProjectContainer.FPS).ToString()} seconds)";
                                else if (!string.IsNullOrWhiteSpace(Frames) && delay != 0)
                                    result += $" then wait for '{Frames}' frames";
                            }
                            if (ResetMovement)
                                result += " (unload level)";
                            // Music, top panel and bottom panel chosen on this command are
                            // appended when not none.
                            result = AppendAutoloadDescription(result);
                            break;

                        case DisplayOperationTypes.BlinkTime:
                            result = $"Change blinking time to {Expression} frames";
                            break;

                        case DisplayOperationTypes.ParallaxScroll:
                            result = $"Scroll slice at Y {YPosition} to {Expression}";
                            break;

                        // The talkpad name is kept in Panel.
                        case DisplayOperationTypes.SetTalkpad:
                            if (Panel.IsNoneOrEmpty())
                                result = "Unload the current talkpad";
                            else
                                result = "Load talkpad " + Panel;
                            break;

                        case DisplayOperationTypes.SetPanelTop:
                            if (PanelTop == none)
                                result = "Unload the current top panel";
                            else
                            {
                                result = "Load and display panel " + PanelTop + " on top";
                            }
                            break;

                        case DisplayOperationTypes.SetPanelBottom:
                            if (PanelBottom == none)
                                result = "Unload the current bottom panel";
                            else
                            {
                                result = "Load and display panel " + PanelBottom + " on bottom";
                            }
                            break;

                        case DisplayOperationTypes.SetPanelSpecial:
                            if (PanelSpecial == none)
                                result = "Unload the current special panel";
                            else
                            {
                                result = "Load and display special panel " + PanelSpecial;
                            }
                            break;

                        // ResetMovement chooses foreground or background.
                        case DisplayOperationTypes.ColumnScroll:
                            result = $"Scroll column " + Index + " by " + Expression;
                            if (ResetMovement)
                                result += " on foreground";
                            else result += " on background";
                            break;

                        // Only the settings present are listed: YRes and FrameWait when not blank,
                        // ScreenTop and the AGA flag only on Amiga, vertical column scroll only on
                        // Mega Drive.
                        case DisplayOperationTypes.ConfigureScreen:
                            result = $"Configure screen: ";
                            if(!string.IsNullOrWhiteSpace(YRes))
                                result += "Set YResolution to " + YRes + " ";
                            if(!string.IsNullOrWhiteSpace(FrameWait))
                            {
                                switch(FrameWait)
                                {
                                    case "1":
                                        result += "50/60 HZ ";
                                        break;
                                    case "2":
                                        result += "25/30 HZ ";
                                        break;
                                }
                            }
                            if(!string.IsNullOrWhiteSpace(ScreenTop) && Manager.Compiler == Compilers.amiga)
                                result += "Amiga Screen Top: " + ScreenTop + " ";
                            // Null means the setting is left unchanged and prints nothing; true
                            // and false each print their own note.
                            if(AGASScan2 != null && Manager.Compiler == Compilers.amiga)
                            {
                                if (AGASScan2.Value)
                                    result += "(AGA sprite screen wrap enabled) ";
                                else result += "(AGA sprite screen wrap disabled) ";
                            }
                            if (VerticalColumnScroll != null && Manager.Compiler == Compilers.megadrive)
                            {
                                if (VerticalColumnScroll.Value)
                                    result += "(Vertical column scroll enabled) ";
                                else result += "(Vertical column scroll disabled) ";
                            }
                            break;

                        case DisplayOperationTypes.CameraFollow:
                            if (CameraFollowValue == 0)
                                result = "Stop following player";
                            else
                            {
                                result = "Follow player ";
                                // At 15 all four directions are on and none are listed; any other
                                // nonzero value, including ones with interpolation bits such as
                                // 31, lists each direction that is set.
                                if (CameraFollowValue != 15)
                                {
                                    if (CameraFollowLeft)
                                        result += "left ";
                                    if (CameraFollowRight)
                                        result += "right ";
                                    if (CameraFollowUp)
                                        result += "up ";
                                    if (CameraFollowDown)
                                        result += "down ";
                                }
                                if (CameraFollowInterpolateCamera)
                                    if (CameraFollowInterpolateSprites)
                                        result += "(interpolate camera+sprites) ";
                                    else result += "(interpolate camera) ";
                                else if (CameraFollowInterpolateSprites)
                                    result += "(interpolate sprites) ";
                                if (SnapCamera)
                                    result += "and snap to player position ";
                                if (!string.IsNullOrWhiteSpace(MaxCameraFollow))
                                    result += " (set max camera follow to " + MaxCameraFollow + " pixels per frame)";
                                result += " (camera smoothing " + Smoothing.ToString() + ")";
                            }
                            break;

                        case DisplayOperationTypes.SetCameraBox:
                            result = $"Set camera box to {CameraBox.Left}:{CameraBox.Up}:{CameraBox.Right}:{CameraBox.Down}, look ahead {LookAhead.Left}:{LookAhead.Up}:{LookAhead.Right}:{LookAhead.Down}";
                            break;

                        case DisplayOperationTypes.SetCameraBounds:
                            result = $"Set camera bounds to {CameraBox.Left}:{CameraBox.Up}:{CameraBox.Right}:{CameraBox.Down}";
                            break;

                        // A blank CameraX or CameraY leaves that axis alone; both blank reads as
                        // not moving the camera.
                        case DisplayOperationTypes.SetCameraPosition:
                            string cameraName = IsCenter ? "camera center position" : "camera";
                            if (string.IsNullOrWhiteSpace(CameraX))
                            {
                                if (string.IsNullOrWhiteSpace(CameraY))
                                    result = $"Don't move " + cameraName;
                                else
                                    result = $"Move " + cameraName + " to Y:" + CameraY;
                            }
                            else
                            {
                                if (string.IsNullOrWhiteSpace(CameraY))
                                    result = $"Move " + cameraName + " to X:" + CameraX;
                                else
                                    result = $"Move " + cameraName + " to " + CameraX + ":" + CameraY;
                            }
                            if (ResetMovement)
                                result += " (Stop camera follow)";
                            if(CameraWarp)
                            {
                                if (CameraWarpFast)
                                    result += " (FAST WARP camera+actors to new location - does not redraw tiles)";
                                else result += " (WARP camera+actors to new location)";
                            }
                            break;

                        case DisplayOperationTypes.ParallaxPointer:
                            result = $"Set the parallax pointers to {ParallaxX} and {ParallaxY}";
                            break;

                        case DisplayOperationTypes.PlayAnim5:
                            if (Expression == none)
                                result = "Don't play an anim5";
                            else
                            {
                                result = $"Play anim5 {Expression}";
                                if (SuggestedMusic != none)
                                    result += " (music: " + SuggestedMusic + " at pos:" + MusicPos + ")";
                            }
                            break;

                        case DisplayOperationTypes.SetScrollSpeed:
                            result = "Don't change scroll speed";
                            if (!Functions.IsNullOrWhiteSpace(XFloat) && !Functions.IsNullOrWhiteSpace(YFloat))
                                result = "Set Auto Scroll speed to " + XFloat + "/" + YFloat;
                            else if (!Functions.IsNullOrWhiteSpace(XFloat))
                                result = "Set Horizontal Auto Scroll speed to " + XFloat;
                            else if (!Functions.IsNullOrWhiteSpace(YFloat))
                                result = "Set Vertical Auto Scroll speed to " + YFloat;
                            if (ResetMovement)
                                result += " (Stop camera follow)";
                            break;
                    }
                    break;

                // Variable-category commands declare storage; the text names the declaration kind
                // and, for sized kinds, the expansion width from VariableExpansionMode.
                case Categories.Variable:
                    switch(VariableType)
                    {
                        case VariableTypes.Alias:
                            result = $"Declare ALIAS {Variable} for existing variable {Expression}";
                            break;

                        case VariableTypes.Variable:
                            result = $"Declare {VariableExpansionMode.ToString().ToUpperInvariant()} VARIABLE {Variable} = {Expression}";
                            if (PrivateSet)
                                result += " (Private Set)";
                            break;

                        case VariableTypes.HardwareRegister:
                            result = $"Declare {VariableExpansionMode.ToString().ToUpperInvariant()} HARDWARE REGISTER {Variable} = {Expression}";
                            if (PrivateSet)
                                result += " (Private Set)";
                            break;

                        case VariableTypes.String:
                            // The declared text sets the maximum length, so Expression hello gives
                            // max length 5.
                            result = $"Declare STRING {Variable} = {Expression} (Max length: {Expression.Length})";
                            break;

                        // GetFile returns an empty path when no file is set, so this asks for a
                        // TXT file.
                        case VariableTypes.LookUpTable:
                            if (!System.IO.File.Exists(GetFile(container)))
                                result = $"LookUpTable command needs a TXT file assigned";
                            else
                                result = $"LookUpTable {Variable} - {GetValue("File", "")}";
                            break;

                        case VariableTypes.Constant:
                            result = $"Declare CONSTANT {Variable} = {Expression}";
                            break;

                        case VariableTypes.Array:
                            result = $"Declare {VariableExpansionMode.ToString().ToUpperInvariant()} ARRAY {Variable} (Max length: {Expression})";
                            break;
                    }
                    break;

                case Categories.Palette:
                    // The palette file operations need the PNG from GetFile to exist; otherwise
                    // the text asks for one.
                    string file = GetFile(container);
                    switch(PaletteOperationType)
                    {
                        case PaletteOperationTypes.PaletteRead:
                            if (!System.IO.File.Exists(file))
                                result = $"Palette Read command needs an indexed PNG palette assigned";
                            else
                                result = $"Read palette from {GetValue("File", "")} index {PaletteFrom} into RED, GREEN, BLUE variables";
                            break;

                        case PaletteOperationTypes.PaletteSet:
                            if (!System.IO.File.Exists(file))
                                result = $"Palette Set command needs an indexed PNG palette assigned";
                            else
                                result = $"Set palette from {GetValue("File", "")}, from index {PaletteFrom} into index {PaletteTo}, for a total of {PaletteCount} colors";
                            break;

                        case PaletteOperationTypes.WriteColor:
                            // fastMode turns ResetMovement into the fast or slow mode note.
                            result = $"Write color {ColorIndex} from RED, GREEN, BLUE. {fastMode}";
                            break;

                        case PaletteOperationTypes.ReadColor:
                            result = $"Read color {ColorIndex} from the original palette into RED, GREEN, BLUE";
                            break;

                        case PaletteOperationTypes.SetColor:
                            result = $"Set color index {ColorIndex} to {Color.To24BitString()}. {fastMode}";
                            break;

                        case PaletteOperationTypes.PaletteSwap:
                            result = $"Change color {XPosition} to {YPosition} on animation {Animation}";
                            break;

                        case PaletteOperationTypes.ResetColor:
                            result = $"Reset color index {ColorIndex} back to what it was originally";
                            break;

                        case PaletteOperationTypes.FadeOut:
                            result = "Fade out";
                            break;

                        case PaletteOperationTypes.FadeIn:
                            result = "Fade in";
                            break;

                        case PaletteOperationTypes.FadeTime:
                            int frames;
                            if (int.TryParse(Frames, out frames))
                                result = $"Fade level in/out takes {Frames} frames ({(frames / ProjectManager.ProjectContainer.FPS).ToString()} seconds)";
                            else result = $"Fade level in/out takes '{Frames}' frames";
                            break;
                    }
                    break;

                case Categories.Audio:
                    switch(AudioOperationType)
                    {
                        case AudioOperationTypes.PlaySound:
                            if (SuggestedSound == none)
                                result = "Don't trigger a new sound";
                            else
                            {
                                result = "Trigger sound " + SuggestedSound;
                                // A period is shown only on Amiga and only when Expression is set
                                // and not 0.
                                if (!string.IsNullOrWhiteSpace(Expression) && Expression != "0" && Manager.Compiler == Compilers.amiga)
                                    result += ". Period: " + Expression;
                                if (!string.IsNullOrWhiteSpace(Volume))
                                    result += ". Volume: " + Volume + " out of 256";
                            }
                            break;

                        // CD music is described only if the target has the cd_music feature,
                        // otherwise as ADPCM-B when the project enables it, otherwise as having no
                        // effect.
                        case AudioOperationTypes.PlayCDMusic:
                            if (Manager.Instance.ProjectBase.HasFeature(TargetPlatformFeatures.cd_music))
                            {
                                if (SuggestedMusic == none)
                                    result = "Stop CD Music";
                                else result = "Play CD track " + SuggestedMusic;
                            }
                            else if(Manager.Instance.ProjectBase.ADPCMB)
                            {
                                if (SuggestedMusic == none)
                                    result = "Stop ADPCM-B";
                                else result = "Play ADPCM-B " + SuggestedMusic;
                            }
                            else result = "(CD music commands do nothing on this target platform)";
                            break;

                        case AudioOperationTypes.PlayMusic:
                            if (SuggestedMusic == none)
                                result = "Stop the music";
                            else if (Manager.Compiler == Compilers.megadrive)
                                result = "Play song " + SuggestedMusic;
                            else
                            {
                                // Music on other targets also shows the start position, with
                                // MusicPos 0 read as the start.
                                result = "Load the song '" + SuggestedMusic + "' (if it isn't already loaded) and play from ";
                                if (MusicPos == "0")
                                    result += "the start";
                                else
                                    result += "position " + MusicPos;
                            }
                            break;

                        case AudioOperationTypes.ResumeMusic:
                            result = "Resume playing music";
                            break;

                        case AudioOperationTypes.PauseMusic:
                            result = "Pause music playback";
                            break;

                        case AudioOperationTypes.SetMusicPos:
                            result = "Set music position to " + MusicPos;
                            break;

                        case AudioOperationTypes.SetSoundVolume:
                            if (Manager.Compiler == Compilers.megadrive)
                                result = "Set Sound Volume not supported on Mega Drive. Set volume for samples in the individual MML files";
                            else
                                result = "Set sound volume to " + Expression + " out of 256";
                            break;

                        case AudioOperationTypes.SetMusicVolume:
                            result = "Set music volume to " + Expression + " out of 256";
                            break;

                        case AudioOperationTypes.AutoFadeMusic:
                            result = "Auto fade music: " + Expression;
                            break;

                        // Expression gives the channel count, and the four camera follow flags
                        // name specific channels.
                        case AudioOperationTypes.SetMusicChannels:
                            result = "Change the total channels reserved for music to " + Expression + ". Specific channels: ";
                            if (CameraFollowLeft)
                                result += "Left1 ";
                            if (CameraFollowRight)
                                result += "Right1 ";
                            if (CameraFollowUp)
                                result += "Right2 ";
                            if (CameraFollowDown)
                                result += "Left2 ";
                            break;
                    }
                    break;

                // Actor-like categories share GetActorOperationString, passing the label used in
                // the text.
                case Categories.Actor:
                    result = GetActorOperationString("Actor");
                    break;
                case Categories.Player:
                    result = GetActorOperationString("Player");
                    break;
                case Categories.Projectile:
                    result = GetActorOperationString("Projectile");
                    break;
                case Categories.New:
                    result = GetActorOperationString("New Actor");
                    break;
                case Categories.Level:
                    switch (LevelOperationType)
                    {
                        // ResetMovement picks load or unload; an empty or 0 Expression means every
                        // asset bundle.
                        case LevelOperationTypes.AssetBundle:
                            if (string.IsNullOrWhiteSpace(Expression) || Expression == "0")
                            {
                                if (ResetMovement)
                                    result = "Load all asset bundles";
                                else result = "Unload all asset bundles";
                            }
                            else if(ResetMovement)
                                result = "Load asset bundle " + Expression;
                            else result = "Unload asset bundle " + Expression;
                            break;

                        case LevelOperationTypes.PlatformSnap:
                            result = "Platform snap setting is now removed";
                            break;

                        case LevelOperationTypes.LoadBackground:
                            // GetBackgroundForCompiler may first move a stored Background key into
                            // the per-platform keys.
                            var bg = GetBackgroundForCompiler(Manager.Compiler);
                            if (bg.IsNoneOrEmpty())
                                result = "Unload the background";
                            else
                                result = "Load background: " + bg;
                            break;

                        // ResetMovement here means auto fade in; the background is looked up once
                        // to test and once more to print.
                        case LevelOperationTypes.LoadLevel:
                            if (Level == none)
                                result = "Unload the current level";
                            else
                            {
                                result = "Load Level " + Level;
                                result = AppendAutoloadDescription(result);
                                if (ResetMovement)
                                    result += " (Auto Fade In)";
                                else result += " (No Fade In. Remember to fade in manually or level could be black)";
                                if (GetBackgroundForCompiler(Manager.Compiler).IsNoneOrEmpty() == false)
                                    result = result + " (Background: " + GetBackgroundForCompiler(Manager.Compiler) + ")";
                            }
                            break;

                        case LevelOperationTypes.SetBlock:
                            result = $"Change {BlockPositionString()} to {NewBlock}";
                            break;

                        case LevelOperationTypes.SetTileProperties:
                            if(ResetMovement)
                                result = $"Enable property {TileProperty} on {BlockPositionString("tile")}";
                            else
                                result = $"Disable property {TileProperty} on {BlockPositionString("tile")}";
                            break;

                        case LevelOperationTypes.CountBlock:
                            result = $"Count block of type {NewBlock} into {Variable}";
                            break;

                        case LevelOperationTypes.FindBlock:
                            result = $"Find block of type {NewBlock}";
                            break;

                        case LevelOperationTypes.GetBlock:
                        case LevelOperationTypes.GetBlockPixels:
                        case LevelOperationTypes.GetTileProperties:
                            // Blank positions fall back to the names Block_X and Block_Y in the
                            // text.
                            string x = "Block_X", y = "Block_Y";
                            if (!string.IsNullOrWhiteSpace(XPosition))
                                x = XPosition;
                            if (!string.IsNullOrWhiteSpace(YPosition))
                                y = YPosition;
                            switch(LevelOperationType)
                            {
                                case LevelOperationTypes.GetBlockPixels:
                                    result = $"Get block type at pixel {x} / {y} into {Variable}";
                                    break;
                                case LevelOperationTypes.GetBlock:
                                    result = $"Get block type at tile {x} / {y} into {Variable}";
                                    break;
                                case LevelOperationTypes.GetTileProperties:
                                    result = $"Get tile properties at tile {x} / {y} into {Variable}";
                                    break;
                            }
                            break;

                        case LevelOperationTypes.TeleportTo:
                            if (TeleportName == none)
                                result = "Don't teleport anywhere";
                            else
                                result = "Teleport player to " + TeleportName;
                            break;

                        case LevelOperationTypes.SpawnOnBlock:
                            result = $"Spawn {ActorType} on {BlockPositionString()}";
                            break;

                        case LevelOperationTypes.SpawnActor:
                            result = $"Spawn {ActorType} at {XPosition}:{YPosition}";
                            break;
                    }
                    break;

                case Categories.Data:
                    switch (DataOperationType)
                    {
                        case DataOperationTypes.Save:
                            // Goto names what is saved or loaded and Expression the slot.
                            result = $"Save variables in {Goto} to slot {Expression}";
                            break;

                        case DataOperationTypes.Load:
                            result = $"Load variables in {Goto} from slot {Expression}";
                            break;

                        case DataOperationTypes.ClearString:
                            result = $"Clear String {Variable}";
                            break;

                        case DataOperationTypes.ReplaceString:
                            // The maximum length comes from the Expression of the string
                            // declaration found by Manager.GetString; an unknown name prints
                            // Invalid string.
                            var contents = Manager.GetString(Variable);
                            if (contents == null)
                                result = $"Invalid string: " + Variable;
                            else
                                result = $"Replace String {Variable} with {Expression} (Max characters: {contents.Expression.Length})";
                            break;

                        case DataOperationTypes.SetStringCharacter:
                            // A numeric Expression is shown as the character with that code, so 65
                            // shows A; a number outside the char range makes Convert.ToChar throw.
                            if (int.TryParse(Expression, out int charValue))
                                result = $"Set string '{Variable}' at character position '{Index}' to '{Convert.ToChar(charValue)}'";
                            else result = $"Set string '{Variable}' at character position '{Index}' to '{Expression}'";
                            break;
                    }
                    break;
            }
            if (Platform != "all")
            {
                result += " [" + Platform + "]";
            }
            if (!string.IsNullOrWhiteSpace(Comment) && includeComment)
                result = result + " //" + Comment;
            // Error runs last so its message follows the comment; Trim then removes spaces left by
            // some branches, such as the leading space of the label form or the trailing space of
            // the Choice text.
            var error = Error;
            if (!string.IsNullOrWhiteSpace(error))
                result = result + " (ERROR: " + error + ")";
            return result.Trim();
        }

        /// <summary>
        /// Bits 0 to 3 are directions. Higher bits subtract 4 and are named per compiler, so bit 5
        /// is Fire2(Blue) on Amiga, B(Yellow) on Neo Geo and C on Mega Drive. Indexes without a
        /// name, such as Amiga fire index 2, return Unused.
        /// </summary>
        public static string GetNameForButton(int i)
        {
            switch (i)
            {
                case 0: return "Up";
                case 1: return "Down";
                case 2: return "Left";
                case 3: return "Right";
                default:
                    i -= 4;
                    switch (Manager.Compiler)
                    {
                        case Compilers.amiga:
                            switch (i)
                            {
                                case 0: return "Fire1(Red)";
                                case 1: return "Fire2(Blue)";
                                case 3: return "Play";
                                case 4: return "Reverse";
                                case 5: return "Forward";
                                case 6: return "Green";
                                case 7: return "Yellow";
                            }
                            break;
                        case Compilers.neogeo:
                            switch (i)
                            {
                                case 0: return "A(Red)";
                                case 1: return "B(Yellow)";
                                case 2: return "C(Green)";
                                case 3: return "D(Blue)";
                                case 4: return "Start";
                                case 5: return "Select";
                            }
                            break;
                        // With the pico feature, Mega Drive names only fire index 0 as Red and 3
                        // as Pen.
                        case Compilers.megadrive:
                            if (Manager.Instance.ProjectBase.HasFeature(TargetPlatformFeatures.pico))
                            {
                                switch (i)
                                {
                                    case 0: return "Red";
                                    case 3: return "Pen";
                                }
                            }
                            else switch (i)
                                {
                                    case 0: return "B";
                                    case 1: return "C";
                                    case 2: return "A";
                                    case 3: return "Start";
                                    case 4: return "Z";
                                    case 5: return "Y";
                                    case 6: return "X";
                                    case 7: return "Mode";
                                }
                            break;
                    }
                    return "Unused";
            }
        }

        /// <summary>
        /// Each part is appended only when set; music position is left out on Mega Drive.
        /// </summary>
        private string AppendAutoloadDescription(string result)
        {
            if (SuggestedMusic != none)
                if (Manager.Compiler == Compilers.megadrive)
                    result = result + " (Music: " + SuggestedMusic + ")";
                else
                    result = result + " (Music: " + SuggestedMusic + " Pos: " + MusicPos + ")";
            if (PanelTop != none)
                result = result + " (Top Panel: " + PanelTop + ")";
            if (PanelBottom != none)
                result = result + " (Bottom Panel: " + PanelBottom + ")";
            return result;
        }

        /// <summary>
        /// Describes the X and Y target: both blank means the current block, one set gives only
        /// that axis. blockName defaults to block and is tile for tile properties.
        /// </summary>
        public string BlockPositionString(string blockName = "block")
        {
            if (string.IsNullOrWhiteSpace(YPosition))
            {
                if (string.IsNullOrWhiteSpace(XPosition))
                    return "current " + blockName;
                else
                    return $"{blockName} at X:{XPosition}";
            }
            else
            {
                if (string.IsNullOrWhiteSpace(XPosition))
                    return $"{blockName} at Y:{YPosition}";
                else
                    return $"{blockName} at {XPosition}:{YPosition}";
            }
        }

        /// <summary>
        /// Shared text for the Actor, Player, Projectile and New categories, with actorClass as the
        /// label inserted into it. An operation without a case, or an unlisted SetAsNew value,
        /// gives an empty string.
        /// </summary>
        private string GetActorOperationString(string actorClass)
        {
            int v;
            string res;
            switch (ActorOperationType)
            {
                case ActorOperationTypes.Yield:
                    if (!int.TryParse(Frames, out v))
                        return $"Yield for '{Frames}' frames (interrupt {actorClass} OnTimer) then continue";
                    else
                        return $"Yield for {Frames} frames ({v / ProjectManager.ProjectContainer.FPS} seconds) (interrupt {actorClass} OnTimer) then continue";

                case ActorOperationTypes.ScheduleEvent:
                    if (!int.TryParse(Frames, out v))
                        return $"Schedule event {Goto} to happen after '{Frames}' frames (interrupt {actorClass} OnTimer)";
                    else
                        return $"Schedule event {Goto} to happen after '{Frames}' frames ({v / ProjectManager.ProjectContainer.FPS} seconds) (interrupt {actorClass} OnTimer)";

                case ActorOperationTypes.SetController:
                    return $"Set {actorClass}'s controller to {Expression}";

                case ActorOperationTypes.SelectPlayer:
                    return $"Select Player #{Expression}";

                // HasAngle forces the two-axis form and appends the rotation from Expression;
                // otherwise each axis is shown only when its value is set.
                case ActorOperationTypes.SetSpeed:
                    if (!Functions.IsNullOrWhiteSpace(XFloat) || HasAngle)
                    {
                        if (!Functions.IsNullOrWhiteSpace(YFloat) || HasAngle)
                        {
                            res = "Set " + actorClass + $" speed to {XFloat}:{YFloat}";
                            if (HasAngle)
                                res += ", and rotate speed by " + Expression;
                            return res;
                        }
                        return "Set " + actorClass + $" xspeed to {XFloat}";
                    }
                    if (!Functions.IsNullOrWhiteSpace(YFloat))
                        return "Set " + actorClass + $" yspeed to {YFloat}";
                    return "Don't alter " + actorClass + " speed";

                // ActorType none means the actor's default projectile and default direction
                // settings.
                case ActorOperationTypes.ShootProjectile:
                    if (ActorType == none)
                        return "Shoot the " + actorClass + "'s default projectile using default direction settings";
                    res = actorClass + " shoot a " + ActorType + " ";
                    switch (ShootDirType)
                    {
                        case ShootDirTypes.actor_direction:
                            res += "(In the actor's direction)";
                            break;
                        case ShootDirTypes.aim_at_player:
                            res += "(Toward the player)";
                            break;
                        case ShootDirTypes.player_in_front:
                            res += "(If the player is in front)";
                            break;
                        case ShootDirTypes.projectile_direction:
                            res += "(Using the projectile's default direction)";
                            break;
                    }
                    return res;

                case ActorOperationTypes.CameraFollow:
                    return "Camera follow " + actorClass;

                // The other actor class comes from ActorClass2; at least one axis must be chosen,
                // and both axes read as X or Y.
                case ActorOperationTypes.Separate:
                    if (actorClass == ActorClass2.ToString())
                        return "Error: Cannot separate " + actorClass + " from itself";
                    if (UseXAxis && UseYAxis)
                        return "Separate " + actorClass + " from " + ActorClass2.ToString() + " on X or Y Axis";
                    else if (UseXAxis)
                        return "Separate " + actorClass + " from " + ActorClass2.ToString() + " on X Axis";
                    else if (UseYAxis)
                        return "Separate " + actorClass + " from " + ActorClass2.ToString() + " on Y Axis";
                    else return "Error: Separate command must have at least one axis";

                case ActorOperationTypes.Freeze:
                    if (ResetMovement)
                        return "Freeze " + actorClass;
                    else
                        return "Unfreeze " + actorClass;

                case ActorOperationTypes.LookAtPoint:
                    return "Make " + actorClass + " look towards " + XPosition + ":" + YPosition;

                case ActorOperationTypes.Melee:
                    return actorClass + " melee box attack: X:" + XPosition + " Y:" + YPosition + " W:" + Width + " H:" + Height;

                case ActorOperationTypes.SetAsNew:
                    switch (SetAsNew)
                    {
                        case SetAsNewTypes.Self:
                            return "Set NEW to " + actorClass;
                        case SetAsNewTypes.Parent:
                            return "Set NEW to " + actorClass + "'s parent";
                    }
                    break;

                case ActorOperationTypes.SetDirection:
                    return $"Set direction for " + actorClass + " to " + LookDirection.ToString();

                // Frames must be a positive integer, otherwise the push is cancelled. The pixel
                // values are totals over the frames, as the DataVersion 1 step made them.
                case ActorOperationTypes.Push:
                    int value, total;
                    if (int.TryParse(Frames, out value) && value > 0)
                    {
                        if (!string.IsNullOrWhiteSpace(PushXPixels))
                            if (!string.IsNullOrWhiteSpace(PushYPixels))
                                res = $"Push {actorClass} by {PushXPixels}:{PushYPixels} total pixels over {Frames} frames";
                            else
                                res = $"Push {actorClass} by {PushXPixels} X total pixels over {Frames} frames";
                        else if (!string.IsNullOrWhiteSpace(PushYPixels))
                            res = $"Push {actorClass} by {PushYPixels} Y total pixels over {Frames} frames";
                        else res = $"Don't push " + actorClass;
                        if (ResetMovement)
                            res += " (Prevent normal movement)";
                        else res += " (Don't prevent normal movement)";
                        if (Decay)
                            res += " (Smoothly decay push)";
                    }
                    else res = $"Cancel push";
                    return res;

                case ActorOperationTypes.SpawnChildActor:
                    if (ActorType == none)
                        return "Don't spawn an actor";
                    return "Spawn a child actor of type " + ActorType + " for parent " + actorClass;

                case ActorOperationTypes.RenderMode:
                    return $"Set {actorClass}'s rendermode to: {Expression}";

                case ActorOperationTypes.NoClear:
                    if(ResetMovement)
                        return $"Enable clearing on {actorClass}'s rendering";
                    else return $"Disable clearing on {actorClass}'s rendering";

                // ActorType none reads as destroying the actor, which is how the destroy phrases
                // of the text constructor end up.
                case ActorOperationTypes.SetType:
                    if (ActorType == none)
                        return $"Destroy " + actorClass;
                    return $"Change {actorClass} to {ActorType}. ({(ResetMovement ? "Do" : "Don't")} reset movement and {(ResetAnimations ? "do" : "don't")} reset animation)";

                // Frames here is the animation start frame, not a duration.
                case ActorOperationTypes.SetAnimation:
                    string looped = LoopAnimation ? " (looped until cancel triggered)" : "";
                    if (AutoFlip)
                        looped += " (Will AutoFlip if possible)";
                    return $"Play " + Animation + " on " + actorClass + " from frame " + Frames + " " + looped.Trim();

                case ActorOperationTypes.SetZPosition:
                    return $"Move " + actorClass + " Z:" + ZPosition;

                case ActorOperationTypes.SetPosition:
                    if (string.IsNullOrWhiteSpace(YPosition))
                    {
                        if (string.IsNullOrWhiteSpace(XPosition))
                            return $"Don't move " + actorClass;
                        else
                            return $"Move " + actorClass + " X:" + XPosition;
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(XPosition))
                            return $"Move " + actorClass + " Y:" + YPosition;
                        else
                            return $"Move " + actorClass + " to " + XPosition + ":" + YPosition;
                    }

                case ActorOperationTypes.SetOrigin:
                    if (string.IsNullOrWhiteSpace(YPosition))
                    {
                        if (string.IsNullOrWhiteSpace(XPosition))
                            return $"Don't set " + actorClass + " origin";
                        else
                            return $"Set " + actorClass + " origin X:" + XPosition;
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(XPosition))
                            return $"Set " + actorClass + " origin Y:" + YPosition;
                        else
                            return $"Set " + actorClass + " origin to " + XPosition + ":" + YPosition;
                    }
            }
            return "";
        }

        /// <summary>
        /// Per-platform background names kept in Values; they read none when unset.
        /// </summary>
        [JsonIgnore]
        public string BackgroundAmiga { get => GetValue("BackgroundAmiga", none); set => SetValue("BackgroundAmiga", value, ""); }
        [JsonIgnore]
        public string BackgroundMD { get => GetValue("BackgroundMD", none); set => SetValue("BackgroundMD", value, ""); }

        /// <summary>
        /// Before answering, a single Background key is split into the per-platform keys: Amiga
        /// background panels go to BackgroundAmiga, Mega Drive panels to BackgroundMD, and any
        /// other name to both. The key is removed, so the split happens only while it exists.
        /// </summary>
        public string GetBackgroundForCompiler(Compilers compiler)
        {
            string oldBackground = GetValue("Background", none);
            if (!oldBackground.IsNoneOrEmpty())
            {
                Values.Remove("Background");
                if (Manager.Instance.PanelDictionary.Any((p) => p.Key == oldBackground && p.Value.Data.PanelSlot.IsAmigaBackground()))
                    BackgroundAmiga = oldBackground;
                else if (Manager.Instance.PanelDictionary.Any((p) => p.Key == oldBackground && p.Value.Data.PanelSlot.IsMDPanel()))
                    BackgroundMD = oldBackground;
                else BackgroundAmiga = BackgroundMD = oldBackground;
            }
            switch (compiler)
            {
                case Compilers.amiga:
                    return BackgroundAmiga;
                case Compilers.megadrive:
                    return BackgroundMD;
                // Compilers other than Amiga and Mega Drive have no background and get none.
                default:
                    return none;
            }
        }

        /// <summary>
        /// Values for other compilers are ignored.
        /// </summary>
        public void SetBackgroundForCompiler(Compilers compiler, string value)
        {
            switch (compiler)
            {
                case Compilers.amiga:
                    BackgroundAmiga = value;
                    return;
                case Compilers.megadrive:
                    BackgroundMD = value;
                    return;
            }
        }
        /// <summary>
        /// Output variable names for maths results, defaulting to math_x and math_y; a blank
        /// assignment stores the default.
        /// </summary>
        [JsonIgnore]
        public string MathX { get => GetValue("MathX", "math_x"); set => SetValue("MathX", value, "math_x"); }
        [JsonIgnore]
        public string MathY { get => GetValue("MathY", "math_y"); set => SetValue("MathY", value, "math_y"); }
        /// <summary>
        /// Read none when unset, and assigning blank stores none; Repair removes the key again when
        /// the name is none.
        /// </summary>
        [JsonIgnore]
        public string PanelTop { get => GetValue("PanelTop", none); set => SetValue("PanelTop", value, none); }
        [JsonIgnore]
        public string PanelBottom { get => GetValue("PanelBottom", none); set => SetValue("PanelBottom", value, none); }
        [JsonIgnore]
        public string PanelSpecial { get => GetValue("PanelSpecial", none); set => SetValue("PanelSpecial", value, none); }
        /// <summary>
        /// This setter and the other enum setters that bypass SetValue store the enum name directly
        /// under its key.
        /// </summary>
        [JsonIgnore]
        public TileProperties TileProperty { get => this.GetEnumValue("TileProperty", TileProperties.TileBit_IsSolid); set => Values["TileProperty"] = value.ToString(); }
        [JsonIgnore]
        public MathOperationTypes MathsOperationType { get => this.GetEnumValue("MathsOperationType", MathOperationTypes.Angle); set => Values["MathsOperationType"] = value.ToString(); }
        [JsonIgnore]
        public Smoothing Smoothing { get => this.GetEnumValue("Smoothing", Entities.Smoothing.None); set => Values["Smoothing"] = value.ToString(); }
        [JsonIgnore]
        public bool Decay { get => GetBoolValue("Decay", false); set => SetBoolValue("Decay", value); }
        [JsonIgnore]
        public bool CameraWarp { get => GetBoolValue("CameraWarp", false); set => SetBoolValue("CameraWarp", value); }
        [JsonIgnore]
        public bool CameraWarpFast { get => GetBoolValue("CameraWarpFast", false); set => SetBoolValue("CameraWarpFast", value); }
        /// <summary>
        /// Null default: an unset MusicMD lets SuggestedMusic fall back to Music on Mega Drive.
        /// </summary>
        [JsonIgnore]
        public string MusicMD { get => GetValue("MusicMD", null); set => SetValue("MusicMD", value, null); }

        [JsonIgnore]
        public bool IsCenter { get => GetBoolValue("IsCenter", false); set => SetBoolValue("IsCenter", value); }

        /// <summary>
        /// Unlike the other stored flags, this defaults to true.
        /// </summary>
        [JsonIgnore]
        public bool SnapCamera { get => GetBoolValue("SnapCamera", true); set => SetBoolValue("SnapCamera", value); }

        /// <summary>
        /// True when Expression holds anything other than blank or 0; the SetSpeed text uses it as
        /// the rotation angle.
        /// </summary>
        [JsonIgnore]
        public bool HasAngle
        {
            get
            {
                return Expression != "0" && !string.IsNullOrWhiteSpace(Expression);
            }
        }

        /// <summary>
        /// Parallax pointer variables default to Camera_X and Camera_Y.
        /// </summary>
        [JsonIgnore]
        public string ParallaxX { get => GetValue("ParallaxX", "Camera_X"); set => SetValue("ParallaxX", value, "Camera_X"); }
        [JsonIgnore]
        public string ParallaxY { get => GetValue("ParallaxY", "Camera_Y"); set => SetValue("ParallaxY", value, "Camera_Y"); }
        [JsonIgnore]
        public string Width { get => GetValue("Width", ""); set => SetValue("Width", value, ""); }
        [JsonIgnore]
        public string Height { get => GetValue("Height", ""); set => SetValue("Height", value, ""); }
        [JsonIgnore]
        public string ScreenTop { get => GetValue("ScreenTop", ""); set => SetValue("ScreenTop", value, ""); }
        [JsonIgnore]
        public string ZPosition { get => GetValue("ZPosition", "0"); set => SetValue("ZPosition", value, "0"); }
        /// <summary>
        /// Tri-state: a missing key reads as null, meaning leave the setting unchanged, and
        /// assigning null removes the key.
        /// </summary>
        [JsonIgnore]
        public bool? AGASScan2 { get => GetNullableBoolValue("AGASScan2"); set => SetNullableBoolValue("AGASScan2", value); }
        [JsonIgnore]
        public bool? VerticalColumnScroll { get => GetNullableBoolValue("VerticalColumnScroll"); set => SetNullableBoolValue("VerticalColumnScroll", value); }
        /// <summary>
        /// Defaults to 8, shown as pixels per frame for camera follow.
        /// </summary>
        [JsonIgnore]
        public string MaxCameraFollow { get => GetValue("MaxCameraFollow", "8"); set => SetValue("MaxCameraFollow", value, "8"); }
        [JsonIgnore]
        public bool LoopAnimation { get => GetBoolValue("LoopAnimation", false); set => SetBoolValue("LoopAnimation", value); }
        [JsonIgnore]
        public bool AutoFlip { get => GetBoolValue("AutoFlip", false); set => SetBoolValue("AutoFlip", value); }
        [JsonIgnore]
        public string Volume { get => GetValue("Volume", ""); set => SetValue("Volume", value, ""); }
        [JsonIgnore]
        public string From { get => GetValue("From", "0"); set => SetValue("From", value, "0"); }
        [JsonIgnore]
        public string To { get => GetValue("To", "0"); set => SetValue("To", value, "0"); }
        [JsonIgnore]
        public string Step { get => GetValue("Step", "1"); set => SetValue("Step", value, "1"); }
        [JsonIgnore]
        public string DiceMinSide { get => GetValue("DiceMinSide", "1"); set => SetValue("DiceMinSide", value, "1"); }
        [JsonIgnore]
        public ActorClasses ActorClass2 { get => this.GetEnumValue("ActorClass2", ActorClasses.Actor); set => Values["ActorClass2"] = value.ToString(); }

        /// <summary>
        /// Whole jump mask: bits 0 to 11 choose buttons and bits 12 to 15 hold NoJumpHeightControl,
        /// NoAirDeceleration, JumpToDropDown and JumpOnHold. Reads 33 when unset.
        /// </summary>
        [JsonIgnore]
        public int JumpMask
        {
            get
            {
                return GetNumberValue("JumpMask", defaultJumpMask);
            }
            set
            {
                SetNumberValue("JumpMask", value);
            }
        }

        /// <summary>
        /// Whole attack mask: bits 0 to 11 choose buttons, bit 14 is LockDirection and bit 15
        /// AutoFire. Reads 16 when unset.
        /// </summary>
        [JsonIgnore]
        public int AttackMask
        {
            get
            {
                return GetNumberValue("AttackMask", defaultAttackMask);
            }
            set
            {
                SetNumberValue("AttackMask", value);
            }
        }

        /// <summary>
        /// Sets or clears one bit, starting from the default mask if none is stored, so SetJump(1,
        /// true) on an unset mask stores 35.
        /// </summary>
        public void SetJump(int firebutton, bool value)
        {
            SetNumberFlag("JumpMask", firebutton, value, defaultJumpMask);
        }
        public bool GetJump(int firebutton)
        {
            return GetNumberFlag("JumpMask", firebutton, defaultJumpMask);
        }

        public void SetAttack(int firebutton, bool value)
        {
            SetNumberFlag("AttackMask", firebutton, value, defaultAttackMask);
        }
        public bool GetAttack(int firebutton)
        {
            return GetNumberFlag("AttackMask", firebutton, defaultAttackMask);
        }


        [JsonIgnore]
        public bool AutoFire { get => GetNumberFlag("AttackMask", 15, defaultAttackMask); set => SetNumberFlag("AttackMask", 15, value, defaultAttackMask); }
        [JsonIgnore]
        public bool LockDirection { get => GetNumberFlag("AttackMask", 14, defaultAttackMask); set => SetNumberFlag("AttackMask", 14, value, defaultAttackMask); }
        [JsonIgnore]
        public bool JumpOnHold { get => GetNumberFlag("JumpMask", 15, defaultJumpMask); set => SetNumberFlag("JumpMask", 15, value, defaultJumpMask); }
        [JsonIgnore]
        public bool JumpToDropDown { get => GetNumberFlag("JumpMask", 14, defaultJumpMask); set => SetNumberFlag("JumpMask", 14, value, defaultJumpMask); }
        [JsonIgnore]
        public bool NoAirDeceleration { get => GetNumberFlag("JumpMask", 13, defaultJumpMask); set => SetNumberFlag("JumpMask", 13, value, defaultJumpMask); }
        [JsonIgnore]
        public bool NoJumpHeightControl { get => GetNumberFlag("JumpMask", 12, defaultJumpMask); set => SetNumberFlag("JumpMask", 12, value, defaultJumpMask); }
        [JsonIgnore]
        public Players PlayerId { get => this.GetEnumValue("PlayerId", Players.Player1); set => SetValue("PlayerId", value.ToString(), Players.Player1.ToString()); }
        /// <summary>
        /// Selects the print target and the bit from GetPanelMaskBit; defaults to Middle.
        /// </summary>
        [JsonIgnore]
        public PanelSlot PanelSlot { get => this.GetEnumValue("PanelSlot", PanelSlot.Middle); set => SetValue("PanelSlot", value.ToString(), PanelSlot.Middle.ToString()); }
        [JsonIgnore]
        public SetAsNewTypes SetAsNew { get => this.GetEnumValue("SetAsNew", SetAsNewTypes.Self); set => SetValue("SetAsNew", value.ToString(), SetAsNewTypes.Self.ToString()); }
        [JsonIgnore]
        public int PaletteFrom { get => GetNumberValue("PaletteFrom", 0); set => SetNumberValue("PaletteFrom", value); }
        [JsonIgnore]
        public int PaletteTo { get => GetNumberValue("PaletteTo", 0); set => SetNumberValue("PaletteTo", value); }
        [JsonIgnore]
        public int PaletteCount { get => GetNumberValue("PaletteCount", defaultAttackMask); set => SetNumberValue("PaletteCount", value); }
        [JsonIgnore]
        public bool PrivateSet { get => GetBoolValue("PrivateSet", false); set => SetBoolValue("PrivateSet", value); }
        [JsonIgnore]
        public int Padding { get => GetNumberValue("Padding", 0); set => SetNumberValue("Padding", value); }
        /// <summary>
        /// Stored under the keys SeparateX and SeparateY; X defaults to on and Y to off.
        /// </summary>
        [JsonIgnore]
        public bool UseXAxis { get => GetBoolValue("SeparateX", true); set => SetBoolValue("SeparateX", value); }
        [JsonIgnore]
        public bool UseYAxis { get => GetBoolValue("SeparateY", false); set => SetBoolValue("SeparateY", value); }
        #region Helper Methods and Properties

        /// <summary>
        /// Returns the label unchanged when known, otherwise an inline error text for Description.
        /// </summary>
        private string CheckLabel(string label)
        {
            if (!Manager.Instance.ValidLabels.Contains(label))
                return "(ERROR: Missing label " + label + ")";
            return label;
        }

        /// <summary>
        /// Parses the stored name case-insensitively and falls back to defaultValue when the key is
        /// missing or the text does not parse.
        /// </summary>
        private T GetEnumValue<T>(string key, T defaultValue)
            where T : struct
        {
            T result;
            if (Values.ContainsKey(key) && Enum.TryParse<T>(Values[key], true, out result)) return result;
            return defaultValue;
        }

        /// <summary>
        /// Returns the stored text, which may be null if a null was stored, or defaultValue when
        /// the key is absent.
        /// </summary>
        internal string GetValue(string key, string defaultValue)
        {
            if (Values.ContainsKey(key)) return Values[key];
            return defaultValue;
        }

        /// <summary>
        /// A missing key gives defaultValue; stored text is converted with ToInt.
        /// </summary>
        private int GetNumberValue(string key, int defaultValue)
        {
            if (Values.ContainsKey(key)) return Values[key].ToInt();
            return defaultValue;
        }

        private void SetNumberValue(string key, int value)
        {
            Values[key] = value.ToString();
        }

        /// <summary>
        /// Blank or null text is replaced by defaultValue before storing, so the key is always
        /// written.
        /// </summary>
        internal void SetValue(string key, string value, string defaultValue)
        {
            if (string.IsNullOrWhiteSpace(value)) value = defaultValue;
            Values[key] = value;
        }

        private bool GetBoolValue(string key, bool defaultValue)
        {
            if (Values.ContainsKey(key)) return Values[key].ToBool(false);
            return defaultValue;
        }

        /// <summary>
        /// Tests one bit of the stored or default mask; flag 5 on the default jump mask 33 gives
        /// true.
        /// </summary>
        private bool GetNumberFlag(string key, int flag, int defaultValue)
        {
            int fullValue = GetNumberValue(key, defaultValue);
            return (fullValue & (1 << flag)) != 0;
        }

        /// <summary>
        /// Reads the current mask, including the default when unset, changes one bit and writes the
        /// whole number back.
        /// </summary>
        private void SetNumberFlag(string key, int flag, bool value, int defaultValue)
        {
            int fullValue = GetNumberValue(key, defaultValue);
            if (value)
                fullValue |= (1 << flag);
            else fullValue &= ~(1 << flag);
            SetNumberValue(key, fullValue);
        }

        /// <summary>
        /// Stored through bool.ToString as True or False.
        /// </summary>
        private void SetBoolValue(string key, bool value)
        {
            Values[key] = value.ToString();
        }

        private int? GetNullableIntValue(string key)
        {
            if (Values.ContainsKey(key)) return Values[key].ToInt();
            return null;
        }

        private void SetNullableIntValue(string key, int? value)
        {
            if (value == null)
            {
                Values.Remove(key);
                return;
            }
            Values[key] = value.Value.ToString();
        }

        /// <summary>
        /// An absent key gives null; a present key converts with ToBool, using false as the
        /// fallback.
        /// </summary>
        private bool? GetNullableBoolValue(string key)
        {
            if (Values.ContainsKey(key)) return Values[key].ToBool(false);
            else return null;
        }

        private void SetNullableBoolValue(string key, bool? value)
        {
            if (value == null)
            {
                Values.Remove(key);
                return;
            }
            Values[key] = value.Value.ToString();
        }

        /// <summary>
        /// Any control operation other than AttackControls edits the jump mask.
        /// </summary>
        internal void SetButton(int index, bool value)
        {
            if (ControlOperationType == ControlOperationTypes.AttackControls)
                SetAttack(index, value);
            else SetJump(index, value);
        }

        internal bool GetButton(int index)
        {
            if (ControlOperationType == ControlOperationTypes.AttackControls)
                return GetAttack(index);
            else return GetJump(index);
        }

        /// <summary>
        /// A command applies when Platform is all, when no project is loaded, or when Platform
        /// matches the target platform or any of its ancestors, reached by walking Parent links.
        /// </summary>
        internal bool CompatiblePlatform
        {
            get
            {
                if (Platform == "all" || Manager.Instance.ProjectBase == null)
                    return true;
                Assets.Scripts.Containers.TargetPlatformContainer c = Manager.Instance.ProjectBase.TargetPlatformContainer;
                while (c != null)
                {
                    if (c.ID == Platform)
                        return true;
                    c = c.Parent;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Closing half of the indentation rule; disabled commands and other categories never
        /// change it.
        /// </summary>
        [JsonIgnore]
        public bool DecreaseOffset
        {
            get
            {
                if (Category != Categories.Conditional || Disabled)
                    return false;
                return ConditionType == ConditionalOperationTypes.Else ||
                    ConditionType == ConditionalOperationTypes.EndCondition ||
                    ConditionType == ConditionalOperationTypes.ElseIf;
            }
        }
        /// <summary>
        /// Else and ElseIf are in both lists, so they close the previous block and open a new one.
        /// </summary>
        [JsonIgnore]
        public bool IncreaseOffset
        {
            get
            {
                if (Category != Categories.Conditional || Disabled)
                    return false;
                return ConditionType == ConditionalOperationTypes.Condition ||
                    ConditionType == ConditionalOperationTypes.While ||
                    ConditionType == ConditionalOperationTypes.Else ||
                    ConditionType == ConditionalOperationTypes.For ||
                    ConditionType == ConditionalOperationTypes.ElseIf;
            }
        }

        /// <summary>
        /// Net indentation change: Condition, While and For give +1, EndCondition -1, Else and
        /// ElseIf 0, and ForeachActor 0 because it is a single line.
        /// </summary>
        [JsonIgnore]
        public int ConditionOffset
        {
            get
            {
                int result = 0;
                if (IncreaseOffset)
                    result++;
                if (DecreaseOffset)
                    result--;
                return result;
            }
        }

        /// <summary>
        /// The Variable category uses text files for lookup tables; every other category, such as
        /// the palette commands, uses PNG.
        /// </summary>
        [JsonIgnore]
        public string FileType
        {
            get
            {
                if (Category == Categories.Variable)
                    return "txt";
                else return "png";
            }
        }

        /// <summary>
        /// Text shown for the colour write mode chosen by ResetMovement.
        /// </summary>
        [JsonIgnore]
        public string fastMode
        {
            get
            {
                if (ResetMovement)
                    return "(Fast mode. 12 bit, non persistent)";
                return "(Slow mode. 24 bit, persistent)";
            }
        }
    }
}
