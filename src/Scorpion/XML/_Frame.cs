/*
 * Serialized as a frame element that holds a tile id and its duration.
 */
using System.Xml.Serialization;

namespace Scorpion.XML
{
	[XmlType("frame")]
	public class Frame
	{
		[XmlAttribute] public int tileid;
		[XmlAttribute] public int duration;
	}
}
