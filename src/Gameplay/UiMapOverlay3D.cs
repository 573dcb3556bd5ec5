/*
 * Abstract overlay with one UI element per regular hex cell, all under a single canvas that is
 * transparent until enabled. An element is placed once at its cell's local x and z. Its local z is
 * then derived from the cell's height and refreshed whenever the manager forwards a cell update.
 * Nothing moves elements per frame. Visibility uses canvas group alpha, and hiding switches the
 * canvas object.
 */
using System.Collections.Generic;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Map overlay that has a single UI element for each hex cell 
    /// but those elements are attached to a Canvas.
    /// </summary>
    public abstract class UiMapOverlay3D : MapOverlay
    {
        [SerializeField]
        private float zOffset = -2.0f;

        [SerializeField]
        private int sortOrder = 1;

        [SerializeField]
        private GameObject canvasPrefab;

        [SerializeField]
        private GameObject elementPrefab;

        /// <summary>
        /// Keyed by cell. Subclasses look up a cell's element here to change its displayed state.
        /// </summary>
        protected Dictionary<HexCell, IOverlayCell> elements = new Dictionary<HexCell, IOverlayCell>();

        protected Transform         canvas;
        protected CanvasGroup       canvasGroup;

        public float Z_Offset
        {
            get { return zOffset; }
        }

        //---------------------------------------------------------------------
        // CREATION
        //---------------------------------------------------------------------

        public override void CreateOverlay(Transform parent, RectTransform buttonContainer)
        {
            base.CreateOverlay(parent, buttonContainer);

            CreateCanvas();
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

            canvasGroup.alpha = 1f;
        }

        public override void OnOverlayDisable()
        {
            if (IsHidden)
            {
                return;
            }

            base.OnOverlayDisable();
            
            canvasGroup.alpha = 0;
        }

        public override void OnOverlayUpdate(HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);

            if (elements.TryGetValue(hexCell, out IOverlayCell overlayCell))
            {
                // Only the depth is refreshed here. The planar position set in InitializeElement
                // stays unchanged.
                SetCellPosition(overlayCell, hexCell);
            }
        }

        public override void Hide(bool state)
        {
            base.Hide(state);

            if (IsActive)
            {
                // Only an active overlay switches its canvas object. An inactive one stays at
                // alpha 0.
                canvas.gameObject.SetActive(!state);
            }
        }

        //---------------------------------------------------------------------
        // UI ELEMENT CREATION
        //---------------------------------------------------------------------

        private void CreateCanvas()
        {
            canvas = Instantiate(canvasPrefab, Parent).transform;
            canvas.GetComponent<Canvas>().sortingOrder  = sortOrder;
            canvas.name                                 = "Canvas - " + GetOverlayName;

            canvasGroup                 = canvas.GetComponent<CanvasGroup>();
            canvasGroup.alpha           = 0f;
        }

        private IOverlayCell CreateUiElement()
        {
            return Instantiate(elementPrefab, canvas).GetComponent<IOverlayCell>();
        }

        //---------------------------------------------------------------------
        // UI ELEMENT MANAGEMENT
        //---------------------------------------------------------------------

        protected virtual void CreateElements()
        {
            HexCell[] cells = Game.currentGame.hexGrid.cells;

            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i] != null && !cells[i].IsGhostCell && !cells[i].IsHalfOrThirdCell)
                {
                    IOverlayCell overlayElement = CreateUiElement();

                    elements.Add(cells[i], overlayElement);

                    InitializeElement(cells[i], overlayElement);
                }
            }
        }

        protected virtual void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            // The cell's local x and z become the element's two-dimensional position on the
            // canvas.
            overlayElement.SetPosition(new Vector2(hexCell.transform.localPosition.x, hexCell.transform.localPosition.z));
            SetCellPosition(overlayElement, hexCell);
        }
        
        protected virtual void SetCellPosition(IOverlayCell overlayElement, HexCell hexCell)
        {
            Vector3 localPosition = overlayElement.GetLocalPosition();

            // For height 3 and zOffset -2, z = -(3 + 2 - 2) = -3, and the Min keeps -3. For height
            // 0, z = 0, which is raised in magnitude to -1.9. So z is never above -1.9 before the
            // underwater shift.
            localPosition.z = -(hexCell.transform.localPosition.y + 2f + zOffset);
            localPosition.z = Mathf.Min(localPosition.z, -1.9f);

            if (hexCell.IsUnderwater)
            {
                // Underwater cells move a further 0.1 along negative z; for example, -1.9 becomes
                // -2.0.
                localPosition.z += -0.1f;
            }

            overlayElement.SetLocalPosition(localPosition);
        }
    }
}
