/*
 * Plays the example through its Menu and World scenes as a player would, with one Harness per test
 * created by a using statement, so the host is reset and the data folder deleted when the test
 * ends. Clicks, slides and typing go through Program, keys and mouse through EngineHost, and time
 * moves only when the test steps frames. Assertions read the game's singletons, the saves through
 * ES3, PlayerPrefs and the audio mixer. The engine's state is static, so the harness's assembly
 * attribute keeps the tests from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PathologicalGames;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// One test for each thing a player does, played through the example's scenes as a player would.
/// </summary>
public class PlayTests
{
    /// <summary>
    /// Gives NaN when GetFloat reports the name missing, so an equality check on an absent
    /// parameter fails instead of matching 0.
    /// </summary>
    static float Mixer(string name) => Scenes.assets.mixer.GetFloat(name, out float v) ? v : float.NaN;

    /// <summary>
    /// Length in the horizontal plane with y ignored: (3, 9, 4) gives 5.
    /// </summary>
    static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

    /// <summary>
    /// Compares by distance within 0.001, so small float error passes, and the message prints both
    /// vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);

    // Runs the editor command (a [ContextMenu] method) of that name.
    static void Command(object target, string name) => target.GetType().GetMethods()
        .Single(m => m.GetCustomAttribute<ContextMenu>()?.menuItem == name).Invoke(target, null);

    [Fact]
    public void MenuMusicFadesInAndSkyIsGenerated()
    {
        // The menu is built inside the constructor before any frame, so MenuManager.instance can
        // be read before stepping.
        using var h = new Harness("Menu");
        AudioSource music = MenuManager.instance.musicSource;
        // One Step runs Start and then the first Update, after which the music should be playing a
        // clip from the menu list.
        h.Frames(1);
        Assert.True(music.isPlaying);
        Assert.Contains(MenuManager.selectedMusic, Scenes.assets.menuMusic);
        Assert.Same(MenuManager.selectedMusic.clip, music.clip);
        // volumeRate 0.5 of the clip's volume per second: 0.4 after a second, the clip's 0.8 after two.
        h.Frames(59);
        // 1 + 59 frames is exactly one second at 1/60 s, so the volume should be near 0.4, and the
        // range allows a frame of rounding.
        Assert.InRange(music.volume, 0.35f, 0.45f);
        // Another 1.5 s (90 frames) runs past the two-second mark, where the volume is expected to
        // hold at the clip's own volume instead of going on rising.
        h.Seconds(1.5f);
        Assert.Equal(MenuManager.selectedMusic.volume, music.volume, 3);

        // The stub Material gives back what SetColor stored, so opaque and differing tint and
        // ground colours show the sky colours were generated.
        Color tint = UtilsManager.instance.skyboxMat.GetColor("_SkyTint"), ground = UtilsManager.instance.skyboxMat.GetColor("_GroundColor");
        Assert.Equal(1, tint.a);
        Assert.Equal(1, ground.a);
        Assert.NotEqual(tint, ground);
    }

    [Fact]
    public void NewGameTakesFirstEmptySlotOrOverwritesAConfirmedOne()
    {
        using var h = new Harness("Menu");
        // Slot0 is filled before the click, so the expected slot 1 is the first empty one.
        ES3.Save("Slot0", new SaveState { depth = 1 });
        Assert.True(Program.Click("New Game"));
        // A SceneManager.LoadScene made during a Step only takes effect at the end of that Step,
        // so the test steps until activeScene reads World.
        Assert.True(h.StepUntil(() => EngineHost.activeScene == "World", 200));
        Assert.Equal(1, SaveManager.saveSlot);
        // Depth 0 although Slot0 was saved at depth 1 shows a new state was started, not a save
        // loaded.
        Assert.Equal(0, UtilsManager.instance.depth);

        // All three full: the slots ask which one to overwrite, and the second click deletes it and starts.
        ES3.Save("Slot1", new SaveState());
        ES3.Save("Slot2", new SaveState { depth = 1 });
        // Reloading Menu rebuilds the menu, and one frame runs its Start before the click.
        h.Load("Menu");
        h.Frames(1);
        Assert.True(Program.Click("New Game"));
        h.Frames(1);
        // State 3 is the tab animator value expected while all slots are full, and the scene has
        // not changed.
        Assert.Equal(3, MenuManager.instance.tabAnimator.GetInteger("State"));
        Assert.Equal("Menu", EngineHost.activeScene);
        // The first click on a full slot only shows its overwrite confirmation and keeps the save.
        Assert.True(Program.Click("Slot 3"));
        h.Frames(1);
        Assert.True(MenuManager.instance.slots[2].overwriteConfirmation.activeSelf);
        Assert.True(ES3.KeyExists("Slot2"));
        // The second click deletes Slot2 at once, before any frame is stepped.
        Assert.True(Program.Click("Slot 3"));
        Assert.False(ES3.KeyExists("Slot2"));
        Assert.True(h.StepUntil(() => EngineHost.activeScene == "World", 200));
        // The "Slot 3" button is index 2, which becomes the save slot.
        Assert.Equal(2, SaveManager.saveSlot);
        Assert.Equal(0, UtilsManager.instance.depth);
    }

    [Fact]
    public void LoadShowsSlotTimesInFavouriteColourOrEmptyAndLoadsOne()
    {
        using var h = new Harness("Menu");
        // Only Slot1 is saved: 2 hours and 5 minutes read as 2:05, labelled Save 2 for the second
        // slot.
        ES3.Save("Slot1", new SaveState { depth = 1, hoursPlayed = 2, minutesPlayed = 5, favColor = "blue" });
        Assert.True(Program.Click("Load Game"));
        h.Frames(1);
        SaveSlot[] slots = MenuManager.instance.slots;
        Assert.Equal("EMPTY", Program.Shown(slots[0].textMesh.text));
        Assert.Equal("Save 2   2:05", Program.Shown(slots[1].textMesh.text));
        // The slot's text takes the colour the test expects for the saved "blue", colors[4].
        Assert.Equal(slots[1].colors[4], slots[1].textMesh.color);
        // Click reports false for the empty first slot, which has nothing to load.
        Assert.False(Program.Click("Slot 1"));
        Assert.True(Program.Click("Slot 2"));
        Assert.True(h.StepUntil(() => EngineHost.activeScene == "World", 200));
        Assert.Equal(1, SaveManager.saveSlot);
        // The depth and the favourite colour come from the loaded save.
        Assert.Equal(1, UtilsManager.instance.depth);
        Assert.Equal("blue", SaveManager.instance.currentState.favColor);
    }

    [Fact]
    public void SeedEntryValidatesThenStartsASeededWorld()
    {
        using var h = new Harness("Menu");
        Assert.True(Program.Click("Enter Seed"));
        h.Frames(1);
        SeedField seed = MenuManager.instance.seedField;
        // Three characters fail the length check, and the play button stays off.
        Assert.True(Program.Type("Seed Field", "abc"));
        Assert.Equal("Seed must be 9 characters long (currently 3)", seed.validationText.text);
        Assert.False(seed.validationButton.interactable);
        // Ten characters: past the length check, which asks for nine or more, to the character check.
        Assert.True(Program.Type("Seed Field", "ab cd!!f!g"));
        Assert.Equal("The seed cannot contain SPACE !", seed.validationText.text);
        // With the invalid seed shown, clicking Play Seed reports false.
        Assert.False(Program.Click("Play Seed"));
        // An empty field clears the message but still leaves the button off.
        Assert.True(Program.Type("Seed Field", ""));
        Assert.Equal("", seed.validationText.text);
        Assert.False(seed.validationButton.interactable);
        // Nine letters and digits pass both checks.
        Assert.True(Program.Type("Seed Field", "abcdEFG12"));
        Assert.Equal("", seed.validationText.text);
        Assert.True(Program.Click("Play Seed"));
        Assert.True(h.StepUntil(() => EngineHost.activeScene == "World", 200));
        // A seeded game uses slot -1, not a save slot.
        Assert.Equal(-1, SaveManager.saveSlot);
        // The seed is applied some frames after the scene loads, so the test waits up to 300
        // frames.
        Assert.True(h.StepUntil(() => NoiseManager.instance.activeSeed == "abcdEFG12", 300));
        // The global seedCount is 1 after one seeded start, and later tests expect it to rise by
        // one per start.
        Assert.Equal(1, SaveManager.GetGlobalInteger("seedCount"));
    }

    [Fact]
    public void SettingsAreSavedRestoredAndApplied()
    {
        using var h = new Harness("Menu");
        Assert.True(Program.Click("Settings"));
        h.Frames(1);
        Assert.True(Program.Slide("Music", 50));
        Assert.True(Program.Slide("Render Distance", 0));
        Assert.True(Program.Slide("Render Quality", 1));
        Assert.True(Program.Slide("Sensitivity", 20));
        // P clears the stored settings in the editor only.
        h.Tap(KeyCode.P);
        // The values stay in PlayerPrefs because P clears them only in the editor, and
        // Application.isEditor is false here.
        Assert.Equal(50, PlayerPrefs.GetInt("Music"));
        Assert.Equal(0, PlayerPrefs.GetInt("Render Distance"));
        // The mixer's Music Volume for a slider value of 50 is expected to be -8.
        Assert.Equal(-8, Mixer("Music Volume"), 3);

        // Reloading the menu rebuilds the slider and its label from the stored value.
        h.Load("Menu");
        Assert.Equal(50, SettingsManager.instance.musicSlider.value);
        Assert.Equal("50%", SettingsManager.instance.musicAmount.text);
        Assert.Equal(-8, Mixer("Music Volume"), 3);

        Assert.True(Program.Click("New Game"));
        Assert.True(h.StepUntil(() => EngineHost.activeScene == "World", 200));
        h.Frames(1);
        Assert.Equal(-8, Mixer("Music Volume"), 3);
        // Render Distance 0 on the slider is expected to give a render distance of 2, while
        // quality 1 is kept as it is.
        Assert.Equal(2, NoiseManager.instance.renderDistance);
        Assert.Equal(1, NoiseManager.instance.currentQuality);
        // Sensitivity 20 scales the view's maximum horizontal speed to 300 × 0.2 = 60.
        Assert.Equal(300 * 0.2f, PlayerController.instance.pov.m_HorizontalAxis.m_MaxSpeed, 3);
        // The circle of radius 2 holds 13 chunks, the nearest at level 1.
        Assert.True(h.StepUntil(() => LoadingBar.instance.loadState == LoadState.generating, 300));
        h.Frames(1);
        Chunk[] chunks = Object.FindObjectsOfType<Chunk>();
        // The points with x² + z² ≤ 4 are the centre, four at distance 1, four diagonals at √2 and
        // four at distance 2: 1 + 4 + 4 + 4 = 13.
        Assert.Equal(13, chunks.Length);
        // With quality 1 chosen, no chunk aims above level 1.
        Assert.Equal(1, chunks.Max(c => c.targetQuality));
    }

    [Fact]
    public void QuitFadesOutThenQuits()
    {
        using var h = new Harness("Menu");
        // Counts how often Application.quitting is raised, and the finally block removes the
        // handler because the event is static and would outlive the test.
        int quits = 0;
        Action quit = () => quits++;
        Application.quitting += quit;
        try
        {
            // Two seconds first, so the music has faded in and there is a volume to fall from.
            h.Seconds(2);
            float volume = MenuManager.instance.musicSource.volume;
            Assert.True(Program.Click("Quit"));
            // Half a second after the click the menu is no longer interactive and the music is
            // fading, but Application.Quit has not been called yet.
            h.Frames(30);
            Assert.False(Application.isQuitting);
            Assert.False(MenuManager.instance.globalGroup.interactable);
            Assert.True(MenuManager.instance.musicSource.volume < volume);
            // Quit is expected within the next second, and because Quit here only raises the event
            // and sets the flag, the scene stays Menu.
            Assert.True(h.StepUntil(() => Application.isQuitting, 60));
            Assert.Equal(1, quits);
            Assert.Equal("Menu", EngineHost.activeScene);
        }
        finally { Application.quitting -= quit; }
    }

    [Fact]
    public void WorldLoadsThroughDesignGenerateReadyIntoTheWorld()
    {
        // The World scene opens under the transition cover at full opacity.
        using var h = new Harness("World");
        LoadingBar bar = LoadingBar.instance;
        DepthData depth = UtilsManager.instance.depthData;
        Assert.Equal(1, Transition.instance.group.opacity);
        // The per-frame hook adds a load state or bar text only when it differs from the last one,
        // so the lists hold the sequence of changes.
        var states = new List<LoadState>();
        var texts = new List<string>();
        bool followed = false;
        Assert.True(h.EnterWorld(3000, () =>
        {
            if (states.Count == 0 || states[^1] != bar.loadState) states.Add(bar.loadState);
            if (texts.Count == 0 || texts[^1] != bar.textMesh.text) texts.Add(bar.textMesh.text);
            // Mid-generation the bar should show the load completion divided by 0.7, so 0.35
            // completion shows as 0.5 and 0.7 fills the bar.
            if (bar.loadState == LoadState.generating && bar.progress > 0 && bar.progress < 1)
                followed |= Mathf.Abs(bar.progress - NoiseManager.instance.GetLoadCompletion() / 0.7f) < 1e-4f;
        }));
        // The first three states must come in this order, while transitioning only has to appear
        // somewhere after them.
        Assert.Equal(new[] { LoadState.disabled, LoadState.designing, LoadState.generating }, states.Take(3));
        Assert.Contains(LoadState.transitioning, states);
        // texts[0] is the bar's text before designing, and the later entries are checked against
        // the depth's design, generating and ready lines, the last being a ready line.
        Assert.Contains(texts[1], depth.designText.dialogueOptions.Select(d => d.text));
        Assert.Contains(texts[2], depth.generatingText.dialogueOptions.Select(d => d.text));
        Assert.Contains(texts[^1], depth.readyText.dialogueOptions.Select(d => d.text));
        // The bar followed the chunks: partly filled on the way, full when 70% of the circle was built.
        Assert.True(followed);
        Assert.Equal(1, bar.progress);
        Assert.Equal(1, bar.fillImage.fillAmount);
        Assert.True(NoiseManager.instance.GetLoadCompletion() >= 0.7f);

        // The terrain profile came from the terrain constructor, with its processors compiled at run time.
        string[] octaves = NoiseManager.instance.noise.octaves.Select(o => o.octaveName).ToArray();
        // One to three octaves, each named from the three the constructor can produce.
        Assert.InRange(octaves.Length, 1, 3);
        Assert.All(octaves, name => Assert.Contains(name, new[] { "Hills", "Bumps", "Ridges" }));
        // Exceptions inside messages and coroutines are caught and sent to Debug.LogError instead
        // of failing the test, so the logged errors are checked here.
        Assert.Empty(h.Errors());

        // In the world: the HUD instead of the loading screen, the player free, and the cover gone.
        Assert.False(Transition.instance.loadingObjects[0].activeSelf);
        Assert.True(Transition.instance.sceneObjects[0].activeSelf);
        Assert.False(PlayerController.instance.frozen);
        // A second after entry the cover is expected to be nearly transparent.
        h.Seconds(1);
        Assert.True(Transition.instance.group.opacity < 0.05f, "the fade cover stays at opacity " + Transition.instance.group.opacity);
    }

    [Fact]
    public void TerrainStreamsAroundTheMovingPlayer()
    {
        using var h = new Harness("World");
        Assert.True(h.EnterWorld());
        h.Seconds(2);
        NoiseManager noise = NoiseManager.instance;
        // Counts the grid points inside the render circle from the current render distance, so the
        // check follows whatever distance is set: 13 for a distance of 2.
        int circle = 0;
        for (int x = -noise.renderDistance; x <= noise.renderDistance; x++)
            for (int z = -noise.renderDistance; z <= noise.renderDistance; z++)
                if (x * x + z * z <= noise.renderDistance * noise.renderDistance) circle++;
        Chunk[] before = Object.FindObjectsOfType<Chunk>();
        Assert.Equal(circle, before.Length);

        // The chunk under the player shows the finest level, faded in, with the coarser one faded out and hidden.
        Chunk centre = before.Single(c => c.transform.position == Vector3.zero);
        Assert.Equal(noise.currentQuality, centre.currentQuality);
        Mesh shown = centre.qualityLevels[centre.currentQuality].mesh.meshFilter.mesh;
        // 17 × 17 vertices is a 16 by 16 grid of cells, and every vertex colour at alpha 1 means
        // fully faded in.
        Assert.Equal(17 * 17, shown.vertexCount);
        Assert.All(shown.colors, c => Assert.Equal(1, c.a));
        Assert.False(centre.qualityLevels[centre.currentQuality - 1].mesh.gameObject.activeSelf);
        // Four chunks out (32 units at 8 per chunk) the chunk is expected at the coarsest level,
        // 0.
        Assert.Equal(0, before.Single(c => c.transform.position == new Vector3(-32, 0, 0)).currentQuality);

        // Running away: chunks ahead spawn and build, those left behind go back to the pool.
        EngineHost.Press(KeyCode.D);
        EngineHost.Press(KeyCode.LeftControl);
        h.Seconds(3);
        EngineHost.Release(KeyCode.D);
        EngineHost.Release(KeyCode.LeftControl);
        Vector3 at = PlayerController.instance.transform.position;
        // More than 24 units away, three chunks' width.
        Assert.True(Flat(at) > 24, "the player only got to " + at);
        // The chunk position nearest the player rounds x and z to multiples of 8, so x = 27.3
        // gives 27.3 / 8 ≈ 3.41, rounded to 3, and 3 × 8 = 24.
        Vector3 key = new Vector3(Mathf.Round(at.x / 8) * 8, 0, Mathf.Round(at.z / 8) * 8);
        // The old chunk farthest from the player among those now beyond 8 units times the render
        // distance, expected to be marked for removal with target quality -1.
        Chunk left = before.Where(c => Flat(c.transform.position - key) > 8 * noise.renderDistance).OrderBy(c => -Flat(c.transform.position - key)).First();
        Assert.Equal(-1, left.targetQuality);
        // A chunk at the player's key position must reach the finest level within 300 frames.
        Assert.True(h.StepUntil(() => Object.FindObjectsOfType<Chunk>().Any(c => c.transform.position == key && c.currentQuality == noise.currentQuality), 300));
        // After 10.5 more seconds the left-behind chunk is expected to be inactive, and the chunk
        // count back to the circle's.
        h.Seconds(10.5f);
        Assert.False(left.gameObject.activeSelf);
        Assert.Equal(circle, Object.FindObjectsOfType<Chunk>().Length);
    }

    [Fact]
    public void DialogueTypesSkipsAdvancesWithEventsOptionsAndJunctions()
    {
        using var h = new Harness("World");
        DialogueManager d = DialogueManager.instance;
        TMP_Text text = d.textMesh;
        // After 10 frames the first line is partly typed: at least one character is shown but not
        // all.
        h.Frames(10);
        Assert.Equal("First Hello", d.currentDialogue.name);
        Assert.True(d.typing);
        Assert.InRange(text.maxVisibleCharacters, 1, text.text.Length - 1);
        Assert.Equal("AI wakeHello", d.aiController.animancer.CurrentState.Clip.name);
        // Still typing after 50 frames.
        h.Frames(40);
        Assert.True(d.typing);
        // E while typing reveals the whole line at once instead of moving on.
        h.Tap(KeyCode.E);
        Assert.False(d.typing);
        Assert.Equal(text.text.Length, text.maxVisibleCharacters);
        h.Frames(20);
        // Once the line is complete, E moves to the next line.
        h.Tap(KeyCode.E);
        Assert.Equal("First Ask", d.currentDialogue.name);
        Assert.Equal("AI happy", d.aiController.animancer.CurrentState.Clip.name);
        // The <?eventt:metAI> marker fires as the typewriter passes it, before the line is done.
        Assert.True(h.StepUntil(() => h.Logged("Event: eventt:metAI"), 120));
        Assert.True(d.typing);
        // The event sets metAI as a global parameter.
        Assert.True(SaveManager.GetGlobalParameter("metAI"));
        h.Frames(20);
        h.Tap(KeyCode.E);
        h.Frames(20);
        h.Tap(KeyCode.E);

        // The options line: one button per option; picking one runs its line and its event.
        Assert.True(d.askingQuestion);
        // Four option buttons, labelled in order, so "Option 3" below picks Blue.
        Assert.Equal(new[] { "Red", "Green", "Blue", "Orange" }, d.buttonTexts.Select(t => t.text));
        Assert.True(Program.Click("Option 3"));
        Assert.Equal("Picked Blue", d.currentDialogue.name);
        // After a pick, every option button is hidden.
        Assert.All(d.buttons, b => Assert.False(b.activeSelf));
        Assert.True(h.StepUntil(() => !d.typing, 200));
        // The pick's event writes "blue" as the favourite colour into Slot0.
        Assert.Equal("blue", ES3.Load<SaveState>("Slot0").favColor);

        // The junction goes on to one of its lines, with the replacements made.
        h.Frames(20);
        h.Tap(KeyCode.E);
        Assert.Contains(d.currentDialogue.name, new[] { "First Time", "First Seeds" });
        // No leftover < means every replacement marker in the line was filled in.
        Assert.DoesNotContain("<", text.text);
        // Which line follows is random, so each branch checks its own replacement: a shared-world
        // count of 0, or a two-digit time with AM or PM.
        if (d.currentDialogue.name == "First Seeds") Assert.Contains("opened 0 shared worlds", text.text);
        else Assert.Matches(@"It is \d\d: \d\d [AP]M where", text.text);

        // The first line was seen and saved, so the next visit opens with the other line.
        h.Load("World");
        Assert.Equal("First Again", DialogueManager.instance.currentDialogue.name);
    }

    [Fact]
    public void PauseMenuRatingFeedbackAndNextWorld()
    {
        using var h = new Harness("World");
        Assert.True(h.EnterWorld());
        InterfaceManager ui = InterfaceManager.instance;
        string firstSeed = NoiseManager.instance.activeSeed;
        // Pausing sets timeScale to 0, so each Step still advances unscaled time, but deltaTime is
        // 0 and no fixed steps or FixedUpdate run.
        h.Tap(KeyCode.Tab);
        Assert.True(ui.paused);
        Assert.Equal(0, Time.timeScale);
        // The menu is read after 0.6 s of frames, during which only unscaled time moves.
        h.Seconds(0.6f);
        Assert.Equal("Seed: " + firstSeed, Harness.Text("Seed Display Text").text);
        Assert.True(Program.Click("Settings Tab"));
        // The settings tab is shown at alpha 1 and the first tab hidden at 0.
        Assert.Equal(1, ui.tabContents[2].alpha);
        Assert.Equal(0, ui.tabContents[0].alpha);
        Assert.True(Program.Click("Rating Tab"));
        h.Frames(1);
        // The Next World button is not found until a rating is given.
        Assert.Null(Program.Find<UnityEngine.UI.Button>("Next World"));

        Assert.True(Program.Click("Rate Good"));
        h.Frames(1);
        // Rate Good stores rating 2.
        Assert.Equal(2, ui.lastRating);
        // Pointing at an answer shows the question's text; leaving it hides the text.
        FeedbackButton first = ui.feedbackButtons[0];
        first.mouseOvers[1].OnPointerEnter(null);
        h.Frames(1);
        Assert.True(first.animator.GetBool("Show Text"));
        first.mouseOvers[1].OnPointerExit(null);
        h.Frames(1);
        Assert.False(first.animator.GetBool("Show Text"));
        // Each question names its parameter, and the answer labels depend on it: glitchiness gets
        // More, Same, More, the others Less, Same, More.
        for (int i = 0; i < 3; i++)
        {
            ParameterSet p = ui.parameters[i];
            Assert.Equal(p.name, ui.feedbackButtons[i].paramName.text);
            string[] labels = p.parameter == AIParameter.glitchiness ? new[] { "More", "Same", "More" } : new[] { "Less", "Same", "More" };
            Assert.Equal(labels, ui.feedbackButtons[i].paramAnswerNames.Select(t => t.text));
        }
        Assert.True(Program.Click("Q1 More"));
        Assert.True(Program.Click("Q2 Same"));
        // Next World stays disabled until all three questions are answered.
        Assert.False(ui.nextWorldButton.interactable);
        Assert.True(Program.Click("Q3 Less"));
        Assert.True(ui.nextWorldButton.interactable);
        // The asked questions are copied before advancing so they can be compared with what was
        // saved.
        ParameterSet[] asked = ui.parameters.ToArray();

        Assert.True(Program.Click("Next World"));
        // The depth rises at once on the click, but the save is written later, so the test waits
        // for Slot0 to reach depth 1.
        Assert.Equal(1, UtilsManager.instance.depth);
        Assert.True(h.StepUntil(() => ES3.KeyExists("Slot0") && ES3.Load<SaveState>("Slot0").depth == 1, 200));
        SaveState saved = ES3.Load<SaveState>("Slot0");
        // Answers are saved as More 1, Same 0, Less -1, except that for glitchiness the third
        // answer, labelled More, is saved as 1.
        Assert.Equal(1, saved.GetParameter(asked[0].name));
        Assert.Equal(0, saved.GetParameter(asked[1].name));
        Assert.Equal(asked[2].parameter == AIParameter.glitchiness ? 1 : -1, saved.GetParameter(asked[2].name));

        // The next world opens with the beginning sequence: intro, rating, comments, then the depth's line.
        var said = new List<string>();
        Assert.True(h.EnterWorld(3000, () =>
        {
            string name = DialogueManager.instance.currentDialogue?.name;
            if (name != null && (said.Count == 0 || said[^1] != name)) said.Add(name);
        }));
        // The lines after the intro are named from the answers: "Rated Good", the first question's
        // parameter with " More", then the third's with " Less And", and the Same answer gets no
        // line between them.
        string more = asked[0].name + " More";
        string lessAnd = asked[2].name + " Less And";
        Assert.Equal(new[] { "Rated Good", more, lessAnd }, said.Skip(1).Take(3));
        Assert.StartsWith("Intro ", said[0]);
        Assert.StartsWith("Second ", said[4]);
        // The next world has a new seed.
        Assert.NotEqual(firstSeed, NoiseManager.instance.activeSeed);
        // The second depth blends in its bonus profile; with the bumps using the hills' range, every vertex stays finite.
        Assert.Equal(1, NoiseManager.instance.perfectCount);
        Mesh[] meshes = Object.FindObjectsOfType<ChunkMesh>().Select(m => m.meshFilter.mesh).ToArray();
        Assert.NotEmpty(meshes);
        Assert.All(meshes.SelectMany(m => m.vertices), v => Assert.True(float.IsFinite(v.y)));
        Assert.All(meshes.SelectMany(m => m.colors), c => Assert.True(float.IsFinite(c.r + c.g + c.b)));
        // Entering the next world unpauses it and restores time scale 1.
        Assert.False(ui.paused);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void SavingKeepsSlotPlayTimeColourAndParametersThenQuitsToMenu()
    {
        using var h = new Harness("World");
        Assert.True(h.EnterWorld());
        // Entering the world has already saved Slot0 with the default colour red and the first
        // line marked as seen.
        SaveState saved = ES3.Load<SaveState>("Slot0");
        Assert.Equal("red", saved.favColor);
        Assert.True(saved.localParameters["First Hello"]);
        Assert.True(SaveManager.GetGlobalParameter("metAI"));

        // After 60 s of frames the play time should read 1 or 2 minutes, since the range allows
        // for the time played before these frames.
        h.Seconds(60);
        int minutes = SaveManager.instance.currentState.minutesPlayed;
        Assert.InRange(minutes, 1, 2);
        h.Tap(KeyCode.Tab);
        h.Seconds(0.6f);
        Assert.True(Program.Click("Save Tab"));
        Assert.True(Program.Click("Save And Quit"));
        // Save And Quit returns to the menu with time scale back at 1.
        Assert.True(h.StepUntil(() => EngineHost.activeScene == "Menu", 200));
        Assert.Equal(1, Time.timeScale);
        saved = ES3.Load<SaveState>("Slot0");
        // The save holds the minutes counted before quitting.
        Assert.Equal(minutes, saved.minutesPlayed);
        Assert.Equal("red", saved.favColor);
    }

    [Fact]
    public void SeedsInTheWorldShowCopyPasteAndRepeatTheWorld()
    {
        // No scene is loaded at construction, so the statics can be set first as the menu would
        // (slot -1 and a seed) before World loads.
        using var h = new Harness(null);
        SaveManager.saveSlot = -1;
        NoiseManager.appliedSeed = "abcdEFG12";
        h.Load("World");
        InterfaceManager ui = InterfaceManager.instance;
        h.Frames(1);
        // In seed mode the seed panel replaces the rating, and the save tabs are hidden.
        Assert.True(ui.seedContainer.activeSelf);
        Assert.False(ui.ratingContainer.activeSelf);
        Assert.Equal("Seed", ui.ratingHeaders[0].text);
        Assert.All(ui.saveTabs, t => Assert.False(t.activeSelf));

        Assert.True(h.StepUntil(() => LoadingBar.instance.loadState == LoadState.generating, 300));
        // The spawn height and a noise sample at a fixed point are taken once generation starts,
        // to compare with the replayed world.
        float spawnY = PlayerController.instance.transform.position.y;
        float sample = PerlinNoise.SampleFloat(NoiseManager.instance.noise, 12.3f, -4.5f);
        Assert.True(h.EnterWorld());
        h.Tap(KeyCode.Tab);
        h.Seconds(0.6f);
        Assert.Equal("Seed: abcdEFG12", Harness.Text("Seed Mode Display Text").text);
        // The clipboard is cleared first, so only the copy can fill it.
        GUIUtility.systemCopyBuffer = "";
        Assert.True(Program.Click("Copy World Seed"));
        Assert.Equal("abcdEFG12", GUIUtility.systemCopyBuffer);
        Assert.True(Program.Click("Paste World Seed"));
        Assert.Equal("abcdEFG12", ui.seedField.field.text);
        Assert.True(Program.Click("Play World Seed"));

        // The same seed gives the same world: the same ground under the spawn point, the same noise.
        Assert.True(h.StepUntil(() => LoadingBar.instance.loadState == LoadState.generating, 600));
        Assert.Equal("abcdEFG12", NoiseManager.instance.activeSeed);
        Assert.Equal(spawnY, PlayerController.instance.transform.position.y, 4);
        Assert.Equal(sample, PerlinNoise.SampleFloat(NoiseManager.instance.noise, 12.3f, -4.5f), 5);
        // Two seeded starts now, the menu's earlier one having been skipped by setting the statics
        // directly.
        Assert.Equal(2, SaveManager.GetGlobalInteger("seedCount"));
        // Neither slot -1 nor slot 0 was saved in seed mode.
        Assert.False(ES3.KeyExists("Slot-1"));
        Assert.False(ES3.KeyExists("Slot0"));
    }

    [Fact]
    public void PlayerMovesRunsJumpsLaunchesAndRespawns()
    {
        using var h = new Harness("World");
        PlayerController p = PlayerController.instance;
        Vector3 spawn = Vector3.zero;
        // spawn is overwritten on every generating frame, so it ends as the player's position on
        // the last frame of generation.
        Assert.True(h.EnterWorld(3000, () => { if (LoadingBar.instance.loadState == LoadState.generating) spawn = p.transform.position; }));
        Assert.True(h.StepUntil(() => p.onGround, 300));
        Vector3 start = p.transform.position;
        // The mouse turns the view a quarter to the right (30 degrees a frame at the default sensitivity), and W
        // walks where the view looks.
        for (int i = 0; i < 3; i++) { EngineHost.MoveMouse(12, 0); h.Frames(1); }
        // 12 mouse units give 30 degrees, 2.5 degrees per unit, so three frames turn 90.
        Assert.Equal(90, Utils.mainCamera.transform.eulerAngles.y, 1);
        EngineHost.Press(KeyCode.W);
        h.Frames(30);
        // Facing +x after the turn, walking shows in x only, at 5 to 6.5 units per second after
        // half a second.
        Assert.InRange(p.rb.velocity.x, 5f, 6.5f);
        Assert.InRange(p.rb.velocity.z, -0.1f, 0.1f);
        EngineHost.Press(KeyCode.LeftControl);
        h.Frames(30);
        Assert.True(p.isRunning);
        // Running is expected to roughly double the horizontal speed.
        Assert.InRange(Flat(p.rb.velocity), 10f, 12.5f);
        EngineHost.Release(KeyCode.W);
        EngineHost.Release(KeyCode.LeftControl);
        Assert.True(Flat(p.transform.position - start) > 3);
        // A footstep clip is loaded on one of the effect controllers.
        Assert.Contains(AudioManager.instance.sfxControllers, c => c.source.clip != null && c.source.clip.name.StartsWith("Step"));

        // Jump, then a press just before landing jumps again on landing (the buffer).
        Assert.True(h.StepUntil(() => p.effectivelyGrounded && Flat(p.rb.velocity) < 0.5f, 120));
        h.Tap(KeyCode.Space);
        // The jump sets the vertical velocity to jumpStrength within its frame.
        Assert.Equal(p.jumpStrength, p.rb.velocity.y, 2);
        // Once falling faster than 5, Space is tapped in the air, and the still-negative velocity
        // shows no jump happened then.
        Assert.True(h.StepUntil(() => p.rb.velocity.y < -5, 120));
        h.Tap(KeyCode.Space);
        Assert.True(p.rb.velocity.y < 0);
        Assert.True(h.StepUntil(() => p.rb.velocity.y > p.jumpStrength - 0.5f, 30), "the buffered jump never came");

        // A full launch charge fires at full strength, and the long fall lands hard.
        Assert.True(h.StepUntil(() => p.effectivelyGrounded && p.onGround, 200));
        // The Large trigger is cleared first, so afterwards only the hard landing can have set it,
        // and the stub keeps it as a bool that GetBool reads.
        p.animator.ResetTrigger("Large");
        EngineHost.Press(KeyCode.LeftShift);
        // Holding left shift for 1.6 s charges fully: the bar's x scale and the charge sound's
        // target volume reach 1.
        h.Seconds(1.6f);
        Assert.Equal(1, p.launchBar.localScale.x, 2);
        Assert.Equal(1, p.launchCharge.targetVolume, 2);
        EngineHost.Release(KeyCode.LeftShift);
        h.Frames(1);
        // Releasing fires upward at maxLaunchStrength on the next frame.
        Assert.Equal(p.maxLaunchStrength, p.rb.velocity.y, 1);
        Assert.True(p.launchFire.IsPlaying());
        // Waits up to 400 frames for a landing sound to play.
        Assert.True(h.StepUntil(() => AudioManager.instance.sfxControllers.Any(c => c.IsPlaying() && c.source.clip.name.StartsWith("Land")), 400));
        Assert.True(p.animator.GetBool("Large"));

        // "Save me" puts the player back above the spawn point, at rest.
        h.Tap(KeyCode.Tab);
        h.Seconds(0.6f);
        Assert.True(Program.Click("Save Me"));
        // Save Me returns the player to the recorded spawn with zero velocity.
        Near(spawn, p.transform.position);
        Near(Vector3.zero, p.rb.velocity);
    }

    [Fact]
    public void WorldAudioFollowsLoadingPauseAndPlaysMusicWithoutRepeats()
    {
        using var h = new Harness("World");
        AudioManager audio = AudioManager.instance;
        AudioSource music = audio.musicController.source;
        h.Frames(1);
        Assert.True(audio.playing && music.isPlaying);
        // Each set of a sound's block plays once, on the first idle effect controller.
        audio.PlayAudioBlock(new AudioBlock { audioSets = Scenes.assets.soundEffects[0].audioSets }, 1, 1);
        // Takes the first 10 characters of each playing clip's name: the block's two sets fill the
        // first two controllers, and the third stays idle.
        Assert.Equal(new[] { "Step Grass", "Step Stone", "" }, audio.sfxControllers.Select(c => c.IsPlaying() ? c.source.clip.name[..10] : ""));
        var tracks = new List<AudioClip> { music.clip };
        h.Seconds(3);
        // During loading the mixer holds lowpass 600 and volume 0.2, with the ambience's target
        // volume at 0.
        Assert.Equal(600, Mixer("Lowpass"), 0);
        Assert.Equal(0.2f, Mixer("Volume"), 2);
        Assert.Equal(0, audio.ambienceController.targetVolume);
        Assert.Contains(audio.ambienceController.source.clip, Scenes.assets.ambience.Select(s => s.clip));

        // Entering the world fades the music out; the ambience and the full sound come in.
        Assert.True(h.EnterWorld());
        Assert.False(audio.playing);
        Assert.Equal(0, audio.musicController.targetVolume);
        h.Seconds(3);
        // In the world the lowpass is at gameLowpass and the volume at 1.
        Assert.Equal(audio.gameLowpass, Mixer("Lowpass"), 0);
        Assert.Equal(1, Mixer("Volume"), 2);
        Assert.Equal(1, audio.ambienceController.targetVolume);
        Assert.True(audio.ambienceController.source.isPlaying);
        h.Tap(KeyCode.Tab);
        h.Seconds(2);
        // While paused the lowpass is at pauseLowpass and the volume at 0.8.
        Assert.Equal(audio.pauseLowpass, Mixer("Lowpass"), 0);
        Assert.Equal(0.8f, Mixer("Volume"), 2);
        h.Tap(KeyCode.Tab);
        h.Seconds(1);

        // Later tracks come after a pause, each different from the three before it.
        for (int step = 0; step < 12000 && tracks.Count < 5; step++)
        {
            // Steps of 0.1 s, up to 12000 of them (1200 s), recording each new clip while music
            // plays until five tracks are seen.
            EngineHost.Step(0.1f);
            if (audio.playing && music.isPlaying && music.clip != tracks[^1]) tracks.Add(music.clip);
        }
        Assert.Equal(5, tracks.Count);
        // Each track from the second on is compared with up to three tracks before it: for i = 1
        // only track 0, and for i = 4 tracks 1 to 3.
        for (int i = 1; i < tracks.Count; i++) Assert.DoesNotContain(tracks[i], tracks.Skip(Math.Max(0, i - 3)).Take(i - Math.Max(0, i - 3)));
    }

    [Fact]
    public void TutorialHintsStepByStep()
    {
        using var h = new Harness("World");
        Assert.True(h.EnterWorld());
        InterfaceManager ui = InterfaceManager.instance;
        TMP_Text hint = ui.tutorialText.tmproText;
        // Reads the tutorial animator's Visible bool, which the stub keeps as set.
        Func<bool> visible = () => ui.tutorialAnimator.GetBool("Visible");
        Assert.True(h.StepUntil(visible, 60));
        Assert.Equal("Press W A S D to move", hint.text);
        h.Seconds(1);
        EngineHost.Press(KeyCode.D);
        // Five frames of D complete the move hint, which hides at once.
        h.Frames(5);
        EngineHost.Release(KeyCode.D);
        Assert.False(visible());
        Assert.True(h.StepUntil(visible, 60));
        Assert.Equal("Move the mouse to look around", hint.text);
        h.Seconds(1);
        // The mouse turns the view by more than 40 degrees.
        for (int i = 0; i < 4; i++) { EngineHost.MoveMouse(5, 0); h.Frames(1); }
        // The four moves total 20 units, 50 degrees at the 2.5 degrees per unit seen in the
        // movement test, which is past 40, and one more frame is stepped after them.
        h.Frames(1);
        Assert.False(visible());
        // The next hint is still hidden 14 s later and is expected within 2 s after that.
        h.Seconds(14);
        Assert.False(visible());
        Assert.True(h.StepUntil(visible, 120));
        Assert.Equal("Press Ctrl to run", hint.text);
        h.Seconds(1);
        h.Tap(KeyCode.LeftControl);
        Assert.False(visible());
        // The Tab hint may take up to 26 s to appear.
        Assert.True(h.StepUntil(visible, 26 * 60));
        Assert.Equal("Press Tab to open the rating menu", hint.text);
        h.Seconds(1);
        h.Tap(KeyCode.Tab);
        Assert.False(visible());
        // Tab both completes the hint and pauses the game.
        Assert.True(ui.paused);
    }

    [Fact]
    public void SceneHelpers()
    {
        using var h = new Harness("World");
        // Two frames, so Start and the first updates have placed the sun and moon.
        h.Frames(2);

        // CelestialBody: the sun sits 1000 away opposite the key light, the moon opposite the sun, both facing the camera.
        Transform sun = Harness.Named("Sun").transform, moon = Harness.Named("Moon").transform;
        Near(UtilsManager.instance.keyLight.rotation * Vector3.back * 1000, sun.localPosition);
        Near(-sun.localPosition, moon.localPosition);
        Assert.True(Vector3.Dot((sun.rotation * Vector3.forward), (Utils.mainCamera.transform.position - sun.position).normalized) > 0.999f);

        // PlaneGenerator: a 40 by 40 grid of 10 by 10 units facing up; FlipFaces: the sky dome's triangles reversed.
        Mesh water = Harness.Named("Water Plane").GetComponent<MeshFilter>().mesh;
        // 40 × 40 = 1600 vertices, 10 units wide and centred on the origin, so x reaches 5.
        Assert.Equal(1600, water.vertexCount);
        Assert.Equal(5, water.vertices.Max(v => v.x), 3);
        Assert.All(water.normals, n => Assert.True(n.y > 0.99f));
        Mesh dome = Harness.Named("Sky Dome").GetComponent<MeshFilter>().mesh;
        Assert.Equal(new[] { 1, 0, 2, 3, 2, 0 }, dome.triangles);
        // The object is built inactive, so the filter is assigned before FlipFaces's Awake and
        // OnEnable, which activating it then runs.
        var parts = new GameObject("Parts");
        parts.SetActive(false);
        MeshFilter partsFilter = parts.AddComponent<MeshFilter>();
        partsFilter.mesh.SetVertices(new[] { Vector3.zero, Vector3.right, Vector3.forward, Vector3.one });
        partsFilter.mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
        partsFilter.mesh.SetTriangles(new[] { 1, 3, 2 }, 1);
        parts.AddComponent<FlipFaces>().filter = partsFilter;
        parts.SetActive(true);
        // Reversing swaps the first two indices of each triangle, so (0, 1, 2) becomes (1, 0, 2).
        Assert.Equal(new[] { 1, 0, 2 }, partsFilter.mesh.GetTriangles(0));
        // Each submesh is flipped on its own: (1, 3, 2) becomes (3, 1, 2).
        Assert.Equal(new[] { 3, 1, 2 }, partsFilter.mesh.GetTriangles(1));

        // OpacityGroup with MaterialControl: the AI's parts fade together; at 0 its animators stop.
        GameObject ai = DialogueManager.instance.mainAI;
        OpacityGroup group = ai.GetComponent<OpacityGroup>();
        MaterialControl glow = ai.GetComponentInChildren<MaterialControl>();
        // Half opacity reaches the sprite's colour, the glow material's _Color, the line's end
        // colour and every alpha key of the particles' lifetime gradient.
        group.SetOpacity(0.5f);
        Assert.Equal(0.5f, ai.GetComponentInChildren<SpriteRenderer>().color.a);
        Assert.Equal(0.5f, glow.mat.GetColor("_Color").a);
        Assert.Equal(0.5f, ai.GetComponentInChildren<LineRenderer>().endColor.a);
        Assert.All(ai.GetComponentInChildren<ParticleSystem>().colorOverLifetime.color.gradient.alphaKeys, k => Assert.Equal(0.5f, k.alpha));
        group.SetOpacity(0);
        // At opacity 0 the animator is disabled, and at 1 it is enabled again.
        Assert.False(ai.GetComponent<Animator>().enabled);
        group.SetOpacity(1);
        Assert.True(ai.GetComponent<Animator>().enabled);
        // Faded out, hidden and shown again, the animators start with the opacity.
        group.SetOpacity(0);
        // Deactivating and reactivating runs OnDisable and OnEnable, and with the opacity set
        // directly to 1, one frame brings the animator and the glow back.
        ai.SetActive(false);
        ai.SetActive(true);
        group.opacity = 1;
        h.Frames(1);
        Assert.True(ai.GetComponent<Animator>().enabled);
        Assert.Equal(1, glow.c.a);

        // AnimationController: the AI's emote fades in over the state's time, an instant one at once;
        // AnimatorControl gave the animator its speed.
        AnimationController emotes = DialogueManager.instance.aiController;
        Assert.Null(emotes.animancer.Animator.runtimeAnimatorController);
        emotes.PlayAnimation(1);
        Assert.Same(emotes.states[1].clip, emotes.animancer.CurrentState.Clip);
        // A normal emote fades over 0.3 s, while the instant flag gives a fade of 0.
        Assert.Equal(0.3f, emotes.animancer.CurrentState.FadeDuration, 4);
        emotes.PlayAnimation(0, true);
        Assert.Same(emotes.states[0].clip, emotes.animancer.CurrentState.Clip);
        Assert.Equal(0, emotes.animancer.CurrentState.FadeDuration);
        // Built inactive, so speed is set before the behaviour wakes, and activation gives the
        // animator the speed of 2.
        var control = new GameObject("Animated");
        control.SetActive(false);
        AnimatorControl speed = control.AddComponent<AnimatorControl>();
        speed.animator = control.AddComponent<Animator>();
        speed.speed = 2;
        control.SetActive(true);
        Assert.Equal(2, speed.animator.speed);

        // RatingButton: the chosen option shows its "on" half; MouseOverTester follows the pointer.
        RatingButton rating = InterfaceManager.instance.normalRatingOBJ.GetComponent<RatingButton>();
        rating.SetSelection(0);
        Assert.True(rating.options[3].activeSelf);
        Assert.False(rating.options[0].activeSelf);
        Assert.True(rating.options[1].activeSelf && !rating.options[4].activeSelf);
        MouseOverTester mouse = InterfaceManager.instance.feedbackButtons[0].mouseOvers[1];
        mouse.OnPointerEnter(null);
        Assert.True(mouse.mouseOver);
        mouse.OnPointerExit(null);
        Assert.False(mouse.mouseOver);

        // GlobalTransform: the target is placed relative to it.
        GlobalTransform.instance.transform.position = new Vector3(1, 2, 3);
        // The target is placed at the instance's position plus the given offset: (1, 2, 3) + (5,
        // 5, 5) = (6, 7, 8).
        GlobalTransform.SetTargetPosition(new Vector3(5, 5, 5));
        Near(new Vector3(6, 7, 8), GlobalTransform.instance.target.position);

        // The LoadingBar line grows with the progress, its last point eased towards the next one.
        LoadingBar bar = LoadingBar.instance;
        Assert.True(h.StepUntil(() => bar.loadState == LoadState.generating && bar.progress > 0 && bar.progress < 1, 600));
        // The line has ceil(99 × progress) + 1 points, so a progress of 0.5 gives 50 + 1 = 51, and
        // the fill amount equals the progress.
        Assert.Equal(Mathf.CeilToInt(99 * bar.progress) + 1, bar.line.positionCount);
        Assert.Equal(bar.progress, bar.fillImage.fillAmount);
        int last = bar.line.positionCount - 1;
        // Every point but the last sits on its stored position, and the last lies in x between its
        // stored point and the one before.
        Near(bar.positions[last - 1], bar.line.GetPosition(last - 1));
        Assert.InRange(bar.line.GetPosition(last).x, bar.positions[last - 1].x, bar.positions[last].x);
    }

    [Fact]
    public void EditorCommandsAndBenchmarkCurve()
    {
        using var h = new Harness("World");
        Assert.True(h.StepUntil(() => LoadingBar.instance.loadState == LoadState.generating, 300));

        // LoadingBar "Update Points": 100 points across the bar's width, following the world's noise.
        LoadingBar bar = LoadingBar.instance;
        // The positions are emptied first, so the command must rebuild them.
        bar.positions = new Vector2[0];
        Command(bar, "Update Points");
        Assert.Equal(100, bar.positions.Length);
        // The 100 points span -4 to 4 relative to the bar, 8 units wide.
        Assert.Equal(-4, bar.positions[0].x - bar.transform.position.x, 3);
        Assert.Equal(4, bar.positions[99].x - bar.transform.position.x, 3);
        Assert.True(bar.positions.Select(p => p.y).Distinct().Count() > 10);

        // DialogueManager "Play Test" starts the test conversation.
        DialogueManager.instance.currentDialogue = null;
        Command(DialogueManager.instance, "Play Test");
        Assert.Equal("First Hello", DialogueManager.instance.currentDialogue.name);

        // OpacityGroup "Prepare Opacities" and "Update Opacities" on a new group.
        OpacityGroup group = new GameObject("Faded").AddComponent<OpacityGroup>();
        var part = new GameObject("Part");
        part.transform.SetParent(group.transform, false);
        part.AddComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
        // Prepare records the sprite's alpha of 0.5, and Update multiplies it by the group's 0.5,
        // giving 0.25.
        Command(group, "Prepare Opacities");
        group.opacity = 0.5f;
        Command(group, "Update Opacities");
        Assert.Equal(0.25f, part.GetComponent<SpriteRenderer>().color.a, 4);

        // Chunk "Generate from Constructor" builds its own profile and then its finest level.
        Transform spawned = PoolManager.Pools["Pool"].Spawn("Chunk", null);
        spawned.position = new Vector3(1000, 0, 1000);
        Chunk chunk = spawned.GetComponent<Chunk>();
        chunk.targetQuality = -1;
        Command(chunk, "Generate from Constructor");
        int finest = chunk.qualities.Length - 1;
        Assert.True(h.StepUntil(() => chunk.HasQuality(finest) && chunk.qualityLevels[finest].mesh.meshFilter.mesh.vertexCount > 0, 300));
        Assert.NotNull(chunk.noise);
        Assert.NotNull(chunk.color);
        Vector3[] vertices = chunk.qualityLevels[finest].mesh.meshFilter.mesh.vertices;
        // 33 × 33 vertices is a 32 by 32 grid of cells at this chunk's finest level.
        Assert.Equal(33 * 33, vertices.Length);
        Assert.All(vertices, v => Assert.True(float.IsFinite(v.y)));
        Assert.True(vertices.Select(v => v.y).Distinct().Count() > 10);
        // An instant build of the next level leaves the streaming count as it was.
        int operations = NoiseManager.instance.asyncOperations;
        chunk.targetQuality = 0;
        Assert.Equal(2, chunk.GenerateNextQuality(true));
        Assert.Equal(operations, NoiseManager.instance.asyncOperations);
        Assert.True(h.StepUntil(() => chunk.qualityLevels[0]?.mesh.meshFilter.mesh.vertexCount > 0, 300));

        // Benchmark logs the noise along a line: 1000 points, x from 0 in steps of 0.02.
        var bench = new GameObject("Benchmark");
        bench.SetActive(false);
        bench.AddComponent<Benchmark>().noise = NoiseManager.instance.noise;
        h.log.Clear();
        bench.SetActive(true);
        // One log entry of 1000 lines, each "x, y".
        string[] points = h.log.Single().Trim().Split('\n');
        Assert.Equal(1000, points.Length);
        float[] xs = points.Select(l => float.Parse(l.Split(", ")[0], CultureInfo.InvariantCulture)).ToArray();
        float[] ys = points.Select(l => float.Parse(l.Split(", ")[1], CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(0, xs[0]);
        // The last x is 999 × 0.02 = 19.98.
        Assert.Equal(19.98f, xs[999], 4);
        Assert.All(ys, y => Assert.True(float.IsFinite(y)));
        Assert.True(ys.Distinct().Count() > 100);
    }
}
