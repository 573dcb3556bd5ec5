/*
 * Every sound goes through one lazily created host component, which hands out AudioSources from a
 * stack of idle ones or makes new children of its object. One-shots record an unscaled end time in
 * oneShotEnds, and the host's Update releases each source whose time has passed. Release stops and
 * clears a source, deactivates its object and pushes it back for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Audio
{
    /// <summary>
    /// Plays sounds on pooled AudioSources kept under one persistent object. One-shot sources go
    /// back to the pool once their clip has played; sources from Spawn2DSource loop until
    /// DespawnSource.
    /// </summary>
    public static class AudioSystem
    {
        private static AudioSystemHost host;

        private static AudioSystemHost Host
        {
            get
            {
                // The engine's == treats a destroyed host as null, so a destroyed host is built
                // again on next use.
                if (host == null)
                {
                    GameObject hostObject = new GameObject(nameof(AudioSystem));
                    // Kept across scene loads, so pooled sources and pending releases survive a
                    // scene change.
                    Object.DontDestroyOnLoad(hostObject);
                    host = hostObject.AddComponent<AudioSystemHost>();
                }
                return host;
            }
        }

        /// <summary>
        /// A looping 2D source that keeps playing until it is handed to DespawnSource.
        /// </summary>
        public static AudioSource Spawn2DSource(AudioClip clip, float volume, AudioChannel channel, bool ignorePause = false)
        {
            // A spatial blend of 0 makes the source fully 2D, so its position has no effect.
            AudioSource source = Host.GetSource(channel, Vector3.zero, 0f);
            Setup(source, clip, volume, 1f, ignorePause);
            // Setup turns looping off, so it is set back on afterwards; no end time is recorded,
            // so only DespawnSource returns this source.
            source.loop = true;
            source.Play();
            return source;
        }

        public static void Spawn2DSourceOneShot(AudioClip clip, float volume, AudioChannel channel, bool ignorePause)
        {
            Spawn2DSourceOneShot(clip, volume, channel, 1f, ignorePause);
        }

        public static void Spawn2DSourceOneShot(AudioClip clip, float volume = 1f, AudioChannel channel = AudioChannel.Sfx, float pitch = 1f, bool ignorePause = false)
        {
            PlayOneShot(Host.GetSource(channel, Vector3.zero, 0f), clip, volume, pitch, ignorePause);
        }

        /// <summary>
        /// A fully spatial one-shot at a world position.
        /// </summary>
        public static void Spawn3DSourceOneShot(Vector3 position, AudioClip clip, float volume = 1f, AudioChannel channel = AudioChannel.Sfx)
        {
            PlayOneShot(Host.GetSource(channel, position, 1f), clip, volume, 1f, false);
        }

        public static void DespawnSource(AudioSource source)
        {
            // Every source comes from the host, so without one there is nothing to release, and
            // this check avoids creating a host only to release.
            if (source != null && host != null)
            {
                host.Release(source);
            }
        }

        private static void Setup(AudioSource source, AudioClip clip, float volume, float pitch, bool ignorePause)
        {
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.loop = false;
            source.ignoreListenerPause = ignorePause;
        }

        private static void PlayOneShot(AudioSource source, AudioClip clip, float volume, float pitch, bool ignorePause)
        {
            Setup(source, clip, volume, pitch, ignorePause);
            // Playback time scales inversely with pitch: a 2-second clip at pitch 2 lasts 1
            // second; the 0.01 floor keeps pitch 0 from dividing by zero, capping the time at 100
            // times the clip length.
            float length = clip != null ? clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)) : 0f;
            if (clip != null)
            {
                source.Play();
            }
            // A null clip still gets an end time of now, so its source goes back to the pool on
            // the next Update.
            Host.ReleaseAfter(source, length);
        }

        private class AudioSystemHost : MonoBehaviour
        {
            private readonly Stack<AudioSource> pool = new Stack<AudioSource>();
            private readonly Dictionary<AudioSource, float> oneShotEnds = new Dictionary<AudioSource, float>();

            public AudioSource GetSource(AudioChannel channel, Vector3 position, float spatialBlend)
            {
                AudioSource source = null;
                // Skips pooled entries whose source has been destroyed, since those compare equal
                // to null.
                while (source == null && pool.Count > 0)
                {
                    source = pool.Pop();
                }
                if (source == null)
                {
                    GameObject sourceObject = new GameObject("AudioSource");
                    sourceObject.transform.SetParent(transform);
                    source = sourceObject.AddComponent<AudioSource>();
                }
                source.gameObject.name = "AudioSource - " + channel;
                source.transform.position = position;
                source.spatialBlend = spatialBlend;
                source.gameObject.SetActive(true);
                return source;
            }

            public void ReleaseAfter(AudioSource source, float seconds)
            {
                // Overwrites any earlier end time for the same source; unscaled time keeps
                // releases on schedule while the time scale is changed or zero.
                oneShotEnds[source] = Time.unscaledTime + seconds;
            }

            public void Release(AudioSource source)
            {
                oneShotEnds.Remove(source);
                // Inactive sources are already in the pool, so a second release does not push them
                // twice.
                if (source == null || !source.gameObject.activeSelf)
                {
                    return;
                }
                source.Stop();
                source.clip = null;
                source.gameObject.SetActive(false);
                pool.Push(source);
            }

            private void Update()
            {
                if (oneShotEnds.Count == 0)
                {
                    return;
                }
                float now = Time.unscaledTime;
                // Ended sources are collected first and released after the loop, because Release
                // removes entries from the dictionary being enumerated.
                List<AudioSource> ended = null;
                foreach (KeyValuePair<AudioSource, float> pair in oneShotEnds)
                {
                    if (pair.Value <= now)
                    {
                        (ended ??= new List<AudioSource>()).Add(pair.Key);
                    }
                }
                if (ended != null)
                {
                    for (int i = 0; i < ended.Count; i++)
                    {
                        Release(ended[i]);
                    }
                }
            }
        }
    }
}
