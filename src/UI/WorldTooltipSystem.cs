/*
 * Highlights one map cell at a time and asks the game menu to show its tooltip rows at the cell's
 * screen point plus an offset. currentCell remembers the highlighted cell, so moving to another
 * cell removes the old highlight first. Rows are built from the configurations in a fixed order:
 * building, merged building, feature, then biome.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Map;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Tooltip for a cell of the map: highlights the cell and lists what stands on it (building,
    /// merged building, feature) and its biome in the world tooltip panel, next to the cell.
    /// </summary>
    public class WorldTooltipSystem : MonoBehaviour
    {
        /// <summary>
        /// One row of the world tooltip.
        /// </summary>
        [Serializable]
        public class TooltipInstance
        {
            public string locaId;
            public Sprite icon;

            public TooltipInstance(string locaId, Sprite icon)
            {
                this.locaId = locaId;
                this.icon = icon;
            }
        }

        [SerializeField] private Color highlightColor = Color.white;
        [SerializeField, Tooltip("Screen offset of the tooltip from the cell")] private Vector2 screenOffset = new Vector2(20, 20);

        /// <summary>
        /// This is the cell highlighted last, or null after it has been hidden.
        /// </summary>
        private HexCell currentCell;

        /// <summary>
        /// activeState is passed on as the cell's feature visibility while highlighted.
        /// </summary>
        public void ShowTooltipAndHighlight(HexCell hexCell, bool activeState)
        {
            if (hexCell == null)
                return;

            // Showing the same cell again re-highlights it without clearing it first.
            if (currentCell != null && currentCell != hexCell)
                currentCell.Highlight(false, highlightColor);
            currentCell = hexCell;
            hexCell.Highlight(true, highlightColor, activeState);

            // For example, a cell at screen point (400, 300) with the default offset puts the
            // tooltip at (420, 320). Without a main camera the tooltip sits at the offset itself.
            Vector2 position = screenOffset;
            if (Camera.main != null)
                position += (Vector2)Camera.main.WorldToScreenPoint(hexCell.transform.position);

            Game.currentGame.gameMenu.ShowWorldTooltip(GetTooltipInstances(hexCell), position);
        }

        public void HideTooltipAndHighlight(HexCell hexCell, bool activeState)
        {
            if (hexCell != null)
                hexCell.Highlight(false, highlightColor, activeState);
            // When another cell is passed, currentCell stays set, but the panel is still hidden.
            if (currentCell == hexCell)
                currentCell = null;

            Game.currentGame.gameMenu.HideWorldTooltip();
        }

        private static List<TooltipInstance> GetTooltipInstances(HexCell hexCell)
        {
            List<TooltipInstance> instances = new List<TooltipInstance>();

            // Building and merged building rows are added only when a configuration entry exists.
            // The feature and biome rows are always added, with a null icon when their entry is
            // missing.
            if (hexCell.BuildingType != BuildingType.None)
            {
                Building building = Configurations._configs.buildings.GetBuildingByType(hexCell.BuildingType);
                if (building != null)
                    instances.Add(new TooltipInstance(building.BuildingLoca, building.Image));
            }

            if (hexCell.MergedBuildingType != MergedBuildingType.None)
            {
                MergedBuilding mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(hexCell.MergedBuildingType);
                if (mergedBuilding != null)
                    instances.Add(new TooltipInstance(mergedBuilding.MergedBuildingLoca, mergedBuilding.Image));
            }

            if (hexCell.CurrentFeatureType != HexCellFeature.None)
            {
                MapFeature feature = Configurations._configs.mapFeatures.GetMapFeatureByType(hexCell.CurrentFeatureType);
                instances.Add(new TooltipInstance(hexCell.CurrentFeatureType.ToLocaId(), feature != null ? feature.Image : null));
            }

            MapBiome biome = Configurations._configs.mapBiomes.GetBiomeByType(hexCell.CurrentBiome);
            // The biome row is always added last, so the list is never empty and the panel always
            // opens.
            instances.Add(new TooltipInstance(hexCell.CurrentBiome.ToLocaId(), biome != null ? biome.Image : null));

            return instances;
        }
    }
}
