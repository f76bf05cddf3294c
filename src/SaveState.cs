using System;
using System.Collections.Generic;

/// <summary>
/// Everything one save slot keeps. Stored through ES3 under "Slot" + the slot number, so every
/// field is public.
/// </summary>
[Serializable]
public class SaveState
{
    /// <summary>
    /// AI parameters stay within these bounds.
    /// </summary>
    public const int minParameter = -3;
    public const int maxParameter = 3;

    public int depth;
    public int hoursPlayed;
    public int minutesPlayed;
    /// <summary>
    /// Empty until the player names a colour.
    /// </summary>
    public string favColor = "";

    public bool supportBit;
    public bool betterSkies;
    public bool moreFavColor;
    public bool largeJumps;

    public Dictionary<string, int> aiParameters = new Dictionary<string, int>();
    /// <summary>
    /// Story flags of this slot, such as which dialogue lines were seen.
    /// </summary>
    public Dictionary<string, bool> localParameters = new Dictionary<string, bool>();

    /// <summary>
    /// An absent parameter counts as 0.
    /// </summary>
    public int GetParameter(string name)
    {
        return aiParameters.GetValueOrDefault(name);
    }

    /// <summary>
    /// Adds delta, clamped to the bounds. Returns true when the clamp cut the change: at 3, adding
    /// 1 stays at 3 and returns true.
    /// </summary>
    public bool AddParameter(string name, int delta)
    {
        int target = GetParameter(name) + delta;
        aiParameters[name] = Math.Clamp(target, minParameter, maxParameter);
        return aiParameters[name] != target;
    }
}
