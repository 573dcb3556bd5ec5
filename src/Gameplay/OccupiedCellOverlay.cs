/*
 * Shows a marker in occupiedColor on hex cells holding an AncientRuin or BuildableWaterBody
 * blocker, a building or a merged building, and re-checks a cell on each update.
 */
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class OccupiedCellOverlay : UiMapOverlay3D
    {
        [SerializeField]
        private Color occupiedColor = Color.red;
        public override void OnOverlayUpdate(HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);

            // Cells without an element are ignored.
            if (elements.TryGetValue(hexCell, out IOverlayCell overlayCell))
            {
                overlayCell.Show(GetCellState(hexCell));
            }
        }

        private bool GetCellState(HexCell hexCell)
        {
            if (hexCell.BlockerType == HexCellFeature.AncientRuin || 
                hexCell.BlockerType == HexCellFeature.BuildableWaterBody || 
                hexCell.BuildingType != BuildingType.None || 
                hexCell.MergedBuildingType != MergedBuildingType.None)
            {
                return true;
            }

            return false;
        }

        protected override void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            base.InitializeElement(hexCell, overlayElement);
            // The colour is set only here; later updates just toggle visibility.
            overlayElement.Show(GetCellState(hexCell), occupiedColor);
        }
    }
}
