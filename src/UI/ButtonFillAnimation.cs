/*
 * Fills an image gradually while the pointer stays on it and empties it at once when the pointer
 * leaves. PointerEnter and PointerLeft must be wired to pointer events.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class ButtonFillAnimation : MonoBehaviour
    {
        public Image image;
        private float currentValue = 0;
        public float speed;
        private bool pointerStay = false;

        private void Update()
        {
            if (pointerStay == true)
            {
                if (currentValue < 100)
                {
                    // Progress runs on a 0–100 scale at speed units per second, so a speed of 50
                    // fills the image in two seconds.
                    currentValue += speed * Time.deltaTime;
                }
                image.fillAmount = currentValue / 100;
            }
        }

        public void PointerEnter()
        {
            pointerStay = true;
        }

        public void PointerLeft()
        {
            pointerStay = false;
            image.fillAmount = 0;
            currentValue = 0;
        }
    }
}
