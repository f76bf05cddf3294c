/*
 * Serializable test of game state whose meaning depends on type, and which defaultTrue mostly
 * inverts. aiParameter checks a saved integer against the inclusive range min..max and can chain
 * to another Conditional through and. depth checks the current depth against the same range.
 * globalParameter compares a saved flag with requireActive. aiSkill reads one of four saved skill
 * flags.
 */
using UnityEngine;

[System.Serializable]
public class Conditional
{
    public ConditionType type;

    public string parameterName;
    public bool requireActive = true;

    public AISkill skill;

    public int min;
    public int max;
    public bool defaultTrue;

    public bool useAnd;
    public Conditional and;

    public bool Evaluate()
    {
        switch(type)
        {
            case ConditionType.none:
                return !defaultTrue;

            case ConditionType.aiParameter:
                // With no save manager present, this check passes whatever defaultTrue says.
                if(SaveManager.instance == null)
                    return true;
                
                if(!SaveManager.instance.currentState.aiParameters.ContainsKey(parameterName))
                {
                    Debug.LogWarning("Key not found; " + parameterName);
                    // A missing key logs a warning and yields defaultTrue instead of failing.
                    return defaultTrue;
                }

                int val = SaveManager.instance.currentState.aiParameters[parameterName];
                // The inverted branch is the exact negation of the normal one. Example: with min 2
                // and max 5, a value of 7 gives true when defaultTrue is set and false otherwise.
                // A chained condition flips along with it.
                if(defaultTrue)
                    return val < min || val > max || (useAnd && !and.Evaluate());
                else
                    return val >= min && val <= max && (!useAnd || and.Evaluate());

            case ConditionType.depth:
                if(defaultTrue)
                    return UtilsManager.instance.depth < min || UtilsManager.instance.depth > max;
                else
                    return UtilsManager.instance.depth >= min && UtilsManager.instance.depth <= max;

            case ConditionType.globalParameter:
                return SaveManager.GetGlobalParameter(parameterName) == requireActive;
            
            case ConditionType.aiSkill:
                // A skill other than the four listed leaves a false, so the result comes from
                // defaultTrue alone.
                bool a = false;
                switch(skill)
                {
                    case AISkill.support:
                        a = SaveManager.instance.currentState.supportBit;
                        break;
                    case AISkill.skies:
                        a = SaveManager.instance.currentState.betterSkies;
                        break;
                    case AISkill.favColor:
                        a = SaveManager.instance.currentState.moreFavColor;
                        break;
                    case AISkill.largerJumps:
                        a = SaveManager.instance.currentState.largeJumps;
                        break;
                }

                if(defaultTrue)
                    return !a;
                else
                    return a;
            
            default:
                return defaultTrue;
        }
    }
}
