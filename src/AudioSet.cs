/*
 * Serializable group of alternative features, plus a strength that scales the volume of whichever
 * one plays.
 */
using UnityEngine;

[System.Serializable]
public class AudioSet
{
    public AudioFeature[] audioFeatures;

    public float strength = 1;
}
