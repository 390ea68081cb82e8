/*
 * Turns each project block into the header record that scripts find by its numeric ID. Import
 * registers a block with the compiler, the debug database and a script constant, loads its image
 * and, for slope blocks, builds a mask for each pixel column. ExportAll later serializes the
 * blocks in NumericID order through the virtual Export. The platform subclasses chosen in Import
 * fill image addresses into the cached BlockHeader before the base Export serializes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BigGustave;
using L = System.Linq.Enumerable;
using VMLabel = Assets.Scripts.VM.VM_Label;

namespace Assets.Scripts.Export.GameBlock
{
    public class GameBlock
    {
        public string ID;
        public short NumericID;
        public BlockContainer Container;

        internal int AssetBundleId;
        internal Png BlockImage;
        internal List<System.Drawing.Color> Palette;
        internal Scorpion.Entities.GraphicModes GfxMode;

        /// <summary>
        /// Without a container, each read returns a fresh default Block, so changes made to it are
        /// not kept.
        /// </summary>
        public Scorpion.Entities.Block Data => Container == null ? new Scorpion.Entities.Block() : Container.Data;

        private CaldaZa.Scorpion_BlockData _blockHeader;

        /// <summary>
        /// Holds one entry per pixel column of the 16×16 block; bit j is set when row j of that
        /// column is opaque.
        /// </summary>
        public int[] Slope = new int[16];


        public static GameBlock Import(string id, BlockContainer container, Scorpion.Entities.GraphicModes gfxMode, List<System.Drawing.Color> palette, int assetBundleId, DebugDatabase debug)
        {
            GameBlock NewBlock;

            // The subclass decides how Export writes image data for the target platform; other
            // targets get the base class, which writes only the header.
            switch (Manager.Compiler)
            {
                case Compiler.Compilers.amiga:
                    NewBlock = new GameBlockAmiga();
                    break;
                case Compiler.Compilers.megadrive:
                    NewBlock = new GameBlockMegaDrive();
                    break;
                case Compiler.Compilers.neogeo:
                    NewBlock = new GameBlockNeoGeo();
                    break;
                default:
                    NewBlock = new GameBlock();
                    break;
            }

            NewBlock.ID = id.TrimToLowerInvariant();
            // The ID is the block count before this block is added, so blocks get 0, 1, 2… in
            // import order, the same order ExportAll writes them in.
            NewBlock.NumericID = (short)Compiler.Compiler_Base.Instance.Blocks.Count;
            NewBlock.Container = container;
            NewBlock.AssetBundleId = assetBundleId;
            NewBlock.Palette = palette;
            NewBlock.GfxMode = gfxMode;

            // Add it to the debug database
            debug.Blocks[NewBlock.NumericID] = NewBlock.ID;

            // Create a constant for coders to access the block's ID
            new VM.VM_Constant(NewBlock.ID, NewBlock.NumericID, "block");

            // Add it to Blocks
            Compiler.Compiler_Base.Instance.Blocks.Add(NewBlock.ID, NewBlock);

            // A single slope block is enough to turn slope handling on for the whole compile.
            if (NewBlock.Data.SuggestSlope)
                Compiler.Compiler_Base.Instance.CanUseSlopes = true;

            if (!System.IO.File.Exists(NewBlock.Data.ImagePath))
                throw new SimpleException("Missing image for block " + NewBlock.ID);

            NewBlock.BlockImage = Functions_Drawing.LoadPng(NewBlock.Data.ImagePath);

            if (NewBlock.Data.SuggestSlope)
            {
                for (int i = 0; i < 16; ++i)
                {
                    for (int j = 0; j < 16; ++j)
                    {
                        // Example: if only the bottom four rows of column i are opaque, bits 12 to
                        // 15 are set and Slope[i] is 0xF000.
                        if (NewBlock.BlockImage.IsPixelOpaque(NewBlock.Data.X + i, NewBlock.Data.Y + j, 0, out byte Alpha))
                            NewBlock.Slope[i] |= (1 << j);
                    }
                }
            }            

            return NewBlock;
        }

        /// <summary>
        /// Serializes the cached BlockHeader at the fixed record size; the overrides set its
        /// addresses first and then call this.
        /// </summary>
        protected virtual IEnumerable<byte> Export(Compiler.Compiler_Base compiler)
        {
            return Functions.GetBytes(BlockHeader, CaldaZa.Scorpion_BlockData.SizeOf);
        }
        

        /// <summary>
        /// Returns the records joined in NumericID order; with toCartridge the same bytes are also
        /// added to the cartridge as an uncrunched bank.
        /// </summary>
        internal static List<byte> ExportAll(Compiler.Compiler_Base compiler, bool toCartridge = false)
        {
            List<byte> Export = new List<byte>();

            // Iterate over list of blocks ordered by their index, as expected by scripts
            foreach (GameBlock Block in compiler.Blocks.Values.OrderBy(p => p.NumericID))
            {
                Export.AddRange(Block.Export(compiler));
            }

            // Add up to final ROM if needed, or else caller function should do what it needs
            if (toCartridge)
                compiler.Cartridge.AddBank("PB", 0, Export.ToArray(), Scorpion.Entities.CrunchMode.NoCrunch, "Project blocks");

            return Export;
        }

        /// <summary>
        /// The header is built on first read and cached, so later reads see the Address and
        /// MaskAddress values that subclasses set, but changes made to Data afterwards are not
        /// picked up.
        /// </summary>
        public CaldaZa.Scorpion_BlockData BlockHeader
        {
            get
            {
                if (_blockHeader == null)
                {                    
                    _blockHeader = new CaldaZa.Scorpion_BlockData()
                    {
                        AssetBundle = Data.IsInvisible ? -1 : AssetBundleId,
                        IsSolid = (CaldaZa.BlitzByte)(Data.SuggestIsSolid),
                        IsPlatform = (CaldaZa.BlitzByte)(Data.SuggestIsPlatform),
                        IsSlope = (CaldaZa.BlitzByte)(Data.SuggestSlope),
                        HitDivert = VMLabel.TryGetOffsetSafe(Data.Divert_PlayerHit, "Player hit event for block " + ID),
                        OverlapDivert = VMLabel.TryGetOffsetSafe(Data.Divert_PlayerOverlap, "Player overlap event for block " + ID)
                    };

                    if (Data.ReplaceTileProperties)
                        _blockHeader.Flags |= (int)Scorpion.Entities.BlockFlags.IgnoreAttributes;

                    if (Data.FastBlit)
                        _blockHeader.Flags |= (int)Scorpion.Entities.BlockFlags.FastBlit;

                    // Without a container, both the player and collider diverts point at the
                    // internal passthrough label.
                    if (Container != null)
                    {
                        _blockHeader.PlayerDivert = VMLabel.TryGetOffsetSafe(Container.PlayerCollisionCodeblock, "Player collision event for block " + ID);
                        _blockHeader.ColliderDivert = VMLabel.TryGetOffsetSafe(Container.ActorCollisionCodeblock, "Block collider event for block " + ID);
                        _blockHeader.Tag = Compiler.Compiler_Base.ParseTag(Container.SuggestedTag);
                    }
                    else
                        _blockHeader.PlayerDivert = _blockHeader.ColliderDivert = VMLabel.TryGetOffset("block_coll_passthru", "Internal block passthrough");

                    if (!string.IsNullOrWhiteSpace(Data.OnAnimationFrame))
                    {
                        Compiler.Compiler_Base.Instance.Blocks.TryGetValue(Data.OnAnimationFrame, out var Animated);

                        // A name that matches another block is stored as that block's ID negated,
                        // so ID 5 becomes -5; any other name is looked up as a codeblock label.
                        if (Animated != null)
                            _blockHeader.OnAnimationFrame = -Animated.NumericID;
                        else
                            _blockHeader.OnAnimationFrame = VMLabel.TryGetOffsetSafe(Data.OnAnimationFrame, "Block animation event for " + ID);
                    }

                    for (int i = 0; i < 16; ++i)
                        _blockHeader.Slope[i] = Slope[i];
                }

                return _blockHeader;
            }
        }
    }
}
