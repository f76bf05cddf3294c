/*
 * Serializable configuration for one depth. It holds the dialogue sets for the start, the intro
 * and each world rating, plus the texts for designing, generating and ready. It also carries flags
 * for forcing the intro and for colour control, the constructors for terrain, colour and
 * triangles, and options for loading.
 */
using UnityEngine;

[System.Serializable]
public class DepthData
{
    public ConditionalDialogueSet startingDialogue;
    [TextArea(3, 100)]
    public string notes;

    public ConditionalDialogueSet introDialogue;
    public ConditionalDialogueSet introNoFollowupDialogue;

    public ConditionalDialogueSet badWorlds;
    public ConditionalDialogueSet mediumWorlds;
    public ConditionalDialogueSet goodWorlds;
    public ConditionalDialogueSet incredibleWorlds;

    public DialogueSet designText;
    public DialogueSet generatingText;
    public DialogueSet readyText;

    public bool forceIntro;
    public bool useColorControl;

    public PerlinConstructor perlinConstructor;
    public PerlinConstructor projectionSurfaceConstructor;
    public PerlinConstructor perfectVariationConstructor;
    public ColorConstructor colorConstructor;
    public TriangleConstructor triangleConstructor;

    public bool loadPerfect;
    public ConditionalDialogueSet loadTransitionText;
    /// <summary>
    /// Transition.TransitionIn reads this after its fade-in to decide whether loading starts
    /// automatically.
    /// </summary>
    public bool autoStartLoading = true;

    public string[] beginnings = new string[] {
        "<intro><comment>."
    };
}
