/*
 * Describes one multi-cell building on the hex map: its owner, its merged-building type, its
 * rotation, its centre cell, and lazily derived lists of the cells it covers. The covered
 * coordinates come from the type's configured formation, rotated by directionRotation and applied
 * around the centre cell. The matching HexCell objects are looked up through the current game's
 * hex grid. GetHexCoordinates and GetHexCells fill these caches on first use, and
 * GetCenterPosition averages the cells' positions. Because this is a struct, a cache filled by one
 * of these calls is stored only in the instance it was called on, not in copies made earlier.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    ///     Data class to identify which building configs have been used and where
    /// </summary>
    [Serializable]
    public struct BuiltMergedBuilding
    {
        // unique data

        public string playerId;
        public string mergedBuildingId;
        public MergedBuildingType buildingType;
        public HexDirection directionRotation;
        public HexCoordinates centerCoordinates;

        public int prefabIndex; // can be used if prefabs for specific pieces change (each path, center and side...)

        // derived data - will only be filled lazily upon request
        private HexCoordinates[] hexCoordinates;
        /// <summary>
        /// When derived from the formation, the centre cell comes first, followed by the covered
        /// neighbours in HexDirection enum order. Cells resolved from coordinates line up with
        /// hexCoordinates index by index, and an entry can be null where no game or grid exists or
        /// the grid has no cell there.
        /// </summary>
        private List<HexCell> hexCells;

        /// <summary>
        /// Leaves both caches null; they are computed from the formation on first request.
        /// </summary>
        public BuiltMergedBuilding(string playerId, string mergedBuildingId, MergedBuildingType buildingType, int prefabIndex, HexDirection directionRotation, HexCoordinates centerCoordinates)
        {
            this.playerId = playerId;
            this.mergedBuildingId = !string.IsNullOrEmpty(mergedBuildingId) ? mergedBuildingId : Helper.GetUniqueId();
            this.buildingType = buildingType;
            this.prefabIndex = prefabIndex;
            this.directionRotation = directionRotation;
            this.centerCoordinates = centerCoordinates;

            hexCoordinates = null;
            hexCells = null;
        }

        /// <summary>
        /// Takes precomputed coordinates and resolves their cells right away through SetHexcells; a
        /// null array instead makes SetHexcells derive both caches from the formation.
        /// </summary>
        public BuiltMergedBuilding(string playerId, string mergedBuildingId, MergedBuildingType buildingType, int prefabIndex, HexDirection directionRotation, 
            HexCoordinates centerCoordinates, HexCoordinates[] hexCoordinates)
        {
            this.playerId = playerId;
            this.mergedBuildingId = !string.IsNullOrEmpty(mergedBuildingId) ? mergedBuildingId : Helper.GetUniqueId();
            this.buildingType = buildingType;
            this.prefabIndex = prefabIndex;
            this.directionRotation = directionRotation;
            this.centerCoordinates = centerCoordinates;

            this.hexCoordinates = hexCoordinates;
            hexCells = null;

            SetHexcells();
        }

        /// <summary>
        /// Copies the identity fields but neither of the source's caches. The optional coordinates
        /// take the place of the source's coordinates; when they are null, the coordinates are
        /// derived from the formation again on first request. Cells are always left for lazy
        /// lookup.
        /// </summary>
        public BuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding, HexCoordinates[] hexCoordinates = null)
        {
            this.playerId = builtMergedBuilding.playerId;
            this.mergedBuildingId = !string.IsNullOrEmpty(builtMergedBuilding.mergedBuildingId) ? builtMergedBuilding.mergedBuildingId : Helper.GetUniqueId();
            this.buildingType = builtMergedBuilding.buildingType;
            this.prefabIndex = builtMergedBuilding.prefabIndex;
            this.directionRotation = builtMergedBuilding.directionRotation;
            this.centerCoordinates = builtMergedBuilding.centerCoordinates;

            this.hexCoordinates = hexCoordinates;
            hexCells = null;
        }

        /// <summary>
        /// Without a grid cell at the centre (no running game or grid, or a coordinate off the
        /// grid), this returns and leaves both caches null, so a later call tries again.
        /// </summary>
        private void SetHexCoordinates()
        {
            // get config
            MergedBuilding mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(buildingType);

            // get cell
            HexCell centerCell = GetHexCell(centerCoordinates);
            if (centerCell == null)
            {
                return;
            }

            // get formation 
            HexDirection rotation = directionRotation;
            // Rotating the configured formation by the building's direction decides which
            // neighbour slots count as covered.
            MergedBuildingFormation formation = mergedBuilding.Formation.GetRotated(rotation);

            // init new hexagon list
            List<HexCell> tempHexCells = new List<HexCell>{ centerCell };
            float totalElevation = centerCell.Elevation;
            float maxElevation = centerCell.Elevation;

            // iterate all 6 directions
            HexDirection[] hexDirections = (HexDirection[])Enum.GetValues(typeof(HexDirection));
            for (int i = 0; i < hexDirections.Length; i++)
            {
                // outerElements is indexed by the direction's integer value, so it needs an entry
                // for each HexDirection value.
                MergedBuildingFormationElement element = formation.outerElements[(int)hexDirections[i]];
                if (element.IsValidElement())
                {
                    HexCell cell = centerCell.GetNeighbor(hexDirections[i]);
                    // Neighbours that fall off the grid are skipped, so a building at the map edge
                    // yields fewer coordinates than its formation has elements. Example: a
                    // formation with valid elements in two directions, one of them off the map,
                    // gives two coordinates: the centre and the one remaining neighbour.
                    if (cell != null)
                    {
                        totalElevation += cell.Elevation;
                        maxElevation = Mathf.Max(maxElevation, cell.Elevation);
                        tempHexCells.Add(cell);
                    }
                }
            }

            HexCoordinates[] tempHexCoordinates = new HexCoordinates[tempHexCells.Count];

            for (int i = 0; i < tempHexCoordinates.Length; i++)
            {
                tempHexCoordinates[i] = tempHexCells[i].Coordinates;
            }

            // Both caches are assigned together, only after the full pass, so this method never
            // leaves them half-filled.
            hexCells = tempHexCells;
            hexCoordinates = tempHexCoordinates;
        }

        /// <summary>
        /// Called by the coordinate-taking constructor; it rebuilds hexCells from existing
        /// coordinates, or derives both caches from the formation when no coordinates were given.
        /// </summary>
        private void SetHexcells()
        {
            if (hexCoordinates == null)
            {
                SetHexCoordinates();
            }
            else
            {
                hexCells = new List<HexCell>(hexCoordinates.Length);
                for (int i = 0; i < hexCoordinates.Length; i++)
                {
                    hexCells.Add(GetHexCell(hexCoordinates[i]));
                }
            }
        }

        /// <summary>
        /// Can still return null while the centre cell cannot be found; the next call then retries.
        /// </summary>
        public HexCoordinates[] GetHexCoordinates()
        {
            if (hexCoordinates == null)
            {
                SetHexCoordinates();
            }

            return hexCoordinates;
        }

        /// <summary>
        /// could be null if scene wasn't loaded yet)
        /// </summary>
        /// <returns></returns>
        public List<HexCell> GetHexCells()
        {
            // A None building type skips any lookup and returns whatever cells are cached, which
            // is null unless the coordinate-taking constructor resolved them.
            if (buildingType != MergedBuildingType.None && hexCells == null)
            {
                if (hexCoordinates == null)
                {
                    SetHexCoordinates();
                }
                else
                {
                    hexCells = new List<HexCell>(hexCoordinates.Length);
                    for (int i = 0; i < hexCoordinates.Length; i++)
                    {
                        hexCells.Add(GetHexCell(hexCoordinates[i]));
                    }
                }
            }

            return hexCells;
        }

        /// <summary>
        /// Returns null when no current game or grid exists; otherwise the grid's own lookup
        /// decides the result.
        /// </summary>
        public HexCell GetHexCell(HexCoordinates hexCoordinates)
        {
            return Game.currentGame != null && Game.currentGame.hexGrid != null ? Game.currentGame.hexGrid.GetCell(hexCoordinates) : null;
        }

        /// <summary>
        /// Averages the world positions of the covered cells, resolving the cells first if needed.
        /// Example: cells at (0,0,0) and (2,0,4) give (1,0,2).
        /// </summary>
        public Vector3 GetCenterPosition()
        {
            Vector3 centerPos = Vector3.zero;

            if (hexCells == null)
            {
                GetHexCells();
            }

            for (int i = 0; i < hexCells.Count; i++)
            {
                centerPos += hexCells[i].Position;
            }

            return centerPos / hexCells.Count;
        }
    }
}
