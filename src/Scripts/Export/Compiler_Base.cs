/*
 * Gathers everything a project build needs from the global Manager and packs it into cartridge
 * banks. The constructor imports panels, maps, asset bundles, animation frames, actors, teleports,
 * audio and blocks into the dictionaries and byte lists held here. It also seeds VM constants and
 * fills the shared header. Instance is set during construction and cleared in Finished, so other
 * export code reaches the running compiler through the static accessors. PrecompileCode exports
 * and deduplicates codeblocks, and CompileCode serializes the variables and VM_Commands collected
 * by then into the VC bank. AddProjectHeader banks the header and the collision handler pointers,
 * and Finished writes the logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using NAudio.Wave;
using CaldaZa;
using Scorpion;
using Assets.Scripts.Export.GameBlock;
using Assets.Scripts.VM;
using Scorpion.Entities;
using Scorpion.Export;
using Assets.Scripts.Containers;
using Assets.Scripts.Entities;
using Assets.Scripts.Export.GameImage;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Windows.Forms;
using Assets.Scripts.Containers.ContainerInterfaces;
using UnityEngine.UI;
using Assets.Scripts.Export.GameMap;
using System.Drawing;
using Assets.Scripts.Export.GamePanel;
using System.Security.Policy;
using System.Security.Cryptography;
using BigGustave;
using System.Runtime.CompilerServices;
using Color = System.Drawing.Color;

namespace Assets.Scripts.Compiler
{
    /// <summary>
    /// Abstract base for the platform compilers. Subclasses supply memory logging and the project
    /// name table, and the platform accessors below cast Instance to them.
    /// </summary>
    public abstract class Compiler_Base
    {
        /// <summary>
        /// Colors loaded from the project palette file in the constructor. Used as the default
        /// palette for any asset that is not linked to an asset bundle.
        /// </summary>
        public List<Color> ProjectPalette;
        /// <summary>
        /// Non-null from the middle of the constructor until Finished runs, which is what
        /// IsCompiling reports.
        /// </summary>
        internal static Compiler_Base Instance;

        internal abstract void LogMemoryUsage();

        internal abstract void ExportProjectNameTable();

        internal System.Text.StringBuilder Log;
        internal Cartridge Cartridge;
        internal DebugDatabase DebugDatabase;

        /// <summary>
        /// Keyed PNG cache filled and read by code outside this class. Nothing here touches it.
        /// </summary>
        internal Dictionary<string, BigGustave.Png> PixelSnoops = new Dictionary<string, BigGustave.Png>();

        /// <summary>
        /// Read through the manager on every access rather than cached, so it always reflects the
        /// current project data.
        /// </summary>
        public static Compilers Compiler { get { return Singleton<Manager>.Instance.ProjectBase.Data.Compiler; } }
        public Scorpion.Entities.Project Project { get { return Singleton<Manager>.Instance.ProjectBase.Data; } }
        public ProjectContainer ProjectContainer { get { return Singleton<Manager>.Instance.ProjectBase; } }
        internal static bool IsCompiling { get { return Instance != null; } }
        /// <summary>
        /// Each platform accessor is an `as` cast, so it yields null when the running compiler is a
        /// different platform or when nothing is compiling.
        /// </summary>
        internal static Compiler_Amiga Instance_Amiga { get { return Instance as Compiler_Amiga; } }
        internal static Compiler_MegaDrive Instance_MegaDrive { get { return Instance as Compiler_MegaDrive; } }
        internal static Compiler_NeoGeo Instance_NeoGeo { get { return Instance as Compiler_NeoGeo; } }

        //*** variable management
        public Dictionary<string, GameActor> Actors = new Dictionary<string, GameActor>() { { "", new GameActor() } };
        /// <summary>
        /// Like several collections here, this one is seeded with an empty-key or index-0
        /// placeholder entry. Real entries therefore never take slot 0, and loops that report on
        /// IDs skip the blank one.
        /// </summary>
        public Dictionary<string, IGameMap> MapsAndAssetBundles = new Dictionary<string, IGameMap>() { { "", new GameMap<Compiler_Base>(null) } };
        public List<Assets.Scripts.Export.GamePanel.IGamePanel> Panels = new List<Assets.Scripts.Export.GamePanel.IGamePanel>();
        /// <summary>
        /// Keyed by numeric ID. TeleporterBytes serializes it in key order, so the placeholder at
        /// key 0 is always written first.
        /// </summary>
        public Dictionary<int, Scorpion.Export.GameTeleportSource> TeleportSources = new Dictionary<int, Scorpion.Export.GameTeleportSource>() { { 0, new Scorpion.Export.GameTeleportSource() } };
        /// <summary>
        /// Write-only and sets both headers' Base. The end of the constructor replaces Base with a
        /// fresh object, so a value set before construction finishes is lost.
        /// </summary>
        public bool CDMusic { set { Header_Amiga.Base.CDMusic = Header_MegaDrive.Base.CDMusic = value; } }
        public List<GameSound> Sound = new List<GameSound>() { new GameSound() };
        public Dictionary<string, GameBlock> Blocks = new Dictionary<string, GameBlock>() { { "", new GameBlock() } };
        public Dictionary<string, Scorpion.Export.GameAnimation> Animations = new Dictionary<string, GameAnimation>() { { "", new GameAnimation() } };
        public List<GameMusic> Music = new List<GameMusic>() { new GameMusic() };
        /// <summary>
        /// Counters and tables below describe the VM memory layout. CompileCode checks that each
        /// non-lookup variable starts at its ExpectedAlignment, and that the final layout matches
        /// VM_Variable_WordsUsed and VM_Variable_RawDataWordsUsed.
        /// </summary>
        internal int VM_Offset;
        internal Dictionary<string, VM_Constant> VM_Constants = new Dictionary<string, VM_Constant>();
        internal Dictionary<string, VM_Variable> VM_Variables = new Dictionary<string, VM_Variable>();
        /// <summary>
        /// Maps one name onto another. VM_Label_Alias is filled by PrecompileCode when a codeblock
        /// duplicates another.
        /// </summary>
        internal Dictionary<string, string> VM_Alias = new Dictionary<string, string>();
        internal List<VM_Command> VM_Commands = new List<VM_Command>();
        internal Dictionary<string, VM_Label> VM_Labels = new Dictionary<string, VM_Label>();
        internal Dictionary<string, string> VM_Label_Alias = new Dictionary<string, string>();
        internal int VM_Variable_WordsUsed;
        internal int VM_Variable_RawDataWordsUsed;

        //*** Codeblocks
        internal Dictionary<string, int> ActorAndEventTags = new Dictionary<string, int>();
        /// <summary>
        /// Stack of open conditional blocks used while codeblock commands are exported.
        /// </summary>
        internal List<IfStackEntry> VM_IfStack = new List<IfStackEntry>();
        /// <summary>
        /// One open conditional: the most recent If command and the divert commands collected while
        /// that conditional is open.
        /// </summary>
        public class IfStackEntry
        {
            public VM_Command_If LastIf = null;
            public List<VM_Command_Divert> Diverts = new List<VM_Command_Divert>();
        }
        internal List<CodeBlockContainer> Codeblocks = new List<CodeBlockContainer>();
        internal HashSet<string> WatchedVariables = new HashSet<string>();
        /// <summary>
        /// Rebuilt from scratch by CompileCode. It ends up holding the variable table, the lookup
        /// tables and then the serialized commands.
        /// </summary>
        internal List<byte> VM_Bytes = new List<byte>();
        /// <summary>
        /// Byte offset where commands begin inside VM_Bytes, equal to the size of the variable and
        /// lookup table section.
        /// </summary>
        internal int PC_Start = 0;
        /// <summary>
        /// Refilled by CompileCode from each command's AddRedirects call, in command order.
        /// </summary>
        internal List<int> VM_Redirects = new List<int>();
        /// <summary>
        /// Per-codeblock compiled sizes. Finished lists them largest first and flags names absent
        /// from UsedReferences.
        /// </summary>
        internal List<Scorpion.Export.Export_Code_SizeInfo> VM_SizeInfo = new List<Scorpion.Export.Export_Code_SizeInfo>();
        internal List<byte> SoundBytes = new List<byte>();

        //*** Image management
        public List<GameImage> Images = new List<GameImage>() { new GameImage() };
        internal Dictionary<string, BigGustave.Png> UniqueMasks = new Dictionary<string, BigGustave.Png>();
        internal Dictionary<string, BigGustave.Png> UniqueFlashes = new Dictionary<string, BigGustave.Png>();
        internal HashSet<string> AssetBundlesUsed = new HashSet<string>();
        internal Dictionary<int, HashSet<string>> PanelVariables = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// The index-0 frame is a terminal frame with an empty animation ID. The constructor
        /// attaches it to the placeholder animation under the empty key.
        /// </summary>
        internal List<Scorpion.Export.GameAnimationFrame> AnimationFrames = new List<Scorpion.Export.GameAnimationFrame>() { new Scorpion.Export.GameAnimationFrame("", 0) { LastFrame = true } };
        internal bool CanUseSlopes = false;
        /// <summary>
        /// Bundle 0 starts as an empty list. GetAssetBundle only pads bundles it creates, so id 0
        /// never receives zero padding.
        /// </summary>
        internal Dictionary<int, List<byte>> AssetBundles = new Dictionary<int, List<byte>>() { { 0, new List<byte>() } };

        //*** header
        internal Scorpion_Project_Header Header_Amiga = new Scorpion_Project_Header();
        internal Scorpion_Project_Header_MD Header_MegaDrive = new Scorpion_Project_Header_MD();
        internal bool AnyPlatformActors = false;
        internal List<byte> MiscBytes = new List<byte>();

        //*** Data management
        internal List<byte> AttackBytes = new List<byte>();
        internal List<byte> SpriteBytes = new List<byte>();
        public string LargestLevel = "NA";
        /// <summary>
        /// Image data keyed by integer. This class declares it but leaves filling and reading to
        /// other code.
        /// </summary>
        public Dictionary<int, Scorpion_ImageData> ImgByteDict = new Dictionary<int, Scorpion_ImageData>();
        public Dictionary<int, int> ImgByteMemoryDict = new Dictionary<int, int>();
        /// <summary>
        /// Set only on Amiga builds, to the ID of the largest mod file seen.
        /// </summary>
        internal string largestMod = null;

        /// <summary>
        /// IDs referenced by compiled code. Finished treats every non-empty ID not found here as
        /// possibly unused.
        /// </summary>
        internal HashSet<string> UsedReferences = new HashSet<string>();
        /// <summary>
        /// Copies of the manager's valid constant, variable and label sets, taken in the
        /// constructor.
        /// </summary>
        internal HashSet<string> ValidConstants;
        internal SortedDictionary<string, string> ValidVariables;
        internal HashSet<string> ValidLabels;
        internal HashSet<string> SaveCodeblocks = new HashSet<string>();
        /// <summary>
        /// IDs of generated codeblocks. The constructor checks this set before adding an actor's
        /// out-of-screen codeblock, so a shared name is generated once.
        /// </summary>
        private HashSet<string> AutoGenCodeblocks = new HashSet<string>();
        /// <summary>
        /// TalkpadRequired and TalkpadLoaded are set during codeblock export. PrecompileCode throws
        /// if a talkpad is required but was never loaded.
        /// </summary>
        internal bool TalkpadRequired = false;
        internal bool TalkpadLoaded = false;
        internal CartridgeBank VirtualMachineCodeblocks;

        internal List<byte> ImageBytes = new List<byte>();
        /// <summary>
        /// Handler label name mapped to a pair: a sequential index from 0 to 127 and the actor name
        /// used in error text. GetCollision assigns the index, and AddProjectHeader banks one
        /// pointer per entry in index order.
        /// </summary>
        internal Dictionary<string, Tuple<int, string>> CustomCollisionHandlers = new Dictionary<string, Tuple<int, string>>();

        /// <summary>
        /// Starts with a zero word added in the constructor, so later data begins at byte offset 2.
        /// It becomes the DB bank in AddProjectHeader.
        /// </summary>
        internal List<byte> DataBucket = new List<byte>();
        /// <summary>
        /// Alignment passed when the VC codeblock bank is added. The other banks here use -1.
        /// </summary>
        internal int Alignment = 2;
        internal bool DebugMode;

        internal HashSet<string> ParallaxVariables = new HashSet<string>();

        /// <summary>
        /// Concatenates the serialized teleport sources in ascending key order, placeholder first.
        /// </summary>
        public byte[] TeleporterBytes()
        {
            List<byte> bytes = new List<byte>();
            foreach (var source in TeleportSources.OrderBy(p => p.Key))
            {
                bytes.AddRange(source.Value.ConvertToBytes());
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Returns 0 when the text does not parse as a constant. A parsed value is truncated toward
        /// zero by the int cast, so 2.9 gives 2.
        /// </summary>
        public static int ParseTag(string v)
        {
            double value;
            if (VM_Constant.TryParse(v, out value, false))
            {
                return (int)value;
            }
            return 0;
        }

        /// <summary>
        /// Creates a missing bundle pre-filled with 16 zero words per bit plane, then returns the
        /// live list, so callers append directly to the stored bundle. For example, 5 bit planes
        /// gives 80 zero words. An existing bundle is returned unchanged whatever bitPlanes is
        /// passed.
        /// </summary>
        public List<byte> GetAssetBundle(int id, int bitPlanes)
        {
            if (AssetBundles.ContainsKey(id) == false)
            {
                AssetBundles[id] = new List<byte>();
                for (int i = 0; i < bitPlanes; ++i)
                {
                    for (int j = 0; j < 16; ++j)
                    {
                        Functions_ByteSerialization.AddWord(AssetBundles[id], 0);
                    }
                }
            }
            return AssetBundles[id];
        }

        /// <summary>
        /// Each control may hold up to 32 commands. A 33rd in either list throws, and control 1 is
        /// checked first.
        /// </summary>
        internal void VerifyCommandCounts(List<ProjectCommand> joyCommands1, List<ProjectCommand> joyCommands2)
        {
            if (joyCommands1.Count > 32) throw new Exception("Too many commands for control 1 (max 32)");
            if (joyCommands2.Count > 32) throw new Exception("Too many commands for control 2 (max 32)");
        }

        /// <summary>
        /// The order here matters. Instance is assigned before constants, panels, maps and actors
        /// are created, so code that reaches the compiler through Instance during those steps finds
        /// this object. Standard-library constants must also be exported before the VM_Constants
        /// lookups by key, which throw KeyNotFoundException for a missing name.
        /// </summary>
        public Compiler_Base(bool debugMode)
        {
            DebugMode = debugMode;
            // Reserves the first word of DataBucket before anything else is appended.
            Functions_ByteSerialization.AddWord(DataBucket, 0);

            // import valid labels
            ValidConstants = new HashSet<string>(Singleton<Manager>.Instance.ValidConstants);
            // Taken as a snapshot from the manager at construction time.
            ValidVariables = Singleton<Manager>.Instance.ValidVariables(false, true, false, false);
            ValidLabels = new HashSet<string>(Singleton<Manager>.Instance.ValidLabels);

            Functions_ByteSerialization.AddWord(MiscBytes, 0);
            // True when at least one actor's data suggests it can ride platforms.
            AnyPlatformActors = Singleton<Manager>.Instance.ActorDictionary.Any(p => p.Value.Data.SuggestedCanRidePlatform);

            Project.PlatformData.Data.FixScreen();

            // project header
            for (int i = 0; i < 4; ++i)
            {
                // Builds each of the four 32-bit entries from four hash bytes taken in reverse
                // order. On a little-endian host, BitConverter then yields the value with the
                // first of the four bytes most significant.
                Header_Amiga.MD5[i] = BitConverter.ToInt32(new byte[] { Singleton<Manager>.Instance.Hash[i * 4 + 3], Singleton<Manager>.Instance.Hash[i * 4 + 2], Singleton<Manager>.Instance.Hash[i * 4 + 1], Singleton<Manager>.Instance.Hash[i * 4] }, 0);
            }

            // prepare output directory
            Directory.CreateDirectory(SaveData.ProjectOutputPath);

            // load project palette
            ProjectPalette = new List<Color>();
            // Fills ProjectPalette from the project palette file. Every default-palette import
            // below depends on this having run.
            Functions_Drawing.LoadPalette(ProjectPalette, ProjectManager.ProjectPalettePath);

            // create log
            Log = new StringBuilder();
            Log.AppendLine("Compiled on " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
            Log.AppendLine("Version string: " + Singleton<Manager>.Instance.Version);
            Log.AppendLine("");

            // Cartridge and DebugDatabase exist before Instance is published, so all later imports
            // can add banks and debug entries.
            Cartridge = new Cartridge();
            DebugDatabase = new DebugDatabase();
            // From here IsCompiling is true and the Instance_* accessors resolve to this object.
            // Finished sets Instance back to null.
            Instance = this;

            // Registers a variable under the name "core".
            VM_Variables["core"] = new VM_Variable();
            // Links the placeholder frame into the placeholder animation.
            Animations[""].Frames.Add(AnimationFrames[0]);

            #region Core macros / default values
            // Compares the enum values as ints. An equal logic and output speed passes; only a
            // larger logic speed is rejected.
            if ((int)Project.LogicSpeed > (int)Project.OutputSpeed)
            {
                throw new SimpleException("Logic speed cannot be larger than target speed - 25HZ is the recommended logic speed for projects that require 25HZ and 50HZ target speeds");
            }

            // Defines a constant for every CoreTypes member, with its enum value. The constructed
            // object is not stored here, so only the constructor's own effects remain.
            foreach (CoreTypes type in Enum.GetValues(typeof(CoreTypes))) new VM_Constant(type.ToString(), (int)type, "Core enums");

            // Tags are numbered from 1 in the order the manager yields them, so the third tag gets
            // 3. The same number is passed twice to the constructor.
            int tagCounter = 1;
            foreach (string keyValue in Singleton<Manager>.Instance.ActorAndEventTags())
            {
                new VM_Constant(keyValue, tagCounter, "Actor tag", tagCounter);
                ++tagCounter;
            }

            // Standard-library codeblocks are added first, in CompileOrder. Their constants and
            // variables are exported here because the VM_Constants lookups just below need them.
            foreach (CodeBlockContainer container in Singleton<Manager>.Instance.CodeBlockDictionary.Values.Where(p => p.IsStandardLibrary).OrderBy(p => p.CompileOrder))
            {
                Codeblocks.Add(container);
                Export_Code.ExportConstants(container, DebugDatabase);
                Export_Code.ExportVariables(container, DebugDatabase);
            }

            VM_Constants["logic_speed"].Value = (int)Project.LogicSpeed;
            VM_Constants["target_speed"].Value = (int)Project.OutputSpeed;
            VM_Constants["speed_adjust"].Value = ProjectContainer.SpeedAdjust;
            VM_Constants["frame_adjust"].Value = ProjectContainer.FrameAdjust;

            // Amiga builds use 1. Other platforms get 2 for MDSDRV and 3 for XGM; any other
            // driver, including Pico and Neo Geo builds, keeps the value the standard library gave
            // the constant.
            if (Compiler == Compilers.amiga) VM_Constants["audiodriver"].Value = 1;
            else
            {
                if (ProjectContainer.Suggested_MDSoundDriver == MDSoundDrivers.MDSDRV) VM_Constants["audiodriver"].Value = 2;
                else if (ProjectContainer.Suggested_MDSoundDriver == MDSoundDrivers.XGM) VM_Constants["audiodriver"].Value = 3;
            }
            #endregion

            #region Splashscreen
            // splashscreen
            Png copperPng = null;
            // Only Amiga builds load the copper PNG. On other platforms copperPng stays null and
            // is passed as null to the panel import.
            if (Compiler == Compilers.amiga)
            {
                using (var str = new MemoryStream(Singleton<ResourceManager>.Instance.splashScreenCopper.bytes))
                {
                    copperPng = BigGustave.PngOpener.Open(str);
                }
            }
            // Chooses the platform's splash screen set. Any compiler not listed, Amiga included,
            // falls back to the Amiga set.
            SplashScreenGroup group;
            switch (Compiler)
            {
                case Compilers.megadrive:
                    group = Singleton<ResourceManager>.Instance.splashScreensMegaDrive;
                    break;
                case Compilers.neogeo:
                    group = Singleton<ResourceManager>.Instance.splashScreensNeoGeo;
                    break;
                default:
                    group = Singleton<ResourceManager>.Instance.splashScreensAmiga;
                    break;
            }

            // Only the ultimate version sets this, so only it can replace the built-in splash
            // screen with a project panel.
            bool overridePanel = false;

            TextAsset ssbytes;
            switch (ResourceManager.GetVersion())
            {
                case ResourceManager.Version.supporter:
                    ssbytes = group.Supporter;
                    break;
                case ResourceManager.Version.gold:
                    ssbytes = group.Gold;
                    break;
                case ResourceManager.Version.ultimate:
                    overridePanel = true;
                    ssbytes = group.Ultimate;
                    break;
                default:
                    ssbytes = group.Free;
                    break;
            }

            // A user splash screen needs both the ultimate version and a non-blank project
            // setting. The panel is looked up by that name directly, so an unknown name throws,
            // and it is imported with forced crunching under the engine's fixed splash ID.
            if (overridePanel && !string.IsNullOrWhiteSpace(Project.SplashScreen))
            {
                //user defined splash screen
                ProcessPanel(Compiler, Singleton<Manager>.Instance.PanelDictionary[Project.SplashScreen], "scorpion_eng_splashscreen", true);
            }
            else
            {
                // The built-in splash panel is deserialized from bundled text and paired with the
                // version's image bytes.
                var container = new PanelContainer() { Data = Functions.Deserialize<Scorpion.Entities.Panel>(Singleton<ResourceManager>.Instance.splashScreenText.text) };
                GamePanel<Compiler_Base>.Import(this, "scorpion_eng_splashscreen", container, ssbytes.bytes, copperPng, true, ProjectPalette, DebugDatabase);
            }

            // import panels / images / sprites
            foreach (var panel in Singleton<Manager>.Instance.PanelDictionary.Values)
            {
                // Every project panel goes through ProcessPanel under its own ID, unforced. Panels
                // meant for another platform are skipped there.
                ProcessPanel(Compiler, panel, panel.ID, false);
            }
            #endregion

            #region Maps / images / sprite sheets

            // In test mode only the tested level is imported, plus maps flagged AlwaysInclude.
            // Every other map still gets a constant set to -1, so code that names it keeps
            // resolving.
            if (Project.IsTestMode)
            {
                // test run single level
                var map = Singleton<Manager>.Instance.MapDictionary[Project.TestLevel];
                GameMap<Compiler_Base>.Import(this, map.ID, map, map.OverridePalette(ProjectPalette), DebugDatabase);

                // Test builds mark istestinglevel as -1 and report a single level. Normal builds
                // below use 0 and the full map count.
                VM_Constants["istestinglevel"].Value = -1;
                VM_Constants["lastlevel"].Value = 1;

                foreach (var container in Singleton<Manager>.Instance.MapDictionary.Values)
                {
                    if (container != map)
                    {
                        if (container.AlwaysInclude) GameMap<Compiler_Base>.Import(this, container.ID, container, container.OverridePalette(ProjectPalette), DebugDatabase);
                        else new VM_Constant(container.ID, -1, "Excluded map");
                    }
                }
            }
            else
            {
                foreach (var container in Singleton<Manager>.Instance.MapDictionary.Values)
                {
                    GameMap<Compiler_Base>.Import(this, container.ID, container, container.OverridePalette(ProjectPalette), DebugDatabase);
                }

                VM_Constants["istestinglevel"].Value = 0;
                VM_Constants["lastlevel"].Value = Singleton<Manager>.Instance.MapDictionary.Count;
            }

            // Read before the asset-bundle imports below, so the count is the dictionary's size at
            // this point, including its empty-key placeholder.
            Header_Amiga.MapCount = (ushort)MapsAndAssetBundles.Count;

            // import asset bundles
            foreach (var container in Singleton<Manager>.Instance.AssetBundleDictionary.Values)
            {
                // Asset bundles are imported through the map importer with a null container.
                // CheckAssetBundle skips its parent-link check for them.
                GameMap<Compiler_Base>.Import(this, container.ID, null, container.OverridePalette(ProjectPalette), DebugDatabase);
            }

            // Here we get all animations and their frames setup properly to be exported
            GraphicModes mode = Project.GFXMode;
            foreach (var animationContainerMaster in Singleton<Manager>.Instance.AnimationStripDictionary.Values)
            {
                foreach (var animationContainer in animationContainerMaster.SubContainers())
                {
                    GameAnimation gAnimation = new GameAnimation(animationContainer, DebugDatabase);

                    // Frames default to asset 0 and the project palette. A linked asset bundle
                    // replaces both with that bundle's numeric ID and its custom palette.
                    int mapAssetId = 0;
                    List<Color> assetBundlePal = ProjectPalette;
                    if (CheckAssetBundle(animationContainer.ID, gAnimation.Container.LinkedMap))
                    {
                        mapAssetId = MapsAndAssetBundles[gAnimation.Container.LinkedMap].NumericID;
                        assetBundlePal = MapsAndAssetBundles[gAnimation.Container.LinkedMap].CustomPalette;
                    }

                    for (int i = 0; i < animationContainer.FrameCount; ++i)
                    {
                        var frameContainer = animationContainer.GetFrame(i);
                        var eventContainer = animationContainer.GetEventContainer(i);

                        // Each frame's image is imported with the palette and asset ID chosen
                        // above and referenced by the returned index.
                        int imageIndex = GameImage.Import(assetBundlePal, mapAssetId, frameContainer, animationContainer, mode);

                        string onFrame = animationContainer.GetTriggerCodeblockName(i);

                        // Hurt boxes are only the frame events of type HurtBox. OnFrame names the
                        // frame's trigger codeblock.
                        var animationFrame = new Scorpion.Export.GameAnimationFrame(animationContainer.ID, i) { Image = imageIndex, Delay = frameContainer.FixedDuration(), OnFrame = onFrame, HurtBoxes = eventContainer.Events.Where(p => p.FrameEventType == FrameEventType.HurtBox).ToList() };
                        // When the frame needs a generated codeblock, it is created under the same
                        // name stored in OnFrame, so the frame's trigger resolves to it.
                        if (animationContainer.RequiresAutogenCodeblock(i))
                        {
                            AddAutogenCodeblock(onFrame, CodeBlock.GenerateFrameEventCodeblock(animationContainer, i, frameContainer));
                        }
                        gAnimation.Frames.Add(animationFrame);
                    }
                }
            }
            #endregion

            #region read remaining assets / actors
            foreach (var container in Singleton<Manager>.Instance.ActorDictionary.Values)
            {
                // The new object is discarded here. Any registration happens in the GameActor
                // constructor.
                new GameActor(container.ID, container, DebugDatabase); // self reference

                string autoName = container.GenerateOutOfScreenCodeblockName;
                // Skips blank names and names already generated, so actors sharing an
                // out-of-screen codeblock name produce it once.
                if (autoName != null && !AutoGenCodeblocks.Contains(autoName))
                {
                    AddAutogenCodeblock(autoName, CodeBlock.GenerateOutOfScreenCodeblock(container));
                }
            }

            // Skips actors whose NumericID is 0. Unlike the out-of-screen codeblock, the attack
            // codeblock name is not checked against AutoGenCodeblocks.
            foreach (GameActor gActor in Actors.Values.Where(p => p.NumericID != 0))
            {
                // generate attack codeblock
                string autoName = gActor.Container.GenerateAttackCodeblockName;
                if (autoName != null)
                {
                    AddAutogenCodeblock(autoName, CodeBlock.GenerateAttackCodeblock(gActor.Container));
                }
            }

            foreach(var map in Singleton<Manager>.Instance.MapDictionary.Values)
            {
                foreach (var obj in map.Data.events)
                {
                    // Only events with a non-blank teleport name become sources, placed at the
                    // event rectangle's centre. For x 32 and width 16, the source x is 40; a
                    // fractional centre is truncated by the int cast.
                    if (obj.IsEvent && string.IsNullOrWhiteSpace(obj.TeleportName) == false)
                    {
                        new GameTeleportSource(map.ID, obj.TeleportName, (int)(obj.x + (obj.width / 2)), (int)(obj.y + (obj.height / 2)));
                    }
                }
            }

            #endregion

            #region Audio

            if (Compiler == Compilers.megadrive)
            {
                switch (ProjectContainer.Suggested_MDSoundDriver)
                {
                    case MDSoundDrivers.MDSDRV:
                        // MDSDRV must have the same group order, otherwise they'll interfere with each other - it's designed to work with a MML per channel, which really is for advanced users,
                        // it's recommended to compile a single MML file per SFX and add it to the same folder, that way it'll work with MDSDRV
                        SortedDictionary<string, List<MMLContainer>> MMLByGroup = new SortedDictionary<string, List<MMLContainer>>();
                        // Groups MML files by their Group value. The SortedDictionary then hands
                        // the groups out sorted by name, so sound numbering follows group order.
                        foreach (var mml in Singleton<Manager>.Instance.MMLDictionary.Values)
                        {
                            string mmlGroup = mml.Group;
                            if (!MMLByGroup.ContainsKey(mmlGroup)) MMLByGroup[mmlGroup] = new List<MMLContainer>();
                            MMLByGroup[mmlGroup].Add(mml);
                        }

                        foreach (var grp in MMLByGroup.Values)
                        {
                            foreach (MMLContainer container in grp)
                            {
                                // MML sounds take no audio clip, asset 0 and no music flag.
                                new GameSound(container.ID, container.FilePath, null, container.MetaData.RepeatDelay, 0, container.MetaData.SuggestedChannel, container.MetaData.SuggestedPriority, false, DebugDatabase);
                            }
                        }
                        break;
                    // XGM music is read from every xgc file. Sounds still go through the sound
                    // dictionary with their audio clip.
                    case MDSoundDrivers.XGM:
                        // XGM can only support music - SFX + music are handled by the Genesis VM, this is because XGM does not allow SFX to be played back on ALL channels while music is playing,
                        // something Scorpion supports explicitly, so that sound effects can take priority over music, while music fills up the background (PCM 1-4 / FM 1-7)
                        foreach (var xgm in Functions.GetAllFiles("xgc"))
                        {
                            new GameMusic(Functions.ContainerID(xgm), xgm, DebugDatabase);
                        }
                        foreach (ISoundContainer container in Singleton<Manager>.Instance.SoundDictionary.Values)
                        {
                            new GameSound(container.ID, container.FilePath, container.ToClip(0), container.MetaData().RepeatDelay, 0, container.MetaData().SuggestedChannel, container.MetaData().SuggestedPriority, false, DebugDatabase);
                        }
                        break;
                    case MDSoundDrivers.Pico:
                        // Pico does not support music at this time
                        foreach (ISoundContainer container in Singleton<Manager>.Instance.SoundDictionary.Values)
                        {
                            new GameSound(container.ID, container.FilePath, container.ToClip(0), container.MetaData().RepeatDelay, 0, container.MetaData().SuggestedChannel, container.MetaData().SuggestedPriority, false, DebugDatabase);
                        }
                        break;
                }
            }
            else
            { 
                // Starts at 1 and is incremented before use, so the first CD track constant is 2.
                // Three music containers would get 2, 3 and 4.
                ushort musicIndex = 1;
                foreach (ISoundContainer container in Singleton<Manager>.Instance.SoundDictionary.Values)
                {
                    // Music becomes a CD track constant unless the ADPCMB setting is on. With
                    // ADPCMB on, music goes through GameSound with IsMusic passed as true.
                    if (container.MetaData().IsMusic && !ProjectContainer.ADPCMB)
                    {
                        ++musicIndex;
                        new VM_Constant(container.ID, musicIndex, "CD Music");
                    }
                    else
                    {
                        int assetId = 0;
                        // A linked asset bundle gives the sound that bundle's numeric ID;
                        // otherwise the sound uses asset 0.
                        if (CheckAssetBundle(container.ID, container.MetaData().LinkedMap))
                        {
                            assetId = MapsAndAssetBundles[container.MetaData().LinkedMap].NumericID;
                        }
                        new GameSound(container.ID, container.FilePath, container.ToClip(0), container.MetaData().RepeatDelay, assetId, container.MetaData().SuggestedChannel, container.MetaData().SuggestedPriority, container.MetaData().IsMusic, DebugDatabase);
                    }
                }

                if (Compiler == Compilers.amiga)
                {
                    foreach (string modFile in Functions.GetAllFiles("mod"))
                    {
                        new GameMusic(Functions.ContainerID(modFile), modFile, DebugDatabase);

                        // Tracks the largest mod file by byte length. AccountedForMusicMemory and
                        // largestMod are replaced only by a strictly larger file, so on a tie the
                        // first file seen wins.
                        int mfSize = (int)(new FileInfo(modFile).Length);
                        if (mfSize > Instance_Amiga.AccountedForMusicMemory)
                        {
                            largestMod = Functions.ContainerID(modFile);
                            Instance_Amiga.AccountedForMusicMemory = mfSize;
                        }
                    }
                }
            }

            // Mega Drive music banks are never crunched. Other platforms use the project's crunch
            // mode.
            AddMusicToCartridge((Compiler == Compilers.megadrive) ? CrunchMode.NoCrunch : Project.CrunchMode);
            #endregion

            // import blocks
            foreach (var container in Singleton<Manager>.Instance.BlockDictionary.Values)
            {
                int assetId = 0;
                List<Color> assetBundlePal = ProjectPalette;
                // Same asset-bundle choice as for animation frames: a linked bundle supplies the
                // asset ID and its custom palette.
                if (CheckAssetBundle(container.ID, container.Data.LinkedMap))
                {
                    assetId = MapsAndAssetBundles[container.Data.LinkedMap].NumericID;
                    assetBundlePal = MapsAndAssetBundles[container.Data.LinkedMap].CustomPalette;
                }

                // Numeric IDs up to 255 are accepted. The import that returns 256 throws, after
                // that block has already been imported.
                if (GameBlock.Import(container.ID, container, Project.GFXMode, assetBundlePal, assetId, DebugDatabase).NumericID > 255)
                {
                    throw new Exception("Too many blocks in this project - 255 is the maximum");
                }

                // Player and projectile collisions each get a generated codeblock only when the
                // override or divert requires one.
                GenerateBlockCollisionCodeblock(container.Data.PlayerCollisionOverride, container.Data.Divert_PlayerCollision, container.PlayerCollisionCodeblock);
                GenerateBlockCollisionCodeblock(container.Data.ProjectileCollisionOverride, container.Data.Divert_ProjectileCollision, container.ActorCollisionCodeblock);
            }

            #region header generation
            // The same header object is assigned to both headers. This replaces any earlier Base,
            // including CDMusic values set through the property.
            Header_Amiga.Base = Header_MegaDrive.Base = GenerateHeaderBase();
            #endregion
        }

        /// <summary>
        /// Also sets the xres constant as a side effect, so the VM sees the same screen width as
        /// the header.
        /// </summary>
        private Scorpion_Project_Header_Shared GenerateHeaderBase()
        {
            VM_Constants["xres"].Value = Project.PlatformData.Width;

            Scorpion_Project_Header_Shared header = new Scorpion_Project_Header_Shared
            {
                MaxActors = (ushort)ProjectContainer.MaxActiveActors,
                MaxDormantActors = (ushort)ProjectContainer.MaxDormantActors,
                XRes = (ushort)Project.PlatformData.Width,

                XFillSize = ProjectContainer.XFillSize,
                YFillSize = ProjectContainer.YFillSize,
            };

            // One entry per whole degree, 0 to 359, with each degree converted to radians before
            // Sin and Cos are taken.
            for (int i = 0; i < 360; ++i)
            {
                header.SinTable[i] = Mathf.Sin(Mathf.Deg2Rad * i);
                header.CosTable[i] = Mathf.Cos(Mathf.Deg2Rad * i);
            }

            // Splits the 360 degrees into eight 45-degree sectors centred on each look direction,
            // starting with up at 0 degrees and going clockwise.
            for (int i = 0; i < 8; ++i)
            {
                LookDirs value;
                switch (i)
                {
                    case (0):
                        value = LookDirs.up;
                        break;
                    case (1):
                        value = LookDirs.upright;
                        break;
                    case (2):
                        value = LookDirs.right;
                        break;
                    case (3):
                        value = LookDirs.downright;
                        break;
                    case (4):
                        value = LookDirs.down;
                        break;
                    case (5):
                        value = LookDirs.downleft;
                        break;
                    case (6):
                        value = LookDirs.left;
                        break;
                    default:
                        value = LookDirs.upleft;
                        break;
                }

                for (int j = 0; j < 45; ++j)
                {
                    // The -22 shift centres each sector on its direction, with negative offsets
                    // wrapped to the top. Up covers 338–359 and 0–22; upright starts at 23. The
                    // last sector, i = 7, ends at 7*45+44-22 = 337, so all 360 entries are written
                    // exactly once.
                    int offset = i * 45 + j - 22;
                    if (offset < 0) offset += 360;
                    header.RotationToLookDir[offset] = (byte)value;
                }
            }

            return header;
        }

        /// <summary>
        /// Adds a generated collision codeblock under autoGenName only when the block's settings
        /// require one.
        /// </summary>
        private void GenerateBlockCollisionCodeblock(Scorpion.Entities.BlockCollisionOverRide collisionOverride, string collisionEvent, string autoGenName)
        {
            if (BlockContainer.RequiresAutogenCodeblock(collisionOverride, collisionEvent))
            {
                AddAutogenCodeblock(autoGenName, CodeBlock.GenerateBlockCollisionCodeblock(collisionOverride, collisionEvent));
            }
        }

        /// <summary>
        /// Records the ID so later duplicate checks see it. The container is appended after
        /// whatever codeblocks are already in the list, and PrecompileCode later sanity-checks and
        /// exports it with the rest.
        /// </summary>
        private void AddAutogenCodeblock(string id, Scorpion.Entities.CodeBlock codeblock)
        {
            AutoGenCodeblocks.Add(id);
            var container = new CodeBlockContainer() { OverrideID = id, Data = codeblock };
            Codeblocks.Add(container);
        }

        /// <summary>
        /// Returns true only when the asset is linked to a known entry that is not itself linked to
        /// a parent. A blank link returns false. An unknown link returns false in test mode, where
        /// maps may have been left out, and throws otherwise.
        /// </summary>
        internal bool CheckAssetBundle(string assetId, string linkedMap)
        {
            if (string.IsNullOrWhiteSpace(linkedMap)) return false;

            if (MapsAndAssetBundles.ContainsKey(linkedMap) == false)
            {
                // unlikely but not impossible, say for instance a copper rainbow is linked to a map that isn't included in asset bundle
                if (Project.IsTestMode) return false; // but fine in test mode

                throw new SimpleException("Invalid linked asset bundle " + linkedMap + " for " + assetId);
            }

            // Asset bundles carry a null container and skip the parent check. A map that already
            // has a parent cannot host linked assets.
            var map = MapsAndAssetBundles[linkedMap].Container;
            if (map != null)
            {
                string linked = map.Parent;
                if (string.IsNullOrWhiteSpace(linked) == false)
                {
                    throw new SimpleException(assetId + " cannot be linked to " + linkedMap + " because that map is already linked to " + linked);
                }
            }

            return true;
        }

        private void ProcessPanel(Compilers compiler, PanelContainer container, string ID, bool forceCrunch)
        {

            // Mega Drive panels are skipped on other platforms, and Amiga backgrounds are skipped
            // on non-Amiga builds.
            if (Scorpion.Entities.EnumFunction.IsMDPanel(container.Data.PanelSlot) && compiler != Compilers.megadrive) return; // next
            if (Functions.IsAmigaBackground(container.Data.PanelSlot) && compiler != Compilers.amiga) return; // next

            // require panel image exists
            if (File.Exists(container.ImagePath) == false)
            {
                throw new SimpleException(string.Format("Image {0} connected to panel {1} is missing", container.ImagePath, container.ID));
            }

            // The whole image file is read into memory. Amiga builds also pass the panel's copper
            // PNG; other platforms pass null.
            var imgBytes = File.ReadAllBytes(container.ImagePath);

            // verify panel has its images set up
            Png copperPng = null;
            if (compiler == Compilers.amiga)
            {
                copperPng = container.CopperPng();
            }
            GamePanel<Compiler_Base>.Import(this, ID, container, imgBytes, copperPng, forceCrunch, ProjectPalette, DebugDatabase);
        }

        /// <summary>
        /// Needs the constructor to have registered the frame_wait variable and the standard
        /// library codeblocks. Lower output speeds of 30 Hz and 25 Hz wait 2 frames; all others
        /// wait 1.
        /// </summary>
        public void PrecompileCode(Compilers compiler)
        {
            // frame wait is not exposed to the end user yet, needed to calculate the actual framewait to use and has to be set pre-compile
            if (Project.OutputSpeed == SpeedModes.NTSC_30HZ || Project.OutputSpeed == SpeedModes.PAL_25HZ) VM_Variables["frame_wait"].Values[0] = 2;
            else VM_Variables["frame_wait"].Values[0] = 1;


            // The control mode is the highest of Joys_1, each actor's suggestion and any map event
            // "controller" property. The comparison is made on enum int values.
            ControlModes suggestedControlMode = ControlModes.Joys_1;
            foreach (var a in Singleton<Manager>.Instance.ActorDictionary.Values)
            {
                ControlModes suggestedControlActor = a.GetSuggestedControlMode();
                if ((int)suggestedControlActor > (int)suggestedControlMode) suggestedControlMode = suggestedControlActor;
            }

            // loop through events to check for controller metaproperty
            foreach (var c in Singleton<Manager>.Instance.MapDictionary.Values)
            {
                foreach (var o in c.Data.events)
                {
                    foreach (var p in o.properties)
                    {
                        // The property name is compared after trimming and lowercasing. The value
                        // is converted with ToInt and cast straight to ControlModes when it
                        // exceeds the current mode.
                        if (Functions.TrimToLowerInvariant(p.name) == "controller" && Functions.ToInt(p.value) > (int)suggestedControlMode) suggestedControlMode = (ControlModes)Functions.ToInt(p.value);
                    }
                }
            }

            // create project entry point
            Export_Code.AppendControlMode("project", 0, suggestedControlMode, DebugMode, DebugDatabase);
            // The "project" entry sets control mode, waits the splash frames, calls pre_startup
            // and then jumps to the startup codeblock. These are appended before the checks below,
            // so an invalid startup codeblock throws after they were added.
            Export_Code.AppendWait("project", 0, ProjectContainer.SplashScreenFrames.ToString(), false, DebugDatabase);

            Export_Code.AppendGosub("project", 0, "pre_startup", DebugDatabase);
            Export_Code.AppendGoto("project", 0, Project.StartupCodeBlock, DebugDatabase);

            // pre load codeblocks structure and ensure that they exist
            if (Singleton<Manager>.Instance.CodeBlockDictionary.ContainsKey(Project.StartupCodeBlock.ToLowerInvariant()) == false)
            {
                throw new SimpleException("Unknown startup codeblock " + Project.StartupCodeBlock + ". Was it deleted?");
            }

            // Codeblock keys are lowercase, so the startup name is lowercased for both lookups.
            if(Singleton<Manager>.Instance.CodeBlockDictionary[Project.StartupCodeBlock.ToLowerInvariant()].Data.Commands.Count == 0)
            {
                throw new SimpleException("Startup codeblock has no commands. You'll need to add at least a command for loading a level or a panel to the startup codeblock for the project to do anything.");
            }

            // User codeblocks follow the standard library and generated ones in the list. Their
            // constants and variables are exported before any code, and they may add entries to
            // SaveCodeblocks.
            foreach (var c in Singleton<Manager>.Instance.CodeBlockDictionary.Values.Where(p => p.IsStandardLibrary == false))
            {
                Codeblocks.Add(c);
                Export_Code.ExportConstants(c, DebugDatabase);
                Export_Code.ExportVariables(c, DebugDatabase);
                c.AddSaveCodeblocks(SaveCodeblocks);
            }

            // run a sanity check on codeblocks but don't compile yet - may add functions later
            foreach (var cb in Codeblocks)
            {
                // Every codeblock is checked, whether standard, generated or user.
                cb.SanityCheck();
            }

            // export codeblocks
            var visitedCodeblocks = new HashSet<string>();
            var uniqueCodeblocks = new Dictionary<string, CodeBlockContainer>();
            foreach (var codeblock in Codeblocks)
            {

                // duplicate codeblock detection
                var commands = Functions.JSONClone<List<CodeBlockCommand>>(codeblock.Data.Commands);
                commands.RemoveAll(p => p.Category == CodeBlockCommand.Categories.Variable);

                string key = JsonConvert.SerializeObject(commands);
                if (commands.Count > 0) key += codeblock.FolderPath;

                if (uniqueCodeblocks.ContainsKey(key))
                {
                    // A later duplicate is not exported. Its ID becomes a label alias of the first
                    // codeblock seen with the same key.
                    VM_Label_Alias[codeblock.ID] = uniqueCodeblocks[key].ID;
                    continue;
                }

                uniqueCodeblocks[key] = codeblock;
            }

            // Only unique codeblocks are exported. They share one visited set, and the whole list
            // is passed along for lookups.
            foreach (var identifiedCodeblock in uniqueCodeblocks.Values) Export_Code.Export(identifiedCodeblock, Codeblocks, true, identifiedCodeblock.ID, visitedCodeblocks, DebugDatabase);
            // The talkpad flags are only known after export, so this check has to come last.
            if (TalkpadRequired && !TalkpadLoaded) throw new SimpleException("Scorpion now requires a talkpad to be loaded through codeblocks in order to use the say command. Consider adding a Display->Talkpad command to the startup codeblock.");
        }

        /// <summary>
        /// The layout is a word with the variable word count, then the non-lookup variables in
        /// MemoryOffset order, then a long with the lookup-table byte size, then the lookup tables,
        /// then the commands.
        /// </summary>
        public void CompileCode(CrunchMode crunchMode = CrunchMode.NoCrunch)
        {
            // create variable table
            VM_Bytes = new List<byte>();
            Functions_ByteSerialization.AddWord(VM_Bytes, VM_Variable_WordsUsed);

            foreach (VM_Variable v in VM_Variables.Values.Where(p => p.IsLookupTable == false && p.IsHardwareRegister == false).OrderBy(p => p.MemoryOffset))
            {
                // The 2-byte count word is subtracted, so each variable must start exactly at its
                // ExpectedAlignment byte offset within the table.
                if (VM_Bytes.Count - 2 != v.ExpectedAlignment) throw new SimpleException("Alignment error");
                v.Export(VM_Bytes);
            }

            // At most 4032 bytes, counting the leading count word, are allowed before the
            // lookup-table size is written.
            if (VM_Bytes.Count > 4032) throw new SimpleException("Too many variables - array sizes too big?");
            Functions_ByteSerialization.AddLong(VM_Bytes, VM_Variable_RawDataWordsUsed * 2);

            // lookup tables are stored after the variable table
            foreach (var v in VM_Variables.Values.Where(p => p.IsLookupTable == true && p.IsHardwareRegister == false).OrderBy(p => p.MemoryOffset))
            {
                v.Export(VM_Bytes);
            }

            PC_Start = VM_Bytes.Count();
            // The section before the commands must total WordsUsed*2 + 2 + RawDataWordsUsed*2 + 4
            // bytes. With 10 variable words and 5 raw words that is 20+2+10+4 = 36, so the lookup
            // tables must export exactly 10 bytes.
            if (PC_Start != VM_Variable_WordsUsed * 2 + 2 + (VM_Variable_RawDataWordsUsed * 2) + 4) throw new SimpleException("Final Alignment error");

            // serialise the VM commands
            VM_Redirects = new List<int>();

            List<byte> VM_Bytes_CommandPart = new List<byte>();

            // Commands are serialized in list order into a separate list, and each command's
            // redirects are collected alongside.
            foreach (VM_Command command in VM_Commands)
            {
                command.Serialize(VM_Bytes_CommandPart);
                command.AddRedirects(VM_Redirects);
            }

            VM_Bytes.AddRange(VM_Bytes_CommandPart);
            // The full byte image becomes the "VC" bank with the configured alignment. The
            // returned bank is kept in VirtualMachineCodeblocks.
            VirtualMachineCodeblocks = Cartridge.AddBank("VC", 0, VM_Bytes.ToArray(), crunchMode, "Project virtual machine (codeblocks)", Alignment);
        }

        /// <summary>
        /// Writes the memory report and the lists of possibly unused assets, writes both log files,
        /// then clears Instance so IsCompiling becomes false.
        /// </summary>
        internal void Finished()
        {
            Log.AppendLine("");
            Log.AppendLine("=== Accounted Memory Usage ===");
            Log.AppendLine("(Note that this isn't a full account of memory usage, just the memory we can account for)");

            LogMemoryUsage();

            bool madeHeader = false;

            // Each category gets its header only before its first unused entry, so empty
            // categories print nothing. Blank IDs, such as the placeholders, are never listed.
            foreach(GameAnimation animation in Animations.Values)
            {
                if(string.IsNullOrWhiteSpace(animation.ID) == false && UsedReferences.Contains(animation.ID) == false)
                {
                    if (!madeHeader)
                    {
                        Log.AppendLine("");
                        Log.AppendLine("=== Possibly unused animations ===");
                        madeHeader = true;
                    }
                    Log.AppendLine(animation.ID);
                }
            }

            madeHeader = false;
            foreach (GameBlock block in Blocks.Values)
            {
                if (string.IsNullOrWhiteSpace(block.ID) == false && UsedReferences.Contains(block.ID) == false)
                {
                    if (!madeHeader)
                    {
                        Log.AppendLine("");
                        Log.AppendLine("=== Possibly unused blocks ===");
                        madeHeader = true;
                    }
                    Log.AppendLine(block.ID);
                }
            }

            madeHeader = false;
            foreach (GameActor actor in Actors.Values)
            {
                if (string.IsNullOrWhiteSpace(actor.ID) == false && UsedReferences.Contains(actor.ID) == false)
                {
                    if (!madeHeader)
                    {
                        Log.AppendLine("");
                        Log.AppendLine("=== Possibly unused Actors ===");
                        madeHeader = true;
                    }
                    Log.AppendLine(actor.ID);
                }
            }

            madeHeader = false;
            foreach (GameSound sound in Sound)
            {
                if (string.IsNullOrWhiteSpace(sound.ID) == false && UsedReferences.Contains(sound.ID) == false)
                {
                    if (!madeHeader)
                    {
                        Log.AppendLine("");
                        Log.AppendLine("=== Possibly unused sound effects ===");
                        madeHeader = true;
                    }
                    Log.AppendLine(sound.ID);
                }
            }

            Log.AppendLine("");
            Log.AppendLine("=== Codeblocks by compiled size ===");
            foreach (var size in VM_SizeInfo.OrderByDescending(p=>p.Size))
            {
                string text = size.Name + ": " + size.Size;
                if (!UsedReferences.Contains(size.Name)) text += " (Unused?)";
                Log.AppendLine(text);
            }

            // The debug database is written as indented JSON and the build log as plain text,
            // overwriting both files.
            File.WriteAllText(SaveData.DebugLogPath, JsonConvert.SerializeObject(this.DebugDatabase, Formatting.Indented));
            File.WriteAllText(SaveData.BuildLogPath, Log.ToString());

            Instance = null;
        }

        /// <summary>
        /// Adds active and dormant actor memory to the running total. For 20 active actors the
        /// active part is 20*136 + 21*8 + 20*14 = 2720+168+280 = 3168 bytes.
        /// </summary>
        internal void AccountForActorMemory(ref int AccountedMemoryOther)
        {
            int mActiveActors = ProjectContainer.MaxActiveActors * 136; // gActor_TotalActiveActorStructSize
            mActiveActors += ((ProjectContainer.MaxActiveActors + 1) * 8); // long * maxactors+1
            mActiveActors += (ProjectContainer.MaxActiveActors * 14); // word*MaxActors + word (MaxActors+1) + (word*Maxactors) + (word*MaxActors) [Approximated]
            AccountForMemory("memory reserved for active actors on screen (" + ProjectContainer.MaxActiveActors + ")", mActiveActors, ref AccountedMemoryOther);

            int mDormantActors = ProjectContainer.MaxDormantActors * 36; // gMap_TotalDormantActorStructSize
            AccountForMemory("memory reserved for dormant actors in map (" + ProjectContainer.MaxDormantActors + ")", mDormantActors, ref AccountedMemoryOther);
        }

        /// <summary>
        /// Logs one "reason: value" line and adds the value to the caller's total through the ref
        /// parameter.
        /// </summary>
        internal void AccountForMemory(string reason, int value, ref int total)
        {
            Log.AppendLine(reason + ": " + value);
            total += value;
        }

        /// <summary>
        /// Music entries whose GetBytes returns null are skipped, including the placeholder if it
        /// has no data. Each remaining entry becomes an "MC" bank numbered by its NumericID.
        /// </summary>
        private void AddMusicToCartridge(CrunchMode crunchMode)
        {
            foreach (GameMusic g in Music)
            {
                var bytes = g.GetBytes();
                if (bytes == null) continue;
                Cartridge.AddBank("MC", g.NumericID, bytes, crunchMode, "Music file " + g.ID, -1);
            }
        }

        /// <summary>
        /// Overwrites bytes in place starting at the given address, using the order AddLong writes
        /// them. Addresses beyond the list end throw ArgumentOutOfRangeException from the indexer.
        /// </summary>
        public static void PatchRom_L(List<byte> megaDriveRom, int longValue, int megaDriveAddress)
        {
            List<byte> w = new List<byte>();
            Functions_ByteSerialization.AddLong(w, longValue);
            for (int i = 0; i < w.Count; ++i)
            {
                megaDriveRom[megaDriveAddress + i] = w[i];
            }
        }

        public static void PatchRom_B(List<byte> megaDriveRom, int bytevalue, int megaDriveAddress)
        {
            // Keeps only the low 8 bits in the default unchecked context, so 0x1234 stores 0x34.
            megaDriveRom[megaDriveAddress] = (byte)bytevalue;
        }

        public static void PatchRom_W(List<byte> megaDriveRom, int shortValue, int megaDriveAddress)
        {
            List<byte> w = new List<byte>();
            Functions_ByteSerialization.AddWord(w, shortValue);
            for (int i = 0; i < w.Count; ++i)
            {
                megaDriveRom[megaDriveAddress + i] = w[i];
            }
        }

        /// <summary>
        /// Banks the data bucket as "DB", the platform header struct as "PH", and the custom
        /// collision pointers as "PD". Amiga builds use the Amiga header; every other compiler uses
        /// the Mega Drive header.
        /// </summary>
        public void AddProjectHeader(Compilers compiler, CrunchMode crunchMode = CrunchMode.NoCrunch)
        {
            Cartridge.AddBank("DB", 0, DataBucket.ToArray(), crunchMode, "Misc Data (paths, hurt boxes etc)", -1);

            List<byte> bytesToBank;

            if (compiler == Compilers.amiga)
            {
                bytesToBank = Functions.GetBytes(Header_Amiga, Scorpion_Project_Header.SizeOf).ToList();
            }
            else
            {
                bytesToBank = Functions.GetBytes(Header_MegaDrive, Scorpion_Project_Header_MD.SizeOf).ToList();
            }
            Cartridge.AddBank("PH", 0, bytesToBank.ToArray(), crunchMode, "Project Header", -1);

            // The list can be reused because AddBank received an array copy made by ToArray.
            bytesToBank.Clear();
            // Entries are written in ascending handler index, one long each, so the nth long is
            // the label offset of handler n. Label offsets must already be known, which requires
            // compiled code.
            foreach (var point in CustomCollisionHandlers.OrderBy(p=>p.Value.Item1))
            {
                int ptr = VM_Label.TryGetOffset(point.Key, "Custom collision handler for actor " + point.Value.Item2);
                Functions_ByteSerialization.AddLong(bytesToBank, ptr);
            }

            Cartridge.AddBank("PD", 1, bytesToBank.ToArray(), crunchMode, "Project Custom Collisions", -1);
        }

        /// <summary>
        /// Variables are grouped per panel slot as an int key, stored trimmed and lowercased so
        /// differing case registers once.
        /// </summary>
        internal void RegisterPanelVariable(string variable, Scorpion.Entities.PanelSlot panelSlot)
        {
            int v = (int)panelSlot;
            if (PanelVariables.ContainsKey(v) == false) PanelVariables[v] = new HashSet<string>();

            // ignore case when registering
            PanelVariables[v].Add(Functions.TrimToLowerInvariant(variable));
        }

        internal void RegisterParallaxVariable(string variable)
        {
            ParallaxVariables.Add(Functions.TrimToLowerInvariant(variable));
        }

        /// <summary>
        /// Built-in collision types return their enum value. blockDontStop, destroy and expiretimer
        /// are rewritten to handler labels, and names that are not enum members are treated as
        /// labels too. A label seen before returns its stored index; a new one gets the next index
        /// from 0, and the 129th distinct label throws.
        /// </summary>
        internal int GetCollision(string actor, string collType, string expireTimer)
        {
            CollisionTypes collisionType;

            if (Enum.TryParse(collType, out collisionType))
            {
                switch (collisionType)
                {
                    case (CollisionTypes.blockDontStop):
                        collType = "return";
                        break;
                    case (CollisionTypes.destroy):
                        collType = "destroy_actor";
                        break;
                    case (CollisionTypes.expiretimer):
                        // A blank or none timer falls back to the "return" label.
                        if (Functions.IsNoneOrEmpty(expireTimer)) collType = "return";
                        else collType = expireTimer;
                        break;
                    default:
                        return (int)collisionType;
                }
            }

            if (CustomCollisionHandlers.ContainsKey(collType))
            {
                return CustomCollisionHandlers[collType].Item1;
            }

            int nextPtr = CustomCollisionHandlers.Keys.Count;
            if (nextPtr >= 128)
            {
                throw new SimpleException("Too many custom collision handlers!");
            }

            // The first actor that registers a label is the one kept for error text; later callers
            // only get the index.
            CustomCollisionHandlers[collType] = new Tuple<int, string>(nextPtr, actor);
            return nextPtr;
        }
    }
}
