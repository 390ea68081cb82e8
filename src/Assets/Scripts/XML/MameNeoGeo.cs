/*
 * Models a software-list XML document for XmlSerializer. A softwarelist root holds software
 * entries, each entry holds parts, each part holds data areas, and each data area holds rom
 * entries. XML attributes on the fields decide which values become attributes and which become
 * child elements. NeoGeoRom.Configure fills a rom entry's values from a file on disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Assets.Scripts.Compiler;
using Scorpion.XML;

namespace Assets.Scripts.XML.MameNeoGeo {
	[XmlRoot("softwarelist")]
	public class NeoGeoXML : BaseXML {
		[XmlAttribute]
		public string name = "neogeo";
		[XmlAttribute]
		public string description = "SNK Neo-Geo Cartridges";

		[XmlElement("software")]
		public List<NeoGeoSoftware> software = new List<NeoGeoSoftware>();
	}

	public class NeoGeoSoftware : BaseXML {
		[XmlAttribute]
		public string name;
		[XmlElement]
		public string description;
		[XmlElement]
		public string year;
		[XmlElement]
		public string publisher;

		/// <summary>
		/// Unlike the other lists, this one starts null, so a caller must create it before adding
		/// features.
		/// </summary>
		[XmlElement("sharedfeat")]
		public List<NeoGeoSharedFeat> sharedfeats;

		[XmlElement("part")]
		public List<NeoGeoPart> parts = new List<NeoGeoPart>();
	}

	public class NeoGeoPart : BaseXML {
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string @interface;

		[XmlElement("dataarea")]
		public List<NeoGeoDataArea> dataareas = new List<NeoGeoDataArea>();
	}

	public class NeoGeoDataArea : BaseXML {
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string width;
		[XmlAttribute]
		public string endianness;
		[XmlAttribute]
		public string size;

		[XmlElement("rom")]
		public List<NeoGeoRom> roms = new List<NeoGeoRom>();
	}

	public class NeoGeoRom : BaseXML {
		[XmlAttribute]
		public string loadflag;
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string offset;
		[XmlAttribute]
		public string size;

		[XmlAttribute]
		public string crc;
		[XmlAttribute]
		public string sha1;

		/// <summary>
		/// Sets name to the file name with its directories stripped, and reads size, crc and sha1
		/// from the file through Compiler_NeoGeo. It leaves loadflag and offset unchanged, so
		/// callers set those separately.
		/// </summary>
		internal void Configure(string path) {
			this.name = Path.GetFileName(path);
			this.size = Compiler_NeoGeo.FormatSize(path);
			this.crc = Compiler_NeoGeo.FormatCRC(path);
			this.sha1 = Compiler_NeoGeo.FormatSHA(path);
		}
	}
}
