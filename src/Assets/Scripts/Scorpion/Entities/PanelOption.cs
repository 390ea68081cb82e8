/*
 * A selectable icon on a panel, with its position, icon path, animation columns, frame delay and
 * four nullable neighbour links. Its palette line is stored per platform, written as given, and
 * passed through the container's FixPaletteLine when read.
 */
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities;
using Newtonsoft.Json;

namespace Scorpion.Entities
{
    public class PanelOption : IHasPaletteLine
    {
        public int X;
        public int Y;

        /// <summary>
        /// Not saved; X is read and written rounded by RoundToNearest8 for the current compiler.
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

        public string OptionIconPath;
        public int PaletteLine_MegaDrive = 3;
        public int PaletteLine_NeoGeo = 15;
        public int Columns = 1;
        public int FrameDelay = 5;
        public int? Left;
        public int? Right;
        public int? Up;
        public int? Down;

        public int GetPaletteLine(PanelContainer container, Compilers compiler)
        {
            if (compiler == Compilers.neogeo)
                return container.FixPaletteLine(compiler, PaletteLine_NeoGeo);
            return container.FixPaletteLine(compiler, PaletteLine_MegaDrive);
        }

        public void SetPaletteLine(PanelContainer container, Compilers compiler, int value)
        {
            if (compiler == Compilers.neogeo) PaletteLine_NeoGeo = value;
            else PaletteLine_MegaDrive = value;
        }
    }
}
