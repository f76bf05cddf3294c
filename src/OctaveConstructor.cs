/*
 * Serialisable settings for generating one noise octave, most held as EvolvingFloat, EvolvingCurve
 * or PerlinEvolution values, plus a reference to a CurveConstructor.
 */
using System;
using UnityEngine;

[Serializable]
public class OctaveConstructor
{
    public bool active = true;
    public string name;
    public int duplicateCount = 1;
    public EvolvingFloat weighting = new EvolvingFloat(1f, 0, 0);
    public ConditionalAnimationCurve blendModeFrequency;
    public ConditionalAnimationCurve parodyFrequency;
    public ConditionalAnimationCurve parodySampleOffsetMod;
    /// <summary>
    /// A single curve, so EvolvingCurve.SampleCurve returns that curve's value whatever evolve is.
    /// </summary>
    public EvolvingCurve usePreviousRangFrequency = new EvolvingCurve(new ConditionalAnimationCurve[]
    {Utils.GetDefaultConditionalCurve(CurveType.flatZero, 1f, 1)}, Utils.GetDefaultConditionalCurve(CurveType.linearUp, 1f, 1));
    public EvolvingCurve octaveTypeFrequency;
    public PerlinEvolution scale;
    public PerlinEvolution frequency;
    public PerlinEvolution valueOffset;
    public PerlinEvolution sampleOffX;
    public PerlinEvolution sampleOffY;
    public PerlinEvolution strength;
    public EvolvingFloat useTransformation = new EvolvingFloat(1f, 0, 1);
    public EvolvingFloat modifyCoverageChance;
    public EvolvingCurve targetCoverage;
    public ConditionalAnimationCurve coverageFrequencyReduction;
    public CurveConstructor curveConstructor;

    public OctaveConstructor()
    {
        
    }

    /// <summary>
    /// Evolving and PerlinEvolution fields are rebuilt through their copy constructors, while
    /// blendModeFrequency and curveConstructor are assigned directly. active, duplicateCount, the
    /// parody curves and the coverage fields are not copied and keep their initial values.
    /// </summary>
    public OctaveConstructor(OctaveConstructor clone)
    {
        name = clone.name;
        weighting = new EvolvingFloat(clone.weighting);
        blendModeFrequency = clone.blendModeFrequency;
        usePreviousRangFrequency = new EvolvingCurve(clone.usePreviousRangFrequency);
        octaveTypeFrequency = new EvolvingCurve(clone.octaveTypeFrequency);
        scale = new PerlinEvolution(clone.scale);
        frequency = new PerlinEvolution(clone.frequency);
        valueOffset = new PerlinEvolution(clone.valueOffset);
        sampleOffX = new PerlinEvolution(clone.sampleOffX);
        sampleOffY = new PerlinEvolution(clone.sampleOffY);
        strength = new PerlinEvolution(clone.strength);
        useTransformation = new EvolvingFloat(clone.useTransformation);
        curveConstructor = clone.curveConstructor;
    }
}
