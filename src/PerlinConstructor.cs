/*
 * Builds a randomized, recursively nested noise profile from designer-tuned settings, spreading
 * the work across frames as a coroutine. GenerateProfile draws octave constructors by weight. It
 * fills each profile and octave field, through GenerateField and GenerateVector2, with either a
 * fixed value or a nested profile from a deeper GenerateProfile call. It then drops octaves with
 * no coverage and runs user-written processor code on the rest. CompileProcessors compiles that
 * processor code at runtime from the two text fields into a static class held in domain and type.
 * The stopwatch and the cached expanded constructor list live on the asset, so every nested call
 * shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RoslynCSharp;

[CreateAssetMenu(fileName = "Perlin Constructor", menuName = "Perlin Constructor")]
public class PerlinConstructor : ScriptableObject
{
    /// <summary>
    /// Sampled at a random point and added to the shared TriangleConstructor.curveTypePosition,
    /// then clamped to 0..1, to choose where each octave's type curve is read.
    /// </summary>
    public ConditionalAnimationCurve curveTypePositionOffsetFrequency;

    public PerlinEvolution scale;

    public PerlinEvolution valueOffset;

    public EvolvingFloat usePerlinChanceEvolution = new EvolvingFloat(0.3f, 0, 1);
    public PerlinEvolution sampleOffX, sampleOffY;

    /// <summary>
    /// Pool of octave templates; inactive ones are dropped and each active one appears
    /// duplicateCount times in finalConstructors, so one template can be drawn once per copy.
    /// </summary>
    public OctaveConstructor[] octaves = new OctaveConstructor[1];
    /// <summary>
    /// Sampled by depth at a random point and rounded to give how many octaves a profile asks for.
    /// </summary>
    public EvolvingCurve octaveCount;
    /// <summary>
    /// Multiplies every field's chance of becoming nested noise, for profile-level fields as well
    /// as octave fields.
    /// </summary>
    public EvolvingCurve octavePerlinChanceMod;

    [TextArea(10, 1000)]
    public string notes;

    /// <summary>
    /// Passed to both processor methods as their curves parameter.
    /// </summary>
    public ConditionalAnimationCurve[] processorCurves;

    /// <summary>
    /// Body text of RunOctaveProcessors; it can use that method's parameter names, such as
    /// coverage, trueFrequency and octavePosition, and takes effect only once CompileProcessors
    /// compiles it.
    /// </summary>
    [TextArea(15, 1000)]
    public string octaveProcessors;

    [TextArea(15, 1000)]
    public string perlinProcessors;

    /// <summary>
    /// Runtime compilation state; both stay null until CompileProcessors runs, and GenerateProfile
    /// compiles on demand if either is missing.
    /// </summary>
    private ScriptDomain domain;
    private ScriptType type;

    /// <summary>
    /// Expanded constructor list built on first use and reused afterwards; it is not saved with the
    /// asset, so a fresh load starts with it empty, and edits to octaves are not picked up while it
    /// is filled.
    /// </summary>
    [NonSerialized]
    private OctaveConstructor[] finalConstructors;
    /// <summary>
    /// Frame time budget shared by all nested GenerateProfile calls; started on first use and
    /// restarted whenever a call yields for the budget.
    /// </summary>
    private System.Diagnostics.Stopwatch stopwatch;

    /// <summary>
    /// Produces one PerlinProfile for the given nesting depth and hands it to result. It yields
    /// null when the frame budget is spent, so a coroutine runner can spread the work over frames.
    /// scaleMod is only forwarded to the processors. Nested fields call back into this method at
    /// depth + 1.
    /// </summary>
    public IEnumerator GenerateProfile(int depth, Action<PerlinProfile> result, float scaleMod = 1)
    {
        // Recursion cap: at depth 10 the callback gets null, so fields from depth 9 on take a
        // fixed value instead of nested noise.
        if (depth >= 10)
        {
            result(null);
            yield break;
        }

        // Once 15 ms have passed since the last restart, yield one frame before continuing; the
        // very first call only starts the clock.
        if (stopwatch == null)
        { 
            stopwatch = new System.Diagnostics.Stopwatch(); 
            stopwatch.Start();
        }
        else if (stopwatch.Elapsed.TotalMilliseconds >= 15)
        {
            yield return null;
            stopwatch.Restart();
        }

        // Active templates are expanded by duplicateCount, e.g. A active with 2 copies and B
        // inactive gives [A, A].
        if (finalConstructors == null || finalConstructors.Length == 0)
        {
            List<OctaveConstructor> finalConstructorList = new List<OctaveConstructor>();

            for (int i = 0; i < octaves.Length; i++)
            {
                if (octaves[i].active)
                {
                    for (int j = 0; j < octaves[i].duplicateCount; j++)
                    {
                        finalConstructorList.Add(octaves[i]);
                    }
                }
            }
            finalConstructors = finalConstructorList.ToArray();
        }

        // Profile-level fields come first; each helper's yields are forwarded so nested generation
        // and frame breaks reach the outer runner.
        PerlinProfile perlin = new PerlinProfile();
        IEnumerator fieldEnumerator = GenerateField(perlin.scale, scale, depth);
        while (fieldEnumerator.MoveNext())
            yield return fieldEnumerator.Current;
        fieldEnumerator = GenerateField(perlin.valueOffset, valueOffset, depth);
        while (fieldEnumerator.MoveNext())
            yield return fieldEnumerator.Current;
        fieldEnumerator = GenerateVector2(perlin.sampleOffset, sampleOffX, sampleOffY, depth);
        while (fieldEnumerator.MoveNext())
            yield return fieldEnumerator.Current;

        int octaveCount = Mathf.RoundToInt(this.octaveCount.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)));

        PerlinOctave[] perlinOctaves = new PerlinOctave[octaveCount];
        float totalWeighting = 0;

        // Every weight is floored at 0.01, so a constructor with zero or negative weight can still
        // be drawn.
        for (int i = 0; i < finalConstructors.Length; i++)
        {
            totalWeighting += Mathf.Max(finalConstructors[i].weighting.SampleFloat(depth), 0.01f);
        }

        List<OctaveConstructor> selectedConstructors = new List<OctaveConstructor>();
        List<int> usedOctaveIndexes = new List<int>();

        // Weighted draw without replacement: walk the unused entries, subtracting each weight from
        // the roll until the roll falls inside one, then remove that weight from the total.
        // Example: weights 1, 2, 1 give a total of 4; a roll of 2.5 passes the first (2.5 − 1 =
        // 1.5) and picks the second since 1.5 < 2, leaving a total of 2 for the next draw.
        for (int i = 0; i < octaveCount; i++)
        {
            float randomValue = UnityEngine.Random.Range(0f, totalWeighting);
            for (int j = 0; j < finalConstructors.Length; j++)
            {
                if (!usedOctaveIndexes.Contains(j))
                {
                    float value = Mathf.Max(finalConstructors[j].weighting.SampleFloat(depth), 0.01f);

                    if (randomValue < value)
                    {
                        selectedConstructors.Add(finalConstructors[j]);
                        usedOctaveIndexes.Add(j);
                        totalWeighting -= value;
                        break;
                    }
                    else
                        randomValue -= value;
                }
            }
        }
        // Fewer selected constructors than octaveCount is logged, and the profile gets only the
        // octaves that were chosen.
        if (selectedConstructors.Count < octaveCount)
        {
            Debug.LogError("There isn't enough octaves! Depth " + depth + " in " + name + ". " + selectedConstructors.Count + " octaves chosen and " + octaveCount + " required! There's " + finalConstructors.Length + " octave constructors...");
            octaveCount = selectedConstructors.Count;
            perlinOctaves = new PerlinOctave[octaveCount];
        }
        // Computed once per profile, so all of its octaves read their type curve at the same
        // position.
        float curveTypePosition = Mathf.Clamp01(TriangleConstructor.curveTypePosition + curveTypePositionOffsetFrequency.Evaluate(UnityEngine.Random.Range(0f,1f)));

        for (int i = 0; i < octaveCount; i++)
        {
            PerlinOctave octave = new PerlinOctave();
            IEnumerator octaveEnumerator = GenerateField(octave.scale, selectedConstructors[i].scale, depth);
            while (octaveEnumerator.MoveNext())
                yield return octaveEnumerator.Current;
            octaveEnumerator = GenerateField(octave.frequency, selectedConstructors[i].frequency, depth);
            while (octaveEnumerator.MoveNext())
                yield return octaveEnumerator.Current;
            octaveEnumerator = GenerateField(octave.valueOffset, selectedConstructors[i].valueOffset, depth);
            while (octaveEnumerator.MoveNext())
                yield return octaveEnumerator.Current;
            octaveEnumerator = GenerateField(octave.strength, selectedConstructors[i].strength, depth);
            while (octaveEnumerator.MoveNext())
                yield return octaveEnumerator.Current;
            octaveEnumerator = GenerateVector2(octave.sampleOffset, selectedConstructors[i].sampleOffX, selectedConstructors[i].sampleOffY, depth);
            while (octaveEnumerator.MoveNext())
                yield return octaveEnumerator.Current;

            octave.octaveName = selectedConstructors[i].name;

            // Only middle octaves draw a blend mode; the first and last keep the one a new
            // PerlinOctave starts with.
            if (i != 0 && i != octaveCount - 1)
                octave.blendMode = (BlendMode)Mathf.RoundToInt(selectedConstructors[i].blendModeFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)));

            // A sample of 0.5 or more turns on the previous-range transform; its multi-curve comes
            // from the constructor's curveConstructor, and the lambda stores whatever that
            // generator passes back into the local.
            octave.usePreviousRange = selectedConstructors[i].usePreviousRangFrequency.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)) >= 0.5f;

            if (octave.usePreviousRange)
            {
                MultiCurve multiCurve = null;
                octaveEnumerator = selectedConstructors[i].curveConstructor.GenerateMultiCurve(depth, value => { multiCurve = value; });
                while (octaveEnumerator.MoveNext())
                    yield return octaveEnumerator.Current;
                octave.rangeTransform = multiCurve;
            }

            // The type curve is sampled at curves.Length × curveTypePosition and floored to an
            // OctaveType; e.g. 4 curves at position 0.6 are sampled at 2.4.
            octave.octaveType = (OctaveType)Mathf.FloorToInt(selectedConstructors[i].octaveTypeFrequency.SampleCurve(selectedConstructors[i].octaveTypeFrequency.curves.Length * curveTypePosition, UnityEngine.Random.Range(0f, 1f)));

            octave.useTransformation = UnityEngine.Random.Range(0f, 1f) < selectedConstructors[i].useTransformation.SampleFloat(depth);

            if (octave.useTransformation)
            {
                MultiCurve multiCurve = null;
                octaveEnumerator = selectedConstructors[i].curveConstructor.GenerateMultiCurve(depth, value => { multiCurve = value; });
                while (octaveEnumerator.MoveNext())
                    yield return octaveEnumerator.Current;
                octave.valueTransformation = multiCurve;
            }
            
            octave.parodyPrevious = selectedConstructors[i].parodyFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)) >= 0.5f;

            // When this octave reuses the previous octave's settings and has a fixed sample
            // offset, that offset is scaled by a random modifier; the octave's own sample offset
            // is still what sampling uses.
            if (octave.parodyPrevious && !octave.sampleOffset.usePerlin)
                octave.sampleOffset.value *= selectedConstructors[i].parodySampleOffsetMod.Evaluate(UnityEngine.Random.Range(0f, 1f));

            perlinOctaves[i] = octave;
        }
        perlin.octaves = perlinOctaves;

        // Compiles here only when CompileProcessors was not called beforehand.
        if (domain == null || type == null)
        {
            Debug.LogError("Processors need to be precompiled! Running them now, at your expense...");
            CompileProcessors();
        }

        // A while loop because removing an octave steps the index back, so the octave that slides
        // into the freed slot is still visited.
        int octaveIndex = 0;
        while (octaveIndex < perlin.octaves.Length)
        {
            // Octave value offsets never stay noise-driven at this point; they become a fixed
            // random value in -1..1 before coverage is measured.
            if (perlin.octaves[octaveIndex].valueOffset.usePerlin)
            {
                perlin.octaves[octaveIndex].valueOffset.usePerlin = false;
                perlin.octaves[octaveIndex].valueOffset.value = UnityEngine.Random.Range(-1f, 1f);
            }
            float coverage = perlin.octaves[octaveIndex].GetCoverage(400, 5);

            // An octave with no coverage is dropped from both the profile and
            // selectedConstructors, keeping the two aligned by index for the lookups further down.
            if (coverage <= 0)
            {
                RemoveOctave(perlin, octaveIndex);
                selectedConstructors.RemoveAt(octaveIndex);
                octaveIndex--;
                // With no octaves left the whole profile is regenerated at the same depth; the new
                // enumerator is yielded upward and delivers its own result, and yield break keeps
                // this call from also invoking result.
                if (perlin.octaves.Length == 0)
                {
                    yield return GenerateProfile(depth, result, scaleMod);
                    yield break;
                }
            }
            else
            {
                // Exceptions from processor code are logged together with the processor source and
                // rethrown, which ends the generation.
                try
                {
                    type.CallStatic("RunOctaveProcessors", perlin.octaves[octaveIndex].scale, perlin.octaves[octaveIndex].frequency, perlin.octaves[octaveIndex].valueOffset, perlin.octaves[octaveIndex].sampleOffset, coverage, perlin.octaves[octaveIndex].GetTrueFrequency(40, 40), perlin.octaves[octaveIndex].octaveName, perlin.octaves[octaveIndex], processorCurves, octaveIndex, depth, scaleMod);
                }
                catch (Exception)
                {
                    Debug.LogError("Error in octave processor " + octaveIndex + "; " + name + " at depth " + depth + " : " + octaveProcessors);
                    throw;
                }

                // Recomputed after the processors, which receive the octave and its fields and may
                // change them.
                perlin.octaves[octaveIndex].sampleFrequency = perlin.octaves[octaveIndex].GetSampleFrequency();

                // Only noise-driven strengths can be retargeted: coverage is set to a drawn
                // target, then the frequency is pulled toward 0 by a random fraction.
                if (perlin.octaves[octaveIndex].strength.usePerlin && UnityEngine.Random.Range(0f, 1f) < selectedConstructors[octaveIndex].modifyCoverageChance.SampleFloat(depth))
                {
                    float targetCoverage = selectedConstructors[octaveIndex].targetCoverage.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f));
                    float actualCoverage = perlin.octaves[octaveIndex].GetCoverage(400, 5);
                    perlin.octaves[octaveIndex].SetCoverage(targetCoverage);

                    float frequencyMod = selectedConstructors[octaveIndex].coverageFrequencyReduction.Evaluate(UnityEngine.Random.Range(0f, 1f));

                    if (perlin.octaves[octaveIndex].frequency.usePerlin)
                    {
                        Vector2 frequencyRange = perlin.octaves[octaveIndex].frequency.perlin.GetSampledRange();
                        // Only positive bounds move; e.g. range (2, 6) with frequencyMod 0.25
                        // becomes (1.5, 4.5), while a bound at or below 0 is kept as is.
                        perlin.octaves[octaveIndex].frequency.perlin.ModifyRange(frequencyRange.x > 0 ? Mathf.Lerp(frequencyRange.x, 0, frequencyMod) : frequencyRange.x, frequencyRange.y > 0 ? Mathf.Lerp(frequencyRange.y, 0, frequencyMod) : frequencyRange.y);
                    }
                    else if (perlin.octaves[octaveIndex].frequency.value > 0)
                    {
                        perlin.octaves[octaveIndex].frequency.value = Mathf.Lerp(perlin.octaves[octaveIndex].frequency.value, 0, frequencyMod);
                    }
                }
            }
            octaveIndex++;
        }

        try
        {
            // Profile-level processors run once, after every remaining octave has been processed.
            type.CallStatic("RunPerlinProcessors", perlin.scale, perlin.valueOffset, perlin.sampleOffset, perlin, processorCurves, depth, scaleMod);
        }
        catch (Exception)
        {
            Debug.LogError("Error in perlin processor; " + name + " at depth " + depth + " : " + perlinProcessors);
            throw;
        }

        // Only the top-level profile is adjusted: the average of 100 samples at random points
        // within ±1000 is subtracted from altaltValueOffset.
        if (depth == 0)
        {
            float mean = 0;
            for (int i = 0; i < 100; i++)
            {
                mean += PerlinNoise.SampleFloat(perlin, UnityEngine.Random.Range(-1000f, 1000f), UnityEngine.Random.Range(-1000f, 1000f));
            }
            mean /= 100;
            perlin.altaltValueOffset -= mean;
        }
        result(perlin);
    }

    /// <summary>
    /// Builds source for a static PerlinProcessor class whose two method bodies are the processor
    /// text fields, and compiles it into a new ScriptDomain. It does nothing when a type is already
    /// loaded unless force is set, so edited processor text needs force to take effect. Processor
    /// code can use every parameter name in the two signatures below.
    /// </summary>
    public void CompileProcessors(bool force = false)
    {
        if (force || domain == null || type == null)
        {
            domain = ScriptDomain.CreateDomain("Domain", true, true);
            string source =
                "using System.Collections;" +
                "using System.Collections.Generic;" +
                "using UnityEngine;" +

                "static class PerlinProcessor" +
                "{" +
                "	static void RunPerlinProcessors(PerlinFloat scale, PerlinFloat valueOffset, PerlinVector2 sampleOffset, PerlinProfile perlin, ConditionalAnimationCurve[] curves, int depth, float scaleMod)" +
                "	{" + perlinProcessors +
                "	}" +

                "	static void RunOctaveProcessors(PerlinFloat scale, PerlinFloat frequency, PerlinFloat valueOffset, PerlinVector2 sampleOffset, float coverage, float trueFrequency, string name, PerlinOctave octave, ConditionalAnimationCurve[] curves, int octavePosition, int depth, float scaleMod)" +
                "	{" + octaveProcessors +
                "	}" +
                "}";
            type = domain.CompileAndLoadMainSource(source);
        }
    }

    /// <summary>
    /// Fills perlinFloat with a nested profile or a fixed value. Nesting happens with probability
    /// chancePerlin(depth) × a sample of octavePerlinChanceMod, e.g. 0.3 × 0.5 = 0.15, and never at
    /// depth 9 or beyond; the nested profile's scaleMod is drawn from evolution.scaleMod.
    /// </summary>
    public IEnumerator GenerateField(PerlinFloat perlinFloat, PerlinEvolution evolution, int depth)
    {
        bool usePerlin = UnityEngine.Random.Range(0f, 1f) < evolution.chancePerlin.SampleFloat(depth) * octavePerlinChanceMod.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)) && depth < 9;
        perlinFloat.usePerlin = usePerlin;
        if (usePerlin)
        {
            PerlinProfile profile = null;
            // The nested enumerator is yielded rather than iterated here, so profile is set only
            // if the runner completes that enumerator before resuming this one, as Unity
            // coroutines do.
            yield return GenerateProfile(depth + 1, value => { profile = value; }, evolution.scaleMod.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)));
            perlinFloat.perlin = profile;
        }
        else
            perlinFloat.value = evolution.valueCurve.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f));
    }

    public IEnumerator GenerateVector2(PerlinVector2 perlinVector, PerlinEvolution evolutionX, PerlinEvolution evolutionY, int depth)
    {
        // One roll and one nested profile cover both axes; evolutionY supplies only the fixed value
        // for y.
        bool usePerlin = UnityEngine.Random.Range(0f, 1f) < evolutionX.chancePerlin.SampleFloat(depth) * octavePerlinChanceMod.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)) && depth < 9;
        perlinVector.usePerlin = usePerlin;
        if (usePerlin)
        {
            PerlinProfile profile = null;
            yield return GenerateProfile(depth + 1, value => { profile = value; }, evolutionX.scaleMod.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)));
            perlinVector.perlin = profile;
        }
        else
            perlinVector.value = new Vector2(evolutionX.valueCurve.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)), evolutionY.valueCurve.SampleCurve(depth, UnityEngine.Random.Range(0f, 1f)));
    }

    /// <summary>
    /// Replaces the profile's octaves with a copy without the given index; the caller must make
    /// sure at least one octave exists.
    /// </summary>
    public void RemoveOctave(PerlinProfile perlin, int octave)
    {
        PerlinOctave[] newOctaves = new PerlinOctave[perlin.octaves.Length - 1];

        // Example: removing index 1 from [a, b, c] copies a to slot 0 and c to slot 1, giving [a,
        // c].
        for (int i = 0; i < perlin.octaves.Length; i++)
        {
            if (i < octave)
                newOctaves[i] = perlin.octaves[i];
            else if (i > octave)
                newOctaves[i - 1] = perlin.octaves[i];
        }
        perlin.octaves = newOctaves;
    }
}
