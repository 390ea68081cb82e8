/*
 * Holds the settings for one event fired on an animation frame, as one flat set of fields shared
 * by all event kinds; FrameEventType decides which of them Label reads. Speeds and angles are kept
 * as strings, so they may hold expressions, and Angle and HasAngle parse them when read. The
 * Conditions list is separate from IsConditional, which here only adds a marker to the label.
 */
using Scorpion.Entities;
using System.Collections.Generic;
using L = System.Linq.Enumerable;
using UnityEngine;

namespace Assets.Scripts.Entities
{
    public class FrameEvent : IConditional
    {
        public FrameEventType FrameEventType;
        public LookMoveDirs Dir = LookMoveDirs.move_right;
        public string Actor = "none";
        public string Codeblock;
        public string Sound = "none";
        public string Tag = "none";
        public string Animation = "none";
        public string AnimationFrame = "0";
        public string Variable;
        public string Expression;
        public bool IsConditional;
        public bool IsGlobal = true;
        public bool OverrideDirection;
        public bool AnimationLoop;
        public bool AutoFlip;
        public bool OverrideSpeed;
        public string XFloat;
        public string YFloat;
        public byte ColorR;
        public byte ColorG = 0;
        public byte ColorB = 255;
        public bool ResetMovement = true;
        public bool ResetAnimation = true;
        /// <summary>
        /// The default box is built from -4, -4, 8, 8; FrameEventContainer.Flip mirrors it using X
        /// and Width.
        /// </summary>
        public Box Box = new Box(-4, -4, 8, 8);

        private List<CodeblockCommandCondition> _conditions = new List<CodeblockCommandCondition>();

        /// <summary>
        /// Box event types, as judged by Functions.IsBox, and triggers are the kinds that carry a
        /// Tag.
        /// </summary>
        public bool HasTag => Functions.IsBox(FrameEventType) || FrameEventType == FrameEventType.Trigger;

        public UnityEngine.Color32 Color
        {
            // Alpha is always 128 on read and is never stored; the setter keeps only red, green
            // and blue, so the field defaults give a half-transparent blue.
            get => new UnityEngine.Color32(ColorR, ColorG, ColorB, 128);
            set
            {
                ColorR = value.r;
                ColorG = value.g;
                ColorB = value.b;
            }
        }

        public List<CodeblockCommandCondition> Conditions
        {
            get => _conditions;
            set => _conditions = value;
        }


        public double Angle
        {
            get
            {
                if (!HasAngle)
                    return 0;

                // Expression acts as an angle offset in degrees, and XFloat and YFloat act as a
                // direction vector.
                Functions.ParseToDouble(Expression, out var AngleX);
                Functions.ParseToDouble(XFloat, out var FloatX);
                Functions.ParseToDouble(YFloat, out var FloatY);
                
                // A zero vector gives no direction, so the result is 0 and the Expression offset
                // is ignored, even when HasAngle is true through Expression alone.
                if (FloatX == 0 && FloatY == 0)
                    return 0;

                // Example: X "0", Y "1" and Expression "10" give atan2(1,0) = 90°, so the result
                // is -90 - 90 - 10 = -190. X "1", Y "0" and Expression "0" give -90.
                return -Mathf.Atan2((float)FloatY, (float)FloatX) * Mathf.Rad2Deg - 90 - AngleX;
            }
        }
        
        public bool HasActorAngle => FrameEventType == FrameEventType.Speed && HasAngle;
        public bool HasChildAngle => FrameEventType == FrameEventType.Spawn && OverrideSpeed && HasAngle;
        /// <summary>
        /// Returns true when Expression parses as a number, or when either XFloat or YFloat has any
        /// text, even text that will not parse.
        /// </summary>
        public bool HasAngle
        {
            get
            {
                if (Functions.ParseToDouble(Expression, out var value))
                    return true;

                return !Functions.IsNullOrWhiteSpace(XFloat) || !Functions.IsNullOrWhiteSpace(YFloat);
            }
        }

        /// <summary>
        /// Builds a default event whose tag carries the count; for example, count 3 gives
        /// "FrameEvent3".
        /// </summary>
        public static FrameEvent Generate(int count)
        {
            return new FrameEvent()
            {
                Tag = "FrameEvent" + count
            };
        }

        /// <summary>
        /// Builds a one-line description from the fields the current type uses, and types without a
        /// case keep "Undefined". Example: a Speed event with XFloat "2" and blank YFloat and
        /// Expression gives "Speed X:2 Y:NA A:NA", or "[C]Speed X:2 Y:NA A:NA" when IsConditional
        /// is set.
        /// </summary>
        internal string Label()
        {
            string ret = "Undefined";

            switch (FrameEventType)
            {
                case FrameEventType.Trigger:
                    ret = "Trigger: " + Codeblock;
                    break;
                case FrameEventType.Sound:
                    ret = $"Sound: {Sound}";
                    if (!Functions.IsNoneOrEmpty(Expression))
                        ret = $"{ret} ({Expression})";
                    break;
                case FrameEventType.HurtBox:
                    ret = "Hurt Box: " + Tag;
                    break;
                case FrameEventType.MeleeBox:
                    ret = "Melee Box: " + Tag;
                    break;
                case FrameEventType.Spawn:
                    ret = "Spawn actor: " + Actor;
                    break;
                case FrameEventType.SetType:
                    ret = "Set type: " + Actor;
                    break;
                case FrameEventType.Direction:
                    ret = "Set direction: " + Dir;
                    break;
                case FrameEventType.Animation:
                    ret = "Set anim: " + Animation;
                    break;
                case FrameEventType.Speed:
                    ret = string.Format("Speed X:{0} Y:{1} A:{2}", !Functions.IsNullOrWhiteSpace(XFloat) ? XFloat : "NA", !Functions.IsNullOrWhiteSpace(YFloat) ? YFloat : "NA", Functions.IsNullOrWhiteSpace(Expression) ? "NA" : Expression);
                    break;
                case FrameEventType.SetVariable:
                    ret = Variable + " = " + Expression;
                    break;
                case FrameEventType.SetPosition:
                    ret = Variable + "/" + Expression + " = " + XFloat + "/" + YFloat;
                    if (IsGlobal)
                        ret += " (Global)";
                    else
                        ret += " (Local)";
                    break;
            }

            if (IsConditional)
                ret = "[C]" + ret;

            return ret;
        }

        public bool Repair()
        {
            return false;
        }
    }
}
