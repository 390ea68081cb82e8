/*
 * Plain data for one sprite: a frame path, a handle offset, flip flags, a Normal or White render
 * mode, and free-form properties.
 */
using System.Collections.Generic;

namespace RetroAnimator.Entities
{
	public class Sprite
	{
		public Dictionary<string,string> Properties = new Dictionary<string, string>();
		public string FramePath;
		public int HandleX;
		public int HandleY;
		public bool XFlip;
		public bool NoFlip;
		public RenderModes RenderMode;
		public enum RenderModes
		{
			Normal,
			White
		}
	}
}
