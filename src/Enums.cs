/// <summary>
/// Declares the program's enumerated option sets. No member is given an explicit value, so each
/// one's underlying number is its position counted from zero: AIParameter.spikiness is 0 and sky is
/// 15, and inserting or reordering members shifts every later number.
/// </summary>
public enum AIParameter
{
    spikiness,
    mountains,
    lumpiness,
    detail,
    complexity,
    variation,
    curviness,
    steepness,
    scale,
    glitchiness,
    waviness,
    weirdShapes,
    colorfulness,
    colorVariation,
    orderliness,
    sky
}

public enum AISkill
{
    support,
    skies,
    favColor,
    largerJumps
}

public enum BlendMode
{
    addition,
    subtraction,
    multiply,
    divide,
    multiplyByPrevious
}

public enum ConditionType
{
    /// <summary>
    /// Because none is listed first, it is the value a ConditionType field holds when left
    /// unassigned.
    /// </summary>
    none,
    aiParameter,
    depth,
    globalParameter,
    aiSkill
}

public enum CurveType
{
    flatOne,
    flatZero,
    linearUp,
    linearDown,
}

public enum DialogueSetMode
{
    random,
    ordered
}

public enum DialogueType
{
    text,
    junction,
    options,
}

public enum EmotionState
{
    /// <summary>
    /// As with ConditionType, none comes first and so is this enum's default value.
    /// </summary>
    none,
    happy,
    sleeping,
    wakeHello,
    mountain,
    sandDune,
    worlds,
    sparkle,
    proud,
    sad,
    loading,
    artwork,
    monocle,
    idle,
    cool,
    cute,
    evil,
    happyCute,
    ko,
    magic,
    neutral,
    artworkFallen,
    botIdle,
    kooky,
    lookAway,
    omg,
    party,
    thankful,
    unimpressed,
    upset,
    weird,
    why,
    wideEyed
}

public enum GenerationMode
{
    culled,
    loadFast,
    loadSlow,
    above,
    below
}

public enum LoadState
{
    disabled,
    designing,
    generating,
    ready,
    transitioning
}

public enum OctaveType
{
    perlin,
    triangle,
    doubleTriangle,
    sawtooth
}

public enum SaveSlotMode
{
    save,
    load,
    overwrite
}

public enum SoundType
{
    footstep,
    landing
}
