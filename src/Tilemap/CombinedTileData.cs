/*
 * Combines the tile ids stacked on one map cell into a CombinedTileData, and resolves each id
 * through IGameMap.GetTileData into a TiledData. A TiledData ties an absolute id to its TiledSet,
 * its per-tile XML properties and its animation. GetTileBitmaps gathers the tileset images and
 * relative ids in background-then-foreground order, folding per-quadrant priority flags into 2x2
 * arrays as it goes. The animation queries look only at background tiles and mostly take the first
 * animated one; Verify rejects cells with several animated layers, or with animation together with
 * foreground tiles. SharedDataDict caches one SharedCombinedTileData per UniqueID, so cells with
 * identical tile lists share it.
 */
using Assets.Scripts;
using Assets.Scripts.Containers;
using Assets.Scripts.Export.GameMap;
using BigGustave;
using Scorpion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scorpion.Import.Tiled
{
	public class SharedCombinedTileData
	{
		public bool HasMDForegroundTiles = false;
	}
	public class CombinedTileData//acts as a unique key to everything on this layer.
	{
		public List<int> BackgroundTiles = new List<int>();
		public List<string> BackgroundLayers = new List<string>();
		public List<int> Objects = new List<int>();
		public List<int> ForegroundTiles = new List<int>();
		public bool HasSpecialTiles = false;
		/// <summary>
		/// Indexed [x, y] by quadrant, with x 0 the left half and y 0 the top half, matching
		/// TiledData.HighPriority.
		/// </summary>
		public bool[,] HighPriorityForeground = new bool[2, 2];
		public bool[,] HighPriorityBackground = new bool[2, 2];
		public int[,] NameTable = new int[2, 2];
		public int[,] NameTableSpecial = new int[2, 2];
		internal int NeoGeoNameTable = 0;
		/// <summary>
		/// The priority arrays are not reset here, so flags set or cleared by an earlier call
		/// remain. The counter i separates background entries from foreground ones by position in
		/// AllTiles. With no foreground tiles, HighPriorityForeground keeps whatever it started
		/// with.
		/// </summary>
		public List<BigGustave.Png> GetTileBitmaps(IGameMap gameMap, out List<int> tiles, out List<TiledData> tilesDataList)
		{

			List<BigGustave.Png> tileBitmaps = new List<BigGustave.Png>();
			//get the highest tile priority from all tiles within this layer (so it takes in to account the BG & FG tile sets)
			tilesDataList = new List<TiledData>();
			tiles = new List<int>();
			int i = 0;
			foreach (var t in AllTiles())
			{
				var d = gameMap.GetTileData(t);
				tilesDataList.Add(d);
				tiles.Add(d.RelativeId);//yes, bg,bg,fg,fg
				tileBitmaps.Add(d.TileSet.png);
				for (int x = 0; x < 2; ++x)
				{
					for (int y = 0; y < 2; ++y)
					{
						if (i < BackgroundTiles.Count) //background
						{
							if (d.HighPriority(x, y, false))
								HighPriorityBackground[x, y] = true;
						}
						else
						{//foreground tiles override so a bg tile can't disable fg priority.
						 //though that kills the ability to have both a background priotity && foreground priority, but that's so edge-case.
							if (!d.HighPriority(x, y, true))
								HighPriorityForeground[x, y] = false;
						}
					}
				}
				++i;

			}
			return tileBitmaps;
		}

		/// <summary>
		/// Static and keyed by UniqueID; the getter below only ever adds entries.
		/// </summary>
		public static Dictionary<string, SharedCombinedTileData> SharedDataDict = new Dictionary<string, SharedCombinedTileData>();
		public SharedCombinedTileData SharedData
		{
			get
			{
				if (SharedDataDict.TryGetValue(UniqueID, out var val))
					return val;
				SharedDataDict[UniqueID] = val = new SharedCombinedTileData();
				return val;
			}
		}
		/// <summary>
		/// Foreground priority starts true because GetTileBitmaps can only clear it; background
		/// priority starts false because it can only be set.
		/// </summary>
		public CombinedTileData()
		{
			HighPriorityForeground[0, 0] =
			HighPriorityForeground[1, 0] =
			HighPriorityForeground[0, 1] =
			HighPriorityForeground[1, 1] = true;
		}
		public CombinedTileData(List<int> bgTiles, TileAnimation baseAnimation)
		{//hacky method for picking up inherited animation for neo geo AutoAnimation
			// The caller's list is stored by reference, and foreground priority stays false with
			// this constructor.
			BackgroundTiles = bgTiles;
			BaseAnimation = baseAnimation;
		}

		public string UniqueID
		{
			get
			{
				// Background tiles [5, 12] with foreground [3] give "b5b12f3". The letters keep
				// [1, 23] distinct from [12, 3] and a background 5 distinct from a foreground 5.
				// The string is rebuilt on every read.
				string str = "";
				foreach (var i in BackgroundTiles)
					str += "b" + (i);
				foreach (var i in ForegroundTiles)
					str += "f" + (i);
				return str;
			}
		}

		internal bool IsAnimatedProperty(IGameMap data)
		{
			// Only the first animated background tile decides the answer.
			for (int i = 0; i < BackgroundTiles.Count; i++)
			{
				var t = BackgroundTiles[i];
				TiledData d = data.GetTileData(t);
				if (d.Animation.Frames.Count > 0)
				{
					if (d.AnimateProperties)
						return true;
					else
						return false;
				}
			}
			return false;
		}
		internal bool IsNeoAutoAnim(IGameMap data)
		{
			// Only the first background tile is checked.
			if (BackgroundTiles.Count == 0) return false;
			var t = BackgroundTiles[0];
			TiledData d = data.GetTileData(t);
			return d.Neo_AutoAnim;
		}
		internal TileAnimation GetAnimation(IGameMap data)
		{
			// An animation given to the constructor wins. Otherwise the first animated background
			// tile is used, and if there is none a new empty animation comes back, never null.
			if (BaseAnimation != null)
				return BaseAnimation;

			for (int i = 0; i < BackgroundTiles.Count; i++)
			{
				var t = BackgroundTiles[i];
				TiledData d = data.GetTileData(t);
				if (d.Animation.Frames.Count > 0)
					return d.Animation;
			}
			return new TileAnimation();
		}
		internal List<TileAnimationFrame> GetAnimatedFrames(IGameMap data)
		{
			for (int i = 0; i < BackgroundTiles.Count; i++)
			{
				var t = BackgroundTiles[i];
				TiledData d = data.GetTileData(t);
				if (d.Animation.Frames.Count > 0)
					return d.Animation.Frames;
			}
			// Unlike GetAnimation, this returns null when no background tile is animated.
			return null;
		}
		internal bool IsAnimated(IGameMap data)
		{
			return AnimatedTileLayers(data).Count > 0;
		}
		internal List<string> AnimatedTileLayers(IGameMap data)
		{
			List<string> tiles = new List<string>();
			for (int i = 0; i < BackgroundTiles.Count; i++)
			{
				var t = BackgroundTiles[i];
				TiledData d = data.GetTileData(t);
				if (d.Animation.Frames.Count > 0)
					tiles.Add(BackgroundLayers[i]);
			}
			return tiles;
		}
		internal int AnimatedTileIndex(IGameMap data)
		{
			for (int i = 0; i < BackgroundTiles.Count; i++)
			{
				var t = BackgroundTiles[i];
				TiledData d = data.GetTileData(t);
				if (d.Animation.Frames.Count > 0)
					return BackgroundTiles[i];
			}
			// Callers should check IsAnimated first.
			throw new Exception("Missing animated tile index!");
		}
		internal int AnimationFrameCount(IGameMap data)
		{
			int frameCount = 0;
			for (int i = 0; i < BackgroundTiles.Count; i++)
			{
				var t = BackgroundTiles[i];
				TiledData d = data.GetTileData(t);
				// Frames are summed over all background tiles, so a 4-frame tile beside a still
				// tile gives 4.
				frameCount = frameCount + d.Animation.Frames.Count;
			}
			return frameCount;
		}
		internal CombinedTileData Verify(IGameMap data, string mapName, int x, int y)
		{
			var animatedTiles = AnimatedTileLayers(data);
			if (animatedTiles.Count > 1)
				throw new SimpleException(string.Format("There can't be more than one animation on a tile, check map '{0}' at {1}x{2} (layers: {3})", mapName, x, y, string.Join(",", animatedTiles)));
			if (animatedTiles.Count > 0 && ForegroundTiles.Count > 0)
				throw new SimpleException(string.Format("Animated tiles must not have any foreground layers, check map '{0}' at {1}x{2}", mapName, x, y));

			// Returns this so it can be chained at construction.
			return this;
		}
		internal List<int> AllTiles()
		{
			List<int> all = new List<int>();
			all.AddRange(BackgroundTiles);
			all.AddRange(ForegroundTiles);
			return all;
		}
		internal List<int> GetCombinedTileAnimation(IGameMap data, int frameOffset)
		{
			List<int> newTiles = new List<int>();
			for (int i = 0; i < BackgroundTiles.Count; i++)
			{
				int t = BackgroundTiles[i];
				TileAnimation d = data.GetTileData(t).Animation;
				if (d.Frames.Count > 0)
				{
					// frameOffset must be below the animated tile's frame count. Still tiles keep
					// their own id, and foreground tiles are not included.
					newTiles.Add(d.Frames[frameOffset].TileID);
				}
				else
				{
					newTiles.Add(t);
				}
			}
			return newTiles;
		}
		/// <summary>
		/// Set only by the two-argument constructor.
		/// </summary>
		private TileAnimation BaseAnimation = null; //for cloning into a multi-layered animation
	}
	public class TileAnimation
	{
		public List<TileAnimationFrame> Frames = new List<TileAnimationFrame>();
	}
	public class TileAnimationFrame
	{
		public int TileID = 0;
		public int Delay = 0;
		public TiledData Data = null;
		internal int MemoryOffset = 0;
		internal int RawDelay = 0;
	}
	public class TiledData : Assets.Scripts.Containers.ContainerInterfaces.IHasPaletteLines
	{
		internal TiledSet TileSet;
		internal int AbsoluteId;
		/// <summary>
		/// With firstGid 1, absolute id 10 maps to relative id 9.
		/// </summary>
		internal int RelativeId => AbsoluteId - TileSet.firstGid;
		internal Scorpion.XML.Tile TileData;
		/// <summary>
		/// These shorthands give false, or null for ObjectLink, when the tile has no XML data.
		/// </summary>
		internal bool Neo_AutoAnim => TileData != null && TileData.Neo_AutoAnim;
		internal bool IsSolid => TileData != null && TileData.IsSolid;
		internal bool IsPlatform => TileData != null && TileData.IsPlatform;
		internal string ObjectLink => TileData?.Name;
		internal bool AnimateProperties => TileData != null && TileData.AnimateProperties;
		internal bool HighPriority(int x, int y, bool isForeground)
		{
			// Quadrant x 0, y 0 is top-left, 0,1 bottom-left, 1,0 top-right and 1,1 bottom-right.
			if (TileData == null) return false;
			if (isForeground)
			{
				return x == 0 ? (y == 0 ? TileData.MD_FG_Priority_TL : TileData.MD_FG_Priority_BL)
					: (y == 0 ? TileData.MD_FG_Priority_TR : TileData.MD_FG_Priority_BR);
			}
			else
			{
				return x == 0 ? (y == 0 ? TileData.MD_BG_Priority_TL : TileData.MD_BG_Priority_BL)
					 : (y == 0 ? TileData.MD_BG_Priority_TR : TileData.MD_BG_Priority_BR);
			}
		}
		/// <summary>
		/// The tile's name is looked up in the compiler's block table, with a null result when the
		/// name is missing or not registered; Actor does the same with actors.
		/// </summary>
		internal Assets.Scripts.Export.GameBlock.GameBlock Block => (ObjectLink != null ? Assets.Scripts.Compiler.Compiler_Base.Instance.Blocks.ContainsKey(ObjectLink) : false) ? Assets.Scripts.Compiler.Compiler_Base.Instance.Blocks[ObjectLink] : null;
		internal Scorpion.Export.GameActor Actor => (ObjectLink != null ? Assets.Scripts.Compiler.Compiler_Base.Instance.Actors.ContainsKey(ObjectLink) : false) ? Assets.Scripts.Compiler.Compiler_Base.Instance.Actors[ObjectLink] : null;
		public int? GetPaletteLine(Assets.Scripts.Compiler.Compilers compiler, int tilex = 0, int tiley = 0)
		{
			if (TileData == null)
				return null;
			// The neogeo target uses one palette per tile and ignores the quadrant; the other
			// targets pick a line per quadrant as HighPriority does.
			if (compiler == Assets.Scripts.Compiler.Compilers.neogeo) return TileData.Neo_Palette;
			return tilex == 0 ?
				tiley == 0 ? TileData.MD_Palette_TL : TileData.MD_Palette_BL
				: tiley == 0 ? TileData.MD_Palette_TR : TileData.MD_Palette_BR;
		}
		internal TileAnimation Animation = new TileAnimation();
	}
	public class TiledSet
	{
		public string source;
		public int firstGid;
		public TilesetContainer data = null;
		internal BigGustave.Png png;
		/// <summary>
		/// The path is relative to the project path; FolderPath requires data to be set.
		/// </summary>
		public string RelativeFolderPath => Functions.FixPath(Functions.GetRelativePath(SaveData.ProjectPath, FolderPath));
		public string FolderPath => Functions.FixPath(System.IO.Path.GetDirectoryName(data.FilePath) + "//");
	}
}
