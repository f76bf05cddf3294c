using System;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Maths helpers, default curves and shared lookups. Everything here is static and safe to use
/// from field initializers and worker threads.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Set by UtilsManager in each scene.
    /// </summary>
    public static Camera mainCamera;

    /// <summary>
    /// The characters a seed may hold.
    /// </summary>
    public const string seedTable = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    /// <summary>
    /// Unclamped: a value outside [from1, to1] lands outside [from2, to2]. A zero source range
    /// divides by zero.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// Unlike Mathf.Lerp, t is not clamped.
    /// </summary>
    public static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    /// <summary>
    /// Same offset trick as ColorProfile.FloorToInt; holds only for f above -32768.
    /// </summary>
    public static int FloorToInt(float f)
    {
        return (int)(f + 32768f) - 32768;
    }

    public static float Abs(float f)
    {
        return f < 0 ? -f : f;
    }

    /// <summary>
    /// 0 counts as positive, so the result never makes a divisor 0.
    /// </summary>
    public static float Sign(float f)
    {
        return f >= 0 ? 1f : -1f;
    }

    public static float SqrMagnitude(float x, float y)
    {
        return x * x + y * y;
    }

    /// <summary>
    /// Rotates counterclockwise by degrees and returns the result at length 1. A zero vector
    /// gives NaN, so callers only pass a moving input.
    /// </summary>
    public static Vector2 RotateVectorNorm(Vector2 v, float degrees)
    {
        float radians = degrees * MathF.PI / 180f;
        float cos = MathF.Cos(radians);
        float sin = MathF.Sin(radians);
        Vector2 rotated = new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        return rotated * (1f / MathF.Sqrt(rotated.sqrMagnitude));
    }

    /// <summary>
    /// One "x, y" pair per line, with invariant number formatting, for pasting into a plotter.
    /// </summary>
    public static string Vector2ArrayToString(Vector2[] array)
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < array.Length; i++)
        {
            builder.Append(array[i].x.ToString(CultureInfo.InvariantCulture));
            builder.Append(", ");
            builder.Append(array[i].y.ToString(CultureInfo.InvariantCulture));
            builder.Append('\n');
        }
        return builder.ToString();
    }

    /// <summary>
    /// flatOne and flatZero are constant over [0, time]. linearUp runs from (0, 0) to
    /// (time, value) and linearDown from (0, value) to (time, 0). The keys have linear tangents
    /// and weights of 1/3, which makes the weighted segments straight lines.
    /// </summary>
    public static AnimationCurve GetDefaultCurve(CurveType type, float time, float value)
    {
        float start = 0;
        float end = 0;
        switch (type)
        {
            case CurveType.flatOne:
                start = 1;
                end = 1;
                break;
            case CurveType.flatZero:
                break;
            case CurveType.linearUp:
                end = value;
                break;
            case CurveType.linearDown:
                start = value;
                break;
        }

        float tangent = (end - start) / time;
        return new AnimationCurve(
            new Keyframe(0, start, tangent, tangent, 1f / 3f, 1f / 3f),
            new Keyframe(time, end, tangent, tangent, 1f / 3f, 1f / 3f));
    }

    /// <summary>
    /// The default curve as a fallback with no conditions.
    /// </summary>
    public static ConditionalAnimationCurve GetDefaultConditionalCurve(CurveType type, float time, float value)
    {
        return new ConditionalAnimationCurve(new CurveCondition[0], GetDefaultCurve(type, time, value));
    }
}
