/*
 * Holds one tile's serialized settings: its image path, grid position, divert labels for
 * collision, overlap and animation-frame events, per-quadrant palette lines and priorities, and a
 * BlockSolidType. The legacy flags IsPlatform, IsSolid, ShootOver and IsSlope can be set from
 * outside but only read inside the class, and Repair folds them into BlockSolidType and clears
 * them. The quadrant properties are JsonIgnore views over 2x2 arrays, so the array fields carry
 * the stored values.
 */
using Assets.Scripts.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Scorpion.Entities
{
    public class Block : TilesetEntity, IRepairable
    {
        public string BlockImagePath;

        public int X;
        public int Y;

        public string Divert_PlayerCollision;

        public string Divert_PlayerHit;

        
        public string Divert_PlayerOverlap;

        public string Divert_ProjectileCollision;

        public string OnAnimationFrame;

        /// <summary>
        /// Write-only alias: a value that passes the !IsNullOrWhiteSpace check replaces
        /// Divert_PlayerCollision, and a blank value leaves the existing divert unchanged.
        /// </summary>
        public string Divert_PlayerProjectileCollision
        {
            set { if (!value.IsNullOrWhiteSpace()) Divert_PlayerCollision = value; }
        }

        public bool FastBlit;
        public bool IsInvisible;

        public string LinkedMap;

        public BlockSolidType BlockSolidType;

        public bool ReplaceTileProperties = true;

        public BlockCollisionOverRide PlayerCollisionOverride;

        public BlockCollisionOverRide ProjectileCollisionOverride;

        public bool ZeroIsTransparent;

        /// <summary>
        /// Indexed [column, row]: the first index is 0 for left and 1 for right, and the second is
        /// 0 for top and 1 for bottom, as the four properties below map it.
        /// </summary>
        public int?[,] PaletteLines = new int?[2, 2];

        [JsonIgnore]
        public int? Palette_TL { get => PaletteLines[0, 0]; set => PaletteLines[0, 0] = value; }
        [JsonIgnore]
        public int? Palette_TR { get => PaletteLines[1, 0]; set => PaletteLines[1, 0] = value; }
        [JsonIgnore]
        public int? Palette_BL { get => PaletteLines[0, 1]; set => PaletteLines[0, 1] = value; }
        [JsonIgnore]
        public int? Palette_BR { get => PaletteLines[1, 1]; set => PaletteLines[1, 1] = value; }

        /// <summary>
        /// Uses the same [column, row] layout as PaletteLines, so Priority_TR is Priorities[1, 0].
        /// </summary>
        public bool[,] Priorities = new bool[2, 2];
        
        [Newtonsoft.Json.JsonIgnore]
        public bool Priority_TL { get => Priorities[0, 0]; set => Priorities[0, 0] = value; }
        [JsonIgnore]
        public bool Priority_TR { get => Priorities[1, 0]; set => Priorities[1, 0] = value; }
        [JsonIgnore]
        public bool Priority_BL { get => Priorities[0, 1]; set => Priorities[0, 1] = value; }
        [JsonIgnore]
        public bool Priority_BR { get => Priorities[1, 1]; set => Priorities[1, 1] = value; }

        public int PaletteLineNeo;
        /// <summary>
        /// These legacy flags are readable only inside this class; Repair converts any that are
        /// true into BlockSolidType.
        /// </summary>
        public bool IsPlatform { private get; set; }

        public bool IsSolid { private get; set; }

        public bool ShootOver { private get; set; }

        public bool IsSlope { private get; set; }

        public string BlockTag;

        #region suggestion fields

        /// <summary>
        /// The Suggest* values are computed from BlockSolidType on every read and are never stored.
        /// Platform counts as both a platform and solid.
        /// </summary>
        [JsonIgnore]
        public bool SuggestIsPlatform => BlockSolidType == BlockSolidType.Platform || BlockSolidType == BlockSolidType.PlatformDropThrough;

        [JsonIgnore]
        public bool SuggestIsSolid => BlockSolidType == BlockSolidType.Platform || BlockSolidType == BlockSolidType.Solid || BlockSolidType == BlockSolidType.SolidShootThrough;

        [JsonIgnore]
        public bool SuggestSlope => BlockSolidType == BlockSolidType.Slope;

        /// <summary>
        /// Resolved through Manager.FindPath on each access rather than cached, so it follows the
        /// current path lookup.
        /// </summary>
        [JsonIgnore]
        public string ImagePath => Singleton<Manager>.Instance.FindPath(BlockImagePath);

        /// <summary>
        /// Builds a new set on every access from the TileID of every entry in BlockDictionary.
        /// </summary>
        [JsonIgnore]
        public override System.Collections.Generic.HashSet<int> AlreadyUsedIds => new HashSet<int>(Singleton<Manager>.Instance.BlockDictionary.Select(p => p.Value.TileID));
        #endregion



        /// <summary>
        /// Every step that matches overwrites BlockSolidType, so when several legacy flags are set
        /// the last matching step wins. For example, IsSolid and IsSlope both true ends as Slope.
        /// Returns true if any value changed.
        /// </summary>
        public bool Repair(IContainerBase ContainerBase)
        {
            bool repaired = false;
            // repaired is passed by reference so the symbol helper can flag a change to LinkedMap.
            LinkedMap = LinkedMap.FixSymbol(ref repaired);
            
            if (BlockSolidType == BlockSolidType.SolidShootThrough)
            {
                BlockSolidType = BlockSolidType.Solid;
                repaired = true;
            }

            if (IsPlatform)
            {
                IsPlatform = false;
                // IsSolid is cleared here so the IsSolid step that follows does not turn Platform
                // into Solid.
                if (IsSolid)
                {
                    IsSolid = false;
                    BlockSolidType = BlockSolidType.Platform;
                }
                else
                    BlockSolidType = BlockSolidType.PlatformDropThrough;
                repaired = true;
            }
            if (IsSolid)
            {
                IsSolid = false;
                BlockSolidType = BlockSolidType.Solid;
                repaired = true;
            }
            if (ShootOver)
            {
                ShootOver = false;
                BlockSolidType = BlockSolidType.SolidShootThrough;
                repaired = true;
            }
            if(IsSlope)
            {
                IsSlope = false;
                BlockSolidType = BlockSolidType.Slope;
                repaired = true;
            }
           
           return repaired;
        }

    }
}
