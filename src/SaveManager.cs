using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads and saves the current slot in the World scene. Slot -1 is a seeded run, which plays on a
/// fresh state and never writes it. Global parameters and integers are shared by all slots and
/// written as soon as they change.
/// </summary>
public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Set by the menu before the World scene loads: 0 to 2, or -1 for a seed.
    /// </summary>
    public static int saveSlot;

    public SaveState currentState;
    public bool usingSeed => saveSlot == -1;

    public static SaveManager instance;

    // Play time below a whole minute; it is not saved.
    private float seconds;

    void Awake()
    {
        instance = this;

        if (ES3.KeyExists("Slot" + saveSlot)) currentState = ES3.Load<SaveState>("Slot" + saveSlot);
        else currentState = new SaveState();

        // UtilsManager is created first, so the world starts at the saved depth.
        UtilsManager.instance.depth = currentState.depth;
    }

    /// <summary>
    /// Unscaled, so time spent in the pause menu counts too.
    /// </summary>
    void Update()
    {
        seconds += Time.unscaledDeltaTime;
        while (seconds >= 60)
        {
            seconds -= 60;
            currentState.minutesPlayed++;
            if (currentState.minutesPlayed >= 60)
            {
                currentState.minutesPlayed -= 60;
                currentState.hoursPlayed++;
            }
        }
    }

    public void SaveProgress()
    {
        if (usingSeed) return;

        currentState.depth = UtilsManager.instance.depth;
        ES3.Save("Slot" + saveSlot, currentState);
    }

    public void SetParameter(string name, int value)
    {
        currentState.aiParameters[name] = value;
    }

    /// <summary>
    /// An unset parameter is false.
    /// </summary>
    public static bool GetGlobalParameter(string name)
    {
        return LoadGlobal<bool>("Global Parameters").GetValueOrDefault(name);
    }

    public static void SetGlobalParameter(string name, bool active)
    {
        Dictionary<string, bool> parameters = LoadGlobal<bool>("Global Parameters");
        parameters[name] = active;
        ES3.Save("Global Parameters", parameters);
    }

    /// <summary>
    /// An unset integer is 0.
    /// </summary>
    public static int GetGlobalInteger(string name)
    {
        return LoadGlobal<int>("Global Integers").GetValueOrDefault(name);
    }

    public static void SetGlobalInteger(string name, int value)
    {
        Dictionary<string, int> integers = LoadGlobal<int>("Global Integers");
        integers[name] = value;
        ES3.Save("Global Integers", integers);
    }

    /// <summary>
    /// Local parameters live in the slot's state, so they are only kept once SaveProgress runs.
    /// In a seeded run they belong to the throwaway state.
    /// </summary>
    public static bool GetLocalParameter(string name)
    {
        return instance.currentState.localParameters.GetValueOrDefault(name);
    }

    public static void SetLocalParameter(string name, bool active)
    {
        instance.currentState.localParameters[name] = active;
    }

    // Read from the save file on every call, so nothing stale is kept between scenes or runs.
    static Dictionary<string, T> LoadGlobal<T>(string key)
    {
        if (ES3.KeyExists(key)) return ES3.Load<Dictionary<string, T>>(key);
        return new Dictionary<string, T>();
    }
}
