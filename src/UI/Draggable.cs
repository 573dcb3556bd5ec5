/*
 * Lets a UI element be dragged horizontally within its row. As it passes its neighbours it
 * reorders itself and its placeholder slot, and after release it eases back onto the slot. The
 * element only starts moving once the pointer has travelled dragMinPixelOffset pixels on either
 * axis. The Movable base supplies the slot and handles alpha and raycasts through OnBeginMove and
 * OnEndMove.
 */
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Draggable : Movable, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler
    {
        [SerializeField] private int dragMinPixelOffset = 3;

        bool isDragged;
        Vector2 pointerDragStartPosition;
        bool minPixelOffsetReached;

        /// <summary>
        /// While no move is in progress, the element covers a deltaTime-scaled fraction of its
        /// remaining distance to the slot each frame, so Intialize must have created the slot
        /// before the first Update.
        /// </summary>
        void Update()
        {
            if (!isMoving)
            {
                transform.position = Vector3.Lerp(transform.position, dropSlot.transform.position, Time.deltaTime * childPositionLerpSpeed);
            }
        }
        
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (PlayerInput.CurrentMouse != null)
            {
                pointerDragStartPosition = PlayerInput.CurrentMouse.position.ReadValue();
            }
            else
            {
                pointerDragStartPosition = UnityEngine.Input.mousePosition;
            }

            minPixelOffsetReached = false;
            OnBeginMove();
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 pointerCurrentPosition = Vector2.zero;

            if (PlayerInput.CurrentMouse != null)
            {
                pointerCurrentPosition = PlayerInput.CurrentMouse.position.ReadValue();
            }
            else
            {
                pointerCurrentPosition = UnityEngine.Input.mousePosition;
            }
            
            var dragOffset = pointerCurrentPosition - pointerDragStartPosition;
            
            if (!minPixelOffsetReached)
            {
                // Example: with the default of 3, a pointer offset of (2, 3) passes on the y axis;
                // after that the flag stays set until the drag ends.
                if (Mathf.Abs(dragOffset.x) >= dragMinPixelOffset || Mathf.Abs(dragOffset.y) >= dragMinPixelOffset)
                {
                    minPixelOffsetReached = true;
                }
            }

            if (minPixelOffsetReached)
            {
                Vector2 anchoredPosition = rectTransform.anchoredPosition;
                // Only the x component is applied. The delta in screen pixels is divided by the
                // canvas scale, so 10 px at scaleFactor 2 moves the element 5 canvas units.
                anchoredPosition.x += eventData.delta.x / canvas.scaleFactor;
                rectTransform.anchoredPosition = anchoredPosition;
                OnMove();
                UpdateSiblingIndex();
            }
        }

        void UpdateSiblingIndex()
        {
            int siblingIndex = dropSlotContainer.childCount;
            float halfWidth = rectTransform.rect.width / 2;
            float widthRange = rectTransform.rect.width * relativeCenterOffset;

            for (var index = 0; index < dropSlotContainer.childCount; index++)
            {
                // halfWidth appears on both sides and cancels, so each test compares the element's
                // x with the neighbour's x ± widthRange. Example: width 100 and offset 0.2 give
                // widthRange 20. Left of x + 20 takes that neighbour's index, left of x − 20 takes
                // the index before it, and past every neighbour the element goes to the end.
                if (transform.position.x + halfWidth < dropSlotContainer.GetChild(index).position.x + halfWidth + widthRange)
                {
                    siblingIndex = index;

                    if (transform.position.x + halfWidth < dropSlotContainer.GetChild(index).position.x + halfWidth - widthRange)
                    {
                        if (siblingIndex > 0)
                        {
                            siblingIndex--;
                        }
                    }
                    
                    break;
                }
            }
            
            transform.SetSiblingIndex(siblingIndex);
            dropSlot.transform.SetSiblingIndex(siblingIndex);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            minPixelOffsetReached = false;
            OnEndMove();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnDrop(PointerEventData eventData)
        {
        }
    }
}
