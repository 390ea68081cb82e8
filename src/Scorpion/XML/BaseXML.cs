/*
 * Base for the XML types; XmlAnyAttribute holds attributes that no member maps, so they are not
 * lost.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Scorpion.XML
{
	public class BaseXML
	{
		[XmlAnyAttribute()] public XmlAttribute[] UnsupportedAttributes { get; set; }

		public BaseXML()
		{
		}
	}
}
