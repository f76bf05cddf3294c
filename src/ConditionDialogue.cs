/// <summary>
/// Pairs a dialogue with the condition that gates it and whether it may repeat.
/// </summary>
[System.Serializable]
public class ConditionDialogue
{
    public Dialogue dialogue;
    public Conditional conditional;
    public bool repeatable;
}
