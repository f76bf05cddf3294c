/*
 * Evaluate returns the curve of the first CurveCondition, in array order, whose Conditional is
 * true. It falls back to the fallback curve when none match or the array is null. Each
 * CurveCondition pairs one curve with one condition.
 */
using UnityEngine;

[System.Serializable]
public class ConditionalAnimationCurve
{
    public CurveCondition[] curveConditions;
    public AnimationCurve fallback;
    public ConditionalAnimationCurve(CurveCondition[] curveConditions, AnimationCurve fallback)
    {
        this.curveConditions = curveConditions;
        this.fallback = fallback;
    }

    public float Evaluate(float position)
    {
        if(curveConditions != null)
            for(int i = 0; i < curveConditions.Length; i++)
                if(curveConditions[i].condition.Evaluate())
                    return curveConditions[i].curve.Evaluate(position);
        
        return fallback.Evaluate(position);
    }
}

[System.Serializable]
public class CurveCondition
{
    public AnimationCurve curve;
    public Conditional condition;
}
