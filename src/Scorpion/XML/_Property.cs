/*
 * A name, type and value triple written as a property element's attributes; all three are strings,
 * so callers convert values themselves.
 */
using System.Xml.Serialization;

namespace Scorpion.XML
{
	[XmlType("property")]
	public class Property : BaseXML
	{
		#region Attributes (XML)
		[XmlAttribute] public string name { get; set; }
		[XmlAttribute] public string type { get; set; }
		[XmlAttribute] public string value { get; set; }
		#endregion

		public Property()
		{
		}

		public Property(string name, string type, string value)
		{
			this.name = name;
			this.type = type;
			this.value = value;
		}


	}
}
