using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Newtonsoft.Json;
using Scorpion;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Box = Scorpion.Entities.Box;

namespace Scorpion.Entities
{
    using static CodeBlockCommand;

    /// <summary>
    /// Root? A trigger relies on a codeblock.
    /// 
    /// </summary>
    [Serializable]
    public class CodeBlock : IRepairable
    {
        public int CompileOrder;

        /// <summary>
        /// List of Commands,
        /// </summary>
        public List<CodeBlockCommand> Commands = new List<CodeBlockCommand>();

        /// <summary>
        /// When this is 0, Repair first derives each old variable's VariableType from IsConstant
        /// and then sets it to 1.
        /// </summary>
        public int DataVersion;

        /// <summary>
        /// int.MaxValue keeps generated blocks out of Repair's DataVersion == 0 migration.
        /// </summary>
        public static CodeBlock AutoGen()
        {
            return new CodeBlock() { DataVersion = int.MaxValue };
        }

        // variables need to not happen in code blocks

        private List<CodeBlockVariable> _oldVariables = new List<CodeBlockVariable>();

        /// <summary>
        /// The getter is private, so outside code can only assign this list; Repair drains it into
        /// Commands and then clears it.
        /// </summary>
        public List<CodeBlockVariable> Variables { private get => _oldVariables; set => _oldVariables = value; }


        /// <summary>
        /// Returns a new list of enabled Variable-category commands. Disabled ones, such as those
        /// from Add_Comment, are excluded.
        /// </summary>
        internal List<CodeBlockCommand> GetVariables()
        {
            return Commands.Where(p=>p.Category == CodeBlockCommand.Categories.Variable && p.Disabled == false).ToList();
        }


        #region Quick add

        /// <summary>
        /// The value is stored as its ToString text, so Add_Variable("lives", 3) stores Expression
        /// "3". A null value throws.
        /// </summary>
        internal void Add_Variable(string variableName, object value)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Variable = variableName,
                Expression = value.ToString(),
                Category = CodeBlockCommand.Categories.Variable,
                VariableType = VariableTypes.Variable
            });
        }

        internal void Add_Constant(string constantName, object value)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Variable = constantName,
                Expression = value.ToString(),
                Category = CodeBlockCommand.Categories.Variable,
                VariableType = VariableTypes.Constant
            });
        }

        /// <summary>
        /// The command starts with no explicit conditions, and FilteredConditions creates the first
        /// one when the list is too short. Index 0 is therefore always available to fill before the
        /// command is appended.
        /// </summary>
        internal void Add_If(string variable, Comparisons comparison, object expression)
        {
            var cmd = new CodeBlockCommand()
            {
                Category = Categories.Conditional,
                ConditionType = CodeBlockCommand.ConditionalOperationTypes.Condition,
            };
            var condition = cmd.FilteredConditions()[0];
            condition.Comparison = comparison;
            condition.LeftSide = variable;
            condition.RightSide = expression.ToString();
            Commands.Add(cmd);
        }


        /// <summary>
        /// Uses the given list itself as the command's Conditions. Later changes to that list are
        /// visible in the command.
        /// </summary>
        internal void Add_If(List<CodeblockCommandCondition> conditions)
        {
            var cmd = new CodeBlockCommand()
            {
                Category = Categories.Conditional,
                ConditionType = CodeBlockCommand.ConditionalOperationTypes.Condition,
                Conditions = conditions
            };
            
            Commands.Add(cmd);
        }

        /// <summary>
        /// Appends a Base Return command, the same as the one Add_Return appends.
        /// </summary>
        internal void Add_Game()
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Return,
            });
        }

        /// <summary>
        /// Appends a Base Quit command.
        /// </summary>
        internal void Add_End()
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Quit,
            });
        }



        internal void Add_Return()
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Return,
            });
        }

        /// <summary>
        /// Closes the most recent Add_If. The generators below always call it after the body of
        /// each conditional, including nested ones.
        /// </summary>
        internal void Add_EndIf()
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Conditional,
                ConditionType = CodeBlockCommand.ConditionalOperationTypes.EndCondition,
            });
        }

        /// <summary>
        /// Appends an Advanced command for the given core type. GenerateFrameEventCodeblock uses it
        /// to request animation sync.
        /// </summary>
        private void Add_Advanced(CoreTypes type)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Advanced,
                CoreType = type,
            });
        }

        /// <summary>
        /// The variable name is lower-cased and the expression is stored as text. For example,
        /// Add_Set("Block_Collision", true) gives Variable "block_collision" and Expression "True".
        /// </summary>
        internal void Add_Set(string variable, object expression)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.SetVariable,
                Variable = variable.ToLowerInvariant(),
                Expression = expression.ToString(),
            });
            
        }

        internal void Add_LoadLevel(string level)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Level,
                LevelOperationType = CodeBlockCommand.LevelOperationTypes.LoadLevel,
                Level = level
            });

        }

        /// <summary>
        /// The label is normalized with StandardizeSymbol before it is stored in Goto, and
        /// Add_Gosub does the same.
        /// </summary>
        internal void Add_Goto(string label)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Goto,
                Goto = label.StandardizeSymbol()
            });
        }


        private void Add_Inline(string label)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.InlineCodeblock,
                Goto = label.StandardizeSymbol()
            });
        }

        internal void Add_Gosub(string label)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Gosub,
                Goto = label.StandardizeSymbol()
            });
        }

        /// <summary>
        /// Appends a Gosub when the target block passes VerifyGosubYields_Inner, or a Goto when
        /// that check throws. Appends nothing at all when the label is not in CodeBlockDictionary.
        /// </summary>
        internal void Add_Gosub_Or_Goto(string label)
        {
            label = label.StandardizeSymbol();
            var cmd =new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Gosub,
                Goto = label.StandardizeSymbol()
            };
            // An unknown label returns here without adding any command. Callers cannot detect this
            // from the return value.
            if (Singleton<Manager>.Instance.CodeBlockDictionary.ContainsKey(label)==false) return;

            // The exception serves as the signal. Any failure inside the check downgrades the
            // command to a Goto, and a fresh visited set is used for each check.
            try
            {
                HashSet<string> VisitedLabels = new HashSet<string>();
                Singleton<Manager>.Instance.CodeBlockDictionary[label].VerifyGosubYields_Inner("NA",0,VisitedLabels);
            }
            catch (Exception)
            {
                cmd.BasicOperationType = CodeBlockCommand.BasicOperationTypes.Goto;
            }
            Commands.Add(cmd);
        }

        /// <summary>
        /// frames is stored as text, so the default 0 becomes "0".
        /// </summary>
        internal void Add_Panel(string name, int frames = 0, bool waitForFireHit = false)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Display,
                DisplayOperationType = CodeBlockCommand.DisplayOperationTypes.SetPanel,
                Panel = name,
                Frames = frames.ToString(),
                WaitForFireHit =waitForFireHit,
            });
        }

        internal void Add_PanelBottom(string name)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Display,
                DisplayOperationType = CodeBlockCommand.DisplayOperationTypes.SetPanelBottom,
                Panel = name
            });
        }

        internal void Add_Anim5(string name)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Display,
                DisplayOperationType = CodeBlockCommand.DisplayOperationTypes.PlayAnim5,
                Expression = name
            });
        }


        /// <summary>
        /// Comment-only commands are marked Disabled, so they are excluded from GetVariables.
        /// </summary>
        internal void Add_Comment(string comment)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.CommentOnly,
                Comment = comment,
                Disabled = true,
            });
        }

        internal void Add_FadeOut()
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Palette,
                PaletteOperationType = CodeBlockCommand.PaletteOperationTypes.FadeOut,
            });
        }

        internal void Add_FadeIn()
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Palette,
                PaletteOperationType = CodeBlockCommand.PaletteOperationTypes.FadeIn,
            });
        }

        /// <summary>
        /// The delay goes into Frames as text, so Add_Wait(30) stores "30".
        /// </summary>
        internal void Add_Wait(int delay)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Base,
                BasicOperationType = CodeBlockCommand.BasicOperationTypes.Wait,
                Frames = delay.ToString(),
            });
        }

        internal void Add_Music(string song)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Audio,
                AudioOperationType = CodeBlockCommand.AudioOperationTypes.PlayMusic,
                Music = song,
            });
        }


        /// <summary>
        /// The category chooses whose position is set. The Spawn frame event passes Categories.New
        /// to move the newly spawned actor.
        /// </summary>
        internal void Add_SetPosition(CodeBlockCommand.Categories category, object x, object y)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = category,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.SetPosition,
                XPosition = x.ToString(),
                YPosition = y.ToString(),
            });
        }


        private void Add_SetDirection(CodeBlockCommand.Categories category, LookMoveDirs dir)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = category,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.SetDirection,
                LookDirection = dir,
            });
        }
    	
    	/// <summary>
    	/// The angle goes into Expression alongside the X and Y speed texts.
    	/// </summary>
    	private void Add_SetSpeed(CodeBlockCommand.Categories category, string XSpeed, string YSpeed, string Angle)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = category,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.SetSpeed,
                XFloat = XSpeed,
    			YFloat = YSpeed,
    			Expression = Angle,
            });
        }

        /// <summary>
        /// Coordinates are stored as text through ToString, so expressions can be passed as
        /// strings.
        /// </summary>
        internal void Add_SpawnOnBlock(object x, object y, string name)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Level,
                LevelOperationType = CodeBlockCommand.LevelOperationTypes.SpawnOnBlock,
                XPosition = x.ToString(),
                YPosition = y.ToString(),
                ActorType = name,
            });
        }

        /// <summary>
        /// Uses the given category with SpawnChildActor. A following New-category command can then
        /// adjust the spawned actor.
        /// </summary>
        internal void Add_SpawnOnActor(CodeBlockCommand.Categories category, string name)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = category,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.SpawnChildActor,
                ActorType = name,
            });
        }

        internal void Add_SetBlock(int x, int y, string name)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Level,
                LevelOperationType = CodeBlockCommand.LevelOperationTypes.SetBlock,
                XPosition = x.ToString(),
                YPosition = y.ToString(),
                NewBlock = name,
            });
        }

        internal void Add_SetActor(CodeBlockCommand.Categories category, string type, bool resetMovement, bool resetAnimation)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = category,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.SetType,
                ActorType = type,
                ResetMovement = resetMovement,
                ResetAnimations = resetAnimation
            });
        }

        /// <summary>
        /// An optional period goes into Expression and defaults to the empty string.
        /// </summary>
        internal void Add_Sound(string sound, string period = "")
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Audio,
                AudioOperationType = CodeBlockCommand.AudioOperationTypes.PlaySound,
                SuggestedSound = sound,
                Expression = period,
            });
        }

        /// <summary>
        /// Offsets are relative to the actor. A box with X 8 and Y -16 gives XPosition "actor_x+8"
        /// and YPosition "actor_y+-16", and the width and height are stored as text.
        /// </summary>
        internal void Add_MeleeBox(Box box)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Actor,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.Melee,
                XPosition = "actor_x+" + box.X.ToString(),
                YPosition = "actor_y+" + box.Y.ToString(),
                Width = box.Width.ToString(),
                Height = box.Height.ToString(),
            });
        }

        internal void Add_SetAnimation(Categories category, string animation, string frames, bool loop, bool autoflip)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = category,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.SetAnimation,
                Animation = animation,
                Frames = frames,
                LoopAnimation = loop,
                AutoFlip = autoflip
            });
        }

        internal void Add_ShootActor(CodeBlockCommand.Categories category, string projectile)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = category,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.ShootProjectile,
                ActorType = projectile,
            });
        }

        /// <summary>
        /// Always aims at the player and is marked with DataVersion int.MaxValue, like the
        /// generated blocks.
        /// </summary>
        internal void Add_ShootAtPlayer(string projectile)
        {
            Commands.Add(new CodeBlockCommand()
            {
                Category = CodeBlockCommand.Categories.Actor,
                ActorOperationType = CodeBlockCommand.ActorOperationTypes.ShootProjectile,
                ActorType = projectile,
                ShootDirType = ShootDirTypes.aim_at_player,
                DataVersion = int.MaxValue 
            });
        }

        #endregion Quick add






        /// <summary>
        /// Moves old variables into Commands, clears the old list, and then runs each command's own
        /// Repair. Returns true if anything changed.
        /// </summary>
        public bool Repair(IContainerBase ContainerBase)
        {
            bool repaired = false;

            // convert variables into commands

            if (DataVersion == 0)
            {
                // Old data carries only an IsConstant flag, and this maps it onto VariableType
                // before conversion.
                foreach (var i in Variables) i.VariableType = i.IsConstant ? VariableTypes.Constant : VariableTypes.Variable;
                DataVersion = 1;
                repaired = true;
            }

            // Walks backwards and inserts each at index 0, so the original order is kept at the
            // front. For example, [a, b, c] inserts c, then b, then a, giving a, b, c, followed by
            // the existing commands.
            for (int i = Variables.Count - 1; i >= 0; i--)
            {
                var variable = Variables[i];
                var newvar = new CodeBlockCommand()
                {
                    Variable = variable.Name,
                    Expression = variable.Value,
                    Comment = variable.Notes,
                    Breakpoint = variable.Watch,
                    VariableType = variable.VariableType,
                    Category = CodeBlockCommand.Categories.Variable,
                };
                if (variable.PrivateSet) newvar.PrivateSet = true;
                Commands.Insert(0, newvar);
                repaired = true;
            }

            // Clearing prevents a second Repair from inserting the same variables again.
            Variables.Clear();
            // Every command is repaired, and a change in any one marks the block as repaired.
            foreach (var i in Commands)
                if (i.Repair())
                    repaired = true;
            return repaired;
        }

        /// <summary>
        /// Generates a codeblock from an animation. Only used at compile time.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="frameId"></param>
        /// <param name="frame"></param>
        /// <returns></returns>
        /// <exception cref="SimpleException"></exception>
        public static CodeBlock GenerateFrameEventCodeblock(IAnimationStripContainer container, int frameId, IAnimationStripFrame frame)
        {
            // Each event becomes a sequence of commands. A conditional event is wrapped in
            // If/EndIf, and an event with a tag first sets eventtag inside that If.
            var codeBlock = CodeBlock.AutoGen();

            FrameEventContainer eventContainer = container.GetEventContainer(frameId);


            for (int id = 0; id < eventContainer.Events.Count; id++)
            {
                // last refers to the final entry in Events, counting HurtBox entries. A Trigger
                // followed only by a HurtBox therefore still becomes a Gosub.
                var last = id == eventContainer.Events.Count - 1;
                var item = eventContainer.Events[id];

                // HurtBox events produce no commands, not even an If or EndIf.
                if (item.FrameEventType == FrameEventType.HurtBox) continue;

                if (item.IsConditional)
                {
                    codeBlock.Add_If(item.FilteredConditions());
                }


                if (item.HasTag)
                {
                    codeBlock.Add_Set("eventtag", Compiler_Base.ParseTag(item.Tag));
                }
                switch (item.FrameEventType)
                {
                    case FrameEventType.Trigger:
                        // The error reports the frame as 1-based, so frameId 0 is shown as frame
                        // 1.
                        if (Singleton<Manager>.Instance.ValidLabels.Contains(item.Codeblock) == false)
                        {
                            throw new SimpleException($"Invalid label in animation of animation {container.ID} frame {frameId + 1}: {item.Codeblock}");
                        }
                        // Only the final event jumps with Goto. Earlier triggers use Gosub so
                        // control returns and the remaining events still run.
                        if (last == true)
                        { 
                            codeBlock.Add_Goto(item.Codeblock);
                        }
                        else
                            codeBlock.Add_Gosub(item.Codeblock);
                        break;
                    case FrameEventType.SetVariable:
                        codeBlock.Add_Set(item.Variable, item.Expression);
                        break;
                    case FrameEventType.SetPosition:
                        // item.Variable names the X target and item.Expression names the Y target.
                        // When global, an XFloat of "12" gives "12 + actor_x"; otherwise the plain
                        // integer is stored.
                        if (item.IsGlobal)
                        {
                            codeBlock.Add_Set(item.Variable, item.XFloat.ToInt().ToString() + " + actor_x");
                            codeBlock.Add_Set(item.Expression, item.YFloat.ToInt().ToString()+ " + actor_y");
                        }
                        else
                        {
                            codeBlock.Add_Set(item.Variable, item.XFloat.ToInt());
                            codeBlock.Add_Set(item.Expression, item.YFloat.ToInt());
                        }
                        break;
                    case FrameEventType.Sound:
                        codeBlock.Add_Sound(item.Sound, item.Expression);
                        break;
                    case FrameEventType.MeleeBox:
                        codeBlock.Add_MeleeBox(item.Box);
                        break;
                    case FrameEventType.Direction:
                        codeBlock.Add_SetDirection(CodeBlockCommand.Categories.Actor, item.Dir);
                        break;
                    case FrameEventType.Animation:
                        codeBlock.Add_SetAnimation(CodeBlockCommand.Categories.Actor,item.Animation, item.AnimationFrame, item.AnimationLoop, item.AutoFlip);
                        break;
                    case FrameEventType.Speed:
                        // Here Expression carries the angle for Add_SetSpeed.
                        codeBlock.Add_SetSpeed(CodeBlockCommand.Categories.Actor, item.XFloat, item.YFloat, item.Expression);
                        break;
                        
                    case FrameEventType.SetType:
                        codeBlock.Add_SetActor(CodeBlockCommand.Categories.Actor, item.Actor, item.ResetMovement, item.ResetAnimation);
                        break;
                    case FrameEventType.Spawn:
                        codeBlock.Add_SpawnOnActor(CodeBlockCommand.Categories.Actor, item.Actor);
                        // The position is adjusted only when an offset is present. Box X 4 and Y 0
                        // gives "new_x + 4" and "new_y + 0" for the spawned actor.
                        if (item.Box.X != 0 || item.Box.Y != 0)
                            codeBlock.Add_SetPosition(Categories.New, "new_x + " + item.Box.X.ToString(), "new_y + " + item.Box.Y.ToString());
                        // The direction and speed overrides also target Categories.New, so they
                        // apply to the spawned actor rather than the spawner.
                        if (item.OverrideDirection)
                            codeBlock.Add_SetDirection(Categories.New, item.Dir);
                        if (item.OverrideSpeed)
                            codeBlock.Add_SetSpeed(Categories.New, item.XFloat, item.YFloat, item.Expression);
                        break;
                }

                if (item.IsConditional)
                {
                    codeBlock.Add_EndIf();
                }

            }
            // Synchronised strips get the sync command only on their first frame. It is appended
            // after all the events.
            if (container.IsSynchronised && frameId == 0)
            {
                codeBlock.Add_Advanced(CoreTypes.ActorSyncAnim);
            }
            return codeBlock;
        }

        /// <summary>
        /// Returns null when all four sides are blank. Otherwise each filled side is validated and
        /// emitted as If/Goto/EndIf, in the order up, down, left, right.
        /// </summary>
        internal static CodeBlock GenerateOutOfScreenCodeblock(ActorContainer container)
        {
            if (string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenLeft)
            && string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenRight)
            && string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenUp)
            && string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenDown))
                return null;

            var codeBlock = AutoGen();
            if (!string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenUp))
            {
                VerifyActorCodeblock(container, container.SuggestedOutOfScreenUp, "Out of screen up");
                // Up means actor_y is less than camera_y. Down and right compare against yres or
                // xres plus the camera offset.
                codeBlock.Add_If("actor_y", Comparisons.LessThan, "camera_y");
                codeBlock.Add_Goto(container.SuggestedOutOfScreenUp);
                codeBlock.Add_EndIf();
            }
            
            if (!string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenDown))
            {
                VerifyActorCodeblock(container, container.SuggestedOutOfScreenDown, "Out of screen down");
                codeBlock.Add_If("actor_y", Comparisons.GreaterThan, "yres + camera_y");
                codeBlock.Add_Goto(container.SuggestedOutOfScreenDown);
                codeBlock.Add_EndIf();
            }
            if (!string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenLeft))
            {
                VerifyActorCodeblock(container, container.SuggestedOutOfScreenLeft, "Out of screen left");
                codeBlock.Add_If("actor_x", Comparisons.LessThan, "camera_x");
                codeBlock.Add_Goto(container.SuggestedOutOfScreenLeft);
                codeBlock.Add_EndIf();
            }
            if (!string.IsNullOrWhiteSpace(container.SuggestedOutOfScreenRight))
            {
                VerifyActorCodeblock(container, container.SuggestedOutOfScreenRight, "Out of screen right");
                codeBlock.Add_If("actor_x", Comparisons.GreaterThan, "xres + camera_x");
                codeBlock.Add_Goto(container.SuggestedOutOfScreenRight);
                codeBlock.Add_EndIf();
            }
            return codeBlock;

        }

        /// <summary>
        /// Throws a SimpleException naming the actor and the side when the divert is not in the
        /// compiler's ValidLabels.
        /// </summary>
        private static void VerifyActorCodeblock(ActorContainer container, string divert, string label)
        {
            if (Compiler_Base.Instance.ValidLabels.Contains(divert) == false)
                throw new SimpleException($"Actor {container.Name} has an invalid event for {label}: {divert}");
        }

        /// <summary>
        /// A custom codeblock this tile when it has collision
        /// </summary>
        /// <returns></returns>
        internal static CodeBlock GenerateBlockCollisionCodeblock(BlockCollisionOverRide collOverride, string divert)
        {
            // Blocked sets block_collision to True and PassThrough sets it to False. Any other
            // override sets nothing, and the block always ends with a Goto to the divert, which is
            // not validated here.
            var codeBlock = CodeBlock.AutoGen();
            switch (collOverride)
            {
                case BlockCollisionOverRide.Blocked:
                    codeBlock.Add_Set("block_collision", true);
                    break;
                case BlockCollisionOverRide.PassThrough:
                    codeBlock.Add_Set("block_collision", false);
                    break;
            }

            codeBlock.Add_Goto(divert);

            return codeBlock;

        }

        /// <summary>
        /// A custom codeblock for an actor's attack.
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        internal static CodeBlock GenerateAttackCodeblock(ActorContainer container)
        {
            // Builds a chain of early-return guards followed by the attack actions. The order is
            // the delay countdown, the animation block, player fire checks, ammo, resetting the
            // delay, sound, projectile, attack animation, and the divert.
            var codeBlock = CodeBlock.AutoGen();
            if (container.Data.AttackDelay > 0)
            {
                // While the counter is above 0 it is decremented and the attack returns. The
                // attack proceeds only once it reaches 0, and it is reset further down.
                codeBlock.Add_If("actor_attackdelay", Comparisons.GreaterThan, 0);
                codeBlock.Add_Set("actor_attackdelay", "actor_attackdelay - 1");
                codeBlock.Add_Return();
                codeBlock.Add_EndIf();
            }

            // Returns when the AnimFlag_PreventAttack bit is set in the actor's animation flags.
            codeBlock.Add_If("actor_animationflags", Comparisons.BitTest, "AnimFlag_PreventAttack");
            codeBlock.Add_Return();
            codeBlock.Add_EndIf();

            if (container.Data.SuggestedPlayer)
            {
                // The player attacks only with fire held. Unless the Flag_AutoFire bit is set, a
                // nested If also requires actor_controlfire to equal Button_Hit.
                codeBlock.Add_If("actor_controlfire", Comparisons.Equals, 0);
                codeBlock.Add_Return();
                codeBlock.Add_EndIf();

                codeBlock.Add_If("actor_controlattackcontrols", Comparisons.BitTestZero, "Flag_AutoFire");
                codeBlock.Add_If("actor_controlfire", Comparisons.NotEquals, "Button_Hit");
                codeBlock.Add_Return();
                codeBlock.Add_EndIf();
                codeBlock.Add_EndIf();
            }

            if (Functions.IsNoneOrEmpty(container.Data.AttackProjectileAmmoVariable) == false)
            {
                // Returns when ammo is 0 or less. Otherwise the ammo is decremented before the
                // shot is made.
                codeBlock.Add_If(container.Data.AttackProjectileAmmoVariable, Comparisons.LessThanOrEqual, "0");
                codeBlock.Add_Return();
                codeBlock.Add_EndIf();
                codeBlock.Add_Set(container.Data.AttackProjectileAmmoVariable, container.Data.AttackProjectileAmmoVariable + " - 1");
            }

            if (container.Data.AttackDelay > 0)
            {
                // The reload counter is set from AttackDelay through FixFrames and is counted down
                // by the guard at the top.
                codeBlock.Add_Set("actor_attackdelay", ProjectManager.ProjectContainer.FixFrames(container.Data.AttackDelay, 1));
            }

            if (Functions.IsNoneOrEmpty(container.Data.AttackSound) == false)
            {
                codeBlock.Add_Sound(container.Data.AttackSound);
            }

            if (!Functions.IsNoneOrEmpty(container.Data.AttackProjectile))
            {
                double attack;
                
                // The projectile must parse as a constant, or compilation stops with a
                // SimpleException.
                if (!Assets.Scripts.VM.VM_Constant.TryParse(container.Data.AttackProjectile, out attack, false))
                {
                    throw new SimpleException($"Missing projectile {container.Data.AttackProjectile} for {container.ID}");
                }
                // The value is truncated to int and combined with the shoot direction by bitwise
                // OR. For example, a projectile of 3 and a direction that casts to 16 give
                // ActorType "19".
                int shootDir = (int)attack | (int)container.Data.ShootDirType;
                codeBlock.Add_ShootActor(CodeBlockCommand.Categories.Actor, shootDir.ToString());
            }

            if (container.HasAttackAnimations)
            {
                // Starts trigger_attackanimation at frame "0", with no looping and no auto-flip.
                codeBlock.Add_SetAnimation(CodeBlockCommand.Categories.Actor, "trigger_attackanimation", "0", false, false);
            }

            // The divert is last, so every command before it has already run.
            if (Functions.IsNoneOrEmpty(container.Data.DivertAttack) == false)
            {
                codeBlock.Add_Goto(container.Data.DivertAttack);
            }
            return codeBlock;
        }
    }


    /// <summary>
    /// Ugly extension method
    /// </summary>
    public static class IConditionalExtensionMethods
    {
        /// <summary>
        /// Get the chain for this conditional
        /// </summary>
        /// <param name="conditional"></param>
        /// <returns></returns>
        public static List<CodeblockCommandCondition> FilteredConditions(this IConditional conditional)
        {
            // Walks the list from index 0, adding blank conditions whenever the index runs past
            // the end, and stops after the first condition whose ComparisonNext is End. The
            // conditional's Conditions list can therefore grow as a side effect.
            var conditionals = new List<CodeblockCommandCondition>();
            int i = 0;
            CodeblockCommandCondition condition;
            do
            {
                while (conditional.Conditions.Count <= i)
                {
                    conditional.Conditions.Add(new CodeblockCommandCondition());
                }
                condition = conditional.Conditions[i++];
                conditionals.Add(condition);

            } while (condition.ComparisonNext != ComparisonNext.End);
            
            return conditionals;
        }
    }
}
