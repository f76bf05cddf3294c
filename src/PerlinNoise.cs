/*
 * Samples a PerlinProfile at a 2D point by running each octave in turn and combining the octaves
 * by blend mode, using static seed offsets so results change with the seed. SampleFloat returns
 * only the combined value; SampleOctaves repeats the same steps and also returns each octave's own
 * value. Reseed must run before any triangle sampling, since it allocates triangleSeed,
 * inverseTriangleSeed and triangleMap; it also sets seed, subseed and vectorSeed, which are zero
 * until then. The triangle helpers build noise from sums of triangle waves, and the sampled
 * variant reads a precomputed lookup table instead of computing each wave.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public static class PerlinNoise
{
    /// <summary>
    /// Added to every sample position; subseed is scaled by the octave index so each octave reads a
    /// different area, and vectorSeed separates a vector's second component.
    /// </summary>
    public static Vector2 seed;
    public static Vector2 subseed;
    public static Vector2 vectorSeed;

    public static float[] triangleSeed;
    public static float[] inverseTriangleSeed;
    public static float[] triangleMap;
    /// <summary>
    /// Number of entries in triangleMap; also the index scale in SampledTriangleWave.
    /// </summary>
    public static int seedQuality = 40000;

    public static float triangleMod = 0.1f;

    /// <summary>
    /// The y component is a second sample shifted by vectorSeed, so the two components differ.
    /// </summary>
    public static Vector2 SampleVector2(PerlinProfile perlin, float x, float y)
    {
        return new Vector2(SampleFloat(perlin, x, y), SampleFloat(perlin, x + vectorSeed.x, y + vectorSeed.y));
    }

    public static float SampleFloat(PerlinProfile perlin, float x, float y)
    {
        float result = 0;
        float prevResult = 0;

        // Base offset is read at the seeded point, as in SampleOctaves.
        Vector2 baseV = perlin.sampleOffset.GetValue(x + seed.x, y + seed.y);
        // Hash coordinates, offset by seed, are where octave parameters are read; actual
        // coordinates, offset by the base sample offset, are where profile scale and value offset
        // are read.
        float hashX = x + seed.x;
        float hashY = y + seed.y;
        float actualX = x + baseV.x;
        float actualY = y + baseV.y;

        int octaveCount = perlin.octaves.Length;
        PerlinOctave prevEffectiveOctave = null;

        for (int i = 0; i < octaveCount; i++)
        {

            PerlinOctave octave = perlin.octaves[i];

            if (octave.active)
            {

                // workOff adds subseed × i, so the parameters of different octaves come from
                // different noise areas even with identical settings.
                Vector2 oVecOffset = baseV + octave.sampleOffset.GetValue(actualX, actualY);
                Vector2 workOff = new Vector2(hashX + oVecOffset.x + subseed.x * i, hashY + oVecOffset.y + subseed.y * i);
                // With parodyPrevious, strength, scale, value offset, frequency, type and
                // sampleFrequency come from the previous octave, while the blend mode,
                // transformations and sample offset stay this octave's own.
                PerlinOctave effectiveOctave = octave.parodyPrevious && i > 0 ? perlin.octaves[i - 1] : octave;
                float strength = effectiveOctave.strength.GetValue(workOff.x, workOff.y);

                float value;
                float startValue = 0;

                // Multiply and divide start from 1, so a skipped or zero-strength octave leaves
                // the result unchanged; the other modes start from 0.
                if (octave.blendMode == BlendMode.multiply || octave.blendMode == BlendMode.divide)
                    startValue = 1;

                if (strength > 0)
                {
                    float oScale = effectiveOctave.scale.GetValue(workOff.x, workOff.y);

                    if (oScale != 0)
                    {
                        float oValueOffset = effectiveOctave.valueOffset.GetValue(workOff.x, workOff.y);
                        float oFrequency = effectiveOctave.frequency.GetValue(workOff.x, workOff.y);

                        Func<float, float, float> samplingFunction;

                        switch (effectiveOctave.octaveType)
                        {
                            case OctaveType.perlin:
                                samplingFunction = (a, b) => Mathf.PerlinNoise(a, b);
                                break;
                            case OctaveType.triangle:
                                samplingFunction = (a, b) => TriangleNoiseSampled(a * 0.1f, b * 0.1f);
                                break;
                            case OctaveType.doubleTriangle:
                                samplingFunction = (a, b) => TriangleNoiseSampled(TriangleNoiseSampled(a * 0.1f, b * 0.1f), TriangleNoiseSampled(a * 0.1f + vectorSeed.x, b * 0.1f + vectorSeed.y));
                                break;
                            case OctaveType.sawtooth:
                                samplingFunction = (a, b) => Mathf.PerlinNoise(a, b);
                                break;
                            default:
                                samplingFunction = (a, b) => 0;
                                break;
                        }

                        // Each octave's input is the raw point times its frequency plus its
                        // offset, plus a per-octave seed term scaled by sampleFrequency; the
                        // triangle types also scale their inputs by 0.1.
                        float sample = samplingFunction(x * oFrequency + oVecOffset.x + (seed.x + (subseed.x * i)) * effectiveOctave.sampleFrequency, y * oFrequency + oVecOffset.y + (seed.y + (subseed.y * i)) * effectiveOctave.sampleFrequency);
                        if (octave.useTransformation)
                            sample = octave.valueTransformation.Evaluate(workOff.x, workOff.y, sample);
                        // strength is the Utils.Lerp factor from startValue toward the scaled and
                        // offset sample.
                        value = Utils.Lerp(startValue, sample * oScale + oValueOffset, strength);

                    }
                    else
                        value = startValue;
                }
                else
                    value = startValue;

                // Rescales the previous contributing octave's value to 0..1 with that octave's
                // range, clamps it, and multiplies this value by rangeTransform at that point. It
                // is skipped when there is no previous octave or its value was exactly 0. Example:
                // range (-1, 3) and a previous value of 1 give 0.5.
                if (octave.usePreviousRange && prevEffectiveOctave != null && prevResult != 0)
                {
                    // range.x at or above 100000 is treated as not yet computed; GetRange fills it
                    // once and the result stays stored on that octave.
                    if (prevEffectiveOctave.range.x >= 100000)
                        prevEffectiveOctave.range = prevEffectiveOctave.GetRange();

                    float rangedPrevResult = Utils.Remap(prevResult, prevEffectiveOctave.range.x, prevEffectiveOctave.range.y, 0, 1);

                    if (rangedPrevResult < 0)
                        rangedPrevResult = 0;
                    else if (rangedPrevResult > 1)
                        rangedPrevResult = 1;

                    value *= octave.rangeTransform.Evaluate(workOff.x, workOff.y, rangedPrevResult);
                }

                switch (octave.blendMode)
                {
                    case BlendMode.addition:
                        prevResult = value;
                        result += value;
                        prevEffectiveOctave = octave;
                        break;
                    case BlendMode.subtraction:
                        prevResult = value;
                        result -= value;
                        prevEffectiveOctave = octave;
                        break;
                    case BlendMode.multiply:
                        prevResult = value;
                        result *= value;
                        prevEffectiveOctave = octave;
                        break;
                    case BlendMode.divide:
                        // Divisors within 0.1 of zero are replaced by 0.1 times Utils.Sign(value)
                        // before dividing.
                        if (Utils.Abs(value) <= 0.1f)
                            value = 0.1f * Utils.Sign(value);

                        prevResult = value;
                        prevEffectiveOctave = octave;
                        result /= value;
                        break;
                    // Adds value × prevResult without updating prevResult or prevEffectiveOctave,
                    // so consecutive octaves of this mode all scale by the last octave of another
                    // mode.
                    case BlendMode.multiplyByPrevious:
                        result += value * prevResult;
                        break;
                }
            }
        }

        // Profile-level scale and offset apply after all octaves and are read at the actual
        // coordinates; the alt fields add a further factor and offset.
        result *= perlin.scale.GetValue(actualX, actualY) * perlin.altScale;
        result += perlin.valueOffset.GetValue(actualX, actualY) + perlin.altValueOffset;
        return result;
    }

    /// <summary>
    /// Same pipeline as SampleFloat, and it also returns each octave's value after the range
    /// transform and divide clamping; inactive octaves leave 0 in their slot.
    /// </summary>
    public static (float, float[]) SampleOctaves(PerlinProfile perlin, float x, float y)
    {
        float result = 0;
        int octaveCount = perlin.octaves.Length;
        float[] values = new float[octaveCount];
        float prevResult = 0;

        float hashX = x + seed.x;
        float hashY = y + seed.y;
        // Hash coordinates are computed first and reused for the base offset; it is the same point
        // SampleFloat reads.
        Vector2 baseV = perlin.sampleOffset.GetValue(hashX, hashY);
        float actualX = x + baseV.x;
        float actualY = y + baseV.y;

        PerlinOctave prevEffectiveOctave = null;

        for (int i = 0; i < octaveCount; i++)
        {
            PerlinOctave octave = perlin.octaves[i];

            if (octave.active)
            {
                float seedX = subseed.x * i;
                float seedY = subseed.y * i;

                Vector2 oVecOffset = baseV + octave.sampleOffset.GetValue(actualX, actualY);
                Vector2 workOff = new Vector2(hashX + oVecOffset.x + seedX, hashY + oVecOffset.y + seedY);
                PerlinOctave effectiveOctave = octave.parodyPrevious && i > 0 ? perlin.octaves[i - 1] : octave;
                float strength = effectiveOctave.strength.GetValue(workOff.x, workOff.y);

                float value;
                float startValue = 0;

                if (octave.blendMode == BlendMode.multiply || octave.blendMode == BlendMode.divide)
                    startValue = 1;

                if (strength > 0)
                {
                    float oScale = effectiveOctave.scale.GetValue(workOff.x, workOff.y);

                    if (oScale != 0)
                    {
                        float oValueOffset = effectiveOctave.valueOffset.GetValue(workOff.x, workOff.y);
                        float oFrequency = effectiveOctave.frequency.GetValue(workOff.x, workOff.y);

                        Func<float, float, float> samplingFunction;

                        switch (effectiveOctave.octaveType)
                        {
                            case OctaveType.perlin:
                                samplingFunction = (a, b) => Mathf.PerlinNoise(a, b);
                                break;
                            case OctaveType.triangle:
                                samplingFunction = (a, b) => TriangleNoiseSampled(a * 0.1f, b * 0.1f);
                                break;
                            case OctaveType.doubleTriangle:
                                samplingFunction = (a, b) => TriangleNoiseSampled(TriangleNoiseSampled(a * 0.1f, b * 0.1f), TriangleNoiseSampled(a * 0.1f + vectorSeed.x, b * 0.1f + vectorSeed.y));
                                break;
                            case OctaveType.sawtooth:
                                samplingFunction = (a, b) => Mathf.PerlinNoise(a, b);
                                break;
                            default:
                                samplingFunction = (a, b) => 0;
                                break;
                        }

                        float sample = samplingFunction(x * oFrequency + oVecOffset.x + (seed.x + seedX) * effectiveOctave.sampleFrequency, y * oFrequency + oVecOffset.y + (seed.y + seedY) * effectiveOctave.sampleFrequency);
                        if (octave.useTransformation)
                            sample = octave.valueTransformation.Evaluate(workOff.x, workOff.y, sample);
                        value = Utils.Lerp(startValue, sample * oScale + oValueOffset, strength);
                    }
                    else
                        value = startValue;
                }
                else
                    value = startValue;



                if (octave.usePreviousRange && prevEffectiveOctave != null && prevResult != 0)
                {
                    if (prevEffectiveOctave.range.x >= 100000)
                        prevEffectiveOctave.range = prevEffectiveOctave.GetRange();

                    float rangedPrevResult = Utils.Remap(prevResult, prevEffectiveOctave.range.x, prevEffectiveOctave.range.y, 0, 1);

                    if (rangedPrevResult < 0)
                        rangedPrevResult = 0;
                    else if (rangedPrevResult > 1)
                        rangedPrevResult = 1;

                    value *= octave.rangeTransform.Evaluate(workOff.x, workOff.y, rangedPrevResult);
                }

                switch (octave.blendMode)
                {
                    case BlendMode.addition:
                        prevResult = value;
                        result += value;
                        prevEffectiveOctave = octave;
                        break;
                    case BlendMode.subtraction:
                        prevResult = value;
                        result -= value;
                        prevEffectiveOctave = octave;
                        break;
                    case BlendMode.multiply:
                        prevResult = value;
                        result *= value;
                        prevEffectiveOctave = octave;
                        break;
                    case BlendMode.divide:
                        if (Utils.Abs(value) <= 0.1f)
                            value = 0.1f * Utils.Sign(value);

                        prevResult = value;
                        prevEffectiveOctave = octave;
                        result /= value;
                        break;
                    case BlendMode.multiplyByPrevious:
                        result += value * prevResult;
                        break;
                }
                values[i] = value;
            }
        }

        result *= perlin.scale.GetValue(actualX, actualY) * perlin.altScale;
        result += perlin.valueOffset.GetValue(actualX, actualY) + perlin.altValueOffset;
        return (result, values);
    }

    /// <summary>
    /// Sums triangle waves of x for the first half of triangleSeed and of y for the second half,
    /// each scaled by its seed value, then folds the sum through one more triangle wave.
    /// </summary>
    public static float TriangleNoise(float x, float y)
    {
        float n = 0;
        for (int i = 0; i < triangleSeed.Length; i++)
        {
            n += TriangleWave(triangleSeed[i] * (i < triangleSeed.Length / 2 ? x : y));
        }
        return TriangleWave(n);
    }

    /// <summary>
    /// Same structure as TriangleNoise, but each wave comes from the lookup table through
    /// SampledTriangleWave.
    /// </summary>
    public static float TriangleNoiseSampled(float x, float y)
    {
        float n = 0;
        for (int i = 0; i < triangleSeed.Length / 2; i++)
        {
            n += SampledTriangleWave(x, i);
        }
        for (int i = triangleSeed.Length / 2; i < triangleSeed.Length; i++)
        {
            n += SampledTriangleWave(y, i);
        }
        return TriangleWave(n);
    }

    /// <summary>
    /// Gives 0 when the fractional part of x is 0 and 1 when it is 0.5, e.g. x = 1.25 gives 0.5;
    /// C#'s % keeps the sign of x, so negative inputs give values below 0.
    /// </summary>
    public static float TriangleWave(float x)
    {
        return 1 - 2 * Utils.Abs((x % 1f) - 0.5f);
    }

    /// <summary>
    /// Mirrors negative x, then maps (x / 2) mod seed onto 0..seedQuality to index the table, so
    /// the wave repeats every 2 × seed in x. Example: seed 4 and x = 3 give 1.5 × 40000 / 4 = index
    /// 15000, about 0.75.
    /// </summary>
    public static float SampledTriangleWave(float x, int triangleNo)
    {
        if (x < 0)
            x = -x;
        return triangleMap[(int)((((x / 2f) % triangleSeed[triangleNo]) * seedQuality) * inverseTriangleSeed[triangleNo])];
    }

    public static float SawtoothNoise(float x, float y)
    {
        float n = 0;
        for (int i = 0; i < triangleSeed.Length; i++)
        {
            n += SawtoothWave(triangleSeed[i] * (i < triangleSeed.Length / 2 ? x : y));
        }
        return SawtoothWave(n);
    }

    /// <summary>
    /// Returns the fractional part of x, keeping the sign of x for negative inputs.
    /// </summary>
    public static float SawtoothWave(float x)
    {
        return x % 1f;
    }
    public static void Reseed()
    {
        // Seeds from the hash of DateTime.Now.
        Reseed(DateTime.Now.GetHashCode());
    }

    /// <summary>
    /// Reinitializes UnityEngine.Random's shared state, so the same seed gives the same offsets and
    /// tables, and later Random calls elsewhere continue from this state.
    /// </summary>
    public static void Reseed(int newSeed)
    {
        Random.InitState(newSeed);
        seed = new Vector2(Random.Range(1000f, 2000f), Random.Range(1000f, 2000f));
        subseed = new Vector2(Random.Range(1000f, 2000f), Random.Range(1000f, 2000f));
        vectorSeed = new Vector2(Random.Range(1000f, 2000f), Random.Range(1000f, 2000f));
        // Eight seeds: the first four drive x and the last four drive y in the triangle functions;
        // inverses are cached so SampledTriangleWave multiplies instead of dividing.
        triangleSeed = new float[8];
        inverseTriangleSeed = new float[triangleSeed.Length];

        for (int i = 0; i < triangleSeed.Length; i++)
        {
            triangleSeed[i] = Random.Range(2f,8f);
            inverseTriangleSeed[i] = 1f / triangleSeed[i];
        }

        // Entry i holds PingPong(2i / (seedQuality − 1), 1), rising from 0 to 1 over the first
        // half of the table and falling back to 0 over the second.
        triangleMap = new float[seedQuality];

        for (int i = 0; i < triangleMap.Length; i++)
        {
            triangleMap[i] = Mathf.PingPong(((float)(i * 2)) / (seedQuality - 1), 1);
        }
    }
}
