/*
 * Draws a 3D map overlay with one feature icon per hex cell, using each feature's Image rather
 * than its baked image. It has no blocker fallback and no preview handling. The feature table must
 * be built before base.CreateOverlay creates elements, since InitializeElement calls SetIcon. It
 * also sets each element's depth from the height of its cell.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class ResourcesOverlay3D : UiMapOverlay3D
    {
        private MapFeatures mapFeatures;
        private Dictionary<HexCellFeature, MapFeature> featuresTable = new Dictionary<HexCellFeature, MapFeature>();

        public override void CreateOverlay(Transform parent, RectTransform buttonContainer)
        {
            InitializeMapFeatures();

            base.CreateOverlay(parent, buttonContainer);
        }

        private void InitializeMapFeatures()
        {
            mapFeatures = Configurations._configs.mapFeatures;

            // Default feature types are skipped, and TryAdd keeps the first entry per type.
            for (int i = 0; i < mapFeatures.GetAllMapFeatures().Count; i++)
            {
                if (mapFeatures.GetAllMapFeatures()[i].FeatureType != HexCellFeature.Default)
                {
                    featuresTable.TryAdd(mapFeatures.GetAllMapFeatures()[i].FeatureType, mapFeatures.GetAllMapFeatures()[i]);
                }
            }
        }

        protected override void InitializeElement(Map.HexCell hexCell, IOverlayCell overlayElement)
        {
            base.InitializeElement(hexCell, overlayElement);
            
            SetIcon(hexCell, overlayElement);
        }

        public override void OnOverlayUpdate(Map.HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);

            if (elements.TryGetValue(hexCell, out IOverlayCell overlayElement))
            {
                SetIcon(hexCell, overlayElement);
            }
        }

        protected override void SetCellPosition(IOverlayCell overlayElement, Map.HexCell hexCell)
        {
            Vector3 position = overlayElement.GetLocalPosition();

            // Depth follows cell height: a cell at local y 0.5 gives z -2.5, which stays under the
            // -1.9 cap.
            position.z = -(hexCell.transform.localPosition.y + 2);

            // A cell at local y -1 would give z -1, so the cap raises it to -1.9. An underwater
            // cell then moves to -2.0 before Z_Offset is subtracted.
            position.z = Mathf.Min(position.z, -1.9f);

            if (hexCell.IsUnderwater)
            {
                position.z += -0.1f;
            }

            position.z += -Z_Offset;

            overlayElement.SetLocalPosition(position);
        }

        private void SetIcon(Map.HexCell hexCell, IOverlayCell overlayElement)
        {
            if (TryGetIcon(hexCell.CurrentFeatureType, out Sprite icon))
            {
                overlayElement.Show(true);
                overlayElement.SwitchIcon(icon);
                return;
            }

            overlayElement.Show(false);
        }

        private bool TryGetIcon(HexCellFeature hexCellFeature, out Sprite sprite)
        {
            sprite = null;

            if (featuresTable.TryGetValue(hexCellFeature, out MapFeature feature))
            {
                sprite = feature.Image;
            }

            // A feature with no Image assigned hides the element, as an unmapped feature does.
            if (!sprite)
            {
                return false;
            }

            return true;
        }
    }
}
