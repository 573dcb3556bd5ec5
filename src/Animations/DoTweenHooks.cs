using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SelviNia.Animations
{
    /// <summary>
    /// Lets a panel play its content's tween animations backwards before the content is switched
    /// off. Waits on unscaled time, so closing works in a paused game.
    /// </summary>
    public class DoTweenHooks : MonoBehaviour
    {
        [SerializeField] private List<DOTweenAnimation> animations = new List<DOTweenAnimation>();

        private Action pendingCallback;
        private Coroutine waitRoutine;

        /// <summary>
        /// Plays the animations backwards and calls onDone once the longest one has ended.
        /// </summary>
        public void DeactivateAfterAnimation(Action onDone)
        {
            FinishCallbackImmediately();

            if (animations.Count == 0)
            {
                animations.AddRange(GetComponentsInChildren<DOTweenAnimation>());
            }

            float maxTime = 0f;
            for (int i = 0; i < animations.Count; i++)
            {
                if (animations[i] != null)
                {
                    maxTime = Mathf.Max(maxTime, animations[i].delay + animations[i].duration);
                    animations[i].DOPlayBackwards();
                }
            }

            pendingCallback = onDone;
            if (maxTime <= 0f || !isActiveAndEnabled)
            {
                FinishCallbackImmediately();
                return;
            }
            waitRoutine = StartCoroutine(WaitAndFinish(maxTime));
        }

        /// <summary>
        /// Calls the waiting callback now (once) and stops the wait.
        /// </summary>
        public void FinishCallbackImmediately()
        {
            if (waitRoutine != null)
            {
                StopCoroutine(waitRoutine);
                waitRoutine = null;
            }
            Action callback = pendingCallback;
            pendingCallback = null;
            callback?.Invoke();
        }

        private IEnumerator WaitAndFinish(float seconds)
        {
            for (float time = 0f; time < seconds; time += Time.unscaledDeltaTime)
            {
                yield return null;
            }
            waitRoutine = null;
            FinishCallbackImmediately();
        }
    }
}
