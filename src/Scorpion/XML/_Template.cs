/*
 * An object template document with one tileset reference and one object.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Scorpion.Entities;

namespace Scorpion.XML
{
	[XmlRoot("template")]
	public class Template : IRepairable
	{
		#region Constructors
		public Template()
		{
		}

		public Template(int id, Bitmap image)
		{
			tileset = new ExternalTileSet {firstgid = 1, source = "../Template.tsx"};

			// The gid is id + 1 because the tileset's first gid is 1, so image 0 maps to gid 1;
			// the object size comes from the image's EdgeRectangle.
			var edgeRect = image.EdgeRectangle();
			obj = new Object
			{
				gid = id + 1,
				width = edgeRect.Width,
				height = edgeRect.Height,
				properties = new List<Property>()
			};

			// Adds empty, untyped placeholder properties var1 to var6, then controller,
			// yield_destination and yield_delay.
			for (var x = 1; x <= 6; x++)
				obj.properties.Add(new Property {name = "var" + x, value = ""});
			obj.properties.Add(new Property {name = "controller", value = ""});
			obj.properties.Add(new Property {name = "yield_destination", value = ""});
			obj.properties.Add(new Property {name = "yield_delay", value = ""});
		}

		#endregion
		#region Elements (XML)
		[XmlElement(ElementName = "tileset")] public ExternalTileSet tileset { get; set; }
		[XmlElement(ElementName = "object")] public Object obj { get; set; }
		#endregion

	    /// <summary>
	    /// Always reports that nothing changed.
	    /// </summary>
	    public bool Repair(IContainerBase ContainerBase)
	    {
	        return false;
	    }
	}
}
