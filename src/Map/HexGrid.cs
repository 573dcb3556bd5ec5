/*
 * Builds a hex map scene from MapData and keeps it editable afterwards. InitializeMap applies
 * inspector overrides, stores the data, lays out chunk objects and lets the generator create
 * cells. LateStart then works over several frames: it fills cell data, either generated from the
 * seed hash or copied from saved cell lists, and spawns rivers, cliffs, border pieces, features,
 * ridges and props. Unity's global Random is reseeded with the same hash before most random steps,
 * so each step repeats for one seed. Cells sit in one flat row-major array that every method
 * shares, and chunks group them four by four.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Map.Editor;
using SelviNia.Optimizations;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace SelviNia.Map
{
    /// <summary>
    /// Owns one map at a time: the cells array, the chunk objects and the rivers rebuilt from saved
    /// data. InitializeMap fills them. Most query and repaint methods index cells or chunks
    /// directly and so need a created map first, while GetCell(Vector3) returns null before then.
    /// </summary>
    public class HexGrid : GizmoUtility
    {
        /// <summary>
        /// The generator behind every generation step in this class. It creates the cells and
        /// assigns biomes, mountains, rivers, features and ridges. It also keeps the generated
        /// river list that Rivers returns first.
        /// </summary>
        [SerializeField] private MapGeneration defaultMapGeneration;
        [SerializeField] private HeightmapMapGeneration heightmapMapGeneration;
        [SerializeField] private WFCMapGeneration wfcMapGeneration;
        /// <summary>
        /// Used only when overrideWithDefaultSeed is set. Like any seed string it is hashed to an
        /// int in CreateMap, so "42" seeds Random with its string hash, not with the number 42.
        /// </summary>
        [SerializeField] private string defaultSeed = "42";
        [SerializeField] private MapSize defaultMapSize = MapSize.Medium;
        [SerializeField] protected LandscapeType defaultLandscapeType = LandscapeType.Auto;
        
        
        [SerializeField] protected HexCell cellPrefab;
        [SerializeField] private HexGridChunk chunkPrefab;

        [SerializeField] public HexMapEditor hexMapEditor;

        /// <summary>
        /// When set, Start builds the map from GameData.loadedData; otherwise another component has
        /// to call InitializeMap.
        /// </summary>
        [SerializeField] private bool createMapOnStart;

        /// <summary>
        /// Each override flag replaces one field of the incoming MapData before SetCurrentMapData
        /// stores it. The stored data and the created map therefore carry the inspector value
        /// rather than the requested one.
        /// </summary>
        [SerializeField] public bool overrideWithDefaultSeed;
        [SerializeField] public bool overrideWithDefaultMapSize;
        [SerializeField] public bool overrideWithDefaultMapShape;
        [SerializeField] private MapShape defaultMapShape;

        [SerializeField] public bool overrideWithDefaultLandscape;
        
        
        
        [Header("Extra Map Settings")]
        [Space(10f)]
        [Header("Map Mesh Generation")]
        [Space(5f)]
        public bool generateConnections = true;
        
        /// <summary>
        /// MyBox's ConditionalField shows these five flags in the inspector only while
        /// generateConnections is on; their values are kept either way.
        /// </summary>
        [ConditionalField(nameof(generateConnections))]public bool generateTerraces = true;
        [ConditionalField(nameof(generateConnections))]public bool generateCliffs = true;
        [ConditionalField(nameof(generateConnections))]public bool generateFlats = true;
        [ConditionalField(nameof(generateConnections))]public bool generateSlopes = true;
        [ConditionalField(nameof(generateConnections))]public bool generateCorners = true;
        
        [Space(5f)]
        public bool generateRivers = true;
        public bool generateWater = true;
        public bool generateShores = true;
        public bool generateEstuaries = true;


        /// <summary>
        /// The smallest waterCluster a river can flow into and still end in a delta decal; the
        /// river's last cell is the one that gets the delta. With 4, a river ending in a three-cell
        /// lake gets a straight or curved piece instead.
        /// </summary>
        [SerializeField] private int minWaterClusterSizeForDelta = 4;
        
        /// <summary>
        /// Rivers traced from saved cell data by OverrideDefinedCells, each list ordered from
        /// spring to last cell. DestroyMap clears it, and the Rivers property appends it after the
        /// generator's rivers.
        /// </summary>
        private List<List<HexCell>> additionalRivers = new List<List<HexCell>>();

        /// <summary>
        /// Percent chances (0 to 100) that SpawnForest uses to pick the tree variant. Map
        /// configuration replaces them outside Challenge mode when both map info and loaded data
        /// exist.
        /// </summary>
        [SerializeField, Range(0, 100)] public float defaultMixedForestChance = 40f;
        [SerializeField, Range(0, 100)] public float defaultBroadleafForestChance = 40f;

        
        /// <summary>
        /// These are start values only. CreateMap sets both counts to the configured chunkCount, so
        /// after creation the chunk grid is square.
        /// </summary>
        private int _chunkCountX = 4, _chunkCountZ = 3;

        public int chunkCountX
        {
            get { return _chunkCountX; }
            private set { _chunkCountX = value; }
        }

        public int chunkCountZ
        {
            get { return _chunkCountZ; }
            private set { _chunkCountZ = value; }
        }

        /// <summary>
        /// Returns the live array, not a copy, so callers hold the same chunk objects that
        /// DestroyMap destroys on the next rebuild.
        /// </summary>
        public HexGridChunk[] GetHexGridChunks => chunks;
        
        /// <summary>
        /// Every cell of the map in row-major order, with index = column + row * cellCountX. The
        /// generator's completion callback assigns it, and each generation step that returns an
        /// array reassigns it.
        /// </summary>
        public HexCell[] cells { get; private set; }
        /// <summary>
        /// Builds a new outer list on every read, with the generator's rivers first and
        /// additionalRivers after. The inner lists are the same objects as in the sources, so
        /// changing one changes the stored river.
        /// </summary>
        public List<List<HexCell>> Rivers
        {
            get
            {
                List<List<HexCell>> rivers = new List<List<HexCell>>(defaultMapGeneration.Rivers);
                rivers.AddRange(additionalRivers);
                return rivers;
            }
        }
        /// <summary>
        /// Set only at the end of LateStart, right before onMapCreationCompleted is invoked.
        /// </summary>
        public bool mapCreationCompleted { get; private set; }

        [SerializeField] private bool spawnPropsAndFeatures = true;
        [SerializeField] private bool spawnMountainRidges = true;

        [Header("Map Assets")] 
        [Space(5f)] 
        [SerializeField] private bool spawnCliffAssets;
        [SerializeField] private bool spawnBorder;

        /// <summary>
        /// Cells per row and per column, each one the chunk count times 4. Both GetCell overloads
        /// use cellCountX as the row stride.
        /// </summary>
        private int cellCountX;
        private int cellCountZ;
        /// <summary>
        /// Map configuration for the chosen size and shape. It is read for keep upgrade steps and
        /// forest chances, and both of those places check it for null.
        /// </summary>
        private Configs.Map currentMapInfo;
        private MapChunkSize currentChunkInfo;
        /// <summary>
        /// Shape settings looked up in CreateMap. LateStart compares its mapShape to decide whether
        /// rivers are generated.
        /// </summary>
        public MapShapeConfigurations mapShapeConfig;

        private HexGridChunk[] chunks;
        /// <summary>
        /// One property block is reused for every textured asset, and SetClifftextures overwrites
        /// all six textures before each SetPropertyBlock. InitializeMap creates the block, so
        /// texturing before the first InitializeMap would hit a null block.
        /// </summary>
        private MaterialPropertyBlock biomeBlock;
        /// <summary>
        /// Invoked at the end of each completed LateStart, after mapCreationCompleted is set and
        /// before the camera is initialized.
        /// </summary>
        public Action onMapCreationCompleted;

        /// <summary>
        /// Unity calls Start once, before the object's first frame update.
        /// </summary>
        private void Start()
        {
            if (createMapOnStart)
            {
                InitializeMap();
            }
        }

        /// <summary>
        /// Builds the map from the globally loaded game data and logs it as JSON first.
        /// isLoadedSaveGame decides whether player-modified cells are reapplied, so a fresh game
        /// ignores any modifiedCellDatas.
        /// </summary>
        public void InitializeMap()
        {
            Debug.LogFormat("## MAP DATA: {0}", JsonUtility.ToJson(GameData.loadedData.mapData));
            InitializeMap(GameData.loadedData.mapData, GameData.loadedData.isLoadedSaveGame);
        }

        /// <summary>
        /// The steps run in a fixed order: editor setup, removal of the previous map, inspector
        /// overrides, storing the final MapData, a fresh property block, then CreateMap.
        /// overrideModifiedCells only decides whether LateStart applies modifiedCellDatas.
        /// </summary>
        public void InitializeMap(MapData mapData, bool overrideModifiedCells = false)
        {
            hexMapEditor.Initialize(this, mapData);

            // The old chunks have to be removed here, because CreateChunks replaces the chunks
            // array and the old chunk objects could no longer be reached afterwards. Unity's
            // Destroy takes effect at the end of the frame, so those objects still exist for the
            // rest of this call.
            DestroyMap();

            if (overrideWithDefaultSeed)
                mapData.seed = defaultSeed;
            
            if (overrideWithDefaultMapSize)
                mapData.mapSize = defaultMapSize;
            
            if (overrideWithDefaultMapShape)
                mapData.mapShape = defaultMapShape;
            
            if (overrideWithDefaultLandscape)
                mapData.landscape = defaultLandscapeType;

            
            // Stored after the overrides, so later reads of the current map data see the values
            // actually used.
            GameData.loadedData.SetCurrentMapData(mapData);
            
            biomeBlock = new MaterialPropertyBlock();
            
            CreateMap(mapData, overrideModifiedCells);
        }

        /// <summary>
        /// Tears down what a previous CreateMap built: every chunk object, the rivers traced from
        /// saved data, and whatever the generator keeps. It also works when no map exists yet,
        /// since a null chunks array is skipped.
        /// </summary>
        public void DestroyMap()
        {
            if (chunks != null)
            {
                foreach (var gridChunk in chunks)
                {
                    Destroy(gridChunk.gameObject);
                }
            }
            
            additionalRivers.Clear();
            defaultMapGeneration.DestroyMap();
        }

        /// <summary>
        /// Looks up size, chunk and shape configuration, hashes the seed, seeds Random and creates
        /// the chunks. It then hands cell creation to the generator, and the rest of the work
        /// continues from the generator's completion callback.
        /// </summary>
        private void CreateMap(MapData mapData, bool overrideModifiedCells)
        {
            currentMapInfo = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapData.mapSize, mapData.mapShape);
            currentChunkInfo = Configurations._configs.mapInfos.GetMapChunkSizesBySize(mapData.mapSize).Value;
            mapShapeConfig = Configurations._configs.mapShapes
                .GetMapShapeConfigurationsByMapShape(mapData.mapShape).Value;
            // Both axes take the same chunkCount, so the grid is square. A count of 5 gives 25
            // chunks and, at 4 cells per side, a 20 by 20 grid of 400 cells.
            chunkCountX = currentChunkInfo.chunkCount;
            chunkCountZ = currentChunkInfo.chunkCount;

            // A fixed string hash (FNV-1a over the characters), not string.GetHashCode, which some
            // .NET runtimes randomise per process: the same seed string gives the same map on every run.
            int hashedSeed = mapData.seed.Aggregate(unchecked((int)2166136261), (hash, c) => unchecked((hash ^ c) * 16777619));
            Debug.Log("MAP SEED STRING: " + mapData.seed);
            Debug.Log("MAP SEED HASH: " + hashedSeed);
            Debug.Log("MAP SIZE: " + mapData.mapSize);
            Debug.Log("MAP SHAPE: " + mapData.mapShape);
            Debug.Log("MAP LANDSCAPE: " + mapData.landscape);
            
            // Seeded before chunk creation and generator setup, so the generator's own random
            // draws repeat for the same seed string.
            Random.InitState(hashedSeed);

            // Each chunk is 4 cells per side. AddCellToChunk uses the same 4 to map a cell to its
            // chunk and to its slot 0 to 15 inside it, so these values have to change together.
            cellCountX = chunkCountX * 4;
            cellCountZ = chunkCountZ * 4;
            CreateChunks(chunkCountX, chunkCountZ);

            // The generator builds the cells, calling AddCellToChunk for each one, and reports the
            // finished array through the last callback. Only then are cells set and the
            // frame-by-frame part started.
            defaultMapGeneration.InitializeMap(mapData, hashedSeed);
            defaultMapGeneration.CreateMap(cellPrefab, AddCellToChunk, cells =>
            {
                this.cells = cells;
                ContinueCreateMap(mapData, hashedSeed, overrideModifiedCells);
            });
        }

        /// <summary>
        /// The rest runs as a coroutine owned by this component. It stops if the component's game
        /// object is deactivated or destroyed before it ends.
        /// </summary>
        private void ContinueCreateMap(MapData mapData, int hashedSeed, bool overrideModifiedCells)
        {
            StartCoroutine(LateStart(mapData, hashedSeed, overrideModifiedCells));
        }

        /// <summary>
        /// Fills cell data and spawns all scene objects. It yields between stages so loading screen
        /// updates can show and physics can catch up with new colliders before props are placed by
        /// raycast.
        /// </summary>
        private IEnumerator LateStart(MapData mapData, int hashedSeed, bool overrideModifiedCells)
        {
            // yield return 0 waits until the next frame.
            yield return 0;

            // Reseeded because other code may have drawn from Unity's global Random during the
            // frame that just passed.
            Random.InitState(hashedSeed);
            
            List<HexCellData> overrideCellDatas = mapData.allCellDatas;
            // Generates from the seed when there is no saved cell list, when it is empty, or when
            // it holds more entries than the map has cells. Example: with 400 cells, 450 saved
            // entries trigger generation. 380 entries are applied to their cells, and the other 20
            // cells keep what the generator gave them.
            if (overrideCellDatas == null || overrideCellDatas.Count == 0 || overrideCellDatas.Count > cells.Length)
            {
                // Elevations come first. SetCellElevations reads IsUnderwater and neighbour
                // elevations as the generator left them, and the biome, blocker, river, feature
                // and ridge steps that follow get the array it produced.
                SetCellElevations(hashedSeed);

                cells = defaultMapGeneration.SetBiomes(cells);
                SetBlockers(hashedSeed);
                
                // Rivers are generated only for shapes whose enum value is below Circle_512x512;
                // that shape and all later ones get none.
                if (mapShapeConfig.mapShape < MapShape.Circle_512x512)
                    cells = defaultMapGeneration.CreateRivers(cells);
                SetFeatures(hashedSeed);
                SetMountainRidges(hashedSeed);

                // Copies every cell's data into loadedData. A later InitializeMap with the same
                // data then takes the saved-list branch, because the count equals cells.Length,
                // and restores these values instead of generating them.
                List<HexCellData> cellDatas = new List<HexCellData>();
                foreach (var cell in cells)
                {
                    cellDatas.Add(new HexCellData(cell.CellData));
                }
                if (GameData.loadedData != null)
                    GameData.loadedData.mapData.allCellDatas = new List<HexCellData>(cellDatas);
            }
            else
            {
                Debug.LogFormat("MAP: ignored seed - override all cells");
                OverrideDefinedCells(overrideCellDatas);
            }

            // Applied after the base data, so for a cell in both lists the player's version wins.
            // This runs only when overrideModifiedCells is set and the modified list is not empty.
            if (overrideModifiedCells && mapData.modifiedCellDatas != null && mapData.modifiedCellDatas.Count > 0)
            {
                Debug.LogFormat("MAP: player changed cells - override defined cells");
                OverrideDefinedCells(mapData.modifiedCellDatas);
            }
            
            // Pushes colours, elevation updates and colliders to every cell before anything is
            // spawned. SpawnProps later raycasts onto these colliders.
            ApplyCellDatas();
            // Waiting for a fixed update, the end of the frame and the next frame lets a physics
            // step pass with the updated colliders. It also lets the loading screen draw before
            // the next stage.
            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();

            yield return 0;
            
            LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.PlantTrees);
            
            // Rivers includes additionalRivers, whose decals OverrideDefinedCells already placed.
            // UpdateRiverAsset destroys an existing decal first, so this second pass replaces
            // those decals rather than stacking them.
            SpawnRivers();
            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();

            yield return 0;
            
            LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.PlaceSeaStar);
            // Spawns cliff, terrace and border pieces between cells and border cliffs around ghost
            // cells, each only if its inspector flag is on.
            SpawnTransitionsAndBoders(hashedSeed);
            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();

            yield return 0;
            
            LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.DealCards);
            // Spawns feature and blocker objects, then mountain ridges, each behind its own
            // inspector flag.
            SpawnFeaturesAndMountainRidges(hashedSeed);
            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();
            
            yield return 0;
            
            // Props come last. Each is dropped by raycast, so it lands on whatever collider
            // already lies under its spot.
            GenerateProps();
            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();

            yield return 0;
            
            mapCreationCompleted = true;
            onMapCreationCompleted?.Invoke();
            
            // The camera is initialized after the completion event, so listeners of
            // onMapCreationCompleted run before it.
            HexMapCamera._hexMapCamera.Initialize();

            Debug.Log("MAP: everything done.");
        }


        /// <summary>
        /// Creates the chunk objects row by row under this transform. chunks[i++] stores first and
        /// increments after, so chunkNumber = i - 1 equals the array index. With 3 chunks per row,
        /// the chunk at x = 1, z = 2 is number 7.
        /// </summary>
        private void CreateChunks(int chunkCountX, int chunkCountZ)
        {
            chunks = new HexGridChunk[chunkCountX * chunkCountZ];

            for (int z = 0, i = 0; z < chunkCountZ; z++)
            {
                for (int x = 0; x < chunkCountX; x++)
                {
                    HexGridChunk chunk = chunks[i++] = Instantiate(chunkPrefab, transform);
                    chunk.chunkNumber = i - 1;
                    chunk.transform.SetParent(transform);
                }
            }
        }

        /// <summary>
        /// Maps cell column x and row z to a chunk and to a slot inside it, four cells per side.
        /// Example with chunkCount 4: x = 9, z = 6 gives chunk (2, 1) with index 2 + 1 * 4 = 6. The
        /// local cell is (1, 2), which is slot 1 + 2 * 4 = 9.
        /// </summary>
        private void AddCellToChunk(int chunkCount, int x, int z, HexCell cell)
        {
            int chunkX = x / 4;
            int chunkZ = z / 4;
            int chunkIndex = chunkX + chunkZ * chunkCount;
            HexGridChunk chunk = chunks[chunkIndex];

            int localX = x - chunkX * 4;
            int localZ = z - chunkZ * 4;
            chunk.AddCell(localX + localZ * 4, cell);
        }

        /// <summary>
        /// Reseeded so the random choice of cliff and border variants depends only on the seed.
        /// With spawnCliffAssets set, every cell gets its transitions. With spawnBorder set, a
        /// ghost cell gets GenerateBorderCliff once for each of its neighbour slots, and other
        /// cells get none.
        /// </summary>
        private void SpawnTransitionsAndBoders(int hashedSeed)
        {
            Random.InitState(hashedSeed);
            
            for (int cellIndex = 0; cellIndex < cells.Length; cellIndex++)
            {
                HexCell cell = cells[cellIndex];
                if (spawnCliffAssets)
                    GenerateTransitions(cell);
                
                if (spawnBorder)
                {
                    for (int neighborIndex = 0; neighborIndex < cell.neighbors.Length; neighborIndex++)
                    {
                        if (cell.IsGhostCell)
                            GenerateBorderCliff(cell, (HexDirection) neighborIndex);
                    }
                }
            }
        }
        
        /// <summary>
        /// Delegates to the generator's SetMountains after reseeding, so the mountain layout does
        /// not depend on how many random numbers the biome step drew.
        /// </summary>
        private void SetBlockers(int hashedSeed)
        {
            Random.InitState(hashedSeed);
            cells = defaultMapGeneration.SetMountains(cells);
        }

        /// <summary>
        /// Reseeded like the other generation steps. The generator receives this grid along with
        /// the cells.
        /// </summary>
        private void SetFeatures(int hashedSeed)
        {
            Random.InitState(hashedSeed);
            cells = defaultMapGeneration.SetFeatures(cells, this);
        }
        
        private void SetMountainRidges(int hashedSeed)
        {
            Random.InitState(hashedSeed);
            cells = defaultMapGeneration.SetMountainRidges(cells, this);
        }
        
        /// <summary>
        /// Reseeded before spawning, so the random prefab picks in this stage follow from the seed.
        /// </summary>
        private void SpawnFeaturesAndMountainRidges(int hashedSeed)
        {
            Random.InitState(hashedSeed);

            if (spawnPropsAndFeatures)
                GenerateFeatures();
            if (spawnMountainRidges)
                GenerateMountainRidges();
        }

        /// <summary>
        /// Applies saved cell data by coordinates in two passes: first every cell's data, then
        /// river tracing. Entries whose coordinates fall outside the map are skipped. Building
        /// fields are cleared on the data before SetCellData, so cells set here carry no building.
        /// </summary>
        private void OverrideDefinedCells(List<HexCellData> overrideCellDatas)
        {
            for (int i = 0; i < overrideCellDatas.Count; i++)
            {
                var data = overrideCellDatas[i];
                HexCell cell = GetCell(data.coordinates);
                if (cell != null)
                {
                    data.buildingType = BuildingType.None;
                    data.mergedBuildingType = MergedBuildingType.None;
                    data.extraType = ExtraCardType.None;
                    cell.SetCellData(data);
                }
            }

            // River tracing waits for the first pass to finish, so each downstream cell already
            // holds its saved river directions. A spring is a cell with an outgoing river but no
            // incoming one, and each spring yields one river list.
            for (int i = 0; i < overrideCellDatas.Count; i++)
            {
                var data = overrideCellDatas[i];
                HexCell cell = GetCell(data.coordinates);
                if (cell != null && cell.HasOutgoingRiver && !cell.HasIncomingRiver)
                    additionalRivers.Add(GetRiverFromSpring(cell, new List<HexCell>()));
            }
                
                
            // Refreshes every river collected so far, including those from an earlier call during
            // the same load. UpdateRiverAsset replaces a cell's existing decal, so repeats do not
            // stack.
            foreach (var river in additionalRivers)
            {
                foreach (var cell in river)
                {
                    UpdateRiverAsset(cell);
                }
            }
        }

        /// <summary>
        /// Follows OutgoingRiver from cell to neighbour, appending each cell to the given list,
        /// until it reaches a cell with no outgoing river. It returns that same list. A spring A
        /// flowing to B and then C gives [A, B, C], and the recursion depth equals the river
        /// length.
        /// </summary>
        private List<HexCell> GetRiverFromSpring(HexCell cell, List<HexCell> river)
        {
            river.Add(cell);

            if (cell.HasOutgoingRiver)
            {
                HexCell outgoingCell = cell.GetNeighbor(cell.OutgoingRiver);
                return GetRiverFromSpring(outgoingCell, river);
            }

            return river;
        }

        /// <summary>
        /// Runs for every cell after all cell data is final, which is why it follows both override
        /// passes. The collider update comes after the elevation update for each cell.
        /// </summary>
        private void ApplyCellDatas()
        {
            foreach (HexCell cell in cells)
            {
                cell.VertexColor = MapBiomes.GetBiomeVertexColor(cell.CurrentBiome);
                cell.OnElevationUpdate();
                cell.UpdateCollider();
            }
        }

        /// <summary>
        /// Converts a world point to grid-local space, then to hex coordinates, then to an array
        /// index. Rows are offset by Z / 2 columns: X = -1, Z = 4 with cellCountX 16 gives -1 + 64
        /// + 2 = 65. Returns null before cells exist or when the index falls outside the array.
        /// </summary>
        public HexCell GetCell(Vector3 position)
        {
            if (cells != null)
            {
                position = transform.InverseTransformPoint(position);
                HexCoordinates coordinates = HexCoordinates.FromPosition(position);
                int index = coordinates.X + coordinates.Z * cellCountX + coordinates.Z / 2;
                if (index > -1 && index < cells.Length)
                {
                    return cells[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Turns axial X back into a column with x = X + Z / 2 and returns null outside the grid's
        /// rows and columns. Example: X = -2, Z = 5 gives x = 0 and index 5 * cellCountX. Unlike
        /// the position overload, this one needs cells to be set already.
        /// </summary>
        public HexCell GetCell(HexCoordinates coordinates)
        {
            {
                int z = coordinates.Z;
                if (z < 0 || z >= cellCountZ)
                {
                    return null;
                }

                int x = coordinates.X + z / 2;
                if (x < 0 || x >= cellCountX)
                {
                    return null;
                }

                return cells[x + z * cellCountX];
            }
        }

        /// <summary>
        /// Adjusts elevations in a single pass in array order, so later cells see the changes
        /// already made to earlier ones. Ghost cells take a value from their non-ghost neighbours.
        /// Then any underwater cell whose existing neighbours are all underwater is lowered by one.
        /// </summary>
        private void SetCellElevations(int hashedSeed)
        {
            Random.InitState(hashedSeed);
            
            for (var cellIndex = 0; cellIndex < cells.Length; cellIndex++)
            {
                HexCell cell = cells[cellIndex];
                int waterCount = 1;

                if (cell.IsGhostCell)
                {
                    // Only non-ghost neighbours count, and missing neighbours at the map edge are
                    // ignored.
                    int validNeighbors = 0;
                    int waterNeighbors = 0;
                    int elevations = 0;
                    
                    for (int directionIndex = 0; directionIndex < 6; directionIndex++)
                    {
                        HexCell neighbor = cell.GetNeighbor((HexDirection) directionIndex);
                        if (neighbor != null && !neighbor.IsGhostCell)
                        {
                            validNeighbors++;
                            elevations += neighbor.Elevation;
                            if (neighbor.IsUnderwater)
                                waterNeighbors++;
                        }
                    }

                    // The default elevation is 1 when at most one neighbour is underwater. With
                    // two or more, it is the truncated average capped at 0: elevations 0, -1, -3,
                    // 2 give -2 / 4 = 0, and -1, -2, -2 give -5 / 3 = -1. validNeighbors is at
                    // least 2 whenever this division runs.
                    waterCount = 1;
                    
                    if (waterNeighbors > 1)
                        waterCount = Mathf.Min(elevations / validNeighbors, 0);
                    
                    cell.SetElevation(waterCount);
                }
                    

                // Runs for every cell, including a ghost cell that was just given an elevation.
                // Null neighbours do not count as land, so an edge cell whose existing neighbours
                // are all underwater is lowered too.
                if (cell.IsUnderwater)
                {
                    bool hasOnlyWaterNeighbors = true;

                    for (int neighborIndex = 0; neighborIndex < 6; neighborIndex++)
                    {
                        if (cell.neighbors[neighborIndex] != null && !cell.neighbors[neighborIndex].IsUnderwater)
                            hasOnlyWaterNeighbors = false;
                    }

                    if (hasOnlyWaterNeighbors)
                        cell.SetElevation(cell.Elevation - 1);
                }
            }
        }

        /// <summary>
        /// Places border cliff pieces on the edge of a ghost cell that faces a non-ghost neighbour.
        /// Three neighbour patterns are tried in order, and the first match spawns. Two pieces go
        /// along a diagonal when both side neighbours are real and the next ones are ghosts. Two
        /// pieces go in when only the next side is real. Otherwise one piece goes at the edge
        /// midpoint if ShouldSpawnBorderCliff agrees.
        /// </summary>
        private void GenerateBorderCliff(HexCell cell, HexDirection direction)
        {
            // waterOffset lifts pieces above a water surface. offsetMultiplier scales the averaged
            // corner vector by -0.15, which shifts the first pattern's pieces against that
            // direction. The two zero multipliers make their blend offsets zero, so those
            // patterns' positions stay unshifted.
            float waterOffset = 0.4f;
            float offsetMultiplier = -0.15f;
            float offsetMultiplierNoElevation = 0;
            float offsetMultiplierNoUnderwater = 0;
            
            
            Vector3 cellPosition = cell.Position;
            
            HexCell currentNeighbor = cell.GetNeighbor(direction);
            HexCell nextNeighbor = cell.GetNeighbor(direction.Next());
            HexCell nextNeighbor2 = cell.GetNeighbor(direction.Next2());
            HexCell previousNeighbor = cell.GetNeighbor(direction.Previous());
            HexCell previousNeighbor2 = cell.GetNeighbor(direction.Previous2());
            HexCell oppositeNeighbor = cell.GetNeighbor(direction.Opposite());

            if (IsNotGhostCell(currentNeighbor))
            {
                //***
                if (IsNotGhostCell(nextNeighbor) &&
                    IsNotGhostCell(previousNeighbor) &&
                    IsGhostCell(nextNeighbor2) &&
                    IsGhostCell(previousNeighbor2))
                {
                    
                    MapTransition transition = GetBorder(cell);
                    MapTransition transition2 = GetBorder(cell);


                    Vector3 center = cellPosition +
                                     HexMetrics.GetFirstSolidCorner(direction.Previous());

                    Vector3 c1 = cellPosition +
                                 HexMetrics.GetFirstSolidCorner(direction.Next2());

                    // The pieces sit at one eighth and seven eighths of the line from the previous
                    // direction's first solid corner to the second-next one. On a 16-unit line
                    // that is 2 and 14 units from the start.
                    Vector3 first = center + (c1 - center) / 8;
                    Vector3 last = center + (c1 - center) / 8 * 7;

                    Vector3 blendOffset =
                        (HexMetrics.GetFirstSolidCorner(direction) +
                         HexMetrics.GetFirstSolidCorner(direction.Next())) / 2 * offsetMultiplier;
                    
                    blendOffset.y = 0;

                    first += blendOffset;
                    last += blendOffset;
                    
                    // Height is the neighbour's water surface plus 0.4 when either cell is
                    // underwater, otherwise this cell's height, capped at 2. A surface at 1.2
                    // gives 1.6, and a surface at 1.8 gives 2.
                    float max = Math.Min(
                        currentNeighbor.IsUnderwater || cell.IsUnderwater ?
                        currentNeighbor.WaterSurfaceY + waterOffset :
                        cell.Position.y,
                        2);

                    first.y = max;
                    last.y = max;

                    // Rotation here is direction * 60 + 120 degrees, while the second pattern uses
                    // + 150. Direction 2 therefore gives 240 in this pattern and 270 in the
                    // second.
                    SpawnRandomBorderAsset(transition, first, (int) direction * 60 + 120, cell, cell);
                    SpawnRandomBorderAsset(transition2, last, (int) direction * 60 + 120, cell, cell);
                    return;
                }
                //*+*
                if (IsNotGhostCell(nextNeighbor) &&
                    IsGhostCell(previousNeighbor) &&
                    IsGhostCell(nextNeighbor2))
                {
                    MapTransition transition = GetBorder(cell);
                    MapTransition transition2 = GetBorder(cell);


                    Vector3 center = cellPosition +
                                     HexMetrics.GetFirstSolidCorner(direction);

                    Vector3 c1 = cellPosition +
                                 HexMetrics.GetFirstSolidCorner(direction.Next2());

                    Vector3 first = center + (c1 - center) / 8;
                    Vector3 last = center + (c1 - center) / 8 * 7;

                    Vector3 blendOffset =
                        (HexMetrics.GetFirstSolidCorner(direction) +
                         HexMetrics.GetFirstSolidCorner(direction.Next2())) / 2 * offsetMultiplierNoElevation;
                    
                    float max = first.y;


                    blendOffset.y = 0;

                    first += blendOffset;
                    last += blendOffset;
                    
                    // In this pattern the height uses the neighbour only: its water surface plus
                    // 0.4 if underwater, otherwise its position height, again capped at 2.
                    max = Math.Min(currentNeighbor.IsUnderwater ?
                        currentNeighbor.WaterSurfaceY + waterOffset :
                        cell.GetNeighbor(direction).Position.y,
                        2);

                    first.y = max;
                    last.y = max;

                    SpawnRandomBorderAsset(transition, first, (int) direction * 60 + 150, cell, cell);
                    SpawnRandomBorderAsset(transition2, last, (int) direction *  60 + 150, cell, cell);
                    
                    return;
                }
                
                if (ShouldSpawnBorderCliff(cell, currentNeighbor, nextNeighbor, nextNeighbor2, previousNeighbor, previousNeighbor2, oppositeNeighbor))
                {
                    MapTransition transition = GetBorder(cell);
                    
                    Vector3 center = (cellPosition +
                                      (HexMetrics.GetFirstSolidCorner(direction) +
                                       HexMetrics.GetSecondSolidCorner(direction)) / 2);

                    // The locator sits 20% further out than the edge midpoint, measured from the
                    // cell centre, so a midpoint 8 units out becomes 9.6.
                    Vector3 locator = (center + (center - cellPosition) * 0.2f);
                    locator.y = Math.Min(
                        currentNeighbor.IsUnderwater ?
                        currentNeighbor.WaterSurfaceY + waterOffset :
                        cell.GetNeighbor(direction).Position.y,
                        2);
                    
                    Vector3 blendOffset =
                        (HexMetrics.GetFirstSolidCorner(direction) +
                        HexMetrics.GetSecondSolidCorner(direction)) / 2 * offsetMultiplierNoUnderwater;
                    
                    blendOffset.y = 0;

                    locator += blendOffset;

                    // The neighbour is passed as the biome and transition-type cell while the
                    // ghost cell stays the parent. The piece is therefore textured like the land
                    // it borders and is destroyed with the ghost cell's border cliffs.
                    SpawnRandomBorderAsset(transition, locator, (int) direction * 60 + 120, currentNeighbor, cell);
                }
            }
        }

        /// <summary>
        /// Places decals for every river the grid knows, both generated ones and ones traced from
        /// saved data.
        /// </summary>
        private void SpawnRivers()
        {
            foreach (var river in Rivers)
            {
                foreach (var hexCell in river)
                {
                    UpdateRiverAsset(hexCell);
                }
            }
        }

        /// <summary>
        /// Spawns objects for the blocker first, then for the current feature, so a cell with both
        /// goes through SpawnFeatureOrBlocker twice. Transition props are off here, so mountains
        /// spawned now get no ridge from SpawnMountain; GenerateMountainRidges handles ridges
        /// separately.
        /// </summary>
        private void GenerateFeatures()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].BlockerType != HexCellFeature.None)
                    SpawnFeatureOrBlocker(cells[i], cells[i].BlockerType, false);
                
                if (cells[i].CurrentFeatureType != HexCellFeature.None)
                    SpawnFeatureOrBlocker(cells[i], cells[i].CurrentFeatureType, false);
            }
        }

        /// <summary>
        /// Places decorations on every cell, including ghost and blocked cells.
        /// SpawnCellDecorations is the variant that skips blocked cells.
        /// </summary>
        private void GenerateProps()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                SpawnProp(cells[i], cells[i].CurrentBiome);
            }
        }

        /// <summary>
        /// Spawns a ridge object for each cell that already has a ridge direction, toward the
        /// neighbour in that direction.
        /// </summary>
        private void GenerateMountainRidges()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].HasMountainRidge)
                    SpawnMountainRidge(cells[i], cells[i].GetNeighbor(cells[i].mountainRidgeDirection.Value));
            }
        }

        /// <summary>
        /// Sets the ridge direction toward otherCell only when the cell has none, so an existing
        /// direction is kept. The prefab sits halfway between the two cell centres and is parented
        /// to cell. It is turned by the direction times the Rotation._60 degree value, plus the
        /// Rotation._180 degree value with 50% chance and 1 otherwise. With no configured ridge,
        /// nothing is spawned.
        /// </summary>
        public void SpawnMountainRidge(HexCell cell, HexCell otherCell)
        {
            if (!cell.HasMountainRidge)
                cell.SetMountainRidgeDirection(cell.GetDirection(otherCell));
            
            var mountainRidge = Configurations._configs.mapTransitions
                    .GetRandomCellTransition(HexCellTransition.MountainRidge);
            
            if (mountainRidge != null)
            {
                var ridgeInstance = Instantiate(mountainRidge.prefab);
                ridgeInstance.transform.parent = cell.transform;
                ridgeInstance.transform.position =
                    cell.Position +
                    (otherCell.Position - cell.Position) / 2f;

                float rotY = (int) cell.mountainRidgeDirection.Value * GameHelper.GetDegreeFromRotation(Rotation._60);

                rotY += Helper.ChancePercentageToBool(50)
                    ? (1 * GameHelper.GetDegreeFromRotation(Rotation._180))
                    : 1;
                
                ridgeInstance.transform.Rotate(0, rotY, 0);
                
                cell.mountainRidgeObject = ridgeInstance;
            }
        }


        /// <summary>
        /// Underwater oasis cells get the blocked water border cliff, using that entry's normalized
        /// spawn chance. Every other cell, and any oasis cell that misses the roll, gets the plain
        /// water border cliff.
        /// </summary>
        private MapTransition GetBorder(HexCell cell)
        {
            float borderCliffBlockedWaterFallChance = Configurations._configs.mapTransitions.GetBorderCliff(HexCellTransition.WaterBorderCliffBlocked).SpawnChance;
            if (cell.IsUnderwater && cell.CurrentBiome == HexCellBiome.Oasis && Helper.ChanceNormalizedToBool(borderCliffBlockedWaterFallChance))
                return Configurations._configs.mapTransitions.GetBorderCliff(HexCellTransition.WaterBorderCliffBlocked);
            else
                return Configurations._configs.mapTransitions.GetBorderCliff(HexCellTransition.WaterBorderCliff);
        }

        /// <summary>
        /// True when the neighbours around the edge match one of nine patterns. Because &amp;&amp;
        /// binds tighter than ||, each line is one pattern. A null neighbour counts as neither
        /// ghost nor non-ghost, so any pattern that names it fails.
        /// </summary>
        private bool ShouldSpawnBorderCliff(HexCell cell, HexCell cid, HexCell nc1, HexCell nc2, HexCell pc1,
            HexCell pc2, HexCell opp)
        {
            return  
                // * // *
                IsGhostCell(pc1) && IsGhostCell(nc2) ||
                // -* // *
                IsGhostCell(nc1) && IsGhostCell(pc1) ||
                // + // *
                IsNotGhostCell(pc1) && IsNotGhostCell(nc1) && IsGhostCell(nc2) ||
                // * // * // -
                IsGhostCell(nc1) && IsNotGhostCell(nc2) && IsNotGhostCell(pc2) && IsNotGhostCell(opp) ||
                // - // * // *
                IsGhostCell(pc1) && IsNotGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2) && IsNotGhostCell(opp) ||
                // +* //-
                IsNotGhostCell(pc1) && IsGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2) ||
                // - // *
                IsGhostCell(pc1) && IsGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2) && IsNotGhostCell(opp) ||
                // + // - // *
                IsNotGhostCell(pc1) && IsNotGhostCell(pc2) && IsGhostCell(nc1) && IsGhostCell(nc2) && IsNotGhostCell(opp) ||
                // + // +
                IsNotGhostCell(pc1) && IsNotGhostCell(pc2) && IsNotGhostCell(nc1) && IsNotGhostCell(nc2);
        }

        /// <summary>
        /// Both helpers return false for null, so a missing neighbour matches neither state.
        /// </summary>
        private bool IsGhostCell(HexCell cell)
        {
            return cell != null && cell.IsGhostCell;
        }
        
        private bool IsNotGhostCell(HexCell cell)
        {
            return cell != null && !cell.IsGhostCell;
        }

        /// <summary>
        /// Spawns a random variant of the transition at the given spot and textures it with cell's
        /// biome on both sides. It is parented to parent and recorded in parent.borderCliffs, so
        /// RepaintBorderCliffs can remove it. The direction derived from rotationY indexes cell's
        /// TransitionTypes, not parent's. A null transition or variant spawns nothing and records
        /// nothing.
        /// </summary>
        private void SpawnRandomBorderAsset(MapTransition transition, Vector3 position, float rotationY, HexCell cell, HexCell parent)
        {
            if (transition != null)
            {
                MapTransitionVariant transitionVariant =
                    transition.GetRandomVariant();

                if (transitionVariant != null)
                {
                    GameObject borderInstance = Instantiate(transitionVariant.prefab);
                    borderInstance.transform.position = position;
                    borderInstance.transform.Rotate(0, rotationY, 0);

                    SetClifftextures(borderInstance, cell.CurrentBiome, cell.CurrentBiome);
                    
                    borderInstance.transform.parent = parent.transform;
                    parent.borderCliffs.Add(borderInstance);
                    
                    HexDirection dir = rotationY.GetDirectionFromRotation();
                    cell.TransitionTypes[(int) dir] = transition.Transition;
                }
            }
        }
        
        

        /// <summary>
        /// Handles only the first three directions. The other three edges are the neighbours' first
        /// three seen from the other side, so each shared edge is built from exactly one cell. A
        /// null neighbour at the map edge is skipped.
        /// </summary>
        private void GenerateTransitions(HexCell cell)
        {
            int[] neighborElevations = new int[3];
            for (int i = 0; i < 3; i++)
            {
                HexDirection direction = (HexDirection) i;
                HexCell neighbor = cell.GetNeighbor(direction);
                
                if (neighbor != null)
                {
                    GenerateTransition(cell, direction);
                    if (neighbor != null && !neighbor.IsGhostCell)
                        neighborElevations[i] = neighbor.Elevation;
                    else
                        neighborElevations[i] = int.MinValue;
                }
            }
        }

        /// <summary>
        /// Chooses the piece by edge type. Cliffs get a Cliff or Waterfall piece scaled to the
        /// height difference, slopes and flats get a Terrace piece that a building may replace, and
        /// edges of type None get a Border piece. Nothing is built between two ghost cells.
        /// </summary>
        private void GenerateTransition(HexCell cell, HexDirection direction)
        {
            HexCell neighbor = cell.GetNeighbor(direction);
            
            if (cell != null && neighbor != null)
            {
                if (!cell.IsGhostCell || !neighbor.IsGhostCell)
                {
                    HexCellBiome biome = cell.CurrentBiome;
                    HexCellBiome neighborBiome = neighbor.CurrentBiome;
                    
                    int elevation = cell.Elevation;
                    int neighborElevation = neighbor.Elevation;
                    
                    if (cell.GetEdgeType(direction) == HexEdgeType.Cliff)
                    {
                        HexCellTransition transitionType =
                            cell.HasRiverThroughEdge(direction) ? HexCellTransition.Waterfall : HexCellTransition.Cliff;

                        // The piece goes on the higher side: on this cell's edge midpoint facing
                        // direction, or on the neighbour's opposite edge facing direction + 3.
                        // With elevations 3 and 1 it sits on this cell; with 1 and 3 it sits on
                        // the neighbour. Both cases get a y scale of 2.
                        Vector3 position;
                        HexDirection inverseDirection;

                        if (elevation > neighborElevation)
                        {
                            position = cell.Position + (HexMetrics.GetFirstSolidCorner(direction) +
                                                        HexMetrics.GetSecondSolidCorner(direction)) / 2;
                            inverseDirection = direction;
                        }
                        else
                        {
                            position = neighbor.Position + (HexMetrics.GetFirstSolidCorner(direction.Opposite()) +
                                                            HexMetrics.GetSecondSolidCorner(direction.Opposite())) / 2;
                            // For directions 0 to 2, adding 3 gives the opposite direction.
                            // SpawnTransition folds it back to this cell's slot.
                            inverseDirection = (HexDirection) direction + 3;
                        }

                        GameObject transitionInstance = 
                            SpawnTransition(cell, transitionType, position, inverseDirection);
                         
                        if (transitionInstance != null)
                        {
                            Vector3 newScale = transitionInstance.transform.localScale;
                            newScale.y = Mathf.Abs(elevation - neighborElevation);
                            transitionInstance.transform.localScale = newScale;
                            
                            // Biome A is the lower cell's and biome B the higher one's. Elevations
                            // 3 and 1 texture A with the neighbour's biome and B with this cell's.
                            SetClifftextures(transitionInstance, elevation > neighborElevation ?
                                neighborBiome : biome, 
                                elevation > neighborElevation ?
                                biome : neighborBiome);
                        }
                    }

                    else if (cell.GetEdgeType(direction) == HexEdgeType.Slope || cell.GetEdgeType(direction) == HexEdgeType.Flat)
                    {
                        HexCellTransition transitionType = HexCellTransition.Terrace;

                        Vector3 position;
                        HexDirection inverseDirection;

                        if (elevation > neighborElevation)
                        {
                            position = cell.Position + (HexMetrics.GetFirstSolidCorner(direction) +
                                                        HexMetrics.GetSecondSolidCorner(direction)) / 2;
                            inverseDirection = direction;
                        }
                        else
                        {
                            position = neighbor.Position + (HexMetrics.GetFirstSolidCorner(direction.Opposite()) +
                                                            HexMetrics.GetSecondSolidCorner(direction.Opposite())) / 2;
                            inverseDirection = (HexDirection) direction + 3;
                        }

                        // A building on this cell can swap the terrace for its own transition
                        // type. A keep uses the prefab for the local player's keep level, and a
                        // merged building uses its configured type. Empty and MaxPropAmout are
                        // never taken. The neighbour is checked after this cell, so its override
                        // wins when both have one.
                        if (cell.HasBuilding)
                        {
                            if (cell.BuildingType == BuildingType.Keep)
                            {
                                var keepLevel = Game.currentGame.localPlayer.GetCurrentKeepLevel();
                                // Without map info, a default step with a default variant is used.
                                var upgradeStep = (currentMapInfo != null) ? currentMapInfo.GetKeepUpgradeStepByKeepLevel(keepLevel) : new KeepUpgradeStep(default(BuildingVariant), 0, 0, 0, 0);
                                var prefabNullable = Configurations._configs.buildings
                                    .GetBuildingByType(BuildingType.Keep).GetWeightedPrefabByVariant(upgradeStep.keepVariant);
                                
                                if (prefabNullable != null &&
                                    prefabNullable.Value.useTerraceTransitionAssets &&
                                    prefabNullable.Value.terraceTransitionTye != HexCellTransition.Empty &&
                                    prefabNullable.Value.terraceTransitionTye != HexCellTransition.MaxPropAmout)
                                {
                                    
                                    transitionType = prefabNullable.Value.terraceTransitionTye;
                                }
                            }
                            else if (cell.MergedBuildingType != MergedBuildingType.None)
                            {
                                var mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(cell.MergedBuildingType);

                                if (mergedBuilding.TerraceTransitionTye != HexCellTransition.Empty &&
                                    mergedBuilding.TerraceTransitionTye != HexCellTransition.MaxPropAmout)
                                {
                                    transitionType = mergedBuilding.TerraceTransitionTye;
                                }
                            }
                        }
                        
                        
                        if (neighbor.HasBuilding)
                        {
                            if (neighbor.BuildingType == BuildingType.Keep)
                            {
                                var keepLevel = Game.currentGame.localPlayer.GetCurrentKeepLevel();
                                var upgradeStep = (currentMapInfo != null) ? currentMapInfo.GetKeepUpgradeStepByKeepLevel(keepLevel) : new KeepUpgradeStep(default(BuildingVariant), 0, 0, 0, 0);
                                var prefabNullable = Configurations._configs.buildings
                                    .GetBuildingByType(BuildingType.Keep).GetWeightedPrefabByVariant(upgradeStep.keepVariant);
                                
                                if (prefabNullable != null &&
                                    prefabNullable.Value.useTerraceTransitionAssets &&
                                    prefabNullable.Value.terraceTransitionTye != HexCellTransition.Empty &&
                                    prefabNullable.Value.terraceTransitionTye != HexCellTransition.MaxPropAmout)
                                {
                                    
                                    transitionType = prefabNullable.Value.terraceTransitionTye;
                                }
                            }
                            else if (neighbor.MergedBuildingType != MergedBuildingType.None)
                            {
                                var mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(neighbor.MergedBuildingType);

                                if (mergedBuilding.TerraceTransitionTye != HexCellTransition.Empty &&
                                    mergedBuilding.TerraceTransitionTye != HexCellTransition.MaxPropAmout)
                                {
                                    transitionType = mergedBuilding.TerraceTransitionTye;
                                }
                            }
                        }

                        GameObject transitionInstance = 
                            SpawnTransition(cell, transitionType, position, inverseDirection);

                        if (transitionInstance != null)
                        {
                            SetClifftextures(transitionInstance, neighborBiome, biome);
                            SetClifftextures(transitionInstance, elevation > neighborElevation ?
                                neighborBiome : biome, 
                                elevation > neighborElevation ?
                                biome : neighborBiome);

                        }
                    }

                    else if (cell.GetEdgeType(direction) == HexEdgeType.None)
                    {
                        // Border pieces always sit on this cell's edge midpoint and face
                        // direction.
                        HexCellTransition transitionType = HexCellTransition.Border;
                        Vector3 position = cell.Position + (HexMetrics.GetFirstSolidCorner(direction) +
                                                            HexMetrics.GetSecondSolidCorner(direction)) / 2;
                        HexDirection inverseDirection = direction;
                            
                        GameObject transitionInstance = 
                            SpawnTransition(cell, transitionType, position, inverseDirection);

                        if (transitionInstance != null)
                        {
                            SetClifftextures(transitionInstance, neighborBiome, biome);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Directions at SW or later are folded into this cell's slots by subtracting 3, but the
        /// instance still turns by the unfolded direction * 60. Direction 4 is stored in slot 1 yet
        /// rotated 240 degrees. A new piece replaces the old one when the type is Cliff, differs
        /// from the stored type, or the slot is empty. Otherwise null is returned and callers skip
        /// scaling and texturing.
        /// </summary>
        private GameObject SpawnTransition(HexCell cell,
            HexCellTransition transition,
            Vector3 position, 
            HexDirection direction)
        {
            HexDirection inverseDirection = direction;

            if (inverseDirection >= HexDirection.SW)
                inverseDirection -= 3;
            
            if (transition == HexCellTransition.Cliff || cell.TransitionTypes[(int) inverseDirection] != transition || cell.transitions[(int)inverseDirection] == null)
            {
                DestroyTransition(cell, inverseDirection);
                
                GameObject cliffInstance =
                    Instantiate(Configurations._configs.mapTransitions.GetRandomCellTransition(transition).prefab);
                float rotation = (int)direction * 60f;
                cliffInstance.transform.Rotate(0f, rotation, 0f);
                cliffInstance.transform.position = position;
                cliffInstance.transform.SetParent(cell.transform);
                cell.SetTransition(inverseDirection, transition, cliffInstance);
                return cliffInstance;
            }
            return null;
        }

        /// <summary>
        /// Places one terrace piece at the first corner of the E edge, turned E * 60 + 30 degrees.
        /// This happens when the cell's elevation equals neighborElevations[0] and is exactly one
        /// above neighborElevations[1].
        /// </summary>
        private void CreateStopGaps(HexCell cell, int[] neighborElevations)
        {
            if (cell.Elevation == neighborElevations[0] && cell.Elevation - neighborElevations[1] == 1)
            {
                HexDirection direction = HexDirection.E;
                Vector3 position = cell.Position + HexMetrics.GetFirstCorner(direction);
                
                GameObject transitionInstance = Instantiate(Configurations._configs.mapTransitions
                    .GetRandomCellTransition(HexCellTransition.Terrace).prefab);
                
                float rotation = (int) direction * 60 + 30;
                
                SetClifftextures(transitionInstance, cell.GetNeighbor(direction).CurrentBiome, cell.CurrentBiome);
                
                transitionInstance.transform.Rotate(0f, rotation, 0f);
                transitionInstance.transform.position = position;
                transitionInstance.transform.SetParent(cell.transform);
                
            }
        }

        /// <summary>
        /// Textures the renderer on the asset's first child with two biomes, A and B, by filling
        /// the shared property block and assigning it, which replaces any block set on that
        /// renderer before. A BatchEntityHelper on the asset root is given the same two biomes. A
        /// null asset, or a first child without a renderer, changes nothing.
        /// </summary>
        private void SetClifftextures(GameObject asset, HexCellBiome cellBiome, HexCellBiome neighborBiome)
        {
            if (asset != null)
            {
                Renderer rend = asset.transform.GetChild(0).GetComponent<Renderer>();
                if (rend != null)
                {
                    MapBiomes biomeConfigs = Configurations._configs.mapBiomes;

                    BiomeTextures biomeTextures = biomeConfigs.GetBiomeTexturesByType(cellBiome);
                    BiomeTextures neighborBiomeTextures = biomeConfigs.GetBiomeTexturesByType(neighborBiome);


                    biomeBlock.SetTexture("_Biome_A_Base_Map", biomeTextures.baseMap);
                    biomeBlock.SetTexture("_Biome_A_Mask_Map", biomeTextures.maskMap );
                    biomeBlock.SetTexture("_Biome_A_Normal_Map", biomeTextures.normalMap);
                    biomeBlock.SetTexture("_Biome_B_Base_Map", neighborBiomeTextures.baseMap);
                    biomeBlock.SetTexture("_Biome_B_Mask_Map", neighborBiomeTextures.maskMap);
                    biomeBlock.SetTexture("_Biome_B_Normal_Map", neighborBiomeTextures.normalMap);
                    
                    rend.SetPropertyBlock(biomeBlock);
                    
                    BatchEntityHelper batchEntityHelper = asset.GetComponent<BatchEntityHelper>();
                    if (batchEntityHelper != null)
                    {
                        batchEntityHelper.CellBiome = cellBiome;
                        batchEntityHelper.NeighborBiome = neighborBiome;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the feature. None clears the current feature, Forest and Mountain have
        /// their own spawners, and river source, water delta and kelp spawn nothing here. Any other
        /// feature is applied only to an unbuilt cell, as blocker or current feature by IsBlocker,
        /// and then gets a random eligible prefab for the cell's biome. The cell state changes even
        /// when no prefab is found.
        /// </summary>
        public void SpawnFeatureOrBlocker(HexCell cell, HexCellFeature feature, bool spawnTransitionProps, bool forceSpawnFallback = true)
        {
            if (feature == HexCellFeature.None)
                cell.SetCurrentFeature(feature);
            
            else if (feature == HexCellFeature.Forest)
                SpawnForest(cell, spawnTransitionProps);
            
            else if (feature == HexCellFeature.Mountain)
                SpawnMountain(cell, spawnTransitionProps);
                
            else if (feature != HexCellFeature.RiverSource &&
                     feature != HexCellFeature.WaterDelta &&
                     feature != HexCellFeature.Kelp &&
                     cell.IsUnbuilt)
            {
                if (feature.IsBlocker())
                    cell.SetBlocker(feature);
                else
                    cell.SetCurrentFeature(feature);
                
                var mapFeatures = Configurations._configs.mapFeatures
                    .GetFeatureVariantsForBiomeByType(feature, cell.CurrentBiome, forceSpawnFallback: forceSpawnFallback);
                var featurePrefab = mapFeatures.GetAllNotMetaUnlockableOrMetaUnlocked().GetRandomObjectFromList()?.Prefab;
                if (featurePrefab != null)
                {
                    SpawnFeature(cell, featurePrefab);
                }
            }
        }

        /// <summary>
        /// The mountain is applied without an IsUnbuilt check, and the blocker is set even with no
        /// prefab, since SpawnFeature then returns null and SetClifftextures ignores null. A ridge
        /// is tried only when spawnTransitionProps is set, the cell has no ridge and the normalized
        /// chance roll passes.
        /// </summary>
        private void SpawnMountain(HexCell cell, bool spawnTransitionProps = false)
        {
            var mountainVariant = Configurations._configs.mapFeatures
                .GetFeatureVariantsForBiomeByType(HexCellFeature.Mountain, cell.CurrentBiome, forceSpawnFallback: false)
                .GetAllNotMetaUnlockableOrMetaUnlocked().GetRandomObjectFromList();
            var mountainPrefab = mountainVariant?.Prefab;
            
            var obj = SpawnFeature(cell, mountainPrefab);
            
            cell.SetBlocker(HexCellFeature.Mountain);
            SetClifftextures(obj, cell.CurrentBiome, cell.CurrentBiome);

            if (spawnTransitionProps)
            {
                var mountainRidgeChance = Configurations._configs.mapTransitions
                    .GetMapTransition(HexCellTransition.MountainRidge).SpawnChance;
                
                if (!cell.HasMountainRidge &&
                    Helper.ChanceNormalizedToBool(mountainRidgeChance))
                {
                    // Candidates are neighbouring mountains minus those whose ridge already points
                    // at this cell, so this path never adds a second ridge between the same pair.
                    // One of the rest is picked at random.
                    var neighboringMountains = cell.GetNeighborsWithBlocker(HexCellFeature.Mountain);
                    neighboringMountains.RemoveAll(x =>
                    {
                        return (x.mountainRidgeDirection != null &&
                                x.GetNeighbor((HexDirection)x.mountainRidgeDirection) == cell);
                    });
                    
                    if (neighboringMountains.Count > 0)
                    {
                        var cellRidge = neighboringMountains[
                            Helper.RandomRange(0, neighboringMountains.Count)];
                        // The direction is set before SpawnMountainRidge, which therefore keeps
                        // it.
                        cell.SetMountainRidgeDirection(cell.GetDirection(cellRidge));

                        SpawnMountainRidge(cell, cellRidge);
                    }
                }
            }
        }

        /// <summary>
        /// Places the prefab at the cell's world position with a random HexMetrics rotation and
        /// records it as the cell's featureObject, replacing the previous reference. Underwater
        /// cells raise it by twice the gap between water level and elevation, minus 0.1. Water
        /// level 2 and elevation 0 add 3.9.
        /// </summary>
        private GameObject SpawnFeature(HexCell cell, GameObject featurePrefab)
        {
            if (featurePrefab != null)
            {
                Vector3 position = cell.WorldPosition;

                if (cell.IsUnderwater)
                {
                    position.y +=
                        (Math.Abs(cell.WaterLevel - cell.Elevation) * 2f) +
                        (-0.1f);
                }
                
                Quaternion rotation = Quaternion.Euler(0.0f, HexMetrics.RandomHexRotation(), 0.0f);

                var spawnedInstance = Instantiate(featurePrefab, position, rotation, cell.transform);
                cell.featureObject = spawnedInstance;
                return spawnedInstance;
            }

            return null;
        }

        /// <summary>
        /// Only unbuilt cells get a forest. The feature is set, a mixed-forest prefab for the biome
        /// is spawned if one exists, and a tree variant is picked for the props that SpawnProps
        /// places.
        /// </summary>
        private void SpawnForest(HexCell cell, bool spawnTransitionProps = false)
        {
            if (cell.IsUnbuilt)
            {
                cell.SetCurrentFeature(HexCellFeature.Forest);

                var mixedForestVariant = Configurations._configs.mapFeatures
                    .GetFeatureVariantsForBiomeByType(HexCellFeature.Forest, cell.CurrentBiome, HexCellFeatureVariant.MixedForest, forceSpawnFallback: false)
                    .GetAllNotMetaUnlockableOrMetaUnlocked().GetRandomObjectFromList();
                    var asset = mixedForestVariant?.Prefab;
                    
                SpawnFeature(cell, asset);

                HexCellFeatureVariant variant = HexCellFeatureVariant.Forest;
                
                float mixedForestChance = defaultMixedForestChance;
                float broadleafForestChance = defaultBroadleafForestChance;
                
                if (currentMapInfo != null && GameData.loadedData != null && GameData.loadedData.GetCurrentGameMode() != GameMode.Challenge)
                {
                    mixedForestChance = currentMapInfo.MapGenConfigs.mixedForestChance;
                    broadleafForestChance = currentMapInfo.MapGenConfigs.broadleafForestChance;
                }
                
                // Taking each roll as passing at its percentage, chances of 40 and 40 behave as
                // follows. The props stay the Broadleaf and Coniferous mix with probability 0.4 +
                // 0.6 * 0.6 * 0.6 = 0.616. They become Coniferous with 0.6 * 0.4 = 0.24 and
                // Broadleaf with 0.6 * 0.4 * 0.6 = 0.144.
                if (!Helper.ChancePercentageToBool(mixedForestChance))
                {

                    if (Helper.ChancePercentageToBool(broadleafForestChance))
                    {
                        variant = HexCellFeatureVariant.Broadleaf;
                    }

                    if (Helper.ChancePercentageToBool(mixedForestChance))
                    {
                        if (variant == HexCellFeatureVariant.Broadleaf && Helper.ChancePercentageToBool(50))
                        {
                            variant = HexCellFeatureVariant.Coniferous;     
                        }
                        else
                        {
                            variant = HexCellFeatureVariant.Coniferous;
                        }                        
                    }
                }

                // HexCellBiome.None makes SpawnProps place feature props for the chosen variant
                // instead of biome decorations.
                SpawnProps(cell, HexCellBiome.None, variant);
            }
        }
        
        /// <summary>
        /// Places biome decorations only on cells without a blocker; blocked cells get none.
        /// </summary>
        public void SpawnCellDecorations(HexCell cell, HexCellBiome biome)
        {
            if (cell.BlockerType == HexCellFeature.None)
                SpawnProp(cell, biome);
        }

        private void SpawnProp(HexCell cell, HexCellBiome biome)
        {
            SpawnProps(cell, biome, HexCellFeatureVariant.None);
        }

        private void SpawnProps(HexCell cell, HexCellBiome biome, HexCellFeatureVariant variant)
        {
            // Names of once-per-cell decoration variants already picked during this call. A name
            // is recorded when picked, before the density roll and the raycast, so a failed roll
            // still blocks it for the rest of the call.
            List<string> spawnedDecorationInstances = new List<string>();

            // The attempt count is taken once, because successful spawns remove positions and
            // reading Count each time would end the loop early. At most i positions are gone by
            // attempt i, so the list always has at least one left to draw from.
            int propCountDebug = cell.propSpawnPositions.Count;
            
            for (int i = 0; i < propCountDebug; i++)
            {
                // The draw is over the remaining positions, so after a failed attempt the same
                // position can be drawn again.
                int val = Helper.RandomRange(0, cell.propSpawnPositions.Count);
                Vector3 randomPropPosition = cell.propSpawnPositions[val];

                GameObject asset = null;
                float spawnChance = 0f;
                
                float minScale = 0f;
                float maxScale = 0f;
                
                var degree = Helper.RandomRange(0f, 360f);

                // A None biome selects feature props, for example trees of the chosen forest
                // variant. Any other biome selects that biome's decorations.
                if (biome == HexCellBiome.None)
                {
                    // A Forest variant draws from Broadleaf and Coniferous together, and any other
                    // variant, including None, asks for that exact variant. Either way the
                    // candidates are filtered by GetAllNotMetaUnlockableOrMetaUnlocked.
                    var mapFeature = Configurations._configs.mapFeatures.GetMapFeatureByType(cell.CurrentFeatureType);

                    MapFeatureVariant featureVariant;
                    if (variant == HexCellFeatureVariant.Forest)
                    {
                        var hexCellFeatureVariants = new List<HexCellFeatureVariant>
                        {
                            HexCellFeatureVariant.Broadleaf,
                            HexCellFeatureVariant.Coniferous
                        };
                        featureVariant = Configurations._configs.mapFeatures.GetFeatureVariantForBiome(mapFeature, cell.CurrentBiome, hexCellFeatureVariants)
                            .GetAllNotMetaUnlockableOrMetaUnlocked().GetRandomObjectFromList();
                    }
                    else
                        featureVariant = Configurations._configs.mapFeatures.GetFeatureVariantsForBiomeByType(mapFeature, cell.CurrentBiome, variant, false)
                            .GetAllNotMetaUnlockableOrMetaUnlocked().GetRandomObjectFromList();

                    
                    if (mapFeature != null && featureVariant != null)
                    {
                        spawnChance = mapFeature.SpawnDensitiy;
                        asset = featureVariant.Prefab;
                        minScale = featureVariant.MinObjectScale;
                        maxScale = featureVariant.MaxObjectScale;
                    }
                }
                else
                {
                    var mapDecoration = Configurations._configs.mapDecorations.GetDecorationByBiome(biome);
                    var mapDecorationVariant =
                        Configurations._configs.mapDecorations.GetRandomMapDecorationVariant(mapDecoration);
                    
                    if (mapDecoration != null && mapDecorationVariant != null)
                    {
                        var spawnDecoration = true;
                        if (mapDecorationVariant.spawnMaxOncePerCell)
                        {
                            if (!spawnedDecorationInstances.Contains(mapDecorationVariant.name))
                            {
                                spawnedDecorationInstances.Add(mapDecorationVariant.name);
                            }
                            else
                            {
                                spawnDecoration = false;
                            }
                        }
                        
                        if (spawnDecoration)
                        {
                            spawnChance = mapDecoration.SpawnDensitiy;
                            asset = mapDecorationVariant.prefab;
                            minScale = mapDecorationVariant.minObjectScale;
                            maxScale = mapDecorationVariant.maxObjectScale;
                        }
                    }
                }

                // A ray is cast only when there is an asset and the density roll passes. It goes
                // straight down from 100 units above the spot. No layer mask is passed, so the
                // first collider hit decides: excluded layers, water and building-tagged objects
                // reject the spot. An empty water layer name or building tag turns that check off.
                if (asset != null && 
                    Helper.ChanceNormalizedToBool(spawnChance))
                {
                    if (Physics.Raycast(
                        cell.Position + randomPropPosition + new Vector3(0, 100, 0), 
                        -Vector3.up,
                        out var hitInfo))
                    {
                        var raycastObj = hitInfo.collider.gameObject;

                        if (raycastObj.layer != LayerMask.NameToLayer(LayerSettings.noPropSpawningLayerName) &&
                            raycastObj.layer != LayerMask.NameToLayer(LayerSettings.raycastHelperLayerName) && 
                            (string.IsNullOrEmpty(LayerSettings.waterLayerName) || raycastObj.layer != LayerMask.NameToLayer(LayerSettings.waterLayerName)) &&
                            (string.IsNullOrEmpty(LayerSettings.buildingTag) || !raycastObj.CompareTag(LayerSettings.buildingTag)))
                        {
                            // The prop gets a uniform random scale between the variant's bounds
                            // and a random yaw, is placed at the hit point and is parented to the
                            // cell. A Placeable on the prop is told its cell. The used position is
                            // removed, so no second prop lands there.
                            GameObject propInstance = Instantiate(asset);
                            float randomScale = Helper.RandomRange(minScale, maxScale);
                            propInstance.transform.localScale = new Vector3(randomScale, randomScale, randomScale);
                            
                            propInstance.transform.Rotate(0, degree, 0);
                            propInstance.transform.position = hitInfo.point;
                            propInstance.transform.parent = cell.transform;
                            
                            Placeable placeable = propInstance.GetComponent<Placeable>();
                            if (placeable != null)
                            {
                                placeable.hexCell = cell;
                            }
                            
                            cell.AddProp(propInstance);

                            cell.propSpawnPositions.RemoveAt(val);
                        }
                    }
                }
            }

            // Listeners are notified once per call, even when nothing was spawned.
            cell.onChangeProps?.Invoke(cell);
        }
        
        /// <summary>
        /// Props go first because RemoveProps also destroys a forest's feature object. The current
        /// feature goes next, then the blocker together with any mountain ridges.
        /// </summary>
        public void RemovePropsAndFeatures(HexCell cell)
        {
            RemoveProps(cell);
            
            RemoveFeatures(cell);
            
            RemoveBlockerFeatures(cell);
        }
        
        /// <summary>
        /// Does nothing when the cell has no current feature. Otherwise it destroys the feature
        /// object, if there is one, and clears the feature.
        /// </summary>
        public void RemoveFeatures(HexCell cell)
        {
            if (cell.CurrentFeatureType != HexCellFeature.None)
            {
                if (cell.featureObject != null)
                {
                    Destroy(cell.featureObject);
                    cell.featureObject = null;
                }
                cell.SetCurrentFeature(HexCellFeature.None);
            }
        }
        
        /// <summary>
        /// Water delta and kelp blockers are kept, matching the count methods that treat them as
        /// buildable water. For a removed mountain, the cell's own ridge and every neighbour ridge
        /// pointing into it are removed too, but only when the cell still had a feature object. The
        /// blocker itself is cleared either way.
        /// </summary>
        public void RemoveBlockerFeatures(HexCell cell)
        {
            if (cell.BlockerType != HexCellFeature.None &&
                cell.BlockerType != HexCellFeature.WaterDelta &&
                cell.BlockerType != HexCellFeature.Kelp)
            {
                if (cell.featureObject != null)
                {
                    Destroy(cell.featureObject);
                    cell.featureObject = null;
                    
                    if (cell.BlockerType == HexCellFeature.Mountain)
                    {
                        if (cell.HasMountainRidge)
                        {
                            Destroy(cell.mountainRidgeObject);
                            cell.mountainRidgeObject = null;
                            cell.SetMountainRidgeDirection(null);
                        }
                            
                        // Ridges on neighbours that point into the removed mountain are removed
                        // too. Null neighbours at the map edge are skipped.
                        foreach (var n in cell.neighbors)
                        {
                            if (n != null && n.HasMountainRidge && (n.mountainRidgeDirection ==
                                                    n.GetDirection(cell)))
                            {
                                Destroy(n.mountainRidgeObject);
                                n.mountainRidgeObject = null;
                                n.SetMountainRidgeDirection(null);                       
                            }
                        }
                    }
                }
                cell.SetBlocker(HexCellFeature.None);
            }
        }


        /// <summary>
        /// Destroys every prop and empties the list. For a forest cell it also destroys the feature
        /// object and notifies listeners, but the feature type stays Forest. InitPropSpawnPositions
        /// then runs, so SpawnProps has positions to draw from again.
        /// </summary>
        public void RemoveProps(HexCell cell)
        {
            foreach (var obj in cell.props)
            {
                Destroy(obj);
            }
            
            cell.props.Clear();

            if (cell.CurrentFeatureType == HexCellFeature.Forest)
            {
                Destroy(cell.featureObject);
                cell.featureObject = null;
                
                cell.onChangeProps?.Invoke(cell);
            }
            cell.InitPropSpawnPositions();
        }

        /// <summary>
        /// Rebuilds the river decal and the river-related blocker of one cell, destroying any old
        /// decal first so repeated calls replace it. A cell with both river directions gets a
        /// straight, curved or delta piece, chosen by outgoing minus incoming direction. A cell
        /// with only one direction gets a start or end piece turned toward it.
        /// </summary>
        private void UpdateRiverAsset(HexCell cell)
        {
            if (cell.riverDecal != null)
            {
                Destroy(cell.riverDecal.gameObject);
                cell.riverDecal = null;
            }

            if (cell.HasRiver)
            {
                HexCellFeatureVariant variant;
                HexDirection direction;

                GameObject riverFeature;
                
                if (cell.HasIncomingRiver && cell.HasOutgoingRiver)
                {
                    // Differences 6 apart mean the same turn, so each case pairs them. Incoming 0
                    // and outgoing 3 give 3, a straight piece. Incoming 4 and outgoing 0 give -4,
                    // a CurveW turned by the incoming direction. Incoming 1 and outgoing 5 give 4,
                    // a CurveW turned by the outgoing direction.
                    int riverDirectionDifference = (int)cell.OutgoingRiver - (int)cell.IncomingRiver;

                    variant = HexCellFeatureVariant.StraightNormal;
                    direction = cell.IncomingRiver;
                    
                    HexCell neighbor = cell.GetNeighbor(cell.OutgoingRiver);
                    
                    // A delta is chosen when the next cell ends the river and belongs to a water
                    // cluster of at least minWaterClusterSizeForDelta cells.
                    if (!neighbor.HasOutgoingRiver && neighbor.waterCluster.Count >= minWaterClusterSizeForDelta)
                    {
                        switch (riverDirectionDifference)
                        {
                            case -5:
                            case 1:
                                variant = HexCellFeatureVariant.DeltaSx;
                                break;
                            case -4:
                            case 2:
                                variant = HexCellFeatureVariant.DeltaWSx;
                                break;
                            case -3:
                            case 3:
                                variant = HexCellFeatureVariant.DeltaWDx;
                                break;
                            case -2:
                            case 4:
                                variant = HexCellFeatureVariant.DeltaEDx;
                                break;
                            case -1:
                            case 5:
                                variant = HexCellFeatureVariant.DeltaESx;
                                break;
                        } 
                    }
                    else
                    {
                        switch (riverDirectionDifference)
                        {
                            case -3:
                            case 3:
                                variant = HexCellFeatureVariant.StraightNormal;
                                break;
                            case -4:
                            case 2:
                                variant = HexCellFeatureVariant.CurveW;
                                break;
                            case -2:
                            case 4:
                                variant = HexCellFeatureVariant.CurveW;
                                direction = cell.OutgoingRiver;
                                break;
                            case -5:
                            case 1:
                                variant = HexCellFeatureVariant.CurveS;
                                break;
                            case -1:
                            case 5:
                                variant = HexCellFeatureVariant.CurveS;
                                direction = cell.OutgoingRiver;
                                break;
                        }                         
                    }

                }
                else
                {
                    variant = cell.HasOutgoingRiver ? HexCellFeatureVariant.RiverStartNormal : HexCellFeatureVariant.RiverEndNormal;
                    direction = cell.HasOutgoingRiver ? cell.OutgoingRiver : cell.IncomingRiver;
                }

                var riverPrefab = Configurations._configs.mapFeatures
                    .GetFeatureVariantsForBiomeByType(HexCellFeature.RiverSource, cell.CurrentBiome, variant)
                    .GetAllNotMetaUnlockableOrMetaUnlocked().GetRandomObjectFromList().Prefab;
                
                riverFeature = Instantiate(riverPrefab);

                riverFeature.transform.position = cell.Position;
                riverFeature.transform.SetParent(cell.transform);
                // Turned by the chosen direction times the Rotation._60 degree value.
                riverFeature.transform.Rotate(0, 
                    (int)direction * GameHelper.GetDegreeFromRotation(Rotation._60), 
                    0);
                
                cell.riverDecal = riverFeature;
            }

            // River cells get the RiverSource blocker, cells without a river lose a leftover
            // RiverSource, and any other blocker is kept. Oasis cells instead keep whatever
            // blocker they already have, or get Kelp when they have none.
            HexCellFeature cellFeature = cell.HasRiver ? HexCellFeature.RiverSource :
                (cell.BlockerType == HexCellFeature.RiverSource ? HexCellFeature.None : cell.BlockerType);

            if (cell.CurrentBiome == HexCellBiome.Oasis)
            {
                cellFeature = cell.BlockerType != HexCellFeature.None ? cell.BlockerType : HexCellFeature.Kelp;
            }
            
            cell.SetBlocker(cellFeature);
        }

        /// <summary>
        /// Counts non-ghost cells and sorts them by blocker. Kelp or water delta count as buildable
        /// water, any other blocker as blocked, and no blocker as buildable land; free means no
        /// building. Example: 10 land cells with 3 built, 2 kelp with 1 built and 4 mountains
        /// return 16, with buildable 12, free 8 and blocked 4.
        /// </summary>
        public int GetCellCount(out int buildableCells, out int landBuildableCells, out int waterBuildableCells, 
            out int freeCells, out int waterFreeCells, out int landFreeCells,
            out int blockedCells, out int featuredCells, out int currentlyFeaturedCells)
        {
            int validCellCount = 0;
            buildableCells = 0;
            landBuildableCells = 0;
            waterBuildableCells = 0;
            freeCells = 0;
            waterFreeCells = 0;
            landFreeCells = 0;
            blockedCells = 0;
            featuredCells = 0;
            currentlyFeaturedCells = 0;
            
            for (int i = 0; i < cells.Length; i++)
            {
                if (!cells[i].IsGhostCell)
                {
                    validCellCount++;
                    
                    if (cells[i].FeatureType != HexCellFeature.None)
                    {
                        featuredCells++;
                        
                        if (cells[i].CurrentFeatureType != HexCellFeature.None)
                            currentlyFeaturedCells++;
                    }
                    if (cells[i].BlockerType != HexCellFeature.None)
                    {
                        if (cells[i].BlockerType == HexCellFeature.Kelp || cells[i].BlockerType == HexCellFeature.WaterDelta)
                        {
                            waterBuildableCells++;
                            if (!cells[i].HasBuilding)
                            {
                                waterFreeCells++;
                            }
                        }
                        else
                        {
                            blockedCells++;
                        }
                    }
                    else
                    {
                        landBuildableCells++;
                        buildableCells++;
                        if (!cells[i].HasBuilding)
                        {
                            landFreeCells++;
                        }
                    }

                    // Recomputed from the parts on every counted cell, so the totals always equal
                    // land plus water.
                    buildableCells = landBuildableCells + waterBuildableCells;
                    freeCells = landFreeCells + waterFreeCells;
                }
            }

            return validCellCount;
        }

        /// <summary>
        /// Uses the same classification as GetCellCount and stops at the first free land or water
        /// cell. Returns false when there is none.
        /// </summary>
        public bool HasAnyFreeBuildableCell()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (!cells[i].IsGhostCell)
                {
                    if (cells[i].BlockerType != HexCellFeature.None)
                    {
                        if ((cells[i].BlockerType == HexCellFeature.Kelp || cells[i].BlockerType == HexCellFeature.WaterDelta) &&
                            !cells[i].HasBuilding)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (!cells[i].HasBuilding)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Free land only: a non-ghost cell with no blocker and no building.
        /// </summary>
        public bool HasAnyFreeBuildableLandCell()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (!cells[i].IsGhostCell && 
                    cells[i].BlockerType == HexCellFeature.None && 
                    !cells[i].HasBuilding)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Free water only: a non-ghost cell with a kelp or water delta blocker and no building.
        /// </summary>
        public bool HasAnyFreeBuildableWaterCell()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (!cells[i].IsGhostCell)
                {
                    if (cells[i].BlockerType == HexCellFeature.Kelp ||
                        cells[i].BlockerType == HexCellFeature.WaterDelta)
                    {
                        if (!cells[i].HasBuilding)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True for any cell with a building type, with no ghost or blocker filter.
        /// </summary>
        public bool HasAnyDemolishableBuilding()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].BuildingType != BuildingType.None)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// True for a building on a non-ghost cell with no blocker.
        /// </summary>
        public bool HasDemolishableLandBuildings()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (!cells[i].IsGhostCell && cells[i].BlockerType == HexCellFeature.None && cells[i].BuildingType != BuildingType.None)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// True for a building on a non-ghost kelp or water delta cell.
        /// </summary>
        public bool HasDemolishableWaterBuildings()
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (!cells[i].IsGhostCell)
                {
                    if (cells[i].BlockerType == HexCellFeature.Kelp || cells[i].BlockerType == HexCellFeature.WaterDelta)
                    {
                        if (cells[i].BuildingType != BuildingType.None)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Forwards visibility to every chunk, so the chunks must already exist.
        /// </summary>
        public void ShowUI(bool visible = true)
        {
            for (int i = 0; i < chunks.Length; i++)
            {
                chunks[i].ShowUI(visible);
            }
        }

        /// <summary>
        /// With forceRepaint, the three slots this cell owns are destroyed first, so everything is
        /// rebuilt with fresh textures. Without it, SpawnTransition keeps any existing non-cliff
        /// piece of the same type and only fills empty or changed slots.
        /// </summary>
        public void RepaintOwnTransitions(HexCell cell, bool forceRepaint = true)
        {
            if (cell != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    HexDirection direction = (HexDirection) i;

                    if (forceRepaint)
                    {
                        DestroyTransition(cell, direction);
                    }
                }

                GenerateTransitions(cell);
            }
        }

        /// <summary>
        /// Rebuilds every edge of the cell. First come its own three slots, then, for each
        /// neighbour in direction 3 onward, that neighbour's own slots, which include the shared
        /// edge at the opposite direction. The callback runs synchronously at the end.
        /// </summary>
        public void RepaintAllTransitions(HexCell cell, bool forceRepaint = true, Action callback = null)
        {
            RepaintOwnTransitions(cell, forceRepaint);
            
            for (int i = 3; i < cell.transitions.Length; i++)
            {
                HexDirection direction = (HexDirection) i;
                HexDirection opposite = direction.Opposite();

                HexCell neighbor = cell.GetNeighbor(direction);

                if (neighbor != null)
                {
                    RepaintOwnTransitions(neighbor, forceRepaint);
                    if (forceRepaint)
                    {
                        DestroyTransition(neighbor, opposite);
                    }
                    GenerateTransition(neighbor, opposite);
                }
            }

            if (callback != null)
            {
                callback();
            }
        }
        
        /// <summary>
        /// A slot is touched only when it holds an object; then its type becomes Empty and the
        /// object is destroyed. A slot with a type but no object keeps its type.
        /// </summary>
        private void DestroyTransition(HexCell cell, HexDirection direction)
        {
            int directionIndex = (int) direction;
            if (cell.transitions[directionIndex] != null)
            {
                cell.TransitionTypes[directionIndex] = HexCellTransition.Empty;
                if (cell.transitions[directionIndex] != null)
                {
                    Destroy(cell.transitions[directionIndex].gameObject);
                    cell.transitions[directionIndex] = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the river decal and blocker of the cell and of its existing neighbours, since
        /// a river change alters pieces on both ends of an edge. Underwater cells are refreshed as
        /// well.
        /// </summary>
        public void RepaintRivers(HexCell cell)
        {
            UpdateRiverAsset(cell);
            if (cell.IsUnderwater)
            {
                cell.Refresh();
            }
            foreach (var c in cell.neighbors)
            {
                if (c != null)
                {
                    UpdateRiverAsset(c);
                    if (c.IsUnderwater)
                    {
                        c.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Neighbours are repainted too, because a border piece can be parented to a ghost cell
        /// while its transition type is written on the neighbouring land cell.
        /// </summary>
        public void RepaintAllBorderCliffs(HexCell cell)
        {
            RepaintBorderCliffs(cell);
            
            foreach (var c in cell.neighbors)
            {
                RepaintBorderCliffs(c);
            }
        }
        
        /// <summary>
        /// Destroys the cell's border cliffs and resets its transition types whose enum value is
        /// 800 or more to Empty, keeping the others. For a ghost cell it then tries a border cliff
        /// again in each direction.
        /// </summary>
        public void RepaintBorderCliffs(HexCell cell)
        {
            if (cell != null)
            {
                foreach (var obj in cell.borderCliffs)
                {
                    Destroy(obj);
                }

                cell.borderCliffs.Clear();
                    
                for (int i = 0; i < cell.transitions.Length; i++)
                {
                    cell.TransitionTypes[i] = (int) cell.TransitionTypes[i] >= 800
                        ? HexCellTransition.Empty
                        : cell.TransitionTypes[i];
                    
                    if (cell.IsGhostCell)
                        GenerateBorderCliff(cell, (HexDirection) i);
                }
            }
        }
    }
}
