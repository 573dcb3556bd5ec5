/*
 * Tints hex cells while a building is being placed, showing which biomes, map features, blockers,
 * built buildings and merged buildings add to or take from the chosen building's points. At
 * element creation it precomputes a BuildingHighlightData for each configured building type. That
 * data turns the building's influence lists into CellData entries (colour, points, child element
 * index), keyed by a category offset plus an enum value. The preview-created, turn-active and
 * changed-by-other-player events all call OnCreatePreview. OnCreatePreview stores the building
 * and, while the overlay is active, clears and repaints all cells. Per-cell updates repaint only
 * that cell, and deselecting clears the stored building and the display.
 */
using MyBox;
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;
using static SelviNia.Configs.Building;
using static SelviNia.Configs.Building.MapBiomeInfluence;
using static SelviNia.Configs.Building.MapFeatureInfluence;
using static SelviNia.Configs.Building.MergedBuildingInfluence;

namespace SelviNia.Gameplay
{
    public class BuildModeOverlay : UiMultiMapOverlay3D
    {
        /// <summary>
        /// Pairs each HighlightType with the child element index that displays it; a type with no
        /// entry falls back to index 0 in GetCellTypeIndex.
        /// </summary>
        [SerializeField]
        private HighlightMapping[] highlightMappings;

        /// <summary>
        /// When false, map features are left out of the per-cell comparison in
        /// HighlightBiomeAndFeature, even if the building lists them.
        /// </summary>
        [SerializeField]
        private bool showFeatures = true;

        [SerializeField]
        private bool showBiomes = true;

        /// <summary>
        /// When false, blocker entries are never considered as candidates for a cell.
        /// </summary>
        [SerializeField]
        private bool showBlockers = true;

        /// <summary>
        /// Read only when a BuildingHighlightData is built: when true, Riverside and CoastalWater
        /// influences get neither a feature nor a blocker entry, so changing it later does not
        /// alter cached data.
        /// </summary>
        [SerializeField, ConditionalField(nameof(showBlockers))]
        private bool ignoreWater = true;

        /// <summary>
        /// Keyed by the integer value of BuildingType; filled once in
        /// CreateHighlightedInfluenceTable and read by GetBuildingData.
        /// </summary>
        private Dictionary<int, BuildingHighlightData> buildingHighlightDatas = new Dictionary<int, BuildingHighlightData>();
        /// <summary>
        /// The building being previewed, or null when nothing is selected; it is kept while the
        /// overlay is inactive so OnOverlayEnable can repaint it.
        /// </summary>
        private Building building;

        /// <summary>
        /// Classifies an influence by sign and highlight flag; the value picks both the colour
        /// (GetColorByType) and the child element index (GetCellTypeIndex). None is never assigned
        /// to an influence, only used as the default of an unset mapping.
        /// </summary>
        private enum HighlightType
        {
            None = -1,
            Positive = 0,
            Negative = 1,
            HighlightPositive = 2
        }
        /// <summary>
        /// The lookup table is built before subscribing, so the first preview event already finds
        /// cached data.
        /// </summary>
        protected override void CreateElements()
        {
            base.CreateElements();

            CreateHighlightedInfluenceTable();
            SetCallbacks();
        }
        public override void OnOverlayEnable()
        {
            base.OnOverlayEnable();

            // Replays the building stored while the overlay was off, so enabling it mid-placement
            // shows the current building at once.
            if (building != null)
            {
                OnCreatePreview(building);
            }
        }
        public override void OnOverlayDisable()
        {
            // Highlights are hidden before the base class disables the overlay.
            ResetActiveElements();
            base.OnOverlayDisable();
        }
        public override void OnOverlayUpdate(HexCell hexCell)
        {
            base.OnOverlayUpdate(hexCell);

            // Repaints only this cell, using the stored building.
            OnFeatureUpdate(hexCell);
        }
        private void OnFeatureUpdate(HexCell hexCell)
        {
            if (building != null)
            {
                var data = GetBuildingData(building);

                // Occupied cells keep the colour given to their building.
                if (hexCell.BuildingType != BuildingType.None || hexCell.MergedBuildingType != MergedBuildingType.None)
                    return;

                // All child elements are hidden first, so a colour left on a different child index
                // by an earlier evaluation does not stay visible when the new winner uses another
                // index or nothing matches.
                HideCell(hexCell);
                HighlightBiomeAndFeature(data, hexCell);
            }
        }

        private void HideCell(HexCell hexCell)
        {
            if (TryGetElements(hexCell, out var overlayCells))
            {
                for (int i = 0; i < overlayCells.Length; i++)
                    overlayCells[i].Show(false);
            }
        }


        #region Create Data
        private void CreateHighlightedInfluenceTable()
        {
            // Dictionary.Add throws if two configured buildings share a BuildingType, so each type
            // must appear once in the configs.
            var buildings = Configurations._configs.buildings.GetAllBuildings();
            for (int i = 0; i < buildings.Length; i++)
            {
                buildingHighlightDatas.Add((int)buildings[i].BuildingType, new BuildingHighlightData(buildings[i], highlightMappings, ignoreWater));
            }
        }
        #endregion

        private void SetCallbacks()
        {
            // onGetsTurnActive and onChangesByOtherPlayer reuse OnCreatePreview, so the highlights
            // are rebuilt from the passed building whenever those events fire.
            Game.currentGame.onCreatePreview += OnCreatePreview;
            Game.currentGame.onDeselectPreview += OnDeselectPreview;

            Game.currentGame.onGetsTurnActive += OnCreatePreview;
            Game.currentGame.onChangesByOtherPlayer += OnCreatePreview;
        }

        private void OnCreatePreview(Building building)
        {
            // Stored before the IsActive check so a later OnOverlayEnable can use it; a null
            // argument clears the stored building without touching the display.
            this.building = building;

            if (IsActive && building != null)
            {
                var data = GetBuildingData(building);
                // Clears the previous building's colours before the three passes repaint.
                ResetActiveElements();

                // Empty cells get biome, feature and blocker colours here; occupied cells are
                // skipped and can only be coloured by the two building passes below, when their
                // type is listed.
                HighlightBiomesAndFeatures(data);
                HighlightBuildings(data);
                HighlightMergedBuildings(data);
            }
        }

        /// <summary>
        /// childIndex selects which child element of the cell shows the colour; if no such element
        /// can be fetched, nothing happens.
        /// </summary>
        private void TryHighlightCell(HexCell hexCell, Color color, int childIndex = 0)
        {
            if (TryGetElement(childIndex, hexCell, out var overlayCell))
            {
                overlayCell.Show(true, color);
            }
        }

        private void OnDeselectPreview()
        {
            building = null;
            // With the building cleared, later enables and cell updates draw nothing.
            ResetElements();
        }

        protected override void InitializeElement(HexCell hexCell, IOverlayCell overlayElement)
        {
            base.InitializeElement(hexCell, overlayElement);
            // Every element starts hidden; colours are assigned only when a highlight shows it.
            overlayElement.Show(false, Color.white);
        }

        #region Highlight
        private BuildingHighlightData GetBuildingData(Building building)
        {
            // Configured types use the cached data; an unknown type gets a new
            // BuildingHighlightData that is built on every call and never stored.
            if (buildingHighlightDatas.TryGetValue((int)building.BuildingType, out var data))
            {
                return data;
            }
            else
            {
                return new BuildingHighlightData(building, highlightMappings, ignoreWater);
            }
        }

        private void HighlightMergedBuildings(BuildingHighlightData data)
        {
            // Only merged buildings whose type appears in the previewed building's merged
            // influences are fetched.
            List<BuiltMergedBuilding> builtBuildings = GetBuiltMergedBuildingsCached(data.GetMergedInfluences);

            for (int i = 0; i < builtBuildings.Count; i++)
            {
                var cells = builtBuildings[i].GetHexCells();
                if (cells != null)
                {
                    for (int j = 0; j < cells.Count; j++)
                    {
                        // The lookup does not depend on j and succeeds for every fetched merged
                        // building, because mergedInfluences and its table entries are added
                        // together.
                        if (data.TryGetMergedBuildingData(builtBuildings[i].buildingType, out var highlightData))
                        {
                            TryHighlightCell(cells[j], highlightData.color, highlightData.cellTypeIndex);
                        }
                    }
                }
            }
        }

        private void HighlightBiomesAndFeatures(BuildingHighlightData data)
        {
            var cells = Game.currentGame.hexGrid.cells;

            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].BuildingType != BuildingType.None || cells[i].MergedBuildingType != MergedBuildingType.None)
                    continue;

                HighlightBiomeAndFeature(data, cells[i]);
            }
        }
        private void HighlightBiomeAndFeature(BuildingHighlightData data, HexCell hexCell)
        {
            CellData cellData = null;

            // Candidates are taken in the order feature, blocker, biome, and CompareData folds
            // each into the current winner, so on a full tie the earlier category stays.
            if (showFeatures && hexCell.CurrentFeatureType != HexCellFeature.None && data.HasFeature(hexCell.CurrentFeatureType))
            {
                // The key is the category offset plus the enum value; for example, a feature with
                // value 5 looks up key 2005.
                cellData = GetCellData(data, BuildingHighlightData.FeatureHash + (int)hexCell.CurrentFeatureType);
            }

            // Blockers are checked against the feature list because SetFeatureInfluences writes a
            // blocker entry for every feature it keeps.
            if (showBlockers && hexCell.BlockerType != HexCellFeature.None && data.HasFeature(hexCell.BlockerType))
            {
                cellData = CompareData(cellData, GetCellData(data, BuildingHighlightData.BlockerHash + (int)hexCell.BlockerType));
            }

            // Biomes have no None check; a biome counts only if it is in the building's biome
            // list.
            if (showBiomes && data.HasBiome(hexCell.CurrentBiome))
            {
                cellData = CompareData(cellData, GetCellData(data, BuildingHighlightData.BiomeHash + (int)hexCell.CurrentBiome));
            }

            // When no category matched, the cell is left hidden.
            if (cellData != null)
            {
                TryHighlightCell(hexCell, cellData.color, cellData.cellTypeIndex);
            }
        }

        /// <summary>
        /// Returns null when the building has no entry for the key, which CompareData treats as no
        /// candidate.
        /// </summary>
        private CellData GetCellData(BuildingHighlightData data, int hashCode)
        {
            if (data.TryGetHighlightData(hashCode, out var d))
            {
                return d;
            }

            return null;
        }

        /// <summary>
        /// Chooses which of two candidates a cell shows. Opposite signs are settled by their sum:
        /// current +2 and new -3 sum to -1, so the negative new entry wins; current +3 and new -2
        /// sum to 1, so current stays; a sum of exactly 0 goes to the negative side. Otherwise an
        /// entry whose element index is 2 beats one with a lower index, and after that the higher
        /// points win, with ties keeping currentData.
        /// </summary>
        private CellData CompareData(CellData currentData, CellData newData)
        {
            if (currentData == null)
                return newData;

            if (newData == null)
                return currentData;


            if (currentData.points > 0 && newData.points < 0)
            {
                if (currentData.points + newData.points <= 0)
                {
                    return newData;
                }
                else
                {
                    return currentData;
                }
            }

            if (newData.points > 0 && currentData.points < 0)
            {
                if (newData.points + currentData.points <= 0)
                {
                    return currentData;
                }
                else
                {
                    return newData;
                }
            }


            // Reached only when both entries share a sign, since zero-point influences are never
            // stored.
            if (currentData.cellTypeIndex == 2 && newData.cellTypeIndex < 2)
                return currentData;

            if (newData.cellTypeIndex == 2 && currentData.cellTypeIndex < 2)
                return newData;

            if (currentData.cellTypeIndex == 2 && newData.cellTypeIndex == 2)
            {
                if (newData.points <= currentData.points)
                    return currentData;
                else
                    return newData;
            }

            // For two negatives the one closer to zero wins; for example, current -1 beats new -4.
            if (newData.points <= currentData.points)
                return currentData;
            else
                return newData;
        }

        private void HighlightBuildings(BuildingHighlightData data)
        {
            // Fetches only built buildings whose type the previewed building lists as an
            // influence.
            List<BuiltBuilding> builtBuildings = GetBuiltBuildingsCached(data.GetBuildingInfluences);

            for (int i = 0; i < builtBuildings.Count; i++)
            {
                // A Keep is coloured on every cell from GetKeepHexCells; any other building
                // colours only its single cell from GetHexCell.
                if (builtBuildings[i].buildingType == BuildingType.Keep)
                {
                    var keepCells = builtBuildings[i].GetKeepHexCells();
                    for (int j = 0; j < keepCells.Count; j++)
                    {
                        if (data.TryGetBuildingData(builtBuildings[i].buildingType, out var highlightData))
                        {
                            TryHighlightCell(keepCells[j], highlightData.color, highlightData.cellTypeIndex);
                        }
                    }
                }
                else
                {
                    if (data.TryGetBuildingData(builtBuildings[i].buildingType, out var highlightData))
                    {
                        TryHighlightCell(builtBuildings[i].GetHexCell(), highlightData.color, highlightData.cellTypeIndex);
                    }
                }
            }
        }
        #endregion

        #region Memory Negativ

        /// <summary>
        /// Concatenates GameData's cached per-type lists into a new list, leaving the cached lists
        /// unmodified; types returning null are skipped, and an empty input gives an empty list.
        /// </summary>
        private List<BuiltBuilding> GetBuiltBuildingsCached(List<BuildingType> highlightedBuildings)
        {
            List<BuiltBuilding> list = new List<BuiltBuilding>();
            for (int i = 0; i < highlightedBuildings.Count; i++)
            {
                var builds = GameData.loadedData.GetBuiltBuildingsByTypeCached(highlightedBuildings[i]);
                if (builds != null)
                {
                    list.AddRange(builds);
                }
            }
            return list;
        }
        /// <summary>
        /// Same as GetBuiltBuildingsCached, for merged building types.
        /// </summary>
        private List<BuiltMergedBuilding> GetBuiltMergedBuildingsCached(List<MergedBuildingType> highlightedBuildings)
        {
            List<BuiltMergedBuilding> list = new List<BuiltMergedBuilding>();
            for (int i = 0; i < highlightedBuildings.Count; i++)
            {
                var builds = GameData.loadedData.GetBuiltMergedBuildingsByTypeCached(highlightedBuildings[i]);
                if (builds != null)
                {
                    list.AddRange(builds);
                }
            }
            return list;
        }
        #endregion

        #region Classes

        /// <summary>
        /// Inspector entry linking a HighlightType to a child element index; an unset entry
        /// defaults to None and index 0.
        /// </summary>
        [Serializable]
        private class HighlightMapping
        {
            public HighlightType Type => highlightType;
            public int ElementIndex => elementIndex;
            [SerializeField]
            private HighlightType highlightType = HighlightType.None;

            [SerializeField]
            private int elementIndex = 0;
        }


        /// <summary>
        /// Per-building lookup built once in the constructor. Each non-zero influence becomes a
        /// CellData under its category key, and its type is added to a list used for membership
        /// tests and for fetching built buildings.
        /// </summary>
        private class BuildingHighlightData
        {
            /// <summary>
            /// Offsets are 1000 apart, so keys stay distinct only while every enum value used is
            /// below 1000; for example, BiomeHash 3000 plus biome value 4 gives 3004.
            /// </summary>
            public static readonly int BuildingHash = 0;
            public static readonly int MergedBuildingHash = 1000;
            public static readonly int FeatureHash = 2000;
            public static readonly int BiomeHash = 3000;
            public static readonly int BlockerHash = 4000;

            public Building GetBuilding { get; private set; }
            public List<BuildingType> GetBuildingInfluences => buildingInfluences;
            public List<MergedBuildingType> GetMergedInfluences => mergedInfluences;
            public List<HexCellFeature> GetFeatureInfluences => featuresInfluences;
            public List<HexCellBiome> GetBiomeInfluences => biomeInfluences;

            /// <summary>
            /// Filled with Dictionary.Add, so a building listing the same type twice in one
            /// influence list throws an ArgumentException.
            /// </summary>
            private Dictionary<int, CellData> dataTable = new Dictionary<int, CellData>();

            private List<BuildingType> buildingInfluences = new List<BuildingType>();
            private List<MergedBuildingType> mergedInfluences = new List<MergedBuildingType>();
            private List<HexCellBiome> biomeInfluences = new List<HexCellBiome>();
            private List<HexCellFeature> featuresInfluences = new List<HexCellFeature>();

            private HighlightMapping[] highlightMappings;
            private bool ignoreWater;

            public BuildingHighlightData(Building building, HighlightMapping[] highlightMappings, bool ignoreWater)
            {
                GetBuilding = building;
                this.ignoreWater = ignoreWater;
                this.highlightMappings = highlightMappings;
                // Each setter reads colours from Configurations._configs.buildingPreviewSettings,
                // so the configs must be loaded before an instance is created.
                SetBuildingInfluences();
                SetMergedBuildingInfluences();
                SetBiomeInfluences();
                SetFeatureInfluences();
            }

            #region Getter
            #region Getter-Highlight
            public bool TryGetHighlightData(int hashCodeKey, out CellData highlightData)
            {
                return dataTable.TryGetValue(hashCodeKey, out highlightData);
            }
            /// <summary>
            /// On a missing key, color is default and the method returns false.
            /// </summary>
            public bool TryGetColor(int hashCodeKey, out Color color)
            {
                bool b = TryGetHighlightData(hashCodeKey, out CellData data);
                color = b ? data.color : default;
                return b;
            }
            #endregion

            #region Getter-Specific
            public bool TryGetBuildingData(BuildingType building, out CellData data)
            {
                return TryGetHighlightData(BuildingHash + (int)building, out data);
            }
            public bool TryGetMergedBuildingData(MergedBuildingType mergedBuilding, out CellData data)
            {
                return TryGetHighlightData(MergedBuildingHash + (int)mergedBuilding, out data);
            }
            public bool TryGetFeatureData(HexCellFeature feature, out CellData data)
            {
                return TryGetHighlightData(FeatureHash + (int)feature, out data);
            }
            public bool TryGetBlockerData(HexCellFeature feature, out CellData data)
            {
                return TryGetHighlightData(BlockerHash + (int)feature, out data);
            }
            public bool TryGetBiomeData(HexCellBiome biome, out CellData data)
            {
                return TryGetHighlightData(BiomeHash + (int)biome, out data);
            }
            /// <summary>
            /// Linear scan over the building's non-zero biome influences.
            /// </summary>
            public bool HasBiome(HexCellBiome biome)
            {
                for (int i = 0; i < biomeInfluences.Count; i++)
                {
                    if (biomeInfluences[i] == biome)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Also answers for blocker keys, since blockers share the feature list.
            /// </summary>
            public bool HasFeature(HexCellFeature feature)
            {
                for (int i = 0; i < featuresInfluences.Count; i++)
                {
                    if (featuresInfluences[i] == feature)
                    {
                        return true;
                    }
                }
                return false;
            }
            #endregion
            #endregion


            #region Influence
            private void SetBuildingInfluences()
            {
                BuildingPreviewSettings settings = Configurations._configs.buildingPreviewSettings;

                Color colorPositive = settings.colorOverlayBuildingPositive;
                Color colorHighlightedPositive = settings.colorOverlayBuildingPositiveHighlight;
                Color colorNegative = settings.colorOverlayNegative;

                for (int i = 0; i < GetBuilding.BuildingInfluences.Count; i++)
                {
                    BuildingInfluence current = GetBuilding.BuildingInfluences[i];

                    // A zero-point influence gets no entry and is not listed, so that building
                    // type is neither fetched nor coloured.
                    if (current.points == 0)
                        continue;

                    // A positive influence with the highlight flag becomes HighlightPositive, a
                    // negative one becomes Negative, and any other positive one becomes Positive;
                    // a highlight flag on a negative influence has no effect.
                    HighlightType highlightType = current.points > 0 && current.highlight
                        ? HighlightType.HighlightPositive
                        : current.points < 0
                            ? HighlightType.Negative
                            : HighlightType.Positive;

                    Color color = GetColorByType(highlightType, colorPositive, colorNegative, colorHighlightedPositive);

                    int index = GetCellTypeIndex(highlightType);

                    // Table and list are updated together, so HighlightBuildings fetches only
                    // types that have an entry.
                    dataTable.Add(BuildingHash + (int)current.buildingType, new CellData(color, highlightType, current.points, index));
                    buildingInfluences.Add(current.buildingType);
                }
            }

            private void SetMergedBuildingInfluences()
            {
                BuildingPreviewSettings settings = Configurations._configs.buildingPreviewSettings;

                Color color = settings.colorOverlayMergedBuilding;
                Color negativeColor = settings.colorOverlayNegative;

                for (int i = 0; i < GetBuilding.MergedBuildingInfluences.Count; i++)
                {
                    MergedBuildingInfluence current = GetBuilding.MergedBuildingInfluences[i];

                    if (current.points == 0)
                        continue;

                    // Merged influences ignore any highlight flag; because zero is skipped above,
                    // >= 0 acts as > 0.
                    HighlightType highlightType = current.points >= 0
                        ? HighlightType.Positive
                        : HighlightType.Negative;

                    // Color.white is never returned here, since only Positive or Negative reach
                    // this call.
                    Color c = GetColorByType(highlightType, color, negativeColor, Color.white);

                    int index = GetCellTypeIndex(highlightType);

                    mergedInfluences.Add(GetBuilding.MergedBuildingInfluences[i].mergedBuildingType);
                    dataTable.Add(MergedBuildingHash + (int)current.mergedBuildingType, new CellData(c, highlightType, current.points, index));

                }
            }

            private void SetFeatureInfluences()
            {
                BuildingPreviewSettings settings = Configurations._configs.buildingPreviewSettings;

                Color colorPositive = settings.colorOverlayFeaturePositive;
                Color colorHighlightedPositive = settings.colorOverlayFeaturePositiveHighlight;

                Color colorBlockerPositive = settings.colorOverlayBlockerPositive;
                Color colorBlockerHighlightedPositive = settings.colorOverlayBlockerPositiveHighlight;
                Color colorNegative = settings.colorOverlayNegative;

                for (int i = 0; i < GetBuilding.MapFeatureInfluences.Count; i++)
                {
                    MapFeatureInfluence current = GetBuilding.MapFeatureInfluences[i];

                    if (current.points == 0)
                        continue;

                    // These two water features are skipped before being listed, so HasFeature
                    // reports false for them and they get no entries.
                    if (ignoreWater && (current.featureType == HexCellFeature.Riverside || current.featureType == HexCellFeature.CoastalWater))
                        continue;

                    featuresInfluences.Add(current.featureType);


                    HighlightType highlightType = current.points > 0
                        ? current.highlight
                            ? HighlightType.HighlightPositive
                            : HighlightType.Positive
                        : HighlightType.Negative;

                    Color colorFeature = GetColorByType(highlightType, colorPositive, colorNegative, colorHighlightedPositive);
                    // The same classification gets a separate blocker colour set; only the
                    // negative colour is shared.
                    Color colorBlocker = GetColorByType(highlightType, colorBlockerPositive, colorNegative, colorBlockerHighlightedPositive);

                    int index = GetCellTypeIndex(highlightType);

                    dataTable.Add(FeatureHash + (int)current.featureType, new CellData(colorFeature, highlightType, current.points, index));
                    // One influence fills two keys; for example, feature value 3 gives 2003 for a
                    // cell feature and 4003 for a blocker of the same type.
                    dataTable.Add(BlockerHash + (int)current.featureType, new CellData(colorBlocker, highlightType, current.points, index));

                }
            }
            private void SetBiomeInfluences()
            {
                BuildingPreviewSettings settings = Configurations._configs.buildingPreviewSettings;

                Color colorPositive = settings.colorOverlayBiomePositive;
                Color colorHighlightedPositive = settings.colorOverlayBiomePositiveHighlight;
                Color colorNegative = settings.colorOverlayNegative;

                for (int i = 0; i < GetBuilding.MapBiomeInfluences.Count; i++)
                {
                    MapBiomeInfluence current = GetBuilding.MapBiomeInfluences[i];

                    if (current.points == 0)
                        continue;


                    // As with features, but written as >= 0; since zero is skipped, it behaves the
                    // same.
                    HighlightType highlightType = current.points >= 0
                        ? current.highlight
                            ? HighlightType.HighlightPositive
                            : HighlightType.Positive
                        : HighlightType.Negative;

                    Color color = GetColorByType(highlightType, colorPositive, colorNegative, colorHighlightedPositive);

                    int index = GetCellTypeIndex(highlightType);

                    biomeInfluences.Add(current.biomeType);
                    dataTable.Add(BiomeHash + (int)current.biomeType, new CellData(color, highlightType, current.points, index));

                }
            }

            /// <summary>
            /// The first mapping with a matching type wins; with no match or no mappings, index 0
            /// is used.
            /// </summary>
            private int GetCellTypeIndex(HighlightType highlightType)
            {
                for (int i = 0; i < highlightMappings.Length; i++)
                {
                    if (highlightMappings[i].Type == highlightType)
                        return highlightMappings[i].ElementIndex;
                }

                return 0;
            }

            /// <summary>
            /// None and any unlisted value fall back to the positive colour.
            /// </summary>
            private Color GetColorByType(HighlightType highlightType, Color positive, Color negative, Color highlight)
            {
                switch (highlightType)
                {
                    case HighlightType.Positive:
                        return positive;

                    case HighlightType.Negative:
                        return negative;

                    case HighlightType.HighlightPositive:
                        return highlight;

                    case HighlightType.None:
                    default:
                        return positive;
                }
            }

            #endregion
        }

        /// <summary>
        /// One candidate highlight: the colour to show, the child element index that shows it, and
        /// the influence points CompareData weighs.
        /// </summary>
        private class CellData
        {
            public HighlightType cellType = HighlightType.Negative;
            public Color color;
            public int cellTypeIndex;
            public int points;
            public CellData(Color color, HighlightType cellType, int points, int cellTypeIndex)
            {
                this.color = color;
                this.cellType = cellType;
                this.cellTypeIndex = cellTypeIndex;
                this.points = points;
            }
        }
        #endregion
    }
}
