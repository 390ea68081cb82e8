/*
 * Holds animation project data: animations, frames keyed by id, and free-form properties. Repair
 * first repairs each animation frame reference against its frame, then runs each frame's own
 * repair, and reports whether anything changed.
 */
using System.Collections.Generic;
using Assets.Scripts.Containers.ContainerInterfaces;
using Scorpion.Entities;

namespace RetroAnimator.Entities
{
	public class Project : IRepairable
	{
		public string ProjectType = "RetroAnimator";
		public Dictionary<string, Animation> Animations = new Dictionary<string, Animation>();
		public Dictionary<string, Frame> Frames = new Dictionary<string, Frame>();
		public Dictionary<string,string> Properties = new Dictionary<string, string>();
		public bool Repair(IContainerBase ContainerBase)
		{
			var Dirty = false;

			foreach (var a in Animations.Values)
			foreach (var f in a.FrameData)
			{
				// If a FrameID is missing from Frames, this dictionary indexer throws.
				var fr = Frames[f.FrameID];
				if (f.Repair(fr)) Dirty = true;
			}
			
			foreach (var f in Frames.Values)
				if (f.Repair()) Dirty = true;

			return Dirty;
		}
	}
}
