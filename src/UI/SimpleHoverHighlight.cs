/*
 * Sets the Image's colour to highlightColor while the pointer is over it, and back to the colour
 * captured earlier when it leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
    public class SimpleHoverHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Color highlightColor = Color.white;

        private Color defaultColor = Color.white;

        private Image image;

        void OnEnable()
        {
            // The default colour is captured only on the first enable, so later exits restore that
            // colour even if the object was disabled while highlighted.
            if (image == null)
            {
                image = GetComponent<Image>();
                defaultColor = image.color;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            image.color = highlightColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            image.color = defaultColor;
        }
    }
}
