/*
 * Generates random animation curves and mixes them by world position. GenerateCurve sums a random
 * subset of template curves at random x positions, stretches the points to fill widthRange and
 * heightRange, and turns them into keyframes with random tangents and weights. GenerateMultiCurve
 * makes several such curves, with counts driven by depth, and pairs them with a perlin profile.
 * MultiCurve then uses the noise at a position to pick or blend between its curves. EvolvingCurve
 * and EvolvingFloat turn a progress value such as depth into a blended curve sample or a scaled
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Curve Constructor", menuName = "Curve Constructor")]
public class CurveConstructor : ScriptableObject
{
    public Vector2 widthRange;
    public Vector2 heightRange;
    public AnimationCurve[] curves;
    public ConditionalAnimationCurve sampleCountFrequency;
    public EvolvingCurve pointCountFrequency;
    public EvolvingCurve curveCountFrequency;
    public PerlinConstructor variationPerlin;
    public ConditionalAnimationCurve tangentFrequency;
    public ConditionalAnimationCurve weightingFrequency;

    /// <summary>
    /// Steps the perlin routine by hand and passes each yielded value up, so the caller's coroutine
    /// waits on it. variation is set by its callback before the curves are built. With zero curves,
    /// the MultiCurve evaluates to 0.
    /// </summary>
    public IEnumerator GenerateMultiCurve(int depth, Action<MultiCurve> result)
    {
        PerlinProfile variation = null;
        IEnumerator variationRoutine = variationPerlin.GenerateProfile(0, value => variation = value, 1f);
        while (variationRoutine.MoveNext())
        {
            yield return variationRoutine.Current;
        }

        int curveCount = Mathf.RoundToInt(curveCountFrequency.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)));
        AnimationCurve[] curveCache = new AnimationCurve[curveCount];
        for (int i = 0; i < curveCount; i++)
        {
            curveCache[i] = GenerateCurve(depth);
        }

        result.Invoke(new MultiCurve(curveCache, variation));
    }

    public AnimationCurve GenerateCurve(int depth)
    {
        // functionCount must not exceed curves.Length, because each template is drawn without
        // replacement from the copied list.
        int functionCount = Mathf.RoundToInt(sampleCountFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)));
        int pointCount = Mathf.RoundToInt(pointCountFrequency.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)));
        List<AnimationCurve> curvesCache = new List<AnimationCurve>();

        for (int i = 0; i < curves.Length; i++)
        {
            curvesCache.Add(curves[i]);
        }

        AnimationCurve[] allCurves = new AnimationCurve[functionCount];

        for (int i = 0; i < functionCount; i++)
        {
            int randomPull = UnityEngine.Random.Range(0, curvesCache.Count);
            allCurves[i] = curvesCache[randomPull];
            curvesCache.RemoveAt(randomPull);
        }

        Vector2[] points = new Vector2[pointCount];

        for (int i = 0; i < pointCount; i++)
        {
            points[i].x = UnityEngine.Random.Range(0f, 1f);

            for (int j = 0; j < functionCount; j++)
            {
                points[i].y += allCurves[j].Evaluate(points[i].x);
            }
        }

        // Start bounds of ±100000 give way to the first point, so the loop finds the points' own
        // minimum and maximum.
        Vector2 rangeX = new Vector2(100000f, -100000f);
        Vector2 rangeY = new Vector2(100000f, -100000f);

        for (int i = 0; i < points.Length; i++)
        {
            if(points[i].x < rangeX.x)
            {
                rangeX.x = points[i].x;
            }
            if(points[i].x > rangeX.y)
            {
                rangeX.y = points[i].x;
            }
            if(points[i].y < rangeY.x)
            {
                rangeY.x = points[i].y;
            }
            if(points[i].y > rangeY.y)
            {
                rangeY.y = points[i].y;
            }
        }

        // Stretches the points so the smallest x lands on widthRange.x and the largest on
        // widthRange.y, and likewise for y against heightRange.
        for (int i = 0; i < points.Length; i++)
        {
            points[i].x = Utils.Remap(points[i].x, rangeX.x, rangeX.y, widthRange.x, widthRange.y);
            points[i].y = Utils.Remap(points[i].y, rangeY.x, rangeY.y, heightRange.x, heightRange.y);
        }

        Keyframe[] keys = new Keyframe[points.Length];

        for (int i = 0; i < points.Length; i++)
        {
            // In and out tangents and weights are drawn separately for every key.
            keys[i] = new Keyframe(points[i].x, points[i].y, tangentFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)), tangentFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)), weightingFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)), weightingFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)));
        }

        return new AnimationCurve(keys);
    }
}

[Serializable]
public class EvolvingCurve
{
    public ConditionalAnimationCurve[] curves = new ConditionalAnimationCurve[] {Utils.GetDefaultConditionalCurve(CurveType.linearUp, 1f, 1f)};
    public ConditionalAnimationCurve evolution = Utils.GetDefaultConditionalCurve(CurveType.linearDown, 4f, 1f);

    public EvolvingCurve()
    {

    }
    /// <summary>
    /// Copies into a new array, so resizing one instance's array leaves the other's untouched; the
    /// entries themselves are assigned, not rebuilt.
    /// </summary>
    public EvolvingCurve(EvolvingCurve clone)
    {
        curves = new ConditionalAnimationCurve[clone.curves.Length];
        for (int i = 0; i < clone.curves.Length; i++)
        {
            curves[i] = clone.curves[i];
        }
        evolution = clone.evolution;
    }
    public EvolvingCurve(ConditionalAnimationCurve[] curves, ConditionalAnimationCurve evolution)
    {
        this.curves = curves;
        this.evolution = evolution;
    }

    /// <summary>
    /// Only the key time span of the evolution fallback is used, not its values. evolve over that
    /// span, capped at 1, picks a spot along the curve list: with three curves and a span of 4,
    /// evolve 1 gives 0.25, halfway between curves 0 and 1. An evolve at or past the span returns
    /// the last curve; a negative one matches nothing, logs and returns 0. With fewer than two
    /// curves, evolve is ignored.
    /// </summary>
    public float SampleCurve(float evolve, float position)
    {
        float evolutionTime = evolution.fallback.keys[evolution.fallback.keys.Length - 1].time - evolution.fallback.keys[0].time;

        if(curves.Length == 0)
        {
            return 0;
        }
        else if (curves.Length == 1)
        {
            return curves[0].Evaluate(position);
        }
        else
        {
            for (int i = 0; i < curves.Length; i++)
            {
                if(Mathf.Min(evolve/evolutionTime, 1) == i/(float)(curves.Length - 1))
                {
                    return curves[i].Evaluate(position);
                }
                else if(Mathf.Min(evolve/evolutionTime, 1) > i/(float)(curves.Length - 1) && evolve/evolutionTime < (i + 1)/(float)(curves.Length - 1))
                {
                    return Mathf.Lerp(curves[i].Evaluate(position), curves[i + 1].Evaluate(position), Mathf.Min(evolve/evolutionTime, 1) * (curves.Length - 1) - i);
                }
            }
        }

        Debug.Log("Returned nothing...");
        return 0;
    }
}

[Serializable]
public class EvolvingFloat
{
    public float value;
    [Delayed, Min(0)]
    public float minValue;
    [Delayed, Min(0)]
    public float maxValue;
    public ConditionalAnimationCurve evolution = Utils.GetDefaultConditionalCurve(CurveType.linearDown, 4f, 1f);

    public EvolvingFloat(float value, float minValue, float maxValue)
    {
        this.value = value;
        this.minValue = minValue;
        this.maxValue = maxValue;
    }

    public EvolvingFloat(float value, float minValue, float maxValue, ConditionalAnimationCurve evolution)
    {
        this.value = value;
        this.minValue = minValue;
        this.maxValue = maxValue;
        this.evolution = evolution;
    }

    public EvolvingFloat(EvolvingFloat clone)
    {
        this.value = clone.value;
        this.minValue = clone.minValue;
        this.maxValue = clone.maxValue;
        this.evolution = clone.evolution;
    }

    /// <summary>
    /// Scales value by the evolution curve at evolve, e.g. value 2 with a curve result of 0.5 gives
    /// 1.
    /// </summary>
    public float SampleFloat(float evolve)
    {
        return value * evolution.Evaluate(evolve);
    }
}

[System.Serializable]
public class MultiCurve
{
    public AnimationCurve[] curves;
    public PerlinProfile curveDistribution;

    public MultiCurve(AnimationCurve[] curves, PerlinProfile perlin = null)
    {
        this.curves = curves;
        this.curveDistribution = perlin;
    }

    /// <summary>
    /// With zero or one curve no noise is sampled, so curveDistribution may be null in those cases.
    /// </summary>
    public float Evaluate(float x, float y, float value)
    {
        if(curves.Length == 0)
        {
            return 0;
        }
        else if (curves.Length == 1)
        {
            return curves[0].Evaluate(value);
        }
        
        float perlinPosition = PerlinNoise.SampleFloat(curveDistribution, x, y);
                
        return EvaluateCurves(perlinPosition, value);
    }

    /// <summary>
    /// Expects perlinPosition in 0–1 and falls back to the end curves outside it. With four curves,
    /// 0.5 becomes progPos 1.5, which blends curves 1 and 2 at 0.5.
    /// </summary>
    private float EvaluateCurves(float perlinPosition, float pos)
    {
        if(curves.Length == 0)
        {
            return 0;
        }
        else if (curves.Length == 1)
        {
            return curves[0].Evaluate(pos);
        }
        else
        {
            if(perlinPosition <= 0)
            {
                return curves[0].Evaluate(pos);
            }
            else
            {
                int num = curves.Length;

                if(perlinPosition >= 1)
                {
                    return curves[num - 1].Evaluate(pos);
                }

                // The noise position is multiplied by the number of gaps between curves, so the
                // input is expected to lie between 0 and 1. Values of 1 or more were already
                // handled by the earlier check.
                float progPos = perlinPosition * (num - 1);

                int intProgPos = Utils.FloorToInt(progPos);

                if(intProgPos >= num - 1)
                {
                    // This keeps intProgPos + 1 inside the array.
                    intProgPos = num - 2;
                }
                //Note - Never useful, as the flow of perlinPosition passing linearly from 0 to 1 will never give an intProgPos of -1
                else if(intProgPos < 0)
                {
                    intProgPos = 0;
                }

                return Utils.Lerp(curves[intProgPos].Evaluate(pos), curves[intProgPos + 1].Evaluate(pos), progPos - intProgPos);
            }
        }
    }
}
