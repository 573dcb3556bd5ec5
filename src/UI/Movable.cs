/*
 * Pairs a UI element with a DropSlot placeholder in a layout container, so the element can leave
 * the layout while it moves and then be positioned back onto its slot. Intialize caches the
 * components and creates the slot. OnBeginMove and OnEndMove bracket each move by changing alpha,
 * interactivity and raycast blocking. MoveToSiblingIndex moves the slot to a new index and tweens
 * the element to the slot's new position.
 */
using System;
using DG.Tweening;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelviNia.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Movable : MonoBehaviour
    {
        [FormerlySerializedAs("alphaOnDrag")]
        [SerializeField, Range(0, 1)] protected float alphaOnMove = 0.7f;
        [SerializeField, Range(0, 1)] protected float alphaOnCorrect = 0.5f;
        [SerializeField, Range(0, 1)] protected float relativeCenterOffset = 0.2f;
        [SerializeField] protected float childPositionLerpSpeed = 1;
        [SerializeField] protected bool blockRaycastOnDrag = true;
        [SerializeField] protected DropSlot dropSlotPrefab;
        [SerializeField] private float moveDuration = 0.5f;
        /// <summary>
        /// When this is false, MoveToSiblingIndex does nothing.
        /// </summary>
        public bool shouldUpdatePosition = true;

        public DropSlot dropSlot { get; protected set; }
        
        protected CanvasGroup canvasGroup;
        protected RectTransform rectTransform;
        protected RectTransform parentTransform;
        protected Canvas canvas;
        protected RectTransform dropSlotContainer;
        protected float originalAlpha;
        protected bool isMoving;
        /// <summary>
        /// Recorded when the slot is created and updated by MoveToSiblingIndex; reordering by drag
        /// does not change it.
        /// </summary>
        public int currentIndex { get; private set; }

        /// <summary>
        /// The slot is a separate object in dropSlotContainer, so it is destroyed explicitly along
        /// with this element.
        /// </summary>
        protected void OnDestroy()
        {
            if (dropSlot != null)
            {
                Destroy(dropSlot.gameObject);
            }
        }

        /// <summary>
        /// Needs a CanvasGroup on this object, a parent, and a Canvas on the hierarchy root;
        /// originalAlpha is read from the CanvasGroup here.
        /// </summary>
        public void Intialize(RectTransform dropSlotContainer)
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
            this.rectTransform = GetComponent<RectTransform>();
            this.parentTransform = transform.parent.GetComponent<RectTransform>();
            this.canvas = transform.root.GetComponent<Canvas>();
            this.originalAlpha = canvasGroup.alpha;
            this.dropSlotContainer = dropSlotContainer;
            
            CreateDropSlot();
        }

        public void CreateDropSlot()
        {
            Helper.ForceRebuildLayout(dropSlotContainer);
            dropSlot = Instantiate(dropSlotPrefab, dropSlotContainer);
            
            // The slot takes this element's current sibling index, so the placeholders stay in the
            // same order as the elements.
            currentIndex = transform.GetSiblingIndex();
            
            this.dropSlot.transform.SetSiblingIndex(currentIndex);
            dropSlot.SetMovable(this, dropSlotContainer);
            
            Helper.ForceRebuildLayout(dropSlotContainer);
        }

        public void OnBeginMove()
        {
            isMoving = true;
            canvasGroup.alpha = alphaOnMove;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = blockRaycastOnDrag;
            canvasGroup.interactable = false;
            // An index past the end places the element last among its siblings, so it draws above
            // them.
            transform.SetSiblingIndex(parentTransform.childCount);
        }

        public void MoveToSiblingIndex(int index, bool changeAlpha = false, Action<int> onMoveFinished = null)
        {
            if (shouldUpdatePosition && currentIndex != index)
            {
                dropSlot.transform.SetSiblingIndex(index);

                // The rebuild moves the slot to its new layout position before that position is
                // read as the tween target.
                Helper.ForceRebuildLayout(dropSlotContainer);
                
                var pos = dropSlot.transform.position;
                
                OnBeginMove();
                
                currentIndex = index;

                if (changeAlpha)
                {
                    canvasGroup.alpha = alphaOnCorrect;
                }
                
                // The callback receives the target index before OnEndMove restores alpha and
                // interactivity.
                transform.DOMove(pos, moveDuration).OnComplete(()=>
                {
                    onMoveFinished?.Invoke(index);
                    OnEndMove();
                });
            }
        }

        public void SetPositionDropSlotPosition()
        {
            Helper.ForceRebuildLayout(dropSlotContainer);
            transform.position = dropSlot.transform.position;
        }

        public void OnMove()
        {
        }

        public void OnEndMove()
        {
            isMoving = false;
            canvasGroup.alpha = originalAlpha;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
            canvasGroup.alpha = 1;
        }
    }
}
