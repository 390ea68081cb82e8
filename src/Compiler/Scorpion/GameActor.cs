/*
 * Turns each registered actor definition into a fixed-size binary record for the cartridge. The
 * constructor gives an actor the next sequential numeric ID, records the name in the debug table
 * and registers a VM constant and an entry in the compiler's actor map. ExportAll then walks that
 * map in ID order and calls Export on each actor. Export fills the record from speeds, flags,
 * collision, animations and label offsets, and stores the var, pattern and attack bytes through
 * FindOrAddRange on shared compiler buffers. A running maximum platform velocity is passed by
 * reference through every Export call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaZa;
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.VM;
using Scorpion.Entities;

namespace Scorpion.Export {
    public class GameActor {
        public string ID;
        public short NumericID;
        public ActorContainer Container;

        /// <summary>
        /// Builds a fresh default Actor on every read when there is no container, so values written
        /// through it are not kept.
        /// </summary>
        public Actor Data {
            get {
                if (Container == null) return new Actor();
                return Container.Data;
            }
        }

        public GameActor() { }

        public GameActor(string id, ActorContainer container, DebugDatabase debug) {
            ID = id.TrimToLowerInvariant();
            // The count is read before this actor is added, so the first actor gets 0 and the next
            // gets 1. Get also returns 0 for unknown names, and Export treats only IDs above 0 as
            // a real projectile.
            NumericID = (short)(Compiler_Base.Instance.Actors.Count);
            Container = container;
            // Maps the numeric ID back to the normalised name for debugging.
            debug.Actors[NumericID] = ID;
            new VM_Constant(ID, NumericID, "actor");
            Compiler_Base.Instance.Actors.Add(ID, this);
            // Runs only after the actor is registered in the map and as a VM constant.
            Container.SanityChecks();
        }

        internal static CartridgeBank ExportAll(Compiler_Base compiler, List<byte> projectBytes = null) {
            List<byte> actorBytes = new List<byte>();
            double platformSnap = 0;
            // Ordering by NumericID makes the records follow the numeric IDs that scripts receive
            // as constants.
            foreach (GameActor actor in compiler.Actors.Values.OrderBy(p => p.NumericID)) {
                actorBytes.AddRange(actor.Export(compiler, ref platformSnap));
            }
            compiler.Log.AppendLine("Actor Count: " + compiler.Actors.Count);
            compiler.Log.AppendLine("Actor Data Size: " + actorBytes.Count);
            // When a project buffer is given, the actor data is appended to it and no bank is
            // made. Otherwise the data becomes its own uncrunched "PA" bank.
            if (projectBytes != null) {
                projectBytes.AddRange(actorBytes);
                return null;
            } else return compiler.Cartridge.AddBank("PA", 0, actorBytes.ToArray(), CrunchMode.NoCrunch, "Project actors");
        }

        /// <summary>
        /// Returns one actor record. Actor 0 only gets its var data and attack record; every other
        /// field is filled only when NumericID is above 0.
        /// </summary>
        internal IEnumerable<byte> Export(Compiler_Base compiler, ref double PlatformSnap) {
            CaldaZa.Scorpion_ActorData actorData = new CaldaZa.Scorpion_ActorData();
            CaldaZa.Scorpion_VarData varData = GetVarData();
            actorData.VarData = Compiler_Base.Instance.MiscBytes.FindOrAddRange(varData.GetBytes(CaldaZa.Scorpion_VarData.SizeOf).ToList(), 2);
            // Gives 0 when the attack projectile name is blank or not a registered actor.
            short projectileId = Get(Data.AttackProjectile);
            List<byte> patternBytes = getPatternBytes();
            CaldaZa.Scorpion_AttackData attackData = new CaldaZa.Scorpion_AttackData {
                PatternData = Compiler_Base.Instance.DataBucket.FindOrAddRange(patternBytes, 2),
                PatternCount = (CaldaZa.BlitzWord)patternBytes.Count
            };
            // Offsets go through a byte cast, so a negative offset such as -2 is stored as 254.
            for (int i = 0; i < 9; i++) attackData.O[i] = new Scorpion_VectorInt { X = (byte)Data.ProjectileOffsets[i].x, Y = (byte)Data.ProjectileOffsets[i].y };
            if (NumericID > 0) {
                actorData.Tag = (CaldaZa.BlitzWord)Compiler_Base.ParseTag(Container.SuggestedTag);
                // An actor counts as attacking if it has an attack divert, a projectile, or a
                // valid attack animation in any of the nine directions (checked below).
                bool hasAttack = (!string.IsNullOrWhiteSpace(Data.DivertAttack) || projectileId > 0);
                string[] idleAnim = Data.SuggestedIdles();
                string[] moveAnim = Data.SuggestedMoves();
                string[] attackAnim = Data.SuggestedAttacks();
                int invalid = 0;
                Container.CheckValidDirection();
                for (int dir = 0; dir < 9; dir++) {
                    hasAttack = hasAttack || Manager.Instance.ValidAnimation(attackAnim[dir]);
                }
                Container.CheckDefaultAnimation();
                for (int dir = 0; dir < 9; dir++) {
                    // Bit n is set when direction n is invalid. For example, if directions 0 and 2
                    // are invalid, the mask is 1 | 4 = 5.
                    if (Data.DirectionInvalid((LookDirs)dir)) invalid |= 1 << dir;
                }
                // Starts from the suggested flags; extra bits are OR'd in below only under the
                // stated project and actor conditions.
                actorData.Flags = (int)Data.SuggestedFlags;
                if (Compiler_Base.Instance.AnyPlatformActors)
                    if (Data.SuggestedCanRidePlatform) actorData.Flags.value |= 4;
                if (Data.IsPlatformer && Compiler_Base.Instance.CanUseSlopes) {
                    if (Data.CollType_Down != CollisionTypes.none.ToString())
                        actorData.Flags.value |= 2048;
                }
                if (projectileId > 0) {
                    attackData.Projectile = (CaldaZa.BlitzWord)projectileId;
                    attackData.Projectile |= (short)Data.ShootDirType;
                }
                attackData.ASound = (CaldaZa.BlitzWord)GameSound.Get(Data.AttackSound);
                attackData.JumpSound = (CaldaZa.BlitzWord)GameSound.Get(Data.JumpSound);
                actorData.InvalidDirections = invalid;
                // The sign carries the don't-spawn option: a limit of 5 is stored as -5 when
                // DontSpawnIfTooMany is set.
                actorData.MaxEntities = (CaldaZa.BlitzByte)(Data.DontSpawnIfTooMany ? -Data.MaxEntities : Data.MaxEntities);
                actorData.ZOrder = (CaldaZa.BlitzWord)Data.ZOrder;
                actorData.LeftSpeed = Container.SuggestedSpeedLeft;
                actorData.RightSpeed = Container.SuggestedSpeedRight;
                actorData.UpSpeed = Container.SuggestedSpeedUp;
                actorData.DownSpeed = Container.SuggestedSpeedDown;
                // Unset side accelerations default to 0 for cpu_wave and to 256 otherwise. Actors
                // with no side acceleration always get 256.
                if (Container.HasNoSideAcceleration) {
                    actorData.LeftAccel = 256;
                    actorData.RightAccel = 256;
                } else if (Data.MoveType == MoveTypes.cpu_wave) {
                    actorData.LeftAccel = Data.AccelLeft.HasValue ? Data.AccelLeft.Value : 0;
                    actorData.RightAccel = Data.AccelRight.HasValue ? Data.AccelRight.Value : 0;
                } else {
                    actorData.LeftAccel = Data.AccelLeft.HasValue ? Data.AccelLeft.Value : 256;
                    actorData.RightAccel = Data.AccelRight.HasValue ? Data.AccelRight.Value : 256;
                }
                actorData.DownAccel = Container.GetDownAcceleration;
                actorData.UpAccel = Container.GetUpAcceleration;
                // This field is shared. Platformers store their left air acceleration in it, and
                // other actors store their rotation speed.
                if (Data.IsPlatformer) {
                    actorData.LRotationSpeed = Data.AccelLeftAir.HasValue ? Data.AccelLeftAir.Value : 256;
                } else actorData.LRotationSpeed = Data.RotationSpeed;
                actorData.RightAccelAir = Container.GetRightAccelAir();
                float adjust = ProjectManager.ProjectContainer.SpeedAdjust;
                float adjust2 = adjust * adjust;
                // An acceleration equal to its speed is scaled once by the speed adjust, and any
                // other is scaled by its square. For example, with an adjust of 1.2, an
                // acceleration of 256 against a speed of 256 becomes 307.2, while 64 against 256
                // becomes 92.16.
                actorData.LeftAccel *= (actorData.LeftAccel.value == actorData.LeftSpeed.value) ? adjust : adjust2;
                actorData.RightAccel *= (actorData.RightAccel.value == actorData.RightSpeed.value) ? adjust : adjust2;
                actorData.UpAccel *= (actorData.UpAccel.value == actorData.UpSpeed.value) ? adjust : adjust2;
                actorData.DownAccel *= (actorData.DownAccel.value == actorData.DownSpeed.value) ? adjust : adjust2;
                if (Data.IsPlatformer) {
                    actorData.LRotationSpeed *= (actorData.LRotationSpeed.value == actorData.LeftSpeed.value) ? adjust : adjust2;
                }
                if (Data.MoveType != MoveTypes.cpu_cameralock) {
                    actorData.RightAccelAir *= (actorData.RightAccelAir.value == actorData.RightSpeed.value) ? adjust : adjust2;
                }
                // Speeds are scaled only after the acceleration comparisons above, because those
                // equality tests need the unscaled speeds.
                actorData.LeftSpeed *= adjust;
                actorData.RightSpeed *= adjust;
                actorData.UpSpeed *= adjust;
                actorData.DownSpeed *= adjust;
                double platformVelocity = 0;
                if (Data.Flags.HasFlag(Flags.rideablePlatform)) {
                    // The velocity is worked out from the already scaled speeds. With an up speed
                    // of 1.5 and a down speed of 2.2, it is max(2, 3) + 1 = 4. PlatformSnap keeps
                    // the largest value across all exported actors.
                    platformVelocity = Math.Max(Math.Ceiling(actorData.UpSpeed), Math.Ceiling(actorData.DownSpeed))+1;
                } else if (Data.SuggestedCanRidePlatform) {
                    platformVelocity = (Math.Ceiling(actorData.DownSpeed)+1);
                }
                if (platformVelocity > PlatformSnap) PlatformSnap = platformVelocity;
                // Non-platformer rotation speed is scaled once, linearly. For cpu_cameralock
                // actors it stays unscaled.
                if (Data.MoveType != MoveTypes.cpu_cameralock && !Data.IsPlatformer) {
                    actorData.LRotationSpeed *= adjust;
                }
                // Frame counts are clamped to at least 1, so a zero or negative setting still
                // gives a one-frame timer.
                actorData.TimerResetTime = (CaldaZa.BlitzWord)Mathf.Max(1, ProjectManager.ProjectContainer.FixFrames(Data.DivertTimerFrames, 0));
                if (hasAttack) {
                    attackData.Delay = (CaldaZa.BlitzWord)Mathf.Max(1, ProjectManager.ProjectContainer.FixFrames(Data.AttackDelay, 0));
                }
                // Rejects a stored move type that is not a defined enum value before it is written
                // to the record.
                if (!Enum.IsDefined(typeof(MoveTypes), Data.MoveType)) throw new SimpleException("Temporary error: Unknown movement type for actor " + ID + ". You may need to select a different movement type, and select the correct one again.");
                actorData.RecycleMode = (CaldaZa.BlitzByte)(int)Container.SuggestedRecycle;
                bool blockcollider = false;
                // Only set when at least one block in the dictionary has special collision for
                // this actor's kind (player or other actor).
                if (Data.SuggestedBlockCollider) {
                    if (Data.SuggestedPlayer) blockcollider = Manager.Instance.BlockDictionary.Values.Any(p => p.SpecialPlayerCollision);
                    else blockcollider = Manager.Instance.BlockDictionary.Values.Any(p => p.SpecialActorCollision);
                }
                if (blockcollider) actorData.Flags.value |= 16;
                MoveTypes type = Data.MoveType;
                actorData.MoveType = (CaldaZa.BlitzWord)(int)type;
                actorData.CollType_Left = (byte)compiler.GetCollision(ID, Data.CollType_Left, Data.DivertTimer);
                actorData.CollType_Right = (byte)compiler.GetCollision(ID, Data.CollType_Right, Data.DivertTimer);
                actorData.CollType_Up = (byte)compiler.GetCollision(ID, Data.CollType_Up, Data.DivertTimer);
                actorData.CollType_Down = (byte)compiler.GetCollision(ID, Data.CollType_Down, Data.DivertTimer);

                actorData.LookDir = (CaldaZa.BlitzByte)(int)Data.DefaultLookDir;

                HashSet<string> uniqueAnims = new HashSet<string>();
                // Idle and walk sets fill in missing directions from their neighbours. Attack
                // animations are left as given and are not added to the name set.
                actorData.Anims_Idle = AddAnimSet(idleAnim, uniqueAnims, ID, true);
                actorData.Anims_Walk = AddAnimSet(moveAnim, uniqueAnims, ID, true);
                attackData.Anims = AddAnimSet(attackAnim, null, ID, false);

                int collLabel = VM_Label.TryGetOffsetSafe(Data.DivertPlayerCollision, "Collision for " + ID);
                int projCollLabel = VM_Label.TryGetOffsetSafe(Data.DivertProjectileCollision, "Projectile collision for " + ID);
                // An offset above 0 counts as a resolved collision handler.
                if (collLabel > 0 || Data.SuggestedFlags.HasFlag(Flags.player)) {
                    actorData.CollisionMask |= 1;
                }
                if (projCollLabel > 0 || Data.SuggestedFlags.HasFlag(Flags.projectile)) {
                    actorData.CollisionMask |= 2;
                }
                attackData.MeleeByPlayerDivert = VM_Label.TryGetOffsetSafe(Data.DivertPlayerHit, "Melee by player " + ID);
                attackData.MeleeAgainstPlayerDivert = VM_Label.TryGetOffsetSafe(Data.DivertHitAgainstPlayer, "Melee against player for " + ID);
                attackData.MeleeByProjectileDivert = VM_Label.TryGetOffsetSafe(Data.DivertMeleeByProjectile, "Melee by projectile for " + ID);
                attackData.MeleeAgainstProjectileDivert = VM_Label.TryGetOffsetSafe(Data.DivertMeleeAgainstProjectile, "Melee against projectile for " + ID);
                attackData.Divert = VM_Label.TryGetOffsetSafe(Container.GenerateAttackCodeblockName, "Autogen attack for " + ID);
                actorData.PlayerCollisionDivert = collLabel;
                actorData.ProjectileDivert = projCollLabel;
                actorData.SpawnDivert = VM_Label.TryGetOffsetSafe(Data.DivertSpawn, "Actor spawn for " + ID);
                actorData.TimerDivert = VM_Label.TryGetOffsetSafe(Data.DivertTimer, "Actor ontimer for " + ID);
                actorData.OutOfScreen = VM_Label.TryGetOffsetSafe(Container.GenerateOutOfScreenCodeblockName, "Autogen out of screen for " + ID);

                actorData.PlatformEdgeDivert = VM_Label.TryGetOffsetSafe(Data.DivertPlatformEdge, "Platform edge reached for " + ID);
                actorData.PlatformLandDivert = VM_Label.TryGetOffsetSafe(Data.DivertPlatformLand, "Platform landed for " + ID);

                // Only these three movement types get a non-zero predraw mask.
                switch (Data.MoveType) {
                    case MoveTypes.control_mouse: actorData.PredrawMask = (byte)(0x01 | 0x10); break;
                    case MoveTypes.cpu_cameralock:
                        actorData.PredrawMask = 0x01;
                        if (Data.RotationSpeed != 0) actorData.PredrawMask += 0x08;
                        break;
                    case MoveTypes.cpu_parentlock:
                        actorData.PredrawMask = 0x02;
                        if (Container.IsRotation) actorData.PredrawMask = 0x02 + 0x04;
                        break;
                    default: actorData.PredrawMask = 0x00; break;
                }

                // Edges are inclusive. For a box with X -4 and width 8, the left edge is -4, the
                // right edge is 3, CenterX is 0 and the stored width is 7.
                int actW = Data.CollBox.Width - 1, actH = Data.CollBox.Height - 1,
                    actXL = Data.CollBox.X,
                    actXR = (Data.CollBox.X + actW),
                    actYU = Data.CollBox.Y,
                    actYD = (Data.CollBox.Y + actH);
                // Each edge must fit in a signed byte before the byte casts below, which store
                // negative values in two's complement.
                if (actXL < -128) throw new SimpleException("Collision box on actor " + ID + " is too far to the left. The left edge must be greater than -129");
                if (actXR > 127) throw new SimpleException("Collision box on actor " + ID + " is too far to the right (or too wide). The right edge must be less than 128.");
                if (actYU < -128) throw new SimpleException("Collision box on actor " + ID + " is too far up. The top edge must be greater than -129");
                if (actYD > 127) throw new SimpleException("Collision box on actor " + ID + " is too far down (or too tall). The bottom edge must be less than 128.");

                actorData.CollOffset = new CaldaZa.Scorpion_Offset() {
                    Left = (byte)actXL,
                    Right = (byte)actXR,
                    Up = (byte)actYU,
                    Down = (byte)actYD,
                    CenterX = (byte)(actXL + Data.CollBox.Width / 2),
                    CenterY = (byte)(actYU + Data.CollBox.Height / 2),
                    Width = (byte)actW,
                    Height = (byte)actH,
                };
            }
            // Written for every actor, including ID 0, so each record points to an attack block.
            actorData.Attack = (CaldaZa.BlitzLong)Compiler_Base.Instance.AttackBytes.FindOrAddRange(attackData.GetBytes(CaldaZa.Scorpion_AttackData.SizeOf).ToList(), 88);
            return actorData.GetBytes(CaldaZa.Scorpion_ActorData.SizeOf);
        }

        /// <summary>
        /// Encodes a cpu_pattern timeline as per-frame movement deltas. Other move types give an
        /// empty list.
        /// </summary>
        private List<byte> getPatternBytes() {
            List<byte> result = new List<byte>();
            if (Data.MoveType == MoveTypes.cpu_pattern) {
                Vector2 runningPos = Vector2.zero;
                Vector2 prevPos = Vector2.zero;
                ActorTimeline scaledTimeline = Data.ActorTimeline.ScaleAndClone((int)ProjectManager.ProjectContainer.Data.OutputSpeed, (int)ProjectManager.ProjectContainer.Data.LogicSpeed);
                List<int> frames = new List<int>();
                for (int i = 1; i <= Data.MaxTimelineFrames; i++) frames.Add(i);
                // Ping-pong appends the frames in reverse, so the last frame appears twice in a
                // row and frame 1 closes the cycle.
                if (scaledTimeline.PingPong) for (int i = Data.MaxTimelineFrames; i >= 1; i--) frames.Add(i);
                foreach (int frame in frames) {
                    Vector2 nextPos = scaledTimeline.GetPosition(frame);
                    string nextEvent = scaledTimeline.GetEvent(frame);
                    // Adds the new movement to any remainder not yet written by earlier frames.
                    runningPos += (nextPos - prevPos);
                    int x, y;
                    // Small moves with no event fit in one byte. The high bit stays clear because
                    // x + 4 is at most 7.
                    if (runningPos.x <= 3 && runningPos.x >= -4 && runningPos.y <= 7 && runningPos.y >= -8 && nextEvent.IsNullOrWhiteSpace()) {
                        x = Mathf.RoundToInt(Mathf.Clamp(runningPos.x, -4, 3));
                        y = Mathf.RoundToInt(Mathf.Clamp(runningPos.y, -8, 7));
                        // For example, a move of (2, -3) becomes (6 << 4) | 5 = 0x65.
                        byte bx = (byte)(((x + 4) & 0x0F) << 4);
                        byte by = (byte)((y + 8) & 0x0F);
                        result.Add((byte)(bx | by));
                    } else {
                        // Larger moves or frames with an event use the long form. Parts beyond
                        // -64..63 are clamped, and the rest carries over in runningPos.
                        x = Mathf.RoundToInt(Mathf.Clamp(runningPos.x, -64, 63));
                        y = Mathf.RoundToInt(Mathf.Clamp(runningPos.y, -64, 63));
                        // The high bit on the first byte marks a long entry.
                        result.Add((byte)(x + 64 | 0x80));
                        if (nextEvent.IsNullOrWhiteSpace()) {
                            result.Add((byte)(y + 64));
                        } else {
                            result.Add((byte)(y + 64 | 0x80)); // Set high bit of y-value to mark "there's something special here"
                            if (result.Count % 2 == 1) result.Add(0); // Gotta be long-aligned
                            result.AddLong(VM_Label.TryGetOffsetSafe(nextEvent, "Pattern event for " + ID));
                        }
                    }

                    // Only the rounded amount that was written is removed. For example, an x of
                    // 2.4 writes 2 and carries 0.4 to the next frame.
                    runningPos.x -= x;
                    runningPos.y -= y;
                    prevPos = nextPos;
                }
            }
            return result;
        }


        /// <summary>
        /// Each of the six actor variables is parsed as a tag. The origin nudge is left at its
        /// default when there is no container.
        /// </summary>
        internal CaldaZa.Scorpion_VarData GetVarData() {
            CaldaZa.Scorpion_VarData dat = new CaldaZa.Scorpion_VarData {
                Var1 = Compiler_Base.ParseTag(Data.Vars[0]),
                Var2 = Compiler_Base.ParseTag(Data.Vars[1]),
                Var3 = Compiler_Base.ParseTag(Data.Vars[2]),
                Var4 = Compiler_Base.ParseTag(Data.Vars[3]),
                Var5 = Compiler_Base.ParseTag(Data.Vars[4]),
                Var6 = Compiler_Base.ParseTag(Data.Vars[5]),
                Controller = (CaldaZa.BlitzWord)Data.SuggestedControlPort
            };
            if (Container != null) {
                dat.OriginX = (CaldaZa.BlitzWord)Container.SuggestedNudgeX(0);
                dat.OriginY = (CaldaZa.BlitzWord)Container.SuggestedNudgeY(0);
            }
            return dat;
        }

        public static CaldaZa.Scorpion_Box AddBox(Box value, Box defaultValue) {
            // A width of 0 means unset, so the default box is used. Width and height are stored
            // minus one, so 16 is written as 15.
            if (value.Width == 0) value = defaultValue;
            return new CaldaZa.Scorpion_Box { X = (byte)value.X, Y = (byte)value.Y, Width = (byte)(value.Width - 1), Height = (byte)(value.Height - 1) };
        }

        /// <summary>
        /// Converts animation names to numeric IDs, adding non-blank names to the set when one is
        /// given.
        /// </summary>
        private static CaldaZa.BlitzLong[] AddAnimSet(string[] animSet, HashSet<string> hashSet, string actor, bool fixInvalidDirections) {
            CaldaZa.BlitzLong[] result = new CaldaZa.BlitzLong[animSet.Length];
            for (int i = 0; i < animSet.Length; i++) {
                if (hashSet != null && !string.IsNullOrWhiteSpace(animSet[i])) hashSet.Add(animSet[i]);
                result[i] = (CaldaZa.BlitzLong)GameAnimation.GetAnimationNumericID(animSet[i], actor);
            }
            // Fixes run in place and in this order, so a direction repaired earlier can serve as
            // the source for a later one.
            if (fixInvalidDirections) {
                result[(int)LookDirs.upleft] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.upleft);
                result[(int)LookDirs.up] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.up);
                result[(int)LookDirs.upright] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.upright);
                result[(int)LookDirs.right] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.right);
                result[(int)LookDirs.downright] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.downright);
                result[(int)LookDirs.down] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.down);
                result[(int)LookDirs.downleft] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.downleft);
                result[(int)LookDirs.left] = (CaldaZa.BlitzLong)AttemptFixLookDirection(result, LookDirs.left);
            }
            return result;
        }

        /// <summary>
        /// Returns the entry unchanged if it is set. Otherwise it starts at the direction before
        /// this one in the cycle upleft, up, upright, right, downright, down, downleft, left, and
        /// walks forward until it finds a non-zero entry.
        /// </summary>
        private static int AttemptFixLookDirection(CaldaZa.BlitzLong[] result, LookDirs lookDir) {
            if ((int)result[(int)lookDir] != 0) return (int)result[(int)lookDir];
            LookDirs next = LookDirs.upleft;
            switch (lookDir) {
                case LookDirs.upleft: next = LookDirs.left; break;
                case LookDirs.up: next = LookDirs.upleft; break;
                case LookDirs.upright: next = LookDirs.up; break;
                case LookDirs.right: next = LookDirs.upright; break;
                case LookDirs.downright: next = LookDirs.right; break;
                case LookDirs.down: next = LookDirs.downright; break;
                case LookDirs.downleft: next = LookDirs.down; break;
                case LookDirs.left: next = LookDirs.downleft; break;
                default: break;
            }

            // For example, with up and upleft both missing and upright set, fixing up checks
            // upleft, then up, and returns upright's ID.
            while ((int)result[(int)next] == 0) {
                switch (next) {
                    case LookDirs.upleft:
                        next = LookDirs.up;
                        break;
                    case LookDirs.up:
                        next = LookDirs.upright;
                        break;
                    case LookDirs.upright:
                        next = LookDirs.right;
                        break;
                    case LookDirs.right:
                        next = LookDirs.downright;
                        break;
                    case LookDirs.downright:
                        next = LookDirs.down;
                        break;
                    case LookDirs.down:
                        next = LookDirs.downleft;
                        break;
                    case LookDirs.downleft:
                        next = LookDirs.left;
                        break;
                    case LookDirs.left:
                        next = LookDirs.upleft;
                        break;
                }
            }

            return (int)result[(int)next];
        }

        /// <summary>
        /// Matches names case-insensitively and without surrounding spaces. Any failure, including
        /// an unknown name, gives 0.
        /// </summary>
        internal static short Get(string ID) {
            try {
                return Compiler_Base.Instance.Actors[ID.TrimToLowerInvariant()].NumericID;
            } catch (Exception) {
                return 0;
            }
        }
    }
}
