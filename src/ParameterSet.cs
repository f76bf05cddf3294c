using UnityEngine;

/// <summary>
/// One AI parameter the player can judge, with the comments the AI makes about the answer. name is
/// also the key of the value in the save.
/// </summary>
[System.Serializable]
public class ParameterSet
{
    public string name;
    public AIParameter parameter;
    /// <summary>
    /// Labels of the less, same and more answers.
    /// </summary>
    public string[] answerNames = new string[] { "Less", "Same", "More" };
    /// <summary>
    /// Set when the last answer ran into a bound, so the AI says it can go no further.
    /// </summary>
    public bool lastBounded;

    public ConditionalDialogueSet lessComments;
    public ConditionalDialogueSet lessCommentsAnd;
    public ConditionalDialogueSet moreComments;
    public ConditionalDialogueSet moreCommentsAnd;

    public ConditionalDialogueSet boundedHigh;
    public ConditionalDialogueSet boundedLow;
    public ConditionalDialogueSet importantLess;
    public ConditionalDialogueSet importantMore;
}
