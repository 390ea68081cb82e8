/*
 * Tileset reference in a map: the first global tile id and the source path.
 */
using System.Xml.Serialization;

namespace Scorpion.XML
{
	public class ExternalTileSet : BaseXML
	{
		[XmlAttribute] public int firstgid;
		[XmlAttribute] public string source;
	}
}
