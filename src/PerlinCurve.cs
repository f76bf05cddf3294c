/*
 * Serializable data for a noise-driven curve: a point whose two coordinates are noise profiles,
 * plus division values.
 */
using System;
using UnityEngine;

[Serializable]
public class PerlinCurve
{
    public PerlinCurvePoint curvePoints;
    public float[] divisions;

    private AnimationCurve curve;
    private float lastX = -1000000;
    private float lastY = -1000000;
}

[Serializable]
public class PerlinCurvePoint
{
    public PerlinProfile x;
    public PerlinProfile y;
}
