/*
 * Shows the center of a building preview: the total points, colored by their quality against the
 * points budget, and the biome points with the biome icon. Show(true) does not show the element
 * right away. It records the index and world position and waits for
 * PreviewSystem.onCompleteUpdateData. When that event fires, the handler unsubscribes, fills the
 * data and makes the element visible through the base Show(bool). Show(false) drops the
 * subscription and hides the element.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    public class UIPreviewCenterElement : UIOverlayCellElement
    {
        [System.Serializable]
        private struct QualityColors
        {
            public PointsQuality quality;
            public Color color;
        }

        [Header("Total Amount")]
        [SerializeField] private TextMeshProUGUI totalAmountField;
        [SerializeField] private Image totalAmountBorder;
        /// <summary>
        /// Maps each points quality to a color, filled in the Inspector; a quality with no entry
        /// falls back to the default color.
        /// </summary>
        [SerializeField] private List<QualityColors> qualityColors = new List<QualityColors>();
        private Color defaultTotalPointsColor = Color.white;
        private Color totalNegativePointsColor = Color.white;

        [Header("Biome")]
        [SerializeField] private GameObject biomeContainer;
        [SerializeField] private Image biomeImage;
        [SerializeField] private TextMeshProUGUI biomeAmountField;

        private Vector3 worldPosition = Vector3.zero;

        private void Awake()
        {
            defaultTotalPointsColor = Configurations._configs.buildingPreviewSettings.uiDefaultTotalPointsColor;
            totalNegativePointsColor = Configurations._configs.buildingPreviewSettings.uiNegativeTotalPointsColor;
        }

        public override void Show(bool state, int index)
        {
            if (state)
            {
                childIndex = index;

                worldPosition = PreviewSystem.GetInflunceCellData(index).GetPosition();

                // The element becomes visible only after PreviewSystem finishes updating its data,
                // so it never shows a stale total.
                PreviewSystem.onCompleteUpdateData += OnCompleteUpdateData;
            }
            else
            {
                PreviewSystem.onCompleteUpdateData -= OnCompleteUpdateData;
                // Passes the stored childIndex, so hiding keeps the index recorded by the last
                // Show(true).
                base.Show(state, childIndex);
            }
        }

        private void OnCompleteUpdateData()
        {
            // Unsubscribing first makes the handler run once for each Show(true).
            PreviewSystem.onCompleteUpdateData -= OnCompleteUpdateData;
            SetCenterData();
            // Resolves to the base Show(bool), which activates the GameObject; this class does not
            // override it.
            Show(true);
        }

        public override void SetPosition(Vector2 position)
        {
            transform.position = position;
        }

        public override Vector3 GetWorldPosition()
        {
            return worldPosition;
        }




        private void SetCenterData()
        {
            SetBiome();
            SetTotalPoints();
        }


        private void SetTotalPoints()
        {
            int points = PreviewSystem.GetTotalPoints();
            Color color = GetColor(points);

            totalAmountField.text = points.ToString();

            totalAmountBorder.color = color;
            totalAmountField.color = color;
        }

        private PointsQuality GetCurrentPointsQuality(int points, int pointsBudget)
        {
            return Configurations._configs.buildings.GetPointsQuality(points, pointsBudget);
        }

        private Color GetColor(int points)
        {
            // For example, 5 points against a budget of 10 take the color mapped to that quality
            // in the config. -3 points give the negative color. 0 or more points with a budget of
            // 0 keep the default color.
            Color color = defaultTotalPointsColor;

            int pointsBudget = PreviewSystem.GetPointsBudget();

            if (points >= 0 && pointsBudget > 0)
            {
                PointsQuality quality = GetCurrentPointsQuality(points, pointsBudget);
                
                for (int i = 0; i < qualityColors.Count; i++)
                {
                    if (qualityColors[i].quality == quality)
                    {
                        return qualityColors[i].color;
                    }
                }
            }
            else if (points < 0)
            {
                return totalNegativePointsColor;
            }

            return color;
        }

        private void SetBiome()
        {
            int biomePoints = PreviewSystem.GetBiomePoints();
            PreviewSystem.InflunceCellData data = PreviewSystem.GetInflunceCellData(childIndex);

            // Zero biome points get the positive color, but the container is hidden then.
            Color color = Configurations._configs.buildingPreviewSettings.uiPositivePreviewPointsColor;

            if (biomePoints < 0)
            {
                color = Configurations._configs.buildingPreviewSettings.uiNegativePreviewPointsColor;
            }

            biomeAmountField.text = biomePoints.ToString();

            if (biomeAmountField.color != color)
            {
                biomeAmountField.color = color;
            }

            // Uses the biome of the cell at the index stored by Show(true), and assigns the sprite
            // on every update.
            biomeImage.sprite = Configurations._configs.mapBiomes.GetBiomeByType(data.cell.CurrentBiome).BakedImage;
            SetBiomeContainerState(biomePoints != 0);
        }

        private void SetBiomeContainerState(bool state)
        {
            if (biomeContainer.activeSelf != state)
            {
                biomeContainer.SetActive(state);
            }
        }
    }
}
