/*
 * Shows every map cell at all times, colored by whether it can be built on, and recolors a cell
 * whenever it is updated.
 */
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class BuildableShowAllCellOverlay : UiMapOverlay3D
    {
        [Header("Colors")]
        [SerializeField] private Color buildableColor = Color.green;
        [SerializeField] private Color occupiedColor = Color.red;
        [SerializeField] private Color blockedColor = Color.gray;

        public override void OnOverlayUpdate(HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);
            if (elements.TryGetValue(hexCell, out IOverlayCell overlayElement))
            {
                overlayElement.Show(true, GetHighlightColor(hexCell));
            }
        }

        private Color GetHighlightColor(HexCell hexCell)
        {
            // Checks are ordered, so a blocker wins over a building: Blockade or NonMinableBlocker
            // returns blocked, a nonzero building or merged type returns occupied, and anything
            // else counts as buildable, camps included.
            if (hexCell.BlockerType == HexCellFeature.Blockade ||
                hexCell.BlockerType == HexCellFeature.NonMinableBlocker)
            {
                return blockedColor;
            }
            if (hexCell.BuildingType != 0 || hexCell.MergedBuildingType != 0)
            {
                return occupiedColor;
            }
            return buildableColor;
        }

        protected override void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            base.InitializeElement(hexCell, overlayElement);
            // Elements start shown with their color, so no enable step is needed before cells
            // appear.
            overlayElement.Show(true, GetHighlightColor(hexCell));
        }
    }
}
