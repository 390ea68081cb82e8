using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.Entities;
using Newtonsoft.Json;

namespace Scorpion.Entities
{
    public class Project : IRepairable
    {
        public string TargetPlatform;
        public List<ProjectCommand> Commands = new List<ProjectCommand>();
        public string StartupCodeBlock;
        public string SplashScreen;
        public int SplashScreenFrames = 50;
        public LogicSpeedModes LogicSpeed = LogicSpeedModes.PAL_50HZ;
        public bool SafetyRails = true;
        public MDRegions MDRegion = MDRegions.Universal;
        public MDSoundDrivers MDSoundDriver = MDSoundDrivers.MDSDRV;
        public int NGH;
        public Dictionary<string, Project_SoundMetaData> SoundMetaData = new Dictionary<string, Project_SoundMetaData>();
        public Dictionary<string, Project_SoundMetaData> MMLMetaData = new Dictionary<string, Project_SoundMetaData>();
        public Dictionary<string, Project_Anim5MetaData> Anim5MetaData = new Dictionary<string, Project_Anim5MetaData>();
        public Dictionary<string, Project_FontMetaData> FontMetaData = new Dictionary<string, Project_FontMetaData>();
        public Dictionary<string, Project_NumberFontMetaData> NumberFontMetaData = new Dictionary<string, Project_NumberFontMetaData>();

        [JsonIgnore] public bool IsTestMode;
        [JsonIgnore] public string TestLevel;

        [JsonIgnore] public TargetPlatformContainer TargetPlatformContainer => Manager.GetPlatform(TargetPlatform);
        [JsonIgnore] public Compilers Compiler => TargetPlatformContainer?.Compiler ?? Compilers.none;

        /// <summary>
        /// The display settings of the target platform live in its .platformdata file beside the project file.
        /// </summary>
        [JsonIgnore]
        public PlatformDataContainer PlatformData
        {
            get
            {
                var dictionary = Singleton<Manager>.Instance.PlatformDataDictionary;
                if (!dictionary.TryGetValue(TargetPlatform, out PlatformDataContainer result))
                {
                    result = new PlatformDataContainer { FilePath = Singleton<Manager>.Instance.ProjectBase.PlatformDataPath(TargetPlatform) };
                    dictionary[TargetPlatform] = result;
                }
                return result;
            }
        }

        [JsonIgnore] public SpeedModes OutputSpeed => PlatformData.OutputSpeed;
        [JsonIgnore] public GraphicModes GFXMode => PlatformData.GFXMode;
        [JsonIgnore] public CrunchMode CrunchMode => PlatformData.CrunchMode;
        [JsonIgnore] public int FMode => PlatformData.FMode;
        [JsonIgnore] public SpriteModes SpriteMode => PlatformData.SpriteMode;
        [JsonIgnore] public int Width => PlatformData.Width;
        [JsonIgnore] public int XOffset => PlatformData.XOffset;
        [JsonIgnore] public bool SmoothScrolling => PlatformData.SmoothScrolling;
        [JsonIgnore] public int SpriteColorBank => PlatformData.SpriteColorBank;
        [JsonIgnore] public int AvailableSprites => PlatformData.Data.AvailableSprites;
        [JsonIgnore] public int PaletteColors => GFXMode.RealColors();

        /// <summary>
        /// First palette index of the sprite colors: 16 per sprite color bank.
        /// </summary>
        [JsonIgnore] public int SpriteStart => SpriteColorBank * 16;

        /// <summary>
        /// Sprite width in pixels: 16, 32 or 64.
        /// </summary>
        [JsonIgnore] public int SpriteWidth => 16 << (int)SpriteMode;

        [JsonIgnore] public bool SuggestedReadCD32Buttons => Commands.Any(p => p.Compiler == Compilers.amiga && p.CD32Required);
        [JsonIgnore] public bool SuggestedRead6Buttons => Commands.Any(p => p.Compiler == Compilers.megadrive && p.MD6ButtonsRequired);

        public static Project Create()
        {
            return new Project
            {
                TargetPlatform = "amiga_ocs",
                StartupCodeBlock = "startup"
            };
        }

        public bool Repair(IContainerBase ContainerBase)
        {
            return false;
        }
    }
}
