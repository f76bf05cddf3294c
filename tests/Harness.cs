using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test's engine: a fresh data folder, a reset host with the example's scenes, a scene loaded, frames stepped,
/// and the Debug lines collected. Controls are used through Program.Click, Slide and Type, as a player's commands are.
/// Use it with `using var h = new Harness();` (or `new Harness("World")`).
/// </summary>
public sealed class Harness : IDisposable
{
    public const float Dt = 1f / 60f;
    public readonly string dataDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
    public readonly List<string> log = new List<string>();
    readonly Action<string> onLog;

    public Harness(string scene = "Menu")
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Directory.CreateDirectory(dataDir);
        Environment.SetEnvironmentVariable("PROGRAM_DATA_DIR", dataDir);
        onLog = line => { lock (log) log.Add(line); };
        Debug.onLog += onLog;
        EngineHost.Reset();
        // Application.isQuitting has no reset; a previous test may have quit.
        typeof(Application).GetProperty("isQuitting")?.GetSetMethod(true)?.Invoke(null, new object[] { false });
        // The statics the menu sets before the World scene: slot 0 and no seed, as a new game in the first slot.
        SaveManager.saveSlot = 0;
        NoiseManager.appliedSeed = "";
        MenuManager.selectedMusic = null;
        Scenes.Register();
        if (scene != null) Load(scene);
    }

    public void Load(string scene) => EngineHost.LoadScene(scene);

    public void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(Dt); }

    /// <summary>Steps until the condition holds (checked before each frame); false if it never did within maxFrames.</summary>
    public bool StepUntil(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            EngineHost.Step(Dt);
        }
        return condition();
    }

    /// <summary>Steps the given seconds of frames at 1/60 s.</summary>
    public void Seconds(float seconds) => Frames((int)Math.Round(seconds * 60));

    /// <summary>
    /// In the World scene: talks through the AI's lines as a player would (a key for each line, the first
    /// option when asked) until the world is entered and the player has control. False if not within maxFrames.
    /// eachFrame, if given, runs before every frame (to watch the loading).
    /// </summary>
    public bool EnterWorld(int maxFrames = 3000, Action eachFrame = null) => StepUntil(() =>
    {
        eachFrame?.Invoke();
        if (!Transition.instance.loading && PlayerController.instance.canControl) return true;
        if (DialogueManager.instance.askingQuestion) Program.Click("Option 1");
        else if (DialogueManager.instance.PlayingConversation() && Time.frameCount % 20 == 0) EngineHost.Tap(KeyCode.E);
        return false;
    }, maxFrames);

    /// <summary>Taps a key (down for the next frame) and steps that frame.</summary>
    public void Tap(KeyCode key) { EngineHost.Tap(key); Frames(1); }

    /// <summary>The active GameObject of that name, or null.</summary>
    public static GameObject Named(string name) => Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;

    /// <summary>The first visible text object of that name, or null.</summary>
    public static TMP_Text Text(string name) => Object.FindObjectsOfType<TMP_Text>().FirstOrDefault(t => t.name == name && Program.Visible(t));

    public bool Logged(string part) { lock (log) return log.Any(l => l.Contains(part)); }

    public string[] Errors() { lock (log) return log.Where(l => l.StartsWith("Error")).ToArray(); }

    public void Dispose()
    {
        Debug.onLog -= onLog;
        EngineHost.Reset();
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }
}
