/*
 * Runs the game headless as a text console. It registers the scenes, loads Menu, then reads one
 * command per line from standard input until input ends, the game quits or quit is typed. Commands
 * step frames at 1/60 s, send keys and mouse motion, or act on named UI controls; a control is
 * only found while it is interactable and not hidden by alpha. After every command, and after each
 * stepped frame, PrintTexts prints only the texts that appeared or changed. The shown dictionary
 * holds its memory of what was printed and is cleared on each scene load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Plays the engine's part: starts the Menu scene, runs frames at 1/60 s with the player's input read from standard
/// input, and prints what a player would see.
/// </summary>
public static class Program
{
    // The visible texts and what was last printed for them.
    static readonly Dictionary<TMP_Text, string> shown = new Dictionary<TMP_Text, string>();

    /// <summary>
    /// Entry point; returns on quit, at the end of input, or when the game is quitting.
    /// </summary>
    static void Main()
    {
        // Invariant culture makes float parsing and printing use a dot, so commands like mouse 1.5
        // 0 parse the same everywhere.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Debug.onLog += line => Console.WriteLine("log: " + line);
        // Clearing shown on each scene load makes every text in the new scene print again.
        EngineHost.sceneLoaded += scene => { shown.Clear(); Console.WriteLine("== scene " + scene); };
        Application.quitting += () => Console.WriteLine("== the game quits");
        Scenes.Register();
        EngineHost.LoadScene("Menu");
        PrintTexts();

        // PrintTexts is the loop's step, so it also runs after blank lines, comment lines and
        // unknown commands.
        for (string line; !Application.isQuitting && (line = Console.ReadLine()) != null; PrintTexts())
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            // For example, slide Music Volume 0.5 gives the command slide and the rest Music
            // Volume 0.5.
            string command = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            KeyCode key;
            switch (command)
            {
                case "frames":
                    // With no number, or one that fails to parse, a single frame runs; the loop
                    // stops early if the game starts quitting.
                    for (int i = int.TryParse(rest, out int n) ? n : 1; i > 0 && !Application.isQuitting; i--)
                    {
                        EngineHost.Step(1f / 60f);
                        PrintTexts();
                    }
                    break;
                // Key names parse with case ignored, so space matches KeyCode.Space.
                case "press": if (Enum.TryParse(rest, true, out key)) EngineHost.Tap(key); else Console.WriteLine("no key " + rest); break;
                case "hold": if (Enum.TryParse(rest, true, out key)) EngineHost.Press(key); else Console.WriteLine("no key " + rest); break;
                case "release": if (Enum.TryParse(rest, true, out key)) EngineHost.Release(key); else Console.WriteLine("no key " + rest); break;
                case "mouse":
                    // This needs exactly two numbers, DX and DY.
                    string[] motion = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (motion.Length == 2 && float.TryParse(motion[0], out float dx) && float.TryParse(motion[1], out float dy)) EngineHost.MoveMouse(dx, dy);
                    else Console.WriteLine("mouse DX DY");
                    break;
                case "click": Click(rest); break;
                case "slide":
                    // The value follows the last space, so slider names may contain spaces; last >
                    // 0 rules out an empty name.
                    int last = rest.LastIndexOf(' ');
                    if (last > 0 && float.TryParse(rest.Substring(last + 1), out float value)) Slide(rest.Substring(0, last), value);
                    else Console.WriteLine("slide NAME VALUE");
                    break;
                case "type":
                    // The field's name is the longest usable one that starts the rest; the text follows it.
                    string name = Object.FindObjectsOfType<TMP_InputField>().Where(Usable).Select(f => f.name)
                        .Where(n => rest == n || rest.StartsWith(n + " ")).OrderByDescending(n => n.Length).FirstOrDefault() ?? rest;
                    // For example, with fields Seed and Seed Code, type Seed Code 42 picks Seed
                    // Code and types 42. With no match the whole rest becomes the name and the
                    // text is empty.
                    Type(name, rest.Length > name.Length ? rest.Substring(name.Length + 1) : "");
                    break;
                case "show": Show(); break;
                // Returns at once, without a final PrintTexts.
                case "quit": return;
                default: Console.WriteLine("commands: frames N, press KEY, hold KEY, release KEY, mouse DX DY, click NAME, slide NAME VALUE, type NAME TEXT, show, quit"); break;
            }
        }
    }

    /// <summary>
    /// Returns the first usable match; with duplicate names, the match comes from
    /// FindObjectsOfType's order.
    /// </summary>
    public static T Find<T>(string name) where T : Selectable => Object.FindObjectsOfType<T>().FirstOrDefault(s => s.name == name && Usable(s));

    /// <summary>Clicks the usable button of that name, as a player would; false if there is none.</summary>
    public static bool Click(string name)
    {
        // Use prints the miss when no usable button is found.
        Button b = Find<Button>(name);
        if (Use(b, name)) b.onClick.Invoke();
        return b != null;
    }

    /// <summary>Drags the usable slider of that name to the value; false if there is none.</summary>
    public static bool Slide(string name, float value)
    {
        Slider s = Find<Slider>(name);
        if (Use(s, name)) s.value = value;
        return s != null;
    }

    /// <summary>Types the text into the usable input field of that name, replacing its text; false if there is none.</summary>
    public static bool Type(string name, string text)
    {
        TMP_InputField f = Find<TMP_InputField>(name);
        if (Use(f, name)) f.text = text;
        return f != null;
    }

    // A player's click or drag first gives the control the focus.
    static bool Use(Selectable s, string name)
    {
        // A missing control is reported here, so callers only need to check the return value.
        if (s == null) Console.WriteLine("nothing to use called " + name);
        else if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(s.gameObject);
        return s != null;
    }

    /// <summary>
    /// A control counts as usable only if it is interactable and Visible finds no zero alpha.
    /// </summary>
    public static bool Usable(Selectable s) => s.IsInteractable() && Visible(s);

    // Hidden by a transparent colour or a transparent CanvasGroup above it.
    public static bool Visible(Component c)
    {
        // A Graphic with alpha 0 or below is hidden, whatever its groups say.
        if (c is Graphic g && g.color.a <= 0) return false;
        for (Transform t = c.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            // Disabled groups are skipped, and enabled ones are checked from the control upward.
            if (group == null || !group.enabled) continue;
            if (group.alpha <= 0) return false;
            // A group that ignores its parents ends the walk, so groups higher up no longer hide
            // the control.
            if (group.ignoreParentGroups) break;
        }
        return true;
    }

    /// <summary>The text as a player reads it: without rich-text tags.</summary>
    public static string Shown(string text) => Regex.Replace(text, "<[^>]*>", "");

    // Prints each visible text that appeared or changed, as the player would read it (without rich-text tags,
    // with its colour when tinted).
    static void PrintTexts()
    {
        // Collects the texts seen this pass, so the ones that vanished can be dropped afterwards.
        var now = new HashSet<TMP_Text>();
        foreach (TMP_Text t in Object.FindObjectsOfType<TMP_Text>())
        {
            // Empty or hidden texts are skipped and left out of now.
            if (t.text.Length == 0 || !Visible(t)) continue;
            now.Add(t);
            // An unchanged text is not printed again.
            if (shown.TryGetValue(t, out string old) && old == t.text) continue;
            shown[t] = t.text;
            Color c = t.color;
            // A colour counts as tinted when any channel is below 0.99, so white text prints
            // without a colour.
            bool tinted = c.r < 0.99f || c.g < 0.99f || c.b < 0.99f;
            Console.WriteLine("[" + t.name + "] " + Shown(t.text) + (tinted ? "  (in " + new Color(c.r, c.g, c.b) + ")" : ""));
        }
        // Forgetting a vanished text makes it print again when it reappears.
        foreach (TMP_Text t in shown.Keys.Where(t => !now.Contains(t)).ToList()) shown.Remove(t);
    }

    /// <summary>
    /// Formats to two decimals.
    /// </summary>
    static string F(float v) => v.ToString("0.00");

    /// <summary>
    /// Prints a state snapshot; each section appears only when its manager or object exists.
    /// </summary>
    static void Show()
    {
        Console.WriteLine("scene: " + EngineHost.activeScene + ", time scale " + F(Time.timeScale)
            + (InterfaceManager.instance != null ? ", pause menu " + (InterfaceManager.instance.paused ? "open" : "closed") : "")
            + (MenuManager.instance != null ? ", menu tab " + MenuManager.instance.tabAnimator.GetInteger("State") : ""));
        if (LoadingBar.instance != null)
            Console.WriteLine("loading: " + LoadingBar.instance.loadState + ", bar " + F(LoadingBar.instance.progress) + ", chunks done " + F(NoiseManager.instance.GetLoadCompletion()));
        if (NoiseManager.instance != null)
        {
            Chunk[] chunks = Object.FindObjectsOfType<Chunk>();
            // Groups the chunks by a level and prints level:count pairs in ascending order, for
            // example 0:12 2:4.
            Func<Func<Chunk, int>, string> levels = level => string.Join(" ", chunks.GroupBy(level).OrderBy(l => l.Key).Select(l => l.Key + ":" + l.Count()));
            Console.WriteLine("chunks: " + chunks.Length + ", shown levels " + levels(c => c.currentQuality) + ", targets " + levels(c => c.targetQuality));
        }
        if (PlayerController.instance != null)
        {
            PlayerController p = PlayerController.instance;
            Console.WriteLine("player: at " + p.transform.position + ", speed " + F(p.rb.velocity.magnitude) + (p.onGround ? ", on ground" : ", in the air")
                + (p.canControl ? "" : ", no control"));
        }
        if (Utils.mainCamera != null)
        {
            Vector3 view = Utils.mainCamera.transform.eulerAngles;
            // Euler x lies in [0, 360), so angles above 180 are shifted down to give a signed
            // pitch; 350 prints as -10.
            Console.WriteLine("view: yaw " + F(view.y) + ", pitch " + F(view.x > 180 ? view.x - 360 : view.x));
        }
        // Sources below 0.005 volume are left out as silent.
        Console.WriteLine("playing: " + string.Join(", ", Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.volume > 0.005f).Select(s => s.name + " '" + s.clip.name + "' vol " + F(s.volume))));
        if (UtilsManager.instance != null)
            Console.WriteLine("sky: tint " + UtilsManager.instance.skyboxMat.GetColor("_SkyTint") + ", ground " + UtilsManager.instance.skyboxMat.GetColor("_GroundColor"));
        if (UtilsManager.instance != null)
            Console.WriteLine("depth: " + UtilsManager.instance.depth + (NoiseManager.instance != null ? ", seed " + NoiseManager.instance.activeSeed + ", slot " + SaveManager.saveSlot : ""));
        // GetFloat returns false for names the mixer does not expose, and those names are dropped.
        if (Scenes.assets != null)
            Console.WriteLine("mixer: " + string.Join(", ", new[] { "Music Volume", "Sound Volume", "Ambient Volume", "Lowpass", "Volume" }
                .Select(p => Scenes.assets.mixer.GetFloat(p, out float v) ? p + " " + F(v) : null).Where(p => p != null)));
        if (DialogueManager.instance != null)
        {
            // still is printed when the animancer has no current state.
            Animancer.AnimancerState emote = DialogueManager.instance.aiController.animancer.CurrentState;
            Dialogue d = DialogueManager.instance.currentDialogue;
            Console.WriteLine("ai: " + (emote != null ? emote.Clip.name : "still") + (d != null ? ", saying " + d.name + (DialogueManager.instance.typing ? " (typing)" : "") : ""));
        }
        Console.WriteLine("buttons: " + string.Join(", ", Object.FindObjectsOfType<Button>().Where(Usable).Select(b => b.name)));
        Console.WriteLine("sliders: " + string.Join(", ", Object.FindObjectsOfType<Slider>().Where(Usable).Select(s => s.name + " " + s.value)));
        Console.WriteLine("fields: " + string.Join(", ", Object.FindObjectsOfType<TMP_InputField>().Where(Usable).Select(f => f.name + " '" + f.text + "'")));
    }
}
