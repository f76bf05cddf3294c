// Stand-in for Unity audio (AudioClip, AudioSource, UnityEngine.Audio.AudioMixer): playback state and mixer values, no sound.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        // Host side: a placeholder clip is a name and a length in seconds.
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    // Plays on unscaled time: isPlaying stays true for the clip's length, run through at |pitch|, unless it loops.
    public class AudioSource : Behaviour
    {
        float vol = 1, pitchValue = 1, played, mark;
        bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get => vol; set => vol = Math.Clamp(value, 0f, 1f); }
        public float pitch { get => pitchValue; set { Advance(); pitchValue = value; } }

        public bool isPlaying
        {
            get
            {
                Advance();
                if (playing && !loop && (clip == null || played >= clip.length)) playing = false;
                return playing;
            }
        }

        public void Play()
        {
            playing = clip != null;
            played = 0;
            mark = Time.unscaledTime;
        }

        // Moves the play position on by the unscaled time since the last look.
        void Advance()
        {
            float now = Time.unscaledTime;
            if (playing) played += (now - mark) * Math.Abs(pitchValue);
            mark = now;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
