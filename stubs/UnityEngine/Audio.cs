// Stand-in for the Unity engine: AudioClip and AudioSource (timed playback, plus a record of what was played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f,
            };
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private double m_StartTime;
        [NonSerialized] private double m_OneShotEnd = double.NegativeInfinity;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        private float m_Volume = 1f;

        /// <summary>Kept within 0..1, as Unity does.</summary>
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }

        // stand-in: every clip handed to Play, PlayOneShot or PlayDelayed, in order.
        [field: NonSerialized] public List<AudioClip> Played { get; } = new List<AudioClip>();

        public bool isPlaying
        {
            get
            {
                // Playing is judged against game time, so it follows Engine ticks rather than the
                // audio clock Unity uses.
                double now = Time.s_Time;
                if (now < m_OneShotEnd) return true;
                if (!m_Playing || clip == null || now < m_StartTime) return false;
                return loop || now < m_StartTime + clip.length;
            }
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            Played.Add(clip);
            m_Playing = true;
            m_StartTime = Time.s_Time + delay;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored here; Unity scales the one-shot's loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            Played.Add(clip);
            double end = Time.s_Time + clip.length;
            if (end > m_OneShotEnd) m_OneShotEnd = end;
        }

        public void Stop()
        {
            m_Playing = false;
            m_OneShotEnd = double.NegativeInfinity;
        }
    }
}
