/*
 * Holds the rect, icon image, background image and tooltip trigger of one progress bar marker, and
 * offers setters for the icon's sprite and color and for the background's color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class ProgressBarMarker : MonoBehaviour
    {
        [SerializeField]
        public RectTransform rectTransform = null;
        [SerializeField]
        public Image image = null;
        [SerializeField]
        public Image background = null;
        [SerializeField]
        public TooltipTrigger tooltipTrigger = null;

        /// <summary>
        /// Each setter checks its image for null first, so a marker without that image ignores the
        /// call.
        /// </summary>
        public void SetImageSprite(Sprite sprite)
        {
            if (image != null)
                image.sprite = sprite;
        }

        public void SetImageColor(Color color)
        {
            if (image != null)
                image.color = color;
        }

        /// <summary>
        /// Sets both values together; with no image assigned, neither is set.
        /// </summary>
        public void SetImageSpriteAndColor(Sprite sprite, Color color)
        {
            if (image != null)
            {
                image.sprite = sprite;
                image.color = color;
            }
        }

        public void SetBackgroundColor(Color color)
        {
            if (background != null)
                background.color = color;
        }
    }
}
