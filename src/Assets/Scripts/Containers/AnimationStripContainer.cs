/*
 * Backs an animation strip stored as JSON and exposes its frames and flags through
 * IAnimationStripContainer. Frame edits change Data.Frames in place and do not mark the strip
 * dirty; callers do that through SetDirty, which also records an undo snapshot. FlippedAnimation
 * builds a separate container whose frames are mirrored.
 */
using System.Collections.Generic;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Scorpion.Entities;

public class AnimationStripContainer : ContainerBaseJSON<AnimationStrip>, IAnimationStripContainer {
	public override string Extension {
		get {
			return "animstrip";
		}
	}

	public bool IsRetroAnimator {
		get {
			return false;
		}
	}

	public int FrameCount {
		get {
			return Data.Frames.Count;
		}
	}

	/// <summary>
	/// Collects every .png under the strip's folder, subfolders included, as full paths, and reads
	/// the disk on each access.
	/// </summary>
	public List<string> Images {
		get {
			List<string> files = new List<string> ();
			files.AddRange (Directory.GetFiles (FolderPath, "*.png", SearchOption.AllDirectories));
			return files;
		}
	}

	/// <summary>
	/// Returns a new list, so adding to or removing from it leaves Data.Frames unchanged, but the
	/// frame objects themselves are shared.
	/// </summary>
	public IEnumerable<IAnimationStripFrame> Frames {
		get {
			return new List<IAnimationStripFrame> (Data.Frames);
		}
	}

	public int LoopFrame {
		get {
			return Data.LoopFrame;
		}
		set {
			Data.LoopFrame = value;
		}
	}

	public bool IsEditable {
		get {
			return true;
		}
	}

	public string SuggestedTag {
		get {
			return Functions.SuggestedTag (Data.AnimationTag, ID);
		}
		set {
			Data.AnimationTag = value;
		}
	}

	/// <summary>
	/// Goes through IsDirty, so it records an undo snapshot and queues the container for saving.
	/// </summary>
	public void SetDirty() {
		IsDirty = true;
	}

	/// <summary>
	/// Frames are stored as the concrete Frame type; an argument of any other implementation is
	/// cast to null and stored as null.
	/// </summary>
	public void AddFrame(IAnimationStripFrame frame) {
		Frame added = frame as Frame;
		Data.Frames.Add (added);
	}

	public void DeleteFrame(IAnimationStripFrame frame) {
		Data.Frames.Remove (frame as Frame);
	}

	public void ReplaceFrames(List<IAnimationStripFrame> newFrameList) {
		Data.Frames.Clear ();
		foreach (IAnimationStripFrame frame in newFrameList) {
			Data.Frames.Add (frame as Frame);
		}
	}

	public int FrameIndex(IAnimationStripFrame frame) {
		return Data.Frames.IndexOf (frame as Frame);
	}

	public void InsertFrame(int frameId, IAnimationStripFrame frame) {
		Data.Frames.Insert (frameId, frame as Frame);
	}

	/// <summary>
	/// An empty strip throws SimpleException naming the ID. An out-of-range index on a non-empty
	/// strip fails inside the list indexer instead.
	/// </summary>
	public IAnimationStripFrame GetFrame(int index) {
		if (Data.Frames.Count == 0) {
			throw new SimpleException ("Animation " + ID + " has no frames");
		}

		return Data.Frames [index];
	}

	public FrameEventContainer GetEventContainer(int index) {
		return Data.Frames [index].EventContainer;
	}

	/// <summary>
	/// Returns false whenever Functions.CanAutoFlip rejects the ID. Otherwise an unset stored value
	/// counts as true, so only an explicit false turns flipping off.
	/// </summary>
	public bool AutoFlip {
		get {
			if (!Functions.CanAutoFlip (ID)) {
				return false;
			}

			return !Data.AutoFlip.HasValue || Data.AutoFlip.Value;
		}
		set {
			Data.AutoFlip = value;
		}
	}

	public bool Streamed {
		get {
			return Data.Streamed;
		}
		set {
			Data.Streamed = value;
		}
	}

	public bool PreventAttack {
		get {
			return Data.PreventAttack;
		}
		set {
			Data.PreventAttack = value;
		}
	}

	public bool PreventCollision {
		get {
			return Data.PreventCollision;
		}
		set {
			Data.PreventCollision = value;
		}
	}

	public bool PreventMovement {
		get {
			return Data.PreventMovement;
		}
		set {
			Data.PreventMovement = value;
		}
	}

	public bool PreventJump {
		get {
			return Data.PreventJump;
		}
		set {
			Data.PreventJump = value;
		}
	}

	public bool IsSynchronised {
		get {
			return Data.IsSynchronised;
		}
		set {
			Data.IsSynchronised = value;
		}
	}

	public bool HideChildren {
		get {
			return Data.HideChildren;
		}
		set {
			Data.HideChildren = value;
		}
	}

	public string LinkedMap {
		get {
			return Data.LinkedMap;
		}
		set {
			Data.LinkedMap = value;
		}
	}

	public string OnFinish {
		get {
			return Data.OnFinish;
		}
		set {
			Data.OnFinish = value;
		}
	}

	/// <summary>
	/// Builds a new container on every access. It sets the copy's FilePath and an OverrideID from
	/// FlippedName so the copy's ID differs from this one, then calls Flip on each frame of the
	/// copy's Data, passing the copy.
	/// </summary>
	public IAnimationStripContainer FlippedAnimation {
		get {
			AnimationStripContainer flipped = new AnimationStripContainer () { Data = Functions.JSONClone<AnimationStrip> (Data) };
			flipped.FilePath = FilePath;
			flipped.OverrideID = IAnimationStripExtensions.FlippedName (this);
			foreach (Frame frame in flipped.Data.Frames) {
				frame.Flip (flipped);
			}

			return flipped;
		}
	}
}
