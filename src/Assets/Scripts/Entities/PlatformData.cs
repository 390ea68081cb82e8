/*
 * Stores a project's target-platform settings as JSON and derives from them the lists of allowed
 * screen widths and horizontal offsets. FMode decides the step used by those lists and how many
 * sprites stay available. FixScreen snaps Width and XOffset back onto the lists, and Repair turns
 * the legacy Implode flag into CrunchMode.
 */
using Scorpion.Entities;
using System.Collections.Generic;
using CaldaZa;
using Newtonsoft.Json;
using Assets.Scripts.Compiler;

namespace Assets.Scripts.Entities
{
    public class PlatformData : IRepairable
    {
        /// <summary>
        /// Sets the clamp value for the Width
        /// </summary>
        public const int MaxWidth = 320;
        public SpeedModes OutputSpeed = SpeedModes.PAL_50HZ;
        public GraphicModes GFXMode;
        public MemorySaver MemorySaver;
        public string EmulatedAmiga = "A1200";
        public int EmulatedFastRam; // Zero means none.
        public string WinUAEConfiguration;
        public int SpriteColorBank = 1;
        public SpriteModes SpriteMode;
        public bool? Uses24BitColor;
        public bool SScan2;
        public int FMode;
        public bool MapCache;
        public bool SmoothScrolling = true;
        public int Width = 256;
        public int XOffset = 32;
        public int XFillSize = 24;
        public int YFillSize = 17;
        public bool NTSC;
        public MegaDrivePlaneModes MDPlaneMode = MegaDrivePlaneModes.Width_512_Height_256;
        public int XFillSizeMD = MegaDrivePlaneModes.Width_512_Height_256.CellWidth() / 2;
        public int YFillSizeMD = MegaDrivePlaneModes.Width_512_Height_256.CellHeight() / 2;
        public int StartingPaletteLine;
        public int PaletteLines = 1;
        public bool DoubleCopper = true;
        public CrunchMode CrunchMode = CrunchMode.Implode;
        public int MaxActiveActors = 32;
        public int MaxDormantActors = 128;

        /// <summary>
        /// The public setter lets older files set this value on load, while the private getter
        /// keeps Newtonsoft from writing it back out.
        /// </summary>
        public bool Implode { private get; set; } // old Project Files have this.

        // declare a getter for the property
        [JsonIgnore]
        public int AvailableSprites
        {
            // return value from getter
            get
            {
                // A nonzero XOffset or disabled smooth scrolling gives all 8 sprites; otherwise
                // FMode 0, 1 and 2 leave 7, 5 and 1, and any other value leaves 8.
                if (XOffset != 0 || !SmoothScrolling) return 8;

                switch(FMode)
                {
                    case 0:
                        return 7;
                    case 1:
                        return 5;
                    case 2:
                        return 1;
                    default:
                        return 8;
                }
            }
        }

        /// <summary>
        /// FMode 1 and 2 force a step of 32 and FMode 3 a step of 64; other modes use the given
        /// minimum.
        /// </summary>
        public int Nudge(int min)
        {
            if (FMode == 1 || FMode == 2) return 32 ;
            if (FMode == 3) return 64 ;

            return min;
        }
        public List<int> WidthOptions()
        {
            var result = new List<int>();
            // Mega Drive builds offer only 256 and 320.
            if (Manager.Compiler == Compilers.megadrive)
            {
                result.Add(256);
                result.Add(MaxWidth);
                return result;
            }

            // Steps from 192 up to 320. FMode 0 gives 192, 208 and so on to 320, FMode 1 gives
            // 192, 224, 256, 288, 320, and FMode 3 gives 192, 256, 320.
            for (var i = 192; i <= MaxWidth; i += Nudge(16))
            {
                result.Add(i);
            }

            return result;
        }

        /// <summary>
        /// Width is fixed first, so it never exceeds MaxWidth, which means XOptions always contains
        /// 0 and xOptions[0] exists. For example, Width 256 and XOffset 32 with FMode 3 give X
        /// options 0 and 64, so XOffset becomes 0.
        /// </summary>
        internal void FixScreen()
        {
            // Fix Screen Size
            if (!WidthOptions().Contains(Width))
                Width = 256;

            // Fix Screen Xpos
            var xOptions = XOptions();
            if (!xOptions.Contains(XOffset))
                XOffset = xOptions[0];
        }
        internal void FixBufferWidth()
        {
            // Width 320 gives 24 and Width 256 gives 20.
            XFillSize = (Width / 16) + 4;
        }
        public List<int> XOptions()
        {
            var result = new List<int>();

            // Offsets run from 0 up to the space left beside Width, so Width 256 with a step of 16
            // gives 0, 16, 32, 48, 64.
            for (var i = 0; i <= MaxWidth - Width; i += Nudge(16))
            {
                result.Add(i);
            }

            return result;
        }

        [JsonIgnore]
        public GraphicModes GetGFXMode
        {
            // return value from getter
            get
            {
                if (GFXMode == default(GraphicModes)) return GraphicModes.BP5;
                return GFXMode;
            }
        }

        /// <summary>
        /// Returns true only when the legacy flag set CrunchMode, which tells the caller the data
        /// was altered.
        /// </summary>
        public bool Repair(IContainerBase ContainerBase)
        {
            var result = false;
            if (Implode)
            {
                CrunchMode = CrunchMode.Implode;
                result = true;
            }
            return result;
        }
    }
}
