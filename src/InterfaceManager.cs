/*
 * Runs the in-world pause menu: it opens and closes the menu with timed animation, switches tabs,
 * shows the current seed, and collects the feedback answers that become parameter changes before
 * the next level starts. Opening sets paused and stops time at once. Closing restores time only
 * when LateOpen calls SetOpenFinal 0.25 real seconds later, and the transitioning flag blocks the
 * Pause key in between. SetParameters labels the feedback buttons, and UpdateFeedbackButtons
 * unlocks the next-world button. NextLevel hands off to LateNext, which applies the answers,
 * saves, resets the loading bar and interface, and starts a new conversation. BeginTutorial is a
 * separate coroutine that steps through control prompts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Febucci.UI;

public class InterfaceManager : MonoBehaviour
{
    /// <summary>
    /// Parameter sets shown on the feedback buttons, matched to feedbackButtons by index; written
    /// by SetParameters and read again in LateNext.
    /// </summary>
    public List<ParameterSet> parameters = new List<ParameterSet>();
    public Animator animator;
    public Animator ratingAnimator;
    /// <summary>
    /// Alpha forced onto the back pane by SetWorldColor, replacing whatever alpha the incoming
    /// colour had.
    /// </summary>
    public float backPaneAlpha = 0.2f;
    public bool paused;
    /// <summary>
    /// Set by SetOpenInitial and cleared by SetOpenFinal or LateNext; while it is set, Update
    /// ignores the Pause key.
    /// </summary>
    public bool transitioning;
    /// <summary>
    /// Guards NextLevel so repeated presses start only one LateNext; LateNext clears it at its end.
    /// </summary>
    private bool goingNext;
    public int lastRating = -1;
    public List<ParameterSet> lastParameters = new List<ParameterSet>();
    public FeedbackButton[] feedbackButtons;
    public Button nextWorldButton;
    public GameObject normalRatingOBJ;
    public GameObject incredibleRatingOBJ;
    public Image backPane;
    public Image[] backColoredImages;
    /// <summary>
    /// Split into two halves of equal length: the first half is shown for every tab except the
    /// selected one, the second half only for the selected one.
    /// </summary>
    public GameObject[] tabs;
    public CanvasGroup[] tabContents;
    /// <summary>
    /// Canvas groups that ignore their parent groups only while tab 0 is showing and the menu is
    /// not animating.
    /// </summary>
    public CanvasGroup[] feedbackHiders;
    public int tab;
    public SeedDisplay[] seedDisplays;
    public Animator tutorialAnimator;
    public TextAnimator tutorialText;
    public bool shownTutorial;
    public TextMeshProUGUI[] ratingHeaders;
    public GameObject ratingContainer;
    public GameObject seedContainer;
    public GameObject[] saveTabs;
    public GameObject[] settingsTabs;
    public SeedField seedField;

    public static InterfaceManager instance; // Static instance of InterfaceManager for global access

    void Awake()
    {
        instance = this; // Assign instance
        // Applies the initial tab layout before the menu is ever opened.
        UpdateTabs();
        if (SaveManager.instance.currentState.supportBit)
        {
            ShowIncredible();
        }
    }

    void Update()
    {
        // Pause toggles the menu only when no open/close animation or scene load is under way.
        if (!transitioning && !Transition.instance.loading && Input.GetButtonDown("Pause"))
        {
            // Since && binds before ||, this toggles when neither Backspace nor R went down this
            // frame, or when no UI element is selected.
            if (!Input.GetKeyDown(KeyCode.Backspace) && !Input.GetKeyDown(KeyCode.R) || UtilsManager.instance.eventSystem.currentSelectedGameObject == null) SetOpenInitial(!paused);
        }
    }

    /// <summary>
    /// Clears every feedback answer and the seed field, and locks the next-world button until
    /// UpdateFeedbackButtons sees every answer again.
    /// </summary>
    public void ResetInterface()
    {
        for (int i = 0; i < feedbackButtons.Length; i++)
        {
            feedbackButtons[i].ResetButton();
        }
        seedField.field.text = "";
        nextWorldButton.interactable = false;
    }

    /// <summary>
    /// Opening pauses at once and resets to tab 0; closing leaves the game paused until LateOpen
    /// finishes.
    /// </summary>
    public void SetOpenInitial(bool open)
    {
        if (open)
        {
            paused = true;
            Time.timeScale = 0;
            SetTab(0);
        }

        // During the animation the feedback hiders follow the parent group's fade; LateOpen turns
        // ignoring back on for tab 0 afterwards.
        foreach (CanvasGroup c in feedbackHiders) c.ignoreParentGroups = false;

        // Every seed display is refreshed with the active seed on each open or close.
        foreach (SeedDisplay d in seedDisplays) d.SetText(NoiseManager.instance.activeSeed);

        transitioning = true;
        animator.SetBool("Paused", open);

        // Clears the UI selection so no button stays focused after the toggle.
        UtilsManager.instance.eventSystem.SetSelectedGameObject(null);

        StartCoroutine(LateOpen(open));
    }

    /// <summary>
    /// With no feedback buttons, allFilled stays true and the button is enabled.
    /// </summary>
    public void UpdateFeedbackButtons()
    {
        bool allFilled = true;
        for (int i = 0; i < feedbackButtons.Length; i++)
        {
            if (!feedbackButtons[i].used)
            {
                allFilled = false;
                break;
            }
        }
        nextWorldButton.interactable = allFilled;
    }

    /// <summary>
    /// Uses realtime waits because Time.timeScale is 0 while opening. After 0.25 s it finishes the
    /// open or close, and 0.3 s later it restores the tab-0 hider state for an opened menu.
    /// </summary>
    IEnumerator LateOpen(bool open)
    {
        yield return new WaitForSecondsRealtime(0.25f);

        SetOpenFinal(open);

        yield return new WaitForSecondsRealtime(0.3f);

        if (open)
        {
            foreach (CanvasGroup c in feedbackHiders) c.ignoreParentGroups = tab == 0;
        }
    }

    public void SetOpenFinal(bool open)
    {
        // Opening already paused, so only closing resumes time here.
        transitioning = false;
        if (!open) 
        { 
            paused = false;
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Sets the rated animation state, which SetWorldColor clears again, and keeps the value.
    /// </summary>
    public void RegisterRating(int value)
    {
        ratingAnimator.SetBool("Rated", true);

        lastRating = value;
    }

    /// <summary>
    /// Tints the back pane at backPaneAlpha and each coloured image with its own alpha, e.g. colour
    /// (1,0,0,1) on an image of alpha 0.5 gives (1,0,0,0.5).
    /// </summary>
    public void SetWorldColor(Color c)
    {
        c.a = backPaneAlpha;
        backPane.color = c;
        foreach (Image i in backColoredImages)
        {
            c.a = i.color.a;
            i.color = c;
        }

        // A new world colour also returns the rating animation to unrated.
        ratingAnimator.SetBool("Rated", false);
    }

    public void SetTab(int tab)
    {
        this.tab = tab;
        UpdateTabs();
    }

    public void UpdateTabs()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            // Example with 6 tabs and tab 1: indices 0 and 2 are active in the first half, and
            // index 4 (1 + 3) in the second.
            tabs[i].SetActive(i < tabs.Length / 2 ? i != tab : i == tab + tabs.Length/2);
            // A content group that is not selected is also made non-interactive and transparent to
            // clicks.
            if (i < tabContents.Length)
            {
                tabContents[i].alpha = i == tab ? 1f : 0f;
                tabContents[i].interactable = i == tab;
                tabContents[i].blocksRaycasts = i == tab;
            }
        }

        // Seeded runs never show the save tabs, whichever tab is selected.
        if (SaveManager.instance.usingSeed)
        {
            foreach (GameObject g in saveTabs) g.SetActive(false);
        }

        foreach (CanvasGroup c in feedbackHiders) c.ignoreParentGroups = tab == 0;
    }

    public void ShowIncredible()
    {
        normalRatingOBJ.SetActive(false);
        incredibleRatingOBJ.SetActive(true);
    }

    /// <summary>
    /// Labels each feedback button from the parameter at the same index, so parameters needs at
    /// least as many entries as there are buttons; a count other than 3 is only logged.
    /// </summary>
    public void SetParameters(List<ParameterSet> parameters)
    {
        this.parameters = parameters;
        if (parameters.Count != 3) Debug.Log("Incorrect number of parameters; received " + parameters.Count + " but needed 3.");
        for (int i = 0; i < feedbackButtons.Length; i++)
        {
            feedbackButtons[i].paramName.SetText(parameters[i].name);
            Debug.Log(parameters[i].name);
            // Glitchiness labels depend on its stored value: the outer answers read More when the
            // value is 0 and Less otherwise, and the middle answer reads Same.
            if (parameters[i].parameter == AIParameter.glitchiness)
            {
                for (int j = 0; j < feedbackButtons[i].paramAnswerNames.Length; j++)
                {
                    if (j == 0 || j == 2) feedbackButtons[i].paramAnswerNames[j].SetText(SaveManager.instance.currentState.GetParameter(parameters[i].name) == 0 ? "More" : "Less");
                    else feedbackButtons[i].paramAnswerNames[j].SetText("Same");
                }
            }
            else
            {
                for (int j = 0; j < feedbackButtons[i].paramAnswerNames.Length; j++)
                {
                    feedbackButtons[i].paramAnswerNames[j].SetText(parameters[i].answerNames[j]);
                }
            }
        }
    }

    /// <summary>
    /// Either consumes a pending blockDepth flag or advances depth by one, then starts the scene
    /// transition and LateNext.
    /// </summary>
    public void NextLevel()
    {
        if (!goingNext)
        {
            goingNext = true;

            if (UtilsManager.instance.blockDepth) UtilsManager.instance.blockDepth = false;
            else UtilsManager.instance.depth++;

            Transition.instance.SwitchToScene(true, "");
            StartCoroutine(LateNext());
        }
    }

    IEnumerator LateNext()
    {
        // Each selectedValue becomes a change of selectedValue - 1, so 0, 1 and 2 give -1, 0 and
        // +1; AddParameter's result is kept as lastBounded.
        for (int i = 0; i < parameters.Count; i++)
        {
            bool atBound;
            // Any non-middle glitchiness answer adds +1 when the stored value is 0 and -1
            // otherwise, matching the More/Less labels from SetParameters.
            if (parameters[i].parameter == AIParameter.glitchiness && feedbackButtons[i].selectedValue != 1)
            {
                atBound = SaveManager.instance.currentState.AddParameter(parameters[i].name, SaveManager.instance.currentState.GetParameter(parameters[i].name) == 0 ? 1 : -1);
            }
            else atBound = SaveManager.instance.currentState.AddParameter(parameters[i].name, feedbackButtons[i].selectedValue - 1);

            parameters[i].lastBounded = atBound;
        }

        // Stores the same list reference, not a copy.
        lastParameters = parameters;

        yield return new WaitForSecondsRealtime(1f);

        // Progress is saved here only when no seed was applied.
        if (string.IsNullOrEmpty(NoiseManager.appliedSeed))
            SaveManager.instance.SaveProgress();

        // Unpauses and closes the menu animation directly rather than through SetOpenFinal.
        Time.timeScale = 1;
        paused = false;
        transitioning = false;
        animator.SetBool("Paused", false);

        LoadingBar.instance.ResetLoadingBar();
        NoiseManager.instance.SwitchToLoading();
        // Hides every OpacityGroup under the AI controller before the dialogue goes idle.
        foreach (OpacityGroup o in DialogueManager.instance.aiController.GetComponentsInChildren<OpacityGroup>()) o.SetOpacity(0);
        DialogueManager.instance.SetIdle();

        yield return new WaitForSecondsRealtime(1f);

        ResetInterface();
        // NextLevel can run again only from this point.
        goingNext = false;

        if (UtilsManager.instance.depthData.autoStartLoading) NoiseManager.instance.StartLoading();
        // Random.Range with ints excludes the upper bound, so any index it returns is valid for a
        // non-empty beginnings array.
        DialogueManager.instance.RunConversationSequence(UtilsManager.instance.depthData.beginnings[UnityEngine.Random.Range(0, UtilsManager.instance.depthData.beginnings.Length)]);
    }

    /// <summary>
    /// Swaps the rating view for the seed view and hides the save tabs. Each settings tab i moves
    /// to the position of save tab i, so saveTabs needs at least as many entries.
    /// </summary>
    public void EnterSeedMode()
    {
        foreach (TextMeshProUGUI t in ratingHeaders) t.SetText("Seed");
        ratingContainer.SetActive(false);
        seedContainer.SetActive(true);
        foreach (GameObject g in saveTabs) g.SetActive(false);

        for (int i = 0; i < settingsTabs.Length; i++)
        {
            settingsTabs[i].transform.position = saveTabs[i].transform.position;
        }
    }

    public void SaveAndQuit()
    {
        SaveManager.instance.SaveProgress();
        Transition.instance.SetScene("Menu");
    }

    /// <summary>
    /// Respawns the player and then closes the menu.
    /// </summary>
    public void SaveMe()
    {
        NoiseManager.instance.RespawnPlayer();
        SetOpenInitial(false);
    }

    /// <summary>
    /// Shows prompts for moving, looking, running and opening the menu in turn. Pressing Pause
    /// during any wait loop except the last hides the prompt and ends the tutorial.
    /// </summary>
    public IEnumerator BeginTutorial()
    {
        shownTutorial = true;
        tutorialText.SyncText("<wave>Press W A S D to move", false);
        tutorialAnimator.SetBool("Visible", true);
        // The 0.8 s realtime wait lets the prompt appear before input is polled.
        yield return new WaitForSecondsRealtime(0.8f);
        while (Input.GetAxisRaw("Horizontal") == 0 && Input.GetAxisRaw("Vertical") == 0)
        {
            if (Input.GetButtonDown("Pause"))
            {
                tutorialAnimator.SetBool("Visible", false);
                yield break;
            }
            yield return null;
        }

        tutorialAnimator.SetBool("Visible", false);
        yield return new WaitForSecondsRealtime(0.3f);

        tutorialText.SyncText("<wave>Move the mouse to look around", false);
        tutorialAnimator.SetBool("Visible", true);
        yield return new WaitForSecondsRealtime(0.8f);

        // Looking counts once either camera axis moves more than 40 from its value when the prompt
        // appeared.
        float horiz = PlayerController.instance.pov.m_HorizontalAxis.Value;
        float vert = PlayerController.instance.pov.m_VerticalAxis.Value;
        while (Mathf.Abs(horiz - PlayerController.instance.pov.m_HorizontalAxis.Value) <= 40 && Mathf.Abs(vert - PlayerController.instance.pov.m_VerticalAxis.Value) <= 40)
        {
            if (Input.GetButtonDown("Pause"))
            {
                tutorialAnimator.SetBool("Visible", false);
                yield break;
            }
            yield return null;
        }

        tutorialAnimator.SetBool("Visible", false);
        // 15 s of unscaled time pass before the run prompt, counted even if timeScale changes.
        float time = 0;
        while (time < 15)
        {
            if (Input.GetButtonDown("Pause"))
            {
                tutorialAnimator.SetBool("Visible", false);
                yield break;
            }
            time += Time.unscaledDeltaTime;
            yield return null;
        }

        tutorialText.SyncText("<wave>Press Ctrl to run", false);
        tutorialAnimator.SetBool("Visible", true);
        yield return new WaitForSecondsRealtime(0.8f);
        // Ends on a Run press this frame or when the player is already running.
        while (!Input.GetButtonDown("Run") && !PlayerController.instance.isRunning)
        {
            if (Input.GetButtonDown("Pause"))
            {
                tutorialAnimator.SetBool("Visible", false);
                yield break;
            }
            yield return null;
        }

        tutorialAnimator.SetBool("Visible", false);
        time = 0;
        while (time < 25)
        {
            if (Input.GetButtonDown("Pause"))
            {
                tutorialAnimator.SetBool("Visible", false);
                yield break;
            }
            time += Time.unscaledDeltaTime;
            yield return null;
        }

        // Names the seed menu in seeded runs and the rating menu otherwise; only Pause ends this
        // wait.
        tutorialText.SyncText("<wave>Press Tab to open the " + (SaveManager.instance.usingSeed ? "seed" : "rating") + " menu", false);
        tutorialAnimator.SetBool("Visible", true);
        yield return new WaitForSecondsRealtime(0.8f);
        while (!Input.GetButtonDown("Pause"))
        {
            yield return null;
        }

        tutorialAnimator.SetBool("Visible", false);
    }
}
