/*
 * Stores an actor's keyframed motion as frames keyed by frame number, plus named events, and
 * computes the interpolated offset at any frame. A lookup finds the first key at or after the
 * requested frame and the key before it (or 0). It turns the frame into a 0..1 fraction, eases it
 * per axis and blends along a linear, quadratic or cubic Bezier using the target frame's control
 * points, multiplied by the look direction's flip factors. Resizing rescales every key
 * proportionally and drops keys that land on 0. Lookups past the last key throw, because First
 * finds no match.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using UnityEngine;

namespace Scorpion.Entities
{
    public class ActorTimeline
    {
        /// <summary>
        /// Event names keyed by frame number; frames without an entry read back as an empty string
        /// through GetEvent.
        /// </summary>
        public SortedDictionary<int, string> TimelineEvents = new SortedDictionary<int, string>();

        /// <summary>
        /// Public backing field carries the JSON data under the "TimelineFrames" name, while the
        /// wrapping property is ignored by the serializer.
        /// </summary>
        [JsonProperty(PropertyName = "TimelineFrames")]
        public SortedDictionary<int, ActorTimelineFrame> _timelineFrames;

        [JsonIgnore]
        public SortedDictionary<int, ActorTimelineFrame> TimelineFrames
        {
            get
            {
                // Data lacking frames gets one default keyframe at frame 50, so lookups and
                // LastFrame have a key to work with.
                if (this._timelineFrames == null)
                {
                    // If Json property doesn't exist, need to initialize a SortedDictionary.
                    this._timelineFrames = new SortedDictionary<int, ActorTimelineFrame>()
                    {
                        { 50, new ActorTimelineFrame(){ X = 16, Y = 16 }}
                    };
                }
                return this._timelineFrames;
            }
            set
            {
                _timelineFrames = value;
            }
        }

        public bool PingPong;

        /// <summary>
        /// Returns a copy of one control point of the keyframe covering this frame, multiplied by
        /// the direction's flip factors.
        /// </summary>
        public Vector2Int GetBezier(int value, int offset, LookDirs direction)
        {
            var point = GetTimelineFrame(value).BezierPoints[offset];
            point.x *= direction.FlipX();
            point.y *= direction.FlipY();
            return point;
        }

        public void MoveBezier(int value, int offset, int x, int y, LookDirs direction)
        {
            // Vector2Int is a struct, so the point is a copy and must be written back below for
            // the change to stick. The delta uses the same flip factors as GetBezier.
            var point = GetTimelineFrame(value).BezierPoints[offset];
            point.x += (x * direction.FlipX());
            point.y += (y * direction.FlipY());
            GetTimelineFrame(value).BezierPoints[offset] = point;
        }

        public Vector2 GetPosition(int value, LookDirs direction = LookDirs.na)
        {
            // Frame 0 is the implicit origin and never has its own keyframe after a resize.
            if (value == 0)
            {
                return Vector2.zero;
            }
            var result = Vector2.zero;
            int lastframe = 0;
            // Example with keys 10 and 30: value 20 gives target 30, previous 10, fraction 0.5;
            // value 5 gives target 10, previous 0, fraction 0.5.
            var frametotweenkey = TimelineFrames.Where(p => value <= p.Key).First().Key;
            var tf = TimelineFrames[frametotweenkey];
            if (TimelineFrames.Any(p => p.Key < frametotweenkey))
            {
                lastframe = TimelineFrames.Last(p => p.Key < frametotweenkey).Key;
            }
            var lerp = Mathf.InverseLerp(lastframe, frametotweenkey, value);
            int ox, lx, oy, ly;
            // With no key at the previous frame (normally frame 0), the curve starts from the
            // origin.
            if (TimelineFrames.ContainsKey(lastframe))
            {
                ox = TimelineFrames[lastframe].X * direction.FlipX();
                oy = TimelineFrames[lastframe].Y * direction.FlipY();
            }
            else
            {
                ox = 0;
                oy = 0;
            }
            lx = tf.X * direction.FlipX();
            ly = tf.Y * direction.FlipY();
            // Easing comes from the target frame, so each segment is shaped by the keyframe it
            // ends on.
            var x = Tweening.Ease(tf.EaseX, 0, 1, lerp);
            var y = Tweening.Ease(tf.EaseY, 0, 1, lerp);
            // The first control point serves the quadratic curve; cubic adds the second.
            var bx = tf.BezierPoints[0].x * direction.FlipX();
            var by = tf.BezierPoints[0].y * direction.FlipY();
            switch (tf.Bezier)
            {
                case Bezier.BezierType.linear:
                    result.x += Bezier.Linear(ox, lx, x);
                    result.y += Bezier.Linear(oy, ly, y);
                    break;

                case Bezier.BezierType.quadratic:
                    result.x += Bezier.Quadratic(ox, bx, lx, x);
                    result.y += Bezier.Quadratic(oy, by, ly, y);
                    break;

                case Bezier.BezierType.cubic:
                    var cx = tf.BezierPoints[1].x * direction.FlipX();
                    var cy = tf.BezierPoints[1].y * direction.FlipY();
                    result.x += Bezier.Cubic(ox, bx, cx, lx, x);
                    result.y += Bezier.Cubic(oy, by, cy, ly, y);
                    break;
            }
            return result;
        }

        public int LastFrame()
        {
            // Max throws if the frames dictionary is empty.
            return TimelineFrames.Keys.Max();
        }

        public void ResizeTimeline(int value)
        {
            var oldValue = LastFrame();
            TimelineFrames = ResizeTimelineFrames(value, oldValue);
            TimelineEvents = ResizeTimelineEvents(value, oldValue);
        }

        public ActorTimeline ScaleAndClone(int newFPS, int oldFPS)
        {
            var oldValue = LastFrame();
            // Multiplies before dividing to keep integer precision: a last frame of 60 scaled from
            // 30 to 60 FPS gives 120.
            var value = oldValue * newFPS / oldFPS;
            return new ActorTimeline
            {
                TimelineFrames = ResizeTimelineFrames(value, oldValue),
                TimelineEvents = ResizeTimelineEvents(value, oldValue),
                PingPong = PingPong
            };
        }

        private SortedDictionary<int, string> ResizeTimelineEvents(int value, int oldValue)
        {
            var newSort = new SortedDictionary<int, string>();
            foreach (var item in TimelineEvents)
            {
                // Keys scale with truncating integer division; keys that collide keep the later
                // one, and any that fall to 0 are removed.
                newSort[item.Key * value / oldValue] = item.Value;
            }
            if (newSort.ContainsKey(0))
            {
                newSort.Remove(0);
            }
            return newSort;
        }

        private SortedDictionary<int, ActorTimelineFrame> ResizeTimelineFrames(int value, int oldValue)
        {
            var newSort = new SortedDictionary<int, ActorTimelineFrame>();
            // Clamping the target to at least 1 keeps the last key at frame 1 or later, so it
            // survives the removal of frame 0.
            value = Math.Max(value, 1);
            foreach (var item in TimelineFrames)
            {
                newSort[item.Key * value / oldValue] = item.Value;
            }
            if (newSort.ContainsKey(0))
            {
                newSort.Remove(0);
            }
            return newSort;
        }

        internal (int, int) GetFirstAndLastFrameIndex(int value)
        {
            // Same search as GetPosition: the enclosing key pair, with 0 standing in when nothing
            // precedes.
            int last = TimelineFrames.Where(p => value <= p.Key).First().Key;

            if (TimelineFrames.Any(p => p.Key < last))
            {
                return (TimelineFrames.Last(p => p.Key < last).Key, last);
            }
            return (0, last);
        }

        internal ActorTimelineFrame GetTimelineFrame(int value)
        {
            int newValue = TimelineFrames.Where(p => value <= p.Key).First().Key;
            return TimelineFrames[newValue];
        }

        internal string GetEvent(int frame)
        {
            if (TimelineEvents.ContainsKey(frame))
            {
                return TimelineEvents[frame];
            }
            else
            {
                return string.Empty;
            }
        }

        internal void SetEvent(int frame, string value)
        {
            // Null or empty deletes the event, matching GetEvent's empty result for missing
            // frames.
            if (string.IsNullOrEmpty(value))
            {
                TimelineEvents.Remove(frame);
            }
            else
            {
                TimelineEvents[frame] = value;
            }
        }
    }

    /// <summary>
    /// One keyframe: the offset reached at its key, the easing per axis, the curve type and up to
    /// two control points, stored in an array that starts with two entries.
    /// </summary>
    public class ActorTimelineFrame
    {
        public int X;
        public int Y;
        public Tweening.EaseType EaseX;
        public Tweening.EaseType EaseY;
        public Bezier.BezierType Bezier;
        public Vector2Int[] BezierPoints = new Vector2Int[2];
    }
}
