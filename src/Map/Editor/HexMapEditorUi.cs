/*
 * Connects the map editor's UI controls and mouse input to HexMapEditor. Initialize must run
 * first: it resolves the grid and editor, builds one toggle per biome and feature, and wires the
 * generate, load and save panels, whose callbacks set the map name label and forward to the
 * editor. After that, each frame raycasts the cursor to a cell and highlights the brush range
 * around it. While the left button is held, the brush ranges of each cell the cursor reaches are
 * collected, and each collected cell is edited once with the current mode, drag direction,
 * elevation, biome and feature. Releasing the button clears all drag state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Input = UnityEngine.Input;

namespace SelviNia.Map.Editor
{
    public class HexMapEditorUi : MonoBehaviour
    {
        [SerializeField] private HexMapEditor hexMapEditor = null;
        [SerializeField] private HexGrid hexGrid = null;

        [Header("UI")] [SerializeField] private TMPLocalization mapName = null;
        [SerializeField] private RectTransform featurePanelContent = null;
        [SerializeField] private RectTransform biomePanelContent = null;
        [SerializeField] private ToggleGroup biomeToggleContainer = null;
        [SerializeField] private ToggleGroup featureToggleContainer = null;
        [SerializeField] private ToggleButton toggleButtonPrefab = null;
        [SerializeField] private GenerateMapPanel generateMapPanel = null;
        [SerializeField] private LoadMapPanel loadMapPanel = null;
        [SerializeField] private SaveMapPanel saveMapPanel = null;
        [SerializeField] private DialogPanel dialogPanel = null;
        [SerializeField] private string newDialogHeadingLoca = "ui_new";
        [SerializeField] private string newDialogTextLoca = "ui_save_before";
        
        [Header("Layout")] 
        [SerializeField] [Tooltip("Will be rebuild in this exact order!")] 
        private List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();
        
        /// <summary>
        /// Current brush settings, set by the UI callbacks below and read by EditCell for every
        /// edited cell.
        /// </summary>
        private int activeElevation;
        private HexCellBiome currentSelectedBiome;
        private HexCellFeature currentSelectedFeature;
        private int brushSize;
        private MapEditorMode currentMode;

        /// <summary>
        /// isLMBDown follows the PlayerInput events; isDrag turns true on the first frame a cell is
        /// under the cursor while the button is down, and both are reset on release.
        /// </summary>
        private bool isLMBDown;
        private bool isDrag;
        private bool isEditingDraggedCells;
        /// <summary>
        /// Direction from the previous to the current cell of the last step between adjacent cells;
        /// null outside a drag and before the first such step.
        /// </summary>
        private HexDirection? dragDirection;

        private int layerMask = 1024;

        //cells handling:
        private List<HexCoordinates> draggedCells = new List<HexCoordinates>();
        /// <summary>
        /// Records which coordinates of draggedCells were already edited in this drag, so each one
        /// is edited only once while draggedCells keeps growing.
        /// </summary>
        private List<HexCoordinates> editedDraggedCells = new List<HexCoordinates>();
        /// <summary>
        /// Brush range highlighted on the previous frame, kept so cells that leave the range can be
        /// unhighlighted.
        /// </summary>
        private List<HexCoordinates> previousRangeCells = new List<HexCoordinates>();
        /// <summary>
        /// Cell under the cursor when ValidateDrag last saw a new cell; used to detect movement and
        /// the drag direction.
        /// </summary>
        private HexCell previousCell;

        private Camera camera;
        /// <summary>
        /// Stays false until Initialize(HexGrid) runs, so Update does nothing before the grid and
        /// camera are set.
        /// </summary>
        private bool handleInput = false;

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the static PlayerInput events keep
            // no handler of a destroyed component.
            PlayerInput.onLeftMouseButtonDown += LeftMouseButtonDown;
            PlayerInput.onLeftMouseButtonUp += LeftMouseButtonUp;
        }

        private void OnDestroy()
        {
            PlayerInput.onLeftMouseButtonDown -= LeftMouseButtonDown;
            PlayerInput.onLeftMouseButtonUp -= LeftMouseButtonUp;
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (handleInput)
            {
                HandleInput();
            }
        }

        public void Initialize()
        {
            try
            {
                if (hexGrid == null)
                {
                    // Falls back to a scene object named "Hex Grid" when no grid was assigned in
                    // the inspector.
                    hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
                }

                Initialize(hexGrid);
            }
            catch (Exception)
            {
            }
        }

        public void Initialize(HexGrid hexGrid)
        {
            handleInput = true;
            camera = Camera.main;

            this.hexGrid = hexGrid;
            // The editor is taken from the grid, replacing any editor assigned in the inspector.
            hexMapEditor = this.hexGrid.hexMapEditor;

            // Without loaded configurations no toggles are built, and neither the editor nor the
            // panels are initialized.
            if (Configurations._configs != null)
            {
                //Features:
                CreateFeatureUi();

                //Biomes:
                CreateBiomesUi();

                //IO:
                hexMapEditor.Initialize(this.hexGrid, GameData.loadedData?.mapData);
                layerMask = LayerMask.GetMask(LayerSettings.terrainLayerName, LayerSettings.waterLayerName);

                // The generate and load panels also get OnOpenGenerateOrLoad, so opening either of
                // them with unsaved changes offers to save first; the save panel gets only the
                // save callback.
                generateMapPanel.Initialize(dialogPanel, GenerateNewMap, OnOpenGenerateOrLoad);
                loadMapPanel.Initialize(dialogPanel, LoadMap, OnOpenGenerateOrLoad);
                saveMapPanel.Initialize(dialogPanel, SaveMap);

                StartCoroutine(RebuildLayoutAtEndOfFrame());
            }
        }

        private void GenerateNewMap(MapData mapData, Action onGenerated = null)
        {
            // The label changes before generation starts and stays whatever the outcome.
            mapName.SetLoca("new...");
            hexMapEditor.GenerateNewMap(mapData, onGenerated);
        }

        private void LoadMap(string fileName, Action<bool> onLoaded = null)
        {
            // The label shows the file name with every occurrence of MapData.saveAppendix removed;
            // it is set before loading and stays even if loading fails.
            mapName.SetLoca(fileName.PathToFilename("").Replace(MapData.saveAppendix, ""));
            hexMapEditor.LoadMap(fileName, onLoaded);
        }

        private void SaveMap(string fileName, Action<bool> onSaved = null)
        {
            // Same label rule as LoadMap, applied before saving starts.
            mapName.SetLoca(fileName.PathToFilename("").Replace(MapData.saveAppendix, ""));
            hexMapEditor.SaveMap(fileName, onSaved);
        }

        private void OnOpenGenerateOrLoad()
        {
            // With no unsaved changes nothing happens; on Yes the save panel is opened as well, on
            // No the opened panel just stays.
            if (hexMapEditor.HasChanges)
            {
                dialogPanel.ShowDialog(DialogType.YesNo, newDialogHeadingLoca, newDialogTextLoca,
                    new Action<DialogOption, string>((option, inputValue) =>
                    {
                        if (option == DialogOption.Positive)
                        {
                            saveMapPanel.ActivateContent(true);
                        }
                    }), true);
            }
        }

        private void HandleInput()
        {
            // Order per frame: highlight, then drag tracking, then editing, so the cells
            // ValidateDrag adds this frame are edited in the same frame.
            HexCell currentCell = GetCell();

            if (currentCell != null)
            {
                UpdateRange(currentCell);
                ValidateDrag(currentCell);

                if (isDrag)
                {
                    EditCells(currentCell);
                }
            }
        }

        private void LeftMouseButtonDown()
        {
            isLMBDown = true;
        }

        private void LeftMouseButtonUp()
        {
            isLMBDown = false;
            DeactivateDrag();
        }

        private HexCell GetCell()
        {
            RaycastHit hit;
            // Casts on all layers with no distance limit; returns null when no grid is set,
            // nothing is hit, or the pointer is over a UI element, so clicks on panels don't edit
            // the map.
            if (hexGrid != null
                && Physics.Raycast(camera.ScreenPointToRay(UnityEngine.Input.mousePosition), out hit, Mathf.Infinity)
                && !EventSystem.current.IsPointerOverGameObject())
            {
                return hexGrid.GetCell(hit.point);
            }

            return null;
        }

        private void ValidateDrag(HexCell currentCell)
        {
            // Counts as a drag only while the button is down.
            if (isLMBDown)
            {
                isDrag = true;
                // The range and direction are updated only when the cursor reaches a different
                // cell, not on every frame.
                if (previousCell != currentCell)
                {
                    draggedCells.AddRange(currentCell.GetCellCoordsInRange(brushSize).ToList());
                    // Distinct keeps each coordinate once after overlapping ranges are appended,
                    // e.g. the coordinates two adjacent cells' ranges share stay single.
                    draggedCells = draggedCells.Distinct().ToList();

                    // The first cell of a drag has no previous cell and sets no direction; if the
                    // cursor skipped over cells since the last frame, no neighbour matches and
                    // dragDirection keeps its earlier value.
                    if (previousCell != null)
                    {
                        foreach (HexDirection direction in Enum.GetValues(typeof(HexDirection)))
                        {
                            if (previousCell.GetNeighbor(direction) == currentCell)
                            {
                                dragDirection = direction;
                            }
                        }
                    }

                    previousCell = currentCell;
                }
            }
        }

        //creates ui entrys for each feature:
        public void CreateFeatureUi()
        {
            List<HexCellFeature> allEditableFeatures = GameHelper.GetHexCellFeatureEnums();
            // FOREST_WET is appended to the list GameHelper returns, so it gets a toggle as well.
            allEditableFeatures.Add(HexCellFeature.FOREST_WET);

            foreach (HexCellFeature feature in allEditableFeatures)
            {
                // Each toggle is bound to the feature's config entry and reports changes through
                // OnFeatureToggleChanged.
                MapFeature mapFeature = Configurations._configs.mapFeatures.GetMapFeatureByType(feature);
                CreateToggleButton(toggleButtonPrefab, featurePanelContent, featureToggleContainer)
                    .SetFeature(mapFeature, OnFeatureToggleChanged);
            }
        }

        public void CreateBiomesUi()
        {
            foreach (HexCellBiome biome in GameHelper.GetHexCellBiomeEnums())
            {
                MapBiome mapBiome = Configurations._configs.mapBiomes.GetBiomeByType(biome);

                // None and Water get no toggle; None is the value used for no selection.
                if (mapBiome != null
                    && mapBiome.BiomeType != HexCellBiome.None
                    && mapBiome.BiomeType != HexCellBiome.Water)
                {
                    CreateToggleButton(toggleButtonPrefab, biomePanelContent, biomeToggleContainer)
                        .SetBiome(mapBiome, OnBiomeToggleChanged);
                }
            }
        }

        private ToggleButton CreateToggleButton(ToggleButton prefab, RectTransform container,
            ToggleGroup toggleGroup)
        {
            // The button is placed under the panel content and put in that panel's ToggleGroup, so
            // at most one toggle per group is on at a time.
            ToggleButton toggleButton = Instantiate(prefab, container);
            toggleButton.SetToggleGroup(toggleGroup);
            return toggleButton;
        }

        public void SetMode(int mode)
        {
            // The int comes from a UI event and is cast straight to MapEditorMode; choosing the
            // active mode again switches to NONE, e.g. SetMode(2) twice leaves NONE.
            MapEditorMode modeValue = (MapEditorMode) mode;
            if (modeValue == currentMode)
            {
                currentMode = MapEditorMode.NONE;
            }
            else
            {
                currentMode = modeValue;
            }

            StartCoroutine(RebuildLayoutAtEndOfFrame());
        }

        public void SetBrushSize(float size)
        {
            // The cast truncates the slider value toward zero, e.g. 2.9 becomes 2.
            brushSize = (int) size;
        }

        public void SetElevation(float elevation)
        {
            // Truncated the same way as the brush size.
            activeElevation = (int) elevation;
        }

        /// <summary>
        /// Turning a toggle off resets the selection to None, the value used for no biome.
        /// </summary>
        public void OnBiomeToggleChanged(HexCellBiome biome, bool isSelcted)
        {
            if (isSelcted)
                currentSelectedBiome = biome;
            else
                currentSelectedBiome = HexCellBiome.None;
        }

        /// <summary>
        /// Works like OnBiomeToggleChanged; OnWaterTypeChanged writes the same field, so whichever
        /// of the two ran last decides the feature.
        /// </summary>
        public void OnFeatureToggleChanged(HexCellFeature feature, bool isSelcted)
        {
            if (isSelcted)
                currentSelectedFeature = feature;
            else
                currentSelectedFeature = HexCellFeature.None;
        }

        public void OnWaterTypeChanged(bool lake)
        {
            // Water placement takes the blocker of the water body: Wall for a lake, Cliff for the
            // ocean (the blocker lowering a cell into water gets).
            if (lake)
                currentSelectedFeature = HexCellFeature.Wall;
            else
                currentSelectedFeature = HexCellFeature.Cliff;
        }

        private void EditCells(HexCell center)
        {
            // Currently dragged:
            if (isDrag && !isEditingDraggedCells)
            {
                isEditingDraggedCells = true;
                // Only coordinates not yet edited in this drag are handled: after cell A's range
                // is edited and the cursor moves to adjacent B, draggedCells holds both ranges and
                // Except yields B's range minus the overlap. ToList materializes the difference
                // before the loop appends to editedDraggedCells.
                foreach (HexCoordinates coords in draggedCells.Except(editedDraggedCells).ToList())
                {
                    HexCell editedCell = hexGrid.GetCell(coords);
                    // A null cell is skipped by EditCell, but its coordinate is still recorded as
                    // edited.
                    EditCell(editedCell);
                    editedDraggedCells.Add(coords);
                }

                isEditingDraggedCells = false;
            }
            // Just click:
            else
            {
                foreach (HexCoordinates coords in center.GetCellCoordsInRange(brushSize))
                {
                    HexCell editedCell = hexGrid.GetCell(coords);
                    EditCell(editedCell);
                }
            }
        }

        private void EditCell(HexCell cell)
        {
            if (cell != null)
            {
                // Each edit reads the settings at that moment, so changing mode, elevation, biome
                // or feature mid-drag affects only cells edited afterwards.
                hexMapEditor.EditCell(cell, currentMode, dragDirection, activeElevation, currentSelectedBiome,
                    currentSelectedFeature);
            }
        }

        private void UpdateRange(HexCell hexCell)
        {
            // The new range is lit first and only old cells outside it are then switched off, so
            // cells shared by both ranges stay lit.
            List<HexCoordinates> rangeCells = hexCell.GetCellCoordsInRange(brushSize);
            foreach (HexCoordinates coords in rangeCells)
            {
                HexCell cell = hexGrid.GetCell(coords);

                if (cell != null)
                {
                    cell.Highlight(true, new Color(1f, 1f, 1f, 1f));
                }
            }

            foreach (HexCoordinates coords in previousRangeCells)
            {
                HexCell cell = hexGrid.GetCell(coords);

                if (cell != null && !rangeCells.Contains(coords))
                {
                    cell.Highlight(false, new Color(1f, 1f, 1f, 0f));
                }
            }

            previousRangeCells = new List<HexCoordinates>(rangeCells);
        }

        private void DeactivateDrag()
        {
            // Runs on button release and clears all drag state, so the next press starts a new set
            // of collected cells with no direction.
            isDrag = false;
            dragDirection = null;
            previousCell = null;

            draggedCells.Clear();
            editedDraggedCells.Clear();
        }

        private IEnumerator RebuildLayoutAtEndOfFrame()
        {
            // Waits until the end of the current frame before forcing the rebuild; used after the
            // toggles are created and after mode changes.
            yield return new WaitForEndOfFrame();
            RebuildLayout();
        }

        public void RebuildLayout()
        {
            // Immediate rebuild in the order of forcedRebuildTransforms; RebuildLayoutAtEndOfFrame
            // is the deferred variant.
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
    }
}
