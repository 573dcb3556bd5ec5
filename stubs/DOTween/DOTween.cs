// Stand-in for DOTween (DG.Tweening): the tween manager (moved on by the player loop) and the setting/control/shortcut methods src calls. Not the real package.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using UnityEngine;

namespace DG.Tweening.Core.Enums
{
    // Which clock moves a tween on: Time.deltaTime (paused by Time.timeScale) or Time.unscaledDeltaTime.
    public enum TimeSource
    {
        Scaled,
        Unscaled
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;

        private static readonly List<Tween> activeTweens = new List<Tween>();

        // Tweens move on once a frame, after the Update calls of the player loop; a reset of the engine drops them all.
        static DOTween()
        {
            EngineLoop.PostUpdate += Step;
            EngineLoop.OnReset += activeTweens.Clear;
        }

        private static void Step()
        {
            foreach (Tween tween in activeTweens.ToArray())
            {
                if (!tween.isActive)
                {
                    continue;
                }
                // As the package does, an exception in a tween's callback is logged and the other tweens go on.
                try
                {
                    tween.Advance(tween.timeSource == TimeSource.Unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            activeTweens.Add(tween);
            return tween;
        }

        internal static void KillTween(Tween tween, bool complete)
        {
            if (!tween.isActive)
            {
                return;
            }
            if (complete && !tween.isComplete && tween.loops >= 0)
            {
                tween.isBackwards = false;
                tween.GotoPosition(tween.FullDuration, true);
                if (!tween.isActive)
                {
                    return;
                }
            }
            tween.isActive = false;
            tween.isPlaying = false;
            activeTweens.Remove(tween);
        }

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new TweenerCore<Vector3>(() => getter(), v => setter(v), endValue, duration, LerpVector3));
        }

        internal static Vector3 LerpVector3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // loops -1 repeats for ever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        // true: the tween runs on unscaled time, so it goes on while Time.timeScale is 0.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.timeSource = isIndependentUpdate ? TimeSource.Unscaled : TimeSource.Scaled;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    // Control methods; like the package, they do nothing on a null or killed tween.
    public static class TweenExtensions
    {
        public static void Play(this Tween t)
        {
            if (t != null && t.isActive)
            {
                t.isPlaying = true;
            }
        }

        public static void Pause(this Tween t)
        {
            if (t != null && t.isActive)
            {
                t.isPlaying = false;
            }
        }

        public static void PlayBackwards(this Tween t)
        {
            if (t != null && t.isActive)
            {
                t.isBackwards = true;
                t.isPlaying = true;
            }
        }

        // Back to the start (start values set again), then playing forward from there, delay included.
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t != null && t.isActive)
            {
                t.Rewind(includeDelay);
                t.isPlaying = true;
            }
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t != null && t.isActive)
            {
                t.isBackwards = false;
                t.isComplete = false;
                t.isPlaying = false;
                if (includeDelay)
                {
                    t.elapsedDelay = 0f;
                }
                if (t.startupDone)
                {
                    t.GotoPosition(0f, false);
                }
                t.position = 0f;
            }
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                DOTween.KillTween(t, complete);
            }
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.isActive;
        }
    }

    // DO... methods on engine types: each tweens one property of the target.
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector3> tween = DOTween.To(() => target.position, v => target.position = v, endValue, duration);
            tween.target = target;
            return tween;
        }
    }
}
