using UnityEngine;
using TMPro;

// This is the small little script that handles the feedback panel, by letting the player view each option's name and explanation.
// By allowing them to pick their answer, it also allows the AI take notice of the player's feedback more intelligently, and have a specific reaction to the player's feedback.

public class FeedbackButton : MonoBehaviour
{
    public int selectedValue = 1;
    public MouseOverTester[] mouseOvers;
    public Animator animator;
    public GameObject[] selectedIndicators;
    public TextMeshProUGUI paramName;
    public TextMeshProUGUI[] paramAnswerNames;
    public bool used;

    private void Awake() {
    }

    // Update is called once per frame
    void Update()
    {
        bool show = false;
        for (int i = 0; i < mouseOvers.Length; i++)
        {
            if (mouseOvers[i].mouseOver) {
                show = true;
                break;
            }
        }

        animator.SetBool("Show Text", show);
    }

    /// <summary>
    /// Only works while the interface is paused. value also indexes selectedIndicators, so 0 lights
    /// the first one.
    /// </summary>
    public void SetValue(int value) {
        if (InterfaceManager.instance.paused) {
            UtilsManager.instance.eventSystem.SetSelectedGameObject(null);
            selectedValue = value;
            for (int i = 0; i < selectedIndicators.Length; i++)
            {
                selectedIndicators[i].SetActive(i == value); // Update the selected indicators.
            }

            used = true;
            InterfaceManager.instance.UpdateFeedbackButtons();
        }
    }

    /// <summary>
    /// selectedValue is left unchanged; only the indicators and the used flag are cleared.
    /// </summary>
    public void ResetButton() {
        for (int i = 0; i < selectedIndicators.Length; i++)
        {
            selectedIndicators[i].SetActive(false); // Can't select anything now, so disable all the indicators!
        }
        
        used = false;
    }
}
