/*
 * Shared base for the Mega Drive and Neo Geo map exporters; it picks the compression for tile and
 * block data from the map's restriction setting and exposes that setting as a number.
 */
using Assets.Scripts.Compiler;
using Scorpion.Entities;
using Scorpion.Import.Tiled;

namespace Assets.Scripts.Export.GameMap
{
    public abstract class GameMapMegaNeo<T> : GameMap<T> where T : Compiler_Base
    { 
        public GameMapMegaNeo(T compiler) : base(compiler)
        {
        }

        /// <summary>
        /// Tiles are left uncompressed when the restriction is Tiles or Full, and blocks when it is
        /// Blocks or Full; every other setting uses ZX0.
        /// </summary>
        internal CrunchMode TileCrunchModeMD {
            get {
                if (Container.MapRestrictionsMD == MapRestrictionsMD.Tiles || Container.MapRestrictionsMD == MapRestrictionsMD.Full) {
                    return CrunchMode.NoCrunch;
                }
                return CrunchMode.ZX0;
            }
        }

        internal CrunchMode BlockCrunchModeMD
        {
            get
            {
                if (Container.MapRestrictionsMD == MapRestrictionsMD.Blocks || Container.MapRestrictionsMD == MapRestrictionsMD.Full)
                {
                    return CrunchMode.NoCrunch;
                }
                return CrunchMode.ZX0;
            }
        }

        public override int MapRestrictionInt => (int)Container.MapRestrictionsMD; 

    }
}
