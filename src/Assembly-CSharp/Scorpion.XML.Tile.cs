/*
 * An XML tile entry whose typed properties are views over a name/value list. Each getter looks up
 * its key case-insensitively in properties and parses the string value, treating a missing entry
 * as an empty string. Each setter updates or appends an entry and records its value type. Both
 * paths create the list if it is null. NeedsRepair reports whether any of the expected property
 * names is absent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Scorpion.XML
{
	[XmlTypeAttribute("tile")]
	public class Tile : BaseXML
	{
		[XmlAttribute]
		public int id { get; set; }

		[XmlAttribute]
		public string type { get; set; }

		public List<TileProperty> properties { get; set; }

		public List<Frame> animation { get; set; }

		/// <summary>
		/// The property names NeedsRepair expects, in lowercase. Stored names are lowercased before
		/// they are compared with these.
		/// </summary>
		static List<string> TileProperties = new List<string>()
		{
			"issolid",
			"isplatform",
			"md_palette_tl",
			"md_palette_tr",
			"md_palette_bl",
			"md_palette_br",
			"md_bg_priority_tl",
			"md_bg_priority_tr",
			"md_bg_priority_bl",
			"md_bg_priority_br",
			"md_fg_priority_tl",
			"md_fg_priority_tr",
			"md_fg_priority_bl",
			"md_fg_priority_br",
			"animateproperties",
			"neo_palette",
			"neo_autoanim"
		};

		[XmlIgnore]
		public bool IsSolid
		{
			// Only "true" after trimming and lowercasing counts. The bool setter stores "True",
			// which passes.
			get { return _getProperty("IsSolid").TrimToLowerInvariant() == "true"; }
			set { _setProperty("IsSolid", value); }
		}

		[XmlIgnore]
		public bool IsPlatform
		{
			get { return _getProperty("IsPlatform").TrimToLowerInvariant() == "true"; }
			set { _setProperty("IsPlatform", value); }
		}

		[XmlIgnore]
		public string Name
		{
			get { return _getProperty("Name"); }
			set { _setProperty("Name", value); }
		}

		[XmlIgnore]
		public int? Neo_Palette
		{
			get { return _getPropertyIntNullable("Neo_Palette"); }
			// A null value still leaves an entry, with a null value that reads back as null. The
			// entry's type is recorded as "string", because int? goes through the string overload.
			set { _setProperty("Neo_Palette", value); }
		}

		[XmlIgnore]
		public bool Neo_AutoAnim
		{
			get { return _getPropertyBool("Neo_AutoAnim", false); }
			set { _setProperty("Neo_AutoAnim", value); }
		}

		[XmlIgnore]
		public int? MD_Palette_TL
		{
			get { return _getPropertyIntNullable("MD_Palette_TL"); }
			set { _setProperty("MD_Palette_TL", value); }
		}

		[XmlIgnore]
		public int? MD_Palette_TR
		{
			get { return _getPropertyIntNullable("MD_Palette_TR"); }
			set { _setProperty("MD_Palette_TR", value); }
		}

		[XmlIgnore]
		public int? MD_Palette_BL
		{
			get { return _getPropertyIntNullable("MD_Palette_BL"); }
			set { _setProperty("MD_Palette_BL", value); }
		}

		[XmlIgnore]
		public int? MD_Palette_BR
		{
			get { return _getPropertyIntNullable("MD_Palette_BR"); }
			set { _setProperty("MD_Palette_BR", value); }
		}

		[XmlIgnore]
		public bool MD_BG_Priority_TL
		{
			get { return _getPropertyBool("MD_BG_Priority_TL", false); }
			set { _setProperty("MD_BG_Priority_TL", value); }
		}

		[XmlIgnore]
		public bool MD_BG_Priority_TR
		{
			get { return _getPropertyBool("MD_BG_Priority_TR", false); }
			set { _setProperty("MD_BG_Priority_TR", value); }
		}

		[XmlIgnore]
		public bool MD_BG_Priority_BL
		{
			get { return _getPropertyBool("MD_BG_Priority_BL", false); }
			set { _setProperty("MD_BG_Priority_BL", value); }
		}

		[XmlIgnore]
		public bool MD_BG_Priority_BR
		{
			get { return _getPropertyBool("MD_BG_Priority_BR", false); }
			set { _setProperty("MD_BG_Priority_BR", value); }
		}

		[XmlIgnore]
		public bool MD_FG_Priority_TL
		{
			// The foreground priority flags pass true as their default when the property is absent
			// or empty. The background ones pass false.
			get { return _getPropertyBool("MD_FG_Priority_TL", true); }
			set { _setProperty("MD_FG_Priority_TL", value); }
		}

		[XmlIgnore]
		public bool MD_FG_Priority_TR
		{
			get { return _getPropertyBool("MD_FG_Priority_TR", true); }
			set { _setProperty("MD_FG_Priority_TR", value); }
		}

		[XmlIgnore]
		public bool MD_FG_Priority_BL
		{
			get { return _getPropertyBool("MD_FG_Priority_BL", true); }
			set { _setProperty("MD_FG_Priority_BL", value); }
		}

		[XmlIgnore]
		public bool MD_FG_Priority_BR
		{
			get { return _getPropertyBool("MD_FG_Priority_BR", true); }
			set { _setProperty("MD_FG_Priority_BR", value); }
		}

		[XmlIgnore]
		public bool AnimateProperties
		{
			get { return _getPropertyBool("AnimateProperties", false); }
			set { _setProperty("AnimateProperties", value); }
		}

		[XmlIgnore]
		internal Bitmap IconImage;

		/// <summary>
		/// The animation list is created on the first frame added.
		/// </summary>
		public void AddAnimationFrame(int id, int duration)
		{
			if (animation == null)
			{
				animation = new List<Frame>();
			}
			animation.Add(new Frame() { tileid = id, duration = duration });
		}


		/// <summary>
		/// Reading creates an empty properties list if there is none, so a getter can change the
		/// object. A missing entry or a null value gives "". If the same name appears twice, the
		/// first match wins.
		/// </summary>
		string _getProperty(string key)
		{
			if(properties == null)
			{
				properties = new List<TileProperty>();
			}
			TileProperty prop = properties.FirstOrDefault(p => p.name.ToLowerInvariant() == key.ToLowerInvariant());
			return prop == null ? "" : prop.value ?? "";
		}
		int _getPropertyInt(string key)
		{
			return _getProperty(key).ToInt();
		}
		int? _getPropertyIntNullable(string key)
		{
			string val = _getProperty(key);
			// An empty or whitespace value reads as null instead of being converted.
			return val.IsNullOrWhiteSpace() ? (int?)null : val.ToInt();
		}
		bool _getPropertyBool(string key, bool defaultValue = false)
		{
			return _getProperty(key).ToBool(defaultValue);
		}

		/// <summary>
		/// Routes through the string overload, so the stored type is "string" and null is stored as
		/// a null value.
		/// </summary>
		void _setProperty(string key, int? value)
		{
			_setProperty(key, value.HasValue ? value.ToString() : null);
		}

		/// <summary>
		/// An existing entry keeps its original name casing. Only its value and type are replaced.
		/// </summary>
		void _setProperty(string key, string value)
		{
			if(properties == null)
			{
				properties = new List<TileProperty>();
			}
			TileProperty prop = properties.FirstOrDefault(p => p.name.ToLowerInvariant() == key.ToLowerInvariant());
			if(prop == null)
			{
				prop = new TileProperty() { name = key, value = value, type = "string" };
				properties.Add(prop);
			}
			else
			{
				prop.type = "string";
				prop.value = value;
			}
		}

		void _setProperty(string key, bool value)
		{
			if (properties == null)
			{
				properties = new List<TileProperty>();
			}
			TileProperty prop = properties.FirstOrDefault(p => p.name.ToLowerInvariant() == key.ToLowerInvariant());
			if (prop == null)
			{
				prop = new TileProperty() { name = key, value = value.ToString(), type = "bool" };
				properties.Add(prop);
			}
			else
			{
				prop.type = "bool";
				prop.value = value.ToString();
			}
		}

		void _setProperty(string key, int value)
		{
			if (properties == null)
			{
				properties = new List<TileProperty>();
			}
			TileProperty prop = properties.FirstOrDefault(p => p.name.ToLowerInvariant() == key.ToLowerInvariant());
			if (prop == null)
			{
				prop = new TileProperty() { name = key, value = value.ToString(), type = "int" };
				properties.Add(prop);
			}
			else
			{
				prop.type = "int";
				prop.value = value.ToString();
			}
		}

		[XmlIgnore]
		public bool NeedsRepair
		{
			get
			{
				foreach (string property in TileProperties)
				{
					// True if the list is null or any expected name is missing. Extra properties
					// do not matter.
					if (properties == null || !properties.Any(p => p.name.ToLowerInvariant() == property))
					{
						return true;
					}
				}
				return false;
			}
		}
	}

	/// <summary>
	/// One name/value/type triple, serialized as attributes of a property element.
	/// </summary>
	[XmlTypeAttribute("property")]
	public class TileProperty : BaseXML
	{
		[XmlAttribute]
		public string name;

		[XmlAttribute]
		public string value;

		[XmlAttribute]
		public string type;
	}
}
