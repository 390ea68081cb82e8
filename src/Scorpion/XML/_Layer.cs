/*
 * A map tile layer: id, name, size, CSV tile data and a property list that marks foreground and
 * per-platform enablement. IsForeground and IsEnabled read properties without a null check; Repair
 * creates the list when it is null and adds any missing flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Scorpion.XML
{
	public class Layer : BaseXML
	{
		#region Constructors

		public Layer()
		{
		}

		public Layer(Map map, string Name, int[,] tiles)
		{
			map.layers.Add(this);
			// The count is read after the Add, so the first layer added to a map gets id 1.
			id = map.layers.Count();
			name = Name;
			width = map.width;
			height = map.height;
			data = new LayerData(tiles);
		}
		#endregion
		#region Attributes (XML)
		[XmlAttribute] public int id { get; set; }
		[XmlAttribute] public string name { get; set; }
		[XmlAttribute] public int width { get; set; }
		[XmlAttribute] public int height { get; set; }
		#endregion
		#region Elements (XML)
		[XmlElement()] public LayerData data { get; set; }
		public List<Property> properties { get; set; }
		#endregion
		#region Methods (Public)
		public bool IsForeground()
		{
			var property = properties.FirstOrDefault(p => p.name == "foreground");
			if (property == null) return false;
			return property.value.TrimToLowerInvariant() == "true";
		}

		internal bool Repair()
		{
			var dirty = false;

			if (properties == null)
			{
				properties = new List<Property>();
				dirty = true;
			}

			if (!properties.Any(p => p.name == Manager.Platform))
			{
				properties.Add(new Property() {name = Manager.Platform, type = "bool", value = "true"});
				dirty = true;
			}

			if (!properties.Any(p => p.name == "foreground"))
			{
				// Foreground defaults to true only for a layer named exactly foreground;
				// bool.ToString writes "True" or "False".
				var result = name == "foreground";
				properties.Add(new Property() {name = "foreground", type = "bool", value = result.ToString()});
				dirty = true;
			}
			
			return dirty;
		}

		public bool IsEnabled()
		{
			var platformProperty = properties.FirstOrDefault(p => p.name == Manager.Platform);
			// Needs an exact match on "true", the form Repair writes, with no trimming or case
			// folding.
			return platformProperty != null && platformProperty.value == "true";
		}

		#endregion
	}
}
