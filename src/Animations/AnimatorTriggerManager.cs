using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Animations
{
    /// <summary>
    /// Starts the animators of a building after a wait, so buildings placed together do not move
    /// in step.
    /// </summary>
    public class AnimatorTriggerManager : MonoBehaviour
    {
        [SerializeField] private List<Animator> animators = new List<Animator>();

        private Coroutine startRoutine;

        /// <summary>
        /// Sets the bool parameterId on every animator after initialWait seconds; a new call
        /// replaces a start still waiting.
        /// </summary>
        public void StartAnimator(string parameterId, float initialWait)
        {
            if (startRoutine != null)
            {
                StopCoroutine(startRoutine);
            }
            startRoutine = StartCoroutine(StartAfter(parameterId, initialWait));
        }

        private IEnumerator StartAfter(string parameterId, float initialWait)
        {
            if (initialWait > 0f)
            {
                yield return new WaitForSeconds(initialWait);
            }
            startRoutine = null;
            if (animators.Count == 0)
            {
                animators.AddRange(GetComponentsInChildren<Animator>());
            }
            for (int i = 0; i < animators.Count; i++)
            {
                if (animators[i] != null)
                {
                    animators[i].SetBool(parameterId, true);
                }
            }
        }
    }
}
