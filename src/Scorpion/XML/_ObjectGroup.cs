/*
 * A named object group in a map; the building constructor appends it to the map's objectgroups and
 * starts it with an empty objects list, leaving id at 0.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Scorpion.XML
{
	public class ObjectGroup : BaseXML
	{
		#region Attributes (XML)
		[XmlAttribute] public int id { get; set; }
		[XmlAttribute] public string name { get; set; }
		#endregion
		#region Elements (XML)
		[XmlElement("object")] public List<Object> objects { get; set; }
		#endregion

		public ObjectGroup()
		{
		}

		public ObjectGroup(Map map, string Name)
		{
			map.objectgroups.Add(this);
			name = Name;
			objects = new List<Object>();
		}
	}
}
