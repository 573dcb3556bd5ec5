/*
 * Both public methods build a swap action and hand it to StartFlip, which keeps at most one Flip
 * coroutine running per component. Flip waits out the delay, shrinks the x scale to zero, runs the
 * swap, grows the scale back and then calls the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Animations
{
    /// <summary>
    /// Card-style flip of a UI image: it turns edge-on, the sprite (and tint) is swapped, and it
    /// turns back. Runs on unscaled time, so it also plays in a paused game.
    /// </summary>
    public class FlipAnimation : MonoBehaviour
    {
        /// <summary>
        /// Covers both halves of the flip: 0.3 gives 0.15 seconds of shrinking and 0.15 of growing.
        /// </summary>
        [SerializeField] private float flipDuration = 0.3f;

        private Coroutine flipRoutine;

        public void SetImageWithFlipAnimation(Image image, Sprite sprite, float delay = 0f, Action callback = null)
        {
            StartFlip(image, delay, () => image.sprite = sprite, callback);
        }

        public void SetImageAndBackgroundColorWithFlipAnimation(Image image, Sprite sprite, Image tintImage, Color tintColor, float delay = 0f, Action callback = null)
        {
            StartFlip(image, delay, () =>
            {
                image.sprite = sprite;
                if (tintImage != null)
                {
                    tintImage.color = tintColor;
                }
            }, callback);
        }

        private void StartFlip(Image image, float delay, Action swap, Action callback)
        {
            // A null image starts nothing, and the callback is not called in that case.
            if (image == null)
            {
                return;
            }
            // Stopping a running flip drops its swap and callback if they had not happened yet,
            // and the new flip takes the scale as it stands, possibly mid-shrink.
            if (flipRoutine != null)
            {
                StopCoroutine(flipRoutine);
            }
            flipRoutine = StartCoroutine(Flip(image.transform, delay, swap, callback));
        }

        private IEnumerator Flip(Transform target, float delay, Action swap, Action callback)
        {
            for (float time = 0f; time < delay; time += Time.unscaledDeltaTime)
            {
                yield return null;
            }

            Vector3 scale = target.localScale;
            float half = flipDuration * 0.5f;
            for (float time = 0f; time < half; time += Time.unscaledDeltaTime)
            {
                // The x scale falls linearly from full to zero; with half at 0.15, after 0.075
                // seconds it is half the width.
                target.localScale = new Vector3(scale.x * (1f - time / half), scale.y, scale.z);
                yield return null;
            }

            swap();

            for (float time = 0f; time < half; time += Time.unscaledDeltaTime)
            {
                target.localScale = new Vector3(scale.x * (time / half), scale.y, scale.z);
                yield return null;
            }
            // Restores the exact starting scale, since the last loop step stops short of time
            // reaching half.
            target.localScale = scale;
            flipRoutine = null;
            callback?.Invoke();
        }
    }
}
