/*
 * Fades a grid shader value on a set of shared materials between 0 and gridStrength when the
 * overlay is enabled or disabled. A coroutine runs the fade, and the IsUpdating flag handles a
 * toggle that arrives mid-fade.
 */
using System.Collections;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class GridOverlay : MapOverlay
    {
        [SerializeField]
        private Material[] sharedMaterials;

        /// <summary>
        /// Shader float set on every listed material; because the materials are shared, all
        /// renderers using them change together.
        /// </summary>
        [SerializeField]
        private string gridValueKeyword = "_GridOverlayWeight";

        [SerializeField]
        private float gridStrength = 0.35f;

        [SerializeField]
        private float fadeTime = 0.5f;

        public override void CreateOverlay(Transform parent, RectTransform buttonContainer)
        {
            base.CreateOverlay(parent, buttonContainer);

            // The grid starts invisible before the default activation may fade it in.
            SetMaterials(0f);
            TryActivateByDefault();
        }

        public override void OnOverlayDisable()
        {
            if (!IsUpdating)
            {
                // The base disable runs only when the fade-out finishes, through the completion
                // callback.
                StartCoroutine(Fade(gridStrength, 0f, base.OnOverlayDisable));
            }
            else
            {
                // A toggle during a running fade stops it, snaps the value to the end state and
                // switches at once.
                IsUpdating = false;
                StopAllCoroutines();
                SetMaterials(0f);
                base.OnOverlayDisable();
            }
        }

        public override void OnOverlayEnable()
        {
            if (!IsUpdating)
            {
                base.OnOverlayEnable();
                StartCoroutine(Fade(0f, gridStrength));
            }
            else
            {
                IsUpdating = false;
                StopAllCoroutines();
                SetMaterials(gridStrength);
                base.OnOverlayEnable();
            }
        }
        private void SetMaterials(float value)
        {
            for (int i = 0; i < sharedMaterials.Length; i++)
            {
                sharedMaterials[i].SetFloat(gridValueKeyword, value);
            }
        }

        public override void Hide(bool state)
        {
            if (IsActive)
            {
                // Sets the value directly, with no fade and no change to IsActive.
                SetMaterials(state ? 0f : gridStrength);
            }
        }

        private IEnumerator Fade(float startValue, float targetValue, System.Action onComplete = null)
        {
            IsUpdating = true;
            float currentValue = startValue;

            float timer = 0;
            while (timer < fadeTime)
            {
                timer += Time.deltaTime;
                // Lerps from the previous frame's value rather than startValue, so it eases out:
                // with fadeTime 0.5, 0.1 s frames and 0 to 0.35, it gives 0.07, then 0.182. Once
                // timer reaches fadeTime, t is at least 1 and the value lands exactly on
                // targetValue.
                currentValue = Mathf.Lerp(currentValue, targetValue, timer / fadeTime);
                for (int i = 0; i < sharedMaterials.Length; i++)
                {
                    sharedMaterials[i].SetFloat(gridValueKeyword, currentValue);
                }
                yield return null;
            }

            onComplete?.Invoke();
            IsUpdating = false;
        }
    }
}
