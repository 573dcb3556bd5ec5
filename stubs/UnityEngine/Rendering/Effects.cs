// Stand-in for UnityEngine animation and effects (Animator, ParticleSystem, UnityEngine.VFX, UnityEngine.Video): holders that keep what is set on them; nothing is drawn. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    // Keeps its parameters (bools, triggers) as set; no animation clips run.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly HashSet<string> triggers = new HashSet<string>();

        public bool hasBoundPlayables
        {
            get { return isActiveAndEnabled; }
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            triggers.Remove(name);
        }
    }

    // Keeps whether it was played; nothing is emitted.
    public class ParticleSystem : Component
    {
        private bool m_Playing;

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play(bool withChildren = true)
        {
            m_Playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            m_Playing = false;
        }
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
    }

    // Keeps its clip; no video is decoded, so the end of a clip (loopPointReached) is never reached.
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public event EventHandler loopPointReached;
    }
}
