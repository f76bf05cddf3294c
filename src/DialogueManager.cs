using UnityEngine;
using TMPro;
using Febucci.UI;

// This large script is responsible for handling all of the dialogue.
// That involves showing how the text displays, progressing to the following text, having responses to dialogue, executing special commands through text, and having characters show emotions.

public class DialogueManager : MonoBehaviour
{
    // The starting dialogue is the set of dialogue intended for playing at the very beginning.
    public DialogueSet startingDialogue;
	public Dialogue currentDialogue;
	public TextMeshProUGUI textMesh;
	public TextAnimator textAnimator;
    public RectTransform textTransform;
    public TextAnimatorPlayer textPlayer;
    public AnimationController aiController;
    public AnimationController secondaryAiController;
    public GameObject mainAI;
    public GameObject secondaryAI;
    public Transform camera1;
    public Transform camera2;
    public Color color1, color2;
    private float timeSinceInteract = 1000f;
    public float timeBetweenInteractions = 0.3f;
    public int doubleThreshold = 6;
    public float target1 = -10f, target2 = -10f, targetRate = 6f;
    public bool forceDouble, usingDouble, forceFavColor, forceSky;
    public GameObject[] buttons;
    public TextMeshProUGUI[] buttonTexts;
    private Dialogue[] dialogueOptions;
    public Vector2 textCentre = Vector2.zero;
    public bool askingQuestion => currentDialogue != null && currentDialogue.type == DialogueType.options;
    public bool typing;
    public bool forceIntroFollowup;
    
    // This is the string that tracks what's run next.
    public string runningSequence = "";

    // These variables are used for some specific instances for executing multiple CommandSeries from one.
    int runningPosition = 0;
    bool runningAnd = false;
    
    // Important questions are largely useless now, but I keep the variable in case I want to change this later.
    System.Collections.Generic.List<Dialogue> importantQueue;

    public static DialogueManager instance;

    private void Awake() {
        instance = this;
        textAnimator.onEvent += OnEvent;
        textPlayer.onTextShowed.AddListener(FinishTyping);
        SetIdle();
        if (!NoiseManager.instance.instantWorld) {
            PlayDepthConversation(true);
        }
    }

    void Update()
    {
        // Debounces key presses so one press can't both skip typing and advance.
        if (PlayingConversation() && timeSinceInteract >= timeBetweenInteractions && Input.anyKeyDown) {
            ContinueConversation();
        }

        timeSinceInteract += Time.unscaledDeltaTime;

        if (usingDouble) {
            // Eases each speaker camera's z toward its target. Speakers move between -10 (away)
            // and 0 (talking).
            camera1.position = new Vector3(camera1.position.x, camera1.position.y, Mathf.Lerp(camera1.position.z, target1, Time.deltaTime * targetRate));
            camera2.position = new Vector3(camera2.position.x, camera2.position.y, Mathf.Lerp(camera2.position.z, target2, Time.deltaTime * targetRate));
        }
    }

    // These are the in-text events. This one is for on/off strings and other single commands.
    void OnEvent(string message) {
        Debug.Log("Event: " + message);
        if (message.Equals("skip")) {
            CompleteTyping();
        } else if (message.Equals("next")) {
            StartConversation(currentDialogue.next);
        } else if (message.Equals("load")) {
            NoiseManager.instance.StartLoading();
        } else if (message.StartsWith("favcolor:")) {
            // 9 is the length of "favcolor:"; the rest is stored as the colour.
            SaveManager.instance.currentState.favColor = message.Substring(9);
            SaveManager.instance.SaveProgress();
            Debug.Log("favColor! " + message.Substring(9));
        } else if (message.StartsWith("favo")) {
            SaveManager.instance.currentState.favColor = "orange";
            SaveManager.instance.SaveProgress();
            Debug.Log("favColor! orange");
        } else if (message.Equals("copy")) {
            GUIUtility.systemCopyBuffer = "aGV5byBib3Qh";
        } else if (message.StartsWith("eventt:")) {
            // 7 is the length of "eventt:" and "eventf:"; the rest is the parameter name.
            SaveManager.SetGlobalParameter(message.Substring(7), true);
            Debug.Log("Set true; " + message.Substring(7));
        } else if (message.StartsWith("eventf:")) {
            SaveManager.SetGlobalParameter(message.Substring(7), false);
        } else if (message.Equals("blockdepth")) {
            UtilsManager.instance.blockDepth = true;
        } else if (message.Equals("nextdepth")) {
            UtilsManager.instance.depth ++;
        } else if (message.Equals("quitmenu")) {
            SaveManager.instance.SaveProgress();
            Transition.instance.target = -1;
            Transition.instance.SetScene("Menu");
        } else if (message.Equals("support")) {
            SaveManager.instance.currentState.supportBit = true;
            SaveManager.instance.SaveProgress();
            InterfaceManager.instance.ShowIncredible();
        } else if (message.Equals("skies")) {
            SaveManager.instance.currentState.betterSkies = true;
            SaveManager.instance.SetParameter("Sky Detail", 1);
            SaveManager.instance.SaveProgress();
            forceSky = true;
        } else if (message.Equals("morefavcolor")) {
            SaveManager.instance.currentState.moreFavColor = true;
            SaveManager.instance.SaveProgress();
            forceFavColor = true;
        } else if (message.Equals("largejumps")) {
            SaveManager.instance.currentState.largeJumps = true;
            SaveManager.instance.SaveProgress();
        } else if (message.Equals("clearsequence")) {
            runningSequence = "";
        } else if (message.Equals("forceintro")) {
            forceIntroFollowup = true;
        } else if (message.StartsWith("fade")) {
            // int.Parse throws unless the rest after "fade" is an integer. For example "fade4"
            // gives 0.2 + 0.065 * 4 = 0.46.
            int value = int.Parse(message.Substring(4));
            Transition.instance.target = 0.2f + 0.065f * value;
        } else if (message.Equals("hideai")) {
            mainAI.SetActive(false);
            secondaryAI.SetActive(false);
        }
    }

    // These are the in-text events too. Runs a sequence of dialogue commands. Uses a marker in runningSequence to find what to run next, if there's anything at all.
    public void RunConversationSequence(string sequence) {
        // A sequence of two characters or fewer holds only its terminator, for example "." left
        // after "<intro>.", so the run is over and the depth's normal conversation starts.
        // forceStart avoids re-entering the forced intro.
        if (sequence.Length <= 2) {
            PlayDepthConversation(false, true); // No stuff was read, which probably means it's time to do the next bit of dialogue.
            runningSequence = "";
            importantQueue = null;
        } else if (sequence.StartsWith("<rating>")) { // Do a rating dialogue.
            switch (InterfaceManager.instance.lastRating)
                {
                    case 0:
                        StartConversation(UtilsManager.instance.depthData.badWorlds.PickDialogue());
                        break;

                    case 1:
                        StartConversation(UtilsManager.instance.depthData.mediumWorlds.PickDialogue());
                        break;

                    case 2:
                        StartConversation(UtilsManager.instance.depthData.goodWorlds.PickDialogue());
                        break;

                    case 3:
                        StartConversation(UtilsManager.instance.depthData.incredibleWorlds.PickDialogue());
                        break;
                } 

                // Strips the 8-character "<rating>" tag, so "<rating><comment>." leaves
                // "<comment>." to run when this dialogue ends.
                runningSequence = sequence.Substring(8,sequence.Length-8);
        } else if (sequence.StartsWith("<comment>")) { // Starts playing comment responses.
            // runningPosition persists between calls, so each call voices at most one comment.
            // runningSequence keeps "<comment>" until all three buttons are checked, so
            // EndConversation calls back here for the next one. A value of 1 means no complaint
            // and is skipped.
            while (runningPosition < 3 && InterfaceManager.instance.feedbackButtons[runningPosition].selectedValue == 1) { // Skip answers which are just fine.
                runningPosition++;
            }
            if (runningPosition < 3) { // Has anything to say, try and say something.
                int thisValue = InterfaceManager.instance.feedbackButtons[runningPosition].selectedValue;
                ParameterSet thisSet = InterfaceManager.instance.lastParameters[runningPosition];

                // 0 picks the "less" comments and any other value the "more" ones. The "And"
                // variants are used for every comment after the first.
                StartConversation(
                    (thisValue == 0 ?     
                    (runningAnd ? thisSet.lessCommentsAnd : thisSet.lessComments) : 
                    (runningAnd ? thisSet.moreCommentsAnd : thisSet.moreComments)).PickDialogue());

                runningAnd = true;
                runningPosition++;
            }
            // Only after all three positions are consumed is the 9-character "<comment>" tag
            // dropped and the counters reset for the next sequence.
            if (runningPosition >= 3) {
            runningSequence = sequence.Substring(9,sequence.Length-9);
            runningPosition = 0;
            runningAnd = false; // Okay, all done!
            }
        } else if (sequence.StartsWith("<important>")) { // Does the "importantQueues", a set of dialogue that indicates something important.
            // The queue is built once per sequence and then drained one dialogue per call. It is
            // set back to null wherever the sequence ends or fails, so a stale queue never carries
            // over.
            if (importantQueue == null) { // Should this queue not be created yet, generate it first.
                importantQueue = new System.Collections.Generic.List<Dialogue>();
                for (int i = 0; i < InterfaceManager.instance.lastParameters.Count; i++) {
                    // Bounded parameters always say something, high for a value of 1 or more and
                    // low otherwise. Unbounded ones speak only for Less (0) or More (2), so Same
                    // (1) adds nothing.
                    if (InterfaceManager.instance.lastParameters[i].lastBounded) {
                        if (InterfaceManager.instance.feedbackButtons[i].selectedValue >= 1) {
                            Dialogue pickOption = InterfaceManager.instance.lastParameters[i].boundedHigh.PickDialogue();
                            if (HasText(pickOption)) {
                                importantQueue.Add(pickOption);
                            }
                        } else {
                            Dialogue pickOption = InterfaceManager.instance.lastParameters[i].boundedLow.PickDialogue();
                            if (HasText(pickOption)) {
                                importantQueue.Add(pickOption);
                            }
                        }
                    } else {
                        if (InterfaceManager.instance.feedbackButtons[i].selectedValue <= 0) {
                            Dialogue pickOption = InterfaceManager.instance.lastParameters[i].importantLess.PickDialogue();
                            if (HasText(pickOption)) {
                                importantQueue.Add(pickOption);
                            }
                        } else if (InterfaceManager.instance.feedbackButtons[i].selectedValue >= 2) {
                            Dialogue pickOption = InterfaceManager.instance.lastParameters[i].importantMore.PickDialogue();
                            if (HasText(pickOption)) {
                                importantQueue.Add(pickOption);
                            }
                        }
                        }
                }
            }

            // Once the queue is empty, the 11-character "<important>" tag is stripped and the rest
            // runs at once instead of waiting for a dialogue end.
            if (importantQueue.Count == 0) { // Finished the queue, so it's time to move on to the next command.
                runningSequence = sequence.Substring(11,sequence.Length-11);
                RunConversationSequence(runningSequence);
            } else {
                // Takes from the front, so entries play in parameter order.
                StartConversation(importantQueue[0]);
                importantQueue.RemoveAt(0);
            }
        } else if (sequence.StartsWith("<intro>")) { // Does the intro, which has two variants. One has a followup dialogue, and the other just says something short and generic.
            bool hasFollowup = false;
            // A "*" in the sequence forces the intro with a followup.
            if (sequence.Contains("*")) {
                hasFollowup = true;
            } else if (sequence.Contains("<rating>")) {
                hasFollowup = true;
            } else if (sequence.Contains("<comment>")) {
                // Mirrors the "<comment>" step: any value other than 1 means there is a comment to
                // follow.
                for (int i = 0; i < InterfaceManager.instance.lastParameters.Count; i++) {
                    if (InterfaceManager.instance.feedbackButtons[i].selectedValue != 1) {
                        hasFollowup = true;
                        break;
                    }
                }
            } else if (sequence.Contains("<important>")) {
                // Mirrors the queue building in "<important>" but only asks HasNext, without
                // picking, so no "used" flags are set here.
                for (int i = 0; i < 3; i++) {
                    if (InterfaceManager.instance.lastParameters[i].lastBounded) {
                        if (InterfaceManager.instance.feedbackButtons[i].selectedValue >= 1) {
                            if (InterfaceManager.instance.lastParameters[i].boundedHigh.HasNext()) {
                                hasFollowup = true;
                                break;
                            }
                        }
                        else if (InterfaceManager.instance.lastParameters[i].boundedLow.HasNext()) {
                            hasFollowup = true;
                            break;
                        }
                    } else {
                        if (InterfaceManager.instance.feedbackButtons[i].selectedValue <= 0) {
                            if (InterfaceManager.instance.lastParameters[i].importantLess.HasNext()) {
                                hasFollowup = true;
                                break;
                            }
                        } else if (InterfaceManager.instance.feedbackButtons[i].selectedValue >= 2) {
                            if (InterfaceManager.instance.lastParameters[i].importantMore.HasNext()) {
                                hasFollowup = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Strips the 7-character "<intro>" tag before the intro is picked; the rest of the
            // sequence runs when the intro ends, or at once when the picked dialogue has no text.
            runningSequence = sequence.Substring(7,sequence.Length-7);
        
            Dialogue picked;

            // forceIntroFollowup is one-shot and is cleared when it is consumed.
            if (hasFollowup || forceIntroFollowup) {
                forceIntroFollowup = false;
                picked = UtilsManager.instance.depthData.introDialogue.PickDialogue();
            } else {
                picked = UtilsManager.instance.depthData.introNoFollowupDialogue.PickDialogue();
            }


            // If nothing has text, the rest of the sequence runs at once.
            if (HasText(picked)) {
                StartConversation(picked); // We got something, so use it!
            } else {
                RunConversationSequence(runningSequence);
            }
        } else {
            // Okay, this shouldn't be activated, because these WEREN'T supposed to be here
            // Just reset the queue in this case, just in case its mixed with something else.

            importantQueue = null;
            Debug.LogError("Dunno what happened with that dialogue command, but it's invalid. " + runningSequence + " Current sequence: " + sequence);
            PlayDepthConversation(false, true);
            runningSequence = "";
        }
    }

    bool HasText(Dialogue dialogue) {
        return dialogue != null && dialogue.text.Length > 0;
    }

    public void PlayDepthConversation(bool instant = false, bool forceStart = false) {
        if (!forceStart && UtilsManager.instance.depthData.forceIntro) {
            // The trailing "." gives the sequence a remainder of length 1, so after the intro ends
            // the check at the top starts the normal depth dialogue.
            RunConversationSequence("<intro>.");
        } else {
            StartConversation(UtilsManager.instance.depthData.startingDialogue, instant);
        }
        // A negative start means, with the default 0.3 threshold, input is ignored for 0.8 seconds
        // after the conversation opens.
        timeSinceInteract = -0.5f;
    }

    public void ContinueConversation() {
        if (currentDialogue.type == DialogueType.text) {
            if (typing) {
                SkipTyping();
            } else {
                StartConversation(currentDialogue.next);
            }
        }
    }

    // Multiple overloads for DialogueSets.
    public void StartConversation(DialogueSet set, bool instant = false) {
		StartConversation(set.PickDialogue(), instant);
	}

    public void StartConversation(ConditionalDialogueSet set, bool instant = false) {
        StartConversation(set.PickDialogue(), instant);
    }

	public void StartConversation(Dialogue d, bool instant = false) {
        if (d == null) {
            EndConversation();
            return;
        }

        if (d.type == DialogueType.junction) { // If its a junction, just pick one of the following dialogue at random and start that dialogue instead.
            StartConversation(d.junctionOptions.PickDialogue());
            return;
        }

        if (d.type == DialogueType.options) { // Generate the options for the choice dialogue.
            System.Collections.Generic.List<DialogueOption> pickedOptions = new System.Collections.Generic.List<DialogueOption>();
            for (int i = 0; i < d.dialogueOptions.Length && pickedOptions.Count < d.maxOptions; i++)
            {
                if (d.dialogueOptions[i].condition.Evaluate()) { // Only show dialogue options where their condition is met.
                    pickedOptions.Add(d.dialogueOptions[i]);
                    // Never collects more options than there are buttons, so the loop below can
                    // index buttons and buttonTexts.
                    if (pickedOptions.Count >= buttons.Length) {
                        break; // Can't show any more, sorry
                    }
                }
            }

            // Indices here match button indices, which SelectOption relies on.
            dialogueOptions = new Dialogue[pickedOptions.Count];
            for (int i = 0; i < pickedOptions.Count; i++)
            {
                dialogueOptions[i] = pickedOptions[i].dialogue;
                buttons[i].SetActive(true);
                buttonTexts[i].SetText(pickedOptions[i].optionName.Replace("<favColor>", SaveManager.instance.currentState.favColor)); 
                // Replacement stuff is pretty straightforward.
            }

            // Options dialogue shows no typed text. With currentDialogue set, askingQuestion
            // becomes true and ContinueConversation ignores key presses until a button is chosen.
            currentDialogue = d;
            timeSinceInteract = 0;
            return;
        }

        // Start the dialogue off at 0 visibility.
        textPlayer.hideAppearancesOnSkip = false;

        typing = true;
        currentDialogue = d;
        // Clears the old mesh first so the previous line doesn't flash before the new one starts.
        textMesh.text = "";
        textMesh.ForceMeshUpdate();
        // When the text player is inactive, nothing is shown, but the speaker and emote state
        // below is still updated.
        if (textPlayer.gameObject.activeInHierarchy) {
            string newText = d.text;

            // 12-hour clock with AM or PM, for example "03: 45 PM".
            newText = newText.Replace("<time>", System.DateTime.Now.ToString("hh: mm tt"));
            newText = newText.Replace("<seedCount>", SaveManager.GetGlobalInteger("seedCount").ToString());
            newText = newText.Replace("<favColor>", SaveManager.instance.currentState.favColor);

            textPlayer.ShowText(newText);
        }
        
        if (usingDouble) {
            if (d.speaker1) {
                textMesh.color = color1;
                target1 = 0;
                target2 = -10;
            } else {
                textMesh.color = color2;
                target1 = -10;
                target2 = 0;
            }

            if (d.secondAiEmote != EmotionState.none) {
                // The animation index is the emote's enum value minus one.
                secondaryAiController.PlayAnimation((int)d.secondAiEmote -1, instant);
            }
        } else if (SaveManager.instance.usingSeed) {
            textMesh.color = color2;
        }

        if (d.aiEmote != EmotionState.none) {
            aiController.PlayAnimation((int)d.aiEmote -1, instant);
        }

        timeSinceInteract = 0;
	}

    public void EndConversation() {
        if (usingDouble) {
            target1 = -10;
            target2 = -10;
        }

        // An empty runningSequence ends the conversation; otherwise the next sequence command
        // continues it.
        if (runningSequence.Length == 0) {
            currentDialogue = null;
            textPlayer.ShowText("");
        } else {
            RunConversationSequence(runningSequence);
        }
    }

    public void SelectOption(int i) {
        for (int j = 0; j < buttons.Length; j++)
        {
            buttons[j].SetActive(false);
        }

        // Buttons are hidden first, because StartConversation may open another options dialogue
        // and reactivate some of them.
        StartConversation(dialogueOptions[i]);
        UtilsManager.instance.eventSystem.SetSelectedGameObject(null);
    }

    public void SkipTyping() {
        // Unskippable lines ignore the key, and typing stays true until the text finishes.
        if (currentDialogue.skippable) {
            typing = false;
            timeSinceInteract = 0;
            textPlayer.SkipTypewriter();
        }
    }

    public void CompleteTyping() {
        typing = false;
        textPlayer.hideAppearancesOnSkip = true;
        textPlayer.SkipTypewriter();
    }

    public int GetDialogueLength() {
        if (currentDialogue == null) {
            return 0;
        }
        return currentDialogue.GetLength();
    }

    public bool PlayingConversation() {
        return currentDialogue != null;
    }

    public void FinishTyping() {
        typing = false;
    }

    // Play the idle animation of the AI. This just plays the idle, nothing important is lost.
    public void SetIdle() {
        textPlayer.ShowText("");
        if (SaveManager.instance.usingSeed) {
            aiController.PlayAnimation((int)EmotionState.botIdle - 1, false);
        } else if (forceDouble || (UtilsManager.instance.depth >= doubleThreshold && (SaveManager.GetGlobalParameter("botfound") || UtilsManager.instance.depth != doubleThreshold))) {
            usingDouble = true;
            // There shall be two AIs. 
            secondaryAI.SetActive(true);
            camera1.eulerAngles = new Vector3(0, 15, 0);
            camera2.eulerAngles = new Vector3(0, -15, 0);
            aiController.PlayAnimation((int)EmotionState.idle - 1, false);
            secondaryAiController.PlayAnimation((int)EmotionState.botIdle - 1, false);

            // Both cameras start at the -10 "away" position, so neither speaker is focused until a
            // line sets its target.
            camera1.position = new Vector3(camera1.position.x, camera1.position.y, -10);
            camera2.position = new Vector3(camera2.position.x, camera2.position.y, -10);
            target1 = -10f;
            target2 = -10f;
        } else {
            aiController.PlayAnimation((int)EmotionState.idle - 1, false);
        }
    }

    [ContextMenu("Play Test")]
    public void PlayTest() {
        StartConversation(startingDialogue);
    }
}

[System.Serializable]
public class DialogueSet {
    public DialogueSetMode mode;
    public Dialogue[] dialogueOptions;

    public Dialogue PickDialogue() {
        // Pick one of the Dialogue to start off with. 

        // Firstly, just check that this set actually is populated.
        if (dialogueOptions.Length == 0) {
            Debug.LogError("No dialogue options were provided!");
            return null;
        }

        // If there's just one option, just use it!
        if (dialogueOptions.Length == 1) {
            return dialogueOptions[0];
        }

        switch (mode)
        {
            // "Used" flags are saved parameters keyed by dialogue name, so options with the same
            // name share one flag.
            case DialogueSetMode.random: // If there's multiple options, don't use dialogue which has been used before within this set.
                for (int b = 0; b < 2; b++) {
                    System.Collections.Generic.List<Dialogue> potentialDialogue = new System.Collections.Generic.List<Dialogue>();
                    for (int i = 0; i < dialogueOptions.Length; i++)
                    {
                        if (!GetParameter(dialogueOptions[i].name)) {
                            potentialDialogue.Add(dialogueOptions[i]);
                        }
                    }

                    if (potentialDialogue.Count > 0) { // Success! This means there is at least one dialogue option to fit the criteria.
                        int pickedDialogue = Random.Range(0,potentialDialogue.Count);
                        // Marks the pick so it isn't repeated until every option in the set has
                        // been used.
                        SetParameter(potentialDialogue[pickedDialogue].name, true);
                        return potentialDialogue[pickedDialogue];
                    } else { // Rats, there isn't any left untaken. Reset ALL of the parameters and try again. This could hypothetically be opened for a little too long, so you must watch out for errors here.
                        for (int i = 0; i < dialogueOptions.Length; i++)
                        {
                            SetParameter(dialogueOptions[i].name, false);
                        }

                        // After the reset every option is unused again, and the set has at least
                        // two options here, so the retry succeeds on its first pass.
                        return PickDialogue(); // Pick dialogue recursion, terrifying!
                    }
                }
                
                Debug.LogError("Couldn't find a suitable dialogue option...");
                break;
            case DialogueSetMode.ordered: // Does this in order.
                // Returns the first option whose flag is unset and marks it; when all are set, the
                // flags are cleared and the pick starts over from the first option.
                for (int i = 0; i < dialogueOptions.Length; i++)
                {
                    if (!GetParameter(dialogueOptions[i].name)) {
                        SetParameter(dialogueOptions[i].name, true);
                        return dialogueOptions[i];
                    }
                }

                // Uh oh, we've been through all the dialogue. Reset the parameters, and start over!
                for (int i = 0; i < dialogueOptions.Length; i++)
                {
                    SetParameter(dialogueOptions[i].name, false);
                }

                return PickDialogue();
            default:
                break;
        }

        return null;
    }
	
    /// <summary>
    /// Seed runs use global parameters and normal runs use local ones, so "used" history is kept
    /// separately for each.
    /// </summary>
    private bool GetParameter(string name) {
        if (SaveManager.instance.usingSeed) {
            return SaveManager.GetGlobalParameter(name);
        } else {
            return SaveManager.GetLocalParameter(name);
        }
    }
	
    private void SetParameter(string name, bool active) {
        if (SaveManager.instance.usingSeed) {
            SaveManager.SetGlobalParameter(name, active);
        } else {
            SaveManager.SetLocalParameter(name, active);
        }
    }
}
