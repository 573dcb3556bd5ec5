/*
 * Keeps shared static state for the placement preview of a building, extra card, marker or ping on
 * the hex grid: it highlights the cells in range, totals the points the placement would earn and
 * records per-cell point data for the overlay. CreatePreview caches the grid, settings and current
 * selection; ShowPreview then rebuilds the range and points only when the hovered cell changes;
 * HidePreview and ResetPreview clear the per-cell and per-selection state. Results reach the game
 * through Game.currentGame setters, PooledPreviewOverlay and two events raised around each
 * recalculation. While UseInternalPreviewSystem is set, CreatePreview, ShowPreview, HidePreview
 * and ResetPreview return at once.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using SelviNia.Buildings;
using SelviNia.UI;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public static class PreviewSystem
    {
        /// <summary>
        /// Cached on the first CreatePreview call; ResetPreview leaves both this and the grid in
        /// place.
        /// </summary>
        private static BuildingPreviewSettings _previewSettings;
        private static HexGrid _hexGrid;
        /// <summary>
        /// Radius passed to GetCellCoordsInRange; SetBuildingRange sets it, and it is zero when no
        /// building is selected.
        /// </summary>
        private static int _buildingRange;

        /// <summary>
        /// UpdateCellElements checks marker, ping and extra card before anything else;
        /// IsKeepPreview and the later checks read _currentBuilding without a null check, so a
        /// building must be set when range cells reach them.
        /// </summary>
        private static Building _currentBuilding;
        private static ExtraCard _currentExtraCard;
        private static MapMarker _currentMarker;
        private static MapPing _currentPing;

        private static BuildingPreview _buildingPreview;
        /// <summary>
        /// Null means no active range, which turns the highlight, preview state and points steps
        /// into no-ops.
        /// </summary>
        private static List<HexCoordinates> _currentRangeCoordinates;

        /// <summary>
        /// Per-cell point records in visit order; overlay elements refer to entries by their index
        /// in this list.
        /// </summary>
        private static List<InflunceCellData> _currentCellData;

        /// <summary>
        /// Running total for one pass, starting from the building's BasePoints; keep and extra card
        /// previews overwrite it instead of adding to it.
        /// </summary>
        private static int _currentPoints;
        private static int _biomePoints;
        private static bool _buildable;
        /// <summary>
        /// Compared by reference in SetCurrentHexcell, so hovering the same cell again does not
        /// trigger a recalculation.
        /// </summary>
        private static HexCell _currentHexcell;

        private static bool _useInternalPreviewSystem;
        /// <summary>
        /// Reset to -1 at the start of each pass and incremented before use, so the first shown
        /// record takes overlay slot 0; after the pass it holds the last slot used.
        /// </summary>
        private static int _influenceIndex; // Index for points shown on existing cells.

        /// <summary>
        /// The setter also writes Game.currentGame.InternalUpdatePreview, so a current game must
        /// exist whenever this is assigned.
        /// </summary>
        public static bool UseInternalPreviewSystem
        {
            set
            {
                _useInternalPreviewSystem = value;       
                Game.currentGame.InternalUpdatePreview = value;
            }
            get { return _useInternalPreviewSystem; }
        }

        #region Events

        /// <summary>
        /// UpdatePointsAndHighlighting raises onBeforeUpdateData before the total is reset and
        /// onCompleteUpdateData after the new total is sent to the game; ResetPreview sets both to
        /// null, which drops every subscriber.
        /// </summary>
        public static event Action onCompleteUpdateData;
        public static event Action onBeforeUpdateData;

        #endregion

        /// <summary>
        /// Points that one range cell contributes, split by source, along with the cell and, for
        /// multi-cell objects, a shared label position.
        /// </summary>
        public struct InflunceCellData
        {
            public int buildingPoints; 
            public int featurePoints;
            public int blockerPoints;
            public int mergedBuildingPoints; 
            public int keepPoints;

            public Vector3 customPosition;
            public HexCell cell;

            public bool Show()
            {
                // Parts can cancel out: buildingPoints 2 and featurePoints -2 total 0, so that
                // record is hidden.
                return TotalAmount() != 0;
            }

            public int TotalAmount()
            {
                return this.buildingPoints + featurePoints + blockerPoints + mergedBuildingPoints + keepPoints;
            }

            public Vector3 GetPosition()
            {
                // Positive keep and merged building points use the shared position set by IsKeep
                // or IsMergedBuilding; a negative or zero sum falls back to the cell's own
                // position, e.g. keepPoints -1 returns cell.WorldPosition.
                if (keepPoints + mergedBuildingPoints > 0)
                {
                    return customPosition;
                }
                return cell.WorldPosition;
            }

            public override string ToString()
            {
                return $"Building: {this.buildingPoints}, Feature: {this.featurePoints}, " +
                       $"Blocker: {this.blockerPoints}, Merge: {this.mergedBuildingPoints}, Keep: {this.keepPoints}, Position: {this.customPosition}";
            }
        }

        /// <summary>
        /// Returns the live list, which each pass replaces rather than clears and which HidePreview
        /// and ResetPreview set to null.
        /// </summary>
        public static List<InflunceCellData> GetInflunceCellDatas => _currentCellData;

        /// <summary>
        /// When true, the center cell gets a points record even if the placement is not buildable;
        /// otherwise the overlay's center element is deactivated for that case.
        /// </summary>
        public static bool ShowWhenNotBuildable { get; set; } = false;

        /// <summary>
        /// Use this function only once to create a new preview.
        /// </summary>
        public static void CreatePreview(Building building, ExtraCard extraCard, MapMarker marker, MapPing ping)
        {
            if(_useInternalPreviewSystem) return;
            
            if(_hexGrid == null) _hexGrid = Game.currentGame.hexGrid;
            if(_previewSettings == null) _previewSettings = Configurations._configs.buildingPreviewSettings;
            _currentExtraCard = extraCard;
            _currentBuilding = building;
            _currentMarker = marker;
            _currentPing = ping;
            // Must follow the assignments above because the range is read from the building just
            // stored.
            SetBuildingRange();          
        }

        /// <summary>
        /// Does work only when the cell differs from the previous one. Highlights are cleared over
        /// the old range before UpdateRange replaces it; otherwise cells from the previous range
        /// would stay lit. The preview state is then applied to the new range before points are
        /// recalculated.
        /// </summary>
        public static void ShowPreview(HexCell cell, BuildingPreview buildingPreview)
        {
            if(_useInternalPreviewSystem) return;
            
            _buildingPreview = buildingPreview;
            // Stored once per call for IsKeepPreview and IsCenterBuildingCell; the marker, ping
            // and extra card checks and the center branch read _buildingPreview.Buildable
            // directly.
            _buildable = buildingPreview.Buildable;
            if(SetCurrentHexcell(cell))
            {
                SetCellHighlights(false);
                UpdateRange(cell);
                SetPreviewState(false); // Will disable buildable beneath not-buildable.
                UpdatePointsAndHighlighting();
            }
        }

        /// <summary>
        /// The restore and clear steps need the current cell and range, so those fields are nulled
        /// only afterwards.
        /// </summary>
        public static void HidePreview()
        {
            if(_useInternalPreviewSystem) return;
            
            SetPreviewState(true);
            DisablePreview();
            SetCellHighlights(false);
            _currentHexcell = null;
            _currentRangeCoordinates = null;
            _currentCellData = null;
        }

        /// <summary>
        /// Clears the selection, totals and event subscribers but not highlights, biomes or the
        /// overlay, which HidePreview handles.
        /// </summary>
        public static void ResetPreview()
        {
            if(_useInternalPreviewSystem) return;
            
            _currentExtraCard = null;
            _currentBuilding = null;
            _currentMarker = null;
            _currentRangeCoordinates = null;
            _currentCellData = null;
            _currentHexcell = null;
            _buildingRange = 0;
            _currentPoints = 0;
            _biomePoints = 0;
            _influenceIndex = 0;
            onCompleteUpdateData = null;
            onBeforeUpdateData = null;
        }

        /// <summary>
        /// With no data or an index past the end, a default record with all zeros and a null cell
        /// is returned, and its Show() is false.
        /// </summary>
        public static InflunceCellData GetInflunceCellData(int index)
        {
            if(_currentCellData == null) return new InflunceCellData();

            if (index < _currentCellData.Count)
            {
                return _currentCellData[index];
            }
            else
            {
                return new InflunceCellData();
            }
        }

        /// <summary>
        /// Spawns one animated label for each shown record from the last pass, with hexCell as the
        /// built cell; keep points are folded into the building value. The records must still
        /// exist, so this runs before HidePreview or ResetPreview null them.
        /// </summary>
        public static void SetAnimatedRangeLabelsOnBuild(HexCell hexCell)
        {
            InWorldUiPoolingSystem pooledPointsRangeSystem = Game.currentGame.gameMenu.inWorldUiPoolingSystem;
            int amount = _currentCellData.Count;
            
            for (int i = 0; i < amount; i++)
            {
                InflunceCellData influnceCellData = _currentCellData[i];
                if(influnceCellData.Show() == false) continue;
                
                HexCell cell = _currentCellData[i].cell;
                PointsRangeLabelAnimated pointsRangeLabelAnimated = pooledPointsRangeSystem.GetPooledPointsRangeLabelAnimated(cell, hexCell);
                
                pointsRangeLabelAnimated.SetMergedBuildingRangePoints(influnceCellData.mergedBuildingPoints, cell.MergedBuildingType);
                pointsRangeLabelAnimated.SetBuildingRangePoints(influnceCellData.buildingPoints + influnceCellData.keepPoints, cell.BuildingType);
                pointsRangeLabelAnimated.SetFeatureRangePoints(influnceCellData.featurePoints, cell.CurrentFeatureType);
                pointsRangeLabelAnimated.SetBlockerRangePoints(influnceCellData.blockerPoints, cell.BlockerType);

                // Only records with positive merged or keep points are moved to their shared
                // position; other labels are not repositioned here.
                if (influnceCellData.mergedBuildingPoints > 0 || influnceCellData.keepPoints > 0)
                {
                    pointsRangeLabelAnimated.SetCustomPosition(influnceCellData.customPosition);
                }
            }
        }

        public static int GetTotalPoints()
        {
            return _currentPoints;
        }

        public static int GetBiomePoints()
        {
            return _biomePoints;
        }

        public static int GetPointsBudget()
        {
            // With no building selected the budget is 0; otherwise it is the building's
            // QualityPoints.
            if(_currentBuilding == null) return 0;
            return _currentBuilding.QualityPoints;
        }

        private static void UpdateRange(HexCell cell)
        {
            _currentRangeCoordinates = cell.GetCellCoordsInRange(_buildingRange);
            // The same list is also handed to the game for its own use.
            Game.currentGame.SetPreviewRangeCoordinates(_currentRangeCoordinates);
        }

        private static void SetBuildingRange()
        {
            if(_currentBuilding == null)
            {
                _buildingRange = 0;
                return;
            }

            // A keep uses the larger of its own Range and the configured KeepBuildingRange; for
            // example, Range 2 and KeepBuildingRange 3 give 3.
            if(_currentBuilding.BuildingType == BuildingType.Keep)
            {
                _buildingRange = Mathf.Max(_currentBuilding.Range, Configurations._configs.buildings.KeepBuildingRange);
            }
            else
            {
                _buildingRange = _currentBuilding.Range;
            }
        }
        
        private static void UpdatePointsAndHighlighting()
        {
            // No range, either before the first ShowPreview or after hiding, reports zero points
            // and raises no events.
            if(_currentRangeCoordinates == null)
            {
                Game.currentGame.SetCurrentPreviewPoints(0);
                return;
            }

            onBeforeUpdateData?.Invoke();

            _currentPoints = _currentBuilding != null ? _currentBuilding.BasePoints : 0;
            _currentCellData = new List<InflunceCellData>(_currentRangeCoordinates.Count);
            // The pass adds records to a fresh list and assigns overlay slots from 0. Afterwards,
            // slots past _influenceIndex are switched off: three shown records leave it at 2, so
            // slot 3 and higher deactivate; with none shown it stays -1 and all deactivate.
            _influenceIndex = -1;
            UpdateCellElements();
            
            Game.currentGame.SetCurrentPreviewPoints(_currentPoints);
            onCompleteUpdateData?.Invoke();
            PooledPreviewOverlay.Instance.DisableActiveElementAfterIndex(_influenceIndex); // Deactivate elements not in use.
        }

        /// <summary>
        /// Visits range cells in order, and the first matching check decides each cell's treatment.
        /// Order matters because the checks highlight cells and change _currentPoints as they test.
        /// </summary>
        private static void UpdateCellElements()
        {
            // Ids of keeps and merged buildings already scored in this pass, so an object covering
            // several range cells adds its points only once.
            List<string> multiCellObjectIds = new List<string>();
            
            int amount = _currentRangeCoordinates.Count;
            for(int i = 0; i < amount; i++)
            {
                HexCell cell = _hexGrid.GetCell(_currentRangeCoordinates[i]);

                // Set defaults.
                int buildingPoints = 0, featurePoints = 0, blockerPoints = 0, mergedBuildingPoints = 0, keepPoints = 0;
                Vector3 customPosition = Vector3.zero;
                
                // A missing cell still gets an all-zero record, which Show() keeps hidden.
                if(cell == null)
                {
                    SetCellPointsElement(cell, false, buildingPoints, featurePoints, blockerPoints, mergedBuildingPoints, keepPoints, customPosition);
                    continue;
                }

                // Check condition for skipping condition check.
                if (cell.IsGhostCell || cell.IsHalfOrThirdCell)
                {
                    SetCellPointsElement(cell, false, buildingPoints, featurePoints, blockerPoints, mergedBuildingPoints, keepPoints, customPosition);
                    continue;
                }
                     
                
                // Check condition which breaks out from the loop!
                if (IsMarkerCell(cell) || IsPingCell(cell) || IsExtraCardCell(cell))
                {
                    break;
                }
                
                // Check condition to continue the loop.
                if (IsKeepPreview(cell))
                {
                    SetCellPointsElement(cell, false, buildingPoints, featurePoints, blockerPoints, mergedBuildingPoints, keepPoints, customPosition);
                    continue;
                }
                
                // Check conditions with side effects & continue the loop.
                if (IsCenterBuildingCell(cell))
                {
                    if (_buildingPreview.Buildable || ShowWhenNotBuildable)
                    {
                        SetCellPointsElement(cell, true, buildingPoints, featurePoints, blockerPoints, mergedBuildingPoints, keepPoints, customPosition);
                    }
                    else if (_buildingPreview.Buildable == false)
                    {
                        PooledPreviewOverlay.Instance.DeactivateCenterElement();
                    }
                    continue;
                }
                
                // Check conditions with side effects & continue the loop.
                if(IsKeep(cell, out keepPoints, out customPosition, ref multiCellObjectIds) ||
                   IsBuilding(cell, out buildingPoints) ||
                   IsMergedBuilding(cell, out mergedBuildingPoints, out customPosition, ref multiCellObjectIds) ||
                   IsFeature(cell, out featurePoints, out blockerPoints))
                {
                    SetCellPointsElement(cell, false, buildingPoints, featurePoints, blockerPoints, mergedBuildingPoints, keepPoints, customPosition);
                    continue;
                }
                
                // Last check, just set the cell to prepare building costs.
                SetCellHighlight(cell, true, false, _previewSettings.colorRange);
            }
        }

        private static bool IsMarkerCell(HexCell cell)
        {
            // Returns true whenever a marker is selected, whatever the cell; only the highlight
            // color depends on buildability.
            if(_currentMarker == null) return false;
            
            if(!_buildingPreview.Buildable)
            {
                SetCellHighlight(cell, true, true, _previewSettings.colorPreviewNotBuildable);
                PooledPreviewOverlay.Instance.DeactivateCenterElement();
            }
            else
            {
                SetCellHighlight(cell, true, true, _previewSettings.colorPreviewMarker);
            }
            return true;
        }

        private static bool IsPingCell(HexCell cell)
        {
            // Same rule as the marker check, applied to a selected ping.
            if(_currentPing == null) return false;

            if(!_buildingPreview.Buildable)
            {
                SetCellHighlight(cell, true, true, _previewSettings.colorPreviewNotBuildable);
                PooledPreviewOverlay.Instance.DeactivateCenterElement();
            }
            else
            {
                SetCellHighlight(cell, true, true, _previewSettings.colorPreviewMarker);
            }
            return true;
        }

        private static bool IsExtraCardCell(HexCell cell)
        {
            // When buildable, a Demolition card scores the QualityPenalty of the building on the
            // cell, another card with nonzero Points scores those Points, and a zero-point card
            // only highlights. In each case _currentPoints is replaced, discarding the BasePoints
            // start value.
            if(_currentExtraCard == null) return false;

            if(!_buildingPreview.Buildable)
            {
                SetCellHighlight(cell, true, true, _previewSettings.colorPreviewNotBuildable);
                PooledPreviewOverlay.Instance.DeactivateCenterElement();
            }
            else
            {
                if(_currentExtraCard.CardType == ExtraCardType.Demolition)
                {
                    // _currentPoints can only be one cell for this extracard
                    Building cellBuilding = Configurations._configs.buildings.GetBuildingByType(cell.BuildingType);
                    // If no configured building matches the cell's type, the score is 0.
                    _currentPoints = cellBuilding != null ? cellBuilding.QualityPenalty : 0;
                    SetCellPointsElement(cell, true, 0, 0, 0, 0, 0, Vector3.zero);
                }
                else if(_currentExtraCard.Points != 0)
                {
                    _currentPoints = _currentExtraCard.Points;
                    SetCellPointsElement(cell, true, 0, 0, 0, 0, 0, Vector3.zero);
                }

                SetCellHighlight(cell, true, true, _previewSettings.colorPreviewExtra);
            }
            return true;
        }

        private static bool IsKeepPreview(HexCell cell)
        {
            if(_currentBuilding.BuildingType != BuildingType.Keep) return false;

            const bool showCenter = true;
            // This assigns the total rather than adding to it, so the result is the next upgrade's
            // additionalPoints no matter how many cells are in range.
            _currentPoints = Game.currentGame.localPlayer.GetNextKeepUpgradeStep().additionalPoints;
            // The center flag is always on, and features are shown only when the keep cannot be
            // built.
            SetCellHighlight(cell, showCenter, !_buildable, _buildable ? _previewSettings.colorPreviewBuildable : _previewSettings.colorPreviewNotBuildable);

            return true;
        }

        private static bool IsCenterBuildingCell(HexCell cell)
        {
            // Biome points are added only when the cell is buildable, has a biome and gets a
            // nonzero value; the color then shows the sign. For example, -2 on a buildable cell
            // lowers the total by 2 and uses the negative biome color.
            if(cell != _currentHexcell) return false;

            const bool showCenter = true;
            int biomPoints = _currentBuilding.GetInfluencePointsForMapBiome(cell.CurrentBiome);
            Color color = _buildable ? _previewSettings.colorPreviewBuildable : _previewSettings.colorPreviewNotBuildable;
            
            if(_buildable && cell.CurrentBiome != HexCellBiome.None && biomPoints != 0)
            {
                _currentPoints += biomPoints;
                if (biomPoints == 0)
                {
                    color = _previewSettings.colorPreviewBuildable;
                }
                else if (biomPoints > 0)
                {
                    color = _previewSettings.colorPreviewBuildableBiomePositive;
                }
                else
                {
                    color = _previewSettings.colorPreviewBuildableBiomeNegative;
                }
            }

            // Applies the building's changed biome to this cell for the preview; SetPreviewState
            // resets it later.
            SetPreviewBiome(cell, false);
            // Stored even when not buildable, so GetBiomePoints can be nonzero while nothing was
            // added to the total.
            _biomePoints = biomPoints;
            SetCellHighlight(cell, showCenter, !_buildable, color);

            return true;
        }

        /// <summary>
        /// Every cell of an existing keep is highlighted by its influence value, but only the first
        /// cell with a builtObjectId new to this pass adds points and a label position; later cells
        /// of the same keep end with keepPoints 0.
        /// </summary>
        private static bool IsKeep(HexCell cell, out int keepPoints, out Vector3 customPosition, ref List<string> multiCellObjectIds)
        {
            keepPoints = 0;
            customPosition = Vector3.zero;
            
            if (cell.BuildingType != BuildingType.Keep) return false;
            
            keepPoints = _currentBuilding.GetInfluencePointsForBuilding(cell.BuildingType);
            HighlightBuildingCell(cell, keepPoints);

            if (CanAddPoints(cell, ref multiCellObjectIds))
            {
                customPosition = GetKeepPosition(cell);
                _currentPoints += keepPoints;
            }
            else
            {
                keepPoints = 0;
            }
            
            return true;
        }

        /// <summary>
        /// Unlike keeps and merged buildings, each cell with a building adds its points, with no
        /// check for duplicate objects.
        /// </summary>
        private static bool IsBuilding(HexCell cell, out int buildingPoints)
        {
            buildingPoints = 0;
            
            if (cell.BuildingType == BuildingType.None) return false;
            
            buildingPoints = _currentBuilding.GetInfluencePointsForBuilding(cell.BuildingType);
            _currentPoints += buildingPoints;
            HighlightBuildingCell(cell, buildingPoints);

            return true;
        }

        private static void HighlightBuildingCell(HexCell cell, int points)
        {
            Color color = _previewSettings.colorRangeBuildingNeutral; //Default
            // The highlighted case is tested first. For example, +3 with the highlight flag uses
            // the highlighted color, +3 without it uses the positive color, and -1 uses the
            // negative color.
            if (points > 0 && _currentBuilding.HasHighlightInfluencePointsForBuilding(cell.BuildingType))
            {
                color = _previewSettings.colorRangeBuildingPositiveHighlighted;
            }
            else if (points == 0)
            {
                // Default
            }
            else if (points > 0)
            {
                color = _previewSettings.colorRangeBuildingPositive;
            }
            else if (points < 0)
            {
                color = _previewSettings.colorRangeBuildingNegative;
            }
            
            SetCellHighlight(cell, true, false, color);
        }

        private static Vector3 GetKeepPosition(HexCell cell)
        {
            // Finds the built keep by the cell's builtObjectId and uses its own hex cell's
            // Position, so every cell of one keep points to the same spot.
            return GameData.loadedData.GetBuiltBuildingCached(BuildingType.Keep, cell.builtObjectId).GetHexCell().Position;
        }

        private static bool IsFeature(HexCell cell, out int featurePoints, out int blockerPoints)
        {
            featurePoints = 0;
            blockerPoints = 0;
            
            // Feature and blocker are looked up separately with the same influence table, and both
            // are added. For example, feature +2 and blocker -2 sum to 0 and give the neutral
            // color, unless the positive feature is flagged for highlight, which takes precedence.
            if (cell.CurrentFeatureType == HexCellFeature.None && cell.BlockerType == HexCellFeature.None) return false;
            
            featurePoints = _currentBuilding.GetInfluencePointsForMapFeature(cell.CurrentFeatureType);
            blockerPoints = _currentBuilding.GetInfluencePointsForMapFeature(cell.BlockerType);
            _currentPoints += featurePoints + blockerPoints;
            
            Color color = _previewSettings.colorRangeMapNeutral; //Default
            
            if (FeatureHighlight(blockerPoints, cell.BlockerType) || 
                FeatureHighlight(featurePoints, cell.CurrentFeatureType))
            {
                color = _previewSettings.colorRangeMapPositiveHighlight;
            }
            else if (blockerPoints + featurePoints == 0)
            {
                // Default
            }
            else if (blockerPoints + featurePoints > 0)
            {
                color = _previewSettings.colorRangeMapPositive;
            }
            else if (blockerPoints + featurePoints < 0)
            {
                color = _previewSettings.colorRangeMapNegative;
            }
            
            cell.Highlight(true, color, true);
            return true;
        }

        private static bool FeatureHighlight(int points, HexCellFeature feature)
        {
            // A feature counts as highlighted only when its points are positive and the building
            // flags that feature.
            if (points > 0 && _currentBuilding.HasHighlightInfluencePointsForMapFeature(feature))
            {
                return true;
            }
            return false;
        }

        private static bool IsMergedBuilding(HexCell cell, out int mergedBuildingPoints, out Vector3 customPosition, ref List<string> multiCellObjectIds)
        {
            mergedBuildingPoints = 0;
            customPosition = Vector3.zero;
            
            if(cell.MergedBuildingType == MergedBuildingType.None) return false;
            
            // The color follows the sign and is applied to every cell of the merged building, but
            // points and a label position are counted only once per builtObjectId.
            mergedBuildingPoints = _currentBuilding.GetInfluencePointsForMergedBuilding(cell.MergedBuildingType);

            Color color = _previewSettings.colorRangeMergedBuildingNeutral; //Default
            if (mergedBuildingPoints > 0)
            {
                color = _previewSettings.colorRangeMergedBuildingPositive;
            }
            else if (mergedBuildingPoints < 0)
            {
                color = _previewSettings.colorRangeMergedBuildingNegative;
            }

            cell.Highlight(true, color, true);

            if (CanAddPoints(cell, ref multiCellObjectIds))
            {
                customPosition = GetMergedBuildingPosition(cell);
                _currentPoints += mergedBuildingPoints;
            }
            else
            {
                mergedBuildingPoints = 0;
            }
            
            return true;
        }

        private static Vector3 GetMergedBuildingPosition(HexCell cell)
        {
            // The Centered setting places the label at the merged building's center; otherwise it
            // uses the world position of the first counted cell.
            if (_previewSettings.mergedBuildingPointsPosition == MergedBuildingPointsPosition.Centered)
            {
                return GameData.loadedData.GetBuiltMergedBuildingCached(cell.MergedBuildingType, cell.builtObjectId).GetCenterPosition();
            }
            return cell.WorldPosition;
        }

        private static void SetCellPointsElement(HexCell cell, bool isCenter, int buildingPoints, int featurePoints, int blockerPoints, int mergedBuildingPoints, int keepPoints, Vector3 customPosition)
        {
            // The record is appended first, so Count - 1 is its index for both the center element
            // and the overlay slot.
            _currentCellData.Add(new InflunceCellData()
            {
                blockerPoints = blockerPoints,
                buildingPoints = buildingPoints,
                featurePoints = featurePoints,
                mergedBuildingPoints = mergedBuildingPoints,
                keepPoints = keepPoints,
                customPosition = customPosition,
                cell = cell
            });
            
            if (isCenter)
            {
                int centerIndex = _currentCellData.Count - 1;
                PooledPreviewOverlay.Instance.ActivateCenterElement(centerIndex); // Data for overlay stored in center element.
            }
            
            InflunceCellData influnceCellData = _currentCellData[^1];
            // Only nonzero records take the next overlay slot. For example, if records 0 and 1 are
            // zero and record 2 totals 3, slot 0 is pointed at record 2.
            if (influnceCellData.Show())
            {
                _influenceIndex += 1;
                PooledPreviewOverlay.Instance.TryUpdateElementAtIndex(_influenceIndex, _currentCellData.Count - 1);
            }
        }
        
        private static void SetPreviewBiome(HexCell cell, bool reset)
        {
            // Does nothing unless the building changes the biome on preview; reset clears the
            // preview biome back to None.
            if (_currentBuilding.ChangeMapBiomeOnPreview)
            {
                if (reset)
                {
                    cell.PreviewBiome = HexCellBiome.None;
                }
                else
                {
                    cell.PreviewBiome = _currentBuilding.ChangedMapBiome;
                }
            }
        }

        private static bool SetCurrentHexcell(HexCell cell)
        {
            // SetPreviewState runs while _currentHexcell still names the previous cell, so that
            // cell's biome is reset and its onPreview callback receives true before the switch.
            if(_currentHexcell != cell)
            {
                SetPreviewState(true);

                _currentHexcell = cell;
                return true;
            }
            return false;
        }

        private static void SetCellHighlight(HexCell cell, bool highlight, bool showFeature, Color color)
        {
            cell.Highlight(highlight, color, showFeature);            
        }

        /// <summary>
        /// Turns the highlight on or off over the current range, skipping missing cells;
        /// ShowPreview and HidePreview call it with false to clear the last range.
        /// </summary>
        private static void SetCellHighlights(bool state)
        {
            if(_currentRangeCoordinates == null) return;

            int coordinatesAmount = _currentRangeCoordinates.Count;
            for(int i = 0; i < coordinatesAmount; i++)
            {
                HexCell cell = _hexGrid.GetCell(_currentRangeCoordinates[i]);
                if(cell != null)
                {
                    cell.Highlight(state, _previewSettings.colorPreviewBuildable, true);
                }
            }
        }

        private static void SetPreviewState(bool state)
        {
            // No-op without a selected building. For a keep, every range cell is visited; for
            // other buildings, only the hovered cell is. Each visited cell first has its preview
            // biome reset, then passes state to its onPreview callback if it has one.
            if(_currentBuilding == null) return;

            if(_currentRangeCoordinates != null && _currentBuilding.BuildingType == BuildingType.Keep)
            {
                int coordinatesAmount = _currentRangeCoordinates.Count;
                for(int i = 0; i < coordinatesAmount; i++)
                {
                    HexCell cell = _hexGrid.GetCell(_currentRangeCoordinates[i]);
                    if (cell == null) continue;
                    SetPreviewBiome(cell, true);
                    
                    if (cell.onPreview == null) continue;
                    cell.onPreview(cell, state);
                }
            }
            else
            {
                if(_currentHexcell != null)
                {
                    SetPreviewBiome(_currentHexcell, true);

                    if (_currentHexcell.onPreview == null) return;
                    _currentHexcell.onPreview(_currentHexcell, state);
                }
            }
        }

        private static void DisablePreview()
        {
            // Deactivates every overlay element only when a range exists; the call is wrapped in a
            // profiler sample.
            if(_currentRangeCoordinates == null) 
            {
                return;
            }
            UnityEngine.Profiling.Profiler.BeginSample("PreviewSystem - Deactivating Preview Overlay");
            PooledPreviewOverlay.Instance.DeactivateAll();
            UnityEngine.Profiling.Profiler.EndSample();
        }

        private static bool CanAddPoints(HexCell cell, ref List<string> multiCellObjectIds)
        {
            // Returns true and records the id the first time a builtObjectId appears in a pass,
            // and false for later cells with the same id.
            if(multiCellObjectIds.Contains(cell.builtObjectId) == false)
            {
                multiCellObjectIds.Add(cell.builtObjectId);
                return true;
            }
            return false;
        }
    }
}
