using System.Collections;
using UnityEngine;

namespace SelviNia.Audio
{
    /// <summary>
    /// The ambient loop of a working building's animation. The building switches it with IsActive
    /// and fades it out through the stop calls.
    /// </summary>
    public class TriggerAmbientAnimationAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource audioSource;

        private Coroutine stopRoutine;

        public bool IsActive { get; set; }
        public bool IsStoping { get; set; }
        public bool IsPlaying => audioSource != null && audioSource.isPlaying;

        public void StopSFX()
        {
            if (stopRoutine != null)
            {
                StopCoroutine(stopRoutine);
                stopRoutine = null;
            }
            if (audioSource != null)
            {
                audioSource.Stop();
            }
            IsStoping = false;
        }

        public void StopSFXDelayed(float delay)
        {
            IsStoping = true;
            if (stopRoutine != null)
            {
                StopCoroutine(stopRoutine);
            }
            stopRoutine = StartCoroutine(StopAfter(delay));
        }

        private IEnumerator StopAfter(float delay)
        {
            yield return new WaitForSeconds(delay);
            stopRoutine = null;
            // Reactivated while waiting: the building wants the sound again.
            if (IsActive && !IsStoping)
            {
                yield break;
            }
            StopSFX();
        }
    }
}
