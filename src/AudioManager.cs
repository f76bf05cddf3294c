/*
 * Plays background music at random intervals, ambience and sound effects, and eases a mixer
 * lowpass and master volume toward levels chosen by the loading and pause state. Awake draws a
 * first delay from the musicTimeFrequency curve and starts a track. Update then counts in-world
 * time while no music plays and calls StartMusic when the delay runs out. StopMusic and a track
 * that ends on its own both reset the timer and draw a new delay. Sound effects go through
 * audioBlocks, indexed by SoundType, and each set in a block needs its own idle controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public AudioMixer mixer;

    /// <summary>
    /// The last few music sets played. StartMusic skips any clip found here and trims the list to
    /// three entries.
    /// </summary>
    [HideInInspector] public List<AudioClipSet> recentClips = new List<AudioClipSet>();

    public AudioController musicController;
    public AudioClipSet[] musicClips;

    public AudioController ambienceController;
    public AudioClipSet[] ambienceSets;

    public AudioController[] sfxControllers;

    /// <summary>
    /// Sampled at a uniform random point in 0..1 to give the seconds of silence before the next
    /// track.
    /// </summary>
    public AnimationCurve musicTimeFrequency;

    public float lowpass = 21000;
    public float volume = 1;

    public float gameLowpass;
    public float pauseLowpass;
    public float loadingLowpass;
    public float gameVolume = 1;
    public float pauseVolume = .8f;
    public float loadingVolume = .2f;

    public float lowpassRate = 6;
    public float volumeRate = 6;

    /// <summary>
    /// Maps a 0..1 slider fraction to the decibel value written to the mixer.
    /// </summary>
    public AnimationCurve volumeToDecibel;

    public AudioConstructor[] audioConstructors;
    public AudioBlock[] audioBlocks;

    public static AudioManager instance;

    /// <summary>
    /// Decibel levels from SetMusicVolume and SetSoundVolume, applied again to the mixer in Start.
    /// Ambience shares the sound level.
    /// </summary>
    float musicVol;
    float soundVol;

    float timeInWorld = 0;
    float timeTilMusic = 20;

    public bool playing = false;

    void Awake() 
    {
        timeTilMusic = musicTimeFrequency.Evaluate(Random.Range(0f, 1f));

        instance = this;

        // The track chosen in the menu counts as recent, so StartMusic won't pick the same clip
        // straight away.
        if (MenuManager.selectedMusic != null)
        {
            recentClips.Add(MenuManager.selectedMusic);
        }

        StartMusic();
    }

    void Start() 
    {
        mixer.SetFloat("Music Volume", musicVol);
        mixer.SetFloat("Sound Volume", soundVol);
        mixer.SetFloat("Ambient Volume", soundVol);
    }

    void Update() 
    {
        // Loading outranks pausing when the target is chosen. Unscaled time keeps the easing
        // running while the game is paused. With lowpassRate 6 at 60 fps, each frame closes about
        // 10% of the remaining gap.
        lowpass = Mathf.Lerp(lowpass, Transition.instance.loading ? loadingLowpass : (InterfaceManager.instance.paused ? pauseLowpass : gameLowpass), lowpassRate * Time.unscaledDeltaTime);
        mixer.SetFloat("Lowpass", lowpass);

        volume = Mathf.Lerp(volume, Transition.instance.loading ? loadingVolume : (InterfaceManager.instance.paused ? pauseVolume : gameVolume), volumeRate * Time.unscaledDeltaTime);

        mixer.SetFloat("Volume", volume);

        // The countdown uses scaled time and runs only between tracks, outside loading.
        if (!Transition.instance.loading && !playing)
        {
            timeInWorld += Time.deltaTime;

            if (timeInWorld >= timeTilMusic)
            {
                StartMusic();
            }
        }
        else
        {
            timeInWorld = 0;

            // A track that ended on its own outside loading returns to the waiting state with a
            // fresh random delay.
            if(!musicController.IsPlaying() && !Transition.instance.loading)
            {
                playing = false;
                timeTilMusic = musicTimeFrequency.Evaluate(Random.Range(0f, 1f));

                musicController.SetTargetVolume(0);
            }
            else if(!musicController.IsPlaying())
            { 
                // During loading, a stopped track is restarted silently at volume 0.
                musicController.source.volume = 0;
                musicController.Play();
            }
        }

        ambienceController.targetVolume = (Transition.instance.loading) ? 0 : 1;
    }

    public void StopMusic()
    {
        timeInWorld = 0;

        // Only an active track draws a new delay and fades out. Doubling volumeRateMod makes this
        // fade quicker than the track's own rate.
        if (playing)
        {
            timeTilMusic = musicTimeFrequency.Evaluate(Random.Range(0f, 1f));
            musicController.SetTargetVolume(0);
            musicController.volumeRateMod *= 2;
        }

        playing = false;
    }

    public void StartMusic()
    {
        playing = true;

        AudioClipSet set = null;

        // Random picks repeat until one's clip is not among recentClips. Clips are compared by
        // reference.
        while(set == null)
        {
            AudioClipSet examineSet = musicClips[Random.Range(0, musicClips.Length)];

            bool has = false;

            for (int i = 0; i < recentClips.Count; i++)
            {
                if(examineSet.clip == recentClips[i].clip)
                {
                    has = true;
                    break;
                }
            }

            if(!has)
            {
                set = examineSet;
            } 
        }

        musicController.SetClip(set.clip);

        recentClips.Add(set);

        musicController.SetVolume(0);
        musicController.SetTargetVolume(set.volume);
        musicController.volumeRateMod = set.volumeRateMod;
        musicController.Play();

        // Trimming after adding keeps the three newest sets: A, B, C plus D leaves B, C, D.
        if (recentClips.Count > 3)
        {
            recentClips.RemoveAt(0);
        }
    }

    public void GenerateAmbience()
    {
        // Ambience ignores recentClips, so a set may repeat.
        AudioClipSet set = ambienceSets[Random.Range(0, ambienceSets.Length)];

        ambienceController.SetClip(set.clip);
        ambienceController.SetVolume(0);
        ambienceController.SetTargetVolume(set.volume);
        ambienceController.RandomisePitch();
        ambienceController.Play();
    }

    public void SetMusicVolume(float volume)
    {
        // The argument is a percentage, so 50 becomes 0.5 before the curve lookup.
        musicVol = volumeToDecibel.Evaluate(volume / 100);
        mixer.SetFloat("Music Volume", musicVol);
    }

    public void SetSoundVolume(float volume)
    {
        soundVol = volumeToDecibel.Evaluate(volume / 100);
        mixer.SetFloat("Sound Volume", soundVol);
        mixer.SetFloat("Ambient Volume", soundVol);
    }

    public void PlayAudioBlock(AudioBlock block, float volumeMod, float pitchMod)
    {
        // If every controller is busy, that set is skipped, so a block plays at most as many sets
        // as there are idle controllers.
        for (int i = 0; i < block.audioSets.Length; i++)
        {
            for (int c = 0; c < sfxControllers.Length; c++)
            {
                // Each set in the block plays on the first idle controller.
                if (!sfxControllers[c].IsPlaying())
                {
                    sfxControllers[c].PlayAudioSet(block.audioSets[i], volumeMod, pitchMod);
                    break;
                }
            }
        }
    }

    public void PlaySound(SoundType sound)
    {
        int ind = (int)sound;

        // The enum value is the array index. Values past the end play nothing.
        if (ind < audioBlocks.Length)
        {
            PlayAudioBlock(audioBlocks[ind], 1, 1);
        }
    }

    public void PlaySound(SoundType sound, float volumeMod, float pitchMod = 1)
    {
        int ind = (int)sound;

        if (ind < audioBlocks.Length)
        {
            PlayAudioBlock(audioBlocks[ind], volumeMod, pitchMod);
        }
    }

    public void GenerateSounds()
    {
        // One block is built per constructor in the same order, so the order of audioConstructors
        // decides which block each SoundType value plays.
        audioBlocks = new AudioBlock[audioConstructors.Length];

        for (int i = 0; i < audioConstructors.Length; i++)
        {
            audioBlocks[i] = audioConstructors[i].GetAudioBlock();
        }
    }
}

[System.Serializable]
public class AudioClipSet
{
    public AudioClip clip;
    /// <summary>
    /// This is the target level of the fade-in. volumeRateMod is copied onto the controller's fade
    /// rate.
    /// </summary>
    public float volume = 1;
    public float volumeRateMod = 1;
}
