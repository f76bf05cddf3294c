/*
 * Drives the loading screen. A state machine in Update shows flavour text on entering each state,
 * turns world-generation completion into progress, and moves to the next scene once loading is
 * ready and no dialogue is playing. Progress is drawn both as an image fill and as a line tracing
 * a terrain-like profile that UpdatePoints builds from two noise sources. BeginLoading starts the
 * sequence and ResetLoadingBar returns it to disabled with an empty bar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoadingBar : MonoBehaviour
{
    /// <summary>
    /// Maps the sampled height range (max - min) to a height multiplier, before vertSize is
    /// applied.
    /// </summary>
    public AnimationCurve scaleByRange;
    public LineRenderer line;
    public Image fillImage;
    /// <summary>
    /// Line points built by UpdatePoints, quality entries long; UpdateProgress reads them by index.
    /// </summary>
    public Vector2[] positions;
    public int quality = 100;
    public float horizSize = 1, vertSize = 1;
    public float sampleDistance = 0.5f;
    public LoadState loadState;
    public LoadState lastLoadState;
    public TextMeshProUGUI textMesh;
    public Animator loadingAnimator;
    public int dialogueLength;
    private float loadSpeed;
    /// <summary>
    /// Completion fraction that counts as a full bar: with 0.7, completion 0.35 shows progress 0.5
    /// and completion 0.7 ends loading.
    /// </summary>
    public float targetProgress = 0.7f;
    [Range(0, 1)]
    public float progress;
    /// <summary>
    /// Last drawn progress; Update redraws only when progress differs from it.
    /// </summary>
    private float lastProgress;

    public static LoadingBar instance;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        UpdatePoints();
    }

    void Update()
    {
        if (loadState == LoadState.designing)
        {
            // Comparing with lastLoadState detects entry into a state, so the text is picked once
            // per entry and not every frame.
            if (lastLoadState != LoadState.designing)
            {
                textMesh.SetText(UtilsManager.instance.depthData.designText.PickDialogue().text);
            }
            lastLoadState = LoadState.designing;
        }
        if (loadState == LoadState.generating)
        {
            if (lastLoadState != LoadState.generating)
            {
                textMesh.SetText(UtilsManager.instance.depthData.generatingText.PickDialogue().text);
                // Rebuilds the profile from the noise as it stands when generation begins.
                UpdatePoints();
                dialogueLength = DialogueManager.instance.GetDialogueLength();
            }
            lastLoadState = LoadState.generating;

            float completion = NoiseManager.instance.GetLoadCompletion();
            progress = completion / targetProgress;
            // At the target, generation switches to slow mode. It then either transitions now or,
            // while dialogue is playing, sets Loading to 2 and leaves the ready check below to
            // transition when the dialogue ends.
            if (progress >= 1)
            {
                loadState = LoadState.ready;
                NoiseManager.instance.generationMode = GenerationMode.loadSlow;
                textMesh.SetText(UtilsManager.instance.depthData.readyText.PickDialogue().text);
                if (DialogueManager.instance.currentDialogue == null) TransitionToScene();
                else loadingAnimator.SetInteger("Loading", 2);
            }
        }

        if (loadState == LoadState.ready && DialogueManager.instance.currentDialogue == null) TransitionToScene();

        if (lastProgress != progress) UpdateProgress();
    }

    public void TransitionToScene()
    {
        // Leaving the ready state keeps Update from calling this again on later frames.
        loadState = LoadState.transitioning;
        Transition.instance.SwitchToScene(false, UtilsManager.instance.depthData.loadTransitionText.PickDialogue().text);
    }

    public void UpdateProgress()
    {
        progress = Mathf.Clamp01(progress);
        fillImage.fillAmount = progress;

        lastProgress = progress;

        // Zero progress clears the line entirely.
        if (progress == 0) { line.positionCount = 0; return; }

        // Keeps whole points up to the progress and interpolates a last partial point. With
        // quality 100 and progress 0.5 there are ceil(49.5) + 1 = 51 points: indices 0 to 49 are
        // copied, and point 50 lies halfway toward stored point 50, since (0.5 - 49/99) * 99 =
        // 0.5.
        Vector3[] pos = new Vector3[Mathf.CeilToInt((quality - 1) * progress) + 1];
        for (int i = 0; i< pos.Length; i++)
        {
            if (i < pos.Length - 1) pos[i] = new Vector3(positions[i].x, positions[i].y, 0);
            else pos[i] = Vector3.Lerp(pos[i - 1], new Vector3(positions[i].x, positions[i].y, 0), (progress - ((1f / (quality - 1) * (i - 1)))) * (quality - 1));
        }
        line.positionCount = pos.Length;
        line.SetPositions(pos);
    }

    [ContextMenu("Update Points")]
    public void UpdatePoints()
    {
        float[] wholeHeights = new float[quality];
        Vector2 startPos = new Vector2(0, 0);

        float min = 100000f, max = - 100000f;

        for (int i = 0; i < quality; i++)
        {
            Vector2 pos = startPos + Vector2.one * sampleDistance * i;
            wholeHeights[i] = PerlinNoise.SampleFloat(NoiseManager.instance.noise, pos.x, pos.y) + PerlinNoise.SampleFloat(NoiseManager.instance.projectionSurface, pos.x, pos.y);
            if (wholeHeights[i] < min) min = wholeHeights[i];
            if (wholeHeights[i] > max) max = wholeHeights[i];
        }

        float height = scaleByRange.Evaluate(max - min) * vertSize;

        Vector2[] finalPoints = new Vector2[quality];
        for (int i = 0; i < quality; i++)
        {
            finalPoints[i] = (Vector2)transform.position + Vector2.left * horizSize / 2 + Vector2.right * i / (quality - 1) * horizSize + Vector2.up * Utils.Remap(wholeHeights[i], min, max, -height / 2, height / 2);
        }

        positions = finalPoints;
    }

    /// <summary>
    /// Calls Update at once so the designing text is set in this same frame.
    /// </summary>
    public void BeginLoading()
    {
        loadingAnimator.SetInteger("Loading", 1);
        loadState = LoadState.designing;
        NoiseManager.instance.generationMode = GenerationMode.loadFast;
        Update();
    }

    /// <summary>
    /// Zero progress passed through UpdateProgress empties both the fill and the line.
    /// </summary>
    public void ResetLoadingBar()
    {
        loadState = LoadState.disabled;
        loadingAnimator.SetInteger("Loading", 0);
        progress = 0;
        UpdateProgress();
    }
}
