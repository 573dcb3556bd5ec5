// Stand-in for DOTween (DG.Tweening): sequences of tweens and callbacks on one timeline. Not the real package.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> tweens = new List<KeyValuePair<float, Tween>>();
        private readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
        // Start time of the last appended item, where Join puts the next one.
        private float lastAppendTime;
        private float lastAppliedTime = -1f;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void AddTween(float atTime, Tween tween)
        {
            DOTween.Remove(tween);
            tween.isSequenced = true;
            tween.isPlaying = true;
            float start = atTime + tween.delay;
            tweens.Add(new KeyValuePair<float, Tween>(start, tween));
            duration = System.Math.Max(duration, start + tween.FullDuration);
        }

        internal void AddCallback(float atTime, TweenCallback callback)
        {
            callbacks.Add(new KeyValuePair<float, TweenCallback>(atTime, callback));
            duration = System.Math.Max(duration, atTime);
        }

        internal float NextAppendTime()
        {
            lastAppendTime = duration;
            return duration;
        }

        internal float LastAppendTime
        {
            get { return lastAppendTime; }
        }

        internal void AppendInterval(float interval)
        {
            lastAppendTime = duration;
            duration += interval;
        }

        internal override void Apply(float loopTime, int completedLoops, bool forward, bool raiseCallbacks)
        {
            float time = EasedProgress(loopTime, completedLoops) * duration;
            // A new loop starts the callbacks again; a rewind (no callbacks) puts them back before the start.
            if (!raiseCallbacks)
            {
                lastAppliedTime = time <= 0f ? -1f : time;
            }
            else if (forward && time < lastAppliedTime)
            {
                lastAppliedTime = -1f;
            }
            foreach (KeyValuePair<float, Tween> item in tweens)
            {
                Tween tween = item.Value;
                float local = time - item.Key;
                if (local < 0f && !tween.startupDone)
                {
                    continue;
                }
                tween.isBackwards = !forward;
                tween.GotoPosition(local, raiseCallbacks);
            }
            if (forward && raiseCallbacks)
            {
                foreach (KeyValuePair<float, TweenCallback> item in callbacks)
                {
                    if (item.Key > lastAppliedTime && item.Key <= time)
                    {
                        item.Value?.Invoke();
                    }
                }
            }
            if (raiseCallbacks)
            {
                lastAppliedTime = time;
            }
        }
    }
}
