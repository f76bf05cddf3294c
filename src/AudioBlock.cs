/*
 * Serializable wrapper that holds an array of AudioSet entries.
 */
using UnityEngine;

[System.Serializable]
public class AudioBlock
{
    public AudioSet[] audioSets;
}
