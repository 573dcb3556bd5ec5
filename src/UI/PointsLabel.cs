using SelviNia.Configs;
using SelviNia.Map;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// The preview label of a cell: the points a placement would give on the built cell, or the
    /// range points a cell adds to it. A cell holds at most one (HexCell.pointsLabel).
    /// </summary>
    public class PointsLabel : PooledUiElement
    {
        [SerializeField] private TextMeshProUGUI pointsText;

        private int totalPoints;
        private int buildingPoints;
        private BuildingType buildingType;
        private int featurePoints;
        private HexCellFeature feature;
        private int blockerPoints;
        private HexCellFeature blocker;
        private int mergedBuildingPoints;
        private MergedBuildingType mergedBuildingType;

        public bool HasRangePoints => buildingPoints != 0 || featurePoints != 0 || blockerPoints != 0 || mergedBuildingPoints != 0;

        public override HexCell GetHexCell()
        {
            return _hexCell;
        }

        public override void SetHexCell(HexCell hexCell)
        {
            if (_hexCell != null && _hexCell != hexCell && _hexCell.pointsLabel == this)
            {
                _hexCell.pointsLabel = null;
            }
            _hexCell = hexCell;
            if (hexCell != null)
            {
                hexCell.pointsLabel = this;
            }
        }

        /// <summary>
        /// The total on the cell to be built; biome, base and quality points are its parts.
        /// </summary>
        public void SetTotalPoints(int totalPoints, HexCellBiome biome, int biomePoints, int basePoints, int qualityPoints)
        {
            this.totalPoints = totalPoints;
            ShowText(totalPoints);
        }

        /// <summary>
        /// The points the cell's building, feature and blocker add in range of the placement.
        /// </summary>
        public void SetPoints(int buildingPoints, BuildingType buildingType, int featurePoints, HexCellFeature feature, int blockerPoints, HexCellFeature blocker)
        {
            this.buildingPoints = buildingPoints;
            this.buildingType = buildingType;
            this.featurePoints = featurePoints;
            this.feature = feature;
            this.blockerPoints = blockerPoints;
            this.blocker = blocker;
            ShowRangeText();
        }

        public void SetMergedBuildingRangePoints(int points, MergedBuildingType mergedBuildingType)
        {
            mergedBuildingPoints = points;
            this.mergedBuildingType = mergedBuildingType;
            ShowRangeText();
        }

        public void SetBuildingRangePoints(int points, BuildingType buildingType)
        {
            buildingPoints = points;
            this.buildingType = buildingType;
            ShowRangeText();
        }

        /// <summary>
        /// Hands this cell's range points to an animated range label that flies to builtCell when
        /// the building is placed.
        /// </summary>
        public void PrepareRangeLabelAnimation(HexCell cell, HexCell builtCell)
        {
            PointsRangeLabelAnimated rangeLabel = InWorldUiPoolingSystem.pointsLabelPoolingSystem.GetPooledPointsRangeLabelAnimated(cell, builtCell);
            rangeLabel.SetMergedBuildingRangePoints(mergedBuildingPoints, mergedBuildingType);
            rangeLabel.SetBuildingRangePoints(buildingPoints, buildingType);
            rangeLabel.SetFeatureRangePoints(featurePoints, feature);
            rangeLabel.SetBlockerRangePoints(blockerPoints, blocker);
            if (customPosition.HasValue)
            {
                rangeLabel.SetCustomPosition(customPosition.Value);
            }
        }

        protected override void Hide()
        {
            totalPoints = buildingPoints = featurePoints = blockerPoints = mergedBuildingPoints = 0;
            ShowText(0);
        }

        private void ShowRangeText()
        {
            ShowText(buildingPoints + featurePoints + blockerPoints + mergedBuildingPoints);
        }

        private void ShowText(int points)
        {
            if (pointsText != null)
            {
                pointsText.text = points > 0 ? "+" + points : points.ToString();
            }
        }
    }
}
