/*
 * Gives each regular hex cell several UI elements, one per prefab in elementPrefabs. Each prefab
 * has its own canvas, so element j of every cell shares canvas j. Element depth comes from the
 * cell's height, as in the single-element overlay, and is refreshed on forwarded cell updates.
 * Callers fetch one element by its prefab index with TryGetElement, which records it.
 * ResetActiveElements then hides only the recorded elements, while ResetElements hides all of
 * them.
 */
using System.Collections.Generic;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Map overlay that has a multiple UI elements for each hex cell 
    /// but those elements are attached to a Canvas.
    /// </summary>
    public class UiMultiMapOverlay3D : MapOverlay
    {
        [SerializeField]
        private float zOffset = -2.0f;

        [SerializeField]
        private int sortOrder = 1;

        [SerializeField]
        private GameObject canvasPrefab;

        /// <summary>
        /// The number of prefabs sets both the number of canvases and the length of every cell's
        /// element array. Index j in those arrays always refers to prefab j.
        /// </summary>
        [SerializeField]
        private GameObject[] elementPrefabs;

        protected Dictionary<HexCell, IOverlayCell[]> elements = new Dictionary<HexCell, IOverlayCell[]>();

        protected Transform[]       canvases;
        protected CanvasGroup[]     canvasGroups;

        /// <summary>
        /// Filled by TryGetElement and cleared only by ResetActiveElements. The same element can be
        /// added more than once before a reset.
        /// </summary>
        private List<IOverlayCell>  activeElements = new List<IOverlayCell>();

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

            CreateCanvases();
            CreateElements();

            TryActivateByDefault();
        }

        /// <summary>
        /// Makes every canvas opaque. There is no hidden-state check in this path.
        /// </summary>
        public override void OnOverlayEnable()
        {
            base.OnOverlayEnable();

            for (int i = 0; i < canvasGroups.Length; i++)
            {
                canvasGroups[i].alpha = 1f;
            }
        }

        public override void OnOverlayDisable()
        {
            base.OnOverlayDisable();

            for (int i = 0; i < canvasGroups.Length; i++)
            {
                canvasGroups[i].alpha = 0;
            }
        }

        public override void OnOverlayUpdate(HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);

            // Every element of the cell gets its depth recomputed, whichever prefab it came from.
            if (TryGetElements(hexCell, out IOverlayCell[] overlayCell))
            {
                for (int i = 0; i < overlayCell.Length; i++)
                {
                    SetCellPosition(overlayCell[i], hexCell);
                }
            }
        }

        public virtual bool TryGetElements(HexCell hexCell, out IOverlayCell[] overlayCell)
        {
            overlayCell = null;

            if (elements.TryGetValue(hexCell, out overlayCell))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// index must lie between 0 and elementPrefabs.Length - 1, or the array access throws. A
        /// cell without elements returns false and records nothing.
        /// </summary>
        public virtual bool TryGetElement(int index, HexCell hexCell, out IOverlayCell overlayCell)
        {
            overlayCell = null;

            if (elements.TryGetValue(hexCell, out IOverlayCell[] overlayElements))
            {
                overlayCell = overlayElements[index];

                activeElements.Add(overlayCell);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hides every element of every cell but leaves activeElements as it is.
        /// </summary>
        public virtual void ResetElements()
        {
            foreach (IOverlayCell[] overlayElements in elements.Values)
            {
                foreach (IOverlayCell overlayElement in overlayElements)
                {
                    overlayElement.Show(false);
                }
            }
        }

        public virtual void ResetActiveElements()
        {
            for (int i = 0; i < activeElements.Count; i++)
            {
                activeElements[i].Show(false);
            }

            activeElements.Clear();
        }

        public override void Hide(bool state)
        {
            // Only an active overlay switches its canvases on or off.
            if (IsActive)
            {
                for (int i = 0; i < canvases.Length; i++)
                {
                    canvases[i].gameObject.SetActive(!state);
                }
            }
        }

        //---------------------------------------------------------------------
        // UI ELEMENT CREATION
        //---------------------------------------------------------------------

        private void CreateCanvases()
        {
            // One canvas per prefab. All canvases share the same sortOrder and the same name.
            canvases        = new Transform[elementPrefabs.Length];
            canvasGroups    = new CanvasGroup[elementPrefabs.Length];

            for (int i = 0; i < elementPrefabs.Length; i++)
            {
                canvases[i]                                 = Instantiate(canvasPrefab, Parent).transform;
                canvases[i].GetComponent<Canvas>().sortingOrder = sortOrder;
                canvases[i].name                                = "Canvas - " + GetOverlayName;

                canvasGroups[i]                 = canvases[i].GetComponent<CanvasGroup>();
                canvasGroups[i].alpha           = 0f;
            }
        }

        private IOverlayCell CreateUiElement(int index)
        {
            return Instantiate(elementPrefabs[index], canvases[index]).GetComponent<IOverlayCell>();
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
                    // A cell's elements are created and initialized in prefab order. The array is
                    // stored only once all of them exist.
                    IOverlayCell[] overlayElement = new IOverlayCell[elementPrefabs.Length];

                    for (int j = 0; j < elementPrefabs.Length; j++)
                    {
                        overlayElement[j] = CreateUiElement(j);

                        InitializeElement(cells[i], overlayElement[j]);
                    }

                    elements.Add(cells[i], overlayElement);
                }
            }
        }

        protected virtual void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            overlayElement.SetPosition(new Vector2(hexCell.transform.localPosition.x, hexCell.transform.localPosition.z));
            SetCellPosition(overlayElement, hexCell);
        }

        protected virtual void SetCellPosition(IOverlayCell overlayElement, HexCell hexCell)
        {
            Vector3 localPosition = overlayElement.GetLocalPosition();

            // For height 1 and zOffset -2, z = -(1 + 2 - 2) = -1, which the Min turns into -1.9.
            // An underwater cell then lands at -2.0.
            localPosition.z = -(hexCell.transform.localPosition.y + 2f + zOffset);
            localPosition.z = Mathf.Min(localPosition.z, -1.9f);

            if (hexCell.IsUnderwater)
            {
                localPosition.z += -0.1f;
            }

            overlayElement.SetLocalPosition(localPosition);
        }
    }
}
