/*
 * A plain record that pairs a name with an integer size.
 */
using System;

namespace Scorpion.Export
{
	public class Export_Code_SizeInfo
	{
		public String Name;
		public int Size;
	}
}
