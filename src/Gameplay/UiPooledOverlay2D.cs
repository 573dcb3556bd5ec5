/*
 * Keeps a fixed pool of screen-space UI elements that are not tied to cells. Callers activate an
 * element with a data index, and each element provides its own world position, which is projected
 * to screen coordinates. Idle elements wait in a queue. Active ones sit in a list that callers
 * address by position: TryUpdateElementAtIndex reuses slot i or takes a new element from the pool,
 * and DisableActiveElementAfterIndex returns the tail of the list to the queue. Positions update
 * while the overlay is active and the map camera moves, and once on enable. Visibility is switched
 * through canvas.enabled.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;
using UnityEngine.Jobs;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Map overlay that has a single UI element for each hex cell 
    /// but those elements are attached to a Canvas.
    /// </summary>
    public class UiPooledOverlay2D : MapOverlay
    {
        [SerializeField]
        private int sortOrder = 1;

        [SerializeField]
        private int poolAmount = 100;

        [SerializeField]
        private GameObject canvasPrefab;

        [SerializeField]
        private GameObject elementPrefab;

        protected Canvas                canvas;
        protected Transform             canvasTransform;
        protected CanvasGroup           canvasGroup;

        private Queue<IOverlayCell>     inactiveElements = new Queue<IOverlayCell>();
        private List<IOverlayCell>      activeElements = new List<IOverlayCell>();

        protected Camera                mainCamera;
        private HexMapCamera            hexMapCamera;

        //---------------------------------------------------------------------
        // CREATION
        //---------------------------------------------------------------------

        public override void CreateOverlay(Transform parent, RectTransform buttonContainer)
        {
            // Rebuilt with poolAmount capacity before any element is created, replacing the
            // collections from the field initializers.
            inactiveElements = new Queue<IOverlayCell>(poolAmount);
            activeElements = new List<IOverlayCell>(poolAmount);

            base.CreateOverlay(parent, buttonContainer);

            CreateCanvas();
            SetReferences();
            CreateElements();

            TryActivateByDefault();
        }

        public override void OnOverlayEnable()
        {
            if (IsHidden)
            {
                return;
            }

            base.OnOverlayEnable();

            // Visibility is switched by enabling the Canvas component rather than through the
            // CanvasGroup alpha.
            canvas.enabled = true;

            OnUpdate(true);
        }

        public override void OnOverlayDisable()
        {
            if (IsHidden)
            {
                return;
            }

            base.OnOverlayDisable();

            canvas.enabled = false;
        }

        public override void Hide(bool state)
        {
            base.Hide(state);

            if (IsActive)
            {
                canvas.gameObject.SetActive(!state);
            }
        }

        //---------------------------------------------------------------------
        // UI ELEMENT CREATION
        //---------------------------------------------------------------------

        private void SetReferences()
        {
            mainCamera      = Camera.main;
            hexMapCamera    = HexMapCamera._hexMapCamera;
        }

        private void CreateCanvas()
        {
            canvas                  = Instantiate(canvasPrefab, Parent).GetComponent<Canvas>();
            canvas.sortingOrder     = sortOrder;
            canvas.name             = "Canvas - " + GetOverlayName;

            canvasGroup             = canvas.GetComponent<CanvasGroup>();
            canvasTransform         = canvas.transform;
        }

        private IOverlayCell CreateUiElement()
        {
            // Unlike the per-cell 2D overlay, elements are parented directly to the canvas.
            return Instantiate(elementPrefab, canvasTransform).GetComponent<IOverlayCell>();
        }

        //---------------------------------------------------------------------
        // UI ELEMENT MANAGEMENT
        //---------------------------------------------------------------------

        protected virtual void CreateElements()
        {
            for (int i = 0; i < poolAmount; i++)
            {
                IOverlayCell overlayElement = CreateUiElement();

                inactiveElements.Enqueue(overlayElement);

                // The element is positioned from its own GetWorldPosition right away, before it
                // has ever been shown.
                InitializeElement(overlayElement, i);
            }
        }

        protected virtual void InitializeElement(IOverlayCell overlayElement, int creationIndex)
        {
            overlayElement.Initialize(creationIndex);
            SetCellPosition(overlayElement);
        }

        //---------------------------------------------------------------------
        // ACTIVE UI ELEMENT MANAGEMENT
        //---------------------------------------------------------------------

        protected void AddActiveElement(IOverlayCell element)
        {
            activeElements.Add(element);
        }

        protected void RemoveActiveElement(IOverlayCell element)
        {
            activeElements.Remove(element);
        }

        /// <summary>
        /// With 3 active elements, index 1 reuses activeElements[1] for the new dataIndex. Index 3
        /// or higher falls through to ActivateElement, which appends. Filling indices in increasing
        /// order keeps list positions matching the caller's indices.
        /// </summary>
        public IOverlayCell TryUpdateElementAtIndex(int index, int dataIndex)
        {
            if (index < activeElements.Count)
            {
                IOverlayCell overlayCell = activeElements[index];
                overlayCell.Show(true, dataIndex);

                SetCellPosition(overlayCell);

                return overlayCell;
            }

            return ActivateElement(dataIndex);
        }

        public IOverlayCell ActivateElement(int elementIndex)
        {
            // Dequeue throws InvalidOperationException when the queue is empty, which happens once
            // poolAmount elements are active.
            IOverlayCell overlayCell = inactiveElements.Dequeue();

            AddActiveElement(overlayCell);

            overlayCell.Show(true, elementIndex);

            SetCellPosition(overlayCell);

            return overlayCell;
        }

        public void DisableActiveElementAfterIndex(int index)
        {
            // A negative index returns without changes, so clearing everything requires
            // DeactivateAll.
            if (index < 0)
            {
                return;
            }

            // Keeps indices 0..index. With 5 active elements and index 2, elements 4 and 3 return
            // to the queue. Walking backwards means RemoveAt never shifts an entry that has not
            // been visited yet.
            for (int i = activeElements.Count - 1; i > index; i--)
            {
                activeElements[i].Show(false);
                inactiveElements.Enqueue(activeElements[i]);
                activeElements.RemoveAt(i);
            }
        }

        public virtual void DeactivateAll()
        {
            for (int i = activeElements.Count - 1; i >= 0; i--)
            {
                activeElements[i].Show(false);
                inactiveElements.Enqueue(activeElements[i]);
                activeElements.RemoveAt(i);
            }
        }

        //---------------------------------------------------------------------
        // POSITION UPDATES
        //---------------------------------------------------------------------

        private void Update()
        {
            // Positions are recomputed only while the map camera is moving.
            OnUpdate(IsActive && hexMapCamera.IsMoving);
        }

        protected virtual void OnUpdate(bool state = true)
        {
            if (state)
            {
                UpdatePositions();
            }
        }

        protected virtual void UpdatePositions()
        {
            int count = activeElements.Count;

            for (int i = 0; i < count; i++)
            {
                IOverlayCell cell = activeElements[i];

                // Hidden icons are skipped and keep their last screen position.
                if (cell.IsIconVisible())
                {
                    SetCellPosition(cell);
                }
            }
        }

        protected void SetCellPosition(IOverlayCell element)
        {
            // The world position comes from the element itself, so each element holds the data for
            // its own placement.
            element.SetPosition(GetScreenSpacePosition(element.GetWorldPosition()));
        }

        protected void SetCellPosition(IOverlayCell element, Vector3 worldPosition)
        {
            element.SetPosition(GetScreenSpacePosition(worldPosition));
        }

        private Vector2 GetScreenSpacePosition(Vector3 worldPosition)
        {
            // The Vector3 result is converted to Vector2, dropping its depth.
            return mainCamera.WorldToScreenPoint(worldPosition);
        }
    }
}
