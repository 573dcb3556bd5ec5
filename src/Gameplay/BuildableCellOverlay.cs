/*
 * Shows, for each tracked hex cell, whether something can be built there. The flag is computed
 * once when the element is created, using the configured color, and again on every cell update the
 * manager forwards. The base class refreshes the element's depth before the flag is re-evaluated.
 */
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class BuildableCellOverlay : UiMapOverlay3D
    {
        [Header("Colors")]
        [SerializeField]
        private Color buildableColor = Color.green;

        //---------------------------------------------------------------------
        // TICK UPDATES
        //---------------------------------------------------------------------

        public override void OnOverlayUpdate(HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);

            // Cells without an element are ignored. These include null, ghost and half or third
            // cells, which the base class never creates elements for.
            if (elements.TryGetValue(hexCell, out IOverlayCell overlayCell))
            {
                overlayCell.Show(GetCellState(hexCell));
            }
        }

        //---------------------------------------------------------------------
        // STORE ELEMENTS
        //---------------------------------------------------------------------

        private bool GetCellState(HexCell hexCell)
        {
            // An existing building or merged building makes the cell unbuildable, whatever its
            // blocker is.
            if (hexCell.BuildingType != BuildingType.None || hexCell.MergedBuildingType != MergedBuildingType.None)
            {
                return false;
            }

            // With no building present, a cell counts as buildable only when it has no blocker or
            // its blocker is one of these two ore vein kinds. Any other blocker value falls
            // through to false.
            if (hexCell.BlockerType == HexCellFeature.None || hexCell.BlockerType == HexCellFeature.OreVein_3 || hexCell.BlockerType == HexCellFeature.OreVein_4)
            {
                return true;
            }

            return false;
        }

        protected override void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            base.InitializeElement(hexCell, overlayElement);

            // Only the initial show passes buildableColor. Later updates call the single-argument
            // Show and change just the visible state.
            overlayElement.Show(GetCellState(hexCell), buildableColor);
        }
    }
}
