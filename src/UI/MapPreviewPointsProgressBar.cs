/*
 * A preview bar that shows progress only in Challenge mode, as points divided by the challenge's
 * Gold ranking value.
 */
#region

using SelviNia.Gameplay;

#endregion

namespace SelviNia.UI {
    public class MapPreviewPointsProgressBar : ProgressBar {
        #region Protected

        public override float GetTargetProgressFromPoints(int points) {
            switch (GameData.loadedData.GetCurrentGameMode()) {
                case GameMode.Free:
                case GameMode.MultiplayerVS:
                // These modes have no goal, and any mode not listed also reaches the final return
                // 0.
                case GameMode.MultiplayerCoop: return 0;
                case GameMode.Challenge: {
                    var targetValue = GameData
                        .loadedData
                        .challengeData
                        .GetChallengeRankingValue(Configs.MapRanking.Gold);

                    // For example, 300 points against a Gold value of 600 gives 0.5; the result is
                    // not clamped.
                    return (float)points / targetValue;
                }
            }

            return 0;
        }

        #endregion
    }
}
