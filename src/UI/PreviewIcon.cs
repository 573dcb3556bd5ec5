/*
 * Shows a building preview: the sprite, an optional background color and an optional quality frame
 * matching the building value. It also offers a tooltip loca override and an event for newly
 * unlocked buildings.
 */
#region

using System.Collections.Generic;
using SelviNia.Configs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

#endregion

namespace SelviNia.UI {
    public class PreviewIcon : MonoBehaviour {
        #region Inspector

        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the old field name "image".
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("image")]
        private Image buildingImage;

        [SerializeField]
        private Image buildingBackground;

        [SerializeField]
        private TooltipTrigger tooltipTrigger;

        [SerializeField]
        private bool adjustBackGroundColor = true;

        [SerializeField]
        private bool showQualityFrames;

        /// <summary>
        /// Each entry pairs a frame object with the building value that shows it.
        /// </summary>
        [SerializeField]
        private List<QualityFrame> qualityFrames = new();

        [SerializeField]
        private UnityEvent onNewlyUnlockedEvent;

        #endregion



        public void SetTooltipLoca(string locaId) {
            tooltipTrigger.OverrideLocaId(locaId);
        }

        public void SetImageAndBackgroundColor(Sprite sprite, Color color, BuildingValue buildingValue) {
            buildingImage.sprite = sprite;
            // The image is activated on every call, so an image hidden earlier becomes visible
            // again.
            buildingImage.gameObject.SetActive(true);

            // When this is off, the color argument is ignored and the background is left
            // untouched.
            if (adjustBackGroundColor) {
                buildingBackground.color = color;
                buildingBackground.gameObject.SetActive(true);
            }

            if (showQualityFrames) {
                // Every frame whose value matches is shown and all others are hidden; if none
                // matches, no frame is visible.
                foreach (var frame in qualityFrames) {
                    frame.frame.SetActive(frame.buildingValue == buildingValue);
                }
            }
        }

        public void TriggerNewlyUnlockedEvent() {
            onNewlyUnlockedEvent?.Invoke();
        }
    }
}
