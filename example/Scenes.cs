/*
 * Builds the Menu and World scenes in code and registers both builders with EngineHost by name.
 * Each builder first makes its root objects inactive through Root. It then adds components with
 * the small factories further down, sets their fields and click handlers, and ends with Activate,
 * whose argument order is the order in which the roots wake. GameAssets is created once by Assets
 * and shared by both scenes and by the pool's chunk factory. Each Panel and Show adds an
 * AnimatedGroup, defined at the end, which shows or hides a CanvasGroup every frame from an
 * animator parameter.
 */
using System;
using System.Collections.Generic;
using Animancer;
using Cinemachine;
using Febucci.UI;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The two scenes, built the way Unity would load them: every object is made inactive, its components are added
/// and their fields set, the UI is wired, and then the objects are activated in the order their Awakes need.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Kept across scene loads, like Unity's assets; made at the first build.
    /// </summary>
    public static GameAssets assets;

    /// <summary>
    /// Hands both builders to EngineHost under the names "Menu" and "World"; nothing is built here,
    /// only when the host later runs a builder.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("Menu", BuildMenu);
        EngineHost.RegisterScene("World", BuildWorld);
    }

    /// <summary>
    /// The first call from either builder creates the assets, and later calls return the same
    /// instance, so clips, curves and constructors survive scene loads.
    /// </summary>
    public static GameAssets Assets() => assets ??= GameAssets.Create();

    // The order of the favourite colours that SaveSlot shows.
    static readonly Color[] slotColors = {
        Color.HSVToRGB(0, 0.8f, 1), Color.HSVToRGB(0.15f, 0.8f, 1), Color.HSVToRGB(0.33f, 0.7f, 0.9f), Color.HSVToRGB(0.5f, 0.7f, 1), Color.HSVToRGB(0.62f, 0.8f, 1),
        Color.HSVToRGB(0.78f, 0.7f, 1), Color.HSVToRGB(0.9f, 0.6f, 1), Color.HSVToRGB(0.08f, 0.8f, 1), Color.HSVToRGB(0.05f, 0.35f, 1) };

    // ---- Menu ---------------------------------------------------------------------------------------------

    public static void BuildMenu()
    {
        // Every root made below stays inactive until the final Activate call, so no Awake in this
        // scene runs against fields that are not yet set.
        GameAssets a = Assets();

        EventSystem events = Root("EventSystem").AddComponent<EventSystem>();
        Camera camera = Root("Main Camera").AddComponent<Camera>();
        // The menu scene has no lights, so the utilities get null for both the main light and the
        // fill light.
        UtilsManager utils = Utilities(events, camera, null, null);

        AudioSource music = Root("Menu Music").AddComponent<AudioSource>();

        GameObject canvas = Root("Menu Canvas");
        CanvasGroup globalGroup = canvas.AddComponent<CanvasGroup>();
        Animator tabAnimator = canvas.AddComponent<Animator>();
        Animator fadeAnimator = Child(canvas, "Fade").AddComponent<Animator>();
        MenuManager menu = Root("MenuManager").AddComponent<MenuManager>();

        // Panel for state 0 of the canvas animator's "State" integer; its buttons ask MenuManager
        // for states 1, 2 and 4, which the Slots, Seed and Settings panels below are keyed to.
        GameObject main = Panel(canvas, "Main Panel", tabAnimator, 0);
        Button(main, "New Game", menu.NewGame, menu.ButtonPressed);
        Button(main, "Load Game", () => menu.SetMenuState(1), menu.ButtonPressed);
        Button(main, "Enter Seed", () => menu.SetMenuState(2));
        Button(main, "Settings", () => menu.SetMenuState(4), menu.ButtonPressed);
        Button(main, "Quit", menu.Quit);

        // State 1 loads a slot, state 3 overwrites one after a new game found all three full.
        GameObject slotsPanel = Panel(canvas, "Slots Panel", tabAnimator, 1, 3);
        // Three slots, numbered 0 to 2 in saveSlot but 1 to 3 in the object names.
        var slots = new SaveSlot[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject go = Child(slotsPanel, "Slot " + (i + 1));
            SaveSlot slot = slots[i] = go.AddComponent<SaveSlot>();
            // A null name puts the Button on the slot object itself, so the whole slot is the
            // click target and calls its own Pressed.
            slot.button = Button(go, null, slot.Pressed);
            slot.saveSlot = i;
            slot.mode = SaveSlotMode.load;
            slot.textMesh = Text(go, "Slot " + (i + 1) + " Label");
            // The confirmation starts inactive and carries the fixed overwrite prompt.
            slot.overwriteConfirmation = Child(go, "Slot " + (i + 1) + " Confirm", false);
            Text(slot.overwriteConfirmation, "Slot " + (i + 1) + " Confirm Text", "Click again to overwrite this save.");
            slot.colors = slotColors;
        }
        // These are nested panels on the same animator: Back shows only in state 1 and Cancel only
        // in state 3, while their parent slots panel shows in both states.
        Button(Panel(slotsPanel, "Slots Back", tabAnimator, 1), "Back", () => menu.SetMenuState(0), menu.ButtonPressed);
        Button(Panel(slotsPanel, "Slots Cancel", tabAnimator, 3), "Cancel", menu.ExitOverwrite, menu.ButtonPressed);

        GameObject seedPanel = Panel(canvas, "Seed Panel", tabAnimator, 2);
        // The empty prefix gives the menu's names, such as "Seed Entry" and "Play Seed"; LoadSeed
        // is the only click listener on the play button.
        SeedField seedField = SeedEntry(seedPanel, "", () => menu.LoadSeed());
        Button(seedPanel, "Back", () => menu.SetMenuState(0), menu.ButtonPressed);

        GameObject settingsPanel = Panel(canvas, "Settings Panel", tabAnimator, 4);
        // SettingsManager lives on its own root; only its sliders and value labels are parented
        // under the settings panel.
        SettingsManager settings = Settings(settingsPanel);
        Button(settingsPanel, "Back", () => menu.SetMenuState(0), menu.ButtonPressed);

        // Starts inactive and is handed to MenuManager as loadingIndicator below.
        GameObject loadingIndicator = Child(canvas, "Loading Indicator", false);
        Text(loadingIndicator, "Loading Indicator Text", "Loading...");

        menu.musicSource = music;
        menu.mixer = a.mixer;
        menu.volumeRate = 0.5f;
        // Each call builds a new curve, so the menu and the world's AudioManager each get their
        // own copy of the same volume mapping.
        menu.volumeToDecibel = VolumeToDecibel();
        menu.musicClips = a.menuMusic;
        menu.tabAnimator = tabAnimator;
        menu.transitionAnimator = fadeAnimator;
        menu.eventSystem = events;
        menu.slots = slots;
        menu.seedField = seedField;
        menu.loadingIndicator = loadingIndicator;
        menu.globalGroup = globalGroup;
        menu.colorConstructor = a.colors;

        // UtilsManager first (the sky palette reads it), then the menu before the settings that call into it.
        Activate(events, camera, utils, music, canvas, menu, settings);
    }

    // ---- World --------------------------------------------------------------------------------------------

    public static void BuildWorld()
    {
        // As in the menu, every root stays inactive until the Activate call at the end.
        GameAssets a = Assets();

        EventSystem events = Root("EventSystem").AddComponent<EventSystem>();
        Camera camera = Root("Main Camera").AddComponent<Camera>();
        // The CinemachineBrain on the real camera lets the player's virtual camera, built in
        // Player, drive it.
        camera.gameObject.AddComponent<CinemachineBrain>();

        // Sky and lights: the colour constructor turns the light container and the key light.
        GameObject lightContainer = Root("Light Container");
        GameObject keyLightObject = Child(lightContainer, "Key Light");
        // The key light is tilted 40 degrees about X inside the light container.
        keyLightObject.transform.localEulerAngles = new Vector3(40, 0, 0);
        Light keyLight = keyLightObject.AddComponent<Light>();
        Light fillLight = Child(lightContainer, "Fill Light").AddComponent<Light>();
        GameObject sky = Root("Sky");
        CelestialBody sun = Child(sky, "Sun").AddComponent<CelestialBody>();
        // Both bodies follow the key light's transform; the moon differs only by its offset of 180
        // on Y.
        sun.mainLight = keyLightObject.transform;
        CelestialBody moon = Child(sky, "Moon").AddComponent<CelestialBody>();
        moon.mainLight = keyLightObject.transform;
        moon.offset = new Vector3(0, 180, 0);
        GameObject dome = Child(sky, "Sky Dome");
        MeshFilter domeFilter = dome.AddComponent<MeshFilter>();
        // The dome is the single flat quad from Quad, at height 200; FlipFaces receives the same
        // filter to work on.
        domeFilter.mesh = Quad();
        dome.AddComponent<FlipFaces>().filter = domeFilter;
        GameObject water = Child(sky, "Water Plane");
        PlaneGenerator plane = water.AddComponent<PlaneGenerator>();
        plane.meshFilter = water.AddComponent<MeshFilter>();
        // The plane builds its mesh in its own Awake, which runs when the sky root is activated.
        plane.generateOnAwake = true;

        // Unlike the menu, the world passes both lights, and then the light container and the key
        // light transforms.
        UtilsManager utils = Utilities(events, camera, keyLight, fillLight);
        utils.lightContainer = lightContainer.transform;
        utils.keyLight = keyLightObject.transform;

        SaveManager save = Root("SaveManager").AddComponent<SaveManager>();

        // The target is a separate root, activated right after GlobalTransform in the list below.
        GlobalTransform global = Root("GlobalTransform").AddComponent<GlobalTransform>();
        global.target = Root("World Target").transform;

        // The pool gets factories, not objects: each call of ChunkPrefab or MeshPrefab makes a new
        // inactive object, and the chunk factory captures the shared assets.
        SpawnPool pool = PoolManager.Pools.Create("Pool");
        pool.RegisterPrefab("Chunk", () => ChunkPrefab(a));
        pool.RegisterPrefab("Mesh", MeshPrefab);

        NoiseManager noise = Root("NoiseManager").AddComponent<NoiseManager>();
        noise.parameterSets = a.parameterSets;
        // Same value as the chunkSize set on each chunk in ChunkPrefab.
        noise.chunkSize = 8;
        noise.levelDistance = 2;
        noise.maxAsyncOperations = 4;
        noise.targetFrameMillis = 8;
        noise.spawnPoint = new Vector2(0, 0);
        noise.spawnHeight = 2;

        AudioManager audio = Audio(a);
        // The player takes the main camera both as its final camera and as its camera transform.
        PlayerController player = Player(a, camera);

        // The screens. The loading screen (the AI talking and the loading bar) is up while a world loads,
        // the HUD while the player walks; Transition switches between them.
        GameObject loadingScreen = Root("Loading Screen");
        // The bar goes first under the loading screen, ahead of the dialogue box and the double
        // frame.
        LoadingBarUI(loadingScreen);
        GameObject dialogueBox = Child(loadingScreen, "Dialogue Box");
        GameObject dialogueText = Child(dialogueBox, "Dialogue Text");
        TextMeshProUGUI dialogueMesh = dialogueText.AddComponent<TextMeshProUGUI>();
        TextAnimator dialogueAnimator = dialogueText.AddComponent<TextAnimator>();
        TextAnimatorPlayer dialoguePlayer = dialogueText.AddComponent<TextAnimatorPlayer>();
        // Transition receives this frame as its only loadingDoubleObjects entry.
        GameObject doubleFrame = Child(loadingScreen, "Double AI Frame", false);

        GameObject hud = Root("HUD");
        GameObject tutorial = Child(hud, "Tutorial");
        GameObject tutorialTextObject = Child(tutorial, "Tutorial Text");
        tutorialTextObject.AddComponent<TextMeshProUGUI>();
        TextAnimator tutorialText = tutorialTextObject.AddComponent<TextAnimator>();
        Animator tutorialAnimator = tutorial.AddComponent<Animator>();
        GameObject launchBar = Child(hud, "Launch Bar");
        // An X scale of 0 starts the launch bar with no width; its transform and CanvasGroup go to
        // PlayerController.
        launchBar.transform.localScale = new Vector3(0, 1, 1);
        player.launchBar = launchBar.transform;
        player.launchBarGroup = launchBar.AddComponent<CanvasGroup>();

        // Transition receives three lists of one entry each: the loading screen, the double AI
        // frame and the HUD.
        Transition transition = Root("Transition").AddComponent<Transition>();
        GameObject cover = Root("Fade Cover");
        transition.group = cover.AddComponent<OpacityGroup>();
        // The black sprite and the transition text sit under the cover root, whose OpacityGroup
        // Transition receives; the text starts inactive and fully transparent.
        Child(cover, "Cover").AddComponent<SpriteRenderer>().color = Color.black;
        GameObject transitionText = Child(cover, "Transition Text", false);
        transitionText.AddComponent<TextMeshProUGUI>().color = new Color(1, 1, 1, 0);
        transition.textAnimator = transitionText.AddComponent<TextAnimator>();
        transition.loadingObjects = new[] { loadingScreen };
        transition.loadingDoubleObjects = new[] { doubleFrame };
        transition.sceneObjects = new[] { hud };

        InterfaceManager ui = Root("InterfaceManager").AddComponent<InterfaceManager>();
        ui.tutorialAnimator = tutorialAnimator;
        ui.tutorialText = tutorialText;
        // Must come before the Settings call: PauseMenu fills ui.tabContents, and index 2 is the
        // Settings page.
        GameObject pauseMenu = PauseMenu(ui);
        SettingsManager settings = Settings(ui.tabContents[2].gameObject);

        // The AI the player talks to during loading, and its partner from the double-AI depths on (it stays
        // inactive until then).
        DialogueManager dialogue = Root("DialogueManager").AddComponent<DialogueManager>();
        // Both AIs are built the same way, but only the first appears in the Activate list.
        GameObject mainAI = AI(a, "AI");
        GameObject secondAI = AI(a, "AI 2");
        // An ordered set with a single line, taken from the first option of the first depth's
        // starting dialogue.
        dialogue.startingDialogue = new DialogueSet { mode = DialogueSetMode.ordered, dialogueOptions = new[] { a.depthAsset.data[0].startingDialogue.dialogueOptions[0].dialogue } };
        dialogue.textMesh = dialogueMesh;
        dialogue.textAnimator = dialogueAnimator;
        dialogue.textPlayer = dialoguePlayer;
        dialogue.mainAI = mainAI;
        dialogue.secondaryAI = secondAI;
        dialogue.aiController = mainAI.GetComponent<AnimationController>();
        dialogue.secondaryAiController = secondAI.GetComponent<AnimationController>();
        dialogue.camera1 = Root("AI Camera 1").transform;
        dialogue.camera2 = Root("AI Camera 2").transform;
        dialogue.color1 = Color.white;
        // The second AI's text colour is a pale blue from hue 0.55, saturation 0.4 and full value.
        dialogue.color2 = Color.HSVToRGB(0.55f, 0.4f, 1);
        var optionButtons = new List<GameObject>();
        var optionTexts = new List<TextMeshProUGUI>();
        for (int i = 0; i < 4; i++)
        {
            // Copying i into option gives each lambda its own value; capturing i itself would make
            // all four buttons call SelectOption(4), the value i holds when the loop ends.
            int option = i;
            Button b = Button(dialogueBox, "Option " + (i + 1), () => dialogue.SelectOption(option));
            // All four option buttons start hidden.
            b.gameObject.SetActive(false);
            optionButtons.Add(b.gameObject);
            optionTexts.Add(Text(b.gameObject, "Option " + (i + 1) + " Label"));
        }
        dialogue.buttons = optionButtons.ToArray();
        dialogue.buttonTexts = optionTexts.ToArray();

        // Each Awake finds the managers it reads already awake: UtilsManager, SaveManager, NoiseManager, the
        // camera before the player, the screens before the interface and the dialogue, the settings last.
        Activate(events, camera, utils, lightContainer, sky, save, global, global.target, noise, audio, player,
            loadingScreen, cover, transition, pauseMenu, ui, mainAI, dialogue.camera1, dialogue.camera2, dialogue, settings);
    }

    /// <summary>
    /// Shared by both scenes; each call makes a new UtilsManager root with four new named materials
    /// and a Shimmer child animator.
    /// </summary>
    public static UtilsManager Utilities(EventSystem events, Camera camera, Light mainLight, Light fillLight)
    {
        UtilsManager utils = Root("UtilsManager").AddComponent<UtilsManager>();
        utils.eventSystem = events;
        utils.mainCamera = camera;
        utils.depthAsset = Assets().depthAsset;
        utils.skyboxMat = new Material { name = "Skybox" };
        utils.overlaySkyboxMat = new Material { name = "Sky Overlay" };
        utils.environmentMat = new Material { name = "Environment" };
        utils.effectsMat = new Material { name = "Effects" };
        utils.mainLight = mainLight;
        utils.fillLight = fillLight;
        utils.shimmerAnimator = Child(utils.gameObject, "Shimmer").AddComponent<Animator>();
        return utils;
    }

    /// <summary>
    /// The chunk is inactive from creation and has no parent, so Chunk's Awake does not run while
    /// its fields are set here.
    /// </summary>
    static GameObject ChunkPrefab(GameAssets a)
    {
        GameObject go = new GameObject("Chunk");
        go.SetActive(false);
        Chunk chunk = go.AddComponent<Chunk>();
        // Each level has 2n-1 points per edge for n in the level below, so finer levels reuse the coarser points.
        chunk.qualities = new[] { 5, 9, 17, 33 };
        chunk.chunkSize = 8;
        chunk.edgeDip = 0.1f;
        chunk.liveQuality = 3;
        chunk.perlinConstructor = a.terrain;
        chunk.colorConstructor = a.colors;
        return go;
    }

    /// <summary>
    /// Same inactive pattern as ChunkPrefab, with the filter and collider that ChunkMesh is given.
    /// </summary>
    public static GameObject MeshPrefab()
    {
        GameObject go = new GameObject("Chunk Mesh");
        go.SetActive(false);
        ChunkMesh mesh = go.AddComponent<ChunkMesh>();
        mesh.meshFilter = go.AddComponent<MeshFilter>();
        mesh.meshCollider = go.AddComponent<MeshCollider>();
        return go;
    }

    static AudioManager Audio(GameAssets a)
    {
        AudioManager audio = Root("Audio").AddComponent<AudioManager>();
        audio.mixer = a.mixer;
        // Every controller here is passed a null clip, so none starts playing; only the ambience
        // source loops.
        audio.musicController = Controller(audio.gameObject, "World Music", null, false);
        audio.musicController.volumeRate = 0.5f;
        audio.musicClips = a.worldMusic;
        audio.ambienceController = Controller(audio.gameObject, "Ambience", null, true);
        audio.ambienceController.volumeRate = 1;
        // Ambience pitch is kept between 0.9 and 1.1.
        audio.ambienceController.minPitch = 0.9f;
        audio.ambienceController.maxPitch = 1.1f;
        audio.ambienceSets = a.ambience;
        audio.sfxControllers = new[] { Controller(audio.gameObject, "SFX 1", null, false), Controller(audio.gameObject, "SFX 2", null, false), Controller(audio.gameObject, "SFX 3", null, false) };
        audio.musicTimeFrequency = GameAssets.Line(20, 60);
        // Of the three lowpass values, the game value is the highest, pause is in between and
        // loading is the lowest.
        audio.gameLowpass = 22000;
        audio.pauseLowpass = 1200;
        audio.loadingLowpass = 600;
        audio.volumeToDecibel = VolumeToDecibel();
        audio.audioConstructors = a.soundEffects;
        return audio;
    }

    /// <summary>
    /// Puts an AudioController and its own AudioSource on a new child; loop sets source.loop
    /// whether or not a clip is given.
    /// </summary>
    static AudioController Controller(GameObject parent, string name, AudioClip loopingClip, bool loop)
    {
        GameObject go = Child(parent, name);
        AudioController controller = go.AddComponent<AudioController>();
        controller.source = go.AddComponent<AudioSource>();
        controller.source.loop = loop;
        if (loopingClip != null)
        {
            // Play on Awake, as the scene's looping sources do; the controller fades them in and out.
            controller.source.clip = loopingClip;
            // Volume is set to 0 before Play, so the looping clip starts silent.
            controller.source.volume = 0;
            controller.source.Play();
        }
        return controller;
    }

    static PlayerController Player(GameAssets a, Camera camera)
    {
        GameObject go = Root("Player");
        // The virtual camera with its POV and noise stages rides with the player at head height; PlayerController's
        // Awake finds them.
        GameObject cameraObject = Child(go, "Player Camera");
        // The virtual camera sits 1.6 above the player root.
        cameraObject.transform.localPosition = new Vector3(0, 1.6f, 0);
        CinemachineVirtualCamera vcam = cameraObject.AddComponent<CinemachineVirtualCamera>();
        cameraObject.AddComponent<CinemachinePOV>();
        cameraObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
        // PlayerController is added only after the camera and its two Cinemachine stages exist on
        // the child.
        PlayerController player = go.AddComponent<PlayerController>();
        player.rb = go.AddComponent<Rigidbody>();
        // Physics delivers the contacts to the body's children too; the checker sits a little above the feet.
        GameObject checker = Child(go, "Ground Checker");
        // The checker is 0.5 above the player root.
        checker.transform.localPosition = new Vector3(0, 0.5f, 0);
        player.groundChecker = checker.AddComponent<GroundChecker>();
        player.animator = Child(go, "Player Model").AddComponent<Animator>();
        GameObject pivot = Child(go, "Particle Pivot");
        player.particlePivot = pivot.transform;
        player.particles = Child(pivot, "Speed Particles").AddComponent<ParticleSystem>();

        player.movementStrength = 6;
        player.runStrengthMod = 2;
        player.jumpStrength = 7;
        // Launch strength runs from a minimum of 10 to a maximum of 25, and launch time from 0.3
        // to 1.5.
        player.minLaunchStrength = 10;
        player.maxLaunchStrength = 25;
        player.minLaunchTime = 0.3f;
        player.maxLaunchTime = 1.5f;
        player.maxLaunchShake = 1;
        player.shakeRate = 8;
        player.maxLaunchWidth = 1;
        // Air time in seconds to landing size: small from 0.5 s, medium from 1 s, large from 1.5 s.
        player.landingIntensity = GameAssets.Points(0, 0, 1.5f, 3, 3, 3.5f);
        player.particleMod = 1;
        player.minParticles = 2;
        player.maxParticles = 50;
        player.groundedGrav = 40;
        player.normalGrav = 20;
        player.gravRate = 5;
        // A new physic material for the player's bottom, with movingFriction set to 0.
        player.bottomMaterial = new PhysicMaterial { name = "Player Bottom" };
        player.movingFriction = 0;
        player.fov = 70;
        player.runningFov = 80;
        player.cameraTransform = camera.transform;
        player.finalCam = camera;
        player.vcam = vcam;
        // Charge and swoosh get looping clips and start silent through Controller; Fire gets its
        // clip only afterwards, so it neither loops nor starts.
        player.launchCharge = Controller(go, "Launch Charge", a.launchCharge, true);
        player.launchFire = Controller(go, "Launch Fire", null, false);
        player.launchFire.source.clip = a.launchFire;
        player.fallingSwoosh = Controller(go, "Falling Swoosh", a.fallingSwoosh, true);
        player.speedToVolume = GameAssets.Line(0, 1, 400);
        player.launchTimeToVolume = GameAssets.Line(0.3f, 1);
        player.accelTime = 0.1f;
        player.decelTime = 0.1f;
        player.horizSpeed = 300;
        player.vertSpeed = 200;
        // The scene opens on the loading screen, so the player waits, frozen, for the world.
        player.canControl = false;
        player.frozen = true;
        return player;
    }

    static LoadingBar LoadingBarUI(GameObject screen)
    {
        // The bar object holds the LoadingBar, line renderer and animator; the fill image and text
        // are its children.
        GameObject go = Child(screen, "Loading Bar");
        LoadingBar bar = go.AddComponent<LoadingBar>();
        bar.scaleByRange = GameAssets.Line(0.2f, 1, 20);
        bar.line = go.AddComponent<LineRenderer>();
        bar.fillImage = Child(go, "Loading Fill").AddComponent<Image>();
        bar.textMesh = Text(go, "Loading Text");
        bar.loadingAnimator = go.AddComponent<Animator>();
        // The bar is 8 wide and 1 high.
        bar.horizSize = 8;
        bar.vertSize = 1;
        return bar;
    }

    static GameObject AI(GameAssets a, string name)
    {
        // Each AI is its own inactive root, named after the name argument.
        GameObject go = Root(name);
        // The scene's Animator comes with a controller asset, which AnimationController clears for Animancer.
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = name + " Controller" };
        AnimancerComponent animancer = go.AddComponent<AnimancerComponent>();
        AnimationController controller = go.AddComponent<AnimationController>();
        controller.animancer = animancer;
        controller.fallbackCurve = GameAssets.Line(0, 1);
        // One AnimationState per emote clip, in the same order, each with a Line(0, 1) transition
        // curve and a 0.3 enter duration.
        controller.states = Array.ConvertAll(a.emotes, clip => new AnimationState { clip = clip, transitionCurve = GameAssets.Line(0, 1), enterDuration = 0.3f });
        // AnimatorControl gets the Animator added above on the same object.
        go.AddComponent<AnimatorControl>().animator = go.GetComponent<Animator>();

        // Its parts fade together through the opacity group.
        OpacityGroup group = go.AddComponent<OpacityGroup>();
        // The AI starts fully opaque.
        group.opacity = 1;
        Child(go, name + " Body").AddComponent<SpriteRenderer>();
        MaterialControl glow = Child(go, name + " Glow").AddComponent<MaterialControl>();
        glow.mat = new Material { name = name + " Glow" };
        glow.c = Color.white;
        Child(go, name + " Outline").AddComponent<LineRenderer>();
        ParticleSystem sparkles = Child(go, name + " Sparkles").AddComponent<ParticleSystem>();
        // The module is a struct handle: setting color on this copy changes the particle system
        // itself.
        ParticleSystem.ColorOverLifetimeModule module = sparkles.colorOverLifetime;
        // White at both ends, so the sparkles keep a white colour over their lifetime.
        module.color = GameAssets.Gradient((0, Color.white), (1, Color.white));
        return go;
    }

    /// <summary>
    /// The pause menu: rating, the three questions, the seed, save and settings tabs.
    /// </summary>
    static GameObject PauseMenu(InterfaceManager ui)
    {
        // The pause menu root; through Show, the whole menu is visible and usable only while
        // ui.animator's "Paused" bool is on.
        GameObject menu = Root("Pause Menu");
        ui.animator = menu.AddComponent<Animator>();
        Show(menu, ui.animator, "Paused");
        ui.backPane = Child(menu, "Back Pane").AddComponent<Image>();
        Image header = Child(menu, "Header Bar").AddComponent<Image>();
        // The header bar is white at 60% alpha and is the only back-coloured image.
        header.color = new Color(1, 1, 1, 0.6f);
        ui.backColoredImages = new[] { header };

        // Tabs: the first half are the clickable headers, the second half the headers of the open tab.
        string[] names = { "Rating", "Save", "Settings" };
        // Tab i is clickable at index i and its open header is at i + 3; for example, Save is at 1
        // and 4.
        var tabs = new GameObject[6];
        var pages = new CanvasGroup[3];
        var ratingHeaders = new List<TextMeshProUGUI>();
        for (int i = 0; i < 3; i++)
        {
            // Copying i gives each tab button its own index for SetTab.
            int tab = i;
            tabs[i] = Button(menu, names[i] + " Tab", () => ui.SetTab(tab)).gameObject;
            tabs[i + 3] = Child(menu, names[i] + " Tab (open)");
            pages[i] = Child(menu, names[i] + " Page").AddComponent<CanvasGroup>();
        }
        // Only the Rating tab's two headers get text, both "Rating".
        ratingHeaders.Add(Text(tabs[0], "Rating Header", "Rating"));
        ratingHeaders.Add(Text(tabs[3], "Rating Header (open)", "Rating"));
        ui.tabs = tabs;
        ui.tabContents = pages;
        ui.ratingHeaders = ratingHeaders.ToArray();
        ui.saveTabs = new[] { tabs[1], tabs[4] };
        ui.settingsTabs = new[] { tabs[2], tabs[5] };

        // Rating page: the rating, then the questions, shown once rated.
        GameObject ratingContainer = ui.ratingContainer = Child(pages[0].gameObject, "Rating Container");
        ui.ratingAnimator = ratingContainer.AddComponent<Animator>();
        // The three-choice rating starts active; the four-choice one with Incredible starts
        // inactive.
        ui.normalRatingOBJ = Rating(ratingContainer, "Rating", ui, new[] { "Bad", "Okay", "Good" }, true);
        ui.incredibleRatingOBJ = Rating(ratingContainer, "Rating Incredible", ui, new[] { "Bad", "Okay", "Good", "Incredible" }, false);
        // The hider may ignore the menu's group (InterfaceManager sets that), so the questions hide with the
        // sliding menu on their own as well.
        GameObject questions = Child(ratingContainer, "Questions");
        // The questions show only while ratingAnimator's "Rated" bool is on.
        ui.feedbackHiders = new[] { Show(questions, ui.ratingAnimator, "Rated") };
        GameObject questionsPanel = Child(questions, "Questions Panel");
        Show(questionsPanel, ui.animator, "Paused");
        ui.feedbackButtons = new FeedbackButton[3];
        // The questions are named Q1, Q2 and Q3.
        for (int i = 0; i < 3; i++) ui.feedbackButtons[i] = Question(questionsPanel, "Q" + (i + 1));
        ui.nextWorldButton = Button(questionsPanel, "Next World", ui.NextLevel);
        // The Next World button starts non-interactable.
        ui.nextWorldButton.interactable = false;
        SeedDisplay display = Display(ratingContainer, "Seed Display");

        // Seed mode replaces the rating with the seed, and a field to play another one.
        GameObject seedContainer = ui.seedContainer = Child(pages[0].gameObject, "Seed Container", false);
        SeedDisplay seedModeDisplay = Display(seedContainer, "Seed Mode Display");
        ui.seedDisplays = new[] { display, seedModeDisplay };
        // Play is null, so the validation button's listeners are the two added next, in order:
        // SetSeed and then NextLevel.
        SeedField seedField = ui.seedField = SeedEntry(seedContainer, "World ", null);
        seedField.validationButton.onClick.AddListener(seedField.SetSeed);
        seedField.validationButton.onClick.AddListener(ui.NextLevel);

        // The save page holds only Save And Quit; Save Me sits on the menu root, outside every
        // page.
        Button(pages[1].gameObject, "Save And Quit", ui.SaveAndQuit);
        Button(menu, "Save Me", ui.SaveMe);
        return menu;
    }

    /// <summary>
    /// options holds every "(off)" object first and then every "(on)" object; with four labels,
    /// "Incredible (off)" is at 3 and "Incredible (on)" at 7.
    /// </summary>
    static GameObject Rating(GameObject parent, string name, InterfaceManager ui, string[] labels, bool active)
    {
        GameObject go = Child(parent, name, active);
        RatingButton rating = go.AddComponent<RatingButton>();
        rating.options = new GameObject[labels.Length * 2];
        for (int i = 0; i < labels.Length; i++)
        {
            int value = i;
            rating.options[i] = Child(go, labels[i] + " (off)");
            rating.options[i + labels.Length] = Child(go, labels[i] + " (on)");
            // A click calls RegisterRating first and SetSelection second, both with the copied
            // index from 0 to labels.Length - 1.
            Button(go, "Rate " + labels[i], () => ui.RegisterRating(value), () => rating.SetSelection(value));
        }
        return go;
    }

    /// <summary>
    /// Less, Same and More pass the values 0, 1 and 2 to SetValue.
    /// </summary>
    static FeedbackButton Question(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        FeedbackButton question = go.AddComponent<FeedbackButton>();
        question.animator = go.AddComponent<Animator>();
        question.paramName = Text(go, name + " Name");
        string[] answers = { "Less", "Same", "More" };
        question.mouseOvers = new MouseOverTester[3];
        question.selectedIndicators = new GameObject[3];
        question.paramAnswerNames = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            int value = i;
            Button b = Button(go, name + " " + answers[i], () => question.SetValue(value));
            // Each answer button also gets a MouseOverTester.
            question.mouseOvers[i] = b.gameObject.AddComponent<MouseOverTester>();
            question.paramAnswerNames[i] = Text(b.gameObject, name + " " + answers[i] + " Label");
            // The selected indicators start inactive.
            question.selectedIndicators[i] = Child(go, name + " " + answers[i] + " Selected", false);
        }
        return question;
    }

    static SeedDisplay Display(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        SeedDisplay display = go.AddComponent<SeedDisplay>();
        display.seedText = Text(go, name + " Text");
        display.copyAnimator = go.AddComponent<Animator>();
        // Only the exact name "Seed Display" gets a "Copy Seed" button; any other name, such as
        // "Seed Mode Display", gets "Copy World Seed".
        Button(go, name == "Seed Display" ? "Copy Seed" : "Copy World Seed", display.Copy);
        return display;
    }

    /// <summary>
    /// A seed field with its validation text, paste button and play button. prefix tells the menu's from the world's.
    /// </summary>
    static SeedField SeedEntry(GameObject parent, string prefix, UnityAction play)
    {
        // The prefix starts every object name, so "World " gives "World Seed Entry" and "Play
        // World Seed".
        GameObject go = Child(parent, prefix + "Seed Entry");
        SeedField seed = go.AddComponent<SeedField>();
        seed.field = Child(go, prefix + "Seed Field").AddComponent<TMP_InputField>();
        // Every edit of the field calls ValidateInput; the new text itself is ignored.
        seed.field.onValueChanged.AddListener(text => seed.ValidateInput());
        seed.validationText = Text(go, prefix + "Seed Validation");
        // Button is called with no handlers, so play is the only listener added here, and only
        // when it is not null.
        seed.validationButton = Button(go, "Play " + prefix + "Seed");
        if (play != null) seed.validationButton.onClick.AddListener(play);
        Button(go, "Paste " + prefix + "Seed", seed.PasteSeed);
        return seed;
    }

    /// <summary>
    /// The settings sliders and their labels. The sliders start at the defaults, which SettingsManager's Awake
    /// keeps when nothing is stored yet.
    /// </summary>
    static SettingsManager Settings(GameObject parent)
    {
        // The root is inactive, so the default fields read below come from the new component
        // before its Awake runs.
        SettingsManager settings = Root("SettingsManager").AddComponent<SettingsManager>();
        settings.renderDistances = new[] { 2, 3, 4, 6 };
        // Each slider's value is set inside Slider, before the listeners below are attached, so
        // building the sliders calls no Update method.
        settings.musicSlider = Slider(parent, "Music", 0, 100, true, settings.defaultMusic, out settings.musicAmount);
        settings.soundSlider = Slider(parent, "Sound", 0, 100, true, settings.defaultSound, out settings.soundAmount);
        // The range 0 to 3 spans the four entries of renderDistances.
        settings.renderDistanceSlider = Slider(parent, "Render Distance", 0, 3, true, settings.defaultRenderDistanceIndex, out settings.renderDistanceAmount);
        settings.renderQualitySlider = Slider(parent, "Render Quality", 0, 3, true, settings.defaultRenderQuality, out settings.renderQualityAmount);
        // Sensitivity starts at 1, not 0.
        settings.sensitivitySlider = Slider(parent, "Sensitivity", 1, 100, true, settings.defaultSensitivity, out settings.sensitivityAmount);
        // With whole numbers from 0 to 1, these two sliders work as on/off switches.
        settings.invertYSlider = Slider(parent, "Invert Y", 0, 1, true, settings.defaultInvertY, out settings.invertYAmount);
        settings.mouseAccelerationSlider = Slider(parent, "Mouse Acceleration", 0, 1, true, settings.defaultMouseAcceleration, out settings.mouseAccelerationAmount);
        settings.sliderObjects = new[] { settings.musicSlider.gameObject, settings.soundSlider.gameObject, settings.renderDistanceSlider.gameObject,
            settings.renderQualitySlider.gameObject, settings.sensitivitySlider.gameObject, settings.invertYSlider.gameObject, settings.mouseAccelerationSlider.gameObject };
        settings.musicSlider.onValueChanged.AddListener(v => settings.UpdateMusic());
        settings.soundSlider.onValueChanged.AddListener(v => settings.UpdateSound());
        settings.renderDistanceSlider.onValueChanged.AddListener(v => settings.UpdateRenderDistance());
        settings.renderQualitySlider.onValueChanged.AddListener(v => settings.UpdateRenderQuality());
        settings.sensitivitySlider.onValueChanged.AddListener(v => settings.UpdateSensitivity());
        settings.invertYSlider.onValueChanged.AddListener(v => settings.UpdateInvertY());
        settings.mouseAccelerationSlider.onValueChanged.AddListener(v => settings.UpdateMouseAcceleration());
        return settings;
    }

    /// <summary>
    /// The value label is a sibling under parent, not a child of the slider.
    /// </summary>
    static Slider Slider(GameObject parent, string name, float min, float max, bool whole, float value, out TextMeshProUGUI label)
    {
        Slider slider = Child(parent, name).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.wholeNumbers = whole;
        slider.value = value;
        label = Text(parent, name + " Value");
        return slider;
    }

    /// <summary>
    /// The mapping runs from -80 at the lowest point to 0 at the highest, through -30 and -8.
    /// </summary>
    static AnimationCurve VolumeToDecibel() => GameAssets.Points(0, -80, 0.1f, -30, 0.5f, -8, 1, 0);

    /// <summary>
    /// A flat square at height 200 with corners at plus and minus 500 on X and Z.
    /// </summary>
    static Mesh Quad()
    {
        var mesh = new Mesh { name = "Sky Dome" };
        mesh.SetVertices(new[] { new Vector3(-500, 200, -500), new Vector3(-500, 200, 500), new Vector3(500, 200, 500), new Vector3(500, 200, -500) });
        // The two triangles 0-1-2 and 2-3-0 cover the square; RecalculateNormals derives the
        // normals from this winding.
        mesh.SetTriangles(new[] { 0, 1, 2, 2, 3, 0 }, 0);
        mesh.RecalculateNormals();
        return mesh;
    }

    // ---- Building blocks ----------------------------------------------------------------------------------

    /// <summary>
    /// A scene root, inactive until Activate, so its Awakes wait for the fields to be set.
    /// </summary>
    static GameObject Root(string name)
    {
        // Deactivated right after creation, before any component is added.
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        // With worldPositionStays false, the child keeps its local identity transform, so
        // positions set afterwards are relative to the parent.
        go.transform.SetParent(parent.transform, false);
        // Under an inactive root, even an active child runs no Awake until the root is activated;
        // a child made inactive here stays off even then.
        if (!active) go.SetActive(false);
        return go;
    }

    static TextMeshProUGUI Text(GameObject parent, string name, string text = "")
    {
        TextMeshProUGUI t = Child(parent, name).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// A button on a new child (or on parent itself when name is null), whose click calls the handlers in order.
    /// </summary>
    static Button Button(GameObject parent, string name, params UnityAction[] onClick)
    {
        // A null name puts the button on parent itself.
        Button b = (name == null ? parent : Child(parent, name)).AddComponent<Button>();
        // Handlers are added in argument order; with none, the button has no listener.
        foreach (UnityAction handler in onClick) b.onClick.AddListener(handler);
        return b;
    }

    static GameObject Panel(GameObject parent, string name, Animator animator, params int[] states)
    {
        // The panel's group follows the shared animator's "State" integer and shows for any value
        // in states.
        GameObject go = Child(parent, name);
        AnimatedGroup shown = go.AddComponent<AnimatedGroup>();
        shown.group = go.AddComponent<CanvasGroup>();
        shown.animator = animator;
        shown.parameter = "State";
        shown.states = states;
        return go;
    }

    static CanvasGroup Show(GameObject go, Animator animator, string boolParameter)
    {
        // Show sets no states, so the group follows a bool parameter instead of the State integer.
        AnimatedGroup shown = go.AddComponent<AnimatedGroup>();
        shown.group = go.AddComponent<CanvasGroup>();
        shown.animator = animator;
        shown.parameter = boolParameter;
        return shown.group;
    }

    /// <summary>
    /// Roots are activated in argument order, so each Awake sees the earlier roots awake; an
    /// argument that is neither a GameObject nor a Component fails the cast.
    /// </summary>
    static void Activate(params object[] roots)
    {
        foreach (object o in roots) (o is GameObject go ? go : ((Component)o).gameObject).SetActive(true);
    }
}

/// <summary>
/// Stands in for the animation clips that show and hide UI panels: the group is shown and usable while its
/// animator's parameter is on (a bool), or holds one of the states (an int).
/// </summary>
public class AnimatedGroup : MonoBehaviour
{
    public Animator animator;
    public string parameter;
    /// <summary>
    /// An empty array selects bool mode in LateUpdate.
    /// </summary>
    public int[] states;
    public CanvasGroup group;

    /// <summary>
    /// Applying once in Awake sets the group correctly before its first frame is drawn.
    /// </summary>
    void Awake() => LateUpdate();

    void LateUpdate()
    {
        // With states {1, 3} and State equal to 3, IndexOf returns 1 and the group is shown; with
        // State equal to 0, it returns -1 and the group is hidden.
        bool on = states.Length == 0 ? animator.GetBool(parameter) : Array.IndexOf(states, animator.GetInteger(parameter)) >= 0;
        // Alpha, interactable and blocksRaycasts change together, so a hidden group neither shows
        // nor takes clicks.
        group.alpha = on ? 1 : 0;
        group.interactable = on;
        group.blocksRaycasts = on;
    }
}
