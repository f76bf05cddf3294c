/*
 * Builds one square terrain tile as a grid mesh at several resolutions, each kept in its own
 * pooled ChunkMesh child, and cross-fades vertex alpha when the shown resolution changes. Every
 * 0.3 seconds, Update moves currentQuality to the built level nearest targetQuality. It despawns
 * the tile after 10 seconds with a target of -1, and starts TransitionQuality when the chosen
 * level changes. GenerateMesh makes its Unity calls on the main thread and samples noise off it.
 * It reuses heights and colors from the previous coarser level, and lowers NoiseManager's async
 * counter when a build is not instant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using CielaSpike;
using PathologicalGames;

[SelectionBase]
public class Chunk : MonoBehaviour
{
    /// <summary>
    /// These are the grid points per edge for each level. A level reuses the previous level's
    /// points at even grid positions, which lines up when each count is 2n-1 of the one before,
    /// such as 3, 5, 9.
    /// </summary>
    public int[] qualities;
    /// <summary>
    /// A value of -1 means no level is shown. A targetQuality of -1 starts the despawn timer.
    /// </summary>
    public int currentQuality = -1;
    public int targetQuality = 1;

    /// <summary>
    /// These are the levels faded from and to. Update starts a fade whenever they differ and no
    /// fade is running.
    /// </summary>
    private int currentTransition = -1;
    private int targetTransition = -1;
    private float despawnTime;

    public Stopwatch stopwatch = new Stopwatch();
    public float chunkSize = 4;
    public float edgeDip = .1f;

    public ChunkQuality[] qualityLevels;
    /// <summary>
    /// This level is rebuilt every frame when liveNoise is set. It is built once in Awake for
    /// private noise that is not live.
    /// </summary>
    public int liveQuality = 3;

    //Depth Complexity
    public Dictionary<Vector2Int, float> depthComplexityMap = new Dictionary<Vector2Int, float>();
    /// <summary>
    /// This is the number of depth cells per chunk edge. With chunkSize 4 and 64 cells, each cell
    /// is 0.0625 units wide.
    /// </summary>
    public int depthComplexityQuality = 64;

    //Noise Generation
    public PerlinConstructor perlinConstructor;
    public ColorConstructor colorConstructor;

    /// <summary>
    /// When set, the chunk uses its own noise, surface and color profiles instead of
    /// NoiseManager's.
    /// </summary>
    public bool privateNoise;
    public bool liveNoise;

    /// <summary>
    /// Points and colors of the last built level, read when building the next finer one. The length
    /// check in GenerateMesh rejects them when they belong to another level.
    /// </summary>
    private Vector3[] previousLevel;
    private Color[] previousColors;

    public PerlinProfile noise;
    public PerlinProfile projectionSurface;
    public ColorProfile color;

    bool transitioning = false;
    /// <summary>
    /// This is the world position of the tile center. It is set at the start of each build and used
    /// by the depth index conversions.
    /// </summary>
    Vector3 position;
    float timeTilQuality;

    WaitForEndOfFrame weof;

    void Awake()
    {
        qualityLevels = new ChunkQuality[qualities.Length];
        weof = new WaitForEndOfFrame();

        if (liveNoise && privateNoise)
        {
            PerlinNoise.Reseed();
        }

        if (privateNoise && !liveNoise)
        {
            // This build has instant set, so it doesn't touch NoiseManager's async counter.
            StartCoroutine(GenerateMesh(liveQuality, true));
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Any real target clears the despawn timer, so despawning needs 10 unbroken seconds at -1.
        if(targetQuality != -1)
        {
            despawnTime = 0f;
        }

        if (currentQuality != targetQuality)
        {
            if (targetQuality == -1)
            {
                despawnTime += Time.deltaTime;
                if (despawnTime >= 10f)
                {
                    despawnTime = 0f;
                    DespawnChunk();
                }
            }
            else if (timeTilQuality <= 0)
            {
                // The chunk switches only to a level that is already built and ready. The 0.3
                // second cooldown throttles these steps.
                int closest = GetClosestAvailableQuality(targetQuality);

                if (closest != currentQuality)
                {
                    SetQuality(closest);
                }

                timeTilQuality = 0.3f ;
            }
        }

        timeTilQuality -= Time.deltaTime;

        if (liveNoise)
        {
            // Live noise starts a full rebuild of liveQuality each frame.
            StartCoroutine(GenerateMesh(liveQuality, true));
        }

        if (!transitioning)
        {
            if (targetTransition != currentTransition)
            {
                StartCoroutine(TransitionQuality(currentTransition, targetTransition));
                // The transition is recorded at once so the same fade isn't started twice. A newer
                // target waits until the running fade ends.
                currentTransition = targetTransition;
            }
        }
    }

    public void SetQuality(int quality)
    {
        // Setting targetTransition makes Update fade to this level once no other fade is running.
        targetTransition = quality;
        currentQuality = quality;
    }

    [ContextMenu("Regenerate")]
    public void RegenerateMesh()
    {
        PerlinNoise.Reseed();
        // The build lowers the count when it finishes, as a streamed one does.
        NoiseManager.instance.asyncOperations++;
        // This builds the finest level, not instant, so its coroutine yields under frame time
        // pressure.
        StartCoroutine(GenerateMesh(qualities.Length - 1, false));
    }

    [ContextMenu("Generate from Constructor")]
    public void GenerateFromConstructor()
    {
        StartCoroutine(GenerateFromConstructorIEnum());
    }

    private IEnumerator GenerateFromConstructorIEnum()
    {
        PerlinProfile outProfile = null;
        // The profile arrives through the callback. The color profile below is derived from it, so
        // this step must finish first.
        yield return perlinConstructor.GenerateProfile(0, value => { outProfile = value; }, 1f);

        noise = outProfile;

        ColorProfile outColProfile = null;
        yield return colorConstructor.GenerateProfile(value => { outColProfile = value; }, outProfile, false);

        color = outColProfile;

        RegenerateMesh();
    }

    public void DespawnChunk()
    {
        for (int i = 0; i < qualityLevels.Length; i++)
        {
            if (qualityLevels[i] != null)
            {
                qualityLevels[i] = null;
            }
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            if (PoolManager.Pools["Pool"].IsSpawned(transform.GetChild(i)))
            {
                PoolManager.Pools["Pool"].Despawn(transform.GetChild(i));
            }
        }

        // State returns to the values a fresh chunk starts with, since the pool reuses this
        // object.
        depthComplexityMap = new Dictionary<Vector2Int, float>();
        currentQuality = -1;
        targetQuality = 1;

        currentTransition = -1;
        targetTransition = -1;

        NoiseManager.instance.DespawnChunk(GlobalTransform.TransformPoint(transform.position));
        previousLevel = null;
        transitioning = false;
        // Stopping coroutines ends pending builds and fades before the object goes back to the
        // pool.
        StopAllCoroutines();

        PoolManager.Pools["Pool"].Despawn(transform);
    }

    /// <summary>
    /// Returns 2 when it starts building the level above currentQuality on a background task.
    /// Returns 0 when the tile is despawning, already at the top level, or the next level already
    /// exists.
    /// </summary>
    public int GenerateNextQuality(bool instant = false)
    {
        if(targetQuality < 0)
        {
            return 0;
        }

        if (currentQuality < qualityLevels.Length - 1 && !HasQuality(currentQuality + 1))
        {
            this.StartCoroutineAsync(GenerateMesh(currentQuality + 1, instant));
            if (!instant) NoiseManager.instance.asyncOperations++;

            return 2;
        }

        return 0;
    }

    public bool HasQuality(int level)
    {
        return qualityLevels[level] != null;
    }

    public int GetClosestAvailableQuality(int targetQuality)
    {
        // Steps one level at a time toward the target and keeps the last step whose mesh has
        // vertices and is enabled. With current 0, target 3 and only levels 1 and 2 ready, it
        // returns 2. With none ready, it returns currentQuality.
        int temp = currentQuality;
        int endQuality = currentQuality;

        while (temp != targetQuality)
        {
            temp = RoundToInt(Mathf.MoveTowards(temp, targetQuality, 1));

            if (HasQuality(temp) && qualityLevels[temp].mesh != null && qualityLevels[temp].mesh.meshFilter.mesh != null && qualityLevels[temp].mesh.meshFilter.mesh.vertexCount > 0 && qualityLevels[temp].mesh.enabled)
            {
                endQuality = temp;
            }
        }

        return endQuality;
    }

    [ContextMenu("Send Debug")]
    public void DebugMSG()
    {
        Mesh mesh = qualityLevels[currentQuality].mesh.meshFilter.mesh;

        UnityEngine.Debug.Log(mesh.name + " " + mesh.isReadable + " " + mesh.normals.Length + " " + mesh.subMeshCount + " " + mesh.ToString() + " " + mesh.colors[0]);
    }

    public IEnumerator GenerateMesh(int quality, bool instant = false)
    {
        // Transform access, pooling and GetComponent need the main thread.
        yield return Ninja.JumpToUnity;

        position = GlobalTransform.TransformPoint(transform.position);

        ChunkMesh targetMesh;

        // A level keeps its ChunkMesh across rebuilds. Only a missing one is spawned from the
        // pool.
        if (qualityLevels[quality] == null || qualityLevels[quality].mesh == null)
        {
            Transform tform = PoolManager.Pools["Pool"].Spawn("Mesh", transform);
            // The vertices below carry world coordinates, so the mesh object sits at the origin.
            tform.position = GlobalTransform.TransformPoint(Vector3.zero);

            targetMesh = tform.GetComponent<ChunkMesh>();
        }
        else
        {
            targetMesh = qualityLevels[quality].mesh;
        }

        Mesh mesh = new Mesh();

        int edgePointCount = qualities[quality];

        Vector3[] points = new Vector3[edgePointCount * edgePointCount];
        Color[] colors = new Color[edgePointCount * edgePointCount];

        // Shared-noise meshes stay hidden until TransitionQuality activates them.
        if (!liveNoise && !privateNoise)
        {
            targetMesh.gameObject.SetActive(false);
            targetMesh.enabled = false;
        }

        // The sampling below runs off the main thread.
        yield return Ninja.JumpBack;

        // This is the spacing between grid points. chunkSize 4 with 5 points per edge gives 1, so
        // the grid spans -2 to 2 around the center.
        float increment = chunkSize / (edgePointCount - 1);

        int x = 0;
        int z = 0;

        // Reuse needs a coarser level built just before with the matching size, and is off for
        // live noise.
        bool canUsePreviousCache = quality != 0 && previousLevel != null && previousLevel.Length == qualities[quality - 1] * qualities[quality - 1] && !liveNoise;

        for (int h = 0; h<edgePointCount; h++)
        {
            int hInt = edgePointCount * h;

            for (int w = 0; w < edgePointCount; w++)
            {
                // Each point is offset from the center on the XZ plane. Border points are lowered
                // by edgeDip, so the rim sits below the interior.
                points[w + hInt] = position + (((Vector3.right * (w * increment - chunkSize * .5f)) + (Vector3.forward * (h * increment - chunkSize * .5f))) + ((w == 0 || h == 0 || w == edgePointCount - 1 || h == edgePointCount - 1) ? 1 : 0) * edgeDip * Vector3.down);

                if (canUsePreviousCache)
                {
                    // Points at even w and h match the coarser grid. x and z walk that grid row by
                    // row, copying height and color.
                    if (w % 2 == 0 && h % 2 == 0)
                    {
                        points[w + hInt].y = previousLevel[x + qualities[quality - 1] * z].y;
                        colors[w + hInt] = previousColors[x + qualities[quality - 1] * z];

                        x += 1;

                        if (x >= qualities[quality - 1])
                        {
                            x = 0;
                            z += 1;
                        }
                    }
                }
            }
        }

        // The level is registered before its heights exist. GetClosestAvailableQuality picks it
        // only once its mesh has vertices and is enabled.
        qualityLevels[quality] = new ChunkQuality(targetMesh, quality);

        stopwatch.Restart();

        ColorProfile col = privateNoise ? color : NoiseManager.instance.color;
        PerlinProfile per = privateNoise ? noise : NoiseManager.instance.noise;
        PerlinProfile surface = privateNoise ? projectionSurface : NoiseManager.instance.projectionSurface;

        int len = points.Length;

        if (UtilsManager.instance.depthData.loadPerfect)
        {
            for (int i = 0; i < len; i++)
            {
                Vector3 point = points[i];
                int pointInt = i % edgePointCount;
                int pointIntHeight = i / edgePointCount;

                // Points copied from the coarser level are skipped.
                if (!canUsePreviousCache || pointInt % 2 != 0 || pointIntHeight % 2 != 0)
                {
                    float yAdd = 0;
                    Color blendedColor = NoiseManager.instance.baseColor;

                    for (int b = 0; b < NoiseManager.instance.perfectCount; b++)
                    {
                        Vector2 range = NoiseManager.instance.perfectVariationProfiles[b].sampleRange;

                        // A low end above 100000 is replaced by GetSampledRange(20) and stored on
                        // the shared profile, so later points reuse it.
                        if (range.x > 100000)
                        {
                            NoiseManager.instance.perfectVariationProfiles[b].sampleRange = NoiseManager.instance.perfectVariationProfiles[b].GetSampledRange(20);
                            range = NoiseManager.instance.perfectVariationProfiles[b].sampleRange;
                        }

                        // The variation sample is mapped from its range onto -0.3..1. The lowest
                        // 23% or so of that range therefore gives no strength, and the profile
                        // adds nothing but its offset.
                        float strength = Utils.Remap(PerlinNoise.SampleFloat(NoiseManager.instance.perfectVariationProfiles[b], point.x * NoiseManager.instance.perfectVariationProfiles[b].altFrequency, point.z * NoiseManager.instance.perfectVariationProfiles[b].altFrequency), range.x, range.y, -.3f, 1f);

                        if(NoiseManager.instance.prints > 0)
                        {
                            UnityEngine.Debug.Log("Strength" + b + "; " + strength);
                            NoiseManager.instance.prints--;
                        }

                        if (strength > 0)
                        {
                            var (value, octaveArray) = PerlinNoise.SampleOctaves(NoiseManager.instance.perfectProfiles[b], point.x * NoiseManager.instance.perfectProfiles[b].altFrequency, point.z * NoiseManager.instance.perfectProfiles[b].altFrequency);

                            yAdd += value * Mathf.Clamp01(strength);

                            Vector2 subRange = NoiseManager.instance.perfectProfiles[b].sampleRange;

                            if(subRange.x > 100000)
                            {
                                NoiseManager.instance.perfectProfiles[b].sampleRange = NoiseManager.instance.perfectProfiles[b].GetSampledRange(20);
                                subRange = NoiseManager.instance.perfectProfiles[b].sampleRange;
                            }

                            Color subCol = NoiseManager.instance.perfectColors[b].SampleColor(point.x, point.z, Utils.Remap(value, subRange.x, subRange.y, 0, 1), octaveArray, NoiseManager.instance.perfectProfiles[b]);
                            // The color moves toward the profile's color by half the clamped
                            // strength, so strength 0.6 moves it 30%.
                            blendedColor = Color.Lerp(blendedColor, subCol, Mathf.Clamp01(strength) *.5f);
                        }

                        // Each profile's offset is added whatever its strength.
                        yAdd += NoiseManager.instance.perfectProfiles[b].altaltValueOffset;
                    }

                    // The blended height is scaled by a quarter before the projection surface and
                    // its offset are added.
                    points[i].y += yAdd * .25f + PerlinNoise.SampleFloat(surface, point.x * surface.altFrequency, point.z * surface.altFrequency) + surface.altaltValueOffset;

                    // Alpha starts at 0 and TransitionQuality raises it.
                    blendedColor.a = 0;
                    colors[i] = blendedColor;
                }

                // A build that is not instant gives up the frame once this chunk has worked over 1
                // ms and the frame's stopwatch passes the target budget. The budget is four times
                // larger in loadFast mode.
                if (stopwatch.Elapsed.TotalMilliseconds > 1 && !instant)
                {
                    if (UtilsManager.instance.stopwatch.Elapsed.TotalMilliseconds > NoiseManager.instance.targetFrameMillis * (NoiseManager.instance.generationMode == GenerationMode.loadFast ? 4f : 1))
                    {
                        yield return null;
                        stopwatch.Restart();
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < len; i++)
            {
                Vector3 point = points[i];
                int pointInt = i % edgePointCount;
                int pointIntHeight = i / edgePointCount;

                if (!canUsePreviousCache || pointInt % 2 != 0 || pointIntHeight % 2 != 0)
                {
                    var (value, octaveArray) = PerlinNoise.SampleOctaves(per, point.x * per.altFrequency, point.z * per.altFrequency);

                    // The height is the profile's octave value plus the projection surface plus
                    // NoiseManager.altOffset.
                    points[i].y += value + PerlinNoise.SampleFloat(surface, point.x * surface.altFrequency, point.z * surface.altFrequency) + NoiseManager.altOffset;

                    Vector2 range = per.sampleRange;

                    if (range.x > 100000)
                    {
                        per.sampleRange = per.GetSampledRange(20);
                        range = per.sampleRange;
                    }

                    // The color lookup takes the height remapped to 0..1 over the sampled range.
                    Color colR = col.SampleColor(point.x, point.z, Utils.Remap(value, range.x, range.y, 0, 1), octaveArray, per);
                    colR.a = 0;

                    colors[i] = colR;
                }

                if (stopwatch.Elapsed.TotalMilliseconds > 1 && !instant)
                {
                    if (UtilsManager.instance.stopwatch.Elapsed.TotalMilliseconds > NoiseManager.instance.targetFrameMillis * (NoiseManager.instance.generationMode == GenerationMode.loadFast ? 4f : 1))
                    {
                        yield return null;
                        stopwatch.Restart();
                    }
                }
            }
        }

        // Each grid cell gets two triangles, so 3 points per edge give 4 cells and 24 indices.
        int[] faces = new int[(edgePointCount - 1) * (edgePointCount - 1) * 6];


        int ind = 0;

        for (int h = 0; h<edgePointCount - 1; h++)
        {
            int hInt = edgePointCount * h;

            for (int w = 0; w < edgePointCount - 1; w++)
            {
                int ch = hInt + w;

                // The winding ch, ch+edge, ch+edge+1 is clockwise seen from above. Unity treats
                // that as the front face, so the surface faces up.
                faces[ind] = ch;
                faces[ind + 1] = ch + edgePointCount;
                faces[ind + 2] = ch + edgePointCount + 1;
                faces[ind + 3] = ch + edgePointCount + 1;
                faces[ind + 4] = ch + 1;
                faces[ind + 5] = ch;

                ind += 6;
            }
        }

        // Mesh calls need the main thread again.
        yield return Ninja.JumpToUnity;

        mesh.SetVertices(points);
        mesh.SetColors(colors);
        mesh.SetTriangles(faces, 0);
        mesh.RecalculateNormals();

        // These are kept so the next finer level can copy its points.
        previousLevel = points;
        previousColors = colors;

        targetMesh.SetMesh(mesh);
        targetMesh.enabled = true;

        if (!instant)
        {
            // This balances the increment made by whoever started a build that is not instant.
            NoiseManager.instance.asyncOperations--;
        }
    }

    public IEnumerator TransitionQuality(int prevQuality, int nextQuality)
    {
        // Waits until the target mesh has colors, which GenerateMesh sets at the end of a build.
        Mesh nextMesh = qualityLevels[nextQuality].mesh.meshFilter.mesh;

        while(nextMesh.colors.Length == 0)
        {
            yield return null;
        }

        float alpha = 0;

        transitioning = true;
        qualityLevels[nextQuality].mesh.gameObject.SetActive(true);

        Color[] colors = nextMesh.colors;

        while (alpha < 1)
        {
            // Alpha rises at 2 per unscaled second, so a fade takes 0.5 s. Squaring it eases the
            // fade in, so 0.5 shows as 0.25.
            alpha = Mathf.MoveTowards(alpha, 1, 2 * Time.unscaledDeltaTime);

            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].a = alpha * alpha;
            }

            nextMesh.SetColors(colors);

            yield return null;
        }

        // With no previous level (-1), only the fade-in runs.
        if (prevQuality >= 0)
        {
            Mesh prevMesh = qualityLevels[prevQuality].mesh.meshFilter.mesh;
            colors = prevMesh.colors;

            while (alpha > 0)
            {
                alpha = Mathf.MoveTowards(alpha, 0, 2 * Time.unscaledDeltaTime);

                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i].a = alpha * alpha;
                }

                prevMesh.SetColors(colors);

                yield return null;
            }

            qualityLevels[prevQuality].mesh.gameObject.SetActive(false);
        }

        transitioning = false;
    }

    public Vector2Int PositionToDepthComplexityIndex(Vector3 position)
    {
        return PositionToDepthComplexityIndex(position.x, position.z);
    }

    public Vector2Int PositionToDepthComplexityIndex(float x, float z)
    {
        // Indices are relative to the tile center, in cells of chunkSize divided by
        // depthComplexityQuality. With 4 and 64, a point 1 unit east of center gives x 16.
        return new Vector2Int(RoundToInt((x - position.x) * depthComplexityQuality / chunkSize), RoundToInt((z - position.z) * depthComplexityQuality / chunkSize));
    }

    public Vector3 DepthComplexityIndexToPosition(Vector2Int index)
    {
        // This is the inverse of the index conversion, at height 0.
        return new Vector3(position.x + index.x * chunkSize / depthComplexityQuality, 0, position.z + index.y * chunkSize / depthComplexityQuality);
    }

    /// <summary>
    /// Rounds half away from zero. For example 2.5 gives 3, where Mathf.RoundToInt gives 2, and
    /// -1.5 gives -2.
    /// </summary>
    public int RoundToInt(float x)
    {
        if (x < 0)
        {
            return (int)(x - 0.5);
        }
        return (int)(x + 0.5);
    }

    [ContextMenu("Debug")]
    public void Debug()
    {
        for (int i = 0; i < noise.octaves.Length; i++)
        {
            UnityEngine.Debug.Log("Coverage: " + noise.octaves[i].GetCoverage(400, 5) + " Frequency: " + noise.octaves[i].GetTrueFrequency(40, 40) + " Range: " + noise.octaves[i].GetRange());
        }
    }
}
