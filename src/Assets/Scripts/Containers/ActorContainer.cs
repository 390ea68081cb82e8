using Assets.Scripts;
using Assets.Scripts.Containers;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Assets.Scripts.ScorpionImage;
using Newtonsoft.Json;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using UnityEngine;

/// <summary>
/// Editor wrapper around Actor data that derives movement defaults, preview paths, drag handles and
/// generated codeblock names.
/// </summary>
public class ActorContainer : ContainerBaseJSON<Actor>, ITilesetObject
{
	public const int MaxSpeed = 256;

	// The maximum number of frames that we calculate and preview on the Preview bubble. This is mainly for sanity's sake.
	private const int MaxPreviewTimeline = 300;

	#region AutoNav

	/// <summary>
	/// Negative because preview y grows downward, so an upward launch is negative. Sonyc uses
	/// AccelUp as the short-jump launch speed when set.
	/// </summary>
	private double GetJumpSpeed(bool maximumJump)
	{
		double speed = Data.SpeedUp;
		if (!maximumJump && Data.MoveType == MoveTypes.control_platform_sonyc && Data.AccelUp.HasValue)
		{
			// sonyc allows a different jump speed when holding a button
			speed = Data.AccelUp.Value;
		}
		return -speed;
	}

	/// <summary>
	/// Maryo rises on the up acceleration for the full jump and the down acceleration for the short
	/// one; other platformers except sonyc do the reverse.
	/// </summary>
	private double GetJumpGravity(bool maximumJump)
	{
		if (Data.MoveType == MoveTypes.control_platform_maryo)
		{
			return maximumJump ? GetUpAcceleration : GetDownAcceleration;
		}
		else if (Data.MoveType == MoveTypes.control_platform_sonyc)
		{
			// sonyc will always be using the down acceleration for jump gravity, since that's how it does speed control as well
			return GetDownAcceleration;
		}
		else
		{
			return maximumJump ? GetDownAcceleration : GetUpAcceleration;
		}
	}

	internal double GetDownAcceleration
	{
		get
		{
			// Types without down acceleration report 256; unset values default to 256, or 0 for
			// cpu_wave.
			if (HasNoDownAcceleration)
				return 256;

			if (Data.MoveType == MoveTypes.cpu_wave)
			{
				return Data.AccelDown.HasValue ? Data.AccelDown.Value : 0;
			}
			else
			{
				return Data.AccelDown.HasValue ? Data.AccelDown.Value : 256;
			}
		}
	}

	/// <summary>
	/// Unset values default to 256, to 0 for cpu_wave and to three times the down acceleration for
	/// control_platform; maryo reports down minus AccelUp.
	/// </summary>
	internal double GetUpAcceleration
	{
		get
		{
			if (HasNoUpAcceleration)
				return 256;

			if (Data.MoveType == MoveTypes.cpu_wave)
			{
				return Data.AccelUp.HasValue ? Data.AccelUp.Value : 0;
			}
			else if (Data.MoveType == MoveTypes.control_platform)
			{
				// For control_platform, we want the value that is added to the falling acceleration when you're jumping and hold no buttons.
				// Speed increase + down < up.
				return Data.AccelUp.HasValue ? Data.AccelUp.Value : GetDownAcceleration * 3;
			}
			else if (Data.MoveType == MoveTypes.control_platform_maryo)
			{
				// For Maryo the AccelUp needs to be subtracted from the AccelDown!
				var result = GetDownAcceleration;
				// Down 10 with AccelUp 4 gives 6; an AccelUp at or above the down value gives zero
				// or less.
				result -= Data.AccelUp.HasValue ? Data.AccelUp.Value : 0;
				return result;
			}
			else
			{
				return Data.AccelUp.HasValue ? Data.AccelUp.Value : 256;
			}
		}
	}

	#endregion

	#region auto generate properties based on arbitrarily-defined JSON

	public string SuggestedTag => Functions.SuggestedTag(Data.ActorTag, ID);

	#endregion

	/// <summary>
	/// Walks all nine directions, skipping invalid ones. Either every valid direction has an attack
	/// animation or none does; a mix throws from this getter.
	/// </summary>
	public bool HasAttackAnimations
	{
		get
		{
			var hasAny = 0;
			var missingAny = 0;

			for (var i = 0; i < 9; i++)
			{
				if (!Data.DirectionInvalid((LookDirs)i))
				{
					if (!Functions.IsNoneOrEmpty(Data.SuggestedAttack(i)))
					{
						hasAny++;
					}
					else
					{
						missingAny++;
					}
				}
			}

			if (hasAny > 0 && missingAny > 0)
			{
				throw new SimpleException("Attacker " + this.ID + " needs to have all attack animation directions set, or none set.");
			}


			return hasAny > 0;
		}
	}

	public override string Extension => "actor";

	/// <summary>
	/// A missing idle gives false, but an unknown animation name throws rather than returning
	/// false.
	/// </summary>
	public bool HasDefaultAnimation
	{
		get
		{
			var animName = Data.SuggestedIdle((int)Data.DefaultLookDir);
			if (animName == null) return false;
			if (!Singleton<Manager>.Instance.ValidAnimation(animName)) throw new SimpleException($"Actor {ID} has a invalid animation for the default look direction.");
			return true;
		}
	}


	public IAnimationStripContainer DefaultAnimation(bool returnFlipped = true)
	{
		var animName = Data.SuggestedIdle((int)Data.DefaultLookDir);

		if (animName == null) return null;

		var anim = Singleton<Manager>.Instance.GetAnimation(animName, returnFlipped);

		if (anim == null)
		{
			throw new SimpleException($"Actor {ID} has a invalid animation for the default look direction.");
		}

		return anim;
	}


	public string Name => ID;

	public int TileID => Data.TileID;

	/// <summary>
	/// Use ToBitmap if you use this
	/// </summary>
	public IScorpionImage IconImageBase
	{
		get
		{
			// Uses frame 0 of the unflipped default idle; no idle means no icon.
			var anim = DefaultAnimation(false);
			if (anim == null)
			{
				return null;
			}
			return anim.GetFrame(0).GetDefaultScorpionImage(anim);
		}
	}

	public Bitmap IconImage
	{
		get
		{
			var img = IconImageBase;
			if (img == null)
			{
				return null;
			}
			return img.ToBitmap();
		}
	}

	internal void RenameAnimation(string from, string to)
	{
		if (string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(to)) return;

		// The non-short-circuit |= still renames the later sets after an earlier one reported a
		// change.
		var isDirty = Data.RenameAnimation(Data.Idles, from, to);
		isDirty |= Data.RenameAnimation(Data.Moves, from, to);
		isDirty |= Data.RenameAnimation(Data.Attacks, from, to);

		if (isDirty) IsDirty = true;
	}

	public bool SuggestedIsAttacker
	{
		get
		{
			// An explicit IsAttacker wins. Otherwise a DivertAttack target, or for players any
			// attack projectile, sound, ammo variable or attack animation, makes the actor an
			// attacker.
			if (Data.IsAttacker.HasValue) return Data.IsAttacker.Value;
			if (!Functions.IsNoneOrEmpty(Data.DivertAttack)) return true;
			if (Data.SuggestedPlayer)
			{
				if (!Functions.IsNoneOrEmpty(Data.AttackProjectile) || !Functions.IsNoneOrEmpty(Data.AttackSound) || !Functions.IsNoneOrEmpty(Data.AttackProjectileAmmoVariable) || Data.Attacks.ToArray().Any(p => !Functions.IsNoneOrEmpty(p)))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Prefers move, then idle, then attack for the direction, then retries once with the default
	/// look direction; the retry cannot recurse again because the direction then equals the
	/// default.
	/// </summary>
	internal string GetBestAnim(int previewDirection)
	{
		var anim = Data.SuggestedMove(previewDirection);
		if (!Functions.IsNullOrWhiteSpace(anim)) return anim;

		anim = Data.SuggestedIdle(previewDirection);
		if (!Functions.IsNullOrWhiteSpace(anim)) return anim;

		anim = Data.SuggestedAttack(previewDirection);
		if (!Functions.IsNullOrWhiteSpace(anim)) return anim;

		// fall back to the default look direction
		if (previewDirection != (int)Data.DefaultLookDir) return GetBestAnim((int)Data.DefaultLookDir);

		return null;
	}

	/// <summary>
	/// MatchWord is called when doing a search within the Actor Browser.
	/// Returns the total number of fields that match the searched word.
	/// </summary>
	internal int MatchWord(string word)
	{
		var results = 0;

		MatchAnims(Data.Moves, word, ref results);
		MatchAnims(Data.Idles, word, ref results);
		MatchAnims(Data.Attacks, word, ref results);

		Functions.Match(Data.AttackProjectile, word, ref results);
		Functions.Match(Data.AttackSound, word, ref results);
		Functions.Match(Data.JumpSound, word, ref results);

		Functions.Match(Data.DivertAttack, word, ref results);
		Functions.Match(Data.DivertSpawn, word, ref results);
		Functions.Match(Data.DivertPlayerCollision, word, ref results);
		Functions.Match(Data.DivertPlayerHit, word, ref results);
		Functions.Match(Data.DivertHitAgainstPlayer, word, ref results);
		Functions.Match(Data.DivertProjectileCollision, word, ref results);
		Functions.Match(SuggestedOutOfScreenLeft, word, ref results);
		Functions.Match(SuggestedOutOfScreenRight, word, ref results);
		Functions.Match(SuggestedOutOfScreenUp, word, ref results);
		Functions.Match(SuggestedOutOfScreenDown, word, ref results);
		Functions.Match(Data.DivertPlatformEdge, word, ref results);
		Functions.Match(Data.DivertPlatformLand, word, ref results);
		Functions.Match(Data.DivertTimer, word, ref results);

		return results;
	}

	private void MatchAnims(Actor_AnimationSet animations, string word, ref int result)
	{
		Functions.Match(animations.UpLeft, word, ref result);
		Functions.Match(animations.Up, word, ref result);
		Functions.Match(animations.UpRight, word, ref result);
		Functions.Match(animations.Left, word, ref result);
		Functions.Match(animations.Right, word, ref result);
		Functions.Match(animations.DownLeft, word, ref result);
		Functions.Match(animations.Down, word, ref result);
		Functions.Match(animations.DownRight, word, ref result);
	}

	internal void Select()
	{
		Singleton<ActorManager>.Instance.Open(ID);
	}

	/// <summary>
	/// Non-controllable actors get Joys_1. Mouse control on port 1 maps to Mouse_2 and any other
	/// port to Joys_And_Mouse; other types cast SuggestedControlPort straight to ControlModes, so
	/// their numbers must line up.
	/// </summary>
	internal ControlModes GetSuggestedControlMode()
	{
		if (!Data.IsControllable) return ControlModes.Joys_1;

		if (Data.MoveType == MoveTypes.control_mouse)
		{
			if (Data.ControlPort == 1)
			{
				return ControlModes.Mouse_2;
			}
			else
			{
				return ControlModes.Joys_And_Mouse;
			}
		}

		return (ControlModes)Data.SuggestedControlPort;
	}


	// used for drawing the jump arc
	public bool HasJumpHeight => Data.IsPlatformer && Data.MoveType != MoveTypes.control_platform_jetpack;

	public bool CanUseParentAnim => Data.CanUseParentAnim;

	internal void CheckValidDirection()
	{
		if (Data.DirectionInvalid(Data.DefaultLookDir))
		{
			throw new SimpleException("Cannot set " + Data.DefaultLookDir.ToString() + " as a default direction for " + this.ID);
		}
	}

	internal void CheckDefaultAnimation()
	{
		if (!this.HasDefaultAnimation)
		{
			throw new SimpleException($"No idle or walk animation defined for actor {this.ID}'s default lookdir, {Data.DefaultLookDir}. Either set an animation or change the default direction.");
		}
	}

	internal ActorTimelineFrame GetTimelineFrame(int value)
	{
		return Data.ActorTimeline.GetTimelineFrame(value);
	}

	internal void AddKeyframeToEnd(int newEnd)
	{
		// newEnd must lie strictly after the current last frame; the last frame is JSON-cloned
		// into the new slot.
		if (newEnd <= Data.ActorTimeline.LastFrame())
		{
			throw new Exception("New last frame position before the previous last frame position");
		}

		var endClone = Data.ActorTimeline.TimelineFrames[Data.ActorTimeline.LastFrame()].JSONClone();
		Data.ActorTimeline.TimelineFrames[newEnd] = endClone;
	}

	/// <summary>
	/// Screen-locked actors use the screen width plus their own width as right acceleration,
	/// so that they are moved off-screen.
	/// </summary>
	internal double GetRightAccelAir()
	{
		if (Data.MoveType == MoveTypes.cpu_cameralock)
		{
			// Default animation
			var anim = this.GetAnimation(AnimationTypes.idle, Data.DefaultLookDir);

			// Width of default image
			var width = anim.GetFrame(0).GetDefaultScorpionImage(anim).Width;

			// The actual width of the screen.
			var screenWidth = Singleton<Manager>.Instance.ProjectBase.PlatformData.Width;

			// A 32-wide image on a 320-wide screen gets 352. Images 256 or wider get minus their
			// width instead.
			if (width >= 256)
			{
				// If it's a huge size, move it back by its own width.
				return -width;
			}
			else
			{
				// We set our acceleration to `screenWidth + width` to allow it to move off-screen for one frame.
				return screenWidth + width;
			}
		}

		// Unset right air acceleration defaults to 256.
		return Data.AccelRightAir.HasValue ? Data.AccelRightAir.Value : 256;
	}

	#region Build autogen code helpers

	internal string GenerateAttackCodeblockName
	{
		get
		{
			if (!SuggestedIsAttacker) return null;
			// Null when the actor is not an attacker; otherwise the ID with "_autogen_attack",
			// lowercased.
			return (ID + "_autogen_attack").ToLowerInvariant();
		}
	}

	internal string GenerateOutOfScreenCodeblockName
	{
		get
		{
			// Encodes all four handlers so actors with the same set share one name, with blank
			// sides read as None. Left "destroy_actor" alone gives
			// AUTOGEN_OUTOFSCREEN_destroy_actor_None_None_None. Null when all four are blank.
			var result = "AUTOGEN_OUTOFSCREEN_";

			if (string.IsNullOrWhiteSpace(SuggestedOutOfScreenLeft) &&
				string.IsNullOrWhiteSpace(SuggestedOutOfScreenRight) &&
				string.IsNullOrWhiteSpace(SuggestedOutOfScreenUp) &&
				string.IsNullOrWhiteSpace(SuggestedOutOfScreenDown))
			{
				return null;
			}
			if (!string.IsNullOrWhiteSpace(SuggestedOutOfScreenLeft))
			{
				result += SuggestedOutOfScreenLeft + "_";
			}
			else
			{
				result += "None_";
			}
			if (!string.IsNullOrWhiteSpace(SuggestedOutOfScreenRight))
			{
				result += SuggestedOutOfScreenRight + "_";
			}
			else
			{
				result += "None_";
			}
			if (!string.IsNullOrWhiteSpace(SuggestedOutOfScreenUp))
			{
				result += SuggestedOutOfScreenUp + "_";
			}
			else
			{
				result += "None_";
			}
			if (!string.IsNullOrWhiteSpace(SuggestedOutOfScreenDown))
			{
				result += SuggestedOutOfScreenDown;
			}
			else
			{
				result += "None";
			}



			return result;
		}
	}

	#endregion

	public bool RecycleOnDestroy
	{
		get
		{
			return Data.Flags.HasFlag(Flags.recycleOnDestroy);
		}
		set
		{
			// Setting or clearing touches only this bit; other flags are kept.
			if (value)
				Data.Flags |= Flags.recycleOnDestroy;
			else
				// bitwise not
				Data.Flags &= ~Flags.recycleOnDestroy;
		}
	}

	public bool RecycleToOriginalPosition
	{
		get
		{
			return Data.Flags.HasFlag(Flags.recycleToOriginalPosition);
		}
		set
		{
			if (value)
				Data.Flags |= Flags.recycleToOriginalPosition;
			else
				Data.Flags &= ~Flags.recycleToOriginalPosition;
		}
	}

	public bool OnspawnAfterRecycle
	{
		get
		{
			return Data.Flags.HasFlag(Flags.onspawnAfterRecycle);
		}
		set
		{
			if (value)
				Data.Flags |= Flags.onspawnAfterRecycle;
			else
				Data.Flags &= ~Flags.onspawnAfterRecycle;
		}
	}

	#region Preview/Edit

	public bool HasTimeline => Data.MoveType == MoveTypes.cpu_pattern;

	/// <summary>
	/// Returns per-frame positions relative to the actor, with the nudge added and y negated for
	/// display. Wave and jetpack stop at MaxPreviewTimeline points; the platform arcs share a cap
	/// of 500.
	/// </summary>
	public List<Vector2Int> GetTimelinePreview(LookDirs PreviewDirection)
	{
		var result = new List<Vector2Int>();
		var nudge = new Vector2Int(Data.NudgeX, Data.NudgeY);

		switch (this.Data.MoveType)
		{
			case MoveTypes.cpu_wave:
			{
				// CPU Wave-specific code to determine actor's most likely position over N frames

				// Actor's current look direction (defaults to preview direction)
				LookDirs CurrentLookDir = PreviewDirection;

				// Set the actor's initial look direction and speed
				// It's zero to start with, since the game engine sees
				// the wave actor as not moving at all at first
				double actorXSpeed = 0;
				double actorYSpeed = 0;

				if (Functions.RightFacing(CurrentLookDir))
				{
					actorXSpeed = Data.SpeedRight;
				}
				else if (Functions.LeftFacing(CurrentLookDir))
				{
					actorXSpeed = -Data.SpeedLeft;
				}

				if (Functions.DownFacing(CurrentLookDir))
				{
					actorYSpeed = Data.SpeedDown;
				}
				else if (Functions.UpFacing(CurrentLookDir))
				{
					actorYSpeed = -Data.SpeedUp;
				}

				// It's entirely possible if the Actor does not move
				// to begin with. The most common reason is no speed
				// and/or speed isn't attached to a moving lookdir
				// Just instantly return our empty frame array
				if (actorXSpeed == 0 && actorYSpeed == 0)
				{
					// No motion gives an empty list rather than a run of identical points.
					return result;
				}

				// Movement in X/Y for each frame (including Nudge)
				// This uses doubles because we eventually round them
				// originally it used Vector2Int and those lacked precision
				double totalXMovement = 0;
				double totalYMovement = 0;

				// We need something to check our previous results
				// so we break from our loop when the motion repeats
				var previousResults = new HashSet<Tuple<double, double, LookDirs>>();

				// Actually generate the array with our values
				// *Note: Actor position doesn't move on frame 0. This is just to demonstrate where it'll be on the next frame.
				while (result.Count < MaxPreviewTimeline)
				{
					// Horizontal increment and bounce
					if (Functions.RightFacing(CurrentLookDir))
					{
						if (Functions.HasValueNotZero(Data.AccelRight))
						{
							// With acceleration the speed ramps toward SpeedRight and the look
							// direction turns on reaching it; without, the speed is held at
							// SpeedRight.
							actorXSpeed += Data.AccelRight.Value;
							if (actorXSpeed >= Data.SpeedRight)
							{
								actorXSpeed = Data.SpeedRight;
								// The plus or minus 2 and 6 steps depend on the numeric layout of
								// LookDirs; reordering that enum changes where the bounce goes.
								CurrentLookDir = CurrentLookDir - 2;
							}
						}
						else
						{
							actorXSpeed = Data.SpeedRight;
						}
					}

					if (Functions.LeftFacing(CurrentLookDir))
					{
						if (Functions.HasValueNotZero(Data.AccelLeft))
						{
							actorXSpeed -= Data.AccelLeft.Value;
							if (actorXSpeed <= -Data.SpeedLeft)
							{
								actorXSpeed = -Data.SpeedLeft;
								CurrentLookDir = CurrentLookDir + 2;
							}
						}
						else
						{
							actorXSpeed = -Data.SpeedLeft;
						}
					}

					// Vertical increment and bounce
					if (Functions.DownFacing(CurrentLookDir))
					{
						if (Functions.HasValueNotZero(Data.AccelDown))
						{
							actorYSpeed += Data.AccelDown.Value;
							if (actorYSpeed >= Data.SpeedDown)
							{
								actorYSpeed = Data.SpeedDown;
								CurrentLookDir = CurrentLookDir - 6;
							}
						}
						else
						{
							actorYSpeed = Data.SpeedDown;
						}
					}

					if (Functions.UpFacing(CurrentLookDir))
					{
						if (Functions.HasValueNotZero(Data.AccelUp))
						{
							actorYSpeed -= Data.AccelUp.Value;
							if (actorYSpeed <= -Data.SpeedUp)
							{
								actorYSpeed = -Data.SpeedUp;
								CurrentLookDir = CurrentLookDir + 6;
							}
						}
						else
						{
							actorYSpeed = -Data.SpeedUp;
						}
					}

					// Add directional movement to our total movement
					totalXMovement += actorXSpeed;
					totalYMovement += actorYSpeed;

					// Individual results look like:
					// { currentXSpeed + currentYSpeed + newCurrentLookDir }
					// e.g. { -2 + -2 + up_and_left }
					// (variations appear on bounce, hitting platforms/walls/whatever, etc)
					var sessionalResults = new Tuple<double, double, LookDirs>(actorXSpeed, actorYSpeed, CurrentLookDir);

					// If we've been in this state before, the motion repeats from here on,
					// so stop instead of looping further
					if (previousResults.Contains(sessionalResults))
					{
						return result;
					}

					// We only add each individual value once
					previousResults.Add(sessionalResults);

					// Our new vector that represents the position of our actor
					var newMovementVector = new Vector2Int(
                        Mathf.RoundToInt((float)totalXMovement) + nudge.x,
						-(Mathf.RoundToInt((float)totalYMovement) + nudge.y)
					);

					// Add it to our current result.
					result.Add(newMovementVector);
				}

				return result;
			}
			case MoveTypes.cpu_pattern:
			{
				// Max throws on an empty TimelineFrames, so a pattern actor needs at least one
				// frame. Frame "last" itself is not plotted.
				var last = Data.ActorTimeline.TimelineFrames.Max(p => p.Key);
				for (var i = 0; i < last; i++)
				{
					var pos = Data.ActorTimeline.GetPosition(i, PreviewDirection);
					result.Add(new Vector2Int(Mathf.RoundToInt(pos.x) + nudge.x, -(Mathf.RoundToInt(pos.y) + nudge.y)));
				}

				break;
			}
			case MoveTypes.control_platform_jetpack:
			{
				// Rising only: ySpeed starts at -AccelUp and grows by -AccelUp each frame until
				// its size passes SpeedUp. AccelUp 1 and SpeedUp 3 plot y 1 and 3, then stop.
				if (Data.AccelUp.HasValue && Data.SpeedUp > 0)
				{
					var xSpeed = 0.0;
					if (PreviewDirection.RightFacing())
					{
						xSpeed = Data.SpeedRight;
					}
					else
					{
						xSpeed = -Data.SpeedLeft;
					}
					var x = 0d;
					var y = 0d;
					var ySpeed = -Data.AccelUp.Value;
					while (result.Count < MaxPreviewTimeline)
					{
						x += xSpeed;

						y += ySpeed;
						ySpeed -= Data.AccelUp.Value;

						if (ySpeed < -Data.SpeedUp) break;

						// Our new vector that represents the position of our actor
						var newMovementVector = new Vector2Int(
	                        Mathf.RoundToInt((float)x) + nudge.x,
							-(Mathf.RoundToInt((float)y) + nudge.y)
						);

						// Add it to our current result.
						result.Add(newMovementVector);
					}
				}
				break;
			}
			case MoveTypes.cpu_platform:
			case MoveTypes.control_platform:
			case MoveTypes.control_platform_maryo:
			case MoveTypes.control_platform_sonyc:
			{
				// Needs a positive AccelDown and SpeedUp. The full jump and the short jump are
				// appended to the same list.
				if (Data.AccelDown.HasValue && Data.AccelDown > 0 && Data.SpeedUp > 0)
				{
					// normal jump
					var jumpYSpeed = GetJumpSpeed(true);
					var maximumJumpGravity = GetJumpGravity(true);
					var fallGravity = Data.AccelDown.Value;
					DrawPlatformPath(PreviewDirection, result, nudge, jumpYSpeed, maximumJumpGravity, fallGravity);

					// short jump
					jumpYSpeed = GetJumpSpeed(false);
					var shortJumpGravity = GetJumpGravity(false);
					// control_platform falls from a short jump with the up acceleration.
					if (Data.MoveType == MoveTypes.control_platform)
					{
						// there is special handling...
						fallGravity = GetUpAcceleration;
					}
					DrawPlatformPath(PreviewDirection, result, nudge, jumpYSpeed, shortJumpGravity, fallGravity);
				}
				break;
			}
		}

		return result;
	}

	private void DrawPlatformPath(LookDirs PreviewDirection, List<Vector2Int> result, Vector2Int nudge, double yspeed, double upgravity, double downgravity)
	{
		var x = 0d;
		var y = 0d;
		var xspeed = GetPreviewSpeed(PreviewDirection);
		// The cap counts points already in result, so the first arc can cut the second one short.
		while (result.Count < 500)
		{
			x += xspeed;

			// This speed recalculation replicates how Platformer jump arc uses floating point values internally
			y += yspeed;
			// Up gravity applies while rising and at the apex, down gravity once falling; the arc
			// ends when y passes back below ground level. If up gravity is not positive, the rise
			// never turns and only the cap ends it.
			if (yspeed > 0) yspeed += downgravity;
			else yspeed += upgravity;
			if (y > 0) break;

			// Our new vector that represents the position of our actor
			var newMovementVector = new Vector2Int(
				Mathf.RoundToInt((float)x) + nudge.x,
				-(Mathf.RoundToInt((float)y) + nudge.y)
			);

			// Add it to our current result.
			result.Add(newMovementVector);
		}
	}

	private double GetPreviewSpeed(LookDirs PreviewDirection)
	{
		// Anything not right-facing, including straight up or down, uses the left speed.
		if (PreviewDirection.RightFacing())
		{
			return Data.SpeedRight;
		}
		else
		{
			return -Data.SpeedLeft;
		}
	}

	/// <summary>
	/// AccelDown is nullable, so an unset value fails the greater-than-zero test.
	/// </summary>
	public bool ShowRedGroundLine => Data.IsPlatformer && Data.SpeedDown > 0 && Data.AccelDown > 0;

	public IAnimationStripContainer GetAnimation(AnimationTypes PreviewType, LookDirs PreviewDirection)
	{
		string anim;
		switch (PreviewType)
		{
			case AnimationTypes.move:
				anim = Data.SuggestedMove((int)PreviewDirection);
				break;
			case AnimationTypes.attack:
				anim = Data.SuggestedAttack((int)PreviewDirection);
				break;
			default:
				anim = Data.SuggestedIdle((int)PreviewDirection);
				break;
		}
		var animInfo = Singleton<Manager>.Instance.GetAnimation(anim);
		// Missing animations and those without frames both give null.
		if (animInfo != null && animInfo.FrameCount > 0)
		{
			return animInfo;
		}
		return null;
	}

	internal int SuggestedNudgeX(int x, bool spawningOnMap = false)
	{
		// Rotating parent-locked actors store their offset as a radius: x is 0 and SuggestedNudgeY
		// returns the nudge length, so nudge (3, 4) gives 5.
		if (this.LockedToParent && this.IsRotation)
			return 0;

		if (this.LockedToParent)
		{
			return Data.NudgeX;
		}

		// spawning on map automatically shifts actors to tile bounds
		// if lockscreen, then there is no nudge anyway as it matches the tile bounds
		if (spawningOnMap && this.LockedToScreen)
			return x * 16;

		// Tiles are 16 pixels apart; tile 2 with nudge 5 gives 37.
		return (x * 16) + Data.NudgeX;
	}

	internal int SuggestedNudgeY(int y, bool spawningOnMap = false)
	{
		if (this.LockedToParent && this.IsRotation)
			return (int)Math.Sqrt(Data.NudgeX * Data.NudgeX + Data.NudgeY * Data.NudgeY);

		if (this.LockedToParent)
		{
			return Data.NudgeY;
		}

		// spawning on map automatically shifts actors to tile bounds
		// if lockscreen, then there is no nudge anyway as it matches the tile bounds
		if (spawningOnMap && this.LockedToScreen)
			return y * 16;

		return (y * 16) + Data.NudgeY;
	}

	internal void SanityChecks()
	{
		// These checks run only when the project has SafetyRails on.
		if (!Singleton<Manager>.Instance.ProjectBase.Data.SafetyRails) return;

		// NudgeY plus the collision box bottom must stay within 16: NudgeY 4, box Y 2 and height
		// 12 reach 18 and throw.
		if (this.ShowRedGroundLine && Data.NudgeY + Data.CollBox.Y + Data.CollBox.Height > 16)
		{
			throw new SimpleException("NO EXTRA BUGS: Platformer actor " + this.ID + "'s default position places it inside the ground. Consider moving the actor upwards so the green collision box is not overlapping or beneath the red ground line.");
		}

		if (Data.MoveType == MoveTypes.cpu_wave)
		{
			// A wave actor passes if any axis of its default direction has nonzero acceleration; a
			// diagonal needs only one.
			if (Functions.LeftFacing(Data.DefaultLookDir) && Functions.HasValueNotZero(Data.AccelLeft)) return;
			if (Functions.RightFacing(Data.DefaultLookDir) && Functions.HasValueNotZero(Data.AccelRight)) return;
			if (Functions.UpFacing(Data.DefaultLookDir) && Functions.HasValueNotZero(Data.AccelUp)) return;
			if (Functions.DownFacing(Data.DefaultLookDir) && Functions.HasValueNotZero(Data.AccelDown)) return;
			throw new SimpleException("NO EXTRA BUGS: Wave actor " + this.ID + " can not accelerate on its default look direction. Consider setting look direction to a diagonal direction if the intention is to move across the screen while bobbing up and down.");
		}
	}

	internal bool HasDragHandle(int id, int timelineSlider, LookDirs previewDirection)
	{
		switch (Data.MoveType)
		{
			case MoveTypes.cpu_wave:
				// Handle 0 is the vertical wave handle and handle 1 the horizontal one; each needs
				// a speed along the preview direction and an acceleration read for the mirrored
				// direction.
				if (id == 0)
				{
					var downSpeed = GetYSpeedForDir(previewDirection);
					var upAccel = GetYAccelForDir(previewDirection.YFlipped());
					return downSpeed != 0 && upAccel != 0;
				}
				else
				{
					var rightSpeed = GetXSpeedForDir(previewDirection);
					var leftAccel = GetXAccelForDir(previewDirection.XFlipped());
					return rightSpeed != 0 && leftAccel != 0;
				}
			case MoveTypes.cpu_platform:
				// only horizontal handle
				return id == 0;
			case MoveTypes.control_platform:
			case MoveTypes.control_platform_maryo:
			case MoveTypes.control_platform_sonyc:
				return true;
			case MoveTypes.cpu_pattern:
				if (id == 0)
				{
					var bezier = GetTimelineFrame(timelineSlider).Bezier;
					// Relies on BezierType order: quadratic and above show the first handle, cubic
					// and above the second.
					return bezier >= Bezier.BezierType.quadratic;
				}
				else
				{
					var bezier = GetTimelineFrame(timelineSlider).Bezier;
					return bezier >= Bezier.BezierType.cubic;
				}
		}
		return false;
	}

	/// <summary>
	/// Signs follow screen axes, with right and down positive, so a right-facing direction reads
	/// AccelLeft as a negative value.
	/// </summary>
	private double GetXAccelForDir(LookDirs previewDirection)
	{
		if (previewDirection.RightFacing() && Data.AccelLeft.HasValue)
		{
			return -Data.AccelLeft.Value;
		}
		else if (previewDirection.LeftFacing() && Data.AccelRight.HasValue)
		{
			return Data.AccelRight.Value;
		}
		return 0;
	}

	private double GetYAccelForDir(LookDirs previewDirection)
	{
		if (previewDirection.UpFacing() && Data.AccelUp.HasValue)
		{
			return -Data.AccelUp.Value;
		}
		else if (previewDirection.DownFacing() && Data.AccelDown.HasValue)
		{
			return Data.AccelDown.Value;
		}
		return 0;
	}

	private double GetXSpeedForDir(LookDirs previewDirection)
	{
		if (previewDirection.LeftFacing())
		{
			return -Data.SpeedLeft;
		}
		else if (previewDirection.RightFacing())
		{
			return Data.SpeedRight;
		}
		return 0;
	}

	private double GetYSpeedForDir(LookDirs previewDirection)
	{
		if (previewDirection.UpFacing())
		{
			return -Data.SpeedUp;
		}
		else if (previewDirection.DownFacing())
		{
			return Data.SpeedDown;
		}
		return 0;
	}

	internal Vector2Int GetBezier(int timelineSlider, int value, LookDirs previewDirection)
	{
		switch (Data.MoveType)
		{
			case MoveTypes.cpu_wave:
				{
					var speedX = GetXSpeedForDir(previewDirection);
					var speedY = GetYSpeedForDir(previewDirection);

					if (value == 0)
					{
						var accelY = GetYAccelForDir(previewDirection.YFlipped());
						// Ratio is the frames needed to bring the speed to zero, and the distance
						// covered while slowing linearly is speed times time over two: speedY 4
						// with acceleration 1 gives 4 frames and y 8.
						var ratio = Math.Abs(speedY / accelY);
						return new Vector2Int((int)(speedX * ratio), (int)(ratio * (speedY / 2)));
					}
					else
					{
						var accelX = GetXAccelForDir(previewDirection.XFlipped());
						var ratio = Math.Abs(speedX / accelX);
						return new Vector2Int((int)(ratio * (speedX / 2)), (int)(ratio * speedY));
					}
				}
			case MoveTypes.cpu_pattern:
				return Data.ActorTimeline.GetBezier(timelineSlider, value, previewDirection);
			case MoveTypes.control_platform:
			case MoveTypes.control_platform_jetpack:
			case MoveTypes.control_platform_maryo:
			case MoveTypes.control_platform_sonyc:
				var gravity = GetJumpGravity(value == 0);
				var yspeed = -GetJumpSpeed(value == 0);
				// The apex comes after yspeed / gravity frames at height yspeed * t / 2, drawn
				// upward: speed 6 and gravity 0.5 give 12 frames and y -36. Non-positive gravity
				// gives the zero vector.
				if (gravity > 0)
				{
					double timeToApex = yspeed / gravity;
					return new Vector2Int((int)(GetPreviewSpeed(previewDirection) * timeToApex), (int)((yspeed / 2) * -timeToApex));
				}
				break;
		}
		return Vector2Int.zero;
	}

	internal void MoveBezier(int timelineSlider, int id, int x, int deltaX, int y, int deltaY, LookDirs previewDirection)
	{
		switch (Data.MoveType)
		{
			case MoveTypes.cpu_wave:
				{
					// Handle positions include the nudge, which is removed before solving.
					x -= Data.NudgeX;
					y -= Data.NudgeY;

					if (x == 0 && y == 0) return;

					var speedX = GetXSpeedForDir(previewDirection);
					var speedY = GetYSpeedForDir(previewDirection);

					if (id == 0)
					{
						// y bezier
						var yLocked = previewDirection == LookDirs.up || previewDirection == LookDirs.down;
						// Inverse of GetBezier. With no usable horizontal part, only the
						// acceleration is solved, as speedY squared over 2y; a diagonal preview
						// then drops its horizontal speed and acceleration.
						if ((x == 0 || speedX == 0) || yLocked)
						{
							if (speedY == 0) return;

							if (!yLocked)
							{
								Data.SpeedRight = Data.SpeedLeft = 0;
								Data.AccelRight = Data.AccelLeft = null;
							}

							var timeInSeconds = y / (speedY / 2);
							Data.AccelDown = Data.AccelUp = Math.Abs(speedY / timeInSeconds);
						}
						else
						{
							// x fixes the time to the handle, and speed and acceleration follow: x
							// 40 at speed 4 is 10 frames, so y 20 gives speed 4 and acceleration
							// 0.4.
							var timeInSeconds = x / speedX;
							speedY = y / timeInSeconds * 2;
							Data.SpeedDown = Data.SpeedUp = Math.Abs(speedY);
							Data.AccelDown = Data.AccelUp = Math.Abs(speedY / timeInSeconds);
						}
					}
					else
					{
						var xLocked = previewDirection == LookDirs.left || previewDirection == LookDirs.right;
						if ((y == 0 || speedY == 0) || xLocked)
						{
							if (speedX == 0) return;

							if (!xLocked)
							{
								Data.SpeedDown = Data.SpeedUp = 0;
								Data.AccelDown = Data.AccelUp = null;
							}

							var timeInSeconds = x / (speedX / 2);
							Data.AccelRight = Data.AccelLeft = Math.Abs(speedX / timeInSeconds);
						}
						else
						{
							var timeInSeconds = y / speedY;
							speedX = x / timeInSeconds * 2;
							Data.SpeedRight = Data.SpeedLeft = Math.Abs(speedX);
							Data.AccelRight = Data.AccelLeft = Math.Abs(speedX / timeInSeconds);
						}
					}
					break;
				}
			case MoveTypes.cpu_pattern:
				Data.ActorTimeline.MoveBezier(timelineSlider, id, x - deltaX, y - deltaY, previewDirection);
				break;
			case MoveTypes.control_platform:
			case MoveTypes.control_platform_jetpack:
			case MoveTypes.control_platform_maryo:
			case MoveTypes.control_platform_sonyc:
				{
					x -= Data.NudgeX;
					y -= Data.NudgeY;
					if (x == 0 || y == 0) return;
					var xspeed = GetPreviewSpeed(previewDirection);
					if (xspeed == 0) return;
					// Time to apex is the absolute value of x / xspeed frames.
					var timeInSeconds = x / xspeed;
					if (timeInSeconds < 0) timeInSeconds = -timeInSeconds;
					if (timeInSeconds == 0) return;
					if (id == 0)
					{
						// so, when we are pushing platform up, sonyc:
						// speedup=height*2/timeToApex
						// accelup=speedup/timeToApex

						// platform_maryo:
						// same
						// accelup=accelup-accelDown

						// platform:
						// same

						Data.SpeedUp = ((-y / timeInSeconds) * 2);
						// x 60 at speed 3 is 20 frames; a handle at y -40 gives SpeedUp 4 and
						// gravity 0.2.
						var currentGravity = Data.SpeedUp / timeInSeconds;
						// Maryo's rising gravity is AccelDown minus AccelUp, so storing AccelDown
						// minus the new gravity makes GetUpAcceleration return it.
						if (Data.MoveType == MoveTypes.control_platform_maryo)
						{
							// apply modifier here, so it will remain consistent with game reverse calculation
							Data.AccelUp = Data.AccelDown - currentGravity;
						}
						else
						{
							Data.AccelDown = currentGravity;
						}
					}
					else
					{
						if (Data.MoveType == MoveTypes.control_platform)
						{
							// for CP speed does not affect jump arc,
							// accel sets desired down arc and how holding jump controls work
							var currentGravity = Data.SpeedUp / timeInSeconds;
							// AccelUp is never left below AccelDown.
							Data.AccelUp = currentGravity;
							if (Data.AccelUp < Data.AccelDown)
							{
								// incorrect modification, set at least equal
								Data.AccelUp = Data.AccelDown;
							}
						}
						else if (Data.MoveType == MoveTypes.control_platform_sonyc)
						{
							// accelup doesn't matter for control either, accel down sets the jump arc
							var currentGravity = Data.AccelDown.Value * timeInSeconds;
							// The short-jump launch speed is gravity times time to apex, capped at
							// SpeedUp.
							Data.AccelUp = currentGravity;
							if (Data.AccelUp > Data.SpeedUp)
							{
								// incorrect modification, set at most equal
								Data.AccelUp = Data.SpeedUp;
							}
						}
						else if (Data.MoveType == MoveTypes.control_platform_maryo)
						{
							// for Maryo needs to consider ShortGrav = AccelUp - AccelDown
							var currentGravity = Data.SpeedUp / timeInSeconds;
							// AccelUp shifts by the same amount as AccelDown, which keeps the
							// full-jump gravity, AccelDown minus AccelUp, unchanged.
							var desiredGravity = currentGravity - Data.AccelDown;
							Data.AccelDown = currentGravity;
							Data.AccelUp = Data.AccelUp + desiredGravity;

							if (Data.AccelUp < 0)
							{
								Data.AccelUp = 0;
							}
						}
						// jetpack arc does not looks at accelearation at all
					}
					break;
				}
		}
	}

	#endregion

	public bool Locked => LockedToParent || LockedToScreen;

	public bool LockedToParent => Data.MoveType == MoveTypes.cpu_parentlock;
	public bool LockedToScreen => Data.MoveType == MoveTypes.cpu_cameralock;

	public bool AllowSetRecycle => !LockedToParent;

	public RecycleTypes SuggestedRecycle
	{
		get
		{
			// Not recycle-capable
			if (LockedToParent) return RecycleTypes.Never;

			// If the actor explicitly sets it to Never/Reset/Trash/Pool, return that.
			if (Data.Recycle != RecycleTypes.Default) return Data.Recycle;

			// Players should stay alive until reset...
			if (Data.SuggestedPlayer || Data.SuggestedAutoSpawn) return RecycleTypes.Never;

			// Projectile actors should default to be trashed if they leave the screen.
			if (Data.Flags.HasFlag(Flags.projectile)) return RecycleTypes.Trash;

			// Actors on paths should default to reset
			if (Data.MoveType == MoveTypes.cpu_path) return RecycleTypes.Reset;

			// Finally return always recycled
			return RecycleTypes.Always;
		}
	}

	public string SuggestedOutOfScreenLeft
	{
		get
		{
			// Only null falls through, so an explicit empty string keeps this edge free of the
			// destroy_actor default given to trashed actors.
			if (Data.DivertOutOfScreenLeft != null) return Data.DivertOutOfScreenLeft;
			if (SuggestedRecycle == RecycleTypes.Trash) return "destroy_actor";
			return string.Empty;
		}

	}
	public string SuggestedOutOfScreenRight
	{
		get
		{
			if (Data.DivertOutOfScreenRight != null) return Data.DivertOutOfScreenRight;
			if (SuggestedRecycle == RecycleTypes.Trash) return "destroy_actor";
			return string.Empty;
		}

	}
	public string SuggestedOutOfScreenUp
	{
		get
		{
			if (Data.DivertOutOfScreenUp != null) return Data.DivertOutOfScreenUp;
			if (SuggestedRecycle == RecycleTypes.Trash) return "destroy_actor";
			return string.Empty;
		}

	}
	public string SuggestedOutOfScreenDown
	{
		get
		{
			if (Data.DivertOutOfScreenDown != null) return Data.DivertOutOfScreenDown;
			if (SuggestedRecycle == RecycleTypes.Trash) return "destroy_actor";
			return string.Empty;
		}
	}

	public bool CanGhostThruWalls => (Data.MoveType == MoveTypes.cpu || Data.MoveType == MoveTypes.cpu_wave || Data.MoveType == MoveTypes.cpu_pattern);

	public bool CanCollideWithWalls
	{
		get
		{
			// Cannot collide if locked. ghostThruWalls flag is not settable
			if (Locked) return false;

			// If we can ghost thru walls, then we only collide if the flag is not set.
			if (CanGhostThruWalls) return !Data.SuggestedFlags.HasFlag(Flags.ghostThruWalls);

			// Actors without movement never collide.
			if (Data.MoveType == MoveTypes.none) return false;

			// Otherwise we always collide.
			// (e.g. cpu_path explicitly can not ghost)
			return true;
		}
	}

	public bool HasNoSpeed
	{
		get
		{
			return Locked ||
			(Data.MoveType == MoveTypes.control_mouse || Data.MoveType == MoveTypes.cpu_pattern || Data.MoveType == MoveTypes.none);
		}
	}

	public bool HasNoSideAcceleration
	{
		get
		{
			return Data.IsTileBased || Locked || Data.MoveType == MoveTypes.control_mouse || Data.MoveType == MoveTypes.cpu_pattern || Data.MoveType == MoveTypes.none;
		}
	}

	public bool HasNoUpAcceleration
	{
		get
		{
			return HasNoSideAcceleration || Data.MoveType == MoveTypes.cpu_platform;
		}
	}

	public bool HasNoDownAcceleration
	{
		get
		{
			// Platformers always keep a down acceleration.
			return HasNoSideAcceleration && !Data.IsPlatformer;
		}
	}

	public double SuggestedSpeedLeft
	{
		get
		{
			// Pattern actors report 1 for every speed, whatever is stored.
			if (Data.MoveType == MoveTypes.cpu_pattern) return 1;
			return (HasNoSpeed ? 0 : Data.SpeedLeft);

		}
	}

	public double SuggestedSpeedRight
	{
		get
		{
			if (Data.MoveType == MoveTypes.cpu_pattern) return 1;
			return (HasNoSpeed ? 0 : Data.SpeedRight);
		}
	}

	public double SuggestedSpeedUp
	{
		get
		{
			if (Data.MoveType == MoveTypes.cpu_pattern) return 1;
			return (HasNoSpeed ? 0 : Data.SpeedUp);
		}
	}

	public double SuggestedSpeedDown
	{
		get
		{
			if (Data.MoveType == MoveTypes.cpu_pattern) return 1;
			return (HasNoSpeed ? 0 : Data.SpeedDown);
		}
	}

	public bool IsRotation => Data.MoveType == MoveTypes.control || Data.MoveType == MoveTypes.cpu_cameralock || (CanEnableRotation && Data.RotationEnabled);
	public bool CanEnableRotation => Data.MoveType == MoveTypes.cpu_parentlock;

	public string AutoNavigateName
	{
		get
		{
			switch (Data.MoveType)
			{
				case MoveTypes.control:
					return "Auto navigate corners";
				case MoveTypes.control_tilebased:
					return "Auto walk";
				default:
					if (Data.IsControllablePlatformer) return "Midair flip";
					// Other types give the text "False".
					return false.ToString();
			}
		}
	}
}
