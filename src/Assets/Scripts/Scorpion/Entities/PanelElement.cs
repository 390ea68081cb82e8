/*
 * One HUD element on a panel, bound to a variable and drawn as digits, counter icons, a bar or
 * text. MaxValue changes meaning by type: for Text it comes from the bound string and Characters,
 * and for the rest it is a stored, clamped number. Digits and Text take their palette line from
 * the panel's shared collection. Other types keep their own per-platform line, clamped into the
 * panel's range when read.
 */
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities;
using Newtonsoft.Json;
using UnityEngine;

namespace Scorpion.Entities
{
    public class PanelElement : IHasPaletteLine
    {
        public PanelElementTypes PanelElementType;
        public string Variable;

        public int X;
        public int Y;

        /// <summary>
        /// Not saved; reads and writes X through RoundToNearest8 for the current compiler.
        /// </summary>
        [JsonIgnore]
        public int SuggestedX
        {
            get { return Functions.RoundToNearest8(X, Manager.Compiler); }
            set { X = Functions.RoundToNearest8(value, Manager.Compiler); }
        }

        [JsonIgnore]
        public int SuggestedY
        {
            get { return Functions.RoundToNearest8(Y, Manager.Compiler); }
            set { Y = Functions.RoundToNearest8(value, Manager.Compiler); }
        }


        public string NumberFont;

        public string Font;

        private int _maxvalue = 9;

        public int MaxValue
        {
            get
            {
                if (PanelElementType == PanelElementTypes.Text)
                {
                    // Text length comes from the bound string's expression, or 0 when no string is
                    // found. Characters 0 means no limit, and a 12-character string with
                    // Characters 8 gives 8.
                    int stringLength = 0;
                    var str = Manager.GetString(Variable);
                    if (str != null) stringLength = str.Expression.Length;
                    if (this.Characters == 0) return stringLength;
                    return Mathf.Min(Characters, stringLength);
                }
                // Other types are kept between 1 and 999999999.
                return Mathf.Clamp(_maxvalue, 1, 999999999);
            }
            set
            {
                if (PanelElementType == PanelElementTypes.Text)
                {
                    // For Text the value goes to Characters, so the stored maximum is not touched.
                    Characters = value;
                    return;
                }
                _maxvalue = Mathf.Clamp(value, 1, 999999999);
            }
        }

        public string BarImage;
        public int CounterDivisions = 1;
        public string CounterImage1;
        public bool IsHighPriority = true;
        public bool IsRightToLeft;
        /// <summary>
        /// Only bars and counters can be drawn right to left.
        /// </summary>
        public bool CanBeRightToLeft => PanelElementType == PanelElementTypes.Bar || PanelElementType == PanelElementTypes.Counter;
        public bool PadZeroes = true;
        public int Characters;

        public int PaletteLine_MegaDrive = 3;
        public int PaletteLine_NeoGeo = 15;

        public int GetPaletteLine(PanelContainer container, Compilers compiler)
        {
            switch (PanelElementType)
            {
                case PanelElementTypes.Digits:
                    return container.GetPaletteLines(compiler).NumberFont;
                case PanelElementTypes.Text:
                    return container.GetPaletteLines(compiler).Talkpad;
                default:
                    return Mathf.Clamp(compiler == Compilers.neogeo ? PaletteLine_NeoGeo : PaletteLine_MegaDrive, container.GetPaletteLines(compiler).Start, container.GetPaletteLines(compiler).Max);
            }
        }

        /// <summary>
        /// For Digits and Text the shared lines are picked by Manager.Compiler rather than the
        /// compiler argument. Nothing here clamps the value; GetPaletteLine clamps it on read.
        /// </summary>
        public void SetPaletteLine(PanelContainer container, Compilers compiler, int value)
        {
            switch (PanelElementType)
            {
                case PanelElementTypes.Digits:
                    container.GetPaletteLines(Manager.Compiler).NumberFont = value;
                    break;
                case PanelElementTypes.Text:
                    container.GetPaletteLines(Manager.Compiler).Talkpad = value;
                    break;
                default:
                    if (compiler == Compilers.neogeo) PaletteLine_NeoGeo = value;
                    else PaletteLine_MegaDrive = value;
                    break;
            }
        }

        public enum PanelElementTypes
        {
            [InlineDocument("Digits - Used for numbers like score.")]
            Digits,
            [InlineDocument("Counter - Used for icons like lives.")]
            Counter,
            [InlineDocument("Bar - Used for ratio values like health.")]
            Bar,
            [InlineDocument("Text - Connect to string variables to display text.")]
            Text
        }
    }
}
