/*
 * Overlay label for one map cell during a building preview. It lists at most one entry each for
 * building, feature, blocker and merged-building points. Show fetches the preview data for its
 * index from PreviewSystem, then SetData fills the serialized slots front to back in that fixed
 * order and hides the rest. Values are tinted by sign with the configured colors. The cell's world
 * position is kept for GetWorldPosition.
 */
using TMPro;
using SelviNia.Configs;
using UnityEngine;
using SelviNia.Gameplay;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class UIInfluenceElement : UIOverlayCellElement
    {
        /// <summary>
        /// Up to four slots can be filled at once, so fewer slots than non-zero point kinds would
        /// overrun the array.
        /// </summary>
        [SerializeField] private Influence[] influences;

        /// <summary>
        /// Defaults only; Awake replaces both with the configured preview colors.
        /// </summary>
        private Color positiveColor = Color.green;
        private Color negativeColor = Color.red;

        private Vector3 worldPosition = Vector3.zero;

        /// <summary>
        /// Number of slots filled for the current cell. It is reset in SetData and also serves as
        /// the index of the next free slot.
        /// </summary>
        private int activeCount = 0;

        private void Awake()
        {
            positiveColor = Configurations._configs.buildingPreviewSettings.uiPositivePreviewPointsColor;
            negativeColor = Configurations._configs.buildingPreviewSettings.uiNegativePreviewPointsColor;
        }

        public override void Show(bool state, int index)
        {
            // The data is refreshed before the base Show runs, so the content matches the new
            // index when it appears.
            SetData(PreviewSystem.GetInflunceCellData(index));
            base.Show(state, index);
        }

        public override void SetPosition(Vector2 position)
        {
            transform.position = position;
        }

        public override Vector3 GetWorldPosition()
        {
            return worldPosition;
        }

        private void SetData(PreviewSystem.InflunceCellData data)
        {
            activeCount = 0;
            worldPosition = data.GetPosition();
            SetBuilding(data);
            SetFeature(data);
            SetBlocker(data);
            SetMergedBuilding(data);

            // Slots from activeCount onward are switched off; with two kinds set and four slots,
            // slots 2 and 3 are hidden.
            DisableUnusedInfluenceContainer();
        }

        private void DisableUnusedInfluenceContainer()
        {
            for (int i = activeCount; i < influences.Length; i++)
            {
                influences[i].SetContainerState(false);
            }
        }

        private void SetBuilding(PreviewSystem.InflunceCellData data)
        {
            if (data.buildingPoints != 0 || data.keepPoints != 0)
            {
                BuildingType type = data.cell.BuildingType;

                Sprite sprite = null;
                // A cell without a building still gets a slot, with a null sprite.
                if (type != BuildingType.None)
                {
                    sprite = Configurations._configs.buildings.GetBuildingByType(type).BakedImage;
                }

                // Building points take precedence over keep points. buildingPoints 0 with
                // keepPoints 3 shows 3, while -2 with keepPoints 3 shows -2. The result is never 0
                // here.
                int points = data.buildingPoints == 0 ? data.keepPoints : data.buildingPoints;
                Color color = points > 0 ? positiveColor : negativeColor;

                influences[activeCount].Update(true, points.ToString(), color, sprite);
                activeCount++;
            }
        }

        private void SetFeature(PreviewSystem.InflunceCellData data)
        {
            if (data.featurePoints != 0)
            {
                HexCellFeature type = data.cell.CurrentFeatureType;

                Sprite sprite = null;
                if (type != HexCellFeature.None)
                {
                    sprite = Configurations._configs.mapFeatures.GetMapFeatureByType(type).BakedImage;
                }

                Color color = data.featurePoints > 0 ? positiveColor : negativeColor;

                influences[activeCount].Update(true, data.featurePoints.ToString(), color, sprite);
                activeCount++;
            }
        }

        private void SetBlocker(PreviewSystem.InflunceCellData data)
        {
            if (data.blockerPoints != 0)
            {
                HexCellFeature type = data.cell.BlockerType;

                Sprite sprite = null;
                if (type != HexCellFeature.None)
                {
                    sprite = Configurations._configs.mapFeatures.GetMapFeatureByType(type).BakedImage;
                }

                Color color = data.blockerPoints > 0 ? positiveColor : negativeColor;

                influences[activeCount].Update(true, data.blockerPoints.ToString(), color, sprite);
                activeCount++;
            }
        }

        private void SetMergedBuilding(PreviewSystem.InflunceCellData data)
        {
            if (data.mergedBuildingPoints != 0)
            {
                MergedBuildingType type = data.cell.MergedBuildingType;

                Sprite sprite = null;
                if (type != MergedBuildingType.None)
                {
                    sprite = Configurations._configs.mergedBuildings.GetMergedBuildingByType(type).BakedImage;
                }

                Color color = data.mergedBuildingPoints > 0 ? positiveColor : negativeColor;

                influences[activeCount].Update(true, data.mergedBuildingPoints.ToString(), color, sprite);
                activeCount++;
            }
        }

        /// <summary>
        /// One serialized slot holding a container, an icon and a number. Its setters write only
        /// when the value differs from the current one.
        /// </summary>
        [System.Serializable]
        private class Influence
        {
            [SerializeField] private GameObject container;
            [SerializeField] private Image image;
            [SerializeField] private TextMeshProUGUI textField;

            public void Update(bool state, string text, Color textColor, Sprite sprite)
            {
                SetContainerState(state);
                SetText(text, textColor);
                SetSprite(sprite);
            }

            public void SetContainerState(bool state)
            {
                if(container.activeSelf != state)
                {
                    container.SetActive(state);
                }
            }

            public void SetText(string text, Color color)
            {
                SetTextColor(color);
                textField.text = text;
            }

            public void SetSprite(Sprite sprite) 
            {   
                if (image.sprite != sprite) 
                { 
                    image.sprite = sprite; 
                }
            }

            private void SetTextColor(Color color)
            {
                if (textField.color != color)
                {
                    textField.color = color;
                }
            }
        }
    }
}
