// Stand-in for the Unity engine's audio: sources and mixers keep their settings and play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Length in seconds; a blank clip lasts one second.</summary>
        public float length { get; internal set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float time;
        [System.NonSerialized] bool playing;

        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; }

        public void Stop()
        {
            playing = false;
            time = 0f;
        }

        public void PlayOneShot(AudioClip clip) { }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed parameters the game sets.</summary>
    public class AudioMixer : Object
    {
        [System.NonSerialized] Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }
}
