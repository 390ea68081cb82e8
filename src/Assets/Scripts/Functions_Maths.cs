/*
 * One-dimensional Bézier interpolation in Bernstein form over two, three or four control values at
 * parameter t, plus an enum naming the curve kinds.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public static class Bezier
{
    public static float Linear(float P1, float P2, float t)
    {
        return (1 - t) * P1 + t * P2;
    }

    /// <summary>
    /// With P1 = 0, P2 = 10 and P3 = 0 at t = 0.5, the result is 5.
    /// </summary>
    public static float Quadratic(float P1, float P2, float P3, float t)
    {
        return
            Mathf.Pow(1 - t, 2) * P1 +
            2 * (1 - t) * t * P2 +
            Mathf.Pow(t, 2) * P3;
    }

    public static float Cubic(float P1, float P2, float P3, float P4, float t)
    {
        return
            Mathf.Pow(1 - t, 3) * P1 +
            3 * Mathf.Pow(1 - t, 2) * t * P2 +
            3 * (1 - t) * Mathf.Pow(t, 2) * P3 +
            Mathf.Pow(t, 3) * P4;
    }

    /// <summary>
    /// Newtonsoft serialises the values by name: linear, quadratic, cubic.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BezierType
    {
        linear, quadratic, cubic
    }
}
