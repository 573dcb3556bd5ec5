/*
 * Shows a spawn-feature reward as the feature's sprite and range number, with a tooltip that names
 * the feature through a Feature loca tag.
 */
#region

using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SelviNia.UI {
    public class MergedBuildingSpawnReward : MonoBehaviour {
        #region Inspector

        [SerializeField]
        private string tooltipLocaId = "ui_effects_spawn_features";

        [SerializeField]
        private Image featureImage;

        [SerializeField]
        private TextMeshProUGUI rangeText;

        [SerializeField]
        private TooltipTrigger tooltipTrigger;

        #endregion



        public void Initialize(RangeReward rangeReward) {
            // Applies only with a positive range and a real feature; otherwise nothing is changed
            // and the existing sprite, text and tooltip stay as they are.
            if (rangeReward.range > 0 && rangeReward.feature != HexCellFeature.None) {
                var feature = Configurations._configs.mapFeatures.GetMapFeatureByType(rangeReward.feature);

                featureImage.sprite = feature.Image;
                rangeText.text = rangeReward.range.ToString();

                // The feature's loca ID fills the Feature tag in the tooltip text.
                var tags = new[] {
                    new LocaTagStyle {
                        locaID = feature.FeatureType.ToLocaId(), locaTagType = LocaTagType.Feature
                    }
                };

                tooltipTrigger.OverrideLocaId(tooltipLocaId);
                tooltipTrigger.OverrideLocaParams(tags);
            }
        }
    }
}
