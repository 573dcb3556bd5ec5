/*
 * Shows and hides by setting the alpha of the image at childIndex instead of activating the
 * GameObject. The color is written only when it differs from the current one.
 */
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class UIOverlayImageElement : UIOverlayCellElement
    {
        public override void Show(bool state)
        {
            Color originColor = images[childIndex].color;
            Color color = images[childIndex].color;

            color.a = state ? 1 : 0;

            if(!IsEqualTo(color, originColor))
            {
                images[childIndex].color = color;
            }
        }

        public override void Show(bool state, Color color)
        {
            Color originColor = images[childIndex].color;

            // Hiding forces alpha 0, while showing keeps the alpha of the color passed in.
            color.a = state ? color.a : 0;

            if (!IsEqualTo(color, originColor))
            {
                images[childIndex].color = color;
            }
        }

        /// <summary>
        /// Compares channels truncated to thousandths, so 0.5004 and 0.5009 both become 500 and
        /// count as equal.
        /// </summary>
        public bool IsEqualTo(Color me, Color other) => ((int)(me.r * 1000) == (int)(other.r * 1000)) 
            && ((int)(me.g * 1000) == (int)(other.g * 1000))
            && ((int)(me.b * 1000) == (int)(other.b * 1000)) 
            && ((int)(me.a * 1000) == (int)(other.a * 1000));
    }
}
