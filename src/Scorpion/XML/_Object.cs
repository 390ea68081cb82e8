/*
 * A map object as stored in XML: position, size, tile gid, an optional template, an optional
 * polygon or polyline, and a property list. The typed accessors wrap named string properties,
 * matched by trimmed lower-case name, and the list is created on first access, even on a read. An
 * object with neither a shape nor a template counts as an event; Repair moves the divert target
 * into the hook that matches its event type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace Scorpion.XML
{
	public class Object : BaseXML
	{
		#region Attributes (XML)
		[XmlAttribute] public int id { get; set; }
		[XmlAttribute] public int gid { get; set; }
		[XmlAttribute] public double x { get; set; }
		[XmlAttribute] public double y { get; set; }
		[XmlAttribute] public double width { get; set; }
		[XmlAttribute] public double height { get; set; }
		[XmlAttribute] public string template { get; set; }
		#endregion
		#region Elements (XML)
		public Polyline line
		{
			get
			{
				// If both shapes are set, the polygon wins.
				if (polygon != null) return polygon;
				else return polyline;
			}
		}

		public Polyline polygon { get; set; }
		public Polyline polyline { get; set; }
		public List<Property> properties { get; set; }
		#endregion
		#region Methods
		public Property GetProperty(string propertyName)
		{
			if (properties == null) properties = new List<Property>();
			// Both names pass through TrimToLowerInvariant before comparing, and the first match
			// wins; returns null when nothing matches.
			var p = properties.FirstOrDefault(t => t.name.TrimToLowerInvariant() == propertyName.TrimToLowerInvariant());
			return p;
		}

		public string GetPropertyValue(string propertyName)
		{
			var property = GetProperty(propertyName);
			return property == null ? null : property.value;
		}

		public void SetProperty(string propertyName, string type, string value)
		{
			if (properties == null) properties = new List<Property>();

			var p = properties.FirstOrDefault(t => t.name.TrimToLowerInvariant() == propertyName.TrimToLowerInvariant());
			// A new entry gets the given type; an existing entry keeps its type and only its value
			// is replaced.
			if (p == null)
				properties.Add(new Property(propertyName, type, value));
			else
				p.value = value;
		}

		#endregion
		#region Methods (Static)

		[XmlIgnore]
		public string EventTag
		{
			get
			{
				var property = GetProperty("eventtag");
				return property == null ? null : property.value;
			}
			// nameof(String) stores the type as "String".
			set => SetProperty("eventtag", nameof(String), value);
		}

		[XmlIgnore]
		public string TeleportName
		{
			get
			{
				var property = GetProperty("teleportname");
				return property == null ? null : property.value;
			}
			set => SetProperty("teleportname", nameof(String), value);
		}

		[XmlIgnore]
		public string Divert
		{
			get => GetPropertyValue("divert");
			set => SetProperty("divert", nameof(String), value);
		}

		[XmlIgnore]
		public bool IsCameraBoundsZone
		{
			get => GetPropertyValue("iscameraboundszone").ToBool(false);
			set => SetProperty("iscameraboundszone", "boolean", value.ToString());
		}


		[XmlIgnore]
		public string OnEnter
		{
			get => GetPropertyValue("onenter");
			set => SetProperty("onenter", nameof(String), value);
		}

		[XmlIgnore]
		public string OnStay
		{
			get => GetPropertyValue("onstay");
			set => SetProperty("onstay", nameof(String), value);
		}

		[XmlIgnore]
		public string OnInteract
		{
			get => GetPropertyValue("oninteract");
			set => SetProperty("oninteract", nameof(String), value);
		}

		[XmlIgnore]
		public string OnExit
		{
			get => GetPropertyValue("onexit");
			set => SetProperty("onexit", nameof(String), value);
		}

		[XmlIgnore]
		public EventTypes EventType
		{
			get
			{
				var property = GetProperty("eventtype");
				// The value is lower-cased because Enum.TryParse is case-sensitive here and the
				// enum names are lower-case; a missing or unparsable value reads as trigger.
				if (property != null && Enum.TryParse(property.value.ToLowerInvariant(), out EventTypes result))
					return result;
				else
					return EventTypes.trigger;
			}
			set => SetProperty("eventtype", nameof(String), value.ToString());
		}

		[XmlIgnore]
		public bool OnceOnly
		{
			get
			{
				var property = GetProperty("onceonly");
				// A missing property reads as false; bool.Parse accepts only True or False,
				// ignoring case and surrounding whitespace, and throws on any other text.
				return property != null && bool.Parse(property.value);
			}
			set => SetProperty("onceonly", nameof(Boolean), value.ToString());
		}

		[XmlIgnore]
		public string EnableVariable
		{
			get
			{
				var property = GetProperty("enablevariable");
				return property == null ? null : property.value;
			}
			set => SetProperty("enablevariable", nameof(String), value);
		}

		[XmlIgnore]
		public Pushouts Pushout
		{
			get
			{
				var property = GetProperty("pushout");
				if (property != null && Enum.TryParse(property.value.ToLowerInvariant(), out Pushouts result))
					return result;
				// A missing or unknown value reads as none.
				return Pushouts.none;
			}
			set => SetProperty("pushout", nameof(String), value.ToString());
		}
		#endregion

		public enum EventTypes
		{
			none,
			trigger,
			loop,
			interaction
		}

		public enum Pushouts
		{
			none,
			up,
			down,
			left,
			right
		}
		#region Properties

		public bool IsEvent
		{
			// True when the object has no polygon, no polyline and a blank template.
			get => line == null && string.IsNullOrWhiteSpace(template);
		}


		#endregion

		public bool Repair()
		{
			// Because EventType defaults to trigger, an object with a divert value but no
			// eventtype gets that value copied into OnEnter.
			if (EventType != EventTypes.none && !Divert.IsNoneOrEmpty())
			{
				switch (EventType)
				{
					case EventTypes.loop:
						OnStay = Divert;
						break;
					case EventTypes.trigger:
						OnEnter = Divert;
						break;
					case EventTypes.interaction:
						OnInteract = Divert;
						break;
				}

				// Divert is kept as an empty property and eventtype becomes "none", so a later
				// Repair skips this object and returns false.
				Divert = string.Empty;
				EventType = EventTypes.none;
				return true;
			}

			return false;
		}
	}
}
