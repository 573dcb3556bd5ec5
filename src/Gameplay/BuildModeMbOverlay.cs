/*
 * Highlights the cells covered by built merged buildings whose merged types the previewed
 * building's merged-building influence list marks for highlighting. When the elements are created,
 * it reads its color from the configuration, builds a table from every configured building type to
 * its highlighted merged types, and subscribes to the game's preview events. A preview, an active
 * turn or a change by another player shows the cells of every matching merged building;
 * deselecting hides every element. Unlike single buildings, each merged building can span several
 * hex cells, and all of them are shown.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class BuildModeMbOverlay : UiMapOverlay3D
    {
        private Color highValueBuildingsColor = Color.blue;
        /// <summary>
        /// Keyed by the previewed building's type cast to int, while the values are merged building
        /// types; filled once in CreateElements.
        /// </summary>
        private Dictionary<int, List<MergedBuildingType>> highlightedInfluenceTable = new Dictionary<int, List<MergedBuildingType>>();

        protected override void CreateElements()
        {
            // Set before base.CreateElements, so any element initialized during that call uses the
            // configured merged-building color instead of blue.
            highValueBuildingsColor = Configurations._configs.buildingPreviewSettings.colorRangeMergedBuildingPositive;
            base.CreateElements();
            CreateHighlightedInfluenceTable();
            // The turn and other-player events reuse OnCreatePreview, so they too supply a
            // Building, and a null one does nothing.
            Game.currentGame.onCreatePreview += OnCreatePreview;
            Game.currentGame.onDeselectPreview += OnDeselectPreview;
            Game.currentGame.onGetsTurnActive += OnCreatePreview;
            Game.currentGame.onChangesByOtherPlayer += OnCreatePreview;
        }
        
        private void CreateHighlightedInfluenceTable()
        {
            Building[] buildings = Configurations._configs.buildings.GetAllBuildings();
            for (int i = 0; i < buildings.Length; i++)
            {
                // TryAdd keeps the first entry for a building type that appears more than once in
                // the configuration.
                highlightedInfluenceTable.TryAdd((int)buildings[i].BuildingType, GetHighlightedBuildings(buildings[i]));
            }
        }

        private void OnCreatePreview(Building building)
        {
            // Ignored while the overlay is inactive or when no building is given.
            if (IsActive && building != null)
            {
                // Example: if the previewed type highlights merged type M and two M are built,
                // covering three cells each, up to six cells are shown.
                List<BuiltMergedBuilding> cachedBuildings = GetBuiltMergedBuildingsCached(GetHighlightedMergedBuildingsCached(building.BuildingType));
                for (int buildingIndex = 0; buildingIndex < cachedBuildings.Count; buildingIndex++)
                {
                    List<HexCell> hexCells = cachedBuildings[buildingIndex].GetHexCells();
                    // A merged building with no cell list is skipped, and so is a cell without an
                    // overlay element.
                    if (hexCells != null)
                    {
                        for (int i = 0; i < hexCells.Count; i++)
                        {
                            if (elements.TryGetValue(hexCells[i], out IOverlayCell overlayElement))
                            {
                                // Cells shown by an earlier preview are not hidden here; only
                                // OnDeselectPreview hides them.
                                overlayElement.Show(true);
                            }
                        }
                    }
                }
            }
        }

        private void OnDeselectPreview()
        {
            if (IsActive)
            {
                foreach (var element in elements)
                {
                    element.Value.Show(false);
                }
            }
        }

        protected override void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            base.InitializeElement(hexCell, overlayElement);
            // Hidden at start but given the color now, so later Show(true) calls need none.
            overlayElement.Show(false, highValueBuildingsColor);
        }
        
        private List<BuiltMergedBuilding> GetBuiltMergedBuildingsCached(List<MergedBuildingType> highlightedBuildings)
        {
            List<BuiltMergedBuilding> builtBuildings = new List<BuiltMergedBuilding>();
            for (int i = 0; i < highlightedBuildings.Count; i++)
            {
                // Null means none of that merged type is built; results go into a new list, so the
                // data's lists are left unchanged.
                List<BuiltMergedBuilding> buildings = GameData.loadedData.GetBuiltMergedBuildingsByTypeCached(highlightedBuildings[i]);
                if (buildings != null)
                {
                    builtBuildings.AddRange(buildings);
                }
            }
            return builtBuildings;
        }

        private List<MergedBuildingType> GetHighlightedMergedBuildingsCached(BuildingType buildingType)
        {
            if (highlightedInfluenceTable.TryGetValue((int)buildingType, out List<MergedBuildingType> cachedHighlightedBuildings))
            {
                return cachedHighlightedBuildings;
            }
            // Building types absent from the table get an empty list, so nothing is highlighted.
            return new List<MergedBuildingType>();
        }

        private List<MergedBuildingType> GetHighlightedBuildings(Building building)
        {
            List<MergedBuildingType> highlightedBuildings = new List<MergedBuildingType>();
            for (int i = 0; i < building.MergedBuildingInfluences.Count; i++)
            {
                // Only influences flagged highlight are collected, keeping their list order.
                if (building.MergedBuildingInfluences[i].highlight)
                {
                    highlightedBuildings.Add(building.MergedBuildingInfluences[i].mergedBuildingType);
                }
            }
            return highlightedBuildings;
        }
    }
}
