using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using Random = UnityEngine.Random;

/// <summary>
/// Designs each world from the depth's constructors and streams its terrain chunks around the
/// player. Chunks and the colour constructor read the current profiles from the static instance.
/// </summary>
public class NoiseManager : MonoBehaviour
{
    /// <summary>
    /// Set by the menu and the seed fields. Empty means the next world gets a new random seed.
    /// </summary>
    public static string appliedSeed = "";
    public static float altOffset;

    public string activeSeed;
    public int seedLength = 9;

    public PerlinProfile noise;
    public PerlinProfile projectionSurface;
    public ColorProfile color;
    public Color baseColor;
    public Gradient colorGradient;
    public bool useColorControl;
    public int colorControl;

    public int perfectCount;
    public PerlinProfile[] perfectVariationProfiles;
    public PerlinProfile[] perfectProfiles;
    public ColorProfile[] perfectColors;

    /// <summary>
    /// Three of these are asked about in each world.
    /// </summary>
    public ParameterSet[] parameterSets;

    /// <summary>
    /// Builds the world at once on entering the scene, with no loading screen.
    /// </summary>
    public bool instantWorld;

    /// <summary>
    /// Radius of the visibility circle in chunks, set by the settings.
    /// </summary>
    public int renderDistance = 6;
    /// <summary>
    /// Finest level given to the nearest chunks, set by the settings.
    /// </summary>
    public int currentQuality = 2;
    /// <summary>
    /// Every this many chunks away from the player, chunks get one level coarser.
    /// </summary>
    public float levelDistance = 2f;
    /// <summary>
    /// Must match the chunk prefab's chunkSize.
    /// </summary>
    public float chunkSize = 4f;
    public int maxAsyncOperations = 4;
    public int asyncOperations;
    public float targetFrameMillis = 8f;
    public GenerationMode generationMode;
    public int prints;

    /// <summary>
    /// The x and z of the spawn point; the player is put spawnHeight above the ground there.
    /// </summary>
    public Vector2 spawnPoint;
    public float spawnHeight = 2f;

    public static NoiseManager instance;

    // The order of SaveSlot's colours, which is also the order of the overwrite gradients.
    static readonly string[] favColors = { "red", "yellow", "green", "cyan", "blue", "purple", "pink", "orange", "peach" };

    private Vector2Int[] visibilityCircle;
    private int[] circleLevels;
    private Chunk[] circleChunks;
    private Dictionary<Vector2Int, Chunk> chunks = new Dictionary<Vector2Int, Chunk>();
    private bool streaming;
    private bool holdPlayer;

    void Awake()
    {
        instance = this;

        // Until the first world is designed, the loading bar's line samples one plain octave.
        noise = new PerlinProfile { octaves = new PerlinOctave[] { new PerlinOctave() } };
        projectionSurface = new PerlinProfile { octaves = new PerlinOctave[0] };

        GenerateVisibilityCircle();
    }

    void Start()
    {
        if (SaveManager.instance.usingSeed) InterfaceManager.instance.EnterSeedMode();

        if (instantWorld) StartCoroutine(LoadInstantWorld());
    }

    void Update()
    {
        if (!streaming) return;

        // The player waits above the spawn point until the loading view is gone, since the
        // chunks below only gain colliders as they fade in.
        if (holdPlayer)
        {
            if (Transition.instance.loading) RespawnPlayer();
            else holdPlayer = false;
        }

        UpdateCircle();

        // Nearest chunks first. A chunk builds its levels one at a time, and only up to its
        // target, since GenerateNextQuality would go on to the finest level.
        for (int i = 0; i < circleChunks.Length && asyncOperations < maxAsyncOperations; i++)
        {
            Chunk chunk = circleChunks[i];
            if (chunk.currentQuality < chunk.targetQuality && !chunk.HasQuality(chunk.targetQuality))
                chunk.GenerateNextQuality();
        }
    }

    public void StartLoading()
    {
        StartCoroutine(LoadWorld());
    }

    private IEnumerator LoadWorld()
    {
        LoadingBar.instance.BeginLoading();

        // A frame passes first, so the designing text shows while the world is designed.
        yield return null;
        DesignWorld();

        LoadingBar.instance.loadState = LoadState.generating;
    }

    private IEnumerator LoadInstantWorld()
    {
        // Waits a frame so UtilsManager has compiled the processors.
        yield return null;
        DesignWorld();

        // Each chunk builds its target level straight away, skipping the coarser ones.
        UpdateCircle();
        for (int i = 0; i < circleChunks.Length; i++)
            circleChunks[i].StartCoroutine(circleChunks[i].GenerateMesh(circleChunks[i].targetQuality, true));

        Transition.instance.InstantSwitchToScene(false);
    }

    /// <summary>
    /// Runs every constructor of the depth to its end within one frame, so all profiles are ready
    /// before any chunk samples them, and no other script's draw from Random falls between them.
    /// </summary>
    private void DesignWorld()
    {
        DepthData data = UtilsManager.instance.depthData;

        bool seeded = !string.IsNullOrEmpty(appliedSeed);
        activeSeed = seeded ? appliedSeed : NewSeed();
        // The applied seed is used once; the world after it gets a new one unless a seed is
        // applied again.
        appliedSeed = "";
        if (seeded) SaveManager.SetGlobalInteger("seedCount", SaveManager.GetGlobalInteger("seedCount") + 1);

        // A stable hash, since string.GetHashCode differs between runs. Everything below draws
        // from Random in order, so the same seed gives the same world.
        int hash = 0;
        foreach (char c in activeSeed) hash = unchecked(hash * 31 + c);

        Random.InitState(hash);
        data.triangleConstructor.GenerateTriangleSettings();
        // Reseeding after the triangle settings builds the triangle table at the chosen size.
        PerlinNoise.Reseed(hash);

        RunToEnd(data.perlinConstructor.GenerateProfile(0, value => noise = value));
        RunToEnd(data.projectionSurfaceConstructor.GenerateProfile(0, value => projectionSurface = value));

        int favIndex = Array.IndexOf(favColors, SaveManager.instance.currentState.favColor);
        useColorControl = (data.useColorControl || DialogueManager.instance.forceFavColor) && favIndex >= 0;
        colorControl = favIndex;

        RunToEnd(data.colorConstructor.GenerateProfile(value => color = value, noise));
        baseColor = colorGradient.Evaluate(0.5f);

        perfectCount = 0;
        if (data.loadPerfect)
        {
            // Each bonus constructor gives one profile, blended in where its variation profile is
            // strong, and coloured from the world's gradient.
            PerlinConstructor[] constructors = UtilsManager.instance.depthAsset.bonusProcessors;
            perfectProfiles = new PerlinProfile[constructors.Length];
            perfectVariationProfiles = new PerlinProfile[constructors.Length];
            perfectColors = new ColorProfile[constructors.Length];

            for (int b = 0; b < constructors.Length; b++)
            {
                int index = b;
                RunToEnd(constructors[index].GenerateProfile(0, value => perfectProfiles[index] = value));
                RunToEnd(data.perfectVariationConstructor.GenerateProfile(0, value => perfectVariationProfiles[index] = value));
                RunToEnd(data.colorConstructor.GenerateProfile(value => perfectColors[index] = value, perfectProfiles[index], true));
            }
            perfectCount = constructors.Length;
        }

        AudioManager.instance.GenerateSounds();

        List<ParameterSet> remaining = new List<ParameterSet>(parameterSets);
        List<ParameterSet> picked = new List<ParameterSet>();
        while (picked.Count < 3 && remaining.Count > 0)
        {
            int r = Random.Range(0, remaining.Count);
            picked.Add(remaining[r]);
            remaining.RemoveAt(r);
        }
        InterfaceManager.instance.SetParameters(picked);

        RespawnPlayer();
        holdPlayer = true;
        streaming = true;
    }

    /// <summary>
    /// Runs a constructor's coroutine and the coroutines it yields at once, ignoring its frame waits.
    /// </summary>
    private static void RunToEnd(IEnumerator routine)
    {
        while (routine.MoveNext())
            if (routine.Current is IEnumerator nested) RunToEnd(nested);
    }

    /// <summary>
    /// Drawn from its own generator, since Unity's Random repeats after the last seed.
    /// </summary>
    private string NewSeed()
    {
        System.Random random = new System.Random();
        char[] seed = new char[seedLength];
        for (int i = 0; i < seed.Length; i++) seed[i] = Utils.seedTable[random.Next(Utils.seedTable.Length)];
        return new string(seed);
    }

    /// <summary>
    /// Spawns the missing chunks of the circle around the player and sets every chunk's target
    /// level; chunks outside the circle get -1 and despawn themselves after a while.
    /// </summary>
    private void UpdateCircle()
    {
        Vector2Int centre = PositionToKey(GlobalTransform.TransformPoint(PlayerController.instance.transform.position));

        foreach (Chunk chunk in chunks.Values) chunk.targetQuality = -1;

        for (int i = 0; i < visibilityCircle.Length; i++)
        {
            Vector2Int key = centre + visibilityCircle[i];
            Chunk chunk;
            if (!chunks.TryGetValue(key, out chunk))
            {
                Transform t = PoolManager.Pools["Pool"].Spawn("Chunk", transform);
                t.position = new Vector3(key.x * chunkSize, 0, key.y * chunkSize);
                chunk = t.GetComponent<Chunk>();
                chunks[key] = chunk;
            }

            chunk.targetQuality = Mathf.Min(circleLevels[i], chunk.qualities.Length - 1);
            circleChunks[i] = chunk;
        }
    }

    /// <summary>
    /// The chunk offsets within renderDistance, nearest first. The nearest get currentQuality and
    /// each levelDistance further away one level less, down to 0.
    /// </summary>
    public void GenerateVisibilityCircle()
    {
        List<Vector2Int> offsets = new List<Vector2Int>();
        for (int x = -renderDistance; x <= renderDistance; x++)
        {
            for (int z = -renderDistance; z <= renderDistance; z++)
            {
                if (Utils.SqrMagnitude(x, z) <= renderDistance * renderDistance) offsets.Add(new Vector2Int(x, z));
            }
        }
        offsets.Sort((a, b) => Utils.SqrMagnitude(a.x, a.y).CompareTo(Utils.SqrMagnitude(b.x, b.y)));

        visibilityCircle = offsets.ToArray();
        circleLevels = new int[visibilityCircle.Length];
        circleChunks = new Chunk[visibilityCircle.Length];
        for (int i = 0; i < visibilityCircle.Length; i++)
        {
            float distance = Mathf.Sqrt(Utils.SqrMagnitude(visibilityCircle[i].x, visibilityCircle[i].y));
            circleLevels[i] = Mathf.Max(0, currentQuality - Mathf.FloorToInt(distance / levelDistance));
        }

        if (streaming) UpdateCircle();
    }

    /// <summary>
    /// The fraction of the circle's chunks that show their target level.
    /// </summary>
    public float GetLoadCompletion()
    {
        int built = 0;
        for (int i = 0; i < circleChunks.Length; i++)
        {
            if (circleChunks[i] != null && circleChunks[i].currentQuality == circleChunks[i].targetQuality) built++;
        }
        return (float)built / circleChunks.Length;
    }

    /// <summary>
    /// Stops streaming and returns every chunk to the pool before the next world is designed.
    /// </summary>
    public void SwitchToLoading()
    {
        streaming = false;
        holdPlayer = false;

        foreach (Chunk chunk in new List<Chunk>(chunks.Values)) chunk.DespawnChunk();
        chunks.Clear();
        circleChunks = new Chunk[visibilityCircle.Length];

        // Despawning stops builds in progress before they lower the count.
        asyncOperations = 0;
    }

    /// <summary>
    /// Called by a chunk as it goes back to the pool.
    /// </summary>
    public void DespawnChunk(Vector3 position)
    {
        chunks.Remove(PositionToKey(position));
    }

    public void RespawnPlayer()
    {
        PlayerController.instance.transform.position = new Vector3(spawnPoint.x, GetGroundHeight(spawnPoint.x, spawnPoint.y) + spawnHeight, spawnPoint.y);
        PlayerController.instance.rb.velocity = Vector3.zero;
    }

    /// <summary>
    /// The terrain height as Chunk samples it for a vertex at this point.
    /// </summary>
    private float GetGroundHeight(float x, float z)
    {
        float surface = PerlinNoise.SampleFloat(projectionSurface, x * projectionSurface.altFrequency, z * projectionSurface.altFrequency);

        if (!UtilsManager.instance.depthData.loadPerfect)
            return PerlinNoise.SampleOctaves(noise, x * noise.altFrequency, z * noise.altFrequency).Item1 + surface + altOffset;

        float yAdd = 0;
        for (int b = 0; b < perfectCount; b++)
        {
            PerlinProfile variation = perfectVariationProfiles[b];
            if (variation.sampleRange.x > 100000) variation.sampleRange = variation.GetSampledRange(20);

            float strength = Utils.Remap(PerlinNoise.SampleFloat(variation, x * variation.altFrequency, z * variation.altFrequency), variation.sampleRange.x, variation.sampleRange.y, -.3f, 1f);
            if (strength > 0) yAdd += PerlinNoise.SampleOctaves(perfectProfiles[b], x * perfectProfiles[b].altFrequency, z * perfectProfiles[b].altFrequency).Item1 * Mathf.Clamp01(strength);
            yAdd += perfectProfiles[b].altaltValueOffset;
        }
        return yAdd * .25f + surface + projectionSurface.altaltValueOffset;
    }

    private Vector2Int PositionToKey(Vector3 position)
    {
        return new Vector2Int(Mathf.RoundToInt(position.x / chunkSize), Mathf.RoundToInt(position.z / chunkSize));
    }
}
