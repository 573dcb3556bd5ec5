/*
 * Shows every map cell colored by whether it can be built on, and a toggle cycles through three
 * modes: off, all cells, and buildable cells only. In All mode every element is shown with its
 * color; Buildable mode hides cells that hold a building or merged building or carry a Blockade or
 * NonMinableBlocker. The current mode lives in one private field, which the enable, disable and
 * toggle methods set.
 */
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class BuildableMultiStateCellOverlay : UiMapOverlay3D
    {
        [Header("Colors")]
        [SerializeField] private Color buildableColor = Color.green;
        [SerializeField] private Color occupiedColor = Color.red;
        [SerializeField] private Color blockedColor = Color.gray;

        private enum HighlightType
        {
            All,
            None,
            Buildable
        }
        /// <summary>
        /// Starts as None, so the first ToggleOverlay enables the overlay.
        /// </summary>
        private HighlightType currentHighlightType = HighlightType.None;

        public override void OnOverlayUpdate(HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);
            // The cell is recolored and then hidden again if it is occupied or blocked; cells
            // without an element are skipped.
            if (elements.TryGetValue(hexCell, out IOverlayCell overlayElement))
            {
                overlayElement.Show(true, GetHighlightColor(hexCell));
                TryDisableHighlight(hexCell, overlayElement);
            }
        }

        public override void OnOverlayEnable()
        {
            base.OnOverlayEnable();
            foreach (var element in elements)
            {
                // Reactivates any element GameObject that is inactive, so all cells can appear
                // again in All mode.
                if (!element.Value.GetGameObject().activeSelf)
                {
                    element.Value.GetGameObject().SetActive(true);
                }
            }
            currentHighlightType = HighlightType.All;
        }

        public override void OnOverlayDisable()
        {
            base.OnOverlayDisable();
            currentHighlightType = HighlightType.None;
        }

        /// <summary>
        /// Cycle: None goes to All through OnOverlayEnable, All goes to Buildable, and Buildable
        /// goes to None through OnOverlayDisable.
        /// </summary>
        public override void ToggleOverlay()
        {
            if (currentHighlightType == HighlightType.None)
            {
                OnOverlayEnable();
            }
            else if (currentHighlightType == HighlightType.Buildable)
            {
                OnOverlayDisable();
            }
            else
            {
                HighlightBuildable();
            }
        }

        private void HighlightBuildable()
        {
            // The mode is set before hiding, and cells that are free stay as they are.
            currentHighlightType = HighlightType.Buildable;
            foreach (var element in elements)
            {
                TryDisableHighlight(element.Key, element.Value);
            }
        }

        private void TryDisableHighlight(HexCell hexCell, IOverlayCell overlayElement)
        {
            // A nonzero BuildingType or MergedBuildingType means the cell is occupied; zero means
            // empty.
            if (hexCell.BuildingType != 0 || hexCell.MergedBuildingType != 0 ||
                hexCell.BlockerType == HexCellFeature.Blockade ||
                hexCell.BlockerType == HexCellFeature.NonMinableBlocker)
            {
                overlayElement.Show(false);
            }
        }

        private Color GetHighlightColor(HexCell hexCell)
        {
            // Buildable only with no building, no merged building, and a blocker of None, Camp or
            // CampBuildable; any other case is occupied.
            Color color = hexCell.BuildingType == 0 && 
                          hexCell.MergedBuildingType == 0 && 
                          (hexCell.BlockerType == HexCellFeature.None ||
                          hexCell.BlockerType == HexCellFeature.Camp ||
                          hexCell.BlockerType == HexCellFeature.CampBuildable) 
                ? buildableColor : occupiedColor;
            // Blockade overrides the earlier result, so a cell with a Blockade shows gray. A
            // NonMinableBlocker keeps the occupied color.
            color = hexCell.BlockerType == HexCellFeature.Blockade ? blockedColor : color;
            return color;
        }

        protected override void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            base.InitializeElement(hexCell, overlayElement);
            // Every element starts visible with its color.
            overlayElement.Show(true, GetHighlightColor(hexCell));
        }
    }
}
