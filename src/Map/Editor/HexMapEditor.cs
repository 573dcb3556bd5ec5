/*
 * Applies map edits to hex cells one at a time through a first-in, first-out action list, and
 * loads, generates and saves the map data those edits feed. EditCell and the static ...Static
 * wrappers build a HexMapEditorAction and queue it. The head of the list runs through
 * ExecuteAction, whose Set... handler changes the cell and then chains coroutines; each coroutine
 * waits one fixed update before repainting transitions, respawning features and decorations or
 * redrawing border cliffs. The last step records the cell's data in mapData through
 * SaveModifiedCellDatas and calls the finished callback, which runs TryExecuteNextAction to fire
 * the action's own callback, drop the action and start the next one. Initialize must run before
 * any static member, because they all reach the instance through the static reference it sets.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace SelviNia.Map.Editor
{
    /// <summary>
    /// The StartCoroutine chains below run on this component, so Unity stops them if its GameObject
    /// is deactivated or destroyed partway through an edit.
    /// </summary>
    public class HexMapEditor : MonoBehaviour
    {        
        /// <summary>
        /// Set by Initialize and read by every static member; until Initialize runs it is null, and
        /// those members throw a NullReferenceException.
        /// </summary>
        static HexMapEditor _hexMapEditor;

        /// <summary>
        /// The map being edited. SaveModifiedCellDatas writes into its modifiedCellDatas and
        /// SaveMap copies it. Initialize, GenerateNewMap and LoadMap replace it, so the inspector
        /// value lasts only until one of them runs.
        /// </summary>
        [SerializeField] private MapData mapData;

        /// <summary>
        /// Grid that owns the cells and performs all spawning, removal and repainting; it is
        /// assigned only by Initialize.
        /// </summary>
        HexGrid hexGrid;

        /// <summary>
        /// When true, SaveMap writes every grid cell into allCellDatas and empties the saved copy's
        /// modifiedCellDatas. When false, the saved copy keeps the accumulated per-cell changes and
        /// allCellDatas is not rebuilt.
        /// </summary>
        [SerializeField] bool saveAllCellsOnMapSave = true;

        /// <summary>
        /// Set by EditCell when it queues an action and by GenerateNewMap; cleared only by a
        /// successful LoadMap or SaveMap. Edits made through the static wrappers do not set it.
        /// </summary>
        bool hasChanges;
        public bool HasChanges => hasChanges;


        /// <summary>
        /// Pending actions in arrival order. The entry at index 0 is the one currently executing;
        /// it stays in the list until its handler finishes and TryExecuteNextAction removes it.
        /// </summary>
        [SerializeField] public List<HexMapEditorAction> actionQueue = new();

        /// <summary>
        /// Stores the grid and map and registers this instance as the target of every static
        /// member; a later call on another instance takes that role over.
        /// </summary>
        public void Initialize(HexGrid hexGrid, MapData mapData)
        {
            _hexMapEditor = this;

            this.hexGrid = hexGrid; 
            this.mapData = mapData;
        }

        /// <summary>
        /// Packs loose parameters into one action and queues it. Example: mode Elevation, elevation
        /// 2 and boolParam true become a SetElevation call with biome adjustment once all earlier
        /// actions have finished.
        /// </summary>
        public void QueueHexMapEditorAction(MapEditorMode mode, HexCell cell, int elevation, HexCellFeature feature, HexCellBiome biome, HexDirection? direction, bool boolParam, int intParam, float floatParam, Action callback)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = mode,
                cell = cell,
                elevation = elevation,
                feature = feature,
                biome = biome,
                direction = direction,
                boolParam = boolParam,
                intParam = intParam,
                floatParam = floatParam,
                callback = callback
            };

            QueueHexMapEditorAction(newAction);
        }

        public void QueueHexMapEditorAction(HexMapEditorAction newAction)
        {
            actionQueue.Add(newAction);
            // Execution starts here only when the new action is the sole entry, meaning nothing
            // was running; otherwise the running action reaches it later through
            // TryExecuteNextAction. Example: queue empty, add A, count is 1, so A runs; add B
            // while A runs, count is 2, so B waits.
            if (actionQueue.Count == 1)
                ExecuteAction(actionQueue[0]);
        }

        /// <summary>
        /// Completion step for the head action, passed as the finished callback of every handler in
        /// ExecuteAction. The action's own callback fires while the action is still at index 0, so
        /// an action queued from inside that callback sees a count above 1 and is not started
        /// early; it runs after the removal, in order.
        /// </summary>
        public void TryExecuteNextAction()
        {
            if (actionQueue.Count > 0)
            {
                actionQueue[0].callback?.Invoke();
                actionQueue.RemoveAt(0);
                // Starts the new head directly rather than through QueueHexMapEditorAction,
                // because the action is already in the list.
                if (actionQueue.Count > 0)
                    ExecuteAction(actionQueue[0]);
            }
        }

        /// <summary>
        /// Dispatches an action to its handler and gives that handler TryExecuteNextAction as its
        /// finished callback, so the queue advances only when the handler reports completion. An
        /// action whose cell is null is not dispatched.
        /// </summary>
        public void ExecuteAction(HexMapEditorAction newAction)
        {
            if (newAction.cell != null)
            {
                switch (newAction.mode)
                {
                    case MapEditorMode.Elevation:
                        // boolParam carries the adjustBiome flag stored by SetElevationStatic.
                        SetElevation(newAction.cell, newAction.elevation, newAction.boolParam,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.BiomeChange:
                        SetBiome(newAction.cell, newAction.biome,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.CurrentBiomeChange:
                        SetCurrentBiome(newAction.cell, newAction.biome,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.CurrentBiomeAndElevationChange:
                        SetCurrentBiomeAndElevation(newAction.cell, newAction.biome, newAction.elevation,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.FeatureOrBlockerPlacement:
                        SetFeatureOrBlocker(newAction.cell, newAction.feature, newAction.direction,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.FeaturePlacement:
                        SetFeature(newAction.cell, newAction.feature,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.CurrentFeaturePlacement:
                        // The queued path never has a spawn listener; floatParam holds the delay
                        // in seconds passed to SetCurrentFeatureStatic.
                        SetCurrentFeature(newAction.cell, newAction.feature, newAction.floatParam, null,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.BlockerPlacement:
                        // Queued blockers pass the stored drag direction, which SetBlocker uses to
                        // build a mountain ridge for Snowtrees.
                        SetBlocker(newAction.cell, newAction.feature, newAction.direction, null,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.SpecialPlacement:
                        SetSpecial(newAction.cell,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.RiverRemovement:
                        RemoveRiver(newAction.cell,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.RiverPlacement:
                        if (newAction.direction != null)
                        {
                            // The stored direction is the drag direction into this cell, so the
                            // river is started on the neighbor the drag came from. Example:
                            // dragging east into cell X takes X's west neighbor W and calls
                            // SetRiver(W, East), which gives W an outgoing river into X.
                            HexCell otherCell = newAction.cell.GetNeighbor(((HexDirection)newAction.direction).Opposite());
                            SetRiver(otherCell, (HexDirection)newAction.direction,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        }
                        break;
                    case MapEditorMode.WaterPlacement:
                        SetWater(newAction.cell, newAction.feature,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.Ghost:
                        // Ghost and UnGhost share one handler and differ only in the flag passed
                        // here; the action's boolParam is not read.
                        SetGhostCell(newAction.cell, true,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    case MapEditorMode.UnGhost:
                        SetGhostCell(newAction.cell, false,
                            () =>
                            {
                                TryExecuteNextAction();
                            });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Entry point for interactive edits. It maps the tool mode to an action that carries only
        /// the inputs that mode uses, marks the map as changed and queues the action. Modes without
        /// a case, such as the Current... modes, produce no action and leave hasChanges untouched.
        /// </summary>
        public void EditCell(HexCell cell, MapEditorMode mode, HexDirection? dragDirection, int elevation, HexCellBiome biome, HexCellFeature feature)
        {
            if (cell != null)
            {
                // Nullable so that a mode which yields no action can be told apart from a
                // default-valued struct.
                HexMapEditorAction? newAction = null;                

                switch (mode)
                {
                    case MapEditorMode.Elevation:
                        newAction = new HexMapEditorAction { mode = mode, cell = cell, elevation = elevation };
                        break;
                    case MapEditorMode.BiomeChange:
                        newAction = new HexMapEditorAction { mode = mode, cell = cell, biome = biome };
                        break;
                    case MapEditorMode.FeatureOrBlockerPlacement:
                        // Keeps the drag direction so a Snowtrees blocker can form a ridge toward
                        // the previous cell.
                        newAction = new HexMapEditorAction { mode = mode, cell = cell, feature = feature, direction = dragDirection };
                        break;
                    case MapEditorMode.SpecialPlacement:
                        newAction = new HexMapEditorAction { mode = mode, cell = cell };
                        break;
                    case MapEditorMode.RiverRemovement:
                        newAction = new HexMapEditorAction { mode = mode, cell = cell };
                        break;
                    case MapEditorMode.WaterPlacement:
                        newAction = new HexMapEditorAction { mode = mode, cell = cell, feature = feature };
                        break;
                    case MapEditorMode.Ghost:
                        // Runs immediately, outside the queue, even if earlier actions are still
                        // pending, and sets IsGhostCell at once. The Ghost action queued just
                        // after therefore finds the cell already ghosted and only completes, which
                        // moves the queue on.
                        SetGhostCell(cell, true);
                        newAction = new HexMapEditorAction { mode = mode, cell = cell, elevation = elevation };
                        break;
                    case MapEditorMode.UnGhost:
                        newAction = new HexMapEditorAction { mode = mode, cell = cell, boolParam = false };
                        break;
                    case MapEditorMode.RiverPlacement:
                        // A click without a drag gives no direction and queues nothing, because a
                        // river needs a neighbor to start from.
                        if(dragDirection != null)
                            newAction = new HexMapEditorAction { mode = mode, cell = cell, direction = (HexDirection)dragDirection };
                        break;

                    default:
                        break;
                }

                if(newAction != null)
                {
                    // Set before queueing, so it is set even if the handler later finds nothing to
                    // change.
                    hasChanges = true;
                    QueueHexMapEditorAction((HexMapEditorAction)newAction);
                }
            }
        }

        /// <summary>
        /// Reads the map through the static instance, so it is valid only after Initialize.
        /// </summary>
        public static MapData GetCurrentMapData()
        {
            return _hexMapEditor.mapData;
        }

        /// <summary>
        /// Merges cell snapshots into mapData.modifiedCellDatas keyed by coordinates. An entry with
        /// equal coordinates is overwritten; otherwise a new entry is appended. Each coordinate
        /// therefore appears at most once, as long as the list started that way. Nothing happens if
        /// mapData or the argument is null.
        /// </summary>
        void SaveModifiedCellDatas(List<HexCellData> modifiedCellData)
        {
            if(mapData != null && modifiedCellData != null)
            {
                for (int i = 0; i < modifiedCellData.Count; i++)
                {
                    HexCellData data = new(modifiedCellData[i]);
                    // Building, merged building and extra card types are cleared on the new
                    // HexCellData built from the entry, so the stored record keeps the cell's
                    // terrain without those placements.
                    data.buildingType = BuildingType.None;
                    data.mergedBuildingType = MergedBuildingType.None;
                    data.extraType = ExtraCardType.None;
                    bool addData = true;

                    // Linear scan for each incoming entry, so merging k cells into a list of n
                    // entries costs about k times n coordinate comparisons.
                    for (int j = 0; j < mapData.modifiedCellDatas.Count; j++)
                    {
                        if (mapData.modifiedCellDatas[j].coordinates.Equals(data.coordinates))
                        {
                            mapData.modifiedCellDatas[j] = new(data);
                            addData = false;
                            break;
                        }
                    }

                    if(addData)
                        mapData.modifiedCellDatas.Add(new(data));
                }

                if (GameData.loadedData != null)
                {
                    // Mirrors the merged list into the loaded game data as a new List instance, so
                    // later Add calls on one list are not seen through the other.
                    GameData.loadedData.mapData.modifiedCellDatas = new(mapData.modifiedCellDatas);
                }
            }
            
        }

        /// <summary>
        /// Tears down the current grid and builds a new one from the given data. hasChanges is set
        /// because the generated map has not been saved yet.
        /// </summary>
        public void GenerateNewMap(MapData mapData, Action onGenerated = null)
        {
            hexGrid.DestroyMap();
            this.mapData = mapData;
            hexGrid.InitializeMap(mapData, false);
            hasChanges = true;            
        }

        /// <summary>
        /// Destroys the grid before loading, then asks a fresh MapData to load the file. On success
        /// the grid is built from the MapData the loader passes back, and hasChanges is cleared
        /// before onLoaded(true) runs. On failure only onLoaded(false) runs, and the grid stays
        /// destroyed.
        /// </summary>
        public void LoadMap(string fileName, Action<bool> onLoaded = null)
        {
            hexGrid.DestroyMap();
            this.mapData = new();

            this.mapData.Load(fileName, 
                mapData =>
            {
                hexGrid.InitializeMap(mapData, true);
                hasChanges = false;
                onLoaded?.Invoke(true);
            },
                () =>
            {
                onLoaded?.Invoke(false);
            });
        }

        /// <summary>
        /// Writes saveData, built with MapData's copy constructor, instead of passing the live
        /// mapData. hasChanges is cleared only when the save reports success, and only after
        /// onSaved(true) has run.
        /// </summary>
        public void SaveMap(string fileName, Action<bool> onSaved = null)
        {
            MapData saveData = new (mapData);

            if (saveAllCellsOnMapSave)
            {
                saveData.modifiedCellDatas.Clear();
                List<HexCellData> allCellDatas = new();

                // Takes every cell in grid order, edited or not, so the saved file carries a full
                // cell set instead of the change list.
                foreach (var cell in hexGrid.cells)
                {
                    allCellDatas.Add(cell.CellData);
                }

                saveData.allCellDatas = new(allCellDatas);
            }

            saveData.Save(fileName, 
                success => 
            {
                if(success)
                {
                    onSaved?.Invoke(true);
                    hasChanges = false;
                }
                else
                {
                    onSaved?.Invoke(false);
                }
            }, false);
        }

        /// <summary>
        /// <para>BiomeAdjustment rules:</para>
        /// <para>Every Elevation below 1 becomes @HexCellBiome.Water</para>
        /// <para>Every Elevation above 0 turns into at least @HexCellBiome.Grass</para>
        /// <para>Every Elevation above 1 turns @HexCellBiome.Grass into @HexCellBiome.Forest</para>
        /// </summary>
        public static void SetElevationStatic(HexCell cell, int elevation, bool adjustBiome = true, Action callback = null)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = MapEditorMode.Elevation,
                cell = cell,
                elevation = elevation,
                boolParam = adjustBiome,
                callback = callback
            };
            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        /// <summary>
        /// Changes the elevation. When adjustBiome is true it may hand the rest of the work to
        /// SetWater or SetBiome, and that handler then owns the finished callback. Otherwise the
        /// cell is repainted, its earlier feature is respawned, decorations are spawned, border
        /// cliffs are redrawn for border or border ghost cells, and its data is recorded. An equal
        /// elevation completes at once.
        /// </summary>
        public void SetElevation(HexCell cell, int elevation, bool adjustBiome = true, Action finishedCallback = null)
        {
            if (cell.Elevation != elevation)
            {
                bool needsBiomeAdjustment = false;
                bool needsBiomeUpdate = false;
                bool needsWater = false;

                //1 is max. Elevation of a normal hex. 
                if (adjustBiome)
                {
                    // Lowering a land cell (above 0) to 0 or below turns it into water. Example: 1
                    // to 0 sets needsWater, and the later SetWater call with a Cliff blocker makes
                    // the cell water.
                    needsWater = elevation < 1 && cell.Elevation > 0;
                   
                    if (!needsWater)
                    {
                        // Rising from water height to land: a Wall blocker leads to Forest and a
                        // Cliff blocker to Grass, while any other blocker leaves the biome as it
                        // is. Example: 0 to 1 with a Cliff blocker ends in SetBiome(Grass).
                        if (elevation > 0 && cell.Elevation < 1)
                        {
                            needsBiomeAdjustment = cell.BlockerType == HexCellFeature.Wall;
                            needsBiomeUpdate = cell.BlockerType == HexCellFeature.Cliff;
                        }
                        else if (elevation > 1 && cell.Elevation == 1)
                        {
                            // Going from exactly 1 to 2 or more turns a Grass cell into Forest;
                            // other biomes are kept.
                            needsBiomeAdjustment = cell.CurrentBiome == HexCellBiome.Grass;
                        }
                        else if (elevation == 1 && cell.Elevation > 1 && cell.GetNeighborsWithBlocker(HexCellFeature.Cliff).Count > 0)
                        {
                            // Coming down from above 1 to exactly 1 next to at least one neighbor
                            // with a Cliff blocker restores Grass, unless the cell already shows
                            // it.
                            needsBiomeUpdate = cell.CurrentBiome != HexCellBiome.Grass;
                        }
                    }
                }

                // Read before RemovePropsAndFeatures so the plain repaint path can respawn the
                // same feature afterward; the water and biome paths do not use it.
                HexCellFeature cellFeature = cell.CurrentFeatureType == HexCellFeature.Forest ? HexCellFeature.Forest : cell.CurrentFeatureType;
                hexGrid.RemovePropsAndFeatures(cell);
                // Elevation is applied before the hand-off, so SetWater and SetBiome see the new
                // value. Example: going from 1 to 0 leaves elevation at 0, so SetWater skips its
                // own lowering step.
                cell.Elevation = elevation;

                if (needsWater)
                {
                    SetWater(cell, HexCellFeature.Cliff, finishedCallback);
                }
                else if (needsBiomeAdjustment)
                {
                    // SetBiome applies its own guard, which includes comparing OriginalBiome
                    // against Forest.
                    SetBiome(cell, HexCellBiome.Forest, finishedCallback);
                }
                else if (needsBiomeUpdate)
                {
                    SetBiome(cell, HexCellBiome.Grass, finishedCallback);
                }
                else
                {
                    // Each step waits one fixed update, and the next step starts from the previous
                    // step's callback. The cell is therefore repainted, then its feature is
                    // spawned, then its decorations, then its border cliffs, strictly in that
                    // order.
                    StartCoroutine(RepaintTransitionsDelayed(cell, true, true,
                        () =>
                        {
                            StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, cellFeature, 
                                () =>
                                {
                                    StartCoroutine(SpawnDecorationsDelayed(cell, 
                                        () =>
                                        {
                                            // Ghost cells on the border also get their cliffs
                                            // redrawn here; the biome handlers check only
                                            // IsBorder.
                                            if (cell.IsBorder || cell.IsBorderGhostCell)
                                            {
                                                StartCoroutine(RepaintBorderCliffsDelayed(cell, 
                                                    () =>
                                                    {
                                                        // The data is recorded only after all visuals are
                                                        // rebuilt, just before the queue is told to
                                                        // continue.
                                                        List<HexCellData> modifiedCellData = new() { cell.CellData };
                                                        SaveModifiedCellDatas(modifiedCellData);

                                                        finishedCallback?.Invoke();
                                                    }));
                                            }
                                            else
                                            {
                                                List<HexCellData> modifiedCellData = new() { cell.CellData };
                                                SaveModifiedCellDatas(modifiedCellData);

                                                finishedCallback?.Invoke();
                                            }
                                        }));
                                }));
                        }));
                }
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Replaces both the base and the current biome. It runs only for a non-ghost cell or a
        /// half/third cell, for a biome other than None, and when OriginalBiome differs; otherwise
        /// it completes at once. Props are cleared, and land biomes lift elevation to at least 1
        /// and drop Cliff or Wall blockers. Then transitions, decorations and, for border cells,
        /// cliffs are redrawn before the data is saved.
        /// </summary>
        public void SetBiome(HexCell cell, HexCellBiome biome, Action finishedCallback = null)
        {
            if ((!cell.IsGhostCell || cell.IsHalfOrThirdCell) && biome != HexCellBiome.None && cell.OriginalBiome != biome)
            {
                hexGrid.RemovePropsAndFeatures(cell);                

                cell.VertexColor = MapBiomes.GetBiomeVertexColor(biome);
                cell.SetBiome(biome);
                cell.SetCurrentBiome(biome);

                // Example: setting Grass on a cell at elevation 0 raises it to 1. A Water biome
                // leaves elevation as it is, even above 0.
                if (biome != HexCellBiome.Water && cell.Elevation < 1) cell.Elevation = 1;

                // Cliff and Wall are the blockers SetWater gives water cells, so they are removed
                // once the cell gets a non-water biome.
                if (biome != HexCellBiome.Water)
                {
                    if (cell.BlockerType == HexCellFeature.Cliff || cell.BlockerType == HexCellFeature.Wall)
                        cell.SetBlocker(HexCellFeature.None);
                }

                StartCoroutine(RepaintTransitionsDelayed(cell, true, true,
                () =>
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell, () =>
                        {
                            if (cell.IsBorder)
                            {
                                StartCoroutine(RepaintBorderCliffsDelayed(cell, () => 
                                {
                                    List<HexCellData> modifiedCellData = new() { cell.CellData };
                                    SaveModifiedCellDatas(modifiedCellData);

                                    finishedCallback?.Invoke();
                                }));
                            }
                            else
                            {
                                List<HexCellData> modifiedCellData = new() { cell.CellData };
                                SaveModifiedCellDatas(modifiedCellData);

                                finishedCallback?.Invoke();
                            }
                        }));
                }));
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Queued counterpart of SetCurrentBiome. Its callback runs after the change has finished
        /// and before the next action starts.
        /// </summary>
        public static void SetCurrentBiomeStatic(HexCell cell, HexCellBiome biome, Action callback = null)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = MapEditorMode.CurrentBiomeChange,
                cell = cell,
                biome = biome,
                callback = callback
            };

            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        /// <summary>
        /// Same steps as SetBiome, but only the current biome changes. OriginalBiome is left alone
        /// and the guard compares against CurrentBiome, so a cell can show a biome different from
        /// its base one.
        /// </summary>
        public void SetCurrentBiome(HexCell cell, HexCellBiome biome, Action finishedCallback = null)
        {
            if ((!cell.IsGhostCell || cell.IsHalfOrThirdCell) && biome != HexCellBiome.None && cell.CurrentBiome != biome)
            {
                hexGrid.RemovePropsAndFeatures(cell);
                cell.VertexColor = MapBiomes.GetBiomeVertexColor(biome);
                cell.SetCurrentBiome(biome);

                if (biome != HexCellBiome.Water && cell.Elevation < 1) cell.Elevation = 1;               

                if (biome != HexCellBiome.Water)
                {
                    if (cell.BlockerType == HexCellFeature.Cliff || cell.BlockerType == HexCellFeature.Wall)
                        cell.SetBlocker(HexCellFeature.None);
                }

                StartCoroutine(RepaintTransitionsDelayed(cell, true, true,
                () =>
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell, () =>
                        {
                            if (cell.IsBorder)
                            {
                                StartCoroutine(RepaintBorderCliffsDelayed(cell, () =>
                                {
                                    List<HexCellData> modifiedCellData = new() { cell.CellData };
                                    SaveModifiedCellDatas(modifiedCellData);

                                    finishedCallback?.Invoke();
                                }));
                            }
                            else
                            {
                                List<HexCellData> modifiedCellData = new() { cell.CellData };
                                SaveModifiedCellDatas(modifiedCellData);

                                finishedCallback?.Invoke();
                            }
                        }));
                }));
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Queued counterpart of SetCurrentBiomeAndElevation; the callback runs once the change has
        /// finished.
        /// </summary>
        public static void SetCurrentBiomeAndElevationStatic(HexCell cell, HexCellBiome biome, int elevation, Action callback = null)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = MapEditorMode.CurrentBiomeAndElevationChange,
                cell = cell,
                biome = biome,
                elevation = elevation,
                callback = callback
            };

            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        /// <summary>
        /// Sets the current biome and the elevation together, and runs if either differs. The
        /// elevation is applied as given: unlike SetCurrentBiome there is no raise to 1 for land
        /// biomes, so Grass with elevation 0 stays at 0.
        /// </summary>
        public void SetCurrentBiomeAndElevation(HexCell cell, HexCellBiome biome, int elevation, Action finishedCallback = null)
        {
            if ((!cell.IsGhostCell || cell.IsHalfOrThirdCell) && biome != HexCellBiome.None && (cell.CurrentBiome != biome || cell.Elevation != elevation))
            {
                hexGrid.RemovePropsAndFeatures(cell);
                cell.VertexColor = MapBiomes.GetBiomeVertexColor(biome);
                cell.SetCurrentBiome(biome);
                cell.Elevation = elevation;            

                if (biome != HexCellBiome.Water)
                {
                    if (cell.BlockerType == HexCellFeature.Cliff || cell.BlockerType == HexCellFeature.Wall)
                        cell.SetBlocker(HexCellFeature.None);
                }

                StartCoroutine(RepaintTransitionsDelayed(cell, true, true,
                () =>
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell, () =>
                        {
                            if (cell.IsBorder)
                            {
                                StartCoroutine(RepaintBorderCliffsDelayed(cell, () =>
                                {
                                    List<HexCellData> modifiedCellData = new() { cell.CellData };
                                    SaveModifiedCellDatas(modifiedCellData);

                                    finishedCallback?.Invoke();
                                }));
                            }
                            else
                            {
                                List<HexCellData> modifiedCellData = new() { cell.CellData };
                                SaveModifiedCellDatas(modifiedCellData);

                                finishedCallback?.Invoke();
                            }
                        }));
                }));
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Routes a paint action to SetFeature or SetBlocker. Highlight, Wall and Cliff are refused
        /// here and complete at once; Wall and Cliff reach cells through SetWater.
        /// </summary>
        public void SetFeatureOrBlocker(HexCell cell, HexCellFeature feature, HexDirection? dragDirection, Action finishedCallback = null)
        {
            if (feature != HexCellFeature.Highlight && feature != HexCellFeature.Wall && feature != HexCellFeature.Cliff)
            {
                // Only blockers other than Highlight, Cliff and Wall count, so erasing never
                // removes a water cell's Cliff or Wall.
                bool hasBlocker = cell.BlockerType != HexCellFeature.None && cell.BlockerType != HexCellFeature.Highlight && cell.BlockerType != HexCellFeature.Cliff && cell.BlockerType != HexCellFeature.Wall;
                bool hasFeature = cell.FeatureType != HexCellFeature.None;

                // Erasing removes one layer at a time, feature before blocker. A cell with both
                // needs two erase actions, and a cell with neither completes without changes.
                if (feature == HexCellFeature.None)
                {
                    if (hasFeature)
                        SetFeature(cell, feature, finishedCallback);
                    else if (hasBlocker)
                        SetBlocker(cell, feature, dragDirection, null, finishedCallback);
                    else
                        finishedCallback?.Invoke();
                }
                else if (feature.IsBlocker())
                {
                    // Blocker types go through SetBlocker together with the drag direction; every
                    // other type is treated as a feature.
                    SetBlocker(cell, feature, dragDirection, null, finishedCallback);

                }
                else
                {
                    SetFeature(cell, feature, finishedCallback);
                }
            }
            else
                finishedCallback?.Invoke();
        }

        /// <summary>
        /// Sets the base feature and respawns it. Ghost cells and an unchanged feature are refused.
        /// Land cells take anything but Ruin, underwater cells take only Ruin or None, and cells
        /// with a river take only Forest or None. Example: Forest on a river-free underwater cell
        /// is refused and the callback runs at once, while Ruin on the same cell passes.
        /// </summary>
        public void SetFeature(HexCell cell, HexCellFeature feature, Action finishedCallback = null)
        {
            if (!cell.IsGhostCell && cell.FeatureType != feature && ((!cell.IsUnderwater && feature != HexCellFeature.Ruin) ||
                (cell.IsUnderwater && (feature == HexCellFeature.Ruin || feature == HexCellFeature.None))) &&
                (!cell.HasRiver || feature == HexCellFeature.Forest || feature == HexCellFeature.None) &&
                (cell.FeatureType != feature || (cell.BlockerType != HexCellFeature.Snowtrees && feature == HexCellFeature.None)))
            {
                hexGrid.RemovePropsAndFeatures(cell);
                cell.SetFeature(feature);

                if (feature != HexCellFeature.None)
                {
                    // A non-None feature is spawned first, then decorations, and the cell is
                    // recorded only after both have run.
                    StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, feature, 
                        () =>
                        {
                            StartCoroutine(SpawnDecorationsDelayed(cell, 
                                () =>
                                {
                                    List<HexCellData> modifiedCellData = new() { cell.CellData };
                                    SaveModifiedCellDatas(modifiedCellData);

                                    finishedCallback?.Invoke();
                                }));
                        }));
                }
                else
                {
                    // Clearing resets the current feature as well as the base one.
                    cell.SetCurrentFeature(HexCellFeature.None);
                    StartCoroutine(SpawnDecorationsDelayed(cell, 
                        () =>
                        {
                            List<HexCellData> modifiedCellData = new() { cell.CellData };
                            SaveModifiedCellDatas(modifiedCellData);

                            finishedCallback?.Invoke();
                        }));                    
                }
            }
            else
                finishedCallback?.Invoke();
        }

        /// <summary>
        /// Without a spawn listener the change is queued. With a listener, SetCurrentFeature runs
        /// right away, outside the queue, so it can start while other actions are still pending,
        /// and the listener receives the spawned object.
        /// </summary>
        public static void SetCurrentFeatureStatic(HexCell cell, HexCellFeature feature, float delaySec = 0, Action<GameObject> onFeatureSpawned = null, Action callback = null)
        {
            if(onFeatureSpawned == null)
            {
                HexMapEditorAction newAction = new HexMapEditorAction
                {
                    mode = MapEditorMode.CurrentFeaturePlacement,
                    cell = cell,
                    feature = feature,
                    floatParam = delaySec,
                    callback = callback
                };

                _hexMapEditor.QueueHexMapEditorAction(newAction);
            }
            else
            {
                _hexMapEditor.SetCurrentFeature(cell, feature, delaySec, onFeatureSpawned, callback);
            }
        }

        /// <summary>
        /// Sets the current feature and starts its spawn, but calls finishedCallback before
        /// spawning, so the queue moves on while the spawn, decorations and data recording are
        /// still pending. A positive delaySec waits that many seconds and spawns only if the cell's
        /// current feature still matches; otherwise the fixed-update wait is used. Guards match
        /// SetFeature but compare CurrentFeatureType.
        /// </summary>
        public void SetCurrentFeature(HexCell cell, HexCellFeature feature, float delaySec = 0, Action<GameObject> onFeatureSpawned = null, Action finishedCallback = null)
        {
            if (!cell.IsGhostCell && cell.CurrentFeatureType != feature && ((!cell.IsUnderwater && feature != HexCellFeature.Ruin) ||
              (cell.IsUnderwater && (feature == HexCellFeature.Ruin || feature == HexCellFeature.None))) &&
              (!cell.HasRiver || feature == HexCellFeature.Forest || feature == HexCellFeature.None) &&
              (cell.CurrentFeatureType != feature || (cell.BlockerType != HexCellFeature.Snowtrees && feature == HexCellFeature.None)))
            {
                hexGrid.RemovePropsAndFeatures(cell);
                cell.SetCurrentFeature(feature);

                if (feature != HexCellFeature.None)
                {
                    // Example: delaySec is 2 for Forest, and within those 2 seconds another call
                    // sets the current feature to None. The delayed spawn then finds a mismatch
                    // and skips the spawn, the listener and the data recording.
                    if (delaySec > 0)
                    {
                        finishedCallback?.Invoke();
                        StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, feature, delaySec, 
                            () =>
                            {
                                onFeatureSpawned?.Invoke(cell.featureObject);
                                StartCoroutine(SpawnDecorationsDelayed(cell, 
                                    () =>
                                    {
                                        List<HexCellData> modifiedCellData = new() { cell.CellData };
                                        SaveModifiedCellDatas(modifiedCellData);
                                    }));
                            }));                       
                    }
                    else
                    {
                        finishedCallback?.Invoke();
                        StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, feature,
                            () =>
                            {
                                onFeatureSpawned?.Invoke(cell.featureObject);
                                StartCoroutine(SpawnDecorationsDelayed(cell, 
                                    () =>
                                    {
                                        List<HexCellData> modifiedCellData = new() { cell.CellData };
                                        SaveModifiedCellDatas(modifiedCellData);
                                    }));
                            }));                       
                    }


                }
                else
                {
                    finishedCallback?.Invoke();
                    cell.SetCurrentFeature(HexCellFeature.None);
                    // The listener still fires when clearing, with whatever featureObject the cell
                    // holds after its props were removed.
                    onFeatureSpawned?.Invoke(cell.featureObject);
                    StartCoroutine(SpawnDecorationsDelayed(cell, 
                        () =>
                        {
                            List<HexCellData> modifiedCellData = new() { cell.CellData };
                            SaveModifiedCellDatas(modifiedCellData);
                        }));                    

                }
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Queued unless a spawn listener is given. The direct path passes no drag direction, so it
        /// never builds a mountain ridge.
        /// </summary>
        public static void SetBlockerStatic(HexCell cell, HexCellFeature feature, HexDirection? dragDirection = null, Action<GameObject> onBlockerSpawned = null, Action callback = null)
        {
            if(onBlockerSpawned == null)
            {
                HexMapEditorAction newAction = new HexMapEditorAction
                {
                    mode = MapEditorMode.BlockerPlacement,
                    cell = cell,
                    feature = feature,
                    direction = dragDirection,
                    callback = callback
                };

                _hexMapEditor.QueueHexMapEditorAction(newAction);
            }
            else
            {
                _hexMapEditor.SetBlocker(cell, feature, null, onBlockerSpawned, callback);
            }
        }

        /// <summary>
        /// Places or clears a blocker on a non-ghost land cell without a river whose blocker
        /// differs; otherwise it completes at once. After props are removed, a non-None blocker is
        /// spawned through the grid, the listener gets the spawned object, decorations follow and
        /// the data is recorded. For None, only decorations are respawned.
        /// </summary>
        public void SetBlocker(HexCell cell, HexCellFeature feature, HexDirection? dragDirection, Action<GameObject> onBlockerSpawned = null, Action finishedCallback = null)
        {
            if (!cell.IsGhostCell && cell.Elevation > 0 && !cell.HasRiver && cell.BlockerType != feature)
            {
                hexGrid.RemovePropsAndFeatures(cell);

                // A dragged Snowtrees placement on a cell without a ridge links it to the cell the
                // drag came from, if that cell is a non-ghost land cell without a river. Example:
                // dragging east into X points X's ridge toward its west neighbor W and spawns a
                // ridge between X and W.
                if (dragDirection != null &&  feature == HexCellFeature.Snowtrees && !cell.HasMountainRidge)
                {
                    HexCell otherCell = cell.GetNeighbor(((HexDirection)dragDirection).Opposite());
                    if(otherCell != null && !otherCell.IsGhostCell && otherCell.Elevation > 0 && !otherCell.HasRiver && cell.BlockerType != feature)
                    {
                        cell.SetMountainRidgeDirection(cell.GetDirection(otherCell));
                        hexGrid.SpawnMountainRidge(cell, otherCell);                        
                    }                   
                }

                if (feature != HexCellFeature.None)
                {
                    StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, feature, 
                        () =>
                        {
                            onBlockerSpawned?.Invoke(cell.featureObject);
                            StartCoroutine(SpawnDecorationsDelayed(cell, 
                                () =>
                                {
                                    List<HexCellData> modifiedCellData = new() { cell.CellData };
                                    SaveModifiedCellDatas(modifiedCellData);

                                    finishedCallback?.Invoke();
                                }));
                        }));
                }                
                else
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell, 
                        () => 
                        {
                            List<HexCellData> modifiedCellData = new() { cell.CellData };
                            SaveModifiedCellDatas(modifiedCellData);

                            finishedCallback?.Invoke();
                        }));
                }

            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Queues a step that changes no cell; SetSpecial only completes, so the callback runs once
        /// the earlier actions are done.
        /// </summary>
        public static void SetSpecialStatic(HexCell cell, Action callback = null)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = MapEditorMode.SpecialPlacement,
                cell = cell,
                callback = callback
            };

            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        public void SetSpecial(HexCell cell, Action finishedCallback = null)
        {
            // Completes immediately without touching the cell.
            finishedCallback?.Invoke();
        }

        /// <summary>
        /// Here cell is the river's target and the direction points into it; ExecuteAction turns
        /// this into a river starting from the neighbor behind the target.
        /// </summary>
        public static void SetRiverStatic(HexCell cell, HexDirection dragDirection, Action callback = null)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = MapEditorMode.RiverPlacement,
                cell = cell,
                direction = dragDirection,
                callback = callback
            };

            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        /// <summary>
        /// Gives cell an outgoing river in dragDirection, toward its neighbor there, and rebuilds
        /// both cells. It is refused for ghost cells and when the same outgoing river already
        /// exists. Both cells lose their props, then cell is repainted and gets its forest and
        /// decorations back, then the neighbor does the same, and finally both cells' data are
        /// recorded.
        /// </summary>
        public void SetRiver(HexCell cell, HexDirection dragDirection, Action finishedCallback = null)
        {
            List<HexCellData> modifiedCellData = new();

            if (!cell.IsGhostCell && (!cell.HasOutgoingRiver || cell.OutgoingRiver != dragDirection))
            {
                modifiedCellData.Add(cell.CellData);

                HexCell otherCell = cell.GetNeighbor(dragDirection);
                // Forest flags are read before props are removed so that forest can be respawned
                // after the river is drawn.
                bool respawnForest = cell.CurrentFeatureType == HexCellFeature.Forest;
                bool respawnOtherForest = otherCell.CurrentFeatureType == HexCellFeature.Forest;

                hexGrid.RemovePropsAndFeatures(cell);
                hexGrid.RemovePropsAndFeatures(otherCell);

                cell.SetOutgoingRiver(dragDirection);
                hexGrid.RepaintRivers(cell);

                modifiedCellData.Add(otherCell.CellData);

                // Second half of the chain, run after the source cell's decorations; it ends the
                // operation by saving both cells and completing.
                Action respawnOtherForestAction = () =>
                {
                    if (respawnOtherForest)
                    {
                        StartCoroutine(SpawnFeatureOrBlockerDelayed(otherCell, HexCellFeature.Forest,
                            () =>
                            {
                                StartCoroutine(SpawnDecorationsDelayed(otherCell, 
                                    () =>
                                    {
                                        List<HexCellData> _modifiedCellData = new(modifiedCellData);
                                        SaveModifiedCellDatas(_modifiedCellData);

                                        finishedCallback?.Invoke();
                                    }));
                            }));
                    }
                    else
                    {
                        StartCoroutine(SpawnDecorationsDelayed(otherCell,
                            () =>
                            {
                                List<HexCellData> _modifiedCellData = new(modifiedCellData);
                                SaveModifiedCellDatas(_modifiedCellData);

                                finishedCallback?.Invoke();
                            }));
                    }
                };
               

                // Called directly rather than delayed, and with neighbor props left alone; the
                // neighbor is rebuilt separately by respawnOtherForestAction.
                RepaintTransitions(cell, false, true, 
                    () =>
                    {
                        if (respawnForest)
                        {                            
                            StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, HexCellFeature.Forest, 
                                () => 
                                {
                                    StartCoroutine(SpawnDecorationsDelayed(cell, respawnOtherForestAction));
                                }));
                        }
                        else
                        {
                            StartCoroutine(SpawnDecorationsDelayed(cell, respawnOtherForestAction));
                        }
                    });
            }            
            else
            {
                finishedCallback?.Invoke();
            }
        }

        public static void RemoveRiverStatic(HexCell cell, Action callback = null)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = MapEditorMode.RiverRemovement,
                cell = cell,
                callback = callback
            };

            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        /// <summary>
        /// Removes the cell's river and rebuilds the cell and its river neighbors in order: the
        /// cell first, then the outgoing neighbor, then the incoming one. Each gets its forest back
        /// if it had one, plus fresh decorations, before all recorded cells are saved and the
        /// callback runs. A cell without a river completes at once.
        /// </summary>
        public void RemoveRiver(HexCell cell, Action finishedCallback = null)
        {
            List<HexCellData> modifiedCellData = new();

            if (cell.HasRiver)
            {
                modifiedCellData.Add(cell.CellData);

                // Either neighbor may be null. A null neighbor is left out of the saved list and
                // skipped in the chain.
                HexCell outgoingNeighbor = cell.GetNeighbor(cell.OutgoingRiver);
                HexCell incomingNeighbor = cell.GetNeighbor(cell.IncomingRiver);

                bool respawnForest = cell.CurrentFeatureType == HexCellFeature.Forest;
                bool respawnOutgoingForest = false;
                bool respawnIncomingForest = false;

                hexGrid.RemovePropsAndFeatures(cell);

                if (outgoingNeighbor != null)
                {
                    respawnOutgoingForest = outgoingNeighbor.CurrentFeatureType == HexCellFeature.Forest;
                    hexGrid.RemovePropsAndFeatures(outgoingNeighbor);
                    modifiedCellData.Add(outgoingNeighbor.CellData);
                }

                if (incomingNeighbor != null)
                {
                    respawnIncomingForest = incomingNeighbor.CurrentFeatureType == HexCellFeature.Forest;
                    hexGrid.RemovePropsAndFeatures(incomingNeighbor);
                    modifiedCellData.Add(incomingNeighbor.CellData);
                }

                // Final link of the chain: rebuilds the incoming neighbor if there is one, then
                // saves every recorded cell and completes.
                Action respawnIncomingForestAction = () =>
                {
                    if (respawnIncomingForest)
                    {
                        StartCoroutine(SpawnFeatureOrBlockerDelayed(incomingNeighbor, HexCellFeature.Forest,
                            () =>
                            {
                                StartCoroutine(SpawnDecorationsDelayed(incomingNeighbor, 
                                    () =>
                                    {
                                        List<HexCellData> _modifiedCellData = new(modifiedCellData);
                                        SaveModifiedCellDatas(_modifiedCellData);

                                        finishedCallback?.Invoke();
                                    }));
                            }));
                    }
                    else
                    {
                        if(incomingNeighbor != null)
                        {
                            StartCoroutine(SpawnDecorationsDelayed(incomingNeighbor, 
                                () =>
                                {
                                    List<HexCellData> _modifiedCellData = new(modifiedCellData);
                                    SaveModifiedCellDatas(_modifiedCellData);

                                    finishedCallback?.Invoke();
                                }));
                        }
                        else
                        {
                            List<HexCellData> _modifiedCellData = new(modifiedCellData);
                            SaveModifiedCellDatas(_modifiedCellData);

                            finishedCallback?.Invoke();
                        }

                    }
                };

                // Runs after the main cell and then hands over to the incoming-neighbor step,
                // which keeps the three rebuilds strictly sequential.
                Action respawnOutgoingForestAction = () =>
                {
                    if (respawnOutgoingForest)
                    {
                        StartCoroutine(SpawnFeatureOrBlockerDelayed(outgoingNeighbor, HexCellFeature.Forest,
                            () =>
                            {
                                StartCoroutine(SpawnDecorationsDelayed(outgoingNeighbor, 
                                    () =>
                                    {
                                        respawnIncomingForestAction.Invoke();
                                    }));
                            }));
                    }
                    else
                    {
                        if(outgoingNeighbor != null)
                        {
                            StartCoroutine(SpawnDecorationsDelayed(outgoingNeighbor, 
                                () =>
                                {
                                    respawnIncomingForestAction.Invoke();
                                }));
                        }
                        else
                        {
                            respawnIncomingForestAction.Invoke();
                        }

                    }
                };

                // Rivers are repainted on the cell right after removal; transitions, forest and
                // decorations follow through the chain below.
                cell.RemoveRiver();
                hexGrid.RepaintRivers(cell);

                RepaintTransitions(cell, false, true, 
                    () =>
                    {
                        if (respawnForest)
                        {
                            StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, HexCellFeature.Forest,
                                () =>
                                {
                                    StartCoroutine(SpawnDecorationsDelayed(cell, respawnOutgoingForestAction));
                                }));
                        }
                        else
                        {
                            StartCoroutine(SpawnDecorationsDelayed(cell, respawnOutgoingForestAction));
                        }
                    });
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Queued counterpart of SetWater; feature must be Cliff or Wall, or the handler completes
        /// without changes.
        /// </summary>
        public static void SetWaterStatic(HexCell cell, HexCellFeature feature, Action callback = null)
        {
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = MapEditorMode.WaterPlacement,
                cell = cell,
                feature = feature,
                callback = callback
            };

            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        /// <summary>
        /// Turns a cell into water with the given Cliff or Wall blocker. Any other value, or a cell
        /// that already has that blocker, completes at once. Positive elevation drops to 0, base
        /// and current biome become Water and the feature is cleared. Then transitions and, for
        /// border cells, cliffs are redrawn before the data is saved.
        /// </summary>
        public void SetWater(HexCell cell, HexCellFeature blocker, Action finishedCallback = null)
        {
            if ((blocker == HexCellFeature.Cliff || blocker == HexCellFeature.Wall) && cell.BlockerType != blocker)
            {
                hexGrid.RemovePropsAndFeatures(cell);

                // Example: elevation 2 becomes 0, while elevation -1 stays at -1.
                if (cell.Elevation > 0)
                {
                    cell.Elevation = 0;
                }

                HexCellBiome biome = HexCellBiome.Water;
                cell.VertexColor = MapBiomes.GetBiomeVertexColor(biome);
                cell.SetBiome(biome);
                cell.SetCurrentBiome(biome);


                cell.SetFeature(HexCellFeature.None);
                cell.SetBlocker(blocker);

                StartCoroutine(RepaintTransitionsDelayed(cell, true, true, 
                    () =>
                    {
                        if (cell.IsBorder)
                        {
                            StartCoroutine(RepaintBorderCliffsDelayed(cell, 
                                () => 
                                {
                                    List<HexCellData> modifiedCellData = new() { cell.CellData };
                                    SaveModifiedCellDatas(modifiedCellData);

                                    finishedCallback?.Invoke();
                                }));
                        }
                        else
                        {
                            List<HexCellData> modifiedCellData = new() { cell.CellData };
                            SaveModifiedCellDatas(modifiedCellData);

                            finishedCallback?.Invoke();
                        }
                    }));
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        public static void SetGhostCellStatic(HexCell cell, bool setGhost, Action callback = null)
        {
            // Picks the Ghost or UnGhost mode from the flag, so both directions go through the
            // same handler.
            HexMapEditorAction newAction = new HexMapEditorAction
            {
                mode = setGhost ? MapEditorMode.Ghost : MapEditorMode.UnGhost,
                cell = cell,
                boolParam = setGhost,
                callback = callback
            };

            _hexMapEditor.QueueHexMapEditorAction(newAction);
        }

        /// <summary>
        /// Only sets the ghost cell
        /// </summary>
        public void SetGhostCell(HexCell cell, bool setGhost, Action finishedCallback = null)
        {
            // Acts only on a real change; map edge cells can be ghosted but never un-ghosted.
            if (cell.IsGhostCell != setGhost && (setGhost || (!setGhost && !cell.IsMapEdge)))
            {
                hexGrid.RemovePropsAndFeatures(cell);

                // Ghosting drops any river and repaints the rivers before the flag flips.
                if (setGhost && cell.HasRiver)
                {
                    cell.RemoveRiver();
                    hexGrid.RepaintRivers(cell);
                }

                cell.IsGhostCell = setGhost;

                // Neighbors are refreshed first. Transitions and border cliffs are then started
                // without waiting for them, and the completion path hangs only off the cell
                // refresh.
                StartCoroutine(RefreshNeighborsDelayed(cell, 
                    () =>
                    {
                        StartCoroutine(RepaintTransitionsDelayed(cell, true, true));
                        StartCoroutine(RepaintBorderCliffsDelayed(cell));

                        StartCoroutine(RefreshCellDelayed(cell, 
                            () =>
                            {
                                if (!setGhost)
                                {
                                    // Un-ghosting restores the base feature as the current one
                                    // through SetCurrentFeature. That call completes the callback
                                    // and records the data, or completes at once if the two
                                    // features already match.
                                    SetCurrentFeature(cell, cell.FeatureType, 0, null,finishedCallback);
                                }
                                else
                                {
                                    List<HexCellData> modifiedCellData = new() { cell.CellData };
                                    SaveModifiedCellDatas(modifiedCellData);

                                    finishedCallback?.Invoke();
                                }
                            }));
                    }));
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }       

        public static void RedrawPropsStatic(HexCell cell, Action callback = null) 
        {
            // Runs directly, outside the queue, so it does not wait for pending actions.
            _hexMapEditor.RedrawProps(cell, callback);
        }

        /// <summary>
        /// Respawns the cell's current feature and its decorations after clearing its props. Only
        /// visuals are rebuilt here, and the queue is not involved.
        /// </summary>
        public void RedrawProps(HexCell cell, Action finishedCallback = null) 
        {
            List<HexCellData> modifiedCellData = new();

            // Read before removal so the same feature is spawned again.
            var feature = cell.CurrentFeatureType;
            hexGrid.RemovePropsAndFeatures(cell);// For loose Props

            if (feature != HexCellFeature.None)
            {
                StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, feature, 
                    () => 
                    {
                        StartCoroutine(SpawnDecorationsDelayed(cell, 
                            () =>
                            {
                                finishedCallback?.Invoke();
                            }));
                    }));
                modifiedCellData.Add(cell.CellData);
            }
            else
            {
                StartCoroutine(SpawnDecorationsDelayed(cell,
                    () =>
                    {
                        finishedCallback?.Invoke();
                    }));
            }
        }

        #region Coroutines
        /// <summary>
        /// Waits until after the next fixed update, then spawns. This overload is chosen whenever a
        /// callback lambda is passed without a delay.
        /// </summary>
        public IEnumerator SpawnFeatureOrBlockerDelayed(HexCell cell, HexCellFeature feature, Action callback = null)
        { 
            yield return new WaitForFixedUpdate();

            hexGrid.SpawnFeatureOrBlocker(cell, feature, true, true);
            callback?.Invoke();
        }

        /// <summary>
        /// Waits delaySec of scaled time, so a timeScale of 0 holds the spawn. It spawns and calls
        /// back only if the cell's current feature still equals feature; on a mismatch the callback
        /// never runs.
        /// </summary>
        public IEnumerator SpawnFeatureOrBlockerDelayed(HexCell cell, HexCellFeature feature, float delaySec, Action callback = null)
        {
            yield return new WaitForSeconds(delaySec);

            if(cell.CellData.currentFeatureType == feature)
            {
                hexGrid.SpawnFeatureOrBlocker(cell, feature, true, true);
                callback?.Invoke();
            }         
        }

        public IEnumerator SpawnDecorationsDelayed(HexCell cell, Action callback = null)
        {
            yield return new WaitForFixedUpdate();

            // Decorations follow the cell's current biome at the moment the coroutine resumes, not
            // when it was started.
            hexGrid.SpawnCellDecorations(cell, cell.CurrentBiome);

            callback?.Invoke();
        }

        /// <summary>
        /// Delays RepaintTransitions by one fixed update. The callback is passed through and runs
        /// when RepaintTransitions finishes its own chain.
        /// </summary>
        public IEnumerator RepaintTransitionsDelayed(HexCell cell, bool updateNeighborProps = false, bool forceRepaint = true, Action callback = null)
        {
            yield return new WaitForFixedUpdate();

            RepaintTransitions(cell, updateNeighborProps, forceRepaint, callback);
        }

        public IEnumerator RepaintBorderCliffsDelayed(HexCell cell, Action callback = null)
        {
            yield return new WaitForFixedUpdate();

            RepaintBorderCliffs(cell);
            callback?.Invoke();
        }

        /// <summary>
        /// Refreshes the cell one fixed update later; SetGhostCell's completion path waits on this
        /// step.
        /// </summary>
        public IEnumerator RefreshCellDelayed(HexCell cell, Action callback = null)
        {
            yield return new WaitForFixedUpdate();

            cell.Refresh();
            callback?.Invoke();
        }

        /// <summary>
        /// Refreshes the neighbors one fixed update later; SetGhostCell starts its repaints from
        /// this callback.
        /// </summary>
        public IEnumerator RefreshNeighborsDelayed(HexCell cell, Action callback = null)
        {
            yield return new WaitForFixedUpdate();

            RefreshNeighbors(cell);
            callback?.Invoke();
        }
        public IEnumerator RepaintRiversDelayed(HexCell cell, Action callback = null)
        {
            yield return new WaitForFixedUpdate();

            hexGrid.RepaintRivers(cell);
            callback?.Invoke();
        }
        #endregion Coroutines

        #region Painting
        public static void RepaintTransitionsStatic(HexCell cell, bool updateNeighborProps = false, bool forceRepaint = true, Action callback = null)
        {
            // Runs at once, outside the queue.
            _hexMapEditor.RepaintTransitions(cell, updateNeighborProps, forceRepaint, callback);
        }
        /// <summary>
        /// Repaints the transitions of the cell and of each non-null neighbor, then respawns the
        /// cell's forest if it had one, then its decorations, then calls callback. With
        /// updateNeighborPropsIfUnbuilt, non-ghost or half/third neighbors also lose their props,
        /// and the unbuilt ones get decorations and their forest back. The main cell continues only
        /// from the branch of the last neighbor in the list.
        /// </summary>
        public void RepaintTransitions(HexCell cell, bool updateNeighborPropsIfUnbuilt = false, bool forceRepaint = true, Action callback = null)
        {
            // Captured first so the forest can be put back after the repaint.
            bool respawnForest = cell.CurrentFeatureType == HexCellFeature.Forest;

            hexGrid.RemoveProps(cell);// Leaves Forest

            hexGrid.RepaintAllTransitions(cell, forceRepaint);// Also Removes Roads and Forest and Doesn't leave Forest and Doesn't spawnProps                 

            Action continueWithMainCell = () =>
            {
                if (respawnForest)
                {
                    StartCoroutine(SpawnFeatureOrBlockerDelayed(cell, HexCellFeature.Forest,
                        () =>
                        {
                            StartCoroutine(SpawnDecorationsDelayed(cell, callback));
                        }));
                }
                else
                {
                    StartCoroutine(SpawnDecorationsDelayed(cell, callback));
                }
            };

            List<HexCell> neighbors = cell.GetAllNotNullNeighbors();

            // An isolated cell has no neighbor to trigger continuation, so it continues right
            // away.
            if(neighbors.Count == 0)
            {
                continueWithMainCell?.Invoke();
                return;
            }

            // The coordinates of the final neighbor act as the completion marker: only that
            // neighbor's branch invokes continueWithMainCell. Example: with neighbors A, B and C,
            // the main cell continues when C's branch ends, whatever work A and B still have
            // pending.
            HexCoordinates lastCellCoords = neighbors[^1].Coordinates; 

            for (int i = 0; i < neighbors.Count; i++)
            {
                HexCell neighbor = neighbors[i];

                // In this branch the neighbor's transitions are repainted synchronously, and only
                // unbuilt neighbors start coroutines. Ghost neighbors, and every neighbor when the
                // flag is off, take the else branch instead.
                if ((!neighbors[i].IsGhostCell || neighbors[i].IsHalfOrThirdCell) && updateNeighborPropsIfUnbuilt)
                {
                    bool respawnNeighborForest = neighbors[i].CurrentFeatureType == HexCellFeature.Forest;

                    hexGrid.RemoveProps(neighbors[i]);// Leaves Forest
                    hexGrid.RepaintAllTransitions(neighbors[i], forceRepaint);

                    // Unbuilt neighbors get decorations first and then their forest, the reverse
                    // of the main cell's order.
                    if ((!neighbors[i].IsGhostCell || neighbors[i].IsHalfOrThirdCell) && neighbors[i].IsUnbuilt)
                    {
                        StartCoroutine(SpawnDecorationsDelayed(neighbor, () =>
                            {
                                if (respawnNeighborForest)
                                {
                                    StartCoroutine(SpawnFeatureOrBlockerDelayed(neighbor, HexCellFeature.Forest,
                                        () =>
                                        {
                                            if (neighbor.Coordinates.Equals(lastCellCoords))
                                                continueWithMainCell?.Invoke();
                                        }));
                                }
                                else
                                {
                                    if (neighbor.Coordinates.Equals(lastCellCoords))
                                        continueWithMainCell?.Invoke();
                                }
                            }));
                    }
                    else
                    {
                        if(neighbor.Coordinates.Equals(lastCellCoords))                        
                            continueWithMainCell?.Invoke();
                    }
                }
                else
                {
                    // Here the last-neighbor check runs inside the grid's repaint callback.
                    hexGrid.RepaintAllTransitions(neighbors[i], forceRepaint,
                        () =>
                        {
                            if (neighbor.Coordinates.Equals(lastCellCoords))
                                continueWithMainCell?.Invoke();
                        });
                }                
            }
        }

        public void RepaintBorderCliffs(HexCell cell) => hexGrid.RepaintAllBorderCliffs(cell);
        #endregion Painting

        /// <summary>
        /// Refreshes each non-null entry of the cell's neighbors array.
        /// </summary>
        public void RefreshNeighbors(HexCell cell)
        {
            foreach (HexCell neighbor in cell.neighbors)
            {
                if(neighbor != null)
                    neighbor.Refresh();
            }
        }

        /// <summary>
        /// One queued edit; fields a mode does not use keep their default values. Because this is a
        /// struct, each list entry is a copy, so changing a local action after queueing does not
        /// affect the queued one.
        /// </summary>
        [Serializable]
        public struct HexMapEditorAction
        {
            public MapEditorMode mode;
            public HexCell cell;
            /// <summary>
            /// Read by the Elevation and CurrentBiomeAndElevationChange modes.
            /// </summary>
            public int elevation;
            public HexCellFeature feature;
            public HexCellBiome biome;
            /// <summary>
            /// Drag direction for the river, feature/blocker and blocker modes; null when there was
            /// no drag.
            /// </summary>
            public HexDirection? direction;
            /// <summary>
            /// The adjustBiome flag for Elevation. Ghost actions carry it too, but ExecuteAction
            /// takes the ghost state from the mode.
            /// </summary>
            public bool boolParam;
            public int intParam;
            /// <summary>
            /// Spawn delay in seconds for CurrentFeaturePlacement.
            /// </summary>
            public float floatParam;
            /// <summary>
            /// Run by TryExecuteNextAction after the handler completes and before the action leaves
            /// the list.
            /// </summary>
            public Action callback;
        }
    }
}
