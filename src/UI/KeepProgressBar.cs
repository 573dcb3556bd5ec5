/*
 * Shows keep-upgrade progress as the local player's points measured within the span between the
 * deck thresholds of the current and next keep upgrade step levels. A separate slider holds a
 * preview value that is set directly.
 */
#region

using System;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SelviNia.UI {
    public class KeepProgressBar : ProgressBar {
        #region Inspector

        [SerializeField]
        private Slider previewSlider;

        #endregion



        #region Public

        /// <summary>
        /// Only forwards to SetPreviewFillValue, which writes the slider value directly.
        /// </summary>
        public void SetPreviewValue(float progress) {
            SetPreviewFillValue(progress);
        }

        public void SetPreviewFillValue(float progress) {
            previewSlider.value = progress;
        }

        #endregion

        #region Protected

        /// <summary>
        /// Reports the total points, the points above the current threshold and the width of the
        /// step. For example, thresholds of 100 and 250 with 175 points give callback(175, 75,
        /// 150).
        /// </summary>
        protected override void OnScoreChanged(int points, Action<int, int, int> callback) {
            var currentStepLevel =
                Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().playerLevel;
            var nextStepLevel =
                Game.currentGame.localPlayer.GetNextKeepUpgradeStep().playerLevel;

            var currentScoreThreshold = GameHelper.GetDeckThreshholdForLevel(currentStepLevel);
            var nextScoreThreshold = GameHelper.GetDeckThreshholdForLevel(nextStepLevel);

            var currentPoints = points - currentScoreThreshold;
            var maxPoints = nextScoreThreshold - currentScoreThreshold;

            callback?.Invoke(points, currentPoints, maxPoints);
        }

        public override float GetTargetProgressFromPoints(int points) {
            // Returns 0 for one point or fewer, before reading any game state.
            if (points <= 1) {
                return 0;
            }

            var currentStepLevel =
                Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().playerLevel;
            var nextStepLevel =
                Game.currentGame.localPlayer.GetNextKeepUpgradeStep().playerLevel;

            var currentScoreThreshold = GameHelper.GetDeckThreshholdForLevel(currentStepLevel);
            var nextScoreThreshold = GameHelper.GetDeckThreshholdForLevel(nextStepLevel);

            float currentPoints = points - currentScoreThreshold;
            float maxPoints = nextScoreThreshold - currentScoreThreshold;

            // Guards the division when the next threshold is not above the current one. The result
            // is not clamped, so points below the current threshold give a negative progress.
            if (maxPoints <= 0) {
                return 0;
            }

            var progress = currentPoints / maxPoints;

            return progress;
        }

        #endregion
    }
}
