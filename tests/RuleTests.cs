/*
 * Runs xUnit tests that pin down the game's rules: conditions, dialogue sets, saves, curves,
 * noise, colours, chunks, audio, the dialogue manager's sequences, the pause interface and the
 * player's look. Every test class derives from RuleTest, which gives each test instance its own
 * Harness and disposes it when xUnit disposes that instance. Shared helpers build components on
 * inactive objects, dialogue lines and conditional sets, parameter sets, flat Perlin profiles and
 * octaves, and run coroutines to completion without waiting. Scene tests call h.Load("World")
 * first and then reach the managers through their static instance fields. Other tests assemble
 * managers one by one with Make, in the order the code under test reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using Random = UnityEngine.Random;
using static GameAssets;

// The rules, branches and error paths the play tests rest on, one class per part of src/. Every test starts with a reset
// engine and a fresh data folder (the Harness, with no scene until a test loads one).
namespace RuleTests;

/// <summary>
/// xUnit creates a new instance of the test class for every test, so the harness in h belongs to
/// one test only, and Dispose ends it after that test whether the test passed or threw.
/// </summary>
public abstract class RuleTest : IDisposable
{
    protected readonly Harness h = new Harness(null);
    public void Dispose() => h.Dispose();

    /// <summary>A component on a new inactive object, its fields set, then activated (Awake, OnEnable).</summary>
    protected static T Make<T>(Action<T> set = null) where T : Component
    {
        // The object is named after the component type, so each made object can be told apart by
        // its name.
        var go = new GameObject(typeof(T).Name);
        // Deactivating first means AddComponent does not run Awake or OnEnable yet, so those run
        // only after set has filled the fields; without this they would run on default field
        // values.
        go.SetActive(false);
        T c = go.AddComponent<T>();
        // set is optional; with none, the component wakes with its defaults.
        set?.Invoke(c);
        // Activation runs Awake then OnEnable with the fields that set chose.
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Unlike Make, the child is active when the component is added, so any Awake runs at once on
    /// default fields; passing false to SetParent keeps the child's local transform rather than its
    /// world transform.
    /// </summary>
    protected static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>UtilsManager then SaveManager, as the World scene wakes them, on a new state.</summary>
    protected static SaveManager Saves()
    {
        // UtilsManager is made first; later tests, such as the depth condition, then reach it
        // through UtilsManager.instance and the SaveManager through SaveManager.instance.
        Make<UtilsManager>();
        return Make<SaveManager>();
    }

    /// <summary>
    /// A two-key gradient running from a at time 0 to b at time 1; with a equal to b, it is one
    /// solid colour.
    /// </summary>
    protected static Gradient Grad(Color a, Color b) => GameAssets.Gradient((0, a), (1, b));

    /// <summary>
    /// The dialogue's name doubles as its text unless text is given. Tests read the name back to
    /// see which line was picked, and the seen flags are looked up by that same name, as in
    /// GetLocalParameter("B").
    /// </summary>
    protected static Dialogue Line(string name, string text = null)
    {
        var d = ScriptableObject.CreateInstance<Dialogue>();
        d.name = name;
        d.text = text ?? name;
        return d;
    }

    /// <summary>
    /// Whether the option passes is set only through defaultTrue on an otherwise default
    /// Conditional: the dialogue tests rely on a default condition passing when defaultTrue is
    /// false and failing when it is true.
    /// </summary>
    protected static ConditionDialogue Opt(Dialogue d, bool passes = true, bool repeatable = false) =>
        new ConditionDialogue { dialogue = d, conditional = new Conditional { defaultTrue = !passes }, repeatable = repeatable };

    /// <summary>
    /// The overflow is an empty array rather than null; tests that need overflow lines replace it
    /// after the set is built.
    /// </summary>
    protected static ConditionalDialogueSet Set(DialogueSetMode mode, params ConditionDialogue[] options) =>
        new ConditionalDialogueSet { mode = mode, dialogueOptions = options, overflowOptions = new ConditionDialogue[0] };

    /// <summary>A parameter whose every comment set holds one line named after it, e.g. "A Less And".</summary>
    protected static ParameterSet Param(string name, AIParameter p = AIParameter.mountains)
    {
        // Each local set is random mode with one passing line named "<name> <kind>". The dialogue
        // manager tests identify which set spoke, and whether the "And" variant was used, by this
        // name alone.
        ConditionalDialogueSet S(string kind) => Set(DialogueSetMode.random, Opt(Line(name + " " + kind)));
        return new ParameterSet
        {
            name = name, parameter = p, lessComments = S("Less"), lessCommentsAnd = S("Less And"), moreComments = S("More"),
            moreCommentsAnd = S("More And"), boundedHigh = S("High"), boundedLow = S("Low"), importantLess = S("Important Less"),
            importantMore = S("Important More"),
        };
    }

    /// <summary>
    /// The profile has only the given octaves; every other field keeps its default.
    /// </summary>
    protected static PerlinProfile Profile(params PerlinOctave[] octaves) => new PerlinProfile { octaves = octaves };

    /// <summary>A profile giving the same value everywhere.</summary>
    protected static PerlinProfile Constant(float value) => new PerlinProfile { octaves = new PerlinOctave[0], valueOffset = new PerlinFloat(value, 0, 0) };

    /// <summary>An octave whose every sample is value (a flat transformation), blended by mode.</summary>
    protected static PerlinOctave Oct(float value, BlendMode mode = BlendMode.addition, float strength = 1) => new PerlinOctave
    {
        blendMode = mode, strength = new PerlinFloat(strength, 0, 1), valueTransformation = new MultiCurve(new[] { Flat(value) }),
    };

    /// <summary>
    /// Drives a coroutine synchronously. Each yielded IEnumerator is run to its end before the
    /// outer routine moves on, depth first. Any other yielded value, such as null or a wait, is
    /// simply stepped past, so no game time passes.
    /// </summary>
    protected static void RunToEnd(IEnumerator routine)
    {
        while (routine.MoveNext())
            if (routine.Current is IEnumerator nested) RunToEnd(nested);
    }

    /// <summary>
    /// Compares red, green and blue to the given number of decimal places. Alpha is ignored, so
    /// checks on colour alone pass whatever alpha the code writes.
    /// </summary>
    protected static void Close(Color expected, Color actual, int digits = 3)
    {
        Assert.Equal(expected.r, actual.r, digits);
        Assert.Equal(expected.g, actual.g, digits);
        Assert.Equal(expected.b, actual.b, digits);
    }
}

/// <summary>
/// Tests how Conditional evaluates across its condition types, and how ConditionalAnimationCurve
/// chooses a curve.
/// </summary>
public class ConditionalRules : RuleTest
{
    // Mountains must lie in [2, 4]; the chained condition passes when Detail lies in [-1, 1].
    [Theory]
    [InlineData(2, false, false, true, true)]
    [InlineData(5, false, false, true, false)]
    [InlineData(3, true, false, true, false)]
    [InlineData(5, true, false, true, true)]
    [InlineData(3, false, true, false, false)]
    [InlineData(3, false, true, true, true)]
    [InlineData(3, true, true, false, true)]
    [InlineData(3, true, true, true, false)]
    public void AiParameterRangeIsInclusiveAndDefaultTrueNegatesItWithTheChainedAnd(int value, bool defaultTrue, bool useAnd, bool andPasses, bool expected)
    {
        // Reading the rows: when useAnd is false, the chained condition is ignored, so 5 fails [2,
        // 4] and defaultTrue flips that to true. Row (3, true, true, false, true) passes Mountains
        // but fails Detail, so the combined result is false, and negating it gives true.
        SaveManager save = Saves();
        save.SetParameter("Mountains", value);
        // Detail 0 lies inside [-1, 1] and 2 lies outside it, so andPasses controls only the
        // chained half of the condition.
        save.SetParameter("Detail", andPasses ? 0 : 2);
        var c = new Conditional
        {
            type = ConditionType.aiParameter, parameterName = "Mountains", min = 2, max = 4, defaultTrue = defaultTrue, useAnd = useAnd,
            and = new Conditional { type = ConditionType.aiParameter, parameterName = "Detail", min = -1, max = 1 },
        };
        // The expected result is the range test ANDed with the chain when useAnd is set, then
        // negated when defaultTrue is set.
        Assert.Equal(expected, c.Evaluate());
    }

    /// <summary>
    /// Each scenario sets up one condition type; the paired defaultTrue and expected columns show
    /// how that type treats defaultTrue.
    /// </summary>
    [Theory]
    [InlineData("missing key", false, false)]
    [InlineData("no save manager", true, true)]
    [InlineData("depth in range", false, true)]
    [InlineData("depth in range", true, false)]
    [InlineData("global set, must be set", true, true)]
    [InlineData("global unset, must be unset", true, true)]
    [InlineData("global set, must be unset", false, false)]
    [InlineData("skill held", false, true)]
    [InlineData("skill held", true, false)]
    [InlineData("skill not held", false, false)]
    public void EachConditionTypeFollowsItsOwnRule(string scenario, bool defaultTrue, bool expected)
    {
        // parameterName is both the AI parameter key and the global flag name. min and max of 1
        // and 2 serve as the depth range, so depth 2 is inside it.
        var c = new Conditional { defaultTrue = defaultTrue, parameterName = "metAI", min = 1, max = 2 };
        // Only the "no save manager" scenario runs with no SaveManager; its row expects true when
        // defaultTrue is set.
        if (scenario != "no save manager") Saves();
        switch (scenario)
        {
            case "missing key": c.type = ConditionType.aiParameter; break;
            case "no save manager": c.type = ConditionType.aiParameter; break;
            case "depth in range": c.type = ConditionType.depth; UtilsManager.instance.depth = 2; break;
            // The aiSkill type with largerJumps is checked against the save state's largeJumps
            // flag, which is set here; skies is left unset for "skill not held".
            case "skill held": c.type = ConditionType.aiSkill; c.skill = AISkill.largerJumps; SaveManager.instance.currentState.largeJumps = true; break;
            case "skill not held": c.type = ConditionType.aiSkill; c.skill = AISkill.skies; break;
            default:
                c.type = ConditionType.globalParameter;
                if (scenario.StartsWith("global set")) SaveManager.SetGlobalParameter("metAI", true);
                // requireActive is true only for "global set, must be set"; both "must be unset"
                // scenarios leave it false.
                c.requireActive = scenario.EndsWith("must be set");
                break;
        }
        Assert.Equal(expected, c.Evaluate());
        // An AI parameter key absent from a live save fails the condition and logs the key's name.
        if (scenario == "missing key") Assert.True(h.Logged("Key not found; metAI"));
    }

    [Fact]
    public void ConditionalCurveTakesTheFirstPassingConditionElseTheFallback()
    {
        // Each curve is flat at v, so Evaluate(0.5) returns exactly the value of whichever curve
        // was chosen.
        CurveCondition When(bool passes, float v) => new CurveCondition { curve = Flat(v), condition = new Conditional { defaultTrue = !passes } };
        // The second and third conditions both pass, and the first passing one wins, so the result
        // is 20, not 30.
        Assert.Equal(20, new ConditionalAnimationCurve(new[] { When(false, 10), When(true, 20), When(true, 30) }, Flat(0)).Evaluate(0.5f), 4);
        // With no passing condition, and then with no conditions at all (null), the fallback
        // curve's 5 is returned.
        Assert.Equal(5, new ConditionalAnimationCurve(new[] { When(false, 10) }, Flat(5)).Evaluate(0.5f), 4);
        Assert.Equal(5, new ConditionalAnimationCurve(null, Flat(5)).Evaluate(0.5f), 4);
    }
}

/// <summary>
/// Tests picking from conditional and plain dialogue sets, in ordered and random modes, and where
/// the seen flags are stored.
/// </summary>
public class DialogueSetRules : RuleTest
{
    /// <summary>
    /// Row 1: A fails its condition, so the picks are B then C, and each is marked seen. With every
    /// passing line seen, the overflow O is used twice. When C is repeatable it is never used up,
    /// so C repeats instead of the overflow.
    /// </summary>
    [Theory]
    [InlineData(false, false, "B,C,O,O")]
    [InlineData(true, false, "B,C,C,C")]
    [InlineData(false, true, "B,C,O,O")]
    public void OrderedConditionalSetGivesFirstPassingUnseenLineThenOverflow(bool cRepeatable, bool seeded, string expected)
    {
        // Save slot -1 marks a seeded run, as the depth data test also uses it. It is set before
        // the managers are made.
        if (seeded) SaveManager.saveSlot = -1;
        Saves();
        ConditionalDialogueSet set = Set(DialogueSetMode.ordered, Opt(Line("A"), passes: false), Opt(Line("B")), Opt(Line("C"), repeatable: cRepeatable));
        set.overflowOptions = new[] { Opt(Line("O")) };

        // Four picks from the same set, joined into one string to match a whole row at a time.
        Assert.Equal(expected, string.Join(",", Enumerable.Range(0, 4).Select(_ => set.PickDialogue().name)));
        // Every line seen: ordered mode still has something to say, from the overflow.
        Assert.True(set.HasNext());
        // Seen flags live in the global parameters in a seeded run, and in the slot's state otherwise.
        Assert.Equal(seeded, SaveManager.GetGlobalParameter("B"));
        Assert.Equal(!seeded, SaveManager.GetLocalParameter("B"));
        // A is never picked because its condition fails, so it gets no seen flag in either store.
        Assert.False(SaveManager.GetLocalParameter("A") || SaveManager.GetGlobalParameter("A"));
    }

    [Fact]
    public void RandomConditionalSetNeverRepeatsUntilAllAreSeenThenResets()
    {
        Saves();
        // Seeding Unity's random makes the order of the random picks repeatable from run to run.
        Random.InitState(5);
        // D always fails, so only A, B and C can ever be drawn.
        ConditionalDialogueSet set = Set(DialogueSetMode.random, Opt(Line("A")), Opt(Line("B")), Opt(Line("C")), Opt(Line("D"), passes: false));
        string[] abc = { "A", "B", "C" };

        // The first three picks are A, B and C in some order, with none repeated.
        Assert.Equal(abc, Enumerable.Range(0, 3).Select(_ => set.PickDialogue().name).OrderBy(n => n));
        Assert.False(set.HasNext());
        // Once all three are seen, the next pick starts the set over and draws again from the same
        // three.
        Assert.Contains(set.PickDialogue().name, abc);
        // GetLocalParameter is passed as the predicate: after the reset exactly one of A, B and C,
        // the one just drawn, is flagged as seen. Then a set whose only line fails returns null
        // rather than looping.
        Assert.Single(abc, SaveManager.GetLocalParameter);
        Assert.True(set.HasNext());

        // Nothing passes: two resets, then null.
        Assert.Null(Set(DialogueSetMode.random, Opt(Line("X"), passes: false)).PickDialogue());
    }

    [Fact]
    public void OrderedConditionalSetHasNothingNextWhenItsNextLineIsEmpty()
    {
        Saves();
        // An ordered set stops at a blank next line, even when a later line would do; an empty
        // ordered set has nothing next either.
        Assert.False(Set(DialogueSetMode.ordered, Opt(Line("Blank", "")), Opt(Line("After"))).HasNext());
        Assert.False(Set(DialogueSetMode.ordered).HasNext());
    }

    /// <summary>
    /// Tests the plain DialogueSet, which has no conditions.
    /// </summary>
    [Fact]
    public void RandomDialogueSetUsesEveryOptionBeforeRepeatingAndHandlesOneOrNone()
    {
        Saves();
        Random.InitState(9);
        var set = new DialogueSet { mode = DialogueSetMode.random, dialogueOptions = new[] { Line("A"), Line("B"), Line("C") } };
        // Random mode draws each of the three options once before any repeats.
        Assert.Equal(new[] { "A", "B", "C" }, Enumerable.Range(0, 3).Select(_ => set.PickDialogue().name).OrderBy(n => n));
        // The fourth pick resets the flags, so afterwards only that pick is marked seen.
        set.PickDialogue();
        Assert.Single(new[] { "A", "B", "C" }, SaveManager.GetLocalParameter);

        var one = new DialogueSet { mode = DialogueSetMode.random, dialogueOptions = new[] { Line("Only") } };
        // A set with one option always returns it, and the test expects no seen flag to be left
        // for it.
        Assert.Equal("Only", one.PickDialogue().name);
        Assert.False(SaveManager.GetLocalParameter("Only"));

        // An empty options array gives null and logs the message checked below.
        Assert.Null(new DialogueSet { dialogueOptions = new Dialogue[0] }.PickDialogue());
        Assert.True(h.Logged("No dialogue options were provided!"));
    }

    [Fact]
    public void OrderedDialogueSetGivesFirstUnusedOptionAndStartsOverWhenAllAreUsed()
    {
        Saves();
        var set = new DialogueSet { mode = DialogueSetMode.ordered, dialogueOptions = new[] { Line("A"), Line("B") } };
        // Ordered mode gives A, then B; the third pick clears both flags and starts again at A.
        // After the fourth pick both are flagged once more.
        Assert.Equal(new[] { "A", "B", "A", "B" }, Enumerable.Range(0, 4).Select(_ => set.PickDialogue().name));
        Assert.True(SaveManager.GetLocalParameter("A") && SaveManager.GetLocalParameter("B"));
    }
}

/// <summary>
/// Tests the save state's parameter bounds and play time, and the choice of depth data.
/// </summary>
public class SaveRules : RuleTest
{
    /// <summary>
    /// The rows place the Mountains bounds at -3 and 3. A missing key counts as 0, so adding -1
    /// gives -1 with no cut. 3 + 1 stays 3 and reports a cut, and -2 - 2 stops at -3, also
    /// reporting a cut.
    /// </summary>
    [Theory]
    [InlineData(null, -1, -1, false)]
    [InlineData(2, 1, 3, false)]
    [InlineData(3, 1, 3, true)]
    [InlineData(-2, -2, -3, true)]
    public void AddParameterStaysWithinBoundsAndTellsWhenCut(int? start, int delta, int expected, bool cut)
    {
        // A bare SaveState, with no managers, is enough for AddParameter and GetParameter.
        var state = new SaveState();
        if (start.HasValue) state.aiParameters["Mountains"] = start.Value;
        // AddParameter's return value says whether the result had to be cut to fit the bounds.
        Assert.Equal(cut, state.AddParameter("Mountains", delta));
        Assert.Equal(expected, state.GetParameter("Mountains"));
    }

    [Fact]
    public void PlayTimeCarriesSecondsIntoMinutesAndMinutesIntoHours()
    {
        // Play time is counted on the SaveManager's current state, so the managers must exist.
        SaveState state = Saves().currentState;
        state.minutesPlayed = 59;
        // 30 seconds on top of 59 minutes leaves the minutes as they were.
        EngineHost.Step(30);
        Assert.Equal((0, 59), (state.hoursPlayed, state.minutesPlayed));
        // 31 more seconds make 61 in all, which completes a minute: 59 becomes 60 minutes, which
        // carries into 1 hour and 0 minutes.
        EngineHost.Step(31);
        Assert.Equal((1, 0), (state.hoursPlayed, state.minutesPlayed));
    }

    /// <summary>
    /// Slot 0 at depth 0 reads the first entry, and depth 7 is past both entries, so it reuses the
    /// last. Slot -1, a seeded run, reads botData whatever the depth.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "first")]
    [InlineData(0, 7, "last")]
    [InlineData(-1, 0, "bot")]
    public void DepthDataReusesTheLastDepthAndTheBotsInASeededRun(int slot, int depth, string expected)
    {
        var asset = ScriptableObject.CreateInstance<DepthAsset>();
        asset.data = new[] { new DepthData { notes = "first" }, new DepthData { notes = "last" } };
        asset.botData = new DepthData { notes = "bot" };
        SaveManager.saveSlot = slot;
        // The asset and the depth are set before UtilsManager wakes, and then depthData is read
        // from it.
        UtilsManager utils = Make<UtilsManager>(u => { u.depthAsset = asset; u.depth = depth; });
        Assert.Equal(expected, utils.depthData.notes);
    }
}

/// <summary>
/// Tests evolving curves, multi-curves and the generated-curve constructor.
/// </summary>
public class CurveRules : RuleTest
{
    // Three flat curves (0, 10, 20) spread over the evolution curve's 4 units of depth.
    [Theory]
    [InlineData(1, 5)]
    [InlineData(2, 10)]
    [InlineData(3, 15)]
    [InlineData(9, 20)]
    public void EvolvingCurveBlendsBetweenNeighbouringCurvesAndStopsAtTheLast(float evolve, float expected)
    {
        // Three curves give two gaps across 4 units, so each gap spans 2 units. At evolve 1 the
        // value is halfway from 0 to 10, giving 5, and at 3 it is halfway from 10 to 20, giving
        // 15. At evolve 9 it stays on the last curve, 20.
        var curve = new EvolvingCurve(new[] { CFlat(0), CFlat(10), CFlat(20) }, Utils.GetDefaultConditionalCurve(CurveType.linearDown, 4, 1));
        // The curves are flat, so the 0.3 sample time does not change the result.
        Assert.Equal(expected, curve.SampleCurve(evolve, 0.3f), 3);
    }

    // Flat curves 5, 10, 20; the distribution noise is a constant position, spread evenly over the gaps between curves
    // (0.8 → 0.6 of the way from 10 to 20).
    [Theory]
    [InlineData(0, 0.5f, 0)]
    [InlineData(1, 0.5f, 5)]
    [InlineData(3, -2, 5)]
    [InlineData(3, 1.5f, 20)]
    [InlineData(3, 0.8f, 16)]
    public void MultiCurveTakesTheEndCurvesAtItsEndsAndBlendsBetween(int count, float position, float expected)
    {
        // count picks how many of the flat curves are used, from none to all three.
        AnimationCurve[] curves = new[] { Flat(5), Flat(10), Flat(20) }.Take(count).ToArray();
        // A distribution profile is given only when there are at least two curves to blend
        // between.
        var multi = new MultiCurve(curves, count > 1 ? Constant(position) : null);
        // Rows: no curves give 0, and one curve gives its own 5. Positions -2 and 1.5 are clamped
        // onto the end curves. At 0.8, the two gaps make it 1.6 gaps in, so 0.6 of the way from 10
        // to 20, giving 16.
        Assert.Equal(expected, multi.Evaluate(12, 34, 0.6f), 3);
    }

    [Fact]
    public void GeneratedCurveIsStretchedOntoTheWidthAndHeightRanges()
    {
        // Seeding Unity's random keeps the generated curve the same from run to run.
        Random.InitState(3);
        var c = ScriptableObject.CreateInstance<CurveConstructor>();
        c.widthRange = new Vector2(2, 5);
        c.heightRange = new Vector2(-1, 3);
        c.curves = new[] { GameAssets.Line(0, 1), Flat(0.5f) };
        // Every frequency is a flat curve, so the constructor's choices do not vary with depth 0.
        c.sampleCountFrequency = CFlat(2);
        c.pointCountFrequency = new EvolvingCurve(new[] { CFlat(6) }, CFlat(1));
        c.tangentFrequency = CFlat(0);
        c.weightingFrequency = CFlat(1f / 3f);

        // The key count comes from pointCountFrequency's 6, the times fill widthRange 2..5, and
        // the values fill heightRange -1..3.
        Keyframe[] keys = c.GenerateCurve(0).keys;
        Assert.Equal(6, keys.Length);
        Assert.Equal(2, keys.Min(k => k.time), 4);
        Assert.Equal(5, keys.Max(k => k.time), 4);
        // Both base curves rise or stay flat, so the heights rise with time from the low end to the high end.
        Assert.Equal(-1, keys[0].value, 4);
        Assert.Equal(3, keys[keys.Length - 1].value, 4);
        // Strictly rising heights: no two keys in a row share the same value.
        for (int i = 1; i < keys.Length; i++) Assert.True(keys[i].value > keys[i - 1].value);
    }
}

/// <summary>
/// Tests Perlin profile generation, processors, range mapping, octave blending and clamped Perlin
/// floats.
/// </summary>
public class NoiseRules : RuleTest
{
    // The designer's processor text is compiled at run time and runs on each generated octave and on the profile; a text
    // that does not compile stops with its compiler error.
    [Fact]
    public void ProcessorTextIsCompiledAndChangesTheGeneratedProfile()
    {
        // The surface constructor comes from the test assets. The processors assign fields on each
        // octave's scale and on the profile.
        PerlinConstructor c = GameAssets.Create().surface;
        c.octaveProcessors = "scale.usePerlin = false; scale.value = 42;";
        c.perlinProcessors = "perlin.altScale = 3;";
        c.CompileProcessors(true);
        PerlinProfile p = null;
        RunToEnd(c.GenerateProfile(0, v => p = v));
        // With scale.usePerlin false, the scale is the fixed 42 at any sample point, here (5, 5).
        Assert.All(p.octaves, o => Assert.Equal(42, o.scale.GetValue(5, 5)));
        Assert.Equal(3, p.altScale);

        // The missing expression is a syntax error; compiling it throws, and the message carries
        // the C# compiler's "error CS" code.
        c.octaveProcessors = "scale.value = ;";
        Assert.Contains("error CS", Assert.ThrowsAny<Exception>(() => c.CompileProcessors(true)).Message);
    }

    // A profile gets only the octaves that could be chosen; a field at depth 9, whose nested noise would pass the
    // recursion cap, takes a fixed value.
    [Fact]
    public void GenerationKeepsToTheChosenOctavesAndStopsNestingAtTheCap()
    {
        PerlinConstructor c = GameAssets.Create().surface;
        // octaveCount asks for 3 octaves; these assets yield only one, which is kept, and an error
        // is logged.
        c.octaveCount = new EvolvingCurve(new[] { CFlat(3) }, CFlat(1));
        PerlinProfile p = null;
        RunToEnd(c.GenerateProfile(0, v => p = v));
        Assert.Single(p.octaves);
        Assert.Contains(h.Errors(), e => e.Contains("There isn't enough octaves!"));

        var field = new PerlinFloat(0, 0, 0);
        // Depth 9 is passed as the nesting depth. Even with a chance of 1 for nested noise, the
        // field ends with usePerlin false and the fixed value 1.
        RunToEnd(c.GenerateField(field, new PerlinEvolution { chancePerlin = new EvolvingFloat(1, 0, 1, CFlat(1)), valueCurve = c.scale.valueCurve }, 9));
        Assert.False(field.usePerlin);
        Assert.Equal(1, field.value);
    }

    // ModifyRange scales the sampled range to the asked width, then moves its low end onto the asked minimum.
    [Fact]
    public void ModifyRangeMapsTheSampledRangeOntoTheAskedOne()
    {
        PerlinProfile p = null;
        RunToEnd(GameAssets.Create().surface.GenerateProfile(0, v => p = v));
        // A fixed offset is used so the offset adds no noise of its own to the sampled range.
        p.valueOffset = new PerlinFloat(0.3f, 0, 0);
        // Example: if the sampled range were 0..2, it would be scaled by 2 to 0..4 and then moved
        // up by 2 to give 2..6.
        p.ModifyRange(2, 6);
        Vector2 range = p.GetSampledRange();
        Assert.Equal(2, range.x, 3);
        Assert.Equal(6, range.y, 3);
    }

    // The first octave adds 2, the second is blended by the mode; values[1] is what was blended in.
    [Theory]
    [InlineData(BlendMode.addition, 3f, 1f, 5f, 3f)]
    [InlineData(BlendMode.subtraction, 0.5f, 1f, 1.5f, 0.5f)]
    [InlineData(BlendMode.multiply, 3f, 1f, 6f, 3f)]
    [InlineData(BlendMode.multiply, 3f, 0f, 2f, 1f)]
    [InlineData(BlendMode.divide, 4f, 1f, 0.5f, 4f)]
    [InlineData(BlendMode.divide, 0.05f, 1f, 20f, 0.1f)]
    [InlineData(BlendMode.divide, -0.05f, 1f, -20f, -0.1f)]
    [InlineData(BlendMode.multiplyByPrevious, 3f, 1f, 8f, 3f)]
    public void BlendModesCombineEachOctaveWithTheResultSoFar(BlendMode mode, float second, float strength, float expected, float blended)
    {
        // The octaves here are flat, so the noise itself cancels out. Reseeding makes every sample
        // repeatable all the same.
        PerlinNoise.Reseed(1);
        // Rows: addition gives 2 + 3 = 5, subtraction 2 - 0.5 = 1.5 and multiply 2 × 3 = 6. At
        // strength 0 the multiplier becomes 1, leaving 2. Divide gives 2 / 4 = 0.5, and the
        // divisors 0.05 and -0.05 are taken as 0.1 and -0.1, giving 20 and -20. multiplyByPrevious
        // adds 3 × 2, giving 8.
        PerlinProfile p = Profile(Oct(2), Oct(second, mode, strength));
        Assert.Equal(expected, PerlinNoise.SampleFloat(p, 3.3f, 7.1f), 4);
        // SampleOctaves must agree with SampleFloat and also return each octave's own blended
        // value.
        var (result, values) = PerlinNoise.SampleOctaves(p, 3.3f, 7.1f);
        Assert.Equal(expected, result, 4);
        Assert.Equal(blended, values[1], 4);
    }

    [Fact]
    public void PreviousRangeScalesAnOctaveByWhereThePreviousLiesInItsRange()
    {
        // Reseeded only so the sampling is repeatable; both octaves here are flat.
        PerlinNoise.Reseed(1);
        // The first octave gives 0.5 × 4 = 2 of a range (0, 4); the second's 3 is scaled by 0.5 through an identity curve.
        PerlinProfile Make()
        {
            PerlinOctave first = Oct(0.5f);
            first.scale = new PerlinFloat(4, 0, 200);
            PerlinOctave second = Oct(3);
            second.usePreviousRange = true;
            second.rangeTransform = new MultiCurve(new[] { GameAssets.Line(0, 1) });
            return Profile(first, second);
        }
        PerlinProfile a = Make();
        Assert.Equal(3.5f, PerlinNoise.SampleFloat(a, 5, 6), 4);
        // Sampling fills in the first octave's range as (0, 4), the 0..1 value times the scale of
        // 4.
        Assert.Equal(new Vector2(0, 4), a.octaves[0].range);
        // A fresh profile sampled through SampleOctaves gives the same 3.5, so the result does not
        // depend on a range left behind by an earlier SampleFloat call.
        Assert.Equal(3.5f, PerlinNoise.SampleOctaves(Make(), 5, 6).Item1, 4);
    }

    [Theory]
    [InlineData(true, 5f, 2f)]
    [InlineData(true, -3f, 0f)]
    [InlineData(true, 1f, 1f)]
    [InlineData(false, 7f, 7f)]
    public void PerlinFloatClampsNoiseToItsBoundsButNotAFixedValue(bool usePerlin, float raw, float expected)
    {
        // The bounds are 0..2. Noise of 5 clamps to 2, -3 clamps to 0 and 1 passes unchanged. A
        // fixed value of 7 is returned as it is.
        var f = new PerlinFloat(raw, 0, 2) { usePerlin = usePerlin, perlin = Constant(raw) };
        Assert.Equal(expected, f.GetValue(1, 2), 4);
    }
}

/// <summary>
/// Tests colour sampling from colour profiles, features and the colour constructor.
/// </summary>
public class ColorRules : RuleTest
{
    /// <summary>
    /// A feature with one solid colour and no octave features.
    /// </summary>
    static ColorFeature Feature(Color c) => new ColorFeature(Grad(c, c), new ColorOctaveFeature[0]);

    // Red, green and blue features over a contribution range of (0, 1).
    [Theory]
    [InlineData(0f, 1f, 0f, 0f)]
    [InlineData(1.5f, 0f, 0f, 1f)]
    [InlineData(0.75f, 0f, 0.5f, 0.5f)]
    public void SampleColorTakesTheEndFeaturesAtItsEndsAndBlendsBetween(float noise, float r, float g, float b)
    {
        // Three features give two gaps. Noise 0 gives red and 1.5 clamps to blue. 0.75 is 1.5 gaps
        // in, halfway from green to blue, giving (0, 0.5, 0.5).
        var profile = new ColorProfile
        {
            colorFeatures = new[] { Feature(Color.red), Feature(Color.green), Feature(Color.blue) },
            perlinContribution = Constant(noise),
        };
        // The contribution's range maps the noise onto the features, so 0 is the first feature and
        // 1 the last.
        profile.perlinContribution.range = new Vector2(0, 1);
        Close(new Color(r, g, b), profile.SampleColor(10, 20, 0.5f, null, null));
    }

    [Fact]
    public void ColorFeatureClampsHeightAndPullsTowardEachOctaveByItsId()
    {
        var ramp = new ColorFeature(Grad(Color.black, Color.white), new ColorOctaveFeature[0]);
        // Heights outside 0..1 are clamped: 2 gives the gradient's white end and -1 its black end.
        Close(Color.white, ramp.Evaluate(2, null, null));
        Close(Color.black, ramp.Evaluate(-1, null, null));

        // Only octave 1 has a feature: its value 5 lies halfway in its range (0, 10), so the colour is halfway to white.
        PerlinProfile perlin = Profile(new PerlinOctave(), new PerlinOctave());
        // Octave 0 has no feature, so its value 0.9 and its range do not count.
        perlin.octaves[0].sampledRange = new Vector2(0, 1);
        perlin.octaves[1].sampledRange = new Vector2(0, 10);
        var feature = new ColorFeature(Grad(Color.black, Color.black), new[] { new ColorOctaveFeature(1, Color.white) });
        // Octave 1 samples 5, which lies at 0.5 of its range (0, 10), so the black base is pulled
        // halfway to white.
        Close(new Color(0.5f, 0.5f, 0.5f), feature.Evaluate(0.3f, new[] { 0.9f, 5f }, perlin));
    }

    [Fact]
    public void GroundColourIsTheMeanOfTheTerrainColoursNotTheSkyColour()
    {
        // Both the Perlin and Unity random seeds are fixed, so the generated profile is
        // repeatable.
        PerlinNoise.Reseed(7);
        Random.InitState(7);
        PerlinConstructor spatial = Scenes.Assets().colorVariation;
        // The spatial variation's processors are compiled before the constructor uses them.
        spatial.CompileProcessors();
        UtilsManager utils = Scenes.Utilities(null, null, null, null);
        utils.gameObject.SetActive(true);
        // The NoiseManager's noise is the terrain profile that the colour constructor samples.
        NoiseManager noise = Make<NoiseManager>();
        // The terrain lies below the gradient everywhere, so every terrain sample is its low end, black.
        noise.noise = Constant(-5);

        var c = ScriptableObject.CreateInstance<ColorConstructor>();
        c.gradients = new[] { Grad(Color.black, Color.white) };
        // Each frequency is flat: one gradient, two keys and a width of 1, so the black-to-white
        // gradient is used as it is.
        c.gradientCountFrequency = CFlat(1);
        c.keyCountFrequency = CFlat(2);
        c.gradientWidthFrequency = CFlat(1);
        // No sky colour variance and one star colour, so the sky side adds no randomness.
        c.maxSkyColorVariance = 0;
        c.starColors = new[] { Color.white };
        c.spatialVariation = spatial;
        ColorProfile profile = null;
        RunToEnd(c.GenerateProfile(v => profile = v, noise.noise));

        Assert.NotNull(profile);
        // The terrain gradient passed to the NoiseManager is sampled at its middle, which is mid
        // grey.
        Close(new Color(0.5f, 0.5f, 0.5f), noise.colorGradient.Evaluate(0.5f));
        // The skybox ground colour follows the terrain samples, all black here, rather than the
        // grey middle of the gradient.
        Close(Color.black, utils.skyboxMat.GetColor("_GroundColor"));
    }
}

/// <summary>
/// Tests choosing a chunk's quality level and colouring its mesh vertices.
/// </summary>
public class ChunkRules : RuleTest
{
    /// <summary>built lists levels with a mesh: "3" usable, "3d" disabled, "3e" with no vertices.</summary>
    [Theory]
    [InlineData(4, 0, "2,1", 1)]
    [InlineData(2, 4, "", 2)]
    [InlineData(0, 3, "1,2d,3e", 1)]
    public void ClosestAvailableQualityWalksTowardTheTargetKeepingTheFarthestUsableLevel(int current, int target, string built, int expected)
    {
        // Five quality levels, 0 to 4; only the levels named in built get a mesh.
        Chunk chunk = Make<Chunk>(c => c.qualities = new[] { 3, 5, 9, 17, 33 });
        foreach (string spec in built.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // The first character of each spec is the level digit, and any letter after it marks
            // the mesh as disabled or empty.
            int level = spec[0] - '0';
            ChunkMesh mesh = Child<ChunkMesh>(chunk, "Level " + level);
            mesh.meshFilter = mesh.gameObject.AddComponent<MeshFilter>();
            var m = new Mesh();
            // An "e" level gets a mesh with no vertices; every other level gets one triangle.
            if (!spec.EndsWith("e")) m.SetVertices(new[] { Vector3.zero, Vector3.right, Vector3.forward });
            mesh.meshFilter.mesh = m;
            // A "d" level keeps its vertices but has its ChunkMesh disabled.
            mesh.enabled = !spec.EndsWith("d");
            chunk.qualityLevels[level] = new ChunkQuality(mesh, level);
        }
        // Row 1 walks down from 4 toward 0 through the built levels 2 and 1 and keeps 1, the
        // farthest usable level. Row 2 has nothing built and stays at 2. Row 3 has only level 1
        // usable, because 2 is disabled and 3 is empty.
        chunk.currentQuality = current;
        Assert.Equal(expected, chunk.GetClosestAvailableQuality(target));
    }

    /// <summary>
    /// The colour of each vertex is its height remapped by the profile's measured sample range (a black-to-white
    /// gradient here). The perfect path blends a bonus profile, measured the same way, into the base colour red.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChunkColoursComeFromHeightsRemappedByTheMeasuredSampleRange(bool perfect)
    {
        PerlinNoise.Reseed(3);
        var depth = ScriptableObject.CreateInstance<DepthAsset>();
        // loadPerfect on the only depth entry decides whether the chunk takes the perfect path.
        depth.data = new[] { new DepthData { loadPerfect = perfect } };
        Make<UtilsManager>(u => u.depthAsset = depth);
        // The mesh prefab is registered under "Mesh" in the pool named "Pool".
        PoolManager.Pools.Create("Pool").RegisterPrefab("Mesh", Scenes.MeshPrefab);
        PerlinProfile Hills()
        {
            // The frequency keeps the 100-unit sample grid of GetSampledRange off the noise lattice, where it would be flat.
            return Profile(new PerlinOctave { frequency = new PerlinFloat(0.4137f, 0, 5), scale = new PerlinFloat(3, 0, 200), useTransformation = false });
        }
        ColorProfile Shades()
        {
            // The contribution is a constant 0 over a range of (0, 1), so the single
            // black-to-white feature is the only one used.
            var color = new ColorProfile { colorFeatures = new[] { new ColorFeature(Grad(Color.black, Color.white), new ColorOctaveFeature[0]) }, perlinContribution = Constant(0) };
            color.perlinContribution.range = new Vector2(0, 1);
            return color;
        }
        NoiseManager manager = Make<NoiseManager>(n =>
        {
            // One perfect variant: the variation, bonus and colour profiles all sit at index 0.
            n.perfectCount = 1;
            n.perfectVariationProfiles = new[] { Hills() };
            n.perfectProfiles = new[] { Hills() };
            n.perfectColors = new[] { Shades() };
            // Red is the base colour. On the perfect path it carries no green, so any green seen
            // below comes from the bonus shade alone.
            n.baseColor = Color.red;
        });
        PerlinProfile noise = Hills();

        // A chunk with its own noise builds its live level at once on waking.
        Chunk chunk = Make<Chunk>(c =>
        {
            // Quality 9 gives a 9 × 9 grid, 81 vertices, over a chunk of size 8.
            c.qualities = new[] { 9 };
            c.liveQuality = 0;
            c.chunkSize = 8;
            // Border vertices, those in the first or last row or column, are lowered by this edge
            // dip, 0.1.
            c.edgeDip = 0.1f;
            // With its own noise, the chunk samples this profile rather than the manager's.
            c.privateNoise = true;
            c.noise = noise;
            c.projectionSurface = Constant(0);
            c.color = Shades();
        });
        Assert.Empty(h.Errors());

        Mesh mesh = chunk.qualityLevels[0].mesh.meshFilter.mesh;
        Vector3[] points = mesh.vertices;
        Color[] colors = mesh.colors;
        Assert.Equal(81, colors.Length);
        // Every colour is a finite number, and every alpha is 0.
        Assert.All(colors, c => Assert.True(float.IsFinite(c.r) && float.IsFinite(c.g) && float.IsFinite(c.b) && c.a == 0));
        if (perfect)
        {
            // Strength is the variation's place in its measured range, remapped to -0.3..1; where positive, a
            // quarter of the bonus height is added and the colour moves halfway by strength to the bonus shade.
            PerlinProfile variation = manager.perfectVariationProfiles[0], bonus = manager.perfectProfiles[0];
            // The sample ranges were filled in while the chunk was built, and are read back here
            // to repeat its arithmetic.
            Vector2 vr = variation.sampleRange, br = bonus.sampleRange;
            for (int i = 0; i < points.Length; i++)
            {
                float x = points[i].x, z = points[i].z, dip = i % 9 == 0 || i / 9 == 0 || i % 9 == 8 || i / 9 == 8 ? 0.1f : 0;
                // Example: a variation at 0.5 of its range gives 0.5 × 1.3 - 0.3 = 0.35. Anything
                // below about 0.23 of the range clamps to 0.
                float strength = Mathf.Clamp01((PerlinNoise.SampleFloat(variation, x, z) - vr.x) / (vr.y - vr.x) * 1.3f - 0.3f);
                float y = PerlinNoise.SampleOctaves(bonus, x, z).Item1;
                float shade = Mathf.Clamp01((y - br.x) / (br.y - br.x));
                // The first vertex must really feel the bonus, otherwise the check would pass with
                // no bonus applied.
                if (i == 0) Assert.True(strength > 0.1f);
                // The height is a quarter of the bonus height times the strength, less the dip at
                // the border. With strength 0, the bonus adds nothing.
                Assert.Equal(y * strength * 0.25f - dip, points[i].y, 3);
                // Example: a shade of 1 at strength 1 gives green 0.5, halfway from red toward the
                // white end.
                Assert.Equal(shade * strength * 0.5f, colors[i].g, 3);
            }
            return;
        }
        Vector2 range = noise.sampleRange;
        // A near-flat sample range would make the remapping meaningless, so it must be wider than
        // 0.1.
        Assert.True(range.y - range.x > 0.1f);
        for (int i = 0; i < points.Length; i++)
        {
            int w = i % 9, hh = i / 9;
            // Adding the dip back recovers the noise height the colour was taken from.
            float height = points[i].y + (w == 0 || hh == 0 || w == 8 || hh == 8 ? 0.1f : 0);
            // The red channel is that height's clamped place in the measured range, so a vertex at
            // the top of the range is white.
            Assert.Equal(Mathf.Clamp01((height - range.x) / (range.y - range.x)), colors[i].r, 3);
        }
        // The colours must really vary across the chunk, not sit at one clamped end.
        Assert.True(colors.Max(c => c.r) - colors.Min(c => c.r) > 0.1f);
    }
}

/// <summary>
/// Tests music track choice and drawing audio sets for a block.
/// </summary>
public class AudioRules : RuleTest
{
    [Fact]
    public void MusicNeverRepeatsAnyOfTheLastThreeTracksCountingTheMenuTrack()
    {
        // Five distinct clips, so an unchanged or repeated track shows as the same object.
        AudioClipSet[] tracks = Enumerable.Range(0, 5).Select(i => new AudioClipSet { clip = AudioClip.Create("Track " + i, 100) }).ToArray();
        // selectedMusic is static and outlives the test, so it is saved here and restored in the
        // finally block.
        AudioClipSet menuTrack = MenuManager.selectedMusic;
        try
        {
            // The menu track counts as the first track played.
            MenuManager.selectedMusic = tracks[0];
            Random.InitState(11);
            AudioController music = Make<AudioController>(c => c.source = c.gameObject.AddComponent<AudioSource>());
            AudioManager audio = Make<AudioManager>(a =>
            {
                a.musicController = music;
                a.musicClips = tracks;
                a.mixer = new AudioMixer();
                // A flat music time frequency of 20.
                a.musicTimeFrequency = Flat(20);
            });
            // The history starts with the menu track, then whatever clip the manager chose when it
            // woke.
            var played = new List<AudioClip> { tracks[0].clip, music.source.clip };
            // Sixty restarts give enough draws to show any repeat within the last three tracks.
            for (int i = 0; i < 60; i++)
            {
                audio.StartMusic();
                played.Add(music.source.clip);
            }
            // Each clip differs from each of the up to three clips before it. With five tracks,
            // only two are ever eligible.
            for (int i = 1; i < played.Count; i++)
                for (int back = 1; back <= 3 && back <= i; back++)
                    Assert.NotSame(played[i - back], played[i]);
            // All five tracks are used over the run.
            Assert.Equal(5, played.Distinct().Count());
        }
        finally { MenuManager.selectedMusic = menuTrack; }
    }

    [Fact]
    public void AudioBlockDrawsDistinctSetsAndNoMoreThanThereAre()
    {
        var c = ScriptableObject.CreateInstance<AudioConstructor>();
        c.audioSets = new[] { new AudioSet(), new AudioSet(), new AudioSet() };
        // Asking for 5 sets when only 3 exist gives all three, once each.
        c.setCountFrequency = CFlat(5);
        AudioBlock block = c.GetAudioBlock();
        Assert.Equal(3, block.audioSets.Length);
        Assert.Equal(3, block.audioSets.Distinct().Count());
    }
}

/// <summary>Sequences, events and options of the AI's dialogue, in the example's World scene.</summary>
public class DialogueManagerRules : RuleTest
{
    /// <summary>
    /// Shortcuts to the scene's managers, valid only after h.Load("World").
    /// </summary>
    DialogueManager dm => DialogueManager.instance;
    InterfaceManager ui => InterfaceManager.instance;

    /// <summary>
    /// Loads the World scene, gives the interface its last parameter sets, A, B and C by default,
    /// and sets each feedback button's answer in order.
    /// </summary>
    void World(int a, int b, int c, params ParameterSet[] sets)
    {
        h.Load("World");
        ui.lastParameters = sets.Length > 0 ? sets.ToList() : new List<ParameterSet> { Param("A"), Param("B"), Param("C") };
        int[] values = { a, b, c };
        for (int i = 0; i < 3; i++) ui.feedbackButtons[i].selectedValue = values[i];
    }

    /// <summary>Runs the sequence as EndConversation would chain it, and lists each line said, then the line after it.</summary>
    List<string> Run(string sequence)
    {
        // runningSequence is set first, as EndConversation reads it to chain the next step.
        var said = new List<string>();
        dm.runningSequence = sequence;
        dm.RunConversationSequence(sequence);
        // At most 10 steps, so a sequence that never empties ends the loop instead of hanging the
        // test.
        for (int i = 0; i < 10 && dm.runningSequence.Length > 0; i++)
        {
            said.Add(dm.currentDialogue.name);
            dm.EndConversation();
        }
        // The line that follows the sequence, the depth conversation, is recorded last.
        said.Add(dm.currentDialogue.name);
        return said;
    }

    [Fact]
    public void CommentSequenceVoicesEachAnswerOtherThanSameThenTheDepthConversation()
    {
        // Answers Less, Same and More: A speaks its Less line and B is silent. C, following a
        // comment, uses its More And line.
        World(0, 1, 2);
        // "First Again": the depth's starting set once its first line was said on waking.
        Assert.Equal(new[] { "A Less", "C More And", "First Again" }, Run("<comment>."));
        Assert.Equal("", dm.runningSequence);
        // A second run gives the same lines, so nothing from the first run carries over into the
        // second.
        Assert.Equal(new[] { "A Less", "C More And", "First Again" }, Run("<comment>."));
    }

    [Fact]
    public void ImportantSequenceQueuesBoundedAnswersInOrderAndBuildsAFreshQueueEachTime()
    {
        ParameterSet a = Param("A"), b = Param("B"), c = Param("C");
        // With every set marked as bounded last time, the bounded lines are spoken.
        a.lastBounded = b.lastBounded = c.lastBounded = true;
        // Answers More, Less and More, so A and C say High and B says Low, in parameter order.
        World(2, 0, 2, a, b, c);
        Assert.Equal(new[] { "A High", "B Low", "C High", "First Again" }, Run("<important>."));
        Assert.Equal(new[] { "A High", "B Low", "C High", "First Again" }, Run("<important>."));
    }

    // Answers are 0 (Less), 1 (Same) and 2 (More), as the feedback buttons give them, the <comment> step reads them and
    // NextLevel turns them into -1, 0 and +1: Same has nothing important to say.
    [Fact]
    public void ImportantSequenceSpeaksForLessAndMoreButNotForSame()
    {
        // Same gives 0 after NextLevel, so B has nothing important and only A and C speak.
        World(0, 1, 2);
        Assert.Equal(new[] { "A Important Less", "C Important More", "First Again" }, Run("<important>."));
    }

    [Theory]
    [InlineData("<intro>*.", 1, 1, 1, false, true)]
    [InlineData("<intro><rating>.", 1, 1, 1, false, true)]
    [InlineData("<intro><comment>.", 1, 1, 1, false, false)]
    [InlineData("<intro><comment>.", 1, 0, 1, false, true)]
    [InlineData("<intro><important>.", 1, 1, 1, false, false)]
    [InlineData("<intro>.", 1, 1, 1, true, true)]
    public void IntroHasAFollowupWhenTheRestOfTheSequenceHasSomethingToSay(string sequence, int a, int b, int c, bool force, bool followup)
    {
        // The rows vary what follows <intro>. "*" and <rating> always give a follow-up, while a
        // comment or important step gives one only when some answer is not Same. A forced
        // follow-up needs no later step.
        World(a, b, c);
        dm.forceIntroFollowup = force;
        dm.RunConversationSequence(sequence);
        Assert.Contains(dm.currentDialogue.name, followup ? new[] { "Intro 1", "Intro 2" } : new[] { "Intro Short" });
        // "<intro>" is 7 characters long, so the running sequence keeps everything after it.
        Assert.Equal(sequence.Substring(7), dm.runningSequence);
        // The force flag is used up by the intro.
        Assert.False(dm.forceIntroFollowup);
    }

    // A forced intro with nothing to say goes straight on to the depth's conversation.
    [Fact]
    public void ForcedIntroWithNoLineGoesOnToTheDepthConversation()
    {
        World(1, 1, 1);
        // These fields of the scene's depth data are changed for the test and restored in the
        // finally block.
        DepthData d = UtilsManager.instance.depthData;
        ConditionalDialogueSet intro = d.introNoFollowupDialogue;
        bool force = d.forceIntro;
        try
        {
            d.forceIntro = true;
            // An empty ordered intro set has no line to give.
            d.introNoFollowupDialogue = Set(DialogueSetMode.ordered);
            // Cleared so the assertion sees only what PlayDepthConversation chooses.
            dm.currentDialogue = null;
            dm.PlayDepthConversation();
            Assert.Equal("First Again", dm.currentDialogue?.name);
            Assert.Equal("", dm.runningSequence);
        }
        finally { d.introNoFollowupDialogue = intro; d.forceIntro = force; }
    }

    [Fact]
    public void UnknownSequenceCommandLogsAnErrorAndFallsBackToTheDepthConversation()
    {
        World(1, 1, 1);
        // runningSequence is set as Run does, so the error path has a sequence to clear.
        dm.runningSequence = "<bogus>.";
        dm.RunConversationSequence("<bogus>.");
        Assert.Contains(h.Errors(), e => e.Contains("invalid"));
        Assert.Equal("", dm.runningSequence);
        Assert.Equal("First Again", dm.currentDialogue.name);
    }

    // Four option buttons: the options shown are the first that pass, up to maxOptions and the buttons.
    [Theory]
    [InlineData(9, "I like green,B,C,D")]
    [InlineData(2, "I like green,B")]
    public void OptionsShowThePassingOnesUpToTheButtonsAndMaxOptions(int maxOptions, string labels)
    {
        World(1, 1, 1);
        SaveManager.instance.currentState.favColor = "green";
        DialogueOption O(string label, bool passes = true) => new DialogueOption { optionName = label, dialogue = Line("Then " + label), condition = new Conditional { defaultTrue = !passes } };
        Dialogue question = Line("Question");
        question.type = DialogueType.options;
        question.maxOptions = maxOptions;
        question.dialogueOptions = new[] { O("I like <favColor>"), O("Hidden", false), O("B"), O("C"), O("D"), O("E") };
        // Row 1 allows 9 options but has only four buttons, so four are shown. Row 2 stops at
        // maxOptions, 2.
        dm.StartConversation(question);

        string[] shown = dm.buttons.Select((b, i) => b.activeSelf ? dm.buttonTexts[i].text : null).Where(t => t != null).ToArray();
        Assert.Equal(labels, string.Join(",", shown));
        Assert.True(dm.askingQuestion);
        // Index 1 is the second shown option, B, not the hidden one in the array.
        dm.SelectOption(1);
        Assert.Equal("Then B", dm.currentDialogue.name);
        // Choosing an option hides every button.
        Assert.DoesNotContain(dm.buttons, b => b.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AKeyWhileTypingSkipsOnlyASkippableLineThenAdvances(bool skippable)
    {
        World(1, 1, 1);
        Dialogue line = Line("Long", "A rather long line that types for a while."), next = Line("Next");
        line.skippable = skippable;
        line.next = next;
        // The line is long enough to still be typing when ContinueConversation is called straight
        // after.
        dm.StartConversation(line);
        // A key press while typing finishes a skippable line at once but leaves a non-skippable
        // one typing.
        dm.ContinueConversation();
        Assert.Equal(!skippable, dm.typing);
        Assert.Equal("Long", dm.currentDialogue.name);
        // Once typing is done, the next press moves on to line.next.
        dm.FinishTyping();
        dm.ContinueConversation();
        Assert.Equal("Next", dm.currentDialogue.name);
    }

    [Theory]
    [InlineData("fade4")]
    [InlineData("favcolor:green")]
    [InlineData("favo")]
    [InlineData("eventt:metAI")]
    [InlineData("blockdepth")]
    [InlineData("nextdepth")]
    [InlineData("clearsequence")]
    [InlineData("skies")]
    public void EventsInTheTextActWhenTheTypewriterReachesThem(string message)
    {
        World(1, 1, 1);
        // A running sequence is set so that clearsequence has something to clear.
        dm.runningSequence = "<comment>.";
        // The "<?...>" tag sits between words, so it fires only when the typewriter reaches it.
        dm.StartConversation(Line("Eventful", "Before<?" + message + "> after."));
        // Skipping the typewriter runs through the whole text, so every event in it fires.
        dm.textPlayer.SkipTypewriter();
        SaveState state = SaveManager.instance.currentState;
        switch (message)
        {
            case "fade4": Assert.Equal(0.46f, Transition.instance.target, 4); break;
            case "favcolor:green":
                Assert.Equal("green", state.favColor);
                // The favourite colour is also written to save slot 0 on disk.
                Assert.Equal("green", ES3.Load<SaveState>("Slot0").favColor);
                break;
            case "favo": Assert.Equal("orange", state.favColor); break;
            case "eventt:metAI": Assert.True(SaveManager.GetGlobalParameter("metAI")); break;
            case "blockdepth": Assert.True(UtilsManager.instance.blockDepth); break;
            case "nextdepth": Assert.Equal(1, UtilsManager.instance.depth); break;
            case "clearsequence": Assert.Equal("", dm.runningSequence); break;
            case "skies":
                Assert.True(state.betterSkies && dm.forceSky);
                // The skies event also gives Sky Detail the value 1.
                Assert.Equal(1, state.GetParameter("Sky Detail"));
                break;
        }
        Assert.True(h.Logged("Event: " + message));
    }
}

/// <summary>The pause menu's tabs, answers and Next World, in the example's World scene.</summary>
public class InterfaceRules : RuleTest
{
    InterfaceManager ui => InterfaceManager.instance;

    /// <summary>
    /// tabs holds six objects: indices 0 to 2 are the closed headers and 3 to 5 the open ones. In a
    /// seeded run both headers of the save tab, index 1, stay hidden.
    /// </summary>
    [Theory]
    [InlineData(0, false)]
    [InlineData(1, false)]
    [InlineData(1, true)]
    public void TabsShowTheOpenHeaderAndPageAndHideSaveTabsInASeededRun(int tab, bool seeded)
    {
        // Save slot -1, set before the scene loads, makes it a seeded run.
        if (seeded) SaveManager.saveSlot = -1;
        h.Load("World");
        ui.SetTab(tab);
        for (int i = 0; i < 3; i++)
        {
            bool save = i == 1 && seeded;
            Assert.Equal(i != tab && !save, ui.tabs[i].activeSelf);
            Assert.Equal(i == tab && !save, ui.tabs[i + 3].activeSelf);
            Assert.Equal(i == tab ? 1f : 0f, ui.tabContents[i].alpha);
            Assert.Equal(i == tab, ui.tabContents[i].interactable);
        }
        // The feedback hiders ignore their parent groups only while tab 0 is open.
        Assert.All(ui.feedbackHiders, c => Assert.Equal(tab == 0, c.ignoreParentGroups));
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 1)]
    public void NextLevelUsesUpABlockedDepthOnceAndIgnoresRepeatedCalls(bool blockDepth, int depth)
    {
        h.Load("World");
        UtilsManager.instance.blockDepth = blockDepth;
        // The second call is expected to do nothing. With a blocked depth, the first call only
        // clears the block and the depth stays 0; without one, the first call moves to depth 1.
        ui.NextLevel();
        ui.NextLevel();
        Assert.Equal(depth, UtilsManager.instance.depth);
        Assert.False(UtilsManager.instance.blockDepth);
    }

    [Fact]
    public void NextLevelMovesEachParameterByItsAnswerAndMarksTheBoundedOnes()
    {
        h.Load("World");
        SaveState state = SaveManager.instance.currentState;
        // Mountains starts at its upper bound of 3, and Detail one step above its lower bound of
        // -3.
        state.aiParameters["Mountains"] = 3;
        state.aiParameters["Detail"] = -2;
        state.aiParameters["Glitch"] = 1;
        ui.parameters = new List<ParameterSet> { Param("Mountains"), Param("Detail", AIParameter.detail), Param("Glitch", AIParameter.glitchiness) };
        // Answers 2, 0 and 0 become +1, -1 and -1. Mountains is cut at 3, Detail reaches -3
        // without a cut and Glitch drops to 0.
        int[] answers = { 2, 0, 0 };
        for (int i = 0; i < 3; i++) ui.feedbackButtons[i].selectedValue = answers[i];
        ui.NextLevel();
        Assert.Equal((3, -3, 0), (state.GetParameter("Mountains"), state.GetParameter("Detail"), state.GetParameter("Glitch")));
        // Only a parameter that AddParameter had to cut is marked bounded.
        Assert.Equal(new[] { true, false, false }, ui.parameters.Select(p => p.lastBounded));
        // The parameters just used become the last parameters, the same list object.
        Assert.Same(ui.parameters, ui.lastParameters);
    }

    // At 0 the glitchiness labels read "More", as the play test sees them.
    [Fact]
    public void AnswerLabelsComeFromTheSetExceptGlitchinessWhichFollowsItsValue()
    {
        h.Load("World");
        // With Glitch at 2, its labels follow the value and not the set's answer names.
        SaveManager.instance.SetParameter("Glitch", 2);
        ParameterSet mountains = Param("Mountains");
        mountains.answerNames = new[] { "Flatter", "Keep", "Taller" };
        ui.SetParameters(new List<ParameterSet> { mountains, Param("Detail"), Param("Glitch", AIParameter.glitchiness) });
        Assert.Equal("Mountains", ui.feedbackButtons[0].paramName.text);
        Assert.Equal(new[] { "Flatter", "Keep", "Taller" }, ui.feedbackButtons[0].paramAnswerNames.Select(t => t.text));
        // Mountains used its own answer names, while glitchiness reads Less, Same, Less.
        Assert.Equal(new[] { "Less", "Same", "Less" }, ui.feedbackButtons[2].paramAnswerNames.Select(t => t.text));
    }

    [Fact]
    public void AnswersCountOnlyWhilePausedAndNextWorldOpensWhenAllAreGiven()
    {
        h.Load("World");
        FeedbackButton[] q = ui.feedbackButtons;
        // Not yet paused, so the answer is ignored: it stays at 1 and is not marked as used.
        q[0].SetValue(2);
        Assert.Equal((1, false), (q[0].selectedValue, q[0].used));

        ui.paused = true;
        q[0].SetValue(2);
        q[1].SetValue(0);
        // Next World opens only once all three questions are answered.
        Assert.False(ui.nextWorldButton.interactable);
        q[2].SetValue(1);
        Assert.True(ui.nextWorldButton.interactable);
        // Answer 2 lights only the third indicator.
        Assert.Equal(new[] { false, false, true }, q[0].selectedIndicators.Select(g => g.activeSelf));

        ui.ResetInterface();
        Assert.False(ui.nextWorldButton.interactable);
        Assert.All(q, b => Assert.False(b.used || b.selectedIndicators.Any(g => g.activeSelf)));
        // Resetting clears the used flags and indicators but keeps the selected value.
        Assert.Equal(2, q[0].selectedValue);
    }
}

public class PlayerRules : RuleTest
{
    [Fact]
    public void SensitivityScalesTheMouseTurnAndInvertYFlipsTheTilt()
    {
        h.Load("World");
        // The player must be in the world before mouse input turns the view.
        Assert.True(h.EnterWorld());
        SettingsManager settings = SettingsManager.instance;
        // The yaw and pitch of the view after one frame of mouse motion from a level view.
        Vector2 Look(float dx, float dy)
        {
            // Resetting to a level view first makes every measurement start from the same angles.
            PlayerController.instance.SetLookingAngle(0, 0);
            EngineHost.MoveMouse(dx, dy);
            h.Frames(1);
            Vector3 view = Utils.mainCamera.transform.eulerAngles;
            // Euler angles come in 0..360, so anything over 180 is mapped into -180..180 as a
            // signed angle.
            return new Vector2(view.y > 180 ? view.y - 360 : view.y, view.x > 180 ? view.x - 360 : view.x);
        }

        Vector2 half = Look(2, 3);
        Assert.True(half.x > 0 && half.y < 0, "right turns right and up looks up: " + half);
        // A sensitivity of 100 doubles both the turn and the tilt measured at the starting
        // sensitivity.
        settings.sensitivitySlider.value = 100;
        Vector2 full = Look(2, 3);
        Assert.Equal(2 * half.x, full.x, 3);
        Assert.Equal(2 * half.y, full.y, 3);
        // Inverting Y flips only the pitch; the yaw stays the same.
        settings.invertYSlider.value = 1;
        Vector2 inverted = Look(2, 3);
        Assert.Equal(full.x, inverted.x, 3);
        Assert.Equal(-full.y, inverted.y, 3);
    }
}
