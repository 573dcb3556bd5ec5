/*
 * Tracks whether the pointer is over this UI element through the EventSystem enter and exit
 * callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
    public class OnUIElementState : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool OnElement { get; private set; } = false;
        public void OnPointerEnter(PointerEventData eventData)
        {
            OnElement = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnElement = false;
        }
    }
}
