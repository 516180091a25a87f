// Stand-in for the Unity engine: audio sources, clips, listener and mixer. No sound is played:
// a source with a clip counts as playing from Play until Stop (clips never end by themselves).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

        // Holds the exposed parameter's value; every name is taken as exposed.
        public bool SetFloat(string name, float value)
        {
            this.values[name] = value;
            return true;
        }

        // One group per path, named after it.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!this.groups.TryGetValue(subPath, out AudioMixerGroup group))
            {
                this.groups[subPath] = group = new AudioMixerGroup { name = subPath };
            }
            return new[] { group };
        }
    }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object { }

    public class AudioBehaviour : Behaviour { }

    public class AudioListener : AudioBehaviour { }

    public class AudioSource : AudioBehaviour
    {
        private bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => this.playing && this.clip != null;

        public void Play() { this.playing = true; }
        public void Stop() { this.playing = false; }

        // A one-shot does not touch the source's own clip or playing state.
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
