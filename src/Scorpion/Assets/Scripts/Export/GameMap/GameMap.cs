/*
 * Builds a Tiled map into the byte banks that make up a level: tile flags, block ids, a row
 * lookup, events, camera bounds, path nodes, actor spawns and a header. Import creates the
 * subclass that matches the compiler and registers the map. ProcessMapTiles must run before the
 * tile, block and actor queries, because it fills TileMap, Tilesets, the tile-data cache and the
 * dedup dictionaries. MapRoot and ActorList are built lazily on first access. ProcessObjects
 * changes both of them (node, event and bounds counts, plus template spawns), so it has to run
 * before ExportHeaderAndActors serializes them. All exported grids use padded coordinates: a
 * border of Padding plus the container's own padding on each side.
 */
using CaldaZa;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Export.GameBlock;
using Assets.Scripts.ScorpionImage;
using Assets.Scripts.VM;
using Scorpion.Entities;
using Scorpion.Import.Tiled;
using Scorpion.XML;
using Math = System.Math;
using Word = CaldaZa.BlitzWord;
using Byte = CaldaZa.BlitzByte;
using Frame = Scorpion.XML.Frame;

namespace Assets.Scripts.Export.GameMap
{
    public partial class GameMap<T> : IGameMap where T : Compiler.Compiler_Base
	{
		/// <summary>
		/// Import trims and lowercases this before storing it. It is the key in MapsAndAssetBundles
		/// and appears in every error message.
		/// </summary>
		public string ID { get; set; }
		public List<Color> CustomPalette { get; set; }
		/// <summary>
		/// Import sets this to the registry count before the map is added, so ids are dense in
		/// import order. Id 0 is skipped by ExportAll. Exported banks are indexed by this value.
		/// </summary>
		public short NumericID { get; set; }
		/// <summary>
		/// A null container marks an asset bundle rather than a level, both for ExportAll and for
		/// the VM constant kind set in Import.
		/// </summary>
		public MapContainer Container { get; set; }

		/// <summary>
		/// Stores tileset data, gid offsets, loaded PNGs, etc
		/// </summary>
		readonly Dictionary<int, TiledData> _tileDataDict = new Dictionary<int, TiledData>();
		/// <summary>
		/// Tilesets are appended in the order the map file lists them. The range search in
		/// GetTileData assumes their firstGid values ascend in that order.
		/// </summary>
		private List<TiledSet> Tilesets = new List<TiledSet>();

		public T compiler;
		/// <summary>
		/// Maps a combined tile's UniqueID, and on Amiga also "uniqueId:frame", to a sequential
		/// index. The empty key is pre-seeded as 0, so the first real tile added by ProcessMapTiles
		/// gets 1.
		/// </summary>
		public Dictionary<string, int> BGTilesDict = new Dictionary<string, int> { { "", 0 } };
		/// <summary>
		/// Holds one representative CombinedTileData per BGTilesDict-style key. The empty key maps
		/// to a blank tile.
		/// </summary>
		public Dictionary<string, CombinedTileData> LookUp = new Dictionary<string, CombinedTileData> { { "", new CombinedTileData() } };
		/// <summary>
		/// Maps each "uniqueId:frame" key to its animation. ProcessMapTiles throws if the same key
		/// is reached with a different animation object.
		/// </summary>
		public Dictionary<string, TileAnimation> AnimFrames = new Dictionary<string, TileAnimation>();
		internal PaletteDictionary PaletteDictionary;

		private Scorpion_MapRoot _mapRoot;
		private List<Scorpion_ActorSpawnData> _actorList;

		/// <summary>
		/// Actual map data.
		/// </summary>
		public CombinedTileData[,] TileMap;
		/// <summary>
		/// The fixed one-tile border. GetTileData marks only this outermost ring solid; the
		/// container's extra padding inside it stays non-solid.
		/// </summary>
		public const int Padding = 1;
		public const int MaxMapWidth = 642, MaxMapHeight = 642;

		/// <summary>
		/// Passed to HeaderSetup when MapRoot is first built, so an override must be usable at that
		/// point.
		/// </summary>
		public virtual int BackgroundPanelId { get { return NumericID; } }

		public Scorpion_MapRoot MapRoot {
			// Built on first access. HeaderSetup reads Container, CustomPalette and the project
			// settings, so those must be set by then.
			get { return _mapRoot ?? (_mapRoot = HeaderSetup(BackgroundPanelId)); }
		}


		public List<Scorpion_ActorSpawnData> ActorList {
			// Built on first access from TileMap, so ProcessMapTiles must already have run.
			// ProcessObjects then appends template spawns after the tile-placed ones.
			get { return _actorList ?? (_actorList = PrepareActorList()); }
		}

		/// <summary>
		/// Each side's padding is the fixed border plus the container's value; for example, a
		/// container LeftPadding of 2 gives 3 tiles.
		/// </summary>
		public int LeftPadding { get {return Padding + Container.Data.LeftPadding;} } //x
		public int RightPadding { get { return Padding + Container.Data.RightPadding; } } //w - rp
		public int TopPadding { get {return Padding + Container.Data.TopPadding;} } //y
		public int BottomPadding { get {return Padding + Container.Data.BottomPadding;} } //h - b


		public GameMap(T Compiler) {
			compiler = Compiler;
		}

		/// <summary>
		/// Returns the NumericID of the map named by Container.Parent when that name is registered,
		/// otherwise this map's own id. As a side effect it adopts the parent's CustomPalette. Only
		/// one level of parenting is allowed: a parent that has its own parent throws. An
		/// unregistered parent name falls back silently to this map's id.
		/// </summary>
		protected int GetBundleId()
		{
			IGameMap gameMap = this;
			string parent = Container.Parent;
			if (!String.IsNullOrWhiteSpace(parent) && compiler.MapsAndAssetBundles.ContainsKey(parent))
			{
				gameMap = compiler.MapsAndAssetBundles[parent];
				CustomPalette = gameMap.CustomPalette;
				if (!String.IsNullOrWhiteSpace(gameMap.Container?.Parent))
					throw new SimpleException(ID + " is parented to another child map, " + gameMap.ID);
			}
			return (gameMap).NumericID;
		}

		/// <summary>
		/// Resolves a global tile id to its tileset by checking consecutive firstGid ranges, then
		/// caches the result. Ids cached by ProcessMapTiles (id 0 and every tile listed in a
		/// tileset) return their richer entry instead. Example: firstGids 1 and 513 with id 600;
		/// i=0 tests 600&lt;513, which is false, so the id falls through to the last tileset.
		/// </summary>
		public TiledData GetTileData(int id) {
			if (!_tileDataDict.ContainsKey(id))
			{
				// The loop stops one before the end because each test needs the next tileset's
				// firstGid. Anything at or above the last firstGid is handled after the loop.
				for (int i = 0; i < Tilesets.Count - 1; i++)
				{
					if (id >= Tilesets[i].firstGid && id < Tilesets[i + 1].firstGid)
					{
						_tileDataDict.Add(id, new TiledData { TileSet = Tilesets[i], AbsoluteId = id });
						return _tileDataDict[id];
					}
				}
				_tileDataDict.Add(id, new TiledData { TileSet = Tilesets[Tilesets.Count - 1], AbsoluteId = id });
			}
			return _tileDataDict[id];
		}
		
		/// <summary>
		/// Export all maps for a given compiler.
		/// </summary>
		public static void ExportAll(T compiler)
		{
			// Maps are processed in NumericID order, so banks come out in import order. The
			// project name table is written once, after all maps.
			foreach (IGameMap map in compiler.MapsAndAssetBundles.Values.OrderBy(p => p.NumericID))
			{
				if (map.NumericID == 0) continue; //default map, does not export
				if (map.Container == null) continue; //asset bundle, is not a level
				map.Export();
			}
			compiler.ExportProjectNameTable();
		}

		/// <summary>
		/// Picks the map subclass by the compiler's runtime type and throws for any other compiler.
		/// The map is registered under its lowercased ID. If that ID is already present,
		/// Dictionary.Add throws, but only after the debug entry and VM constant have been created.
		/// </summary>
		public static IGameMap Import(Compiler.Compiler_Base compiler, string id, MapContainer container, List<Color> customPalette, DebugDatabase debug)
		{
			IGameMap gameMap;
			switch (compiler)
			{
				case Compiler_Amiga amiga:
					gameMap = new GameMapAmiga(amiga);
					break;
				case Compiler_MegaDrive md:
					gameMap = new GameMapMegaDrive(md);
					break;
				case Compiler_NeoGeo ng:
					gameMap = new GameMapNeoGeo(ng);
					break;
				default:
					throw new Exception("Unsupported compiler for maps: " + compiler);
			}
			gameMap.ID = id.TrimToLowerInvariant();
			gameMap.CustomPalette = customPalette;

			// The id equals the number of maps and bundles imported before this one, narrowed to
			// short.
			gameMap.NumericID = (short)compiler.MapsAndAssetBundles.Count;
			gameMap.Container = container;

			// The debug table keeps the id as given, without trimming or lowercasing.
			debug.Levels[gameMap.NumericID] = id;

			new VM_Constant(gameMap.ID, gameMap.NumericID, gameMap.Container == null ? "assetbundle" : "level");

			compiler.MapsAndAssetBundles.Add(gameMap.ID, gameMap);

			return gameMap;

		}

		/// <summary>
		/// Prepares the object bytes.
		/// </summary>
		public void ProcessObjects(GraphicModes gfxMode, out byte[] outEventData, out byte[] outPathData)
		{
			//create event data
			List<Scorpion_Event> events = new List<Scorpion_Event>();
			// Objects are sorted into three kinds: polylines become looping path nodes, template
			// objects become actor spawns, and every other object becomes an event zone and/or a
			// camera bounds rectangle.
			List<Scorpion_CameraBounds> boundsList = new List<Scorpion_CameraBounds>();
			int onceOnlyCount = 0;

			//add paths and cameras first
			List<byte> pathDat = new List<byte>();
			// Slot 0 of the path data and of the event list is a blank record. MapRoot.NodeCount
			// starts at 1, so real nodes begin at 1 and 0 can mean "no node".
			Scorpion_Path_Node nullNode = new Scorpion_Path_Node();
			pathDat.AddRange(nullNode.GetBytes(Scorpion_Path_Node.SizeOf));
			events.Add(new Scorpion_Event());

			foreach (Scorpion.XML.Object mapObject in Container.Data.objects)
			{
				int onceOnlyId;
				if (mapObject.line != null) {
					// startNode is the index the line's first node will receive. The last point
					// links back to it, so every line forms a closed loop. Example: with NodeCount
					// 1 and three points, the nodes become 1, 2 and 3, with NextNode 2, 3 and 1.
					int startNode = MapRoot.NodeCount;
					List<UnityEngine.Vector2> points = mapObject.line.pointsList;
					for (int i = 0; i < points.Count; i++) {
						UnityEngine.Vector2 nodePoint = points[i];
						Scorpion_Path_Node node = new Scorpion_Path_Node {
							X = (int)(mapObject.x + nodePoint.x),
							Y = (int)(mapObject.y + nodePoint.y),
						};

						// Tile coordinates assume 16-pixel tiles and use integer division, which
						// truncates toward zero.
						node.TileX = (Word)(node.X / 16);
						node.TileY = (Word)(node.Y / 16);

						MapRoot.NodeCount += 1;

						if (i == points.Count - 1) {
							node.NextNode = startNode;
						} else {
							node.NextNode = MapRoot.NodeCount;
						}

						pathDat.AddRange(node.GetBytes(Scorpion_Path_Node.SizeOf));
					}
				} else if (!string.IsNullOrWhiteSpace(mapObject.template)) {
					// The template path is reduced to its lowercased file name without extension.
					// The object is silently ignored unless both actor registries contain that
					// name.
					string template = Path.GetFileNameWithoutExtension(mapObject.template).TrimToLowerInvariant();
					if (Compiler_Base.Instance.Actors.TryGetValue(template, out var locatedActor)) {
						if (Manager.Instance.ActorDictionary.TryGetValue(template, out var actor)) {

							// The origin starts at the Tiled object position and is shifted by the
							// first frame's edge rectangle and handle. Example: x=100, y=200, box
							// X=2, Y=4, Height=28, handle 8,16 gives originX 100-2-8=90 and
							// originY 200-4-(16+28)=152.
							int originX = (int)mapObject.x;
							int originY = (int)mapObject.y;

							var animation = actor.DefaultAnimation(true);
							if (animation != null && animation.FrameCount > 0)
							{
								var frame = animation.GetFrame(0);
								try
								{
									var box = actor.IconImageBase.EdgeRectangle(animation, frame.XFlipped, frame.TransparentModulus(gfxMode), int.MaxValue);
									originX -= box.X;
									originY -= box.Y;
									originX -= animation.GetFrame(0).HandleX;
									originY -= animation.GetFrame(0).HandleY + box.Height;
								}
								catch (Exception) { }
							}

							// Template spawns use a fixed RespawnMode of 3 and start from the
							// actor's default VarData.
							var spawnData = new Scorpion_ActorSpawnData {
								ActorType = (Word)locatedActor.NumericID,
								RespawnMode = 3,
								VarData = locatedActor.GetVarData()
							};
							spawnData.VarData.OriginX = (Word)originX;
							spawnData.VarData.OriginY = (Word)originY;

							// A spawn divert takes priority over a timer divert. Only the timer
							// branch sets Yield.
							if (!string.IsNullOrWhiteSpace(actor.Data.DivertSpawn)) {
								spawnData.YieldTo = VM_Label.TryGetOffsetSafe(actor.Data.DivertSpawn, "Spawn event for actor template on map " + ID);
							} else if (!string.IsNullOrWhiteSpace(actor.Data.DivertTimer)) {
								spawnData.YieldTo = VM_Label.TryGetOffsetSafe(actor.Data.DivertTimer, "Timer event for actor template on map " + ID);
								spawnData.Yield = (Word)actor.Data.DivertTimerFrames;
							}

							// Per-object properties override the actor defaults. Names are matched
							// case-insensitively, and blank values or unknown names are ignored. A
							// yield_destination property replaces any divert target set above.
							foreach (Property prop in mapObject.properties) {
								if (!string.IsNullOrWhiteSpace(prop.value)) {
									switch (prop.name.TrimToLowerInvariant()) {
										case "var1":
											spawnData.VarData.Var1 = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "var2":
											spawnData.VarData.Var2 = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "var3":
											spawnData.VarData.Var3 = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "var4":
											spawnData.VarData.Var4 = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "var5":
											spawnData.VarData.Var5 = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "var6":
											spawnData.VarData.Var6 = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "controller":
											spawnData.VarData.Controller = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "yield_delay":
											spawnData.Yield = (Word)Compiler.Compiler_Base.ParseTag(prop.value);
											break;
										case "yield_destination":
											spawnData.YieldTo = VM_Label.TryGetOffsetSafe(prop.value, "Timer event for actor template on map " + ID);
											break;
									}
								}
							}

							// The yield is converted with FixFrames and then clamped to at least
							// 1, so an unset delay becomes 1.
							spawnData.Yield = (Word)Math.Max(1, ProjectManager.ProjectContainer.FixFrames(spawnData.Yield, 0));

							ActorList.Add(spawnData);
						}
					}
				} else {
					// Once-only events are numbered 0 to 31 in object order, and a 33rd throws.
					// Other events carry -1 narrowed to Byte.
					onceOnlyId = -1;
					if (mapObject.OnceOnly) {
						if (onceOnlyCount >= 32) throw new SimpleException("More than 32 'once only' events is not currently supported, check map " + ID);
						onceOnlyId = onceOnlyCount;
						onceOnlyCount++;
					}
					// An unknown or empty EnableVariable leaves the address at 0.
					var (variable, _) = VM_Variable.TryGet(mapObject.EnableVariable);
					int variableAddress = 0;
					if (variable != null)
						variableAddress = variable.EncodedMemoryOffset;
					var mapEvent = new Scorpion_Event {
						Pushout = (Byte)mapObject.Pushout,
						OnceOnlyId = (Byte)onceOnlyId,
						X = (int)mapObject.x,
						Y = (int)mapObject.y,
						Width = (int)mapObject.width,
						Height = (int)mapObject.height,
						VariableAddress = (BlitzWord)variableAddress,
						OnEnter = VM_Label.TryGetOffsetSafe(mapObject.OnEnter, "On enter event for map " + ID),
						OnExit = VM_Label.TryGetOffsetSafe(mapObject.OnExit, "On exit event for map " + ID),
						OnInteract = VM_Label.TryGetOffsetSafe(mapObject.OnInteract, "On interact event for map " + ID),
						OnStay = VM_Label.TryGetOffsetSafe(mapObject.OnStay, "On stay event for map " + ID),
						EventTag = Compiler.Compiler_Base.ParseTag(mapObject.EventTag),
					};
					// A zone becomes an event only if it has a pushout or at least one handler. A
					// tag or variable alone does not keep it. A camera bounds zone is recorded
					// below either way.
					if (mapEvent.Pushout != 0 || mapEvent.OnEnter != 0 || mapEvent.OnStay != 0 || mapEvent.OnInteract != 0 || mapEvent.OnExit != 0)
						events.Add(mapEvent);
					if (mapObject.IsCameraBoundsZone) {
						boundsList.Add(
							new Scorpion_CameraBounds {
								XMin = (int)mapObject.x,
								YMin = (int)mapObject.y,
								XMax = (int)mapObject.x + (int)mapObject.width,
								YMax = (int)mapObject.y + (int)mapObject.height,
								VariableAddress = (BlitzWord)variableAddress
							}
						);
					}
				}
			}

			//write pass 2
			MapRoot.EventCount = events.Count;
			// EventCount includes the null record. Events are sorted by X with a stable sort, so
			// ties keep object order. Camera bounds follow the events in the same byte array.
			List<byte> eventDat = new List<byte>();
			foreach (Scorpion_Event eventData in events.OrderBy(p => p.X.value)) {
				eventDat.AddRange(eventData.GetBytes(Scorpion_Event.SizeOf));
			}
			// With no bounds zones, one rectangle covers the whole map in pixels (for example,
			// 40x28 tiles gives 640x448), and CameraBoundsCustom is left unset.
			if (boundsList.Count == 0) {
				boundsList.Add(
					new Scorpion_CameraBounds {
						XMax = Container.Data.width * 16,
						YMax = Container.Data.height * 16,
					});
			} else {
				MapRoot.CameraBoundsCustom = true;
			}

			MapRoot.CameraBoundsCount = (Byte)boundsList.Count;
			foreach (Scorpion_CameraBounds cameraBounds in boundsList.OrderBy(p => p.XMin.value)) {
				eventDat.AddRange(cameraBounds.GetBytes(Scorpion_CameraBounds.SizeOf));
			}

			outPathData = pathDat.ToArray();
			outEventData = eventDat.ToArray();
		}

		/// <summary>
		/// Prepares the map header.
		/// </summary>
        public void FinishHeaderSetup()
        {
            // Accessing MapRoot here builds the header if it does not exist yet.
            MapRoot.MapRestrictions = (Byte)MapRestrictionInt;
		}

		/// <summary>
		/// Sizes are stored as width-1 and height-1, as padded counts, and as pixel bounds based on
		/// 16-pixel tiles. NodeCount begins at 1 to reserve the null node. With SafetyRails
		/// enabled, a map narrower than the project width throws; for example, 16 tiles is 256
		/// pixels, which fails against a width of 320.
		/// </summary>
		public Scorpion_MapRoot HeaderSetup(int backgroundPanel)
        {
            var output = new Scorpion_MapRoot {
                Interface = new Scorpion_Interface(),
                WidthM1 = Container.Data.width - 1,
                HeightM1 = Container.Data.height - 1,
                WidthPadded = fullWidth,
                HeightPadded = fullHeight,
                MapBoundsX = Container.Data.width * 16,
                MapBoundsY = Container.Data.height * 16,

                TopPadding = (Byte)TopPadding,
                LeftPadding = (Byte)LeftPadding,
                RightPadding = (Byte)RightPadding,
                BottomPadding = (Byte)BottomPadding,

                NodeCount = 1, // Zero is a null
                Yield = Math.Max(1, ProjectManager.ProjectContainer.FixFrames(Container.DivertTimerFrames, 0)),
                YieldTo = VM_Label.TryGetOffsetSafe(Container.DivertTimer, "Level timer event on map " + ID),
                StartYield = ProjectManager.ProjectContainer.FixFrames(Container.StartUp_Delay, 0),

                BackgroundPanel = (Word)backgroundPanel,
			};
            output.Interface.Width = Container.Data.width;
            output.Interface.Height = Container.Data.height;

            // Palette lines hold 16 colors each, so a starting line of 2 gives a first color of
            // 32.
            output.Interface.FirstColor = (Word)(Compiler_Base.Instance.ProjectContainer.StartingPaletteLine * 16);
            output.Interface.TotalColors = (Word)(Compiler_Base.Instance.ProjectContainer.PaletteLines * 16);
			int projWidth = Manager.Instance.ProjectBase.Data.Width;
			if (Manager.Instance.ProjectBase.Data.SafetyRails && Container.Data.width*16 < projWidth)
				throw new SimpleException("NO EXTRA BUGS: Level " + ID + " needs to be at least as wide as the project X Resolution of " +
				                          projWidth);

			if (!String.IsNullOrWhiteSpace(Container.StartUp))
            {
                output.StartYieldTo = VM_Label.TryGetOffsetSafe(Container.StartUp, "Startup event on map " + ID);
            }

            // Copies up to 256 custom colors. Slots beyond CustomPalette.Count keep whatever
            // Scorpion_Interface gave them.
            for (int i = 0; i < 256; i++) {
                if (i < CustomPalette.Count) {
                    output.Interface.R[i] = CustomPalette[i].R;
                    output.Interface.G[i] = CustomPalette[i].G;
                    output.Interface.B[i] = CustomPalette[i].B;
                }
            }

			return output;
        }

        /// <summary>
        /// Produces one byte per padded cell, row by row, holding the block's NumericID narrowed to
        /// a byte, or 0 for padding and cells without a block. Each block found is recorded in
        /// UsedReferences, and two blocks in one cell throw.
        /// </summary>
        public byte[] GetMapBlocks()
        {
            var output = new byte[(fullHeight * fullWidth)];
            int cursor = 0;
            for (int y = 0; y < fullHeight; y++)
            {
                for (int x = 0; x < fullWidth; x++)
                {
                    GameBlock.GameBlock block = null;
                    if (x >= LeftPadding && y >= TopPadding
											&& x < fullWidth - RightPadding && y < fullHeight - BottomPadding)
                    {
                        // TileMap is indexed by unpadded coordinates, hence the padding
                        // subtraction.
                        var tile = TileMap[x - LeftPadding, y - TopPadding];
                        if (tile != null)
                        {
                            foreach (var objectId in tile.Objects)
                            {
                                var tileData = GetTileData(objectId);
                                if (tileData.Block != null)
                                {
                                    if (block != null) {
                                        MapTileError("Multiple blocks in one tile are not allowed", x - LeftPadding, y - TopPadding);
                                    }
                                    block = tileData.Block;
                                    Compiler.Compiler_Base.Instance.UsedReferences.Add(block.ID);
                                }
                            }
                        }
                    }
                    if (block != null)
                        output[cursor] = (byte)block.NumericID;
                    cursor++;
                }
            }
            return output;
        }


		/// <summary>
		/// Always throws. Callers pass unpadded coordinates so the message matches positions in
		/// Tiled.
		/// </summary>
		internal void MapTileError(string err, int x, int y) {
			throw new SimpleException($"{err}. Check map {ID} {x}x{y}");
		}

		/// <summary>
		/// Packs one padded cell into an int. The low bits hold the background tile's memory index
		/// taken from bgTileToMemory (0 when that is null), and the high byte holds flags. Example:
		/// with LeftPadding 3, x=0 is invalid and solid, while x=1 and x=2 are invalid but not
		/// solid.
		/// </summary>
		public int GetTileData(Dictionary<int, int> bgTileToMemory, HashSet<int> fgTiles, int x, int y, Compiler.Compilers compiler)
		{
			int output = 0;
			List<TiledData> objects = new List<TiledData>();
			bool isSolid = false;
			bool isPlatform = false;
			bool isAnimated = false;
			bool isInvalid = false;

			if (x < LeftPadding) {
				isSolid |= x < Padding;
				isInvalid = true;
			}
			if (y < TopPadding) {
				isSolid |= y < Padding;
				isInvalid = true;
			}
			if (x >= (fullWidth - RightPadding)) {
				isSolid |= x >= (fullWidth - Padding);
				isInvalid = true;
			}
			if (y >= (fullHeight - BottomPadding)) {
				isSolid |= y >= (fullHeight - Padding);
				isInvalid = true;
			}

			bool hasForeground = false;
			if (!isInvalid) {
				var tile = TileMap[x - LeftPadding, y - TopPadding];
				if (tile != null) {
					var tileId = BGTilesDict[tile.UniqueID];

					output = bgTileToMemory == null ? 0 : bgTileToMemory[tileId];

					foreach (int v in tile.Objects) {
						objects.Add(GetTileData(v));
					}

					isAnimated |= tile.IsAnimated(this);
					// Solid and platform are ORed across every layer's tile in the cell.
					foreach (var data in tile.AllTiles()) {
						isSolid |= GetTileData(data).IsSolid;
						isPlatform |= GetTileData(data).IsPlatform;
					}

					// On Amiga the foreground flag comes from membership of the cell's background
					// index in fgTiles. Other targets read the shared MD foreground flag.
					if (compiler == Compiler.Compilers.amiga) {
						hasForeground = fgTiles != null && fgTiles.Contains(tileId);
					} else {
						hasForeground = tile.SharedData.HasMDForegroundTiles;
					}
				}
			}

			// Blocks can override the tile properties: ReplaceTileProperties substitutes the
			// block's suggestions, and a slope clears both. With several blocks, the last one
			// processed wins. A link that resolves to neither an actor nor a block throws.
			foreach (TiledData v in objects) {
				if (!String.IsNullOrWhiteSpace(v.ObjectLink) && v.Actor == null && v.Block == null) throw new SimpleException("Unknown actor/block type: " + v.ObjectLink);
				if (v.Block != null) {
					if (v.Block.Data.ReplaceTileProperties) {
						isSolid = v.Block.Data.SuggestIsSolid;
						isPlatform = v.Block.Data.SuggestIsPlatform;
					}
					if (v.Block.Data.SuggestSlope) {
						//slope doesn't set platform or solid
						isSolid = false;
						isPlatform = false;
					}
					output |= 1 << TileFlag_HasBlock;
				}
			}
			if (isSolid) output |= 1 << TileFlag_IsSolid;
			if (isPlatform) output |= 1 << TileFlag_IsPlatform;
			// A cell cannot be both foreground and animated; that combination throws.
			if (hasForeground) {
				output |= 1 << TileFlag_HasForeground;
				if (isAnimated) MapTileError("Overlapping foreground and animated tile", x - LeftPadding, y - TopPadding);
			}
			if (isAnimated) output |= 1 << TileFlag_HasAnimation;

			return output;
		}

		/// <summary>
		/// Writes one long per padded row holding (y - TopPadding) * fullWidth, the row's offset
		/// relative to the first unpadded row. Example: TopPadding 2 and fullWidth 44 give -88,
		/// -44, 0 and so on.
		/// </summary>
		internal byte[] GetYTileLookup()
		{
			List<byte> result = new List<byte>();
			for (int y = 0; y < fullHeight;y++) {
				Functions_ByteSerialization.AddLong(result, (y - TopPadding)*fullWidth);
			}
			return result.ToArray();
		}

		/// <summary>
		/// All flag bits lie in 24 to 31, so ExportMapTileData can take them with a shift of 24.
		/// Bit 31 makes the int negative, but casting the shifted value to byte still keeps the
		/// flag byte.
		/// </summary>
		public static int TileFlag_HasBlock { get { return 31; } }
		public static int TileFlag_HasForeground { get { return 29; } }
		public static int TileFlag_HasAnimation { get { return 28; } }

		public static int TileFlag_IsPlatform { get { return 25; } }
		public static int TileFlag_IsSolid { get { return 24; } }


		/// <summary>
		/// Scans column by column (X in the outer loop), so spawns are ordered by column and then
		/// row. Tile positions are converted through the actor container's suggested nudge. An
		/// actor without a container throws.
		/// </summary>
		public List<Scorpion_ActorSpawnData> PrepareActorList()
		{
			var actorList = new List<Scorpion_ActorSpawnData>();
			for (int X = 0; X < Container.Data.width; X++)
				for (int Y = 0; Y < Container.Data.height; Y++)
				{
					CombinedTileData tileData = TileMap[X, Y];
					if (tileData == null)
						continue;
					foreach (int id in tileData.Objects)
					{
						TiledData data = GetTileData(id);
						if (data.Actor != null)
						{
							var actorEntry = new Scorpion_ActorSpawnData { ActorType = (Word)data.Actor.NumericID };
							if (data.Actor.Container == null)
								throw new SimpleException("Missing actor error at " + X + ":" + Y + " on map " + ID + ". Actor Tile Id is " + data.RelativeId);
							actorEntry.VarData.OriginX = (Word)data.Actor.Container.SuggestedNudgeX(X, true);
							actorEntry.VarData.OriginY = (Word)data.Actor.Container.SuggestedNudgeY(Y, true);
							actorList.Add(actorEntry);
						}
					}
				}
			return actorList;
		}

		/// <summary>
		/// The cell count is rounded up to an even number, then doubled for no restrictions or kept
		/// as is for Blocks or Tiles; any other value gives 0. Example: 41x31 cells is 1271, which
		/// rounds to 1272, and needs 2544 bytes unrestricted.
		/// </summary>
		public int MemoryNeededMD
		{
			get
			{
				int size = fullWidth * fullHeight;
				if ((size & 1) == 1)
					++size;
				switch (Container.MapRestrictionsMD) {
					case MapRestrictionsMD.None:
						return size * 2;
					case MapRestrictionsMD.Blocks:
						return size;
					case MapRestrictionsMD.Tiles:
						return size;
					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// For example, 40 tiles with no container padding gives 42 columns once the fixed border
		/// is added on both sides.
		/// </summary>
		public int fullWidth { get {
				return Container.Data.width + LeftPadding + RightPadding;
			}
		}
		public int fullHeight { get {
				return Container.Data.height + TopPadding + BottomPadding;
			}
		}

		/// <summary>
		/// Only enabled layers are read. Ids below 513 are treated as objects (actors or blocks).
		/// Ids from 513 up are graphics, split into foreground or background lists, and background
		/// tiles also record their layer names.
		/// </summary>
		public void ProcessMapTiles(Compiler.Compilers compiler) {
			TileMap = new CombinedTileData[Container.Data.width, Container.Data.height];

			foreach(Layer layer in Container.Data.layers.Where(p => p.IsEnabled())) {
				var intArray = layer.data.Tiles;
				for (int x = 0; x < Container.Data.width; x++)
					for (int y = 0; y < Container.Data.height; y++)
					{
						int tileId = intArray[x, y];
						if (TileMap[x, y] == null) TileMap[x, y] = new CombinedTileData();
						if (tileId != 0) {
							//cache objects found on all layers
							if (tileId >= 513) {
								if (layer.IsForeground()) {
									TileMap[x, y].ForegroundTiles.Add(tileId);
								} else {
									TileMap[x, y].BackgroundTiles.Add(tileId);
									TileMap[x, y].BackgroundLayers.Add(layer.name);
								}
							} else {
								TileMap[x, y].Objects.Add(tileId);
							}
						}
					}
			}

			//load invalid tile id
			_tileDataDict[0] = new TiledData();

			// Each tileset's PNG is loaded once per path into the shared PixelSnoops cache. Any
			// failure to resolve the image path is reported as a corrupt map.
			foreach (ExternalTileSet set in Container.Data.tilesets)
			{
				string relativePath = Container.ProjectRelativeFolderPath + set.source;
				TiledSet ts = new TiledSet {
					source = set.source,
					firstGid = set.firstgid,
					data = new TilesetContainer { FilePath = Manager.Instance.FindPath(relativePath), }
				};

				string texPath;
				try
				{
					texPath = (Manager.Instance.FindPath(ts.RelativeFolderPath + ts.data.Data.image.source));
				}
				catch (Exception) {
					throw new SimpleException("Missing tileset image in map " + Container.ID + ". This map is probably corrupt, please fix in Tiled.");
				}
				if (!Compiler_Base.Instance.PixelSnoops.ContainsKey(texPath))
				{
					Compiler_Base.Instance.PixelSnoops[texPath] = Functions_Drawing.LoadPng(texPath);
				}

				ts.png = Compiler_Base.Instance.PixelSnoops[texPath];
				foreach (Tile tile in ts.data.Data.tiles)
				{
					var tiledData = new TiledData
					{
						TileSet = ts,
						AbsoluteId = tile.id + ts.firstGid,
						TileData = tile
					};
					foreach (Frame frame in tile.animation)
					{
						// Durations are rounded up to units of 100; for example, 150 gives 2, 100
						// gives 1 and 0 gives 0. Frame tile ids are converted to global ids.
						int delay = (frame.duration + 99) / 100;
						tiledData.Animation.Frames.Add(new TileAnimationFrame { TileID = frame.tileid + set.firstgid, Delay = delay, RawDelay = frame.duration });
					}
					// Overwrites any cached entry for the id, including the id-0 placeholder if a
					// global id ever resolved to 0.
					_tileDataDict[tile.id + set.firstgid] = tiledData;
				}

				Tilesets.Add(ts);
			}

			// The second pass verifies each cell and assigns dedup indices in first-seen,
			// column-major order. Identical combined tiles share one index.
			for (int x = 0; x < Container.Data.width; x++)
			{
				for (int y = 0; y < Container.Data.height; y++)
				{
					CombinedTileData tile = TileMap[x, y];
					if (tile != null)
					{
						CombinedTileData validated = tile.Verify(this, ID, x, y);
						string uniqueId = validated.UniqueID;
						if (!BGTilesDict.ContainsKey(uniqueId)) {
							BGTilesDict.Add(uniqueId, BGTilesDict.Count);
							LookUp.Add(uniqueId, validated);
						}

						// Each animation frame gets the key "uniqueId:i". On Amiga every frame
						// also gets its own background index. On Mega Drive only the LookUp and
						// AnimFrames entries are made.
						if (validated.IsAnimated(this))
						{
							TileAnimation anim = validated.GetAnimation(this);
							int i = 0;
							foreach (TileAnimationFrame t in anim.Frames)
							{
								CombinedTileData frame = new CombinedTileData(validated.GetCombinedTileAnimation(this, i), anim);
								String key = uniqueId + ":" + i;
								switch (compiler) {
									case Compiler.Compilers.amiga:
										if (!BGTilesDict.ContainsKey(key)) {
											BGTilesDict.Add(key, BGTilesDict.Count);
										}
										break;
									case Compiler.Compilers.megadrive:
										break;
								}

								if (!LookUp.ContainsKey(key)) {
									LookUp.Add(key, frame);
								}

								if (!AnimFrames.ContainsKey(key)) {
									AnimFrames.Add(key, anim);
								} else if (AnimFrames[key] != anim) {
									throw new SimpleException("Map animation error");
								}
								i++;
							}

							// The coordinates here are already unpadded, matching the other calls
							// to MapTileError.
							if (validated.ForegroundTiles.Count > 0) {
								MapTileError("Foregrounds cannot be animated", x, y);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Throws when the spawn count exceeds MaxDormantActors. Otherwise it writes the actor bank
        /// and then the header bank, and returns their crunched sizes. The header bytes are taken
        /// last, so every change to MapRoot must be made before this call.
        /// </summary>
        protected (int HeaderSize, int ActorSize) ExportHeaderAndActors(Compiler_Base compiler, CrunchMode crunchMode, CrunchMode actorCrunchMode = CrunchMode.NoCrunch) {
			if (ActorList.Count > compiler.ProjectContainer.MaxDormantActors) {
				throw new SimpleException("Too many actors in map " + NumericID + " consider increasing max dormant actors to at least " + ActorList.Count + " (slightly more is safer in case newly spawned actors need to be recycled).");
			}
            List<byte> actorData = new List<byte>();
            foreach (Scorpion_ActorSpawnData data in ActorList)
                actorData.AddRange(data.GetBytes(Scorpion_ActorSpawnData.SizeOf));

			int actorSize = compiler.Cartridge.AddBank("MA", NumericID, actorData.ToArray(), actorCrunchMode, "Map actor data for " + Container.ID).CrunchedBytes.Count();

			SetMaxMemorySize(compiler);

			return (compiler.Cartridge.AddBank("MH", NumericID, MapRoot.GetBytes(Scorpion_MapRoot.SizeOf), crunchMode, "Header data for map " + ID).CrunchedBytes.Count(), actorSize);
		}

        /// <summary>
        /// The restrictions value only appears in the bank description; the data is written as
        /// given.
        /// </summary>
        protected int ExportMapData(Compiler_Base compiler, byte[] outputData, CrunchMode crunchMode = CrunchMode.NoCrunch, MapRestrictions mapRestrictions = MapRestrictions.None) {
            return compiler.Cartridge.AddBank("MD", NumericID, outputData, crunchMode, "Tile data for map " + ID + " (mem restrictions:"+ mapRestrictions + ")").CrunchedBytes.Count();
        }

        protected void ExportBlocks(Compiler_Base compiler, CrunchMode blockCrunchMode)
        {
            compiler.Cartridge.AddBank("ML", NumericID, GetMapBlocks(), blockCrunchMode, "Map block data for " + Container.ID);
        }

        /// <summary>
        /// Emits only the flag byte of each padded cell, row by row. The null lookups make the low
        /// index bits 0, and the Mega Drive selection takes foreground from the shared flag.
        /// </summary>
        protected void ExportMapTileData(Compiler_Base compiler, CrunchMode crunchMode) {
            List<byte> output = new List<byte>();
            for (int i = 0; i < fullHeight; i++)
            {
                for (int j = 0; j < fullWidth; j++)
                {
                    var tileDat = GetTileData(null, null, j, i, Compiler.Compilers.megadrive);
					var flags = (byte) (tileDat >> 24);

					Functions_ByteSerialization.AddByte(output, flags);
                }
            }
            compiler.Cartridge.AddBank("MT", NumericID, output.ToArray(), crunchMode, "Map tile data  " + Container.ID);
        }

        /// <summary>
        /// Keeps the largest requirement across exported maps and the ID that set it. On a tie, the
        /// earlier map stays recorded.
        /// </summary>
        void SetMaxMemorySize(Compiler_Base compiler) {
            if (MemoryNeededMD > compiler.Header_MegaDrive.Base.MapMemorySize) {
                compiler.LargestLevel = ID;
                compiler.Header_MegaDrive.Base.MapMemorySize = MemoryNeededMD;
            }
        }

        /// <summary>
        /// These three banks are written uncrunched, in the order event data, row lookup, path
        /// nodes.
        /// </summary>
        protected void ExportMiscData(Compiler_Base compiler, byte[] pathData, byte[] eventData) {
            compiler.Cartridge.AddBank("ME", NumericID, eventData, CrunchMode.NoCrunch, "Map event data for " + Container.ID);
            compiler.Cartridge.AddBank("MY", NumericID, GetYTileLookup(), CrunchMode.NoCrunch, "Get Y lookup table " + Container.ID);
            compiler.Cartridge.AddBank("MN", NumericID, pathData, CrunchMode.NoCrunch, "Map path node data for " + Container.ID);
		}

        /// <summary>
        /// Empty at this level. ExportAll calls it for each level, so what gets written depends on
        /// the runtime type.
        /// </summary>
        public virtual void Export() {
        }
    }
}
