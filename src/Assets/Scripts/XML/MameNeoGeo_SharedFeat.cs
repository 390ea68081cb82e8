/*
 * One name and value pair, written as attributes of a sharedfeat element inside a software entry.
 */
using Scorpion.XML;

namespace Assets.Scripts.XML.MameNeoGeo {
	public class NeoGeoSharedFeat : BaseXML {
		[System.Xml.Serialization.XmlAttribute]
		public string name;

		[System.Xml.Serialization.XmlAttribute]
		public string value;
	}
}
