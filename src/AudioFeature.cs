/*
 * Serializable clip together with the pitch and volume ranges that PlayAudioSet samples.
 */
using UnityEngine;

[System.Serializable]
public class AudioFeature
{
    public AudioClip clip;

    public float minPitch = 0.5f;
    public float maxPitch = 1;
    public float minVolume = 0.5f;
    public float maxVolume = 1;
}
