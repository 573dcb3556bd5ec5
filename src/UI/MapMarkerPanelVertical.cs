/*
 * Vertical marker panel, reachable as a scene singleton, with helpers that set which marker
 * buttons appear selected.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using SelviNia.Configs;
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    public class MapMarkerPanelVertical: MapMarkerPanel
    {
        private static MapMarkerPanelVertical instance;
        /// <summary>
        /// Awake sets the instance; while it is null, for example before Awake or after this panel
        /// is destroyed, the getter searches the scene again.
        /// </summary>
        public static MapMarkerPanelVertical Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = GameObject.FindObjectOfType<MapMarkerPanelVertical>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cleared so the getter does not return a destroyed panel.
            instance = null;
        }

        public override void SelectMarker(MapMarkerType markerType)
        {
            base.SelectMarker(markerType);
        }

        public void DeselectAllMarkerButtons()
        {
            for (int i = 0; i < mapMarkerButtons.Length; i++)
            {
                mapMarkerButtons[i].SelectMarkerButton(false);
            }
        }

        public void SetMarkerButtonActive(MapMarkerType markerType)
        {
            for (int i = 0; i < mapMarkerButtons.Length; i++)
            {
                // Buttons whose MarkerType matches are selected, and all other buttons are
                // deselected.
                mapMarkerButtons[i].SelectMarkerButton(mapMarkerButtons[i].MarkerType == markerType);
            }
        }
    }
}
