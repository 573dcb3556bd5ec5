/*
 * Shows one cell's influence during a building preview: the points contributed by the cell's
 * building (or keep), feature, blocker and merged building. Each category has its own container
 * with an icon and a colored number. Show pulls this cell's data from PreviewSystem by index
 * before the base Show runs. Awake hides all containers, and each one is shown only when its
 * category has non-zero points. The world position from the data is kept and returned by
 * GetWorldPosition.
 */
using SelviNia.Configs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    public class UIBuildingInfluenceElement : UIOverlayCellElement
    {
        [Header("Content")]
        [SerializeField] private RectTransform content;
        [SerializeField] private CanvasGroup rootCanvasGroup;

        [Header("Feature")]
        [SerializeField] private Image featureImage;
        [SerializeField] private TextMeshProUGUI featureAmount;
        [SerializeField] private GameObject featureContainer;

        [Header("Blocker")]
        [SerializeField] private Image blockerImage;
        [SerializeField] private TextMeshProUGUI blockerAmount;
        [SerializeField] private GameObject blockerContainer;

        [Header("Building")]
        [SerializeField] private Image buildingImage;
        [SerializeField] private Image buildingBackground;
        [SerializeField] private TextMeshProUGUI buildingAmount;
        [SerializeField] private GameObject buildingContainer;

        [Header("Merged Building")]
        [SerializeField] private Image mergedBuildingImage;
        [SerializeField] private Image mergedBuildingBackground;
        [SerializeField] private TextMeshProUGUI mergedBuildingAmount;
        [SerializeField] private GameObject mergedBuildingContainer;

        /// <summary>
        /// Placeholders; Awake replaces both with the colors from the preview settings config.
        /// </summary>
        private Color positiveColor = Color.green;
        private Color negativeColor = Color.red;
        private Vector3 worldPosition = Vector3.zero;

        private void Awake()
        {
            positiveColor = Configurations._configs.buildingPreviewSettings.uiPositivePreviewPointsColor;
            negativeColor = Configurations._configs.buildingPreviewSettings.uiNegativePreviewPointsColor;

            featureContainer.SetActive(false);
            buildingContainer.SetActive(false);
            mergedBuildingContainer.SetActive(false);
            blockerContainer.SetActive(false);
        }

        public override void Show(bool state, int index)
        {
            // The data is filled in before the base Show sets childIndex and changes visibility,
            // so the element never appears with stale numbers.
            SetData(PreviewSystem.GetInflunceCellData(index));
            base.Show(state, index);
        }

        public override void SetPosition(Vector2 position)
        {
            // Sets the world-space transform position, unlike the base class, which sets
            // anchoredPosition.
            transform.position = position;
        }

        public override Vector3 GetWorldPosition()
        {
            return worldPosition;
        }

        private void SetData(PreviewSystem.InflunceCellData data)
        {
            worldPosition = data.GetPosition();

            SetBuilding(data);
            SetFeature(data);
            SetBlocker(data);
            SetMergedBuilding(data);
        }

        private void SetBuilding(PreviewSystem.InflunceCellData data)
        {
            // Keep points are shown only when building points are zero: buildingPoints 0 with
            // keepPoints 3 shows 3, while buildingPoints -2 with keepPoints 3 shows -2.
            if (data.buildingPoints != 0 || data.keepPoints != 0)
            {
                BuildingType type = data.cell.BuildingType;

                // With no building type, the previous sprite stays and only the number and
                // container update.
                if (type != BuildingType.None)
                {
                    Building building = Configurations._configs.buildings.GetBuildingByType(type);

                    // The sprite is assigned only when it differs from the current one.
                    if (buildingImage.sprite != building.BakedImage)
                    {
                        buildingImage.sprite = building.BakedImage;
                    }
                }

                SetText(buildingAmount, data.buildingPoints == 0 ? data.keepPoints : data.buildingPoints);

                SetContainerState(buildingContainer, true);

                return;
            }

            SetContainerState(buildingContainer, false);
        }

        private void SetFeature(PreviewSystem.InflunceCellData data)
        {
            if (data.featurePoints != 0)
            {
                HexCellFeature type = data.cell.CurrentFeatureType;

                // A Default feature keeps the previous icon while still showing the points.
                if (type != HexCellFeature.Default)
                {
                    MapFeature feature = Configurations._configs.mapFeatures.GetMapFeatureByType(type);

                    if (featureImage.sprite != feature.BakedImage)
                    {
                        featureImage.sprite = feature.BakedImage;
                    }

                }

                SetText(featureAmount, data.featurePoints);

                SetContainerState(featureContainer, true);

                return;
            }

            SetContainerState(featureContainer, false);
        }

        private void SetBlocker(PreviewSystem.InflunceCellData data)
        {
            if (data.blockerPoints != 0)
            {
                // Uses the cell's BlockerType, which shares the HexCellFeature enum and config
                // with features.
                HexCellFeature type = data.cell.BlockerType;

                if (type != HexCellFeature.Default)
                {
                    MapFeature feature = Configurations._configs.mapFeatures.GetMapFeatureByType(type);

                    if (blockerImage.sprite != feature.BakedImage)
                    {
                        blockerImage.sprite = feature.BakedImage;
                    }
                }

                SetText(blockerAmount, data.blockerPoints);
                SetContainerState(blockerContainer, true);

                return;
            }

            SetContainerState(blockerContainer, false);
        }

        private void SetMergedBuilding(PreviewSystem.InflunceCellData data)
        {
            if (data.mergedBuildingPoints != 0)
            {

                MergedBuildingType type = data.cell.MergedBuildingType;

                // With MergedBuildingType.None, the previous sprite is left in place.
                if (type != MergedBuildingType.None)
                {
                    MergedBuilding merged = Configurations._configs.mergedBuildings.GetMergedBuildingByType(type);

                    if (mergedBuildingImage.sprite != merged.BakedImage)
                    {
                        mergedBuildingImage.sprite = merged.BakedImage;
                    }
                }

                SetText(mergedBuildingAmount, data.mergedBuildingPoints);

                SetContainerState(mergedBuildingContainer, true);

                return;
            }

            SetContainerState(mergedBuildingContainer, false);
        }

        private void SetContainerState(GameObject container, bool state)
        {
            // Calls SetActive only when the state actually changes.
            if (container.activeSelf != state)
            {
                container.SetActive(state);
            }
        }
        
        private void SetText(TextMeshProUGUI textField, int points)
        {
            // Callers pass only non-zero values, so the sign alone picks the color: 4 uses the
            // positive color and -1 the negative color.
            SetTextColor(textField, points > 0 ? positiveColor : negativeColor);

            textField.text = points.ToString();
        }

        private void SetTextColor(TextMeshProUGUI textField, Color color)
        {
            if (textField.color != color)
            {
                textField.color = color;
            }
        }
    }
}
