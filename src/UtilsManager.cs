using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scene references and per-run state shared by both scenes. It must run before the other
/// scripts: others read it in their Awake, and its Update restarts the frame stopwatch.
/// </summary>
public class UtilsManager : MonoBehaviour
{
    public EventSystem eventSystem;
    public Camera mainCamera;

    public DepthAsset depthAsset;
    /// <summary>
    /// Restored from the save by SaveManager.
    /// </summary>
    public int depth;
    /// <summary>
    /// When set, the next world keeps the current depth once.
    /// </summary>
    public bool blockDepth;

    /// <summary>
    /// A seeded run always uses the bot's data, whatever the depth.
    /// </summary>
    public DepthData depthData => SaveManager.saveSlot == -1 ? depthAsset.botData : depthAsset.GetData(depth);

    /// <summary>
    /// Restarted at the start of every frame; chunk generation reads it as its frame budget.
    /// </summary>
    public Stopwatch stopwatch = new Stopwatch();

    public Material skyboxMat;
    public Material overlaySkyboxMat;
    public Material environmentMat;
    public Material effectsMat;

    /// <summary>
    /// The menu has no lights, so mainLight stays null there.
    /// </summary>
    public Light mainLight;
    public Light fillLight;
    public Transform lightContainer;
    public Transform keyLight;

    public Animator shimmerAnimator;

    public static UtilsManager instance;

    void Awake()
    {
        instance = this;
        Utils.mainCamera = mainCamera;
    }

    /// <summary>
    /// Only the World scene has a NoiseManager. Processors compile once per constructor; later
    /// worlds reuse them.
    /// </summary>
    void Start()
    {
        if (NoiseManager.instance != null)
            depthAsset.CompileProcessors();
    }

    void Update()
    {
        stopwatch.Restart();
    }
}
