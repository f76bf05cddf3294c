/*
 * Chooses the next Dialogue from conditional options and marks each one it shows as a boolean save
 * parameter keyed by the dialogue's name, so that option is skipped until its mark is cleared.
 * Random mode draws uniformly among eligible options. Ordered mode takes the first eligible option
 * and otherwise draws from overflowOptions. Every read and write of a mark goes through
 * GetParameter and SetParameter.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ConditionalDialogueSet
{
    public DialogueSetMode mode;
    public ConditionDialogue[] dialogueOptions;
    public ConditionDialogue[] overflowOptions;

    public Dialogue PickDialogue()
    {
        switch (mode)
        {
            case DialogueSetMode.random:
                return PickRandomDialogue(dialogueOptions);
            case DialogueSetMode.ordered:
                // The earliest option whose condition holds wins if it is repeatable or not yet
                // marked, and a repeatable option is marked again each time it is picked.
                for (int i = 0; i < dialogueOptions.Length; i++)
                {
                    if (dialogueOptions[i].conditional.Evaluate())
                    {
                        if (dialogueOptions[i].repeatable || !GetParameter(dialogueOptions[i].dialogue.name))
                        {
                            SetParameter(dialogueOptions[i].dialogue.name, true);
                            return dialogueOptions[i].dialogue;
                        }
                    }
                }
                return PickRandomDialogue(overflowOptions);
        }
        return null;
    }

    /// <summary>
    /// Eligible means the condition holds and the name is unmarked; repeatable is not checked here.
    /// With no eligible option, every entry's mark is cleared and the draw is retried, up to twice.
    /// If all conditions are false, the marks are cleared twice and null comes back at depth 2.
    /// </summary>
    public Dialogue PickRandomDialogue(ConditionDialogue[] dialogueSet, int depth = 0)
    {
        List<ConditionDialogue> validDialogue = new List<ConditionDialogue>();
        for (int i = 0; i < dialogueSet.Length; i++)
        {
            if (dialogueSet[i].conditional.Evaluate() && !GetParameter(dialogueSet[i].dialogue.name))
            {
                validDialogue.Add(dialogueSet[i]);
            }
        }
        if (validDialogue.Count == 0 && depth < 2)
        {
            //looped more than once
            for (int i = 0; i < dialogueSet.Length; i++)
            {
                SetParameter(dialogueSet[i].dialogue.name, false);
            }
            return PickRandomDialogue(dialogueSet, depth + 1);
        }
        if (validDialogue.Count == 0)
        {
            //ran out of loops >:[
            return null;
        }
        // With int bounds the upper bound is excluded, so r is always a valid index.
        int r = Random.Range(0, validDialogue.Count);
        SetParameter(validDialogue[r].dialogue.name, true);
        return validDialogue[r].dialogue;
    }

    public bool HasNext()
    {
        if (dialogueOptions.Length == 0)
        {
            return false;
        }
        switch (mode)
        {
            case DialogueSetMode.random:
                for (int i = 0; i < dialogueOptions.Length; i++)
                {
                    if (dialogueOptions[i].conditional.Evaluate() && !GetParameter(dialogueOptions[i].dialogue.name))
                    {
                        return true;
                    }
                }
                return false;
            case DialogueSetMode.ordered:
                // The first unmarked option whose condition holds decides, and empty text counts
                // as nothing to show. If no option qualifies the result is true, which matches
                // PickDialogue's fallback to overflowOptions.
                for (int i = 0; i < dialogueOptions.Length; i++)
                {
                    if (dialogueOptions[i].conditional.Evaluate() && !GetParameter(dialogueOptions[i].dialogue.name))
                    {
                        return dialogueOptions[i].dialogue.text.Length > 0;
                    }
                }
                return true;
        }
        Debug.LogError("Is there some other dialogue mode?!");
        return false;
    }

    /// <summary>
    /// Marks are read from the global store when SaveManager uses a seed and from the local store
    /// otherwise; SetParameter makes the same choice.
    /// </summary>
    private bool GetParameter(string name)
    {
        if (SaveManager.instance.usingSeed)
        {
            return SaveManager.GetGlobalParameter(name);
        }
        else
        {
            return SaveManager.GetLocalParameter(name);
        }
    }

    private void SetParameter(string name, bool active)
    {
        if (SaveManager.instance.usingSeed)
        {
            SaveManager.SetGlobalParameter(name, active);
        }
        else
        {
            SaveManager.SetLocalParameter(name, active);
        }
    }
}
