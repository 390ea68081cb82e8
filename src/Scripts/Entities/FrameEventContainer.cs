/*
 * Holds the events of one frame, converts them to and from JSON through FromJSON and ToJSON, and
 * mirrors them horizontally in place with Flip.
 */
using System.Collections.Generic;
using Scorpion.Entities;

namespace Assets.Scripts.Entities
{
    public class FrameEventContainer
    {
        public List<FrameEvent> Events = new List<FrameEvent>();

        /// <summary>
        /// Changes every event in place and returns the same container, so keeping the unflipped
        /// set needs a copy. A numeric XFloat is negated, so "1.5" becomes "-1.5", and any other
        /// text is wrapped as "0 - text".
        /// </summary>
        internal FrameEventContainer Flip()
        {
            foreach (var Event in Events)
            {
                Event.Box.X = -Event.Box.X;
                Event.Dir = Functions.XFlip(Event.Dir);

                if (!Functions.IsNullOrWhiteSpace(Event.XFloat))
                {
                    if (Functions.ParseToDouble(Event.XFloat, out var d))
                        Event.XFloat = (-d).ToString();
                    else
                        Event.XFloat = "0 - " + Event.XFloat;
                }

                switch (Event.FrameEventType)
                {
                    case FrameEventType.MeleeBox:
                    case FrameEventType.HurtBox:
                        // After X is negated, boxes shift left by their width so the box's left
                        // edge is again at X. Example: X -4 with width 8 becomes 4, then -4, so a
                        // box centred on the origin stays in place.
                        Event.Box.X -= Event.Box.Width;
                        break;
                    // Spawn and Speed also negate the angle offset held in Expression, using the
                    // same rules as XFloat.
                    case FrameEventType.Spawn:
                    case FrameEventType.Speed:
                        if (!Functions.IsNullOrWhiteSpace(Event.Expression))
                        {
                            if (Functions.ParseToDouble(Event.Expression, out var d))
                                Event.Expression = (-d).ToString();
                            else
                                Event.Expression = "0 - " + Event.Expression;
                        }
                        break;
                }
            }

            return this;
        }

        public static FrameEventContainer FromJSON(string json)
        {
            return json.Deserialize<FrameEventContainer>();
        }

        public string ToJSON()
        {
            return this.ToJSON<FrameEventContainer>();
        }
    }
}
