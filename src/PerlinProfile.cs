/*
 * Layered noise settings. A PerlinProfile is sampled through PerlinNoise and holds an array of
 * PerlinOctave layers. Each layer turns a seeded noise function into a value gated by a strength
 * profile. Scale, frequency, offsets and strength can be constants or nested profiles, so they can
 * vary over space. ModifyRange rescales a profile through altScale and altValueOffset, and
 * coverage tuning uses this to shift the strength profile so that a chosen share of it is
 * positive.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Mathf = UnityEngine.Mathf;

[Serializable]
public class PerlinOctave
{
    public bool active = true;

    public PerlinFloat scale = new PerlinFloat(1f, 0f, 200f);
    public PerlinFloat frequency = new PerlinFloat(1f, 0.0001f, 5f);
    public PerlinFloat valueOffset = new PerlinFloat(0f, 0f, 0f);
    public PerlinVector2 sampleOffset = new PerlinVector2(0f, 0f);
    public PerlinFloat strength = new PerlinFloat(1f, 0f, 1f);

    public bool useTransformation = true;
    public MultiCurve valueTransformation = new MultiCurve(new AnimationCurve[] { Utils.GetDefaultCurve(CurveType.linearUp, 1f, 1f) });

    public string octaveName;
    public BlendMode blendMode;
    public bool usePreviousRange;
    public MultiCurve rangeTransform;
    public bool parodyPrevious;
    public OctaveType octaveType;
    public float sampleFrequency;

    public Vector2 range = Vector2.positiveInfinity;
    public Vector2 sampledRange = Vector2.positiveInfinity;

    /// <summary>
    /// The lower bound is the smaller offset bound alone, as if the sample were zero. The upper
    /// bound adds the larger scale bound to the larger offset bound, so scale (0,200) with offset
    /// (0,0) gives (0,200).
    /// </summary>
    public Vector2 GetRange()
    {
        Vector2 range = scale.GetRange();
        Vector2 valueOffsetRange = valueOffset.GetRange();
        return new Vector2(Mathf.Min(valueOffsetRange.x, valueOffsetRange.y), Mathf.Max(range.x, range.y) + Mathf.Max(valueOffsetRange.x, valueOffsetRange.y));

    }

    public Vector2 GetSampledRange()
    {
        Vector2 scaleRange = scale.GetSampledRange();
        Vector2 valueOffsetRange = valueOffset.GetSampledRange();
        return new Vector2(Mathf.Min(valueOffsetRange.x, valueOffsetRange.y), Mathf.Max(scaleRange.x, scaleRange.y) + Mathf.Max(valueOffsetRange.x, valueOffsetRange.y));
    }

    /// <summary>
    /// Starts at positionCount random points in [-1000,1000] and samples sampleQuality points 0.1
    /// apart along x from each. It then averages the absolute slope over the range width, first per
    /// row and then across rows, and multiplies by 2.5. A row that rises 0.05 per step over width 1
    /// gives 1.25. Returns -1 for a zero-width range, and needs sampleQuality of at least 2 for any
    /// slope to exist.
    /// </summary>
    public float GetTrueFrequency(int positionCount = 40, int sampleQuality = 40)
    {
        // Use positionCount positions to verify the increase of any float using the function returns sample
        // Also use sampleQuality samples to approximate a derivative of the slope of the float
        float[,] floats = new float[positionCount, sampleQuality];

        // If the range is 0, return -1 as frequency cannot be found
        Vector2 range = GetRange();
        float rangeMod = Mathf.Abs(range.y - range.x);
        if (rangeMod == 0f) return -1f;

        for (int i = 0; i < positionCount; i++)
        {
            Vector2 start = new Vector2(UnityEngine.Random.Range(-1000f, 1000f), UnityEngine.Random.Range(-1000f, 1000f));

            for (int j = 0; j < sampleQuality; j++)
            {
                // We want a typical number of samples per unit
                float xOff = j * 0.1f;

                float val = SampleOctave(start.x + xOff, start.y);

                floats[i, j] = val;
            }
        }

        // Find average deviation from the axis
        float totalDeviation = 0f;
        for (int i = 0; i < floats.GetLength(0); i++)
        {
            float sampleDeviation = 0f;
            for (int j = 1; j < floats.GetLength(1); j++)
            {
                float slope = floats[i, j] - floats[i, j - 1];
                float sampleWidth = 0.1f;
                sampleDeviation += Mathf.Abs(slope / sampleWidth) / rangeMod;
            }
            totalDeviation += sampleDeviation / (floats.GetLength(1) - 1);
        }

        return (totalDeviation / floats.GetLength(0)) * 2.5f;
    }

    /// <summary>
    /// Returns a constant frequency as is; otherwise samples the frequency profile at the origin
    /// only.
    /// </summary>
    public float GetSampleFrequency()
    {
        if (!frequency.usePerlin)
        {
            return frequency.value;
        }
        else
        {
            return frequency.GetValue(0f, 0f);
        }
    }

    /// <summary>
    /// Measures the share of random points where SampleOctave is non-zero, one batch of sampleCount
    /// at a time. With 400 samples and 30 hits, the first batch returns 0.075. With only 10 hits,
    /// another batch is taken, and after 5 batches the share over all 2000 points is returned.
    /// </summary>
    public float GetCoverage(int sampleCount = 400, int maxRechecks = 5)
    {
        int matches = 0;
        int totalChecks = 0;

        for (int rechecks = 0; rechecks < maxRechecks; rechecks++)
        {
            // Select a range of sample points at random
            for (int i = 0; i < sampleCount; i++)
            {
                if (SampleOctave(Random.Range(-1000f, 1000f), Random.Range(-1000f, 1000f)) != 0f)
                {
                    matches += 1;
                }

                totalChecks += 1;
            }

            // Stop early once more than 5% of the samples are covered
            if (((float)matches) / totalChecks > 0.05f)
            {
                return ((float)matches) / totalChecks;
            }
        }

        return ((float)matches) / totalChecks;
    }

    /// <summary>
    /// Refines the coverage by feedback over 8 rounds. Each round moves the parameter by half the
    /// remaining error and keeps the best non-zero result. For example, target 0.3 measuring 0.2
    /// gives a parameter of 0.35; if that measures 0.28, the error of 0.02 beats 0.1 and 0.35
    /// becomes best. The best parameter is reapplied if the last round tried a different one.
    /// </summary>
    public void SetCoverage(float targetCoverage)
    {
        SetApproximateCoverage(targetCoverage);
        float currentCoverage = GetCoverage();

        float parameter = targetCoverage;
        float bestParameter = targetCoverage;
        float deviation = targetCoverage - currentCoverage;

        for (int i = 0; i < 8; i++)
        {
            float deviationChange = targetCoverage - currentCoverage;

            parameter += deviationChange / 2f;
            SetApproximateCoverage(parameter);
            currentCoverage = GetCoverage();
            deviationChange = targetCoverage - currentCoverage;

            if (currentCoverage > 0 && Mathf.Abs(deviationChange) < Mathf.Abs(deviation))
            {
                deviation = deviationChange;
                bestParameter = parameter;
            }
        }

        if (bestParameter != parameter)
        {
            SetApproximateCoverage(bestParameter);
        }
    }

    /// <summary>
    /// Does nothing without a strength profile. Otherwise it maps the cached strength range of
    /// width w onto (-w(1-coverage), w·coverage), so width 1 with coverage 0.3 gives (-0.7, 0.3).
    /// The cached range starts at positive infinity, so an x of 100000 or more means it has not
    /// been measured yet and it is sampled once. Later calls reuse that width.
    /// </summary>
    private void SetApproximateCoverage(float coverage)
    {
        if (strength.perlin != null)
        {
            if (strength.perlin.range.x >= 100000)
            {
                strength.perlin.range = strength.perlin.GetRange();
            }
            Vector2 range = strength.perlin.range;
            strength.perlin.ModifyRange(-(range.y - range.x) * (1f - coverage), (range.y - range.x) * (coverage));
        }
    }

    /// <summary>
    /// Strength, scale, offset, frequency and the transform curve are read at the seeded coords.
    /// The noise itself is read at x·freq + offset + seed·sampleFrequency.
    /// </summary>
    private float SampleOctave(float x, float y)
    {
        Vector2 offset = sampleOffset.GetValue(x, y);

        Vector2 coords = new Vector2(x + offset.x + PerlinNoise.seed.x, y + offset.y + PerlinNoise.seed.y);
        float val = strength.GetValue(coords.x, coords.y);

        float outputValue;
        float blendModDefault = 0f;
        // These are the identity values for multiply/divide and for the other modes. The identity
        // value is also returned wherever strength is not positive or scale is zero.
        if (blendMode == BlendMode.multiply || blendMode == BlendMode.divide) blendModDefault = 1f;
        if (val > 0.0f)
        {
            float scaleVal = scale.GetValue(coords.x, coords.y);
            if (scaleVal != 0f)
            {
                float plusVal = valueOffset.GetValue(coords.x, coords.y);
                float freqVal = frequency.GetValue(coords.x, coords.y);

                Func<float, float, float> sampleFunc;

                switch (octaveType)
                {
                    case OctaveType.perlin:
                        sampleFunc = (a, b) => { return Mathf.PerlinNoise(a, b); };
                        break;
                    case OctaveType.triangle:
                        sampleFunc = (a, b) => { return PerlinNoise.TriangleNoiseSampled(a, b); };
                        break;
                    case OctaveType.doubleTriangle:
                        // The second triangle sample is shifted by vectorSeed, and the two samples
                        // become the coordinates of a third triangle sample.
                        sampleFunc = (a, b) => { return PerlinNoise.TriangleNoiseSampled(PerlinNoise.TriangleNoiseSampled(a, b), PerlinNoise.TriangleNoiseSampled(a + PerlinNoise.vectorSeed.x, b + PerlinNoise.vectorSeed.y)); };
                        break;
                    case OctaveType.sawtooth:
                        sampleFunc = (a, b) => { return PerlinNoise.SawtoothNoise(a, b); };
                        break;
                    default:
                        sampleFunc = (a, b) => { return 0; };
                        break;
                }

                float sample = sampleFunc(x * freqVal + offset.x + PerlinNoise.seed.x * sampleFrequency, y * freqVal + offset.y + PerlinNoise.seed.y * sampleFrequency);
                if (useTransformation)
                {
                    sample = valueTransformation.Evaluate(coords.x, coords.y, sample);
                }
                // Strength fades between the identity value and sample·scale + offset, with
                // Mathf.Lerp clamping it to [0,1]. Sample 0.5, scale 10, offset 2 and strength 0.5
                // give 3.5 additively and 4 for multiply.
                outputValue = Mathf.Lerp(blendModDefault, sample * scaleVal + plusVal, val);
            }
            else
            {
                outputValue = blendModDefault;
            }
        }
        else
        {
            outputValue = blendModDefault;
        }

        return outputValue;
    }
}

[Serializable]
public class PerlinProfile
{
    public PerlinFloat scale = new PerlinFloat(1f, 0f, 200f);
    public PerlinFloat valueOffset = new PerlinFloat(0f, 0f, 0f);
    public PerlinVector2 sampleOffset = new PerlinVector2(0f, 0f);

    public PerlinOctave[] octaves = new PerlinOctave[1];

    public float altScale = 1f;

    public float altValueOffset = 0f;

    public float altFrequency = 1f;
    public float altaltValueOffset = 0f;

    [HideInInspector]
    public Vector2 range = Vector2.positiveInfinity;

    [HideInInspector]
    public Vector2 sampleRange = Vector2.positiveInfinity;

    public Vector2 GetRange()
    {
        return GetSampledRange(10);
    }

    /// <summary>
    /// Applies altScale and altValueOffset, so (0,2) with altScale 0.5 and offset -0.7 gives (-0.7,
    /// 0.3).
    /// </summary>
    public Vector2 GetModifiedRange()
    {
        return GetRange() * altScale + altValueOffset * Vector2.one;
    }

    /// <summary>
    /// Takes the min and max over a grid with spacing 100 from the origin, so the default covers 0
    /// to 1900 on each axis. With sampleCount 0 the result is (float.MaxValue, float.MinValue).
    /// </summary>
    public Vector2 GetSampledRange(int sampleCount = 20)
    {
        float min = float.MaxValue;
        float max = float.MinValue;

        for (int x = 0; x < sampleCount; x++)
        {
            for (int z = 0; z < sampleCount; z++)
            {
                float val = PerlinNoise.SampleFloat(this, x * 100f, z * 100f);
                if (val < min)
                {
                    min = val;
                }
                if (val > max)
                {
                    max = val;
                }
            }
        }

        return new Vector2(min, max);
    }

    /// <summary>
    /// Multiplies altScale by the target width over the current width, skipping this when the
    /// current width is zero. It then moves altValueOffset by the gap between minValue and the
    /// resampled minimum. For example, a resampled minimum of 0.1 with a minValue of -0.7 lowers
    /// altValueOffset by 0.8.
    /// </summary>
    public void ModifyRange(float minValue, float maxValue)
    {
        Vector2 currentSampledRange = GetSampledRange();

        if (Mathf.Abs(currentSampledRange.y - currentSampledRange.x) > 0f)
        {
            altScale *= Mathf.Abs(maxValue - minValue) / Mathf.Abs(currentSampledRange.y - currentSampledRange.x);
        }

        // The offset is measured after the new scale, since the scale applies first.
        altValueOffset += minValue - GetSampledRange().x;

        Debug.Log("Modifying Range... From " + currentSampledRange + ", we wanted (" + minValue + ", " + maxValue + "), altOff " + altValueOffset + " altScale " + altScale + " and new range; " + GetSampledRange());
    }

    public float SampleFloat(float x, float y)
    {
        return PerlinNoise.SampleFloat(this, x, y);
    }

    public Vector2 SampleVector2(float x, float y)
    {
        return PerlinNoise.SampleVector2(this, x, y);
    }
}

[Serializable]
public class PerlinVector2
{
    public bool usePerlin;
    public Vector2 value;
    public PerlinProfile perlin;

    /// <summary>
    /// The constructor sets only value, so a new instance returns that constant until usePerlin is
    /// enabled and perlin is assigned.
    /// </summary>
    public Vector2 GetValue(float x, float y)
    {
        if (usePerlin)
        {
            return PerlinNoise.SampleVector2(perlin, x, y);
        }
        else
        {
            return value;
        }
    }

    public PerlinVector2(float x, float y)
    {
        value = new Vector2(x, y);
    }
}
