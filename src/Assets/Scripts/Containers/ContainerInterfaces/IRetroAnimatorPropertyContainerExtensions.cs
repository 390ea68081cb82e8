/*
 * Typed get/set helpers over a string-keyed Properties map, where every value is stored as a
 * string and converted on read, plus migration helpers for frame events. Events live as JSON
 * through FrameEventContainer. The old per-Frame "Events" and "OnFrame" entries move into
 * AnimationFrameData. Repair on AnimationFrameData reads those Frame entries, so it has to run
 * before Repair on Frame removes them.
 */
using System;
using RetroAnimator;
using RetroAnimator.Entities;
using Assets.Scripts.Entities;


namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public static class IRetroAnimatorPropertyContainerExtensions
    {
        public static void SetStringProperty(this IRetroAnimatorPropertyContainer propertyContainer, string key, string value)
        {
            propertyContainer.Properties[key] = value;
        }

        /// <summary>
        /// Returns null for a missing key; this getter takes no caller default.
        /// </summary>
        public static string GetStringProperty(this IRetroAnimatorPropertyContainer propertyContainer, string key)
        {
            if (propertyContainer.Properties.ContainsKey(key))
            {
                return propertyContainer.Properties[key];
            }
            return null;
        }

        public static void SetBoolProperty(this IRetroAnimatorPropertyContainer propertyContainer, string key, bool value)
        {
            propertyContainer.Properties[key] = value.ToString();
        }

        /// <summary>
        /// Stored values are read back through Functions.ToBool; the default applies only when the
        /// key is absent.
        /// </summary>
        public static bool GetBoolProperty(this IRetroAnimatorPropertyContainer propertyContainer, string key, bool defaultValue)
        {
            if (propertyContainer.Properties.ContainsKey(key))
            {
                return Functions.ToBool(propertyContainer.Properties[key]);
            }
            return defaultValue;
        }

        public static void SetIntProperty(this IRetroAnimatorPropertyContainer propertyContainer, string key, int value)
        {
            propertyContainer.Properties[key] = value.ToString();
        }

        /// <summary>
        /// A missing key gives 0, which cannot be told apart from a stored 0.
        /// </summary>
        public static int GetIntProperty(this IRetroAnimatorPropertyContainer propertyContainer, string key)
        {
            if (propertyContainer.Properties.ContainsKey(key))
            {
                return Functions.ToInt(propertyContainer.Properties[key]);
            }
            return 0;
        }

        public static void SetEnumProperty<T>(this IRetroAnimatorPropertyContainer propertyContainer, string key, T value) where T : struct
        {
            propertyContainer.Properties[key] = value.ToString();
        }

        /// <summary>
        /// A present but unparsable value returns default(T) from TryParse, not defaultValue. For
        /// example, a stored name matching no member yields the enum's zero value.
        /// </summary>
        public static T GetEnumProperty<T>(this IRetroAnimatorPropertyContainer propertyContainer, string key, T defaultValue) where T : struct
        {
            if (propertyContainer.Properties.ContainsKey(key))
            {
                System.Enum.TryParse<T>(propertyContainer.Properties[key], out T outValue);
                return outValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns true if either old key was removed.
        /// </summary>
        public static bool Repair(this RetroAnimator.Entities.Frame frame)
        {
            //Delete old frame properties
            bool wasRepaired = false;
            if (frame.Properties.ContainsKey("Events"))
            {
                frame.Properties.Remove("Events");
                wasRepaired = true;
            }

            if (frame.Properties.ContainsKey("OnFrame"))
            {
                frame.Properties.Remove("OnFrame");
                wasRepaired = true;
            }
            return wasRepaired;
        }

        /// <summary>
        /// Old Frame events replace any events already on frameData. If there are none, an empty
        /// container is written so the key exists. An OnFrame code block is appended as one more
        /// event, but that step alone does not set the returned flag. Running this again while
        /// OnFrame still exists appends a second copy.
        /// </summary>
        public static bool Repair(this AnimationFrameData frameData, Frame frame)
        {
            //Export old Frame properties
            bool wasRepaired = false;
            if (frame.Properties.ContainsKey("Events"))
            {
                frameData.SetEvents(frame.GetEventsOld());
                wasRepaired = true;
            }
            else if (!frameData.Properties.ContainsKey("Events"))
            {
                frameData.SetEvents(new FrameEventContainer());
                wasRepaired = true;
            }

            if (frame.Properties.ContainsKey("OnFrame"))
            {
                var onFrame = frame.Properties["OnFrame"];
                var events = frameData.GetEvents();
                events.Events.Add(new FrameEvent() { Codeblock = onFrame });
                frameData.SetEvents(events);
            }
            return wasRepaired;
        }

        /// <summary>
        /// There is no missing-key check, so callers test for "Events" first, as Repair does.
        /// </summary>
        public static FrameEventContainer GetEventsOld(this Frame frame)
        {
            return FrameEventContainer.FromJSON(frame.Properties["Events"]);
        }

        /// <summary>
        /// The empty container returned for a missing key is not written back.
        /// </summary>
        public static FrameEventContainer GetEvents(this AnimationFrameData frameData)
        {
            if (!frameData.Properties.ContainsKey("Events"))
            {
                return new FrameEventContainer();
            }
            return FrameEventContainer.FromJSON(frameData.Properties["Events"]);
        }

        public static void SetEventsOld(this Frame frame, FrameEventContainer eventContainer)
        {
            frame.Properties["Events"] = eventContainer.ToJSON();
        }

        public static void SetEvents(this AnimationFrameData frameData, FrameEventContainer eventContainer)
        {
            frameData.Properties["Events"] = eventContainer.ToJSON();
        }
    }
}
