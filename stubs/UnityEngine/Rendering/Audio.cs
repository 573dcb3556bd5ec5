// Stand-in for UnityEngine audio (AudioSource, AudioClip, UnityEngine.Audio mixer): holders that keep what is set on them and track play time; no sound is made. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // Length in seconds; blank clips are 0 s long.
        public float length { get; set; }
    }

    // Plays its clip for clip.length / |pitch| seconds of unscaled time (for ever when looping); isPlaying tells whether
    // that time is still running.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool ignoreListenerPause;
        public float spatialBlend;

        private bool m_Playing;
        private bool m_Paused;
        private float m_EndTime;
        private float m_PausedRemaining;

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused)
                {
                    return false;
                }
                if (!loop && Time.unscaledTime >= m_EndTime)
                {
                    m_Playing = false;
                }
                return m_Playing;
            }
        }

        private float ClipSeconds(AudioClip playedClip)
        {
            return playedClip != null ? playedClip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)) : 0f;
        }

        public void Play()
        {
            // Without a clip nothing plays.
            m_Playing = clip != null;
            m_Paused = false;
            m_EndTime = Time.unscaledTime + ClipSeconds(clip);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                m_Paused = true;
                m_PausedRemaining = m_EndTime - Time.unscaledTime;
            }
        }

        public void UnPause()
        {
            if (m_Paused)
            {
                m_Paused = false;
                m_EndTime = Time.unscaledTime + m_PausedRemaining;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    // Keeps the exposed parameters (e.g. channel volumes in dB) that are set on it.
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }
}
