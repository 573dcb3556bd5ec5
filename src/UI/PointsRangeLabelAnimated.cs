/*
 * Stores the range points one cell gives to a placement as four parts and shows their sum for a
 * moment before freeing itself. The setters keep only the numbers; their type arguments are not
 * stored. PlayAnimations writes the text and starts a timed HidePooledObject. Hide clears Origin,
 * the parts and the text.
 */
using System.Collections;
using SelviNia.Configs;
using SelviNia.Map;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// The range points of one cell for a building placed at Origin, shown when the range wave
    /// reaches the building and then handed back to the pool.
    /// </summary>
    public class PointsRangeLabelAnimated : PooledUiElement
    {
        [SerializeField] private TextMeshProUGUI pointsText;
        [SerializeField] private float showDuration = 1f;

        private int mergedBuildingPoints;
        private int buildingPoints;
        private int featurePoints;
        private int blockerPoints;

        public HexCell Origin { get; set; }

        /// <summary>
        /// For example, parts 2, 3, 0 and -1 sum to 4, which is shown as "+4".
        /// </summary>
        public int RangePoints => mergedBuildingPoints + buildingPoints + featurePoints + blockerPoints;

        /// <summary>
        /// This can be true while RangePoints is 0; for example, parts 2 and -2 cancel in the sum
        /// but still count here.
        /// </summary>
        public bool HasRangePoints => mergedBuildingPoints != 0 || buildingPoints != 0 || featurePoints != 0 || blockerPoints != 0;

        public override HexCell GetHexCell()
        {
            return _hexCell;
        }

        public override void SetHexCell(HexCell hexCell)
        {
            _hexCell = hexCell;
        }

        public void SetMergedBuildingRangePoints(int points, MergedBuildingType mergedBuildingType)
        {
            mergedBuildingPoints = points;
        }

        public void SetBuildingRangePoints(int points, BuildingType buildingType)
        {
            buildingPoints = points;
        }

        public void SetFeatureRangePoints(int points, HexCellFeature feature)
        {
            featurePoints = points;
        }

        public void SetBlockerRangePoints(int points, HexCellFeature blocker)
        {
            blockerPoints = points;
        }

        /// <summary>
        /// Shows the points for a moment, then frees the label.
        /// </summary>
        public void PlayAnimations()
        {
            if (pointsText != null)
            {
                // Positive sums get a "+" prefix; zero and negative sums print as they are, for
                // example -2 as "-2".
                pointsText.text = RangePoints > 0 ? "+" + RangePoints : RangePoints.ToString();
            }
            // No other code in this class hides the label; it frees itself after showDuration.
            StartCoroutine(HideAfter(showDuration));
        }

        private IEnumerator HideAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            HidePooledObject();
        }

        protected override void Hide()
        {
            // Origin is cleared so a reused label does not keep the previous placement's cell.
            Origin = null;
            mergedBuildingPoints = buildingPoints = featurePoints = blockerPoints = 0;
            if (pointsText != null)
            {
                pointsText.text = string.Empty;
            }
        }
    }
}
