/*
 * Wraps an AudioSource whose volume glides toward targetVolume every frame. The glide uses
 * unscaled time, so it continues while timeScale is 0. SetVolume jumps straight to the new level,
 * while SetTargetVolume only moves the target; both multiply by volumeMod. PlayAudioSet plays one
 * randomly chosen feature of a set and sets volume and target together, so the sound starts
 * without a glide.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    public AudioSource source;
    public float volumeRate = 8;
    public float volumeRateMod = 1;
    public float volumeMod = 1;

    public float targetVolume;

    public float minPitch = 0.5f;
    public float maxPitch = 1;

    public bool rePitchOnAwake;

    void Awake()
    {
        if(rePitchOnAwake) RandomisePitch();
    }

    // Update is called once per frame
    void Update()
    {
        // Lerp with factor rate times dt closes part of the gap each frame. At rate 8 and 60 fps
        // that is about 13%. Factors above 1 clamp to the target.
        source.volume = Mathf.Lerp(source.volume, targetVolume, volumeRate * volumeRateMod * Time.unscaledDeltaTime);
    }

    public void SetVolume(float volume)
    {
        source.volume = volume * volumeMod;
        targetVolume = volume * volumeMod;
    }
    public void SetTargetVolume(float volume) {targetVolume = volume * volumeMod;}

    public void SetClip(AudioClip clip) {source.clip = clip;}
    public bool IsPlaying() {return source.isPlaying;}

    public void Play() {source.Play();}
    public void PlayRandomised() {RandomisePitch(); Play();}

    public void RandomisePitch() {source.pitch = Random.Range(minPitch, maxPitch);}

    public void PlayAudioSet(AudioSet set, float volumeMod, float pitchMod)
    {
        // The integer Random.Range excludes its maximum, so every index is in range. This requires
        // the set to hold at least one feature.
        AudioFeature feature = set.audioFeatures[Random.Range(0, set.audioFeatures.Length)];
        source.pitch = Random.Range(feature.minPitch, feature.maxPitch) * pitchMod;
        // The volumeMod parameter hides the field here, so this volume uses the caller's modifier
        // and not the component's own.
        source.volume = targetVolume = Random.Range(feature.minVolume, feature.maxVolume) * set.strength * volumeMod;
        source.clip = feature.clip;
        source.Play();
    }
}
