/*
 * A dialogue node holding a line's text, speaker flag and emotes. It links onward through next and
 * also carries a conditional junction set and player options.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Dialogue", menuName = "Dialogue")]
public class Dialogue : ScriptableObject
{
    public DialogueType type;
    [TextArea(3, 50)]
    public string text;
    public bool speaker1 = true;
    public bool skippable = true;
    public EmotionState aiEmote;
    public EmotionState secondAiEmote;

    public Dialogue next;

    public ConditionalDialogueSet junctionOptions;

    public DialogueOption[] dialogueOptions;

    public int maxOptions = 9;

    /// <summary>
    /// Counts the nodes along the next chain, including this one, so a chain A→B→C gives 3.
    /// </summary>
    public int GetLength()
    {
        int i = 1;
        for (Dialogue d = this; d.next != null; d = d.next)
        {
            i++;
        }
        return i;
    }
}

[System.Serializable]
public class DialogueOption
{
    public Dialogue dialogue;
    public Conditional condition;

    //Let the option just override making a name from the dialogue
    public string optionName;
}
