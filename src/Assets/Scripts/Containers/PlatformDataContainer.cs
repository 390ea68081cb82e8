/*
 * Wraps PlatformData loaded from JSON and exposes its target-hardware settings as properties. Each
 * setter writes straight through to Data and sets IsDirty so the change gets saved, and most
 * getters read Data unchanged. The exceptions go through derived values: GFXMode reads the
 * defaulted mode, and double copper is read through a suggestion that the project's SafetyRails
 * flag can override.
 */
using Assets.Scripts.Entities;
using Scorpion.Entities;

namespace Assets.Scripts.Containers
{
    public class PlatformDataContainer : ContainerBaseJSON<PlatformData>
    {
        public override string Extension => "platformdata";

        /// <summary>
        /// Returns BP5 when the stored mode is the enum's default value, so the default itself is
        /// never reported.
        /// </summary>
        public GraphicModes GetGFXMode => Data.GetGFXMode;
        /// <summary>
        /// Read-only here, so the plane mode can only be changed on PlatformData itself.
        /// </summary>
        internal MegaDrivePlaneModes MDPlaneMode => Data.MDPlaneMode;
        public bool NTSC
        {
            get => Data.NTSC;
            set
            {
                Data.NTSC = value;
                this.IsDirty = true;
            }
        }
        public SpeedModes OutputSpeed
        {
            get => Data.OutputSpeed;
            set
            {
                Data.OutputSpeed = value;
                this.IsDirty = true;
            }
        }
        /// <summary>
        /// Nullable, so an unset choice stays distinct from an explicit false.
        /// </summary>
        public bool? Uses24BitColor
        {
            get => Data.Uses24BitColor;
            set
            {
                Data.Uses24BitColor = value;
                this.IsDirty = true;
            }
        }
        public int SpriteColorBank
        {
            get => Data.SpriteColorBank;
            set
            {
                Data.SpriteColorBank = value;
                this.IsDirty = true;
            }
        }
        public SpriteModes SpriteMode
        {
            get => Data.SpriteMode;
            set
            {
                Data.SpriteMode = value;
                this.IsDirty = true;
            }
        }
        /// <summary>
        /// Reads through GetGFXMode but writes the raw field, so setting the default enum value
        /// reads back as BP5 while the file stores the default.
        /// </summary>
        public GraphicModes GFXMode
        {
            get => GetGFXMode;
            set
            {
                Data.GFXMode = value;
                this.IsDirty = true;
            }
        }
        public string EmulatedAmiga
        {
            get => Data.EmulatedAmiga;
            set
            {
                Data.EmulatedAmiga = value;
                this.IsDirty = true;
            }
        }
        public int EmulatedFastRam
        {
            get => Data.EmulatedFastRam;
            set
            {
                Data.EmulatedFastRam = value;
                this.IsDirty = true;
            }
        }
        public string WinUAEConfiguration
        {
            get => Data.WinUAEConfiguration;
            set
            {
                Data.WinUAEConfiguration = value;
                this.IsDirty = true;
            }
        }
        public int XOffset
        {
            get => Data.XOffset;
            set
            {
                Data.XOffset = value;
                this.IsDirty = true;
            }
        }
        public int FMode
        {
            get => Data.FMode;
            set
            {
                Data.FMode = value;
                this.IsDirty = true;
            }
        }
        public bool SmoothScrolling
        {
            get => Data.SmoothScrolling;
            set
            {
                Data.SmoothScrolling = value;
                this.IsDirty = true;
            }
        }
        /// <summary>
        /// Stored as given; nothing here checks the value against PlatformData.WidthOptions or
        /// updates XOffset or XFillSize to match.
        /// </summary>
        public int Width
        {
            get => Data.Width;
            set
            {
                Data.Width = value;
                this.IsDirty = true;
            }
        }
        /// <summary>
        /// When the project's SafetyRails flag is on, this reports true whatever DoubleCopper
        /// holds; otherwise it returns the stored value.
        /// </summary>
        public bool SuggestedDoubleCopper
        {
            get
            {
                if (Manager.Instance.ProjectBase.Data.SafetyRails) return true;
                return Data.DoubleCopper;
            }
        }
        /// <summary>
        /// Write-only; the stored value is read back through SuggestedDoubleCopper.
        /// </summary>
        public bool DoubleCopper
        {
            set
            {
                Data.DoubleCopper = value;
                this.IsDirty = true;
            }
        }
        public MemorySaver MemorySaver
        {
            get => Data.MemorySaver;
            set
            {
                Data.MemorySaver = value;
                this.IsDirty = true;
            }
        }
        public CrunchMode CrunchMode
        {
            get => Data.CrunchMode;
            set
            {
                Data.CrunchMode = value;
                this.IsDirty = true;
            }
        }
    }
}
