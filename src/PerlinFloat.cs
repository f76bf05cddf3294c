/*
 * A value that is either a fixed number or a nested noise profile sampled at a point, with noise
 * output clamped to minValue..maxValue. Reads and range queries branch on usePerlin, and SetValue
 * either overwrites the fixed value or rescales the profile's range.
 */
using System;
using UnityEngine;

[Serializable]
public class PerlinFloat
{
    public bool usePerlin;
    public float value;
    [Delayed, Min(0)] public float minValue;
    [Delayed, Min(0)] public float maxValue;
    public PerlinProfile perlin;

    public float GetValue(Vector2 v)
    {
        return GetValue(v.x, v.y);
    }

    /// <summary>
    /// Noise output is clamped to minValue..maxValue; a fixed value is returned as stored, without
    /// that clamp.
    /// </summary>
    public float GetValue(float x, float y)
    {
        if (usePerlin)
        {
            float result = PerlinNoise.SampleFloat(perlin, x, y);
            if (result > maxValue)
                return maxValue;
            else if (result < minValue)
                return minValue;
            else
                return result;
        }
        else
            return value;
    }

    /// <summary>
    /// Both bounds of the profile's range are clamped to minValue..maxValue; a fixed value gives
    /// (value, value).
    /// </summary>
    public Vector2 GetRange()
    {
        if (usePerlin)
        {
            Vector2 v = perlin.GetRange();
            return new Vector2(Mathf.Clamp(v.x, minValue, maxValue), Mathf.Clamp(v.y, minValue, maxValue));
        }
        else
            return Vector2.one * value;
    }

    /// <summary>
    /// Same as GetRange, but starts from the profile's sampled range.
    /// </summary>
    public Vector2 GetSampledRange()
    {
        if (usePerlin)
        {
            Vector2 v = perlin.GetSampledRange();
            return new Vector2(Mathf.Clamp(v.x, minValue, maxValue), Mathf.Clamp(v.y, minValue, maxValue));
        }
        else
            return Vector2.one * value;
    }

    /// <summary>
    /// For a fixed value only targetValue is used. For noise, equal bounds collapse the field into
    /// a fixed value and turn noise off; otherwise the profile is remapped through ModifyRange. The
    /// parameters shadow the minValue and maxValue fields, which stay unchanged.
    /// </summary>
    public void SetValue(float targetValue, float minValue, float maxValue)
    {
        if (!usePerlin)
            value = targetValue;
        else
        {
            if (minValue == maxValue)
            {
                value = minValue;
                usePerlin = false;
                return;
            }
            perlin.ModifyRange(minValue, maxValue);
        }
    }

    public PerlinFloat(float value, float minValue, float maxValue)
    {
        this.value = value;
        this.minValue = minValue;
        this.maxValue = maxValue;
    }
}
