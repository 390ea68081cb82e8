/*
 * Shared base for per-platform panel exporters. Import picks a platform subclass from the global
 * compiler setting, loads the panel image and palette, assigns a numeric ID, and registers the
 * panel's constant and variables. The static helpers turn editor options and elements into
 * exported records. ExportAll later asks each registered panel for its bytes and stores them as a
 * bank. The base Export returns null.
 */
using Assets.Scripts.Compiler;
using Assets.Scripts.Export.GamePanel;
using CaldaZa;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using UnityEngine;
using System.Linq;
using Color = System.Drawing.Color;

namespace Assets.Scripts.Export.GamePanel
{
    public class GamePanel<T> : IGamePanel
        where T : Compiler_Base
    {

        public GamePanel() { }
        public T Compiler;

        public string Key { get; set; }
        public PanelContainer Container { get; set; }
        /// <summary>
        /// With no container, each read returns a fresh empty Panel, so changes made through it are
        /// not kept.
        /// </summary>
        public Panel Data
        {
            get
            {
                if (Container == null)
                {
                    return new Panel();
                }
                return Container.Data;
            }
        }
        public short NumericID { get; set; }
        public int Icon = 0;
        public BigGustave.Png Bitmap { get; set; }
        public BigGustave.Png BitmapCopper { get; set; }
        private List<System.Drawing.Color> _palette = new List<Color>();
        public List<System.Drawing.Color> Palette {
            get {
                return _palette;
            }
            set {
                _palette = value;
            } }
        public bool ForceCrunch { get; set; }

        /// <summary>
        /// The four-argument Color.FromArgb takes alpha first, so this value has alpha 0, red 0,
        /// green 0 and blue 255.
        /// </summary>
        internal static Color Black
        {
            get
            {
                return Color.FromArgb(0, 0, 0, 0xFF);
            }
        }

        internal static void FinishSettingElement(PanelElement element, Scorpion_Panel_Element scorpionElement)
        {
            // The image width is negated only when the element both allows right-to-left and has
            // it set.
            if (element.CanBeRightToLeft && element.IsRightToLeft)
            {
                Scorpion_Panel_Bob image = scorpionElement.Image;
                image.Width *= -1;
            }
        }

        /// <summary>
        /// If either element has no restore width, nothing is compared. When the restore start,
        /// width, Y and height all match the previous element, this element's width is set to 0,
        /// leaving that strip to the earlier element.
        /// </summary>
        internal void CompareRestoreArea(Scorpion_Panel_Element thisElement, Scorpion_Panel_Element previousElement)
        {
            if (thisElement.RestoreWidth == 0 || previousElement.RestoreWidth == 0)
            {
                return;
            }


            if (
                thisElement.RestoreStart.value == previousElement.RestoreStart.value &&
                thisElement.RestoreWidth.value == previousElement.RestoreWidth.value &&
                thisElement.Y.value == previousElement.Y.value &&
                thisElement.Height.value == previousElement.Height.value
                )
            {
                thisElement.RestoreWidth = 0;
            }
        }

        /// <summary>
        /// Position is divided by divisor, but RestoreStart uses the raw SuggestedX rounded down to
        /// a multiple of 16: 37 gives 32. Explicit Left, Right, Up and Down links are clamped to
        /// valid option indexes. Missing Left and Right become 0, while missing Up and Down use
        /// optionIndex - 1 and + 1 reduced by Functions.mod over the option count. The
        /// negative-position checks run after the record is built.
        /// </summary>
        public Scorpion_Panel_Option ConstructOption(PanelOption option, int optionIndex, int divisor)
        {
            Scorpion_Panel_Option scorpOpt = new Scorpion_Panel_Option()
            {
                X = option.SuggestedX / divisor,
                Y = option.SuggestedY / divisor,
                AnimColumns = option.Columns,
                AnimDelay = option.FrameDelay,
            };
            scorpOpt.Left = (ushort)(option.Left.HasValue ? Mathf.Clamp(option.Left.Value, 0, Data.Options.Count - 1) : 0);
            scorpOpt.Right = (ushort)(option.Right.HasValue ? Mathf.Clamp(option.Right.Value, 0, Data.Options.Count - 1) : 0);
            scorpOpt.Up = (ushort)(option.Up.HasValue ? Mathf.Clamp(option.Up.Value, 0, Data.Options.Count - 1) : Functions.mod(optionIndex - 1, Data.Options.Count));
            scorpOpt.RestoreStart = option.SuggestedX / 16 * 16;
            scorpOpt.Down = (ushort)(option.Down.HasValue ? Mathf.Clamp(option.Down.Value, 0, Data.Options.Count - 1) : Functions.mod(optionIndex + 1, Data.Options.Count));

            if (option.SuggestedX < 0)
            {
                throw new SimpleException(String.Format("Option {0} on Panel {1} is too far to the left", optionIndex, Key));
            }
            if (option.SuggestedY < 0)
            {
                throw new SimpleException(String.Format("Option {0} on Panel {1} is too far to the top", optionIndex, Key));
            }

            return scorpOpt;
        }
        public virtual List<Byte> Export(out List<byte> shapeBytes)
        {
            shapeBytes = null;
            return null;
        }

        /// <summary>
        /// An unknown variable leaves VariableAddress unset. For megadrive, X and Y are divided by
        /// 8, and SuggestedX 40 gives X 5 and RestoreStart 40/16*16/8 = 4. Other targets keep pixel
        /// units, so the same input gives RestoreStart 32.
        /// </summary>
        public static Scorpion_Panel_Element ConstructElement(PanelElement element, Compilers compilers)
        {
            (Assets.Scripts.VM.VM_Variable variable, _) = Assets.Scripts.VM.VM_Variable.TryGet(element.Variable);
            Scorpion_Panel_Element scpEle = new Scorpion_Panel_Element()
            {
                PanelElementType = -1,
                X = (ushort)element.SuggestedX,
                Y = (ushort)element.SuggestedY,
                MaxValue = element.MaxValue
            };
            if (variable != null)
            {
                scpEle.VariableAddress = (ushort)(variable.EncodedMemoryOffset);
            }
            if (compilers == Compilers.megadrive)
            {
                scpEle.X /= 8;
                scpEle.Y /= 8;
                scpEle.RestoreStart = element.SuggestedX / 16 * 16 / 8;
            }
            else
            {
                scpEle.RestoreStart = element.SuggestedX / 16 * 16;
            }

            return scpEle;
        }


        /// <summary>
        /// Every panel goes in as a "PL" bank keyed by its NumericID, without crunching, whatever
        /// ForceCrunch holds.
        /// </summary>
        public static void ExportAll(T compiler)
        {
            foreach (IGamePanel gamePanel in compiler.Panels)
            {
                var b = gamePanel.Export(out _);
                compiler.Cartridge.AddBank("PL", gamePanel.NumericID, b.ToArray(), CrunchMode.NoCrunch, "Panel " + gamePanel.Container.ID, -1);
            }
        }



        /// <summary>
        /// The subclass is chosen from Manager.Compiler, not from T. The compiler is passed with an
        /// as cast, so a mismatched compiler type gives a null Compiler.
        /// </summary>
        public static IGamePanel Import(T compiler, string key, PanelContainer container, byte[] bitmapBytes, BigGustave.Png rainbowCopper, bool forceCrunch, List<Color> projectPalette, DebugDatabase debug)
        {
            IGamePanel panel;
            switch (Manager.Compiler)
            {
                case Compilers.amiga:
                    panel = new GamePanelAmiga()
                    {
                        Compiler = compiler as Compiler_Amiga
                    };
                    foreach (var slice in container.Data.PanelSlices)
                    {
                        Compiler_Base.Instance.RegisterParallaxVariable(slice.Variable);
                    }
                    break;
                case Compilers.megadrive:
                    panel = new GamePanelMegaDrive()
                    {
                        Compiler = compiler as Compiler_MegaDrive
                    };
                    break;
                case Compilers.neogeo:
                    panel = new GamePanelNeoGeo()
                    {
                        Compiler = compiler as Compiler_NeoGeo
                    };
                    break;
                default:
                    throw new SimpleException("Compiler error for panel type on " + Manager.Compiler.ToString());
            }
            panel.Key = Functions.TrimToLowerInvariant(key);
            panel.Container = container;
            using (MemoryStream memoryStream = new MemoryStream(bitmapBytes))
            {
                panel.Bitmap = BigGustave.PngOpener.Open(memoryStream);
            }
            panel.BitmapCopper = rainbowCopper;
            // MARS panels skip palette loading. For other panels, a palette that fails to load is
            // replaced by projectPalette, and that list is shared rather than copied.
            if (container.Data.PanelSlot != PanelSlot.MARS)
            {
                try
                {
                    Functions_Drawing.LoadPalette(panel.Palette, bitmapBytes, container.FilePath);
                }
                catch (Exception)
                {
                    panel.Palette = projectPalette;
                }
            }
            panel.ForceCrunch = forceCrunch;

            // The panel is added before counting, so IDs start at 1 and follow the import order.
            Compiler_Base.Instance.Panels.Add(panel);
            panel.NumericID = (short)Compiler_Base.Instance.Panels.Count();
            debug.Panels[panel.NumericID] = panel.Key;
            new Assets.Scripts.VM.VM_Constant(panel.Key, panel.NumericID, "panel");
            if (container.Data.Options.Count > 0)
            {
                Compiler_Base.Instance.RegisterPanelVariable("option", container.Data.PanelSlot);
            }
            int index = 0;
            // Each element must name a variable. The index in the error is the element's
            // zero-based position.
            foreach (PanelElement element in panel.Data.Elements)
            {
                if (String.IsNullOrWhiteSpace(element.Variable))
                {
                    throw new SimpleException(string.Format("Unassigned variable on panel {0}, element {1}", key, index));
                }
                index++;
                Compiler_Base.Instance.RegisterPanelVariable(Functions.TrimToLowerInvariant(element.Variable), container.Data.PanelSlot);
            }

            return panel;
        }

        /// <summary>
        /// Digits counts the digits MaxValue needs in the font's radix. The value is negated when
        /// PadZeroes is false, so the sign carries the padding choice.
        /// </summary>
        internal static void SetElementDigits(PanelElement element, Scorpion_Panel_Element scorpionElement, NumberFontContainer numberFont)
        {
            scorpionElement.Digits = (ushort)(Functions.GetDigits(element.MaxValue, numberFont.MetaData.Radix));
            if (!element.PadZeroes)
            {
                scorpionElement.Digits *= -1;
            }
        }
    }
}
