/*
 * A tile map document: header attributes, tileset references, layers, object groups and a property
 * list, with unknown attributes and elements captured in the Unsupported arrays. Properties are
 * matched by lower-cased name, and the padding and flag accessors go through those helpers. Repair
 * converts older property flags, pins the first two tileset entries, repairs layers and events,
 * and applies a pending tile-id offset, returning whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Scorpion.Entities;

namespace Scorpion.XML
{
	[XmlRoot("map")]
	public class Map : IRepairable
	{

		#region Constructors
		public Map()
		{
		}

		/// <summary>
		/// Any grid left null gets a default, width and height come from the base grid, and tileset
		/// sources are made relative to thisPath.
		/// </summary>
		public Map(string thisPath, string tileSetPath, int[,] tiles = null, int[,] objTiles = null, int[,] fgTiles = null)
		{
			if (tiles == null)
			{
				// The default base grid is 64 by 64 and filled with 513, the first gid of the
				// third tileset added below.
				tiles = new int[64, 64];
				for (var x = 0; x < 64; x++)
				for (var y = 0; y < 64; y++)
					tiles[x, y] = 513;
			}

			// The object and foreground grids default to zeros of the same size; Repair's offset
			// pass skips zero cells.
			if (objTiles == null) objTiles = new int[tiles.GetLength(0), tiles.GetLength(1)];

			if (fgTiles == null) fgTiles = new int[tiles.GetLength(0), tiles.GetLength(1)];


			version = "1.2";
			tiledversion = "1.2.4";
			orientation = "orthogonal";
			renderorder = "right-down";
			width = tiles.GetLength(0);
			height = tiles.GetLength(1);
			tilewidth = 16;
			tileheight = 16;
			infinite = 0;
			nextobjectid = 1;

			tilesets = new List<ExternalTileSet>();
			layers = new List<Layer>();
			objectgroups = new List<ObjectGroup>();

			var actorPath = GetActorPath(thisPath);
			tilesets.Add(new ExternalTileSet {firstgid = 1, source = actorPath});

			var blockPath = GetBlockPath(thisPath);
			tilesets.Add(new ExternalTileSet {firstgid = 257, source = blockPath});

			var relativePath = Functions.GetRelativePath(thisPath, tileSetPath);
			tilesets.Add(new ExternalTileSet {firstgid = 513, source = relativePath});

			// Each Layer constructor appends itself to layers and takes the new count as its id,
			// so these four get ids 1 to 4 in this order.
			new Layer(this, "map", tiles);
			new Layer(this, "blocks", objTiles);
			new Layer(this, "actors", objTiles);
			new Layer(this, "foreground", fgTiles);

			new ObjectGroup(this, "events");

			// For a new map this gives 4 layers + 1 group + 1 = 6.
			nextlayerid = this.layers.Count() + this.objectgroups.Count() + 1;
		}
		#endregion

		private static string GetBlockPath(string thisPath)
		{
			return
				Functions.FixPathUnix(Functions.GetRelativePath(thisPath,
					Singleton<Manager>.Instance.BlockTileset.FilePath));
		}

		private static string GetActorPath(string thisPath)
		{
			return
				Functions.FixPathUnix(Functions.GetRelativePath(thisPath,
					Singleton<Manager>.Instance.ActorTileset.FilePath));
		}

		#region Attributes (XML)
		[XmlAttribute] public string version { get; set; }
		[XmlAttribute] public string tiledversion { get; set; }
		[XmlAttribute] public string orientation { get; set; }
		[XmlAttribute] public string renderorder { get; set; }
		[XmlAttribute] public int width { get; set; }
		[XmlAttribute] public int height { get; set; }
		[XmlAttribute] public int tilewidth { get; set; }
		[XmlAttribute] public int tileheight { get; set; }
		[XmlAttribute] public int hexsidelength { get; set; }
		[XmlAttribute] public string staggeraxis { get; set; }
		[XmlAttribute] public string staggerindex { get; set; }
		[XmlAttribute] public string backgroundcolor { get; set; }
		[XmlAttribute] public int infinite { get; set; }
		[XmlAttribute] public int nextlayerid { get; set; }
		[XmlAttribute] public int nextobjectid { get; set; }

		#endregion
		#region Elements (XML)
		public List<Property> properties { get; set; }
		[XmlElement(ElementName = "tileset")] public List<ExternalTileSet> tilesets { get; set; }
		[XmlElement(ElementName = "layer")] public List<Layer> layers { get; set; }
		[XmlElement(ElementName = "objectgroup")] public List<ObjectGroup> objectgroups { get; set; }
		#endregion
		#region Unsupports
		[XmlAnyAttribute()] public XmlAttribute[] UnsupportedAttributes { get; set; }
		[XmlAnyElement()] public XmlElement[] UnsupportedElements { get; set; }

		#endregion
		#region Properties
		/// <summary>
		/// Builds a fresh list on every read and creates objectgroups if it is absent; an object
		/// qualifies when IsEvent holds, meaning it has no shape and no template.
		/// </summary>
		[XmlIgnore]
		public List<Object> events
		{
			get
			{
				if (this.objectgroups == null) this.objectgroups = new List<ObjectGroup>();
				var result = new List<Object>();
				foreach (var og in this.objectgroups)
				foreach (var obj in og.objects)
					if (obj.IsEvent)
						result.Add(obj);
				return result;
			}
		}

		[XmlIgnore]
		public List<Object> templates
		{
			get
			{
				if (this.objectgroups == null) this.objectgroups = new List<ObjectGroup>();
				var result = new List<Object>();
				foreach (var og in this.objectgroups)
				foreach (var obj in og.objects)
					if (!string.IsNullOrWhiteSpace(obj.template))
						result.Add(obj);
				return result;
			}
		}


		[XmlIgnore]
		public IEnumerable<Object> objects
		{
			get
			{
				if (this.objectgroups == null) this.objectgroups = new List<ObjectGroup>();
				var result = new List<Object>();
				foreach (var og in this.objectgroups)
				foreach (var obj in og.objects)
					result.Add(obj);
				return result;
			}
		}


		/// <summary>
		/// Each padding side is stored as an int property; an absent one reads as 0 through
		/// GetIntProperty's default.
		/// </summary>
		[XmlIgnore]
		public int LeftPadding
		{
			get => GetIntProperty("padding_left");
			set => SetIntProperty("padding_left", value);
		}

		[XmlIgnore]
		public int RightPadding
		{
			get => GetIntProperty("padding_right");
			set => SetIntProperty("padding_right", value);
		}

		[XmlIgnore]
		public int TopPadding
		{
			get => GetIntProperty("padding_top");
			set => SetIntProperty("padding_top", value);
		}

		[XmlIgnore]
		public int BottomPadding
		{
			get => GetIntProperty("padding_bottom");
			set => SetIntProperty("padding_bottom", value);
		}

		#endregion

		internal bool GetBoolProperty(string name)
		{
			return GetProperty(name, "false").ToBool(false);
		}

		public int GetIntProperty(string name)
		{
			return GetProperty(name, "0").ToInt();
		}

		public void SetIntProperty(string name, int value)
		{
			SetProperty(name, "int", value.ToString());
		}


		/// <summary>
		/// Names match after TrimToLowerInvariant on both sides, and the first match wins; a null
		/// list, no match or a null value all return defaultValue.
		/// </summary>
		public string GetProperty(string name, string defaultValue = "")
		{
			if (this.properties == null) return defaultValue;
			var p = this.properties.FirstOrDefault(_ => _.name.TrimToLowerInvariant() == name.TrimToLowerInvariant());
			return p == null ? defaultValue : p.value ?? defaultValue;
		}

		/// <summary>
		/// Matches by ToLowerInvariant without trimming, unlike GetProperty; an existing entry
		/// keeps its name but takes the new type and value, otherwise a new entry is appended.
		/// </summary>
		public void SetProperty(string name, string type, string value)
		{
			if (this.properties == null) this.properties = new List<Property>();
			var property = this.properties.FirstOrDefault(p => p.name.ToLowerInvariant() == name.ToLowerInvariant());
			if (property == null)
			{
				property = new Property {name = name, value = value, type = type};
				this.properties.Add(property);
			}
			else
			{
				property.type = type;
				property.value = value;
			}
		}

		internal void DeleteEvent(Object selectedEvent)
		{
			foreach (var og in this.objectgroups) og.objects.Remove(selectedEvent);
		}

		public bool Repair(IContainerBase containerBase)
		{
			var dirty = false;

			// The md_dynamictiles flag becomes md_tilemodes set to the Dynamic name; properties
			// cannot be null here because GetBoolProperty found the flag.
			if (GetBoolProperty("md_dynamictiles"))
			{
				SetProperty("md_tilemodes", "string", TileModesMD.Dynamic.ToString());
				properties.RemoveAll(p => p.name.ToLowerInvariant() == "md_dynamictiles");
				dirty = true;
			}

			// Each true solid flag becomes a padding of 1 on that side and is then removed, so
			// this conversion runs only once.
			if (GetBoolProperty("solid_top"))
			{
				TopPadding = 1;
				properties.RemoveAll(p => p.name.ToLowerInvariant() == "solid_top");
				dirty = true;
			}

			if (GetBoolProperty("solid_bottom"))
			{
				BottomPadding = 1;
				properties.RemoveAll(p => p.name.ToLowerInvariant() == "solid_bottom");
				dirty = true;
			}

			if (GetBoolProperty("solid_left"))
			{
				LeftPadding = 1;
				properties.RemoveAll(p => p.name.ToLowerInvariant() == "solid_left");
				dirty = true;
			}

			if (GetBoolProperty("solid_right"))
			{
				RightPadding = 1;
				properties.RemoveAll(p => p.name.ToLowerInvariant() == "solid_right");
				dirty = true;
			}

			// Entry 0 is pinned to gid 1 with the actor path and entry 1 to gid 257 with the block
			// path; both paths are recomputed from the container's folder, so a change of folder
			// rewrites them.
			if (tilesets.Count < 1)
			{
				tilesets.Add(new ExternalTileSet());
				dirty = true;
			}

			if (tilesets[0].firstgid != 1)
			{
				tilesets[0].firstgid = 1;
				dirty = true;
			}

			var path = GetActorPath(containerBase.FolderPath);
			if (path != tilesets[0].source)
			{
				tilesets[0].source = path;
				dirty = true;
			}


			if (tilesets.Count < 2)
			{
				tilesets.Add(new ExternalTileSet());
				dirty = true;
			}

			if (tilesets[1].firstgid != 257)
			{
				tilesets[1].firstgid = 257;
				dirty = true;
			}

			path = GetBlockPath(containerBase.FolderPath);
			if (path != tilesets[1].source)
			{
				tilesets[1].source = path;
				dirty = true;
			}

			// Using |= keeps calling Repair on every layer even after dirty is already true.
			foreach (var layer in layers) dirty |= layer.Repair();

			// Only objects that events returns are repaired; objects with a shape or a template
			// are skipped.
			foreach (var anEvent in events)
				dirty |= anEvent.Repair();
			

			// An absent FixOffset reads as an empty string, which fails TryParse, so the block is
			// skipped; a value of zero or below also does nothing.
			if (int.TryParse(GetProperty("FixOffset"), out var offset))
			{
				if (offset > 0)
				{
					// Example: an offset of 256 turns tile 5 into 261, while 0 stays 0, in every
					// layer.
					foreach (var layer in layers)
					{
						// Tiles parses a fresh grid from the text on each read, so the edited grid
						// must be written back through the setter.
						var tiles = layer.data.Tiles;
						for (var x = 0; x < tiles.GetLength(0); x++)
						for (var y = 0; y < tiles.GetLength(1); y++)
							if (tiles[x, y] > 0)
								tiles[x, y] += offset;
						layer.data.Tiles = tiles;
					}

					// Resetting the value to 0 makes the shift happen only once.
					SetProperty("FixOffset", "number", "0");
					dirty = true;
				}
			}

			return dirty;
		}
	}
}
