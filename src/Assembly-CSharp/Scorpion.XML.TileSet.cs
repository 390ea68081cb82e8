/*
 * The XML root of a tileset: its size attributes, image reference and Tile entries. XmlSerializer
 * puts attributes and elements with no matching member into UnsupportedAttributes and
 * UnsupportedElements instead of dropping them. Repair makes no changes.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Scorpion.Entities;

namespace Scorpion.XML
{
	[XmlRootAttribute("tileset")]
	public class TileSet : IRepairable
	{
		/// <summary>
		/// tiles starts as an empty list rather than null, so tiles can be added without a null
		/// check.
		/// </summary>
		public TileSet()
		{
			tiles = new List<Tile>(); 
		}

		[XmlAttribute]
		public string version { get; set; }

		[XmlAttribute]
		public string tileversion { get; set; }

		[XmlAttribute]
		public string name { get; set; }

		[XmlAttribute]
		public int tilewidth { get; set; }

		[XmlAttribute]
		public int tileheight { get; set; }

		[XmlAttribute]
		public int tilecount { get; set; }

		[XmlAttribute]
		public int columns { get; set; }

		public TileSetImage image { get; set; }

		[XmlElement(ElementName = "tile")]
		public List<Tile> tiles { get; set; }

		/// <summary>
		/// Collects root attributes and child elements that match no member here, so they survive a
		/// load and save.
		/// </summary>
		[XmlAnyAttributeAttribute]
		public XmlAttribute[] UnsupportedAttributes { get; set; }
		[XmlAnyElementAttribute]
		public XmlElement[] UnsupportedElements { get; set; }


		/// <summary>
		/// Changes nothing and always returns false.
		/// </summary>
		public bool Repair(IContainerBase ContainerBase)
		{
			return false;
		}

	}

	public class TileSetImage : BaseXML
	{
		[XmlAttribute]
		public string source { get; set; }

		[XmlAttribute]
		public int width { get; set; }

		[XmlAttribute]
		public int height { get; set; }

		[XmlAnyElementAttribute]
		public XmlElement[] Unsupported { get; set; }
	}
}
