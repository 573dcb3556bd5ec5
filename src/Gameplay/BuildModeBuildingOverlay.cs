/*
 * Highlights the map cells of already built buildings whose types the previewed building's
 * influence list marks for highlighting. Creating the elements reads the highlight color from the
 * configuration, builds a table from every configured building type to its highlighted influence
 * types, and subscribes to the game's preview events. A preview, an active turn or a change by
 * another player shows the matching cells, and deselecting the preview hides every element. A
 * previewed type is resolved through the table to built buildings in the loaded game data, and
 * each of those to its single hex cell.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class BuildModeBuildingOverlay : UiMapOverlay3D
    {
        private Color highValueBuildingsColor = Color.blue;
        /// <summary>
        /// Keyed by building type cast to int; filled once in CreateElements and only read
        /// afterwards.
        /// </summary>
        private Dictionary<int, List<BuildingType>> highlightedInfluenceTable = new Dictionary<int, List<BuildingType>>();

        protected override void CreateElements()
        {
            // The configured color replaces the blue default before base.CreateElements runs, so
            // any element initialized during that call gets the configured color.
            highValueBuildingsColor = Configurations._configs.buildingPreviewSettings.colorRangeBuildingPositiveHighlighted;
            base.CreateElements();
            CreateHighlightedInfluenceTable();
            // Turn activation and changes by another player reuse OnCreatePreview, so they also
            // pass a Building; a null one is ignored there.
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
                // TryAdd keeps the first entry when two configured buildings share a type, and
                // later ones are dropped.
                highlightedInfluenceTable.TryAdd((int)buildings[i].BuildingType, GetHighlightedBuildings(buildings[i]));
            }
        }

        private void OnCreatePreview(Building building)
        {
            // Nothing happens while the overlay is inactive or when the event carries no building.
            if (IsActive && building != null)
            {
                // Example: if the previewed type highlights types A and B, and two A and one B are
                // built, three cells are shown; cells shown earlier stay visible until
                // OnDeselectPreview.
                List<BuiltBuilding> cachedBuildings = GetBuiltBuildingsCached(GetHighlightedBuildingsCached(building.BuildingType));
                for (int i = 0; i < cachedBuildings.Count; i++)
                {
                    // A cell without an overlay element is skipped.
                    if (elements.TryGetValue(cachedBuildings[i].GetHexCell(), out IOverlayCell overlayElement))
                    {
                        overlayElement.Show(true);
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
            // Elements start hidden but already carry the highlight color, so OnCreatePreview can
            // call Show(true) without a color.
            overlayElement.Show(false, highValueBuildingsColor);
        }
        
        private List<BuiltBuilding> GetBuiltBuildingsCached(List<BuildingType> highlightedBuildings)
        {
            List<BuiltBuilding> builtBuildings = new List<BuiltBuilding>();
            for (int i = 0; i < highlightedBuildings.Count; i++)
            {
                // A null result is skipped; the returned list is new on each call, so the cached
                // lists in game data are not modified.
                List<BuiltBuilding> buildings = GameData.loadedData.GetBuiltBuildingsByTypeCached(highlightedBuildings[i]);
                if (buildings != null)
                {
                    builtBuildings.AddRange(buildings);
                }
            }
            return builtBuildings;
        }
        
        private List<BuildingType> GetHighlightedBuildingsCached(BuildingType buildingType)
        {
            if (highlightedInfluenceTable.TryGetValue((int)buildingType, out List<BuildingType> cachedHighlightedBuildings))
            {
                return cachedHighlightedBuildings;
            }
            // A type missing from the table yields an empty list, so no cell is shown.
            return new List<BuildingType>();
        }

        private List<BuildingType> GetHighlightedBuildings(Building building)
        {
            List<BuildingType> highlightedBuildings = new List<BuildingType>();
            for (int i = 0; i < building.BuildingInfluences.Count; i++)
            {
                // Only influences with highlight set are kept, in their list order.
                if (building.BuildingInfluences[i].highlight)
                {
                    highlightedBuildings.Add(building.BuildingInfluences[i].buildingType);
                }
            }
            return highlightedBuildings;
        }
    }
}
