/*
 * Backbone project import, whose one entry point always throws a SimpleException and never
 * returns.
 */
using Assets.Scripts;
using System.Collections.Generic;

namespace Scorpion.Import
{
	public static class Backbone
	{
		public static List<string> FromBackbone(string proPath)
		{
			throw new SimpleException("Backbone import is not available");
		}
	}
}
