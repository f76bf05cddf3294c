/*
 * Builds every data asset the game reads, in code, and returns them together as one GameAssets
 * object. Create works in dependency order: audio and emote clips first, then the noise profiles
 * that later builders take as inputs, then the feedback parameter sets, and last the depth asset.
 * The curve variation profile feeds the terrain shapes, and the colour variation profile feeds the
 * colour constructor. The depth asset links dialogue to the terrain, surface, colour and triangle
 * assets built before it. Small static helpers for curves, conditions, evolutions and dialogue
 * lines keep each field's setup to one expression, and many values are given as a line from a
 * minimum to a maximum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The game's data assets (what Unity keeps in .asset files), in their plainest working values. They are made
/// once and kept across scene loads, as assets are, so processors compile only once.
/// </summary>
public class GameAssets
{
    /// <summary>
    /// Built last in Create because its depths hold references to the noise, colour and triangle
    /// assets below.
    /// </summary>
    public DepthAsset depthAsset;
    public ColorConstructor colors;
    /// <summary>
    /// curveVariation is also listed as a bonus processor of the depth asset, and surface serves
    /// each depth as both projection surface and perfect variation.
    /// </summary>
    public PerlinConstructor terrain, surface, colorVariation, curveVariation;
    public TriangleConstructor triangles;
    /// <summary>
    /// The Mountains and Detail names here are the same strings that Param tests in Terrain and
    /// Depths, so they must stay in step.
    /// </summary>
    public ParameterSet[] parameterSets;

    /// <summary>
    /// Program reads this mixer's volume and lowpass floats when it prints the game state.
    /// </summary>
    public AudioMixer mixer;
    /// <summary>
    /// Each entry pairs a generated clip with a base volume; for example, the menu themes play at
    /// 0.8 and the low hum at 0.3.
    /// </summary>
    public AudioClipSet[] menuMusic, worldMusic, ambience;
    /// <summary>
    /// Each constructor groups weighted sets of short clips, for example footsteps and landings.
    /// </summary>
    public AudioConstructor[] soundEffects;
    /// <summary>
    /// Clip lengths in seconds: charge 4, fire 1.5, swoosh 6.
    /// </summary>
    public AudioClip launchCharge, launchFire, fallingSwoosh;
    /// <summary>
    /// One clip per emote, in EmotionState order without "none", since the AI plays emote - 1.
    /// </summary>
    public AnimationClip[] emotes;

    /// <summary>
    /// Creates a fresh set on each call; the ScriptableObject-based parts are new instances each
    /// time.
    /// </summary>
    public static GameAssets Create()
    {
        var a = new GameAssets();
        // Program asks this mixer for its exposed floats when it prints the game state.
        a.mixer = new AudioMixer { name = "Mixer" };
        // Music takes a name, a length in seconds and a base volume.
        a.menuMusic = new[] { Music("Menu Theme A", 95, 0.8f), Music("Menu Theme B", 80, 0.8f) };
        a.worldMusic = new[] { Music("World Theme 1", 120, 0.7f), Music("World Theme 2", 100, 0.7f), Music("World Theme 3", 140, 0.6f), Music("World Theme 4", 90, 0.7f), Music("World Theme 5", 110, 0.7f) };
        a.ambience = new[] { Music("Wind", 60, 0.5f), Music("Birdsong", 45, 0.4f), Music("Low Hum", 30, 0.3f) };
        // Footsteps hold two sets, grass at strength 1 and stone at 0.8, so a surface can choose
        // its own set of variants.
        a.soundEffects = new[] {
            Sounds("Footsteps", Set(1f, "Step Grass 1", "Step Grass 2", "Step Grass 3"), Set(0.8f, "Step Stone 1", "Step Stone 2")),
            Sounds("Landings", Set(1f, "Land Soft", "Land Thud")) };
        // These one-off clips get fixed lengths here, unlike the pooled effect sets.
        a.launchCharge = AudioClip.Create("Launch Charge", 4);
        a.launchFire = AudioClip.Create("Launch Fire", 1.5f);
        a.fallingSwoosh = AudioClip.Create("Falling Swoosh", 6);

        // Enum.GetValues returns the values in ascending numeric order, so skipping none leaves
        // the clips in the order the emote - 1 lookup expects.
        var emotes = new List<AnimationClip>();
        foreach (EmotionState e in Enum.GetValues(typeof(EmotionState)))
            if (e != EmotionState.none) emotes.Add(new AnimationClip { name = "AI " + e });
        a.emotes = emotes.ToArray();

        // curveVariation must exist before Terrain runs, because Shapes keeps a reference to it
        // for its variation noise.
        a.curveVariation = Perlin("Curve Variation", CFlat(1), new[] { Octave("Blend", Evo(1, 1), Evo(0.02f, 0.05f), OctaveType.perlin, null, 0) });
        // The same shapes constructor is passed to all three terrain octaves.
        a.terrain = Terrain(Shapes(a.curveVariation));
        // The surface profile has one slow, tall octave: scale 2 to 5 at a frequency of 0.004 to
        // 0.01.
        a.surface = Perlin("Surface", CFlat(1), new[] { Octave("Swell", Evo(2, 5), Evo(0.004f, 0.01f), OctaveType.perlin, null, 0) });
        a.colorVariation = Perlin("Color Variation", CFlat(1), new[] { Octave("Patches", Evo(1, 1), Evo(0.5f, 1f), OctaveType.perlin, null, 0) });
        // colorVariation must be built first, since Colors stores it as the spatial variation.
        a.colors = Colors(a.colorVariation);
        // The triangle constructor is built inline because it sets only three curves.
        a.triangles = ScriptableObject.CreateInstance<TriangleConstructor>();
        a.triangles.name = "Triangles";
        a.triangles.curveTypePositionFrequency = CLine(0, 1);
        a.triangles.triangleQualityFrequency = CFlat(40000);
        a.triangles.triangleModFrequency = CFlat(0.1f);

        // Each set carries the comments for a Less answer and a More answer, plus the lines for a
        // parameter that is already at its upper or lower bound.
        a.parameterSets = new[] {
            Parameter("Mountains", AIParameter.mountains, "Flatter ground next time, then.", "And less mountains.", "Taller mountains, coming up.", "And more mountains.",
                "The mountains cannot get any taller than this.", "It cannot get any flatter than this."),
            Parameter("Detail", AIParameter.detail, "Simpler shapes, got it.", "And fewer details.", "More detail, I can do that.", "And more detail.",
                "That is all the detail I have.", "It cannot get any plainer."),
            Parameter("Glitchiness", AIParameter.glitchiness, "Less glitches. Fair.", "And fewer glitches.", "More glitches? Brave.", "And more glitches.",
                "It is as glitchy as it gets.", "Not a single glitch left.") };

        // Runs last because Depths reads terrain, surface, colors, triangles and curveVariation
        // from the object built above.
        a.depthAsset = Depths(a);
        return a;
    }

    // ---- Curves -------------------------------------------------------------------------------------------

    /// <summary>
    /// A straight line from (0, from) to (time, to); it stays flat outside.
    /// </summary>
    public static AnimationCurve Line(float from, float to, float time = 1)
    {
        // Both tangents use the same slope, so the curve stays straight between the keys; for
        // example, Line(2, 3) has slope 1. A time of zero would divide by zero, so time must not
        // be zero.
        float slope = (to - from) / time;
        return new AnimationCurve(new Keyframe(0, from, slope, slope), new Keyframe(time, to, slope, slope));
    }

    /// <summary>
    /// Both keys share one value, so the slope is 0 and the curve returns value at every time.
    /// </summary>
    public static AnimationCurve Flat(float value) => Line(value, value);

    /// <summary>
    /// Straight segments through (time, value) pairs.
    /// </summary>
    public static AnimationCurve Points(params float[] tv)
    {
        // The arguments pair up as time, value; an odd trailing number is dropped by the integer
        // division.
        var keys = new Keyframe[tv.Length / 2];
        for (int i = 0; i < keys.Length; i++)
        {
            // Each slope divides by the gap between neighbouring times, so the times must rise
            // strictly. For Points(0, 0, 0.5, 0.8, 1, 1), the middle key has an in-slope of
            // 0.8/0.5 = 1.6 and an out-slope of 0.2/0.5 = 0.4.
            float inSlope = i > 0 ? (tv[2 * i + 1] - tv[2 * i - 1]) / (tv[2 * i] - tv[2 * i - 2]) : 0;
            float outSlope = i < keys.Length - 1 ? (tv[2 * i + 3] - tv[2 * i + 1]) / (tv[2 * i + 2] - tv[2 * i]) : 0;
            // The first and last keys have only one neighbouring segment, so both of their
            // tangents take that segment's slope; the straight piece then carries on as the outer
            // tangent.
            keys[i] = new Keyframe(tv[2 * i], tv[2 * i + 1], i > 0 ? inSlope : outSlope, i < keys.Length - 1 ? outSlope : inSlope);
        }
        return new AnimationCurve(keys);
    }

    /// <summary>
    /// A conditional curve with no conditions just returns its fallback.
    /// </summary>
    static ConditionalAnimationCurve C(AnimationCurve fallback, params CurveCondition[] conditions) => new ConditionalAnimationCurve(conditions, fallback);
    /// <summary>
    /// This is public so code outside GameAssets can also build a constant conditional curve.
    /// </summary>
    public static ConditionalAnimationCurve CFlat(float value) => C(Flat(value));
    static ConditionalAnimationCurve CLine(float from, float to) => C(Line(from, to));
    /// <summary>
    /// Wraps a single conditional curve, paired with a default conditional curve from Utils.
    /// </summary>
    static EvolvingCurve E(ConditionalAnimationCurve curve) => new EvolvingCurve(new[] { curve }, Utils.GetDefaultConditionalCurve(CurveType.linearDown, 4f, 1f));

    /// <summary>
    /// Passes while the saved AI parameter lies in [min, max].
    /// </summary>
    static Conditional Param(string name, int min, int max) => new Conditional { type = ConditionType.aiParameter, parameterName = name, min = min, max = max };

    /// <summary>
    /// A fixed value drawn uniformly from [min, max], with the given chance of nested noise instead.
    /// </summary>
    static PerlinEvolution Evo(float min, float max, float chance = 0)
    {
        // Every field is set here, so callers get a complete evolution from one call.
        var e = new PerlinEvolution();
        // The default chance of 0 keeps the value plain unless a caller asks for nested noise.
        e.chancePerlin = new EvolvingFloat(chance, 0, 1);
        // For example, Evo(1, 1) always yields 1, and Evo(-100, 100) spans 200 units.
        e.valueCurve = E(CLine(min, max));
        return e;
    }

    // ---- Noise --------------------------------------------------------------------------------------------

    static PerlinConstructor Perlin(string name, ConditionalAnimationCurve octaveCount, OctaveConstructor[] octaves, string octaveProcessors = "", string perlinProcessors = "")
    {
        // Shared defaults for all three profiles: unit scale, no value offset, and a random sample
        // offset of up to 100 units on each axis.
        var p = ScriptableObject.CreateInstance<PerlinConstructor>();
        p.name = name;
        p.curveTypePositionOffsetFrequency = CFlat(0);
        p.scale = Evo(1, 1);
        p.valueOffset = Evo(0, 0);
        p.sampleOffX = Evo(-100, 100);
        p.sampleOffY = Evo(-100, 100);
        p.octaves = octaves;
        // The caller's octave count curve is wrapped here; Terrain passes one that follows the
        // Detail answer.
        p.octaveCount = E(octaveCount);
        p.octavePerlinChanceMod = E(CFlat(1));
        // A single processor curve running from 0.5 to 1.5 is available to the processor code.
        p.processorCurves = new[] { CLine(0.5f, 1.5f) };
        // Empty strings mean no processor code for the profiles that pass none.
        p.octaveProcessors = octaveProcessors;
        p.perlinProcessors = perlinProcessors;
        return p;
    }

    /// <summary>
    /// One octave kind. The type curve is flat at the middle of the type's whole-number band, since the
    /// sample is floored.
    /// </summary>
    static OctaveConstructor Octave(string name, PerlinEvolution scale, PerlinEvolution frequency, OctaveType type, CurveConstructor shapes, float transformChance)
    {
        // Most fields are neutral: blend mode 0, parody 0, strength 1, no value offset, and
        // coverage changes off.
        var o = new OctaveConstructor();
        o.name = name;
        o.blendModeFrequency = CFlat(0);
        o.parodyFrequency = CFlat(0);
        o.parodySampleOffsetMod = CFlat(1);
        // For example, an enum value of 2 gives a flat 2.5, which floors back to 2 even with small
        // drift.
        o.octaveTypeFrequency = E(CFlat((int)type + 0.5f));
        o.scale = scale;
        o.frequency = frequency;
        o.valueOffset = Evo(0, 0);
        // Octave sample offsets are half the spread of the profile offsets set in Perlin.
        o.sampleOffX = Evo(-50, 50);
        o.sampleOffY = Evo(-50, 50);
        o.strength = Evo(1, 1);
        // The chance to use the shape transformation: 0.5 for hills, 0.3 for bumps, 0 for ridges
        // and for the plain profiles.
        o.useTransformation = new EvolvingFloat(transformChance, 0, 1);
        o.modifyCoverageChance = new EvolvingFloat(0, 0, 1);
        o.targetCoverage = E(CFlat(0.5f));
        o.coverageFrequencyReduction = CFlat(0);
        // This may be null; the surface, colour and curve variation profiles pass null, since
        // their transform chance is 0.
        o.curveConstructor = shapes;
        return o;
    }

    /// <summary>
    /// Rolling hills, bumps and triangle ridges. The hills' height follows the "Mountains" answer and the
    /// octave count the "Detail" answer, so feedback changes the next world.
    /// </summary>
    static PerlinConstructor Terrain(CurveConstructor shapes)
    {
        // Evo also sets the perlin chance, and its plain value curve is then replaced by a
        // conditional one.
        PerlinEvolution hills = Evo(3, 6);
        // With Mountains between 1 and 3 the hills span 7 to 12, with -3 to -1 they span 1 to 2.5,
        // and at 0 they keep the fallback of 3 to 6.
        hills.valueCurve = E(C(Line(3, 6),
            new CurveCondition { curve = Line(7, 12), condition = Param("Mountains", 1, 3) },
            new CurveCondition { curve = Line(1, 2.5f), condition = Param("Mountains", -3, -1) }));
        // Detail of 1 to 3 gives a flat 3 octaves, -3 to -1 gives 1, and 0 gives 2 to 3.
        ConditionalAnimationCurve count = C(Line(2, 3),
            new CurveCondition { curve = Flat(3), condition = Param("Detail", 1, 3) },
            new CurveCondition { curve = Flat(1), condition = Param("Detail", -3, -1) });

        // The octave order matters, because Bumps reads the range of the octave before it, which
        // is Hills.
        return Perlin("Terrain", count, new[] {
                Octave("Hills", hills, Evo(0.02f, 0.05f), OctaveType.perlin, shapes, 0.5f),
                Bumps(shapes),
                Octave("Ridges", Evo(1, 2.5f), Evo(0.05f, 0.1f), OctaveType.triangle, shapes, 0) },
            // Compiled at run time: ridges get a random share of their height, nested profiles are scaled.
            "if (name == \"Ridges\") scale.value *= curves[0].Evaluate(Random.Range(0f, 1f));",
            "if (depth > 0) perlin.altScale *= scaleMod;");
    }

    /// <summary>
    /// Bumps are scaled by where the octave before them lies in its range.
    /// </summary>
    static OctaveConstructor Bumps(CurveConstructor shapes)
    {
        // Bumps are smaller and finer than hills, with scale 0.4 to 1.2 and frequency 0.12 to
        // 0.25.
        OctaveConstructor bumps = Octave("Bumps", Evo(0.4f, 1.2f), Evo(0.12f, 0.25f), OctaveType.perlin, shapes, 0.3f);
        // The flat curve at 1 switches on the use of the previous octave's range.
        bumps.usePreviousRangFrequency = E(CFlat(1));
        return bumps;
    }

    /// <summary>
    /// The base curves all rise strictly, so the random points of a curve never share one height (the constructor
    /// stretches their height range, which must not be zero).
    /// </summary>
    static CurveConstructor Shapes(PerlinConstructor variation)
    {
        // The width and height ranges are both 0 to 1, so the chosen curve points stay in the unit
        // square.
        var c = ScriptableObject.CreateInstance<CurveConstructor>();
        c.name = "Shapes";
        c.widthRange = new Vector2(0, 1);
        c.heightRange = new Vector2(0, 1);
        // Every key value rises with time; for example, Points(0, 0, 0.6, 0.2, 1, 1) climbs with
        // slope 1/3 and then 2.
        c.curves = new[] { Line(0, 1), Points(0, 0, 0.5f, 0.8f, 1, 1), Points(0, 0, 0.6f, 0.2f, 1, 1), Points(0, 0, 0.3f, 0.45f, 0.7f, 0.55f, 1, 1) };
        c.sampleCountFrequency = CLine(1, 2);
        // Each curve gets 3 to 5 random points, and the constructor builds 1 to 2 curves.
        c.pointCountFrequency = E(CLine(3, 5));
        c.curveCountFrequency = E(CLine(1, 2));
        c.variationPerlin = variation;
        c.tangentFrequency = CLine(0, 2);
        // This stays a constant 1/3 at every sample.
        c.weightingFrequency = CFlat(1f / 3f);
        return c;
    }

    // ---- Colours ------------------------------------------------------------------------------------------

    static Color Hsv(float h, float s, float v) => Color.HSVToRGB(h, s, v);

    /// <summary>
    /// Builds a gradient from (time, colour) pairs.
    /// </summary>
    public static Gradient Gradient(params (float time, Color color)[] keys)
    {
        var g = new Gradient();
        var colorKeys = new GradientColorKey[keys.Length];
        // GradientColorKey takes the colour first and the time second, the reverse of the tuple
        // order.
        for (int i = 0; i < keys.Length; i++) colorKeys[i] = new GradientColorKey(keys[i].color, keys[i].time);
        g.colorKeys = colorKeys;
        // Alpha is fully opaque at both ends, so only the colour varies.
        g.alphaKeys = new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        return g;
    }

    /// <summary>
    /// A dark-to-light gradient of one hue, used when the AI paints with the favourite colour.
    /// </summary>
    static Gradient Hue(float h, float s) => Gradient((0, Hsv(h, s, 0.3f)), (0.5f, Hsv(h, s, 0.7f)), (1, Hsv(h, s * 0.4f, 1)));

    /// <summary>
    /// Builds the colour constructor, using the given noise profile for spatial variation.
    /// </summary>
    static ColorConstructor Colors(PerlinConstructor spatial)
    {
        var c = ScriptableObject.CreateInstance<ColorConstructor>();
        c.name = "Colors";
        // Three base palettes: earthy to white, purple to pink, and blue to yellow.
        c.gradients = new[] {
            Gradient((0, Hsv(0.12f, 0.5f, 0.8f)), (0.35f, Hsv(0.28f, 0.6f, 0.6f)), (0.7f, Hsv(0.08f, 0.2f, 0.5f)), (1, Hsv(0, 0, 1))),
            Gradient((0, Hsv(0.75f, 0.6f, 0.3f)), (0.5f, Hsv(0.9f, 0.5f, 0.8f)), (1, Hsv(0.95f, 0.2f, 1))),
            Gradient((0, Hsv(0.6f, 0.8f, 0.4f)), (0.5f, Hsv(0.5f, 0.6f, 0.7f)), (1, Hsv(0.15f, 0.5f, 1))) };
        // The order of SaveSlot's colours: red, yellow, green, cyan, blue, purple, pink, orange, peach.
        c.overwriteGradients = new[] { Hue(0, 0.8f), Hue(0.15f, 0.8f), Hue(0.33f, 0.7f), Hue(0.5f, 0.7f), Hue(0.62f, 0.8f), Hue(0.78f, 0.7f), Hue(0.9f, 0.6f), Hue(0.08f, 0.8f), Hue(0.05f, 0.35f) };
        // Most of the remaining settings are lines from a minimum to a maximum, or flat constants.
        c.chanceOctave = CFlat(0.5f);
        c.chanceOctaveOffset = CFlat(0.2f);
        c.octaveColorVariation = CFlat(0.1f);
        c.featureVariation = CFlat(0.05f);
        c.keyCountFrequency = CLine(3, 5);
        c.gradientCountFrequency = CLine(1, 2.4f);
        // At 1 gradient the variance mod is 1, at 3 it is 0.7, and at 2 it is 0.85 on the straight
        // segment between.
        c.varianceModByGradientCount = C(Points(1, 1, 3, 0.7f));
        c.mainVarianceFrequncy = CLine(0.02f, 0.1f);
        c.secondaryVarianceFrequency = CLine(0.05f, 0.15f);
        c.frequencyMod = CLine(0.01f, 0.03f);
        c.gradientWidthFrequency = CLine(0.2f, 0.5f);
        c.spatialVariation = spatial;

        // Several settings named ByDayness fall from a high start to a low end; for example, star
        // strength goes from 1 to 0 and fog darkness from 0.7 to 0.
        c.daynessFrequency = CLine(0, 1);
        c.brightnessOverHue = CFlat(1);
        c.atmosphereThickness = CLine(0.5f, 1.5f);
        c.overlayDarknessByDayness = CLine(0.6f, 0);
        c.overlayDarknessVariation = CLine(-0.1f, 0.1f);
        c.overlayOpacityByDayness = CLine(0.8f, 0.2f);
        c.overlayOpacityVariation = CLine(-0.1f, 0.1f);
        c.starDensity = CLine(0.3f, 1);
        c.starClusterSize1 = CLine(1, 3);
        c.starClusterSize2 = CLine(1, 3);
        c.starClusterSize3 = CLine(1, 3);
        c.starPower = CLine(1, 4);
        c.voronoiPower = CLine(1, 3);
        c.starStrengthByDayness = CLine(1, 0);
        c.starStrengthOffset = CLine(-0.2f, 0.2f);
        c.milkScale = CLine(1, 2);
        c.milkStrengthByDayness = CLine(0.8f, 0);
        c.milkStrengthVariation = CLine(-0.1f, 0.1f);
        // Three star tints, white, pale yellow and pale blue, each varied by up to 0.1.
        c.starColors = new[] { Color.white, Hsv(0.15f, 0.3f, 1), Hsv(0.6f, 0.3f, 1) };
        c.maxStarColorVariation = 0.1f;
        c.nightEmissionMultiplier = CLine(1.5f, 3);
        c.nightColorStepMultiplier = CLine(0.5f, 1);
        c.skyColorStep = CLine(8, 16);
        c.mainLightByDayness = CLine(0.3f, 1.2f);
        c.mainLightVariationByDayness = CFlat(0.1f);
        c.fillLightByDayness = CLine(0.2f, 0.5f);
        c.fillLightVariationByDayness = CFlat(0.05f);
        c.exponentialSquareChance = CFlat(0.5f);
        c.fogDistanceSquareExponential = CLine(0.005f, 0.02f);
        c.fogDistanceExponential = CLine(0.01f, 0.03f);
        c.fogDarknessByDayness = CLine(0.7f, 0);
        c.fogDarknessOffset = CLine(-0.1f, 0.1f);
        // Key light angle ranges from 15 to 70.
        c.keyLightAngle = CLine(15, 70);
        c.shimmerSpeed = CLine(0.5f, 1.5f);
        return c;
    }

    // ---- Audio --------------------------------------------------------------------------------------------

    static AudioClipSet Music(string name, float seconds, float volume) => new AudioClipSet { clip = AudioClip.Create(name, seconds), volume = volume, volumeRateMod = 1 };

    /// <summary>
    /// Each named clip becomes a 0.4 s variant with pitch between 0.9 and 1.1 and volume between
    /// 0.6 and 0.9. The set's strength weighs it against the other sets.
    /// </summary>
    static AudioSet Set(float strength, params string[] clips)
    {
        var features = new AudioFeature[clips.Length];
        for (int i = 0; i < clips.Length; i++)
            features[i] = new AudioFeature { clip = AudioClip.Create(clips[i], 0.4f), minPitch = 0.9f, maxPitch = 1.1f, minVolume = 0.6f, maxVolume = 0.9f };
        return new AudioSet { audioFeatures = features, strength = strength };
    }

    /// <summary>
    /// Wraps the sets in a named constructor asset.
    /// </summary>
    static AudioConstructor Sounds(string name, params AudioSet[] sets)
    {
        var c = ScriptableObject.CreateInstance<AudioConstructor>();
        c.name = name;
        c.audioSets = sets;
        return c;
    }

    // ---- Dialogue -----------------------------------------------------------------------------------------

    static Dialogue Say(string name, string text, EmotionState emote = EmotionState.none, Dialogue next = null)
    {
        // Always a plain text line; next chains it to the following dialogue, and null ends the
        // chain.
        var d = ScriptableObject.CreateInstance<Dialogue>();
        d.name = name;
        d.type = DialogueType.text;
        d.text = text;
        d.aiEmote = emote;
        d.next = next;
        return d;
    }

    /// <summary>
    /// The empty Conditional places no condition on the option.
    /// </summary>
    static DialogueOption Option(string label, Dialogue then) => new DialogueOption { optionName = label, dialogue = then, condition = new Conditional() };

    /// <summary>
    /// Lines that always pass, none repeatable.
    /// </summary>
    static ConditionalDialogueSet Lines(DialogueSetMode mode, params Dialogue[] lines) => Lines(mode, new Dialogue[0], lines);

    /// <summary>
    /// Each line and each overflow line gets its own new Conditional, so one condition can later be
    /// replaced without touching the others, as Depths does.
    /// </summary>
    static ConditionalDialogueSet Lines(DialogueSetMode mode, Dialogue[] overflow, params Dialogue[] lines) => new ConditionalDialogueSet
    {
        mode = mode,
        dialogueOptions = Array.ConvertAll(lines, d => new ConditionDialogue { dialogue = d, conditional = new Conditional() }),
        overflowOptions = Array.ConvertAll(overflow, d => new ConditionDialogue { dialogue = d, conditional = new Conditional() }),
    };

    /// <summary>
    /// A plain random set with no conditions, used for the loading status texts.
    /// </summary>
    static DialogueSet Texts(params Dialogue[] lines) => new DialogueSet { mode = DialogueSetMode.random, dialogueOptions = lines };

    /// <summary>
    /// The three answer names give the order Less, Same, More. Each comment set holds a single
    /// line, and the important sets are left empty.
    /// </summary>
    static ParameterSet Parameter(string name, AIParameter parameter, string less, string lessAnd, string more, string moreAnd, string high, string low) => new ParameterSet
    {
        name = name,
        parameter = parameter,
        answerNames = new[] { "Less", "Same", "More" },
        lessComments = Lines(DialogueSetMode.random, Say(name + " Less", less, EmotionState.thankful)),
        lessCommentsAnd = Lines(DialogueSetMode.random, Say(name + " Less And", lessAnd)),
        moreComments = Lines(DialogueSetMode.random, Say(name + " More", more, EmotionState.proud)),
        moreCommentsAnd = Lines(DialogueSetMode.random, Say(name + " More And", moreAnd)),
        boundedHigh = Lines(DialogueSetMode.random, Say(name + " Bounded High", high, EmotionState.upset)),
        boundedLow = Lines(DialogueSetMode.random, Say(name + " Bounded Low", low, EmotionState.upset)),
        importantLess = Lines(DialogueSetMode.random),
        importantMore = Lines(DialogueSetMode.random),
    };

    /// <summary>
    /// Each call makes new Dialogue instances but shares one terrain, surface, colour and triangle
    /// asset across all depths.
    /// </summary>
    static DepthData Depth(GameAssets a, ConditionalDialogueSet starting, ConditionalDialogueSet transitionText, bool useColorControl)
    {
        var d = new DepthData();
        d.startingDialogue = starting;
        d.notes = "";
        // The intro, rating and status texts are the same for every depth; only the starting and
        // transition lines differ.
        d.introDialogue = Lines(DialogueSetMode.random, Say("Intro 1", "You are back! Tell me, how was it?", EmotionState.happy), Say("Intro 2", "Welcome back. Let us talk about that world.", EmotionState.monocle));
        d.introNoFollowupDialogue = Lines(DialogueSetMode.random, Say("Intro Short", "On to the next one.", EmotionState.happy));
        d.badWorlds = Lines(DialogueSetMode.random, Say("Rated Bad", "Oh no. I will do better, I promise.", EmotionState.sad));
        d.mediumWorlds = Lines(DialogueSetMode.random, Say("Rated Okay", "Alright. Not bad, not great.", EmotionState.neutral));
        d.goodWorlds = Lines(DialogueSetMode.random, Say("Rated Good", "You liked it! Wonderful.", EmotionState.happy));
        d.incredibleWorlds = Lines(DialogueSetMode.random, Say("Rated Incredible", "Incredible? You are too kind!", EmotionState.party));
        d.designText = Texts(Say("Design 1", "Designing a new world..."), Say("Design 2", "Thinking about shapes..."));
        d.generatingText = Texts(Say("Generate 1", "Generating the terrain..."), Say("Generate 2", "Raising the hills..."));
        d.readyText = Texts(Say("Ready 1", "Ready."), Say("Ready 2", "All done."));
        d.perlinConstructor = a.terrain;
        d.projectionSurfaceConstructor = a.surface;
        // The surface profile also serves as the perfect variation.
        d.perfectVariationConstructor = a.surface;
        d.colorConstructor = a.colors;
        d.triangleConstructor = a.triangles;
        d.useColorControl = useColorControl;
        d.loadTransitionText = transitionText;
        // Loading starts on its own.
        d.autoStartLoading = true;
        // Depths and the bot get their tag sequence from here, and Depths replaces it for the bot
        // afterwards.
        d.beginnings = new[] { "<intro><rating><comment><important>." };
        return d;
    }

    /// <summary>
    /// Builds the depth asset: two story depths and one bot depth.
    /// </summary>
    static DepthAsset Depths(GameAssets a)
    {
        // Depth 0: the first meeting, with events, an options line and a junction.
        Dialogue closing = Say("First Closing", "Walk around once it is ready, then press Tab to tell me what you think.", EmotionState.sparkle);
        // Dialogues are built from the last line back to the first, because each one takes its
        // next line when it is created.
        Dialogue junction = ScriptableObject.CreateInstance<Dialogue>();
        junction.name = "First Junction";
        junction.type = DialogueType.junction;
        // One of two random lines is chosen, and both lead on to closing.
        junction.junctionOptions = Lines(DialogueSetMode.random,
            Say("First Time", "It is <time> where you are, if my clock is right.", EmotionState.monocle, closing),
            Say("First Seeds", "So far you have opened <seedCount> shared worlds.", EmotionState.cool, closing));
        // Each of the four colour options leads to the same junction.
        Dialogue colours = ScriptableObject.CreateInstance<Dialogue>();
        colours.name = "First Colour Question";
        colours.type = DialogueType.options;
        colours.dialogueOptions = new[] {
            Option("Red", Say("Picked Red", "<?favcolor:red>Red! Warm and bold. I will remember that.", EmotionState.proud, junction)),
            Option("Green", Say("Picked Green", "<?favcolor:green>Green, like a meadow. Noted.", EmotionState.happy, junction)),
            Option("Blue", Say("Picked Blue", "<?favcolor:blue>Blue it is. Deep and calm.", EmotionState.cool, junction)),
            Option("Orange", Say("Picked Orange", "<?favo>Orange! My favourite too.", EmotionState.party, junction)) };
        // The colour question follows this line.
        Dialogue question = Say("First Ask", "Give me a moment and I will design one for you.<?eventt:metAI> But first: which colour do you like most?", EmotionState.happy, colours);
        Dialogue hello = Say("First Hello", "Oh! Hello there. I build worlds for whoever wanders by.", EmotionState.wakeHello, question);
        // Used only as the overflow for depth 0, after hello has played once.
        Dialogue welcomeBack = Say("First Again", "Welcome back. I kept your world warm.", EmotionState.happy);

        // Depth 1: a line that answers the mountains feedback comes first when it applies.
        var second = Lines(DialogueSetMode.ordered,
            new[] { Say("Second Again 1", "Another one, fresh from my imagination.", EmotionState.artwork), Say("Second Again 2", "I hope you like this one.", EmotionState.cute) },
            Say("Second Mountains", "More mountains, as you asked.", EmotionState.mountain),
            Say("Second Hello", "Here is your next world.<?eventt:secondWorld> I used your favourite colour.", EmotionState.worlds));
        // Lines gives every entry a condition that always passes, so the Mountains test has to
        // replace the first entry's condition afterwards.
        second.dialogueOptions[0].conditional = Param("Mountains", 1, 3);

        // Element 0 of data holds the first meeting, and element 1 holds the later visits.
        var depth = ScriptableObject.CreateInstance<DepthAsset>();
        depth.name = "Depths";
        // Colour control is off for the first world and on for the second.
        depth.data = new[] {
            Depth(a, Lines(DialogueSetMode.ordered, new[] { welcomeBack }, hello), Lines(DialogueSetMode.random, Say("Enter First", "A world, just for you.")), false),
            Depth(a, second, Lines(DialogueSetMode.random, Say("Enter Next 1", "Another world."), Say("Enter Next 2", "Something new, with a touch of <favColor>.")), true) };
        // The bot depth uses its own greeting and a shared-seed transition.
        depth.botData = Depth(a, Lines(DialogueSetMode.ordered, new[] { Say("Bot Again", "Another shared world. Enjoy.", EmotionState.botIdle) },
                Say("Bot Hello", "This world came from a seed someone shared. I am only the caretaker here.", EmotionState.botIdle)),
            Lines(DialogueSetMode.random, Say("Enter Seed", "A shared world.")), false);
        // This replaces the beginnings set by Depth, which ran on the line above.
        depth.botData.beginnings = new[] { "<intro>." };
        // Compiled with the depths, so the curve constructor's noise needs no compile at use.
        depth.bonusProcessors = new[] { a.curveVariation };
        // The second depth blends that bonus profile into its worlds.
        depth.data[1].loadPerfect = true;
        // Returns the finished asset to Create.
        return depth;
    }
}
