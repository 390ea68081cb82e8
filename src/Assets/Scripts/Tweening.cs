/*
 * Maps a time fraction through one of several ease curves and scales the result between a start
 * and an end value. Ease first turns t into an eased fraction f, then interpolates once with it.
 * EaseType is written to JSON by member name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Scripts
{
    public static class Tweening
    {
        /// <summary>
        /// Because the enum is stored by name, a renamed member no longer matches names already
        /// written.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum EaseType
        {
            Linear,
            EaseInQuad,
            EaseOutQuad,
            EaseInOutQuad,
            EaseInCubic,
            EaseOutCubic,
            EaseInOutCubic,
            EaseInSine,
            EaseOutSine,
            EaseInOutSine
        }

        /// <summary>
        /// Value between start and end at time t (0 to 1), following the ease curve.
        /// </summary>
        public static float Ease(EaseType easeType, float start, float end, float t)
        {
            float f;
            switch (easeType)
            {
                case EaseType.EaseInQuad:
                    f = t * t;
                    break;
                case EaseType.EaseOutQuad:
                    f = 1 - (1 - t) * (1 - t);
                    break;
                case EaseType.EaseInOutQuad:
                    // Two quadratic halves meet at t = 0.5, where both give 0.5; for example, t =
                    // 0.25 gives 2 * 0.0625 = 0.125.
                    f = t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                    break;
                case EaseType.EaseInCubic:
                    f = t * t * t;
                    break;
                case EaseType.EaseOutCubic:
                    f = 1 - (1 - t) * (1 - t) * (1 - t);
                    break;
                case EaseType.EaseInOutCubic:
                    f = t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
                    break;
                case EaseType.EaseInSine:
                    f = 1 - (float)Math.Cos(t * Math.PI / 2);
                    break;
                case EaseType.EaseOutSine:
                    f = (float)Math.Sin(t * Math.PI / 2);
                    break;
                case EaseType.EaseInOutSine:
                    // Half a cosine period, so t = 0 gives 0, t = 0.5 gives 0.5 and t = 1 gives 1.
                    f = (1 - (float)Math.Cos(t * Math.PI)) / 2;
                    break;
                // Linear, and any value outside the named members, uses f = t.
                default:
                    f = t;
                    break;
            }
            // t is not clamped, so f and the result can leave the start..end range. With
            // EaseInQuad, start 10, end 20 and t = 0.5, f is 0.25 and the result is 12.5.
            return start + (end - start) * f;
        }
    }
}
