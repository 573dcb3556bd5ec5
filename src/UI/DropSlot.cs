/*
 * A placeholder that holds a Movable's place in a layout container. Binding the slot renames it
 * after the Movable and rebuilds the container layout, then snaps the Movable onto the slot's
 * position and copies the slot's size to it.
 */
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class DropSlot : MonoBehaviour, IDropHandler, IPointerDownHandler
    {
        public RectTransform rectTransform { get; private set; }
        Movable movable;

        RectTransform parentContainer;

        public void SetMovable(Movable movable, RectTransform parentContainer)
        {
            this.movable = movable;
            this.parentContainer = parentContainer;
            
            name = movable.name + "_Dummy";
            rectTransform = GetComponent<RectTransform>();

            // The rebuild comes first so the position and size read next are the current layout
            // values.
            Helper.ForceRebuildLayout(this.parentContainer);
            this.movable.transform.position = transform.position;
            this.movable.GetComponent<RectTransform>().sizeDelta = rectTransform.sizeDelta;
        }

        public void OnDrop(PointerEventData eventData)
        {
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }
    }
}
