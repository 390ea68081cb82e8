/*
 * Drives the actor editor screen. It lists the actor IDs that match a filter, tracks one selected
 * actor and exposes that actor's settings to UI binders through string keys. The binders reach it
 * through GetValue/SetValue, GetVector2/SetVector2, GetRectangle/SetRectangle and DoAction. The
 * selected actor is looked up again on every access, by SelectedActorID in
 * Manager.Instance.ActorDictionary. A null or unknown ID therefore makes the accessors return
 * neutral defaults instead of data. Timeline edits only raise TimelineIsDirty. Update later
 * rebuilds the keyframe markers, event markers and path dots in one pass, advances pattern
 * playback at the project FPS and handles up, down, undo and redo commands. Most edits also mark
 * the actor container IsDirty and call RefreshUI so the bound widgets re-read their values.
 */
using Assets.Scripts;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.ScorpionImage;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Parameter keys are lower-cased before matching in every hook except the LookDir prefix check in
/// DoAction, which compares the raw, case-sensitive string.
/// </summary>
public class ActorManager : ZoomableManager<ActorManager>
{
	[Header("Actor List")]
	public Transform ActorListRoot;
	[Header("Actor Inspector")]
	public Transform ActorInspectorRoot;
	[Header("Timeline")]
	public GameObject KeyframeTemplate;
	public Transform KeyframeRoot;
	/// <summary>
	/// Roots whose Binder_Base descendants, inactive ones included, are gathered once in Awake and
	/// refreshed every time TimelineSlider is assigned.
	/// </summary>
	public List<Transform> TimelineRefreshObjects;
	/// <summary>
	/// Cloned into DotTemplateRoot by RedrawDots, one clone per point of the selected actor's
	/// timeline preview.
	/// </summary>
	public GameObject DotTemplate;
	public Transform DotTemplateRoot;
	/// <summary>
	/// Parent of the event markers that Update places along the timeline bar, one per entry in
	/// TimelineEvents.
	/// </summary>
	public Transform KeyframeEventRoot;
	public GameObject KeyframeEventTemplate;

	/// <summary>
	/// Filled only in Awake, so binders created later under TimelineRefreshObjects are not
	/// refreshed by the slider.
	/// </summary>
	private List<Binder_Base> TimelineObjects = new List<Binder_Base>();
	/// <summary>
	/// Grows but never shrinks; dots beyond the current preview length stay in the pool,
	/// deactivated.
	/// </summary>
	private List<GameObject> DotPool = new List<GameObject>();

	/// <summary>
	/// Together with PreviewDirection, this picks which animation is previewed and which direction
	/// the timeline positions and bezier handles are read for.
	/// </summary>
	private AnimationTypes PreviewType = AnimationTypes.idle;
	private LookDirs PreviewDirection = LookDirs.right;
	private bool ShowCollbox = false;
	/// <summary>
	/// Key looked up in Manager.Instance.MapDictionary by ContextLevelMap; when no entry matches,
	/// no backdrop map is available.
	/// </summary>
	private string ContextLevel = "";
	private string _selectedActorID;
	private bool ShowProjectile = false;
	/// <summary>
	/// Starts null and is passed as is to Functions.MatchesFilter and WrapSelection.
	/// </summary>
	private string Filter;

	/// <summary>
	/// Seconds left before playback advances one more frame; it may go negative within an Update
	/// and is topped up by 1/FPS for each frame stepped.
	/// </summary>
	private float FrameDelay;
	/// <summary>
	/// Raw slider value, which may exceed the timeline; reads go through TimelineSlider, which
	/// clamps it.
	/// </summary>
	private int _timelineSlider;
	private bool isPlaying = false;

	/// <summary>
	/// Raised by edits and consumed once per Update, so several edits in one frame cost a single
	/// rebuild.
	/// </summary>
	private bool TimelineIsDirty;

	/// <summary>
	/// Offset of the backdrop level image, set by SetValue("contextlevel") from the actor's map
	/// position or by dragging through SetVector2.
	/// </summary>
	private Vector2Int ContextLevelPosition;

	/// <summary>
	/// Runs once, before any slider change can trigger RefreshGroup on TimelineObjects.
	/// </summary>
	void Awake()
	{
		foreach (Transform item in TimelineRefreshObjects)
		{
			TimelineObjects.AddRange(item.GetComponentsInChildren<Binder_Base>(true));
		}
	}

	/// <summary>
	/// Assigning this, even with the current value, resets the preview and schedules a timeline
	/// rebuild; undo and redo rely on that re-assignment.
	/// </summary>
	public string SelectedActorID
	{
		get
		{
			return _selectedActorID;
		}
		set
		{
			_selectedActorID = value;
			// The getter below resolves through the new ID, so a null or unknown ID skips the
			// preview reset but still dirties the timeline.
			if (SelectedActorContainer != null)
			{
				PreviewDirection = SelectedActorContainer.Data.DefaultLookDir;
				PreviewType = AnimationTypes.idle;
				// Move animation names are indexed by the LookDirs value; if the default direction
				// has one, preview starts on move, otherwise on idle.
				if (!string.IsNullOrWhiteSpace(SelectedActorContainer.Data.Moves[(int)PreviewDirection]))
				{
					PreviewType = AnimationTypes.move;
				}
			}
			SetTimelineDirty();
		}
	}

	/// <summary>
	/// Hides every pooled dot, then shows one per preview point, creating dots only when the pool
	/// runs short. Example: pool of 3 and 5 points reuses 3 and instantiates 2; a later preview of
	/// 2 points leaves dots 2 to 4 hidden.
	/// </summary>
	private void RedrawDots()
	{
		foreach (var item in DotPool)
		{
			item.gameObject.SetActive(false);
		}
		if (SelectedActorContainer != null)
		{
			List<Vector2Int> dotList = SelectedActorContainer.GetTimelinePreview(PreviewDirection);
			for (int i = 0; i < dotList.Count; ++i)
			{
				GameObject dotObject;
				if (i >= DotPool.Count)
				{
					dotObject = Instantiate(DotTemplate);
					dotObject.transform.SetParent(DotTemplateRoot, false);
					// Moving each new dot to sibling index 0 puts it before the existing children
					// of DotTemplateRoot, which sets its UI draw order.
					dotObject.transform.SetSiblingIndex(0);
					DotPool.Add(dotObject);
				}
				else
				{
					dotObject = DotPool[i];
				}
				dotObject.gameObject.SetActive(true);
				Vector2Int item = dotList[i];
				// Preview coordinates are used directly as the dot's local position in
				// DotTemplateRoot space.
				dotObject.transform.localPosition = new Vector3(item.x, item.y);
			}
		}
	}

	/// <summary>
	/// Reads are clamped to the preview point count, not to MaxTimelineFrames, and are 0 when there
	/// is no selection or timeline. Example: raw value 40 with 30 preview points reads as 30.
	/// </summary>
	private int TimelineSlider
	{
		get
		{
			if (SelectedActorContainer != null && SelectedActorContainer.HasTimeline)
			{
				List<Vector2Int> timelineList = SelectedActorContainer.GetTimelinePreview(PreviewDirection);
				return Mathf.Min(_timelineSlider, timelineList.Count);
			}
			return 0;
		}
		set
		{
			// Stores the unclamped value, so a longer timeline later exposes it again; then every
			// timeline binder re-reads its value.
			_timelineSlider = value;
			RefreshGroup(TimelineObjects);
		}
	}

	/// <summary>
	/// Returns a parent ID only while the actor is LockedToParent. The setter writes PreviewParent
	/// without that check and is reached only from SetValue, after its null-selection return.
	/// </summary>
	string ContextParent
	{
		get
		{
			if (SelectedActorContainer == null || !SelectedActorContainer.LockedToParent)
				return "";
			return SelectedActorContainer.Data.PreviewParent;
		}
		set
		{
			SelectedActorContainer.Data.PreviewParent = value;
		}
	}

	MapContainer ContextLevelMap
	{
		get
		{
			if (Manager.Instance.MapDictionary.ContainsKey(ContextLevel))
			{
				return Manager.Instance.MapDictionary[ContextLevel];
			}
			return null;
		}
	}

	/// <summary>
	/// The null check comes first because Dictionary.ContainsKey throws on a null key.
	/// </summary>
	public ActorContainer SelectedActorContainer
	{
		get
		{
			if (SelectedActorID == null || !Manager.Instance.ActorDictionary.ContainsKey(SelectedActorID))
				return null;
			return Manager.Instance.ActorDictionary[SelectedActorID];
		}
	}

	/// <summary>
	/// Rebuilds the actor list in ascending ID order, keeping only IDs that pass Filter, then
	/// refreshes the bound UI.
	/// </summary>
	public override void ResetView()
	{
		base.ResetView();
		Functions.DestroyChildren(ActorListRoot);
		foreach (string iD in Manager.Instance.ActorDictionary.Keys.OrderBy(p => p))
		{
			if (Functions.MatchesFilter(iD, Filter))
			{
				var binder = Instantiate(Manager.Instance.GenericListTemplate);
				binder.transform.SetParent(ActorListRoot, false);
				// The binder key is the property name, which after lower-casing matches the
				// "selectedactorid" cases in GetValue and SetValue.
				binder.ID = nameof(SelectedActorID);
				binder.Value = iD;
			}
		}
		RefreshUI();
	}

	/// <summary>
	/// The collision box is stored relative to the actor's nudge and shifted here for display.
	/// Example: CollBox X 2 with NudgeX -8 gives x -6. SetRectangle applies the reverse shift.
	/// </summary>
	public override Rect GetRectangle(string parameter)
	{
		if (SelectedActorContainer == null)
			return Rect.zero;
		parameter = parameter.ToLowerInvariant();
		switch (parameter)
		{
			case "collbox":
				Rect returnValue = SelectedActorContainer.Data.CollBox.ToRectangle();
				returnValue.x += SelectedActorContainer.Data.NudgeX;
				returnValue.y += SelectedActorContainer.Data.NudgeY;
				return returnValue;
		}
		return base.GetRectangle(parameter);
	}

	/// <summary>
	/// Unknown parameters still mark the actor dirty and refresh the UI; only "collbox" changes
	/// data.
	/// </summary>
	public override void SetRectangle(string parameter, Rect value)
	{
		if (SelectedActorContainer == null)
			return;
		switch (parameter.ToLowerInvariant())
		{
			case "collbox":
				var box = value.ToBox();
				// Subtracts the nudge so the stored box stays relative to the actor origin and
				// survives later nudge changes.
				box.X -= SelectedActorContainer.Data.NudgeX;
				box.Y -= SelectedActorContainer.Data.NudgeY;
				SelectedActorContainer.Data.CollBox = box;
				break;
		}
		SelectedActorContainer.IsDirty = true;
		RefreshUI();
	}

	/// <summary>
	/// Returns the on-screen position for a drag handle. With no selection it returns the zero
	/// vector instead of calling base.
	/// </summary>
	public override Vector2Int GetVector2(string parameter)
	{
		if (SelectedActorContainer == null)
			return Vector2Int.zero;
		parameter = parameter.ToLowerInvariant();
		const string KEYFRAME_NAME = "keyframe_";
		// "keyframe_N" maps frame N to a pixel x on the timeline bar as N * width /
		// MaxTimelineFrames, truncated. Example: width 400, 100 frames, keyframe_25 gives 100.
		if (parameter.StartsWith(KEYFRAME_NAME))
		{
			var width = KeyframeRoot.GetComponent<RectTransform>().rect.width;
			return new Vector2Int((int)(parameter.Substring(KEYFRAME_NAME.Length).ToInt() * width / SelectedActorContainer.Data.MaxTimelineFrames), 0);
		}
		switch (parameter)
		{
			case "contextlevel":
				return ContextLevelPosition;
			case "nudge":
				return GetNudge(PreviewAnimation, SelectedActorContainer);
			case "parentnudge":
				// Passing no actor container gives the parent animation's frame-0 handle alone,
				// with no nudge or timeline offset.
				return GetNudge(PreviewParentAnimation, null);
			case "bezier1":
				// Bezier handles use the bezier branch of GetNudge: actor nudge plus the handle at
				// the current slider, without the sprite handle.
				return GetNudge(PreviewAnimation, SelectedActorContainer, 0);
			case "bezier2":
				return GetNudge(PreviewAnimation, SelectedActorContainer, 1);
			case "projectilenudge":
				IAnimationStripContainer previewProjectileContainer = PreviewProjectile;
				if (previewProjectileContainer == null)
					return Vector2Int.zero;
				// Projectile position is actor nudge plus the per-direction projectile offset plus
				// the projectile animation's frame-0 handle; SetVector2 solves the same sum for
				// the offset.
				return new Vector2Int(SelectedActorContainer.Data.NudgeX + SelectedActorContainer.Data.ProjectileOffsets[(int)PreviewDirection].x + previewProjectileContainer.GetFrame(0).HandleX,
					SelectedActorContainer.Data.NudgeY + SelectedActorContainer.Data.ProjectileOffsets[(int)PreviewDirection].y + previewProjectileContainer.GetFrame(0).HandleY);
			case "spriteflipped":
				IAnimationStripContainer animContainer = PreviewAnimation;
				if (animContainer == null)
					return Vector2Int.zero;
				// Returns a scale vector that mirrors the preview image horizontally when frame 0
				// is marked X-flipped.
				return animContainer.GetFrame(0).XFlipped ? new Vector2Int(-1, 1) : new Vector2Int(1, 1);
			case "parentspriteflipped":
				IAnimationStripContainer animContainer2 = PreviewParentAnimation;
				if (animContainer2 == null)
					return Vector2Int.zero;
				return animContainer2.GetFrame(0).XFlipped ? new Vector2Int(-1, 1) : new Vector2Int(1, 1);
		}
		return base.GetVector2(parameter);
	}

	/// <summary>
	/// Composes a preview position. In both branches the actor's nudge comes first. With a bezier
	/// index it adds that bezier handle at the slider. Otherwise it adds frame 0's handle and the
	/// rounded timeline position. Example: NudgeX 4, HandleX -8, timeline x 10.6 gives 4 - 8 + 11 =
	/// 7.
	/// </summary>
	private Vector2Int GetNudge(IAnimationStripContainer animContainer, ActorContainer actorContainer, int? bezierOffset = null)
	{
		if (animContainer == null)
			return Vector2Int.zero;
		Vector2Int nudge = new Vector2Int();
		if (actorContainer != null)
		{
			nudge.x = actorContainer.Data.NudgeX;
			nudge.y = actorContainer.Data.NudgeY;
		}
		if (bezierOffset != null)
		{
			// Without an actor container the bezier branch contributes nothing, so the result
			// stays at zero.
			if (actorContainer != null)
			{
				nudge += actorContainer.GetBezier(TimelineSlider, bezierOffset.Value, PreviewDirection);
			}
		}
		else
		{
			nudge.x += animContainer.GetFrame(0).HandleX;
			nudge.y += animContainer.GetFrame(0).HandleY;
			if (actorContainer != null)
			{
				Vector2 timelinePosition = actorContainer.Data.ActorTimeline.GetPosition(TimelineSlider, PreviewDirection);
				nudge.x += Mathf.RoundToInt(timelinePosition.x);
				nudge.y += Mathf.RoundToInt(timelinePosition.y);
			}
		}
		return nudge;
	}

	/// <summary>
	/// Opens the screen first, then selects, so the selection setter resets the preview and dirties
	/// the timeline for the requested actor.
	/// </summary>
	internal void Open(string iD)
	{
		Open();
		SelectedActorID = iD;
	}

	/// <summary>
	/// Applies a dragged position to the selected actor by inverting the formulas in GetVector2,
	/// then marks the actor dirty and redraws the UI and dots.
	/// </summary>
	public override void SetVector2(string parameter, Vector2Int value)
	{
		if (SelectedActorContainer == null)
			return;
		parameter = parameter.ToLowerInvariant();
		const string KEYFRAME_NAME = "keyframe_";
		if (parameter.StartsWith(KEYFRAME_NAME))
		{
			var width = KeyframeRoot.GetComponent<RectTransform>().rect.width;
			// The dragged keyframe's current frame comes from its ID. Its data is lifted out and
			// re-inserted under the frame its new pixel x maps to.
			int oldFrame = parameter.Substring(KEYFRAME_NAME.Length).ToInt();
			ActorTimelineFrame realFrame = SelectedActorContainer.Data.ActorTimeline.TimelineFrames[oldFrame];
			SelectedActorContainer.Data.ActorTimeline.TimelineFrames.Remove(oldFrame);
			int newFrame = (int)(value.x * SelectedActorContainer.Data.MaxTimelineFrames / width);
			// Clamping to 1 through MaxTimelineFrames - 1 keeps drags off the fixed first and last
			// frames. Example: width 400, 100 frames, x 130 gives frame 32. An existing frame at
			// the target is replaced.
			newFrame = Mathf.Clamp(newFrame, 1, SelectedActorContainer.Data.MaxTimelineFrames - 1);
			SelectedActorContainer.Data.ActorTimeline.TimelineFrames[newFrame] = realFrame;
			TimelineIsDirty = true;
		}
		switch (parameter)
		{
			case "contextlevel":
				// Snaps to a 16-pixel grid shifted by 8, using C# integer division, which
				// truncates toward zero. Example: x 37 gives 2 * 16 - 8 = 24; x -5 gives 0 - 8 =
				// -8.
				ContextLevelPosition = new Vector2Int((value.x / 16) * 16 - 8, (value.y / 16) * 16 - 8);
				break;
			case "bezier1":
				{
					// MoveBezier receives both the new and the current handle position so it can
					// apply the difference at the slider frame.
					Vector2Int oldNudge2 = GetNudge(PreviewAnimation, SelectedActorContainer, 0);
					SelectedActorContainer.MoveBezier(TimelineSlider, 0, value.x, oldNudge2.x, value.y, oldNudge2.y, PreviewDirection);
				}
				break;
			case "bezier2":
				{
					Vector2Int oldNudge2 = GetNudge(PreviewAnimation, SelectedActorContainer, 1);
					SelectedActorContainer.MoveBezier(TimelineSlider, 1, value.x, oldNudge2.x, value.y, oldNudge2.y, PreviewDirection);
				}
				break;
			case "nudge":
				{
					// Returns early with no animation, skipping the dirty flag and refresh below.
					if (PreviewAnimation == null)
						return;
					Vector2Int oldNudge = GetNudge(PreviewAnimation, SelectedActorContainer);
					int deltaNudgeX = value.x - oldNudge.x;
					int deltaNudgeY = value.y - oldNudge.y;
					// At frame 0 the drag edits the actor's base nudge. At later frames it edits
					// the keyframe at the slider.
					if (TimelineSlider == 0)
					{
						SelectedActorContainer.Data.NudgeX += deltaNudgeX;
						SelectedActorContainer.Data.NudgeY += deltaNudgeY;
						break;
					}
					var timeline = SelectedActorContainer.Data.ActorTimeline.TimelineFrames;
					if (!timeline.ContainsKey(TimelineSlider))
					{
						// Adding an empty keyframe changes the timeline position that GetNudge
						// reads, so the old position and delta are recomputed against it before
						// being applied.
						timeline[TimelineSlider] = new ActorTimelineFrame();
						//update oldNudge
						oldNudge = GetNudge(PreviewAnimation, SelectedActorContainer);
						deltaNudgeX = value.x - oldNudge.x;
						deltaNudgeY = value.y - oldNudge.y;
						SetTimelineDirty();
					}
					// The delta is scaled by the direction's flip factors, the same factors
					// insertkeyframe uses when it stores a position.
					timeline[TimelineSlider].X += deltaNudgeX * Functions.FlipX(PreviewDirection);
					timeline[TimelineSlider].Y += deltaNudgeY * Functions.FlipY(PreviewDirection);
				}
				break;
			case "projectilenudge":
				{
					IAnimationStripContainer projectileContainer = PreviewProjectile;
					if (projectileContainer == null)
						return;
					// Solves the projectile position sum from GetVector2 for the per-direction
					// offset.
					SelectedActorContainer.Data.ProjectileOffsets[(int)PreviewDirection].x = value.x - projectileContainer.GetFrame(0).HandleX - SelectedActorContainer.Data.NudgeX;
					SelectedActorContainer.Data.ProjectileOffsets[(int)PreviewDirection].y = value.y - projectileContainer.GetFrame(0).HandleY - SelectedActorContainer.Data.NudgeY;
				}
				break;
		}
		SelectedActorContainer.IsDirty = true;
		RefreshUI();
		RedrawDots();
	}

	/// <summary>
	/// Each frame runs base.Update, then any pending timeline rebuild, then playback, then keyboard
	/// commands, in that order.
	/// </summary>
	public override void Update()
	{
		base.Update();
		//update all keyframes
		if (TimelineIsDirty)
		{
			TimelineIsDirty = false;
			//disable all keyframe and event objects
			foreach (Transform item in KeyframeRoot)
			{
				item.gameObject.SetActive(false);
			}
			foreach (Transform item in KeyframeEventRoot)
			{
				item.gameObject.SetActive(false);
			}
			if (SelectedActorContainer != null)
			{
				// Needs one marker per keyframe plus one for the fixed frame 0. Example: 3
				// keyframes and 2 existing children creates 2 more. Surplus markers are never
				// destroyed, only left inactive.
				int count = SelectedActorContainer.Data.ActorTimeline.TimelineFrames.Count + 1 - KeyframeRoot.transform.childCount;
				var width = KeyframeRoot.GetComponent<RectTransform>().rect.width;
				//make sure there are enough keyframe objects
				while (count > 0)
				{
					var child = Instantiate(KeyframeTemplate);
					child.transform.SetParent(KeyframeRoot, false);
					// Keyframe markers are not placed here; each gets an ID of the form
					// keyframe_<frame>, which GetVector2 and SetVector2 parse.
					child.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
					count--;
				}
				//first keyframe is hardwired to 0
				var zeroChild = KeyframeRoot.GetChild(0);
				zeroChild.gameObject.SetActive(true);
				// The frame-0 marker is neither clickable nor draggable, so the timeline start
				// cannot move.
				zeroChild.GetComponent<Image>().raycastTarget = false;
				zeroChild.GetComponent<Binder_DragObject>().ID = "keyframe_0";
				zeroChild.GetComponent<Binder_DragObject>().DragOnX = false;
				// Child 0 is reserved for frame 0, so keyframes fill children from index 1 in the
				// key order of TimelineFrames.
				int index = 1;
				foreach (var key in SelectedActorContainer.Data.ActorTimeline.TimelineFrames.Keys)
				{
					var child = KeyframeRoot.GetChild(index);
					child.gameObject.SetActive(true);
					child.GetComponent<Binder_DragObject>().ID = "keyframe_" + key;
					// A keyframe on the last frame is locked like frame 0, matching the clamp in
					// SetVector2 and the check in CanDeleteKeyframe.
					if (key == SelectedActorContainer.Data.MaxTimelineFrames)
					{
						child.GetComponent<Image>().raycastTarget = false;
						child.GetComponent<Binder_DragObject>().DragOnX = false;
					}
					else
					{
						child.GetComponent<Image>().raycastTarget = true;
						child.GetComponent<Binder_DragObject>().DragOnX = true;
					}
					index++;
				}
				//same for key events
				count = SelectedActorContainer.Data.ActorTimeline.TimelineEvents.Count - KeyframeEventRoot.transform.childCount;
				//make sure there are enough keyframe objects
				while (count > 0)
				{
					var child = Instantiate(KeyframeEventTemplate);
					child.transform.SetParent(KeyframeEventRoot, false);
					child.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
					count--;
				}
				index = 0;
				foreach (var key in SelectedActorContainer.Data.ActorTimeline.TimelineEvents.Keys)
				{
					var child = KeyframeEventRoot.GetChild(index);
					child.gameObject.SetActive(true);
					child.GetComponent<RectTransform>().anchoredPosition = Vector3.right * key * width / SelectedActorContainer.Data.MaxTimelineFrames;
					index++;
				}
			}
			RedrawDots();
			RefreshUI();
		}
		//update timeline
		if (isPlaying && SelectedActorContainer != null)
		{
			// Steps one frame per 1/FPS seconds and can step several times in one Update. Example:
			// FPS 50, deltaTime 0.05, FrameDelay 0.02 gives -0.03, then -0.01, then 0.01, so two
			// frames.
			FrameDelay -= Time.deltaTime;
			int frame = TimelineSlider;
			while (FrameDelay <= 0 && isPlaying)
			{
				if (frame < SelectedActorContainer.Data.MaxTimelineFrames)
				{
					FrameDelay += 1.0f / ProjectManager.ProjectContainer.FPS;
					frame++;
				}
				else
				{ //end reached, stop playing
					// Reaching MaxTimelineFrames ends playback, which also exits the loop because
					// the loop requires isPlaying.
					isPlaying = false;
				}
			}
			// Assigned on every playing Update, even when the frame did not change, so the
			// timeline binders refresh each frame.
			TimelineSlider = frame;
		}
		switch (Functions.PressedCommand())
		{
			case Functions.PressedCommandTypes.GoUp:
				// Moves the selection one entry back or forward through the actor dictionary under
				// the current filter.
				SelectedActorID = WrapSelection(SelectedActorContainer, Manager.Instance.ActorDictionary, -1, Filter);
				break;
			case Functions.PressedCommandTypes.GoDown:
				SelectedActorID = WrapSelection(SelectedActorContainer, Manager.Instance.ActorDictionary, 1, Filter);
				break;
			case Functions.PressedCommandTypes.Undo:
				SelectedActorContainer?.PopFromUndoBuffer();
				// Re-assigning the same ID re-runs the setter so the preview and timeline reflect
				// the data the undo restored.
				SelectedActorID = SelectedActorID;
				break;
			case Functions.PressedCommandTypes.Redo:
				SelectedActorContainer?.PopFromRedoBuffer();
				SelectedActorID = SelectedActorID;
				break;
		}
	}

	/// <summary>
	/// Resolves the projectile to preview. The attack projectile name is trimmed and lower-cased
	/// and used as an actor key. Null is returned when projectiles are hidden, the name is blank or
	/// no such actor exists. The getter reads the selected actor without a null check; its callers
	/// check first.
	/// </summary>
	IAnimationStripContainer PreviewProjectile
	{
		get
		{
			if (!ShowProjectile)
				return null;
			if (string.IsNullOrWhiteSpace(SelectedActorContainer.Data.AttackProjectile))
				return null;
			string projectile = SelectedActorContainer.Data.AttackProjectile.TrimToLowerInvariant();
			if (!Manager.Instance.ActorDictionary.ContainsKey(projectile))
				return null;
			// The projectile actor's best animation for the current preview direction is the one
			// shown.
			string attackName = Manager.Instance.ActorDictionary[projectile].GetBestAnim((int)PreviewDirection);
			return Manager.Instance.GetAnimation(attackName, true);
		}
	}

	/// <summary>
	/// Reads the selected actor without a null check; callers are expected to have one selected.
	/// </summary>
	IAnimationStripContainer PreviewAnimation
	{
		get
		{
			return SelectedActorContainer.GetAnimation(PreviewType, PreviewDirection);
		}
	}

	ActorContainer ParentContainer
	{
		get
		{
			if (ContextParent.IsNullOrWhiteSpace() || !Manager.Instance.ActorDictionary.ContainsKey(ContextParent))
				return null;
			return Manager.Instance.ActorDictionary[ContextParent];
		}
	}

	/// <summary>
	/// The parent is previewed with the same animation type and direction as the selected actor.
	/// </summary>
	IAnimationStripContainer PreviewParentAnimation
	{
		get
		{
			if (ParentContainer == null)
				return null;
			return ParentContainer.GetAnimation(PreviewType, PreviewDirection);
		}
	}

	/// <summary>
	/// Prefix keys are matched first. Then comes the switch for keys that need no selection. After
	/// that, an empty string is returned when nothing is selected, and then come the per-actor
	/// keys. Any key left unmatched throws SimpleException.
	/// </summary>
	public override string GetValue(string parameter)
	{
		parameter = parameter.ToLowerInvariant();
		if (parameter.StartsWith("lookdir"))
			return ((int)PreviewDirection == int.Parse(parameter.Substring(7))).ToString();
		// "invaliddirectionopacity" and "invaliddirectionidle" must be tested before
		// "invaliddirection", which is a prefix of both.
		if (parameter.StartsWith("invaliddirectionopacity"))
		{
			if (SelectedActorContainer == null)
				return false.ToString();
			// The TryParse result is ignored; on failure lookDir is the zero value of LookDirs.
			Enum.TryParse(parameter.Substring("invaliddirectionopacity".Length), out LookDirs lookDir);
			// Invalid directions are drawn at 0.25 opacity, valid ones fully opaque.
			return (SelectedActorContainer.Data.DirectionInvalid(lookDir) ? 0.25f : 1).ToString();
		}
		if (parameter.StartsWith("invaliddirectionidle"))
		{
			if (SelectedActorContainer == null)
				return false.ToString();
			Enum.TryParse(parameter.Substring("invaliddirectionidle".Length), out LookDirs lookDir);
			return SelectedActorContainer.Data.DirectionInvalidIdle(lookDir).ToString();
		}
		if (parameter.StartsWith("invaliddirection"))
		{
			if (SelectedActorContainer == null)
				return false.ToString();
			Enum.TryParse(parameter.Substring("invaliddirection".Length), out LookDirs lookDir);
			return SelectedActorContainer.Data.DirectionInvalid(lookDir).ToString();
		}
		switch (parameter)
		{
			case "can_set_event":
				// Events can be set only after frame 0, which matches the fixed first keyframe.
				return (TimelineSlider > 0).ToString();
			case "filter":
				return Filter;
			case "contextlevelimage":
				{
					if (ContextLevelMap != null)
						return Binder_Image.SetTexture2D(ContextLevelMap.MapTexture(false));
				}
				return null;
			case "contextlevel":
				return ContextLevel;
			case "contextparent":
				return ContextParent;
			case "previewidle":
				return (PreviewType == AnimationTypes.idle).ToString();
			case "previewmove":
				return (PreviewType == AnimationTypes.move).ToString();
			case "previewattack":
				return (PreviewType == AnimationTypes.attack).ToString();
			case "selectedactorid":
				return SelectedActorID;
			case "showcollbox":
				return ShowCollbox.ToString();
			case "showprojectile":
				return ShowProjectile.ToString();
		}
		if (SelectedActorContainer == null)
			return "";
		// The suffix after "var" is parsed as an index into Vars; a non-numeric suffix makes
		// int.Parse throw.
		const string VAR = "var";
		const string ANIMIDLE = "animidle_";
		const string ANIMMOVE = "animmove_";
		const string ANIMATTACK = "animattack_";
		if (parameter.StartsWith(VAR))
		{
			parameter = parameter.Substring(VAR.Length);
			return SelectedActorContainer.Data.Vars[int.Parse(parameter)];
		}
		if (parameter.StartsWith(ANIMIDLE))
		{
			parameter = parameter.Substring(ANIMIDLE.Length);
			Enum.TryParse(parameter, out LookDirs lookDir);
			// The Suggested* getters are called with false as their second argument, while
			// SetValue writes the raw Idles, Moves and Attacks arrays.
			return SelectedActorContainer.Data.SuggestedIdle((int)lookDir, false);
		}
		if (parameter.StartsWith(ANIMMOVE))
		{
			parameter = parameter.Substring(ANIMMOVE.Length);
			Enum.TryParse(parameter, out LookDirs lookDir);
			return SelectedActorContainer.Data.SuggestedMove((int)lookDir, false);
		}
		if (parameter.StartsWith(ANIMATTACK))
		{
			parameter = parameter.Substring(ANIMATTACK.Length);
			Enum.TryParse(parameter, out LookDirs lookDir);
			return SelectedActorContainer.Data.SuggestedAttack((int)lookDir, false);
		}
		switch (parameter)
		{
			case "canghostthruwalls":
				return SelectedActorContainer.CanGhostThruWalls.ToString();
			case "repeatanimevents":
				return SelectedActorContainer.Data.Flags.HasFlag(Flags.repeatAnimEvents).ToString();
			case "ghostthruwalls":
				return SelectedActorContainer.Data.Flags.HasFlag(Flags.ghostThruWalls).ToString();
			case "showparent":
				return SelectedActorContainer.LockedToParent.ToString();
			case "showrecycle":
				return SelectedActorContainer.AllowSetRecycle.ToString();
			case "showspawntile":
				return (!SelectedActorContainer.Locked).ToString();
			case "showscreen":
				return SelectedActorContainer.LockedToScreen.ToString();
			case "showredgroundline":
				return SelectedActorContainer.ShowRedGroundLine.ToString();
			case "actorlayer":
				// The layer is derived from ZOrder bands. -1000 or lower is Background, 1000 or
				// higher is Foreground and anything between is Midground. Example: -1000 is
				// Background, -999 is Midground. SetValue("actorlayer") moves ZOrder into the
				// chosen band.
				if (SelectedActorContainer.Data.ZOrder <= -1000)
					return ActorLayers.Background.ToString();
				else if (SelectedActorContainer.Data.ZOrder >= 1000)
					return ActorLayers.Foreground.ToString();
				else
					return ActorLayers.Midground.ToString();
			case "cancollidewithwalls":
				return SelectedActorContainer.CanCollideWithWalls.ToString();
			case "isattacker":
				return SelectedActorContainer.SuggestedIsAttacker.ToString();
			case "divertframe":
				return SelectedActorContainer.Data.ActorTimeline.GetEvent(TimelineSlider);
			case "easex":
				return SelectedActorContainer.GetTimelineFrame(TimelineSlider).EaseX.ToString();
			case "easey":
				return SelectedActorContainer.GetTimelineFrame(TimelineSlider).EaseY.ToString();
			case "bezier":
				return SelectedActorContainer.GetTimelineFrame(TimelineSlider).Bezier.ToString();
			case "hasbezier1":
				return (SelectedActorContainer.HasDragHandle(0, TimelineSlider, PreviewDirection)).ToString();
			case "hasbezier2":
				return (SelectedActorContainer.HasDragHandle(1, TimelineSlider, PreviewDirection)).ToString();
			case "can_delete_keyframe":
				return CanDeleteKeyframe().ToString();
			case "can_insert_keyframe":
				return CanInsertKeyframe().ToString();
			case "hastimeline":
				return SelectedActorContainer.HasTimeline.ToString();
			case "timeline_slider":
				return TimelineSlider.ToString();
			case "timeline_slider_max":
				return MaxTimelineFrames.ToString();
			case "candisabledirection":
				return (SelectedActorContainer.Data.CanDisableDirection(PreviewDirection) && SelectedActorContainer.Data.CanEnableDirection(PreviewDirection)).ToString();
			case "directionenabled":
				return (!SelectedActorContainer.Data.DirectionInvalid(PreviewDirection)).ToString();
			case "controlport":
				return SelectedActorContainer.Data.SuggestedControlPort.ToString();
			case "tag":
				return SelectedActorContainer.SuggestedTag;
			case "nudgex":
				return SelectedActorContainer.Data.NudgeX.ToString();
			case "nudgey":
				return SelectedActorContainer.Data.NudgeY.ToString();
			// Builds a status line. The collision text is set first, and the projectile text
			// replaces it when both are shown. For cpu_pattern actors the frame position and
			// bezier handles are put on a line above it.
			case "info":
				{
					string infoText = "";
					if (ShowCollbox)
					{
						Box box = SelectedActorContainer.Data.CollBox;
						infoText = string.Format("Coll X:{0} Y:{1} W:{2} H:{3}", box.X, box.Y, box.Width, box.Height);
					}
					if (ShowProjectile && PreviewProjectile != null)
					{
						Vector2Int vector = SelectedActorContainer.Data.ProjectileOffsets[(int)PreviewDirection];
						infoText = string.Format("Projectile X:{0} Y:{1}", vector.x, vector.y);
					}
					if (SelectedActorContainer.Data.MoveType == MoveTypes.cpu_pattern)
					{
						Vector2 vector = SelectedActorContainer.Data.ActorTimeline.GetPosition(TimelineSlider, PreviewDirection);
						string infoString = string.Format("Frame X:{0} Y:{1} ", Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y)) ;
						// The comparisons rely on enum order: quadratic adds the first handle, and
						// cubic (at or above quadratic) adds both.
						if (SelectedActorContainer.Data.ActorTimeline.GetTimelineFrame(TimelineSlider).Bezier >= Bezier.BezierType.quadratic)
						{
							Vector2Int bezier = SelectedActorContainer.Data.ActorTimeline.GetBezier(TimelineSlider, 0, PreviewDirection);
							infoString += string.Format("Bezier X:{0} Y:{1} ", bezier.x, bezier.y);
						}
						if (SelectedActorContainer.Data.ActorTimeline.GetTimelineFrame(TimelineSlider).Bezier >= Bezier.BezierType.cubic)
						{
							Vector2Int bezier = SelectedActorContainer.Data.ActorTimeline.GetBezier(TimelineSlider, 1, PreviewDirection);
							infoString += string.Format("Bezier X:{0} Y:{1} ", bezier.x, bezier.y);
						}

						infoText = infoString + Environment.NewLine + infoText;
					}
					return infoText;
				}
			case "jumpheight":
				return SelectedActorContainer.Data.JumpHeight.FixDecimals();
			case "iscpuplatform":
				return (SelectedActorContainer.Data.MoveType == MoveTypes.cpu_platform).ToString();
			case "isplayerplatformer":
				return SelectedActorContainer.Data.IsControllablePlatformer.ToString();
			case "isplatformer":
				return SelectedActorContainer.Data.IsPlatformer.ToString();
			case "hasjumpheight":
				return SelectedActorContainer.HasJumpHeight.ToString();
			case "canuseparentanim":
				return SelectedActorContainer.CanUseParentAnim.ToString();
			case "pingpong":
				return SelectedActorContainer.Data.ActorTimeline.PingPong.ToString();
			case "upaccelerationname":
				return SelectedActorContainer.Data.UpAccelerationName;
			case "hasnoupacceleration":
				return SelectedActorContainer.HasNoUpAcceleration.ToString();
			case "hasnodownacceleration":
				return SelectedActorContainer.HasNoDownAcceleration.ToString();
			case "hasnosideacceleration":
				return SelectedActorContainer.HasNoSideAcceleration.ToString();
			case "hasnospeed":
				return SelectedActorContainer.HasNoSpeed.ToString();
			case "blockcollider":
				return SelectedActorContainer.Data.SuggestedBlockCollider.ToString();
			case "isplayer":
				return SelectedActorContainer.Data.SuggestedPlayer.ToString();
			case "isrotation":
				return SelectedActorContainer.IsRotation.ToString();
			case "canenablerotation":
				return SelectedActorContainer.CanEnableRotation.ToString();
			case "rotationenabled":
				return SelectedActorContainer.Data.RotationEnabled.ToString();
			case "projectileimage":
				{
					var projectile = PreviewProjectile;
					if (projectile != null && projectile.FrameCount > 0)
					{
						return Binder_Image.SetTexture2D(projectile.GetFrame(0).GetDefaultScorpionImage(projectile).ToTexture2D());
					}
				}
				return "";
			case "previewimage":
				return GetPreviewImage(PreviewAnimation);
			case "parentpreviewimage":
				return GetPreviewImage(PreviewParentAnimation);
			case "defaultlookdir":
				return SelectedActorContainer.Data.DefaultLookDir.ToString();
			case "recycle":
				return SelectedActorContainer.SuggestedRecycle.ToString();
			case "showdontspawniftoomany":
				// The "too many" option is shown only when MaxEntities is positive.
				return (SelectedActorContainer.Data.MaxEntities > 0).ToString();
			case "dontspawniftoomany":
				return SelectedActorContainer.Data.DontSpawnIfTooMany.ToString();
			case "autoclearchildren":
				return SelectedActorContainer.Data.AutoClearChildren.ToString();
			case "maxentities":
				return SelectedActorContainer.Data.MaxEntities.ToString();
			case "movetype":
				return SelectedActorContainer.Data.MoveType.ToString();
			case "shootdirtype":
				return SelectedActorContainer.Data.ShootDirType.ToString();
			case "zorder":
				return SelectedActorContainer.Data.ZOrder.ToString();
			case "tileid":
				// A negative tile ID displays as empty; SetValue("tileid") stores -1 for input
				// that does not parse, so the two round-trip.
				if (SelectedActorContainer.Data.TileID < 0)
					return "";
				return SelectedActorContainer.Data.TileID.ToString();
			case "speedleft":
				return SelectedActorContainer.Data.SpeedLeft.FixDecimals();
			case "speedright":
				return SelectedActorContainer.Data.SpeedRight.FixDecimals();
			case "speedup":
				return SelectedActorContainer.Data.SpeedUp.FixDecimals();
			case "speeddown":
				return SelectedActorContainer.Data.SpeedDown.FixDecimals();
			case "accelleft":
				return SelectedActorContainer.Data.AccelLeft.FixDecimals();
			case "accelright":
				return SelectedActorContainer.Data.AccelRight.FixDecimals();
			case "accelup":
				return SelectedActorContainer.Data.AccelUp.FixDecimals();
			case "acceldown":
				return SelectedActorContainer.Data.AccelDown.FixDecimals();
			case "accelleftair":
				return SelectedActorContainer.Data.AccelLeftAir.FixDecimals();
			case "accelrightair":
				return SelectedActorContainer.Data.AccelRightAir.FixDecimals();
			case "rotationspeed":
				return SelectedActorContainer.Data.RotationSpeed.FixDecimals();
			case "colltype_up":
				return SelectedActorContainer.Data.CollType_Up.ToString();
			case "colltype_down":
				return SelectedActorContainer.Data.CollType_Down.ToString();
			case "colltype_left":
				return SelectedActorContainer.Data.CollType_Left.ToString();
			case "colltype_right":
				return SelectedActorContainer.Data.CollType_Right.ToString();
			// The labels change wording with HasJumpHeight and IsPlatformer, and the underlying
			// speed fields stay the same.
			case "label_speedup":
				if (SelectedActorContainer.HasJumpHeight)
					return "Jump Speed";
				return "Speed Up";
			case "label_speeddown":
				if (SelectedActorContainer.Data.IsPlatformer)
					return "Max Fall Speed";
				return "Speed Down";
			case "label_acceldown":
				if (SelectedActorContainer.Data.IsPlatformer)
					return "Gravity";
				return "Accel Down";
			case "attackdelay":
				return SelectedActorContainer.Data.AttackDelay.ToString();
			case "attackprojectile":
				return SelectedActorContainer.Data.AttackProjectile;
			case "recycleondestroy":
				return SelectedActorContainer.RecycleOnDestroy.ToString();
			case "recycletooriginalposition":
				return SelectedActorContainer.RecycleToOriginalPosition.ToString();
			case "onspawnafterrecycle":
				return SelectedActorContainer.OnspawnAfterRecycle.ToString();
			case "useparentanim":
				return SelectedActorContainer.Data.Flags.HasFlag(Flags.canUseParentAnim).ToString();
			case "projectile":
				return SelectedActorContainer.Data.Flags.HasFlag(Flags.projectile).ToString();
			case "platform":
				return SelectedActorContainer.Data.Flags.HasFlag(Flags.rideablePlatform).ToString();
			case "autospawn":
				return SelectedActorContainer.Data.SuggestedAutoSpawn.ToString();
			case "canrideplatform":
				return SelectedActorContainer.Data.SuggestedCanRidePlatform.ToString();
			case "player":
				return SelectedActorContainer.Data.SuggestedPlayer.ToString();
			case "pursuesplayer":
				return SelectedActorContainer.Data.Flags.HasFlag(Flags.pursuesPlayer).ToString();
			case "canpursueplayer":
				return SelectedActorContainer.Data.CanPursuePlayer.ToString();
			case "iscontrollable":
				return SelectedActorContainer.Data.IsControllable.ToString();
			case "port0":
				return (SelectedActorContainer.Data.SuggestedControlPort == 0).ToString();
			case "port1":
				return (SelectedActorContainer.Data.SuggestedControlPort == 1).ToString();
			case "port2":
				return (SelectedActorContainer.Data.SuggestedControlPort == 2).ToString();
			case "port3":
				return (SelectedActorContainer.Data.SuggestedControlPort == 3).ToString();
			case "port4":
				return (SelectedActorContainer.Data.SuggestedControlPort == 4).ToString();
			case "autoscroll":
				return SelectedActorContainer.Data.SuggestedAutoScroll.ToString();
			case "autonavigate":
				return SelectedActorContainer.Data.AutoNavigate.ToString();
			case "autonavigatename":
				return SelectedActorContainer.AutoNavigateName;
			case "camerafollow":
				return SelectedActorContainer.Data.SuggestedCamera.ToString();
			case "attackprojectileammovariable":
				return SelectedActorContainer.Data.AttackProjectileAmmoVariable;
			case "attacksound":
				return SelectedActorContainer.Data.AttackSound;
			case "jumpsound":
				return SelectedActorContainer.Data.JumpSound;
			case "divertattack":
				return SelectedActorContainer.Data.DivertAttack;
			case "divertspawn":
				return SelectedActorContainer.Data.DivertSpawn;
			case "divertplayercollision":
				return SelectedActorContainer.Data.DivertPlayerCollision;
			case "divertplayerhit":
				return SelectedActorContainer.Data.DivertPlayerHit;
			case "diverthitagainstplayer":
				return SelectedActorContainer.Data.DivertHitAgainstPlayer;
			case "diverthitbyprojectile":
				return SelectedActorContainer.Data.DivertMeleeByProjectile;
			case "diverthitagainstprojectile":
				return SelectedActorContainer.Data.DivertMeleeAgainstProjectile;
			case "divertprojectilecollision":
				return SelectedActorContainer.Data.DivertProjectileCollision;
			case "divertoutofscreenleft":
				return SelectedActorContainer.SuggestedOutOfScreenLeft;
			case "divertoutofscreenright":
				return SelectedActorContainer.SuggestedOutOfScreenRight;
			case "divertoutofscreenup":
				return SelectedActorContainer.SuggestedOutOfScreenUp;
			case "divertoutofscreendown":
				return SelectedActorContainer.SuggestedOutOfScreenDown;
			case "divertplatformedge":
				return SelectedActorContainer.Data.DivertPlatformEdge;
			case "divertplatformland":
				return SelectedActorContainer.Data.DivertPlatformLand;
			case "diverttimer":
				return SelectedActorContainer.Data.DivertTimer;
			case "diverttimerframes":
				return SelectedActorContainer.Data.DivertTimerFrames.ToString();
		}
		throw new SimpleException("unknown parameter: " + parameter);
	}

	/// <summary>
	/// Finds the frame visible at the slider by subtracting frame durations and wrapping to frame 0
	/// past the last frame. A zero or negative duration ends the walk. Example: durations 4, 4, 4
	/// with slider 10 give 6, 2, -2, so frame 2; slider 13 wraps back to frame 0.
	/// </summary>
	private string GetPreviewImage(IAnimationStripContainer animContainer)
	{
		if (animContainer != null && animContainer.FrameCount > 0)
		{
			int frameToLook = 0;
			int timelineSlider = TimelineSlider;
			while (true)
			{
				var animFrame = animContainer.GetFrame(frameToLook);
				timelineSlider -= animFrame.Duration;
				if (timelineSlider <= 0 || animFrame.Duration <= 0)
				{
					return Binder_Image.SetTexture2D(animContainer.GetFrame(frameToLook).GetDefaultScorpionImage(animContainer).ToTexture2D());
				}
				frameToLook++;
				if (frameToLook >= animContainer.FrameCount)
					frameToLook = 0;
			}
		}
		return "";
	}

	/// <summary>
	/// Frame 0 is fixed, so insertion is offered only on later frames that have no keyframe yet.
	/// </summary>
	bool CanInsertKeyframe()
	{
		if (TimelineSlider == 0)
			return false;
		return !SelectedActorContainer.Data.ActorTimeline.TimelineFrames.ContainsKey(TimelineSlider);
	}

	bool CanDeleteKeyframe()
	{
		// Neither the fixed first frame nor the last frame can be deleted.
		if (TimelineSlider == 0 || TimelineSlider == MaxTimelineFrames)
			return false;
		return SelectedActorContainer.Data.ActorTimeline.TimelineFrames.ContainsKey(TimelineSlider);
	}

	int MaxTimelineFrames
	{
		get
		{
			return SelectedActorContainer.Data.MaxTimelineFrames;
		}
	}

	/// <summary>
	/// Keys in the first switch change view state only and return without marking the actor dirty.
	/// The remaining keys need a selection, edit actor data and fall through to marking dirty,
	/// base.SetValue, RefreshUI and RedrawDots. Unknown keys throw.
	/// </summary>
	public override void SetValue(string parameter, string value)
	{
		parameter = parameter.ToLowerInvariant();
		switch (parameter)
		{
			case "contextlevel":
				ContextLevel = value;
				if (SelectedActorContainer != null && ContextLevelMap != null)
				{
					// Places the backdrop so the actor's map position lands at the origin, offset
					// by (-8, -8); the map is queried with TileID + 1.
					ContextLevelPosition = -ContextLevelMap.GetActorPosition(SelectedActorContainer.TileID+1) - new Vector2Int(8, 8);
				}
				RefreshUI();
				return;
			case "timeline_slider":
				TimelineSlider = value.ToInt();
				return;
			case "filter":
				// Clears the backing field directly, skipping the setter's preview reset, before
				// the list is rebuilt under the new filter.
				_selectedActorID = null;
				Filter = value;
				ResetView();
				return;
			case "selectedactorid":
				SelectedActorID = value;
				return;
			case "showcollbox":
				ShowCollbox = value.ToBool();
				RefreshUI();
				return;
			case "showprojectile":
				ShowProjectile = value.ToBool();
				RefreshUI();
				return;
			case "previewidle":
				PreviewType = AnimationTypes.idle;
				RefreshUI();
				return;
			case "previewmove":
				PreviewType = AnimationTypes.move;
				RefreshUI();
				return;
			case "previewattack":
				PreviewType = AnimationTypes.attack;
				RefreshUI();
				return;
		}
		if (SelectedActorContainer == null)
			return;
		const string VAR = "var";
		const string ANIMIDLE = "animidle_";
		const string ANIMMOVE = "animmove_";
		const string ANIMATTACK = "animattack_";
		if (parameter.StartsWith(VAR))
		{
			parameter = parameter.Substring(VAR.Length);
			SelectedActorContainer.Data.Vars[int.Parse(parameter)] = value;
			return;
		}
		if (parameter.StartsWith(ANIMIDLE))
		{
			parameter = parameter.Substring(ANIMIDLE.Length);
			// On a failed parse lookDir is the zero value of LookDirs, so a bad suffix writes that
			// direction's slot.
			Enum.TryParse(parameter, out LookDirs lookDir);
			SelectedActorContainer.Data.Idles[(int)lookDir] = value;
			return;
		}
		if (parameter.StartsWith(ANIMMOVE))
		{
			parameter = parameter.Substring(ANIMMOVE.Length);
			Enum.TryParse(parameter, out LookDirs lookDir);
			SelectedActorContainer.Data.Moves[(int)lookDir] = value;
			return;
		}
		if (parameter.StartsWith(ANIMATTACK))
		{
			parameter = parameter.Substring(ANIMATTACK.Length);
			Enum.TryParse(parameter, out LookDirs lookDir);
			SelectedActorContainer.Data.Attacks[(int)lookDir] = value;
			return;
		}
		switch (parameter.ToLowerInvariant())
		{
			case "actorlayer":
				switch (value.ToEnum<ActorLayers>())
				{
					case ActorLayers.Background:
						// Moves ZOrder into the chosen band only when it is outside it. Example: 5
						// becomes -1000 for Background, while -1500 stays as is.
						SelectedActorContainer.Data.ZOrder = Mathf.Min(SelectedActorContainer.Data.ZOrder, -1000);
						break;
					case ActorLayers.Midground:
						// Midground keeps ZOrder strictly between the Background and Foreground
						// thresholds that GetValue("actorlayer") uses.
						SelectedActorContainer.Data.ZOrder = Mathf.Clamp(SelectedActorContainer.Data.ZOrder, -999, 999);
						break;
					case ActorLayers.Foreground:
						SelectedActorContainer.Data.ZOrder = Mathf.Max(SelectedActorContainer.Data.ZOrder, 1000);
						break;
				}
				break;
			case "contextparent":
				ContextParent = value;
				break;
			case "isattacker":
				SelectedActorContainer.Data.IsAttacker = value.ToBool();
				break;
			case "rotationenabled":
				SelectedActorContainer.Data.RotationEnabled = value.ToBool();
				break;
			case "pingpong":
				SelectedActorContainer.Data.ActorTimeline.PingPong = value.ToBool();
				break;
			case "divertframe":
				SelectedActorContainer.Data.ActorTimeline.SetEvent(TimelineSlider, value);
				SetTimelineDirty();
				break;
			case "nudgex":
				SelectedActorContainer.Data.NudgeX = value.ToInt();
				break;
			case "nudgey":
				SelectedActorContainer.Data.NudgeY = value.ToInt();
				break;
			case "easex":
				SelectedActorContainer.GetTimelineFrame(TimelineSlider).EaseX = value.ToEnum<Assets.Scripts.Tweening.EaseType>();
				break;
			case "easey":
				SelectedActorContainer.GetTimelineFrame(TimelineSlider).EaseY = value.ToEnum<Assets.Scripts.Tweening.EaseType>();
				break;
			case "bezier":
				SelectedActorContainer.GetTimelineFrame(TimelineSlider).Bezier = value.ToEnum<Bezier.BezierType>();
				break;
			case "directionenabled":
				SelectedActorContainer.Data.InvalidDirections[(int)PreviewDirection] = !value.ToBool();
				break;
			case "controlport":
				SelectedActorContainer.Data.ControlPort = value.ToInt();
				break;
			case "timeline_slider_max":
				// Growing the timeline asks the user first. Confirming appends a keyframe at the
				// new end; declining resizes and rescales instead. Both callbacks look up the
				// selected actor when they run. A shorter or equal length resizes at once.
				if (value.ToInt() > SelectedActorContainer.Data.MaxTimelineFrames)
				{
					OverlayManager.Instance.Confirm("Add new keyframe?", "Choosing not to add a new keyframe will rescale the timeline so that the last keyframe position is still constant",
						() =>
						{
							SelectedActorContainer.AddKeyframeToEnd(value.ToInt());
							SelectedActorContainer.IsDirty = true;
							TimelineIsDirty = true;
						}, true, true, () => ResizeTimeline(value.ToInt()));
				}
				else
				{
					ResizeTimeline(value.ToInt());
				}
				break;
			case "defaultlookdir":
				// Enum.TryParse writes the field even on failure, setting it to the zero value;
				// the same holds for Recycle, MoveType and ShootDirType below.
				Enum.TryParse(value, true, out SelectedActorContainer.Data.DefaultLookDir);
				break;
			case "diverthitbyprojectile":
				SelectedActorContainer.Data.DivertMeleeByProjectile = value;
				break;
			case "diverthitagainstprojectile":
				SelectedActorContainer.Data.DivertMeleeAgainstProjectile = value;
				break;
			case "recycle":
				Enum.TryParse(value, true, out SelectedActorContainer.Data.Recycle);
				break;
			case "dontspawniftoomany":
				SelectedActorContainer.Data.DontSpawnIfTooMany = value.ToBool();
				break;
			case "autoclearchildren":
				SelectedActorContainer.Data.AutoClearChildren = value.ToBool();
				break;
			case "maxentities":
				SelectedActorContainer.Data.MaxEntities = value.ToInt();
				break;
			case "movetype":
				Enum.TryParse(value, true, out SelectedActorContainer.Data.MoveType);
				// A move type change dirties the timeline because cpu_pattern actors show extra
				// pattern information.
				TimelineIsDirty = true;
				break;
			case "shootdirtype":
				Enum.TryParse(value, true, out SelectedActorContainer.Data.ShootDirType);
				break;
			case "jumpheight":
				value.ParseToDouble(out double jumpHeight);
				SelectedActorContainer.Data.JumpHeight = jumpHeight;
				break;
			case "zorder":
				SelectedActorContainer.Data.ZOrder = value.ToInt();
				break;
			case "tileid":
				int temptile;
				// Text that does not parse, an empty entry included, stores -1, which GetValue
				// shows as empty.
				if (int.TryParse(value, out temptile))
				{
					SelectedActorContainer.Data.TileID = temptile;
				}
				else
				{
					SelectedActorContainer.Data.TileID = -1;
				}
				break;
			case "tag":
				SelectedActorContainer.Data.ActorTag = value;
				break;
			case "speedleft":
				value.ParseToDouble(out SelectedActorContainer.Data.SpeedLeft);
				break;
			case "speedright":
				value.ParseToDouble(out SelectedActorContainer.Data.SpeedRight);
				break;
			case "speedup":
				value.ParseToDouble(out SelectedActorContainer.Data.SpeedUp);
				break;
			case "speeddown":
				value.ParseToDouble(out SelectedActorContainer.Data.SpeedDown);
				break;
			case "accelup":
				value.TryParseNullDouble(out SelectedActorContainer.Data.AccelUp);
				break;
			case "acceldown":
				value.TryParseNullDouble(out SelectedActorContainer.Data.AccelDown);
				break;
			case "accelleft":
				value.TryParseNullDouble(out SelectedActorContainer.Data.AccelLeft);
				break;
			case "accelright":
				value.TryParseNullDouble(out SelectedActorContainer.Data.AccelRight);
				break;
			case "accelleftair":
				value.TryParseNullDouble(out SelectedActorContainer.Data.AccelLeftAir);
				break;
			case "accelrightair":
				value.TryParseNullDouble(out SelectedActorContainer.Data.AccelRightAir);
				break;
			case "rotationspeed":
				value.ParseToDouble(out SelectedActorContainer.Data.RotationSpeed);
				break;
			case "colltype_up":
				SelectedActorContainer.Data.CollType_Up = value;
				break;
			case "colltype_down":
				SelectedActorContainer.Data.CollType_Down = value;
				break;
			case "colltype_left":
				SelectedActorContainer.Data.CollType_Left = value;
				break;
			case "colltype_right":
				SelectedActorContainer.Data.CollType_Right = value;
				break;
			case "attackdelay":
				SelectedActorContainer.Data.AttackDelay = value.ToInt();
				break;
			case "attackprojectile":
				SelectedActorContainer.Data.AttackProjectile = value;
				break;
			case "repeatanimevents":
				if (value.ToBool())
					SelectedActorContainer.Data.Flags |= Flags.repeatAnimEvents;
				else
					SelectedActorContainer.Data.Flags &= ~Flags.repeatAnimEvents;
				break;
			case "ghostthruwalls":
				if (value.ToBool())
					SelectedActorContainer.Data.Flags |= Flags.ghostThruWalls;
				else
					SelectedActorContainer.Data.Flags &= ~Flags.ghostThruWalls;
				break;
			case "useparentanim":
				if (value.ToBool())
					SelectedActorContainer.Data.Flags |= Flags.canUseParentAnim;
				else
					SelectedActorContainer.Data.Flags &= ~Flags.canUseParentAnim;
				break;
			case "recycleondestroy":
				SelectedActorContainer.RecycleOnDestroy = value.ToBool();
				break;
			case "recycletooriginalposition":
				SelectedActorContainer.RecycleToOriginalPosition = value.ToBool();
				break;
			case "onspawnafterrecycle":
				SelectedActorContainer.OnspawnAfterRecycle = value.ToBool();
				break;
			case "projectile":
				// Projectile, pursues-player and player are kept apart. Setting projectile or
				// pursuesPlayer clears Player, and setting player clears both flags.
				if (value.ToBool())
				{
					SelectedActorContainer.Data.Flags |= Flags.projectile;
					SelectedActorContainer.Data.Player = false;
				}
				else
					SelectedActorContainer.Data.Flags &= ~Flags.projectile;
				break;
			case "blockcollider":
				SelectedActorContainer.Data.BlockCollider = value.ToBool();
				break;
			case "pursuesplayer":
				if (value.ToBool())
				{
					SelectedActorContainer.Data.Flags |= Flags.pursuesPlayer;
					SelectedActorContainer.Data.Player = false;
				}
				else
					SelectedActorContainer.Data.Flags &= ~Flags.pursuesPlayer;
				break;
			case "player":
				if (value.ToBool())
				{
					SelectedActorContainer.Data.Flags &= ~Flags.projectile;
					SelectedActorContainer.Data.Flags &= ~Flags.pursuesPlayer;
					SelectedActorContainer.Data.Player = true;
				}
				else
				{
					SelectedActorContainer.Data.Player = false;
				}
				break;
			case "port0":
				SelectedActorContainer.Data.ControlPort = 0;
				break;
			case "port1":
				SelectedActorContainer.Data.ControlPort = 1;
				break;
			case "port2":
				SelectedActorContainer.Data.ControlPort = 2;
				break;
			case "port3":
				SelectedActorContainer.Data.ControlPort = 3;
				break;
			case "port4":
				SelectedActorContainer.Data.ControlPort = 4;
				break;
			case "autoscroll":
				SelectedActorContainer.Data.AutoScroll = value.ToBool();
				break;
			case "autonavigate":
				SelectedActorContainer.Data.AutoNavigate = value.ToBool();
				break;
			case "camerafollow":
				SelectedActorContainer.Data.Camera = value.ToBool();
				break;
			case "platform":
				if (value.ToBool())
					SelectedActorContainer.Data.Flags |= Flags.rideablePlatform;
				else
					SelectedActorContainer.Data.Flags &= ~Flags.rideablePlatform;
				break;
			case "canrideplatform":
				SelectedActorContainer.Data.CanRidePlatform = value.ToBool();
				break;
			case "autospawn":
				SelectedActorContainer.Data.AutoSpawn = value.ToBool();
				break;
			case "attackprojectileammovariable":
				SelectedActorContainer.Data.AttackProjectileAmmoVariable = value;
				break;
			case "attacksound":
				SelectedActorContainer.Data.AttackSound = value;
				break;
			case "jumpsound":
				SelectedActorContainer.Data.JumpSound = value;
				break;
			case "divertattack":
				SelectedActorContainer.Data.DivertAttack = value;
				break;
			case "divertspawn":
				SelectedActorContainer.Data.DivertSpawn = value;
				break;
			case "divertplayercollision":
				SelectedActorContainer.Data.DivertPlayerCollision = value;
				break;
			case "diverthitagainstplayer":
				SelectedActorContainer.Data.DivertHitAgainstPlayer = value;
				break;
			case "divertplayerhit":
				SelectedActorContainer.Data.DivertPlayerHit = value;
				break;
			case "divertprojectilecollision":
				SelectedActorContainer.Data.DivertProjectileCollision = value;
				break;
			case "divertoutofscreenleft":
				SelectedActorContainer.Data.DivertOutOfScreenLeft = value;
				break;
			case "divertoutofscreenright":
				SelectedActorContainer.Data.DivertOutOfScreenRight = value;
				break;
			case "divertoutofscreenup":
				SelectedActorContainer.Data.DivertOutOfScreenUp = value;
				break;
			case "divertoutofscreendown":
				SelectedActorContainer.Data.DivertOutOfScreenDown = value;
				break;
			case "divertplatformedge":
				SelectedActorContainer.Data.DivertPlatformEdge = value;
				break;
			case "divertplatformland":
				SelectedActorContainer.Data.DivertPlatformLand = value;
				break;
			case "diverttimer":
				SelectedActorContainer.Data.DivertTimer = value;
				break;
			case "diverttimerframes":
				// The timer frame count is clamped to 0 through 32767, the range of a signed
				// 16-bit value.
				SelectedActorContainer.Data.DivertTimerFrames = Mathf.Clamp(value.ToInt(), 0, 32767);
				break;
			default:
				// Unknown keys throw here, before the actor is marked dirty or the UI refreshed.
				throw new SimpleException("unknown parameter: " + parameter);
		}
		SelectedActorContainer.IsDirty = true;
		base.SetValue(parameter, value);
		RefreshUI();
		RedrawDots();
	}

	/// <summary>
	/// Rescales the timeline to the new length and schedules a marker rebuild, as the declined
	/// branch of the length prompt expects.
	/// </summary>
	private void ResizeTimeline(int value)
	{
		SelectedActorContainer.Data.ActorTimeline.ResizeTimeline(value);
		SelectedActorContainer.IsDirty = true;
		TimelineIsDirty = true;
	}

	public override void DoAction(string parameter)
	{
		const string LOOKDIR = "LookDir";
		// Case-sensitive prefix; the suffix is parsed as an integer and cast to LookDirs without
		// range checking.
		if (parameter.StartsWith(LOOKDIR))
		{
			PreviewDirection = (LookDirs)int.Parse(parameter.Substring(LOOKDIR.Length));
			RedrawDots();
			RefreshUI();
			return;
		}
		switch (parameter.ToLowerInvariant())
		{
			case "playpattern":
				// Playback restarts at frame 0, and the first step comes after one frame period at
				// the project FPS.
				TimelineSlider = 0;
				FrameDelay = 1.0f / ProjectManager.ProjectContainer.FPS;
				isPlaying = true;
				return;
			case "findreferences":
				if (SelectedActorContainer == null)
					return;
				// Passes the actor's tile ID plus one, or 0 when the actor has no tile ID.
				Manager.ReferencesPopUp(SelectedActorContainer.ID, SelectedActorContainer.Data.TileID >= 0 ? SelectedActorContainer.Data.TileID+1 : 0);
				return;
			case "insertkeyframe":
				// Stores the position currently on screen, scaled by the direction's flip factors,
				// as a keyframe at the slider, replacing any keyframe already there.
				Vector2Int nudge = GetNudge(PreviewAnimation, SelectedActorContainer);
				var item = new ActorTimelineFrame();
				SelectedActorContainer.Data.ActorTimeline.TimelineFrames[TimelineSlider] = item;
				item.X = nudge.x * Functions.FlipX(PreviewDirection);
				item.Y = nudge.y * Functions.FlipY(PreviewDirection);
				SelectedActorContainer.IsDirty = true;
				SetTimelineDirty();
				return;
			case "deletekeyframe":
				// Removes the keyframe at the slider; the UI offers this only when
				// can_delete_keyframe is true.
				SelectedActorContainer.Data.ActorTimeline.TimelineFrames.Remove(TimelineSlider);
				SelectedActorContainer.IsDirty = true;
				SetTimelineDirty();
				return;
			case "newactor":
				// An actor needs an animation, so creation stops with a message when none exist.
				if (Manager.Instance.AnimationStripDictionary.Count == 0)
				{
					OverlayManager.Instance.Confirm("No animations!", "Please create an animation before you create an actor", () => { }, true, false, null);
					return;
				}
				LookupManager.Instance.PopUp(Manager.Instance.GetDropdownValues("animations"), "", animName =>
				{
					// If the chosen animation is a left or right auto-flip variant and its
					// counterpart exists, the counterpart fills the opposite-facing directions; up
					// and down keep the chosen one.
					string animLeft = animName;
					string animRight = animName;
					if (Functions.IsAutoFlipLeft(animName))
					{
						string autoFlipRight = Functions.AutoFlipRight(animName);
						if (Manager.Instance.AnimationStripDictionary.ContainsKey(autoFlipRight))
						{
							animRight = autoFlipRight;
						}
					}
					else if(Functions.IsAutoFlipRight(animName))
					{
						string autoFlipLeft = Functions.AutoFlipLeft(animName);
						if (Manager.Instance.AnimationStripDictionary.ContainsKey(autoFlipLeft))
						{
							animLeft = autoFlipLeft;
						}
					}
					SFB.StandaloneFileBrowser.SaveFilePanelAsync("New Actor", SaveData.ProjectPath, "new_actor", "actor", (path) =>
					{
						// An empty path means the save dialog was cancelled, so nothing is
						// written.
						if (string.IsNullOrWhiteSpace(path))
						{
							return;
						}
						Actor newActor = new Actor();
						newActor.Idles[(int)LookDirs.up] = newActor.Moves[(int)LookDirs.up] = animName;
						newActor.Idles[(int)LookDirs.down] = newActor.Moves[(int)LookDirs.down] = animName;
						newActor.Idles[(int)LookDirs.upleft] = newActor.Moves[(int)LookDirs.upleft] = animLeft;
						newActor.Idles[(int)LookDirs.left] = newActor.Moves[(int)LookDirs.left] = animLeft;
						newActor.Idles[(int)LookDirs.downleft] = newActor.Moves[(int)LookDirs.downleft] = animLeft;
						newActor.Idles[(int)LookDirs.upright] = newActor.Moves[(int)LookDirs.upright] = animRight;
						newActor.Idles[(int)LookDirs.right] = newActor.Moves[(int)LookDirs.right] = animRight;
						newActor.Idles[(int)LookDirs.downright] = newActor.Moves[(int)LookDirs.downright] = animRight;
						// The tileset ID is bumped before the actor is serialized. After the data
						// reload the new actor is selected by its file name without extension.
						newActor.BumpTilesetID();
						System.IO.File.WriteAllText(path, Functions.ToJSON(newActor));
						Manager.Instance.RefreshData();
						SelectedActorID =  System.IO.Path.GetFileNameWithoutExtension(path);
					});
				}, "Select an animation", true);
				return;
			case "copyactor":
				if (SelectedActorContainer == null) return;
				SelectedActorContainer.Copy(value =>
				{
					// The copy callback receives the new actor's ID; it bumps that copy's tileset
					// ID, marks it dirty and selects it.
					Manager.Instance.ActorDictionary[value].Data.BumpTilesetID();
					Manager.Instance.ActorDictionary[value].IsDirty = true;
					SelectedActorID = value;
				});
				return;
			case "renameactor":
				if (SelectedActorContainer == null) return;
				var oldActor = SelectedActorContainer;
				// The selection is cleared before renaming and set to the new name in the rename
				// callback.
				SelectedActorID = null;
				oldActor.Rename(value => SelectedActorID = value);
				return;
			case "deleteactor":
				if (SelectedActorContainer == null) return;
				{
					// Deletion is refused while any level still contains the actor's tile ID.
					var associatedLevel = Manager.Instance.LevelsContainsTileID(SelectedActorContainer.Data.TileID, false);
					if (associatedLevel != null)
					{
						OverlayManager.Instance.Confirm("Error", "Cannont delete, actor is still present in level " + associatedLevel, () => { }, true, false, null);
						return;
					}

					var tempActor = SelectedActorContainer;
					// The selection is cleared before the delete so no accessor resolves the
					// removed actor afterwards.
					SelectedActorID = null;
					tempActor.Delete();
				}
				return;
		}
		base.DoAction(parameter);
	}

	/// <summary>
	/// Refreshes the UI now, while the marker rebuild itself waits for the next Update.
	/// </summary>
	private void SetTimelineDirty()
	{
		TimelineIsDirty = true;
		RefreshUI();
	}
}
