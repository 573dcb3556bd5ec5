// Stand-in for DOTween (DG.Tweening): tweens and tweeners that run over frames of the player loop. Not the real package.
using System;
using DG.Tweening.Core.Easing;
using DG.Tweening.Core.Enums;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    // A timed animation. Time runs from 0 to duration per loop, after the delay; the tween moves on by Time.deltaTime each
    // frame (Time.unscaledDeltaTime after SetUpdate(true)) while it is playing.
    public abstract class Tween
    {
        public object target;
        public TweenCallback onComplete;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = DOTween.defaultEaseType;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal TimeSource timeSource = TimeSource.Scaled;
        internal bool isBackwards;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool isActive = true;
        internal bool startupDone;
        internal float elapsedDelay;
        // Time since the start of the first loop, 0 .. duration * loops.
        internal float position;

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        // Takes the start values; called when the tween first runs.
        internal virtual void Startup()
        {
        }

        // Sets the animated value for a time inside one loop (0..duration), with the number of loops already done.
        internal abstract void Apply(float loopTime, int completedLoops);

        internal bool TargetIsGone()
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        internal void Advance(float deltaTime)
        {
            if (!isActive || !isPlaying)
            {
                return;
            }
            // A tween whose target was destroyed is killed without its callbacks.
            if (TargetIsGone())
            {
                DOTween.KillTween(this, false);
                return;
            }
            if (!isBackwards && elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                {
                    return;
                }
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            GotoPosition(position + (isBackwards ? -deltaTime : deltaTime), true);
        }

        // Moves to a time, applies the value there and raises the update/complete callbacks.
        internal void GotoPosition(float newPosition, bool raiseCallbacks)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            float full = FullDuration;
            position = Mathf.Clamp(newPosition, 0f, full);
            int completedLoops;
            float loopTime;
            if (position >= full)
            {
                completedLoops = Math.Max(loops - 1, 0);
                loopTime = duration;
            }
            else
            {
                completedLoops = duration > 0f ? (int)Math.Floor(position / duration) : 0;
                loopTime = position - completedLoops * duration;
            }
            Apply(loopTime, completedLoops);
            if (!raiseCallbacks)
            {
                return;
            }
            if (position < full)
            {
                isComplete = false;
                if (isBackwards && position <= 0f)
                {
                    isPlaying = false;
                }
            }
            else if (!isComplete && !isBackwards)
            {
                isComplete = true;
                isPlaying = false;
                onComplete?.Invoke();
                if (autoKill)
                {
                    DOTween.KillTween(this, false);
                }
            }
        }

        // Eased 0..1 progress for a time inside one loop, turned round on the odd loops of a yoyo.
        internal float EasedProgress(float loopTime, int completedLoops)
        {
            float t = duration <= 0f ? 1f : Mathf.Clamp01(loopTime / duration);
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1)
            {
                t = 1f - t;
            }
            return EaseManager.Evaluate(ease, t);
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // Tweens one value of type T between a start value (read by the getter when the tween starts) and an end value.
    public class TweenerCore<T> : Tweener
    {
        public T startValue;
        public T endValue;
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        // Unclamped: lerp(a, b, t) = a + (b - a) * t.
        private readonly Func<T, T, float, T> lerp;

        internal TweenerCore(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float loopTime, int completedLoops)
        {
            float t = EasedProgress(loopTime, completedLoops);
            if (loopType == LoopType.Incremental && completedLoops > 0)
            {
                // Every loop goes on from where the last one ended.
                setter(lerp(startValue, endValue, completedLoops + t));
                return;
            }
            setter(lerp(startValue, endValue, t));
        }
    }
}
