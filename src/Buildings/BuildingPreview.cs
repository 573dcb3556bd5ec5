/*
 * Shows a building, extra card, marker or ping at a hovered hex before it is placed, and works out
 * the points that placement would score. Tinting works in two steps: each colored renderer's
 * original shader color is recorded once, possibly after a ColorChanger finishes, and Colorize
 * then swaps between those originals and the buildable or not-buildable tint through a shared
 * MaterialPropertyBlock. The Update*Preview methods run each time the hovered cell changes. They
 * clear the highlights of the previous range and highlight every cell in the new range. Each cell
 * gets a points label, and the total comes back to the caller. Buildings that span several cells,
 * merged buildings and keeps, are scored once per building by UpdateBigBuildingPreviewPoints
 * rather than once per cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Map;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Buildings
{
    public class BuildingPreview : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// Renderers listed here are the only ones SaveOriginalColors records and Colorize tints;
        /// skinned and plain meshes are kept in separate lists with matching separate color lists.
        /// </summary>
        [Header("Color")] 
            [SerializeField] List<MeshRenderer> coloredMeshes = new List<MeshRenderer>();
            [SerializeField] List<SkinnedMeshRenderer> coloredSkinnedMeshes = new List<SkinnedMeshRenderer>();
            /// <summary>
            /// Used for every colored renderer while Colorize is called with buildable false and
            /// reset false.
            /// </summary>
            [SerializeField] Color notBuildableColor = new Color(1f,0f,0f,1f);
            [SerializeField] Color buildableColor = new Color(0f,1f,0f,1f);
            /// <summary>
            /// When false, a buildable preview keeps its recorded original colors instead of
            /// switching to buildableColor.
            /// </summary>
            [SerializeField] bool tintIfBuildable = true;
            /// <summary>
            /// Shader property read when recording originals and written when tinting, so every
            /// colored material must expose this color property.
            /// </summary>
            [SerializeField] string shaderColorName = "_BaseColor";
    
        /// <summary>
        /// Objects deactivated while the preview is shown and reactivated by ResetPreview.
        /// </summary>
        [Header("Other")] 
            [SerializeField] List<GameObject> hiddenObjects = new List<GameObject>();

        #endregion
    
        public GameObject Prefab { get; set; }
        /// <summary>
        /// Reads activeSelf, so a preview under an inactive parent still reports true.
        /// </summary>
        public bool IsActive { get { return gameObject.activeSelf; } set { gameObject.SetActive(value); } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Placeable placeable { get; private set; }
        /// <summary>
        /// Only stores the flag; it does not recolor the preview, which happens in Colorize.
        /// </summary>
        public bool Buildable { get { return buildable; } set { buildable = value; } }

        /// <summary>
        /// Hex currently under the preview; UpdateBuildingPreview uses it to restore the previous
        /// cell before moving on.
        /// </summary>
        public HexCell hexCell { get; private set; }
        /// <summary>
        /// True once Colorize has applied a tint; lets Colorize skip repeating work when the
        /// buildable state has not changed.
        /// </summary>
        bool colorized = false;
        bool buildable = true;
        /// <summary>
        /// True when a ColorChanger is present; originals are then read from the renderer property
        /// block instead of the shared materials, and resetting re-applies them instead of clearing
        /// the block.
        /// </summary>
        bool hasPropertyBlock = false;
        /// <summary>
        /// Colorize does nothing until this is set, so a preview whose ColorChanger has not
        /// reported yet stays untinted.
        /// </summary>
        bool originalColorsSaved = false;
        /// <summary>
        /// Set at the start of the single recording pass so later calls from Awake,
        /// InitializePreview or the ColorChanger event do not append duplicate colors.
        /// </summary>
        bool startedSavingOriginalColors = false;

        PlacedBuilding placedBuilding;

        /// <summary>
        /// One entry per material of each non-null renderer in coloredMeshes, in list order;
        /// Colorize walks it with a running index that depends on this exact order.
        /// </summary>
        List<Color> originalColors = new List<Color>();
        List<Color> originalSkinnedColors = new List<Color>();

        /// <summary>
        /// Shared block reused for every renderer write; created in InitializePreview, which must
        /// run before any Colorize call.
        /// </summary>
        MaterialPropertyBlock colorBlock;

        /// <summary>
        /// Per-building summary gathered while scanning the range: all in-range cells that share
        /// one builtObjectId are folded into a single entry. The entry records their summed
        /// positions and count for averaging, and the cell closest to the hovered cell for placing
        /// the label.
        /// </summary>
        class BigBuildingPreviewData
        {
            public string buildingId = "";
            public HexCell builtCell;
            /// <summary>
            /// Sum of Position of every in-range cell of the building; divided by cellCount to
            /// place a centered label.
            /// </summary>
            public Vector3 cellAggregatedPosition = Vector3.zero;
            public int cellCount;
            public HexCell nearestCell;
            /// <summary>
            /// Distance from the hovered cell's world position to nearestCell; starts at the first
            /// cell found.
            /// </summary>
            public float smallestDistance = float.MaxValue;

            public BigBuildingPreviewData(string buildingId, HexCell builtCell, Vector3 cellAggregatedPosition, int cellCount, HexCell nearestCell, float smallestDistance)
            {
                this.buildingId = buildingId;
                this.builtCell = builtCell;
                this.cellAggregatedPosition = cellAggregatedPosition;
                this.cellCount = cellCount;
                this.nearestCell = nearestCell;
                this.smallestDistance = smallestDistance;
            }
        }

        /// <summary>
        /// Keeps a Placeable that is already set and starts recording original colors as soon as
        /// the component wakes.
        /// </summary>
        void Awake()
        {
            if(placeable == null)
            {
                placeable = GetComponent<Placeable>();
            }

            placedBuilding = GetComponent<PlacedBuilding>();

            OnBeforeSaveOrigonalColors();
        }

        /// <summary>
        /// Removes the handler only under the same condition that added it in
        /// OnBeforeSaveOrigonalColors.
        /// </summary>
        void OnDestroy()
        {
            ColorChanger colorChanger = gameObject.GetComponent<ColorChanger>();

            if(colorChanger != null && !colorChanger.ChangedMeshColor)
                colorChanger.onColorChanged -= SaveOriginalColors;
        }

        /// <summary>
        /// Puts a fresh preview into its idle state: color block ready, originals queued for
        /// recording, helper objects hidden, placement components in preview mode, and the object
        /// deactivated until the caller shows it.
        /// </summary>
        public void InitializePreview(GameObject prefab)
        {
            // Must exist before Colorize or ResetColors reach ChangeMaterialColor.
            colorBlock = new MaterialPropertyBlock();
            // Calling again here is harmless once recording has started, because
            // SaveOriginalColors runs its body only once.
            OnBeforeSaveOrigonalColors();

            Prefab = prefab;

            HideObjects();

            placeable?.InitializePreviewMode();

            // Placed-only elements are switched off so the preview does not show them.
            placedBuilding?.SetPlacedElementsState(false);

            SetActive(false);
        }

        /// <summary>
        /// Returns the object to its placed appearance: hidden objects come back and renderers get
        /// their original colors. The colorized flag is cleared so the next Colorize call tints
        /// again.
        /// </summary>
        public void ResetPreview()
        {
            Buildable = false;     
            placeable?.ResetPreviewMode();

            HideObjects(false);
            ResetColors();
            colorized = false;
        }

        /// <summary>
        /// Decides when originals can be recorded. When a ColorChanger has not yet colored the
        /// meshes, recording is deferred to its onColorChanged event after asking it to Colorize,
        /// so the recorded colors are the changed ones. In every other case, recording happens at
        /// once.
        /// </summary>
        void OnBeforeSaveOrigonalColors()
        {
            ColorChanger colorChanger = gameObject.GetComponent<ColorChanger>();
            hasPropertyBlock = colorChanger != null;

            if(colorChanger != null && !colorChanger.ChangedMeshColor)
            {
                colorChanger.onColorChanged += SaveOriginalColors;
                colorChanger.Colorize();
            }
            else
            {
                SaveOriginalColors();
            }
        }

        /// <summary>
        /// Appends one color per material slot, first for coloredMeshes and then for
        /// coloredSkinnedMeshes, skipping null renderers. For example, two meshes with 2 and 3
        /// materials give five entries. With a property block, every slot of a renderer gets the
        /// same color, since the block belongs to the renderer rather than to the material.
        /// </summary>
        void SaveOriginalColors()
        {
            if(!startedSavingOriginalColors)
            {
                startedSavingOriginalColors = true;

                for (int i = 0; i < coloredMeshes.Count; i++)
                {
                    if(coloredMeshes[i] != null)
                    {
                        for (int j = 0; j < coloredMeshes[i].sharedMaterials.Length; j++)
                        {
                            if(hasPropertyBlock)
                            {
                                // A new block is read for every material, and its color stands for
                                // the whole renderer.
                                MaterialPropertyBlock block = new MaterialPropertyBlock();
                                coloredMeshes[i].GetPropertyBlock(block);

                                originalColors.Add(block.GetColor(shaderColorName));
                            }
                            else
                            {
                                // Without a property block the color comes from the shared
                                // material asset itself.
                                originalColors.Add(coloredMeshes[i].sharedMaterials[j].GetColor(shaderColorName));
                            }
                        }
                    }
                }

                for (int i = 0; i < coloredSkinnedMeshes.Count; i++)
                {
                    if(coloredSkinnedMeshes[i] != null)
                    {
                        for (int j = 0; j < coloredSkinnedMeshes[i].sharedMaterials.Length; j++)
                        {
                            if(hasPropertyBlock)
                            {
                                MaterialPropertyBlock block = new MaterialPropertyBlock();
                                coloredSkinnedMeshes[i].GetPropertyBlock(block);

                                originalSkinnedColors.Add(block.GetColor(shaderColorName));
                            }
                            else
                            {
                                originalSkinnedColors.Add(coloredSkinnedMeshes[i].sharedMaterials[j].GetColor(shaderColorName));
                            }
                        }
                    }
                }
                originalColorsSaved = true;
            }
        }

        /// <summary>
        /// With a ColorChanger the originals live in property blocks, so they are written back
        /// through Colorize in reset mode. Otherwise clearing the block lets each renderer fall
        /// back to its material colors.
        /// </summary>
        void ResetColors()
        {
            if(hasPropertyBlock)
            {
                // Passing reset true forces the write even if the preview was never tinted, and
                // leaves the stored buildable flag true.
                Colorize(true, true);
            }
            else
            {
                for (int i = 0; i < coloredMeshes.Count; i++)
                {
                    if(coloredMeshes[i] != null)
                    {
                        coloredMeshes[i].SetPropertyBlock(null);
                    }
                }

                for (int i = 0; i < coloredSkinnedMeshes.Count; i++)
                {
                    if(coloredSkinnedMeshes[i] != null)
                    {
                        coloredSkinnedMeshes[i].SetPropertyBlock(null);
                    }
                }
            }
        }

        /// <summary>
        /// Only touches the GameObject when the state actually changes.
        /// </summary>
        public void SetActive(bool active)
        {
            if(IsActive != active) 
                IsActive = active;
        }

        /// <summary>
        /// Tints every colored renderer as buildable or not-buildable, or restores originals when
        /// reset is true. It works only after originals are recorded, and it skips the pass when
        /// this state was already applied. For example, calling Colorize(false) twice in a row
        /// writes colors only once.
        /// </summary>
        public void Colorize(bool buildable = false, bool reset = false)
        {
            if(originalColorsSaved)
            {
                if(buildable != this.buildable || !colorized || reset)
                {
                    colorized = true;
                    this.buildable = buildable;

                    // Running index into originalColors; it advances per material in the same
                    // order SaveOriginalColors used, so each slot finds its own original.
                    int matIndex = 0;

                    for (int i = 0; i < coloredMeshes.Count; i++)
                    {
                        if(coloredMeshes[i] == null) continue;

                        for (int j = 0; j < coloredMeshes[i].sharedMaterials.Length; j++)
                        {
                            ChangeMaterialColor(coloredMeshes[i], j, originalColors[matIndex], reset);
                            matIndex++;
                        }
                    }

                    // The skinned list has its own color list, so its index starts again at zero.
                    matIndex = 0;
                    for (int i = 0; i < coloredSkinnedMeshes.Count; i++)
                    {
                        for (int j = 0; j < coloredSkinnedMeshes[i].sharedMaterials.Length; j++)
                        {
                            ChangeMaterialColor(coloredSkinnedMeshes[i], j, originalSkinnedColors[matIndex], reset);
                            matIndex++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the color for one slot: the original when resetting, notBuildableColor when not
        /// buildable, buildableColor when buildable and tinting is enabled, and otherwise the
        /// original. It writes that color into the shared colorBlock and applies the block to the
        /// whole renderer.
        /// </summary>
        void ChangeMaterialColor(Renderer renderer, int materialIndex, Color color, bool reset)
        {
            Color newColor = color;
            // Reads the field set by Colorize, not a parameter, so the buildable state comes from
            // the last Colorize call.
            if(!reset)
            {
                if(!buildable)
                {
                    newColor = notBuildableColor;
                }
                else if(buildable && tintIfBuildable)
                {
                    newColor = buildableColor;
                }
            }

            colorBlock.SetColor(shaderColorName, newColor);
            renderer.SetPropertyBlock(colorBlock);
        }

        /// <summary>
        /// hide true deactivates every listed object; hide false reactivates them.
        /// </summary>
        public void HideObjects(bool hide = true)
        {
            foreach(GameObject go in hiddenObjects)
            {
                go.SetActive(!hide);
            }
        }

        /// <summary>
        /// Adds the given degrees around the preview's own Y axis; repeated calls accumulate.
        /// </summary>
        public void Rotate(int rotationDegree)
        {
            transform.Rotate(0f, rotationDegree, 0f);
        }

        public void UpdateCollidables(bool buildable)
        {
        }

        /// <summary>
        /// Moves the building preview to hexCell and refreshes the map around it. The previous
        /// cell, and for a keep its neighbors, get onPreview with true. The new cell gets onPreview
        /// with false. All previously highlighted range cells are cleared before UpdateRange
        /// highlights the new range. The returned value is the projected total from UpdateRange, or
        /// a keep upgrade step's points when that step has any. newRangeCoordinates receives the
        /// new range so the caller can pass it back next time.
        /// </summary>
        public int UpdateBuildingPreview(
            HexCell hexCell, bool buildable, Building currentBuilding,
            List<HexCoordinates> previewRangeCoordinates,
            BuildingPreviewSettings buildingPreviewSettings,
            HexGrid hexGrid,
            out List<HexCoordinates> newRangeCoordinates)
        {
            int additionalPoints;
        
            // Null only on the first update, when there is no previous cell to restore.
            if(this.hexCell != null)
            {
                if(currentBuilding.BuildingType == BuildingType.Keep && Configurations._configs.buildings.KeepBuildingRange > 0)
                {
                    foreach(HexCell hc in this.hexCell.neighbors)
                    {
                        hc.onPreview?.Invoke(hc, true);
                    }
                }

                this.hexCell.onPreview?.Invoke(this.hexCell, true);
            }

            this.hexCell = hexCell;
            hexCell.onPreview?.Invoke(this.hexCell, false);
            // Reinitialized here, but UpdateRange writes the actual value through its out
            // parameter.
            additionalPoints = 0;
            // An empty list means ResetPreviousRange finds no coordinate to keep, so every
            // previously highlighted cell is cleared before the new range is drawn.
            newRangeCoordinates = new List<HexCoordinates>();

            ResetPreviousRange(previewRangeCoordinates, newRangeCoordinates, hexGrid);

            // Despite its name this holds UpdateRange's full total: base points plus all
            // influences. additionalPoints receives only the biome part. For example, base 3,
            // biome influence +2 and a neighboring building influence of -1 give 4 here and 2 in
            // additionalPoints.
            int additionalPointsInPoints = UpdateRange(currentBuilding, buildingPreviewSettings, hexGrid, out additionalPoints, out newRangeCoordinates);
            if(buildable)
            {
                // For a keep, the score comes from the next keep upgrade step, taken from the
                // challenge setup in Challenge mode and from the local player otherwise.
                if(currentBuilding.BuildingType == BuildingType.Keep)
                {
                    KeepUpgradeStep upgradeStep;
                    if(GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                    {
                        upgradeStep = GameManager.GetChallengeKeepUpgradeStep();
                    }
                    else
                    {
                        upgradeStep = Game.currentGame.localPlayer.GetNextKeepUpgradeStep();
                    }

                    // When the step grants no points, the label is not refreshed and the
                    // UpdateRange total is returned unchanged.
                    if(upgradeStep.additionalPoints != 0)
                    {
                        additionalPointsInPoints = upgradeStep.additionalPoints;

                        int buildingPoints = currentBuilding.QualityPoints;
                        Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell).SetTotalPoints(additionalPointsInPoints, hexCell.CurrentBiome, additionalPoints, currentBuilding.BasePoints, buildingPoints);
                    }
                }
                else
                {
                    int buildingPoints = currentBuilding.QualityPoints;
                    Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell).SetTotalPoints(additionalPointsInPoints, hexCell.CurrentBiome, additionalPoints, currentBuilding.BasePoints, buildingPoints);
                }

                // Lets the cell show the biome the building would turn it into.
                if(currentBuilding.ChangeMapBiomeOnPreview) 
                    hexCell.PreviewBiome = currentBuilding.ChangedMapBiome;
            }
            else
            {
                // Not buildable: the label is hidden and the cell is marked with the not-buildable
                // color.
                hexCell.pointsLabel?.HidePooledObject();
                hexCell.Highlight(true, buildingPreviewSettings.colorPreviewNotBuildable, true);
            }

            if(currentBuilding.BuildingType == BuildingType.Keep
                || currentBuilding.BuildingType == BuildingType.Keep)
            {
                // A keep with a positive configured range also covers its neighbors. They get the
                // same biome preview or not-buildable marking as the center, and their labels are
                // hidden.
                if(currentBuilding.BuildingType == BuildingType.Keep 
                    && Configurations._configs.buildings.KeepBuildingRange > 0)
                {
                    foreach(HexCell hc in hexCell.neighbors)
                    {
                        hc.onPreview?.Invoke(hc, false);
                        if(buildable && currentBuilding.ChangeMapBiomeOnPreview)
                        {
                            hc.PreviewBiome = currentBuilding.ChangedMapBiome; 
                        }
                        else if(!buildable)
                        {
                            hc.Highlight(true, buildingPreviewSettings.colorPreviewNotBuildable, true);
                        }

                        hc.pointsLabel?.HidePooledObject();

                    }
                }
            }

            return additionalPointsInPoints;
        }

        /// <summary>
        /// Preview for an extra card, which affects only the hovered cell: the new range is that
        /// single coordinate. The previous range is cleared except for it. The return value is the
        /// card's own points, or for a Weather card the quality penalty of the building on the
        /// cell.
        /// </summary>
        public int UpdateExtraPreview(
        HexCell hexCell, bool buildable, ExtraCard currentExtraCard,
        List<HexCoordinates> previewRangeCoordinates,
        BuildingPreviewSettings buildingPreviewSettings,
        HexGrid hexGrid,
        out List<HexCoordinates> newRangeCoordinates)
        {
            this.hexCell = hexCell;
            int cardPoints = currentExtraCard.Points;
            int additionalPoints = 0;
            // Seeded with the hovered cell so ResetPreviousRange keeps that cell's highlight and
            // clears the rest.
            newRangeCoordinates = new List<HexCoordinates>(){this.hexCell.Coordinates};
            
            ResetPreviousRange(previewRangeCoordinates, newRangeCoordinates, hexGrid);

            if(buildable) 
            {
                if(currentExtraCard.CardType == ExtraCardType.Weather)
                {
                    Building building = Configurations._configs.buildings.GetBuildingByType(hexCell.BuildingType);
                    // Zero when no building config matches the cell's building type.
                    cardPoints = building?.QualityPenalty ?? 0;
                    Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell).SetTotalPoints(cardPoints, hexCell.CurrentBiome, additionalPoints, 0, 0);
                }
                else if(currentExtraCard.Points != 0)
                {
                    Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell).SetTotalPoints(cardPoints, hexCell.CurrentBiome, additionalPoints, 0, 0);
                }

                if(currentExtraCard.ChangeMapBiomeOnPreview) 
                    hexCell.PreviewBiome = currentExtraCard.ChangedMapBiome;

                hexCell.Highlight(true, buildingPreviewSettings.colorPreviewExtra, true);
            }
            else
            {
                hexCell.pointsLabel?.HidePooledObject();

                hexCell.Highlight(true, buildingPreviewSettings.colorPreviewNotBuildable, true);
            }

            // When not buildable this is still the card's configured points, because the Weather
            // lookup only runs in the buildable branch.
            return cardPoints;
        }

        /// <summary>
        /// Same single-cell flow as UpdateExtraPreview for markers and pings, which score nothing:
        /// the label shows 0 and the method always returns 0.
        /// </summary>
        public int UpdateMarkerOrPingPreview(
        HexCell hexCell, bool buildable,
        List<HexCoordinates> previewRangeCoordinates,
        BuildingPreviewSettings buildingPreviewSettings,
        HexGrid hexGrid,
        out List<HexCoordinates> newRangeCoordinates)
        {
            this.hexCell = hexCell;
            int cardPoints = 0;
            int additionalPoints = 0;
    
            newRangeCoordinates = new List<HexCoordinates>(){this.hexCell.Coordinates};
            
            ResetPreviousRange(previewRangeCoordinates, newRangeCoordinates, hexGrid);

            if(buildable) 
            {
                Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell).SetTotalPoints(cardPoints, hexCell.CurrentBiome, additionalPoints, 0, 0);
                hexCell.Highlight(true, buildingPreviewSettings.colorPreviewMarker, true);
            }
            else
            {
                hexCell.pointsLabel?.HidePooledObject();

                hexCell.Highlight(true, buildingPreviewSettings.colorPreviewNotBuildable, true);
            }

            return cardPoints;
        }

        /// <summary>
        /// Undoes the preview on each previously highlighted cell that is not in the new range. Its
        /// highlight is turned off with transparent white, its label is hidden and its biome
        /// preview is removed. A cell that stays in range keeps its highlight, and its label is
        /// hidden only when it belongs to a merged building. A null previous list means nothing was
        /// shown yet.
        /// </summary>
        void ResetPreviousRange(List<HexCoordinates> previousRangeCoordinates, List<HexCoordinates> newRangeCoordinates, HexGrid hexGrid)
        {
            if(previousRangeCoordinates != null)
            {
                foreach(HexCoordinates coords in previousRangeCoordinates)
                {
                    HexCell cell = hexGrid.GetCell(coords);
                    
                    if(cell != null)
                    {
                        // Linear Contains per coordinate; fine for small ranges but quadratic in
                        // range size.
                        if(!newRangeCoordinates.Contains(coords))
                        {
                            cell.Highlight(false, new Color(1f,1f,1f,0f), true);
                            cell.pointsLabel?.HidePooledObject();

                            cell.PreviewBiome = HexCellBiome.None;
                        }
                        else
                        {
                            if(cell.MergedBuildingType != MergedBuildingType.None)
                            {
                                cell.pointsLabel?.HidePooledObject();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlights every cell within the building's range and sums its projected points. Start
        /// from BasePoints, then add one case per cell. The placement cell, and a keep's neighbors,
        /// add the building's influence for the hovered cell's biome. Single buildings add their
        /// per-type influence. Open cells add influences for their blocker and feature. Merged
        /// buildings and keeps only raise a flag and are scored once each afterwards. Every
        /// non-ghost cell in range gets a points label.
        /// </summary>
        int UpdateRange(Building currentBuilding, BuildingPreviewSettings buildingPreviewSettings, HexGrid hexGrid, out int additionalPoints, out List<HexCoordinates> newRangeCoordinates)
        {
            int points = currentBuilding.BasePoints;
            int additionalPointsInPoints = 0;
            additionalPoints = 0;

            int range = currentBuilding.Range;
            // A keep reaches at least the configured keep range even if its own Range is smaller.
            if(currentBuilding.BuildingType == BuildingType.Keep)
                range = Mathf.Max(range, Configurations._configs.buildings.KeepBuildingRange);

            newRangeCoordinates = hexCell.GetCellCoordsInRange(range);
            
            bool hasMergedBuildingPressure = false;
            bool hasKeepPressure = false;

            for (int i = 0; i < newRangeCoordinates.Count; i++)
            {
                HexCell cell = hexGrid.GetCell(newRangeCoordinates[i]);

                if(cell != null)
                {
                    // Ghost cells are skipped entirely: no highlight, no label and no points.
                    if(cell.IsGhostCell) continue;

                    int cardMapFeatureRangePoints = 0;
                    int cardBiomeRangePoints = 0;
                    int buildingPoints = 0;

                    // Clears any earlier biome preview; UpdateBuildingPreview sets it again
                    // afterwards for the placement cells.
                    cell.PreviewBiome = HexCellBiome.None;

                    // For a keep with a positive range, each neighbor found in range repeats the
                    // center's biome bonus, because the lookup always uses the hovered cell's
                    // biome. For example, an influence of +1 on the center and six neighbors adds
                    // 7.
                    if(cell == hexCell || (currentBuilding.BuildingType == BuildingType.Keep
                    && Configurations._configs.buildings.KeepBuildingRange > 0 && hexCell.neighbors.Contains(cell)))
                    {
                        int biomeInfluencePoints = currentBuilding.GetInfluencePointsForMapBiome(hexCell.CurrentBiome);

                        if(hexCell.CurrentBiome != HexCellBiome.None && biomeInfluencePoints != 0)
                        {
                            additionalPointsInPoints += biomeInfluencePoints;
                            points += biomeInfluencePoints;
                            
                            additionalPoints += biomeInfluencePoints;

                            // Positive or negative is judged from the running biome total so far,
                            // not from this cell's value alone.
                            cell.Highlight(true, biomeInfluencePoints == 0 ? buildingPreviewSettings.colorPreviewBuildable : 
                                additionalPointsInPoints > 0 ? buildingPreviewSettings.colorPreviewBuildableBiomePositive 
                                : buildingPreviewSettings.colorPreviewBuildableBiomeNegative);
                        }
                        else
                        {
                            cell.Highlight(true, buildingPreviewSettings.colorPreviewBuildable);
                        }
                    }
                    else if(cell.BuildingType != BuildingType.None) 
                    {
                        int buildingInfluencePoints = currentBuilding.GetInfluencePointsForBuilding(cell.BuildingType);
                        if(buildingInfluencePoints != 0)
                        {
                            Color color;

                            // The highlighted bonus color applies only to positive influences the
                            // building marks as highlighted.
                            bool hasHighlightBonus = buildingInfluencePoints > 0 ? currentBuilding.HasHighlightInfluencePointsForBuilding(cell.BuildingType) : false;
                            if(hasHighlightBonus)
                            {
                                color = buildingPreviewSettings.colorRangeBuildingPositiveHighlighted;
                            }
                            else
                            {
                                color = buildingInfluencePoints == 0 ? buildingPreviewSettings.colorRangeBuildingNeutral : 
                                buildingInfluencePoints > 0 ? buildingPreviewSettings.colorRangeBuildingPositive : buildingPreviewSettings.colorRangeBuildingNegative;
                            }
                            
                            cell.Highlight(true, color, true);

                            // Keep cells are not added here; hasKeepPressure sends them to
                            // UpdateBigBuildingPreviewPoints, so a keep covering several cells
                            // counts once.
                            if(cell.BuildingType == BuildingType.Keep && Configurations._configs.buildings.KeepBuildingRange > 0)
                            {
                                hasKeepPressure = true;
                            }
                            else
                            {
                                // Shown on this cell's label as building points.
                                buildingPoints = buildingInfluencePoints;
                                points += buildingInfluencePoints;
                            }
                        }
                        else
                        {
                            cell.pointsLabel?.HidePooledObject();

                            cell.Highlight(true, buildingPreviewSettings.colorRangeBuildingNeutral, true);
                        }
                    }
                    else if(cell.MergedBuildingType != MergedBuildingType.None) 
                    {
                        MergedBuildingType mergedBuildingIndex = cell.MergedBuildingType;

                        int mergedBuildingInfluencePoints = currentBuilding.GetInfluencePointsForMergedBuilding(mergedBuildingIndex);
                        if(mergedBuildingInfluencePoints != 0)
                        {
                            // Merged buildings are also scored once per building later; here they
                            // are only colored.
                            hasMergedBuildingPressure = true;
                            cell.Highlight(true, mergedBuildingInfluencePoints == 0 ? buildingPreviewSettings.colorRangeMergedBuildingNeutral 
                                : mergedBuildingInfluencePoints > 0 ? buildingPreviewSettings.colorRangeMergedBuildingPositive 
                                    : buildingPreviewSettings.colorRangeMergedBuildingNegative, true);
                        }
                        else
                        {
                            cell.pointsLabel?.HidePooledObject();

                            cell.Highlight(true, buildingPreviewSettings.colorRangeMergedBuildingNeutral, true);
                        }
                    }
                    else 
                    {
                        // An open cell can carry both a blocker and a feature, and both influences
                        // add to the total.
                        int cardBlockerFeatureInfluencePoints = 0;
                        bool hasBlockerHighlightBonus = false;
                        if(cell.BlockerType != HexCellFeature.None)
                        {
                            cardBlockerFeatureInfluencePoints = currentBuilding.GetInfluencePointsForMapFeature(cell.BlockerType);
                            if(cardBlockerFeatureInfluencePoints != 0)
                            {
                                Color color;

                                points += cardBlockerFeatureInfluencePoints;
                                hasBlockerHighlightBonus = cardBlockerFeatureInfluencePoints > 0 ? currentBuilding.HasHighlightInfluencePointsForMapFeature(cell.BlockerType) : false;
                                if(hasBlockerHighlightBonus)
                                {
                                    color = buildingPreviewSettings.colorRangeMapPositiveHighlight;
                                }
                                else
                                {
                                    color = cardBlockerFeatureInfluencePoints == 0 ? buildingPreviewSettings.colorRangeMapNeutral : 
                                    cardBlockerFeatureInfluencePoints > 0 ? buildingPreviewSettings.colorRangeMapPositive : buildingPreviewSettings.colorRangeMapNegative;
                                }
                                
                                cell.Highlight(true, color, true);

                                // The blocker's points go into the label's biome slot, next to the
                                // blocker type.
                                cardBiomeRangePoints = cardBlockerFeatureInfluencePoints;
                            }
                            else
                            {
                                cell.pointsLabel?.HidePooledObject();

                                cell.Highlight(true, buildingPreviewSettings.colorRangeMapNeutral, true);
                            }
                        }

                        if(cell.CurrentFeatureType != HexCellFeature.None)
                        {
                            int cardFeatureInfluencePoints = currentBuilding.GetInfluencePointsForMapFeature(cell.CurrentFeatureType);
                            if(cardFeatureInfluencePoints != 0)
                            {
                                Color color;

                                points += cardFeatureInfluencePoints;
                                // A highlighted blocker bonus also forces the highlighted color
                                // for the feature on the same cell.
                                if(hasBlockerHighlightBonus || (cardFeatureInfluencePoints > 0 && currentBuilding.HasHighlightInfluencePointsForMapFeature(cell.CurrentFeatureType)))
                                {
                                    color = buildingPreviewSettings.colorRangeMapPositiveHighlight;
                                }
                                else
                                {
                                    color = cardFeatureInfluencePoints == 0 ? buildingPreviewSettings.colorRangeMapNeutral : 
                                    cardFeatureInfluencePoints > 0 ? buildingPreviewSettings.colorRangeMapPositive : buildingPreviewSettings.colorRangeMapNegative;
                                }
                                
                                cell.Highlight(true, color, true);

                                cardMapFeatureRangePoints = cardFeatureInfluencePoints;
                                cardBiomeRangePoints = cardBlockerFeatureInfluencePoints;
                            }
                            else
                            {
                                // The neutral marking is applied only when the blocker also gave
                                // nothing, so a colored blocker highlight is not overwritten.
                                if(cardBlockerFeatureInfluencePoints == 0)
                                {
                                    cell.pointsLabel?.HidePooledObject();

                                    cell.Highlight(true, buildingPreviewSettings.colorRangeMapNeutral, true);
                                }
                            }
                        }
                        else
                        {
                            // Reached when there is no feature; plain range coloring is used only
                            // when the cell also has no blocker.
                            if(cell.CurrentFeatureType == HexCellFeature.None && cell.BlockerType == HexCellFeature.None)
                            {
                                cell.pointsLabel?.HidePooledObject();

                                cell.Highlight(true, buildingPreviewSettings.colorRange, true);
                            }
                        }
                    }

                    // Every non-ghost cell in range gets its label refreshed, including those
                    // given zero points.
                    Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(cell).SetPoints(buildingPoints, cell.BuildingType, cardMapFeatureRangePoints, cell.CurrentFeatureType, cardBiomeRangePoints, cell.BlockerType);
                }
            }
            
            // The second pass runs only when at least one merged-building or keep cell had a
            // nonzero influence.
            if(hasMergedBuildingPressure || hasKeepPressure)
            {
                points += UpdateBigBuildingPreviewPoints(currentBuilding, buildingPreviewSettings, hexGrid);
            }

            return points;
        }

        /// <summary>
        /// Scores each merged building or keep that touches the range once, however many of its
        /// cells are inside it. Cells are grouped by builtObjectId. Each group is matched first
        /// against the local player's merged buildings and then against its built keeps. The
        /// building's influence is added once, and a single label is placed for it. The range here
        /// is the building's own Range, without the keep range extension.
        /// </summary>
        int UpdateBigBuildingPreviewPoints(
        Building currentBuilding,
        BuildingPreviewSettings buildingPreviewSettings,
        HexGrid hexGrid)
        {
            int additionalPoints = 0;

            List<HexCoordinates> newRangeCoordinates = hexCell.GetCellCoordsInRange(currentBuilding.Range);

            List<BigBuildingPreviewData> bigBuildingPreviewDatas = new List<BigBuildingPreviewData>();
            foreach(HexCoordinates coords in newRangeCoordinates)
            {
                HexCell cell = hexGrid.GetCell(coords);

                if(cell != null)
                {
                    if(cell.IsGhostCell) continue;
                    // The hovered cell is never grouped, even if it is marked as part of a big
                    // building.
                    if(cell == hexCell) continue;

                    if(cell.MergedBuildingType != MergedBuildingType.None
                    ||  cell.BuildingType == BuildingType.Keep)
                    {
                        // For example, a merged building with three cells in range yields one
                        // entry with cellCount 3, so its influence is counted once instead of
                        // three times.
                        int index = bigBuildingPreviewDatas.FindIndex(x => x.buildingId == cell.builtObjectId);
                        if(index < 0)
                        {
                            BigBuildingPreviewData bigBuildingContainer
                            = new BigBuildingPreviewData(cell.builtObjectId, cell, cell.Position, 1, cell,
                                Vector3.Distance(hexCell.WorldPosition, cell.WorldPosition));
                            bigBuildingPreviewDatas.Add(bigBuildingContainer);
                        }
                        else
                        {
                            BigBuildingPreviewData data = bigBuildingPreviewDatas[index];
                            
                            data.cellAggregatedPosition += cell.Position;
                            data.cellCount++;
                            float distance = Vector3.Distance(hexCell.WorldPosition, cell.WorldPosition);
                            if(distance < data.smallestDistance)
                            {
                                data.nearestCell = cell;
                                data.smallestDistance = distance;
                            }

                            bigBuildingPreviewDatas[index] = data;
                        }
                    }
                }
            }

            // Skipped when no cell belongs to a big building.
            if(bigBuildingPreviewDatas.Count > 0)
            {
                List<BuiltMergedBuilding> builtMergedBuildings = Game.currentGame.localPlayer.GetBuiltMergedBuildings();
                List<BuiltBuilding> builtKeeps = Game.currentGame.localPlayer.GetBuiltBuildings().GetAllByType(BuildingType.Keep);

                for (int i = 0; i < bigBuildingPreviewDatas.Count; i++)
                {
                    // Groups are looked up among merged buildings first; only ids not found there
                    // are checked against keeps.
                    int index = builtMergedBuildings.FindIndex(x => x.mergedBuildingId.Equals(bigBuildingPreviewDatas[i].buildingId));
                    if(index > -1)
                    {
                        BuiltMergedBuilding builtMergedBuilding = builtMergedBuildings[index];
                        MergedBuildingType mergedBuildingType = builtMergedBuilding.buildingType;
                        if(mergedBuildingType != MergedBuildingType.None)
                        {
                            int influencePoints = currentBuilding.GetInfluencePointsForMergedBuilding(mergedBuildingType);
                            if(influencePoints != 0)
                            {
                                additionalPoints += influencePoints;
                                
                                HexCell centerCell = hexGrid.GetCell(builtMergedBuilding.centerCoordinates);

                                // The label sits on the group's cell nearest the hovered cell
                                // unless a custom position is set below.
                                PointsLabel pointsLabel = Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(bigBuildingPreviewDatas[i].nearestCell);
                                pointsLabel.SetMergedBuildingRangePoints(influencePoints, mergedBuildingType);
                                
                                if(buildingPreviewSettings.mergedBuildingPointsPosition == MergedBuildingPointsPosition.LandmarkCenter)
                                {
                                    // LandmarkCenter averages only the building's cells that lie
                                    // in range, so a partly covered landmark gets its label over
                                    // the covered part.
                                    Vector3 pointsPosition = bigBuildingPreviewDatas[i].cellAggregatedPosition / bigBuildingPreviewDatas[i].cellCount;
                                    pointsLabel.SetCustomPosition(pointsPosition);
                                }
                                else if(buildingPreviewSettings.mergedBuildingPointsPosition == MergedBuildingPointsPosition.StructuresPositions)
                                {
                                    MergedBuildingFormation mergedBuildingFormation
                                    = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType).GetRotatedFormation(builtMergedBuilding.directionRotation);

                                    // StructuresPositions averages the center cell and the
                                    // neighbor in each direction whose rotated formation element
                                    // is valid. For example, a center plus three valid elements
                                    // gives the sum of four positions divided by 4.
                                    Vector3 pointsPosition = hexGrid.GetCell(builtMergedBuilding.centerCoordinates).Position;
                                    int validCellCount = 1;
                                    foreach(HexDirection direction in Enum.GetValues(typeof(HexDirection)))
                                    {
                                        if(mergedBuildingFormation.outerElements[(int)direction].IsValidElement())
                                        {
                                            pointsPosition += centerCell.GetNeighbor(direction).Position;
                                            validCellCount++;
                                        }
                                    }

                                    pointsPosition /= validCellCount;
                                    
                                    pointsLabel.SetCustomPosition(pointsPosition);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Keep ids come from the local player's built keeps; a group matching
                        // neither list adds no points and gets no label.
                        index = builtKeeps.FindIndex(x => x.buildingId.Equals(bigBuildingPreviewDatas[i].buildingId));
                        if(index > -1)
                        {
                            BuiltBuilding builtKeep = builtKeeps[index];

                            int influencePoints = currentBuilding.GetInfluencePointsForBuilding(BuildingType.Keep);
                            if(influencePoints != 0)
                            {
                                additionalPoints += influencePoints;

                                PointsLabel pointsLabel = Game.currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(bigBuildingPreviewDatas[i].nearestCell);
                                pointsLabel.SetBuildingRangePoints(influencePoints, BuildingType.Keep);

                                // The same placement setting applies to keeps. In structure mode
                                // the label goes to the keep's own cell.
                                if(buildingPreviewSettings.mergedBuildingPointsPosition == MergedBuildingPointsPosition.LandmarkCenter)
                                {
                                    Vector3 pointsPosition = bigBuildingPreviewDatas[i].cellAggregatedPosition / bigBuildingPreviewDatas[i].cellCount;
                                    pointsLabel.SetCustomPosition(pointsPosition);
                                }
                                else if(buildingPreviewSettings.mergedBuildingPointsPosition == MergedBuildingPointsPosition.StructuresPositions)
                                {
                                    Vector3 pointsPosition = hexGrid.GetCell(builtKeep.coordinates).Position;
                                    pointsLabel.SetCustomPosition(pointsPosition);
                                }
                            }
                        }
                    }
                }
            }

            // Added by UpdateRange to its running total.
            return additionalPoints;
        }
    }
}
