/*
 * Holds the editable definition of one actor type: three nine-slot animation sets, movement speeds
 * and accelerations, collision sides, diversion names and nullable overrides. Read-only
 * "Suggested" properties resolve each override against a default derived from MoveType. The
 * animation suggesters walk a fallback chain from the requested set and direction, through the
 * mirrored direction and the other set, to the default direction, and ask Manager.Instance whether
 * an animation is valid or can be flipped. Direction validity combines what the move type permits
 * with the per-direction InvalidDirections switches. Repair upgrades older data in place by
 * renaming retired move types and recycle modes and running numbered DataVersion steps, and
 * returns true when any of those steps applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Entities;
using Newtonsoft.Json;
using Scorpion.Entities;
using UnityEngine;

namespace Scorpion.Entities
{
    public class Actor : TilesetEntity, IRepairable
    {
        //
        // Basic Information
        //
        [JsonIgnore]
        public override HashSet<int> AlreadyUsedIds
            => new HashSet<int>(Singleton<Manager>.Instance.ActorDictionary.Select(p => p.Value.TileID));

        //
        // Default animations
        //
        public Actor_AnimationSet Idles = new Actor_AnimationSet();
        /// <summary>
        /// Each set has nine slots indexed by a LookDirs value cast to int, matching the 0–8 loops
        /// used over the sets throughout this class.
        /// </summary>
        public Actor_AnimationSet Moves = new Actor_AnimationSet();
        public Actor_AnimationSet Attacks = new Actor_AnimationSet();

        // Suggests an animation for the idle
        public string[] SuggestedIdles()
        {
            // Slot i holds the suggestion for LookDirs i, and directions this actor cannot use
            // come back as empty strings.
            var result = new string[9];
            for (var i = 0; i < 9; i++)
                result[i] = SuggestedIdle(i);
            return result;
        }

        // Suggests an animation for walking
        public string[] SuggestedMoves()
        {
            // Same nine-slot layout, with each slot resolved through SuggestedMove's fallback
            // chain.
            var result = new string[9];
            for (var i = 0; i < 9; i++)
                result[i] = SuggestedMove(i);
            return result;
        }

        // Suggests an animation for attacking
        public string[] SuggestedAttacks()
        {
            // Same nine-slot layout, with each slot resolved through SuggestedAttack.
            var result = new string[9];
            for (var i = 0; i < 9; i++)
                result[i] = SuggestedAttack(i);
            return result;
        }

        /// <summary>
        /// Resolves the idle animation for one direction. Passing noRecursive stops the mirror
        /// lookup, so a mirrored call cannot bounce back to the original side.
        /// </summary>
        public string SuggestedIdle(int direction, bool noRecursive = false)
        {
            // Platformers only face left or right, so each of the four diagonals is answered with
            // the idle for its horizontal side.
            if (IsPlatformer)
            {
                switch ((LookDirs) direction)
                {
                    case LookDirs.upleft:
                    case LookDirs.downleft:
                        return SuggestedIdle((int) LookDirs.left);
                    case LookDirs.upright:
                    case LookDirs.downright:
                        return SuggestedIdle((int) LookDirs.right);
                }
            }

            // Uses the idle-specific check, so an invalid direction yields an empty string instead
            // of reaching any fallback.
            if (DirectionInvalidIdle((LookDirs) direction)) return string.Empty;

            if (!Manager.Instance.ValidAnimation(Idles[direction]))
            {
                // The mirror is taken as direction + 2 for left-side values and direction − 2 for
                // right-side ones. Its suggestion is used only when it is an auto-flip name for
                // that side and Manager.Instance reports it as flipped, and it is then converted
                // to the opposite side's auto-flip name.
                if (!noRecursive)
                {
                    switch ((LookDirs) direction)
                    {
                        case LookDirs.upleft:
                        case LookDirs.left:
                        case LookDirs.downleft:
                            var lookright = SuggestedIdle(direction + 2, true);
                            if (Functions.IsAutoFlipRight(lookright) &&
                                Manager.Instance.AnimationFlipped(lookright))
                                return Functions.AutoFlipLeft(lookright);
                            break;
                        case LookDirs.upright:
                        case LookDirs.right:
                        case LookDirs.downright:
                            var lookleft = SuggestedIdle(direction - 2, true);
                            if (Functions.IsAutoFlipLeft(lookleft) &&
                                Manager.Instance.AnimationFlipped(lookleft))
                                return Functions.AutoFlipRight(lookleft);
                            break;
                    }
                }

                // If the mirror fails, the fallback order is: a move in this direction, then the
                // idle for DefaultLookDir, then the move for DefaultLookDir. That last move is
                // returned without being validated.
                if (Manager.Instance.ValidAnimation(Moves[direction]))
                    return Moves[direction];

                if (Manager.Instance.ValidAnimation(Idles[(int) DefaultLookDir]))
                    return Idles[(int) DefaultLookDir];

                return Moves[(int) DefaultLookDir];
            }

            return Idles[direction];
        }

        /// <summary>
        /// Works like SuggestedIdle for moves, with two differences: it has no platformer diagonal
        /// remap, and its fallbacks prefer idles. The order is Idles[direction], then Moves at
        /// DefaultLookDir, and finally Idles at DefaultLookDir.
        /// </summary>
        public string SuggestedMove(int direction, bool noRecursive = false)
        {
            if (DirectionInvalid((LookDirs) direction)) return string.Empty;

            if (!Manager.Instance.ValidAnimation(Moves[direction]))
            {
                if (!noRecursive)
                {
                    switch ((LookDirs) direction)
                    {
                        case LookDirs.upleft:
                        case LookDirs.left:
                        case LookDirs.downleft:
                            var lookright = SuggestedMove(direction + 2, true);
                            if (Functions.IsAutoFlipRight(lookright) &&
                                Manager.Instance.AnimationFlipped(lookright))
                                return Functions.AutoFlipLeft(lookright);
                            break;
                        case LookDirs.upright:
                        case LookDirs.right:
                        case LookDirs.downright:
                            var lookleft = SuggestedMove(direction - 2, true);
                            if (Functions.IsAutoFlipLeft(lookleft) &&
                                Manager.Instance.AnimationFlipped(lookleft))
                                return Functions.AutoFlipRight(lookleft);
                            break;
                    }
                }

                if (Manager.Instance.ValidAnimation(Idles[direction]))
                    return Idles[direction];

                if (Manager.Instance.ValidAnimation(Moves[(int) DefaultLookDir]))
                    return Moves[(int) DefaultLookDir];

                return Idles[(int) DefaultLookDir];
            }

            return Moves[direction];
        }

        /// <summary>
        /// Only the mirror step is tried here. If no flippable mirror is found, it returns
        /// Attacks[direction] even when Manager.Instance rejected it, and it never falls back to
        /// idles or moves.
        /// </summary>
        public string SuggestedAttack(int direction, bool noRecursive = false)
        {
            if (DirectionInvalid((LookDirs) direction)) return string.Empty;

            if (!Manager.Instance.ValidAnimation(Attacks[direction]))
                if (!noRecursive)
                    switch ((LookDirs) direction)
                    {
                        case LookDirs.upleft:
                        case LookDirs.left:
                        case LookDirs.downleft:
                            var lookright = SuggestedAttack(direction + 2, true);
                            if (Functions.IsAutoFlipRight(lookright) &&
                                Manager.Instance.AnimationFlipped(lookright))
                                return Functions.AutoFlipLeft(lookright);
                            break;
                        case LookDirs.upright:
                        case LookDirs.right:
                        case LookDirs.downright:
                            var lookleft = SuggestedAttack(direction - 2, true);
                            if (Functions.IsAutoFlipLeft(lookleft) &&
                                Manager.Instance.AnimationFlipped(lookleft))
                                return Functions.AutoFlipRight(lookleft);
                            break;
                    }

            return Attacks[direction];
        }

        /// <summary>
        /// SuggestedIdle and SuggestedMove use this direction as their last fallback.
        /// </summary>
        public LookDirs DefaultLookDir = LookDirs.left;
        public ShootDirTypes ShootDirType;
        public int MaxEntities;
        /// <summary>
        /// Repair rewrites the Respawn and Reset modes into Always plus recycle flags.
        /// </summary>
        public RecycleTypes Recycle = RecycleTypes.Default;
        public int AttackDelay;
        public int ZOrder; // Can be used to render an entity beneath, or above others.

        public MoveTypes MoveType = MoveTypes.cpu;

        public double SpeedLeft;
        public double SpeedRight;
        public double SpeedUp;
        public double SpeedDown;
        /// <summary>
        /// Null means no acceleration is set. JumpHeight treats a null AccelDown as zero, and
        /// Repair nulls several of these during its version steps.
        /// </summary>
        public double? AccelLeft;
        public double? AccelRight;
        public double? AccelUp;
        public double? AccelDown;
        public double? AccelLeftAir;
        public double? AccelRightAir;

        public double RotationSpeed;

        //
        // Area Information
        //
        public UnityEngine.Vector2Int[] ProjectileOffsets = new UnityEngine.Vector2Int[9];

        /// <summary>
        /// When upgrading data from before version 5 or 6, Repair overwrites these from Vars[3] and
        /// Vars[4] for camera-locked and parent-locked actors.
        /// </summary>
        public int NudgeX = 8;
        public int NudgeY = 8;

        // Sets '?directions' that are invalid
        public bool[] InvalidDirections = new bool[9];

        /// <summary>
        /// Returns false when a direction must stay enabled regardless of InvalidDirections. That
        /// covers every direction for a parent-locked actor carrying the canUseParentAnim flag, and
        /// every direction except up and down for a platformer.
        /// </summary>
        public bool CanDisableDirection(LookDirs direction)
        {
            if (CanUseParentAnim)
                if (Flags.HasFlag(Flags.canUseParentAnim)) // Do not disable directions that have been defined.
                    return false;
            if (IsPlatformer)
                if (direction != LookDirs.up && direction != LookDirs.down)
                    return false;
            return true;
        }

        /// <summary>
        /// Returns false when the move type cannot use the direction at all. That means na always,
        /// up and down on platformers, and the four diagonals on tile-based actors other than
        /// cpu_path ones.
        /// </summary>
        public bool CanEnableDirection(LookDirs direction)
        {
            if (direction == LookDirs.na)
                return false;

            if (IsPlatformer)
                if (direction == LookDirs.up || direction == LookDirs.down)
                    return false;

            if (IsTileBased && MoveType != MoveTypes.cpu_path)
            {
                switch (direction)
                {
                    case LookDirs.upleft:
                    case LookDirs.upright:
                    case LookDirs.downleft:
                    case LookDirs.downright:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the two rules in order: a direction that cannot be enabled is invalid, one that
        /// cannot be disabled is valid, and only the rest consult InvalidDirections. Example: for a
        /// cpu_platform actor, left is valid even if InvalidDirections[left] is true, while up is
        /// invalid even if it is false.
        /// </summary>
        public bool DirectionInvalid(LookDirs direction)
        {
            if (!CanEnableDirection(direction)) return true;
            if (!CanDisableDirection(direction)) return false;
            return InvalidDirections[(int) direction];
        }

        /// <summary>
        /// Platformer diagonals are reported invalid here although CanEnableDirection allows them,
        /// so only idle lookups treat them as unusable; moves and attacks still accept them.
        /// </summary>
        public bool DirectionInvalidIdle(LookDirs direction)
        {
            if (IsPlatformer)
                switch (direction)
                {
                    case LookDirs.upleft:
                    case LookDirs.upright:
                    case LookDirs.downleft:
                    case LookDirs.downright:
                        return true;
                }
            return DirectionInvalid(direction);
        }

        // We must suggest if we can ride the platform, the base one can be manually defined
        [JsonIgnore]
        public bool SuggestedCanRidePlatform 
        {
            // Platform riding applies only to platformers. An explicit CanRidePlatform wins;
            // otherwise riding is suggested whenever the bottom side collides with anything other
            // than none.
            get
            {
                if (!IsPlatformer)
                    return false;
                if (CanRidePlatform.HasValue)
                    return CanRidePlatform.Value;

                return CollType_Down != CollisionTypes.none.ToString();
            }
        }

        // We suggest if we are recognised as a player
        [JsonIgnore]
        public bool SuggestedPlayer
        {
            // An explicit Player value wins; otherwise any controllable move type counts as a
            // player.
            get
            {
                if (Player.HasValue)
                    return Player.Value;

                return IsControllable;
            }
        }

        // We suggest to block things from our owner's perspective
        [JsonIgnore]
        public bool SuggestedBlockCollider
        {
            get
            {
                if (BlockCollider.HasValue)
                    return BlockCollider.Value;

                return SuggestedPlayer || Flags.HasFlag(Flags.projectile); // Players and projectiles become blockers by default
            }
        }

        // We suggest a bunch of things when using specific MoveTypes
        [JsonIgnore]
        public bool SuggestedCamera
        {
            // An explicit Camera value wins; otherwise the camera follows whatever SuggestedPlayer
            // accepts.
            get
            {
                if (Camera.HasValue)
                    return Camera.Value;

                return SuggestedPlayer;
            }
        }

        /// <summary>
        /// An explicit AutoScroll wins; otherwise only the plain control move type scrolls.
        /// </summary>
        [JsonIgnore]
        public bool SuggestedAutoScroll =>
            AutoScroll.HasValue ? AutoScroll.Value : MoveType == MoveTypes.control;

        /// <summary>
        /// Builds the effective flag set from the stored Flags plus every suggested setting.
        /// Because Flags is an enum value, the stored field itself is not modified.
        /// </summary>
        [JsonIgnore]
        public Flags SuggestedFlags
        {
            get
            {
                var flags = Flags;
                if (SuggestedPlayer)
                    flags |= Flags.player;
                if (SuggestedCamera)
                    flags |= Flags.cameraFollow;
                if (SuggestedAutoScroll)
                    flags |= Flags.autoScroll;
                if (SuggestedAutoSpawn)
                    flags |= Flags.autoSpawn;
                if (AutoNavigate)
                    flags |= Flags.autoNavigate; // Will always navigate towards the player.
                // Only cpu, cpu_patrol, cpu_platform and cpu_path can pursue, so a stored
                // pursuesPlayer bit is dropped for every other move type.
                if (!CanPursuePlayer)
                    flags &= ~Flags.pursuesPlayer; // We override it.
                if (AutoClearChildren)
                    flags |= Flags.autoClearChildren;
                switch (MoveType)
                {
                    case MoveTypes.cpu:
                    case MoveTypes.cpu_pattern:
                    case MoveTypes.cpu_wave:
                    case MoveTypes.cpu_platform:
                    case MoveTypes.cpu_patrol:
                        flags |= Flags.moveByDefault;
                        break;
                }

                // Adds accelerate for cpu actors when any of the four axis accelerations passes
                // HasValueNotZero, and for cpu_platform actors when any horizontal ground or air
                // acceleration does. Other move types never get it here.
                if (MoveType == MoveTypes.cpu)
                    if (AccelDown.HasValueNotZero() ||
                        AccelUp.HasValueNotZero() ||
                        AccelLeft.HasValueNotZero() ||
                        AccelRight.HasValueNotZero())
                        flags |= Flags.accelerate;
                if (MoveType == MoveTypes.cpu_platform)
                    if (AccelLeft.HasValueNotZero() ||
                        AccelRight.HasValueNotZero() ||
                        AccelLeftAir.HasValueNotZero() ||
                        AccelRightAir.HasValueNotZero())
                        flags |= Flags.accelerate;

                return flags;
            }
        }

        /// <summary>
        /// Mouse control accepts ports 1–2 and falls back to 2 outside that range; other move types
        /// clamp to 0–4. Example: ControlPort 0 gives 2 for control_mouse but 0 otherwise, and
        /// ControlPort 7 gives 4 for non-mouse types.
        /// </summary>
        [JsonIgnore] public int SuggestedControlPort
        {
            get
            {
                if (MoveType == MoveTypes.control_mouse) // mouse must be between 1-2
                {
                    if (ControlPort < 1 || ControlPort > 2) return 2;
                    return Mathf.Clamp(ControlPort, 0, 2);
                }

                return Mathf.Clamp(ControlPort, 0, 4);
            }
        }

        /// <summary>
        /// Computes peak height as SpeedUp²/(2·a), where a is AccelDown (null counts as 0), minus
        /// AccelUp for control_platform_maryo. Returns null when a is not positive. Example:
        /// SpeedUp 4 and AccelDown 0.5 give 16; under maryo with AccelUp 0.25, a is 0.25 and the
        /// height is 32.
        /// </summary>
        [JsonIgnore] public double? JumpHeight
        {
            get
            {
                var downAccel = 0d;
                if (AccelDown.HasValue)
                    downAccel = AccelDown.Value;
                if (AccelUp.HasValue)
                    if (MoveType == MoveTypes.control_platform_maryo) // It does the opposite here
                        downAccel -= AccelUp.Value;

                if (downAccel <= 0)
                    return null;
                return SpeedUp * SpeedUp / downAccel / 2;
            }
            // Inverts the getter: it solves for AccelDown and adds AccelUp back for
            // control_platform_maryo, so the getter returns the assigned height. Example: height
            // 16 with SpeedUp 4 sets AccelDown to 0.5. Zero is ignored, and a null value flows
            // through the lifted arithmetic and clears AccelDown.
            set
            {
                if (value == 0) return;
                var fallAccel = SpeedUp * SpeedUp / value / 2;

                if (AccelUp.HasValue)
                    if (MoveType == MoveTypes.control_platform_maryo) // It does the opposite here
                        fallAccel += AccelUp.Value;
                AccelDown = fallAccel;
            }
        }

        /// <summary>
        /// Covers the four controllable platformer move types plus cpu_platform. It drives the
        /// diagonal handling in the direction checks and idle suggestions.
        /// </summary>
        [JsonIgnore]
        public bool IsPlatformer => IsControllablePlatformer || MoveType == MoveTypes.cpu_platform;

        /// <summary>
        /// Editor label for the AccelUp field, which each platformer control type uses for a
        /// different purpose.
        /// </summary>
        [JsonIgnore]
        public string UpAccelerationName
        {
            get
            {
                switch (MoveType)
                {
                    case MoveTypes.control_platform:
                        return "Jump Cancel Dropoff";
                    case MoveTypes.control_platform_maryo:
                        return "Jump Boost";
                    case MoveTypes.control_platform_sonyc:
                        return "Jump Cancel Speed";
                    default:
                        return "Accel Up";
                }
            }
        }

        /// <summary>
        /// Comes from ActorTimeline.LastFrame().
        /// </summary>
        public int MaxTimelineFrames => ActorTimeline.LastFrame();

        /// <summary>
        /// CanDisableDirection checks this together with the canUseParentAnim flag.
        /// </summary>
        [JsonIgnore]
        public bool CanUseParentAnim => MoveType == MoveTypes.cpu_parentlock;

        /// <summary>
        /// Nullable overrides: null lets the matching Suggested property derive a default from
        /// MoveType, while a set value always wins.
        /// </summary>
        public bool? Player;

        // Interaction:
        public bool? BlockCollider;
        public bool? CanRidePlatform;

        public bool? Camera;
        public bool? AutoScroll;

        /// <summary>
        /// Stored flags as edited. SuggestedFlags derives the effective set from these, and the
        /// legacy setters and Repair add bits here.
        /// </summary>
        public Flags Flags;

        // Interaction
        public string AttackProjectile;

        public string
            AttackProjectileAmmoVariable; // Will count as ammo condition when set, otherwise infinite ammo. value will be negative.

        public string AttackSound;
        public string JumpSound;

        // Advanced collision
        public string CollType_Left = CollisionTypes.block.ToString();
        /// <summary>
        /// Stored as CollisionTypes names rather than enum values. Repair replaces blank entries
        /// with block.
        /// </summary>
        public string CollType_Right = CollisionTypes.block.ToString();
        public string CollType_Up = CollisionTypes.block.ToString();
        public string CollType_Down = CollisionTypes.block.ToString();

        public Box CollBox = new Box(-4, -4, 8, 8);

        //
        // Diversions:
        //
        public string DivertAttack; // When attacking
        public string DivertSpawn; // onSpawn Callback
        public string DivertPlayerCollision; // When colliding with a player
        public string DivertPlayerHit; // when a player has hit them in melee AND by projectile
        public string DivertHitAgainstPlayer; // when THIS has hit a player in melee AND by projectile.
        public string DivertProjectileCollision; // When a projectile has collided
        /// <summary>
        /// Legacy input only: the getter is private and always returns null. A non-empty value is
        /// copied into DivertProjectileCollision, and an empty or null one leaves it untouched.
        /// </summary>
        public string DivertPlayerProjectileCollision // When a player's projectile has collided.
        {
            private get => null;
            set
            {
                if (!string.IsNullOrEmpty(value))
                    DivertProjectileCollision = value;
            }
        }

        public string DivertOutOfScreenLeft; // When they are off screen
        public string DivertOutOfScreenRight; // When they are off screen
        public string DivertOutOfScreenUp; // When they are off screen
        public string DivertOutOfScreenDown; // When they are off screen
        public string DivertPlatformEdge; // When walking around a platform
        public string DivertPlatformLand; // When they land on any platform

        //
        // Diversions for multi-thread timers:
        //
        public string DivertTimer;
        public int DivertTimerFrames;

        //
        // Specific actor tag
        //
        public string ActorTag = "None";

        /// <summary>
        /// Records the highest migration step applied. Repair runs every numbered step above it in
        /// order and leaves this at 7.
        /// </summary>
        public int DataVersion;

        /// <summary>
        /// Legacy input only: true adds the projectile flag, and false removes nothing.
        /// </summary>
        public bool IsPlayerProjectile
        {
            private get => false;
            set
            {
                if (value) Flags |= Flags.projectile;
            }
        }

        /// <summary>
        /// Legacy class selector mapped onto current settings; unlisted values change nothing.
        /// </summary>
        public ClassTypes ClassType
        {
            private get => ClassTypes.DefaultClass;
            set
            {
                switch (value)
                {
                    case ClassTypes._platform:
                        Flags |= Flags.rideablePlatform;
                        break;
                    case ClassTypes._camera:
                        Camera = true;
                        break;
                    // Camera is set to false explicitly so SuggestedCamera does not default to
                    // following this player.
                    case ClassTypes._playerNoCamera:
                        Player = true;
                        Camera = false;
                        break;
                    case ClassTypes._projectile:
                        Flags |= Flags.projectile;
                        break;
                    case ClassTypes._player:
                        Player = true;
                        break;
                }
            }
        }

        public ActorTimeline ActorTimeline = new ActorTimeline();

        public bool? AutoSpawn;
        public bool AutoNavigate;
        public bool DontSpawnIfTooMany;
        public bool AutoClearChildren;
        public string DivertMeleeByProjectile;
        public string DivertMeleeAgainstProjectile;
        public bool? IsAttacker;

        public string PreviewParent;

        //
        // Vars
        //
        public string[] Vars = new[] { "0", "0", "0", "0", "0", "0" }; // 0 - Accel X, 1 - Accel Y, 2 - Idle

        public int ControlPort = 1; // Used for multi-player games, as well as the mouse.

        public bool RotationEnabled;

        /// <summary>
        /// An explicit AutoSpawn wins; otherwise players and cpu_cameralock actors spawn
        /// automatically.
        /// </summary>
        [JsonIgnore]
        public bool SuggestedAutoSpawn
        {
            get
            {
                if (AutoSpawn.HasValue)
                    return AutoSpawn.Value;

                return SuggestedPlayer || MoveType == MoveTypes.cpu_cameralock;
            }
        }

        /// <summary>
        /// CanEnableDirection uses this to rule out diagonals for every type listed here except
        /// cpu_path.
        /// </summary>
        [JsonIgnore]
        public bool IsTileBased => MoveType == MoveTypes.cpu_path ||
                                   MoveType == MoveTypes.cpu_patrol ||
                                   MoveType == MoveTypes.control_tilebased;

        [JsonIgnore]
        public bool CanPursuePlayer => MoveType == MoveTypes.cpu ||
                                       MoveType == MoveTypes.cpu_patrol ||
                                       MoveType == MoveTypes.cpu_platform ||
                                       MoveType == MoveTypes.cpu_path;

        /// <summary>
        /// An explicit Player of true also counts as controllable, so SuggestedPlayer stays true
        /// for any actor marked as a player.
        /// </summary>
        [JsonIgnore]
        public bool IsControllable => MoveType == MoveTypes.control ||
                                      MoveType == MoveTypes.control_tilebased ||
                                      IsControllablePlatformer ||
                                      MoveType == MoveTypes.control_mouse ||
                                      Player.HasValue && Player.Value;

        [JsonIgnore]
        public bool IsControllablePlatformer => MoveType == MoveTypes.control_platform ||
                                                MoveType == MoveTypes.control_platform_maryo ||
                                                MoveType == MoveTypes.control_platform_sonyc ||
                                                MoveType == MoveTypes.control_platform_jetpack;

        //
        // Repairer
        //

        public bool Repair(IContainerBase ContainerBase)
        {
            // Each step that changes data sets this, and it is returned to tell the caller the
            // actor was upgraded. FixSymbol receives it by reference so it can report its own
            // changes.
            var result = false;

            // Fix the animations
            FixAnimationSet(Idles, ref result);
            FixAnimationSet(Moves, ref result);
            FixAnimationSet(Attacks, ref result);

            // Fix symbols
            DivertAttack = Functions.FixSymbol(DivertAttack, ref result);
            DivertSpawn = Functions.FixSymbol(DivertSpawn, ref result);
            DivertPlayerCollision = Functions.FixSymbol(DivertPlayerCollision, ref result);
            DivertPlayerHit = Functions.FixSymbol(DivertPlayerHit, ref result);
            DivertHitAgainstPlayer = Functions.FixSymbol(DivertHitAgainstPlayer, ref result);
            DivertProjectileCollision = Functions.FixSymbol(DivertProjectileCollision, ref result);

            DivertOutOfScreenLeft = Functions.FixSymbol(DivertOutOfScreenLeft, ref result);
            DivertOutOfScreenRight = Functions.FixSymbol(DivertOutOfScreenRight, ref result);
            DivertOutOfScreenUp = Functions.FixSymbol(DivertOutOfScreenUp, ref result);
            DivertOutOfScreenDown = Functions.FixSymbol(DivertOutOfScreenDown, ref result);

            // _control_autonavigate becomes plain control with AutoNavigate set.
            if (MoveType == MoveTypes._control_autonavigate)
            {
                MoveType = MoveTypes.control;
                AutoNavigate = true;
                result = true;
            }

            // The _special_stayonplatform bottom collision becomes a normal block with the
            // FlipXMove edge diversion.
            if (CollType_Down == CollisionTypes._special_stayonplatform.ToString())
            {
                CollType_Down = CollisionTypes.block.ToString();
                DivertPlatformEdge = "FlipXMove";
            }

            // Vars must have exactly six entries before the version steps below index Vars[3] to
            // Vars[5]. A seventh entry is read as the control port before the array is cut to six.
            if (Vars.Length != 6)
            {
                // Vars added
                if (Vars.Length >= 7) ControlPort = Functions.ToInt(Vars[6]);

                Array.Resize(ref Vars, 6);

                result = true;
            }

            // These mappings run before the version steps, so their results are seen there:
            // _cpu_ghost and cpu_pursuit_direct are cpu by the version 3 step, _cpu_parallaxlock
            // is cpu_cameralock by version 5, and _cpu_parentorbit is cpu_parentlock by version 6.
            switch (MoveType)
            {
                case MoveTypes._cpu_parentorbit:
                    MoveType = MoveTypes.cpu_parentlock;
                    RotationEnabled = true;
                    result = true;
                    break;
                case MoveTypes._cpu_ghost:
                    MoveType = MoveTypes.cpu;
                    Flags |= Flags.ghostThruWalls;
                    result = true;
                    break;
                case MoveTypes._cpu_parallaxlock:
                    MoveType = MoveTypes.cpu_cameralock;
                    result = true;
                    break;
                case MoveTypes._control_p4:
                    MoveType = MoveTypes.control;
                    ControlPort = 4;
                    Player = true;
                    result = true;
                    break;
                case MoveTypes.cpu_pursuit: // Actor no longer uses MoveType_CPU_Pursuit enum type
                    MoveType = MoveTypes.cpu_patrol;
                    Flags |= Flags.pursuesPlayer;
                    result = true;
                    break;
                case MoveTypes.cpu_pursuit_direct:
                    MoveType = MoveTypes.cpu;
                    Flags |= Flags.pursuesPlayer;
                    result = true;
                    break;
            }

            //
            // Apply version changes.
            //
            if (DataVersion < 1)
            {
                // AccelUp is seeded at three times AccelDown; a null AccelDown leaves AccelUp
                // null.
                if (MoveType == MoveTypes.control_platform)
                    AccelUp = AccelDown * 3;

                result = true;
                DataVersion = 1;
            }

            if (DataVersion < 2)
            {
                if (MoveType == MoveTypes.cpu_platform)
                {
                    AccelLeft = null;
                    AccelRight = null;
                }

                result = true;
                DataVersion = 2;
            }

            if (DataVersion < 3)
            {
                if (MoveType == MoveTypes.cpu)
                {
                    AccelLeft = null;
                    AccelRight = null;
                    AccelUp = null;
                    AccelDown = null;
                }

                result = true;
                DataVersion = 3;
            }

            // Runs after the version 2 step, so actors converted here keep their AccelLeft and
            // AccelRight.
            if (MoveType == MoveTypes._cpu_platform_accelerate)
            {
                MoveType = MoveTypes.cpu_platform;
                result = true;
            }

            // The Respawn check comes before the Reset one, so a Respawn actor passes through
            // both. It ends as Always with recycleOnDestroy, recycleToOriginalPosition and
            // onspawnAfterRecycle all set.
            if (Recycle == RecycleTypes.Respawn)
            {
                Recycle = RecycleTypes.Reset;
                Flags |= Flags.recycleOnDestroy;
                result = true;
            }

            if (Recycle == RecycleTypes.Reset)
            {
                Recycle = RecycleTypes.Always;
                Flags |= Flags.recycleToOriginalPosition | Flags.onspawnAfterRecycle;
                result = true;
            }

            if (DataVersion < 4)
            {
                DataVersion = 4;
                // A Vars[5] other than "0" moves into ActorTag, and the slot is reset to "0".
                if (Vars[5] != "0")
                {
                    ActorTag = Vars[5];
                    Vars[5] = "0";
                }

                result = true;
            }

            if (DataVersion < 5)
            {
                if (MoveType == MoveTypes.cpu_cameralock)
                {
                    NudgeX = Functions.ToInt(Vars[3]);
                    NudgeY = Functions.ToInt(Vars[4]);
                    Vars[3] = "0";
                    Vars[4] = "0";
                }

                DataVersion = 5;
                result = true;
            }

            if (DataVersion < 6)
            {
                if (MoveType == MoveTypes.cpu_parentlock)
                {
                    NudgeX = Functions.ToInt(Vars[3]);
                    NudgeY = Functions.ToInt(Vars[4]);
                    Vars[3] = "0";
                    Vars[4] = "0";
                }

                DataVersion = 6;
                result = true;
            }

            if (DataVersion < 7)
            {
                DataVersion = 7;
                ControlPort = 1;
                result = true;
            }

            // Fix collision's none value
            if (FixCollision(ref CollType_Left))
                result = true;
            if (FixCollision(ref CollType_Right))
                result = true;
            if (FixCollision(ref CollType_Up))
                result = true;
            if (FixCollision(ref CollType_Down))
                result = true;

            return result;
        }

        /// <summary>
        /// Replaces a null, empty or whitespace collision name with block.
        /// </summary>
        bool FixCollision(ref string coll)
        {
            if (string.IsNullOrWhiteSpace(coll))
                coll = CollisionTypes.block.ToString();
            return false;
        }

        /// <summary>
        /// Normalises each of the nine slots through FixSymbol, passing the caller's result flag
        /// along.
        /// </summary>
        void FixAnimationSet(Actor_AnimationSet animations, ref bool result)
        {
            for (var i = 0; i < 9; i++)
                animations[i] = Functions.FixSymbol(animations[i], ref result);
        }

        /// <summary>
        /// Replaces every slot equal to from, so duplicates are all renamed, and returns whether at
        /// least one slot changed.
        /// </summary>
        internal bool RenameAnimation(Actor_AnimationSet set, string from, string to)
        {
            var changed = false;
            for (var i = 0; i < 9; i++)
                if (set[i] == from)
                {
                    set[i] = to;
                    changed = true;
                }

            return changed;
        }
    }
}
