/*
 * Shape points stored as a space-separated list of x,y pairs; pointsList parses them into Vector2
 * values and returns an empty list when points is null. Example: "0,0 16,8" gives (0,0) and
 * (16,8).
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Scorpion.XML
{
	public class Polyline : BaseXML
	{
		#region Attributes (XML)
		[XmlAttribute] public string points { get; set; }
		#endregion
		#region Points
		[XmlIgnore]
		public List<Vector2> pointsList
		{
			get
			{
				var result = new List<Vector2>();
				if (points == null) return result;
				foreach (var point in points.Split(' '))
					result.Add(
						new Vector2((float) point.Split(',')[0].ToDouble(),
							(float) point.Split(',')[1].ToDouble()));
				return result;
			}
		}
		#endregion
	}
}
