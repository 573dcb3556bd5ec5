/*
 * Draws a 2D map overlay with one icon per hex cell: the cell's feature icon, or its blocker icon
 * if there is none, taken from baked images in the map-feature config. CreateOverlay builds the
 * feature lookup and hooks the preview events before the base creates elements, because
 * InitializeElement calls SetIcon, which reads featuresTable. While a building preview is active,
 * per-cell preview callbacks hide or restore the icons of the hovered cell and the cells within
 * the building's range. Once an overlay update arrives during a preview, buildingPlaced freezes
 * that behaviour until the preview is deselected.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class ResourcesOverlay2D : UiMapOverlay2D
    {
        /// <summary>
        /// Keyed by feature type; Default entries are skipped, and TryAdd keeps the first entry for
        /// a type that appears twice.
        /// </summary>
        private Dictionary<HexCellFeature, MapFeature> featuresTable = new Dictionary<HexCellFeature, MapFeature>();
        
        private bool buildingPlaced = false;
        private Building previewBuildingData = null;
        private HexGrid hexGrid;
        /// <summary>
        /// Never assigned in this class, so it stays false and water features get no icon.
        /// </summary>
        private bool showWaterIcons;

        public override void CreateOverlay(Transform parent, RectTransform buttonContainer)
        {
            InitializeMapFeatures();
            InitializePreview();
            base.CreateOverlay(parent, buttonContainer);
        }

        protected override void InitializeElement(Map.HexCell hexCell, IOverlayCell overlayElement, int creationIndex)
        {
            base.InitializeElement(hexCell, overlayElement, creationIndex);
            
            SetIcon(hexCell, overlayElement);
        }

        public override void OnOverlayUpdate(HexCell hexCell)
        {
            // The first overlay update during an active preview marks the building as placed,
            // which stops preview-driven icon changes until OnDeselectPreview resets the flag.
            if (previewBuildingData != null)
            {
                buildingPlaced = true;
            }

            base.OnOverlayUpdate(hexCell);
            
            if (elements.TryGetValue(hexCell, out IOverlayCell overlayElement))
            {
                SetIcon(hexCell, overlayElement);
            }
        }

        private void InitializeMapFeatures()
        {
            MapFeatures features = Configurations._configs.mapFeatures;
            
            for (int i = 0; i < features.GetAllMapFeatures().Count; i++)
            {
                if (features.GetAllMapFeatures()[i].FeatureType != HexCellFeature.Default)
                {
                    featuresTable.TryAdd(features.GetAllMapFeatures()[i].FeatureType, features.GetAllMapFeatures()[i]);
                }
            }
        }

        private void InitializePreview()
        {
            // Ghost cells and half or third cells get no preview callback, so their icons never
            // react to previews.
            AddPreviewCallback();

            hexGrid = Game.currentGame.hexGrid;
            Game.currentGame.onCreatePreview += OnCreatePreview;
            Game.currentGame.onDeselectPreview += OnDeselectPreview;
        }

        private void AddPreviewCallback()
        {
            HexCell[] allCells = Game.currentGame.hexGrid.cells;

            for (int i = 0; i < allCells.Length; i++)
            {
                if (allCells[i] != null && !allCells[i].IsGhostCell && !allCells[i].IsHalfOrThirdCell)
                {
                    allCells[i].onPreview += OnHexcellPreview;
                }
            }
        }

        private void SetIcon(HexCell hexCell, IOverlayCell overlayElement)
        {
            // A feature icon wins over a blocker icon; if neither yields a sprite, the element is
            // hidden.
            if (TryGetIcon(hexCell.CurrentFeatureType, out Sprite icon))
            {
                overlayElement.Show(true);
                overlayElement.SwitchIcon(icon);

                return;
            }

            if(TryGetIcon(hexCell.BlockerType, out Sprite icon2))
            {
                overlayElement.Show(true);
                overlayElement.SwitchIcon(icon2);
                return;
            }

            overlayElement.Show(false);
        }

        private bool TryGetIcon(HexCellFeature hexCellFeature, out Sprite sprite)
        {
            sprite = null;

            // Water types are filtered out before the lookup, so they return false even when the
            // config has a sprite for them.
            if (showWaterIcons == false)
            {
                if (hexCellFeature == HexCellFeature.Water || hexCellFeature == HexCellFeature.Water_Upper)
                {
                    return false;
                }
            }

            if (featuresTable.TryGetValue(hexCellFeature, out MapFeature feature))
            {
                sprite = feature.BakedImage;
            }

            // Also catches a feature that was found but has no baked image assigned, through
            // Unity's null check on the Sprite.
            if (!sprite)
            {
                return false;
            }

            return true;
            
        }

        private void OnCreatePreview(Building building)
        {
            previewBuildingData = building;
        }

        private void OnDeselectPreview()
        {
            previewBuildingData = null;
            buildingPlaced = false;
        }

        private void OnHexcellPreview(HexCell hexCell, bool state)
        {
            // Preview callbacks stay subscribed while the overlay is inactive; they are simply
            // ignored then.
            if (IsActive)
            {
                SetStateForPreviewBuilding(hexCell, state);
                SetStateForRange(hexCell, state);
            }
        }

        private void SetStateForPreviewBuilding(HexCell hexCell, bool state)
        {
            if (elements.TryGetValue(hexCell, out IOverlayCell overlayElement))
            {
                // Once buildingPlaced is set, preview callbacks no longer touch the element.
                if (!buildingPlaced)
                {
                    // A true preview state restores the element's saved visibility, and false
                    // hides it temporarily without changing that saved state.
                    if (state)
                    {
                        overlayElement.RestoreState();
                    }
                    else
                    {
                        overlayElement.SetTempState(state);
                    }
                }
            }
        }

        private void SetStateForRange(HexCell hexCell, bool state)
        {
            // A range of 0 leaves only the hovered cell itself affected.
            if (previewBuildingData.Range == 0)
            {
                return;
            }

            List<HexCoordinates> rangeCoords = hexCell.GetCellCoordsInRange(previewBuildingData.Range);

            for (int i = 0; i < rangeCoords.Count; i++)
            {
                // Coordinates that resolve to no cell in the grid return null and are skipped.
                HexCell text = hexGrid.GetCell(rangeCoords[i]);

                if (text != null)
                {
                    SetStateForPreviewBuilding(text, state);
                }
            }
        }
    }
}
