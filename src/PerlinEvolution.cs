/*
 * Per-depth settings for one generated value: the chance it becomes nested noise, the curve for
 * its fixed value, and the nested profile's scale modifier. The copy constructor duplicates
 * chancePerlin and valueCurve, while scaleMod keeps its field default.
 */
using System;
using UnityEngine;

[Serializable]
public class PerlinEvolution
{
    public EvolvingFloat chancePerlin = new EvolvingFloat(0.3f, 0, 1);
    public EvolvingCurve valueCurve;
    public EvolvingCurve scaleMod = new EvolvingCurve(new ConditionalAnimationCurve[] { Utils.GetDefaultConditionalCurve(CurveType.flatOne, 1, 1) }, Utils.GetDefaultConditionalCurve(CurveType.flatOne, 1, 1));

    public PerlinEvolution()
    { }

    public PerlinEvolution(PerlinEvolution clone)
    {
        chancePerlin = new EvolvingFloat(clone.chancePerlin);
        valueCurve = new EvolvingCurve(clone.valueCurve);
    }
}
