/*
 * A progress bar that measures points against PointsManager.TargetMapPoints, with two fill images
 * whose colors can be set as a pair.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SelviNia.UI {
    public class MapPointsProgressBar : ProgressBar {
        #region Inspector

        [SerializeField]
        private Image fillImage1;

        [SerializeField]
        private Image fillImage2;

        #endregion



        #region Protected

        public override float GetTargetProgressFromPoints(int points) {
            // A target of zero or less gives 0. Other results are not clamped, so 150 of 100 gives
            // 1.5.
            if (PointsManager.TargetMapPoints > 0) {
                return (float)points / PointsManager.TargetMapPoints;
            }

            return 0;
        }

        public void SetFillImageColors(Color color1, Color color2) {
            // Colors are applied only when both images are assigned; otherwise neither changes.
            if (fillImage1 != null && fillImage2 != null) {
                fillImage1.color = color1;
                fillImage2.color = color2;
            }
        }

        #endregion
    }
}
