// Stand-in for UnityEngine's AudioClip and AudioSource and UnityEngine.Audio's AudioMixer/AudioMixerGroup.
// No sound is produced: a source "plays" in game time (Time.time) for its clip's length, or until Stop when looping.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f, spatialBlend;
        [SerializeField] float m_Volume = 1f;
        /// <summary>Kept within 0..1, as Unity does.</summary>
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop, mute, playOnAwake = true;
        public int priority = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        private bool m_Playing;
        private float m_Start;

        private float Elapsed => Time.time - m_Start;

        /// <summary>True from Play until the clip's length has passed (looping: until Stop); false while disabled.</summary>
        public bool isPlaying => m_Playing && clip != null && isActiveAndEnabled && (loop || Elapsed < clip.length);

        /// <summary>Playback position in seconds; wraps when looping; 0 when not playing.</summary>
        public float time
        {
            get => !isPlaying || clip.length <= 0f ? 0f : loop ? Elapsed % clip.length : Elapsed;
            set => m_Start = Time.time - value;
        }

        public void Play() { m_Playing = clip != null; m_Start = Time.time; }
        public void Stop() => m_Playing = false;

        private void OnEnable() { if (playOnAwake) Play(); }
        private void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
