/*
 * Builds a square hex grid from a heightmap texture, then decorates it with water, land biomes,
 * mountains, forests and random features. CreateMap applies per-map config overrides and picks a
 * matching custom heightmap or generates a quantized Perlin one. It then builds a mask texture and
 * hands off to CreateCells, which instantiates one cell per pixel and links each cell to
 * neighbours already created. The decorating passes read state that earlier passes wrote:
 * SetWaterBiomes must precede SetLandBiomes because shore detection reads the Ocean blockers it
 * sets, and the random feature pass skips cells that forests already claimed. The heightMap field
 * is shared across these calls and cleared by DestroyMap.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Map
{
    /// <summary>
    /// Grid size in cells is chunkCount * 4 along both axes, with one heightmap pixel per cell, so
    /// every texture used here must be that size.
    /// </summary>
    public class HeightmapMapGeneration : MapGeneration
    {
        [Header("Forests")]
        [SerializeField]
        private int forestClustersMaxCount = 10;
        [SerializeField]
        private int forestClusterRange = 4; //number of cells
        [SerializeField]
        private float forestClusterChanceDecreasePerRange = 0.1f;

        [Header("Heightmap Gen Values - Can be overidden in Maps")]
        [SerializeField]
        private float noiseMapScale = 6f; //6
        [SerializeField]
        private float heightMapScale = 1f; //1f
        [SerializeField]
        private float elevationScale = 5f; //5f
        [SerializeField]
        private int minSeaTilesForCoast = 2;
        [Header("Height Map Generation")]
        [Space(20f)]
        public Texture2D heightMap;
        /// <summary>
        /// Holds the landscape-curve values from the latest CalculateNoise call; it is not written
        /// when a heightmap was already present.
        /// </summary>
        public Texture2D landscapeMap;
        [SerializeField]
        private int heightMapElevationOffset;

        public override void InitializeMap(MapData mapData, int hashedSeed)
        {
            // Taken from the map data first; CreateMap can still replace it later.
            heightMapElevationOffset = mapData.elevationOffset;
            base.InitializeMap(mapData, hashedSeed);
        }
        /// <summary>
        /// Returns the cells in row-major order, at index z * size + x, after passing the same
        /// array to onMapCreated.
        /// </summary>
        public override HexCell[] CreateMap(HexCell cellPrefab, System.Action<int, int, int,HexCell> onCellCreated, System.Action<HexCell[]> onMapCreated)
        {
            int width = chunkInfo.chunkCount;
            // width holds the chunk count, and both texture dimensions are four times it: 8 chunks
            // give a 32 by 32 grid of 1024 cells.
            int heightmapWidth = width * 4; 
            int height = width * 4;

            if (mapInfo != null)
            {
                // River and lake limits are copied whenever map info exists, whatever the
                // useDefaults flag below says.
                riverCount = mapInfo.MapGenConfigs.maxNumberOfRivers;
                minRiverLength = mapInfo.MapGenConfigs.minRiverLength;
                maxRiverLength = mapInfo.MapGenConfigs.maxRiverLength;
                maxRiverNeighborBlocker = mapInfo.MapGenConfigs.maxRiverNeighborBlocker;
                maxLakeSize = mapInfo.MapGenConfigs.maxLakeSize;

                if (!mapInfo.HeightMapGenConfigs.useDefaults)
                {
                    forestClustersMaxCount = mapInfo.HeightMapGenConfigs.forestClustersMaxCount;
                    forestClusterRange = mapInfo.HeightMapGenConfigs.forestClusterRange;
                    forestClusterChanceDecreasePerRange = mapInfo.HeightMapGenConfigs.forestClusterChanceDecreasePerRange;
                    noiseMapScale = mapInfo.HeightMapGenConfigs.noiseMapScale;
                    heightMapScale = mapInfo.HeightMapGenConfigs.heightMapScale;
                    elevationScale = mapInfo.HeightMapGenConfigs.elevationScale;
                    heightMapElevationOffset = mapInfo.HeightMapGenConfigs.heightMapElevationOffset;
                    minSeaTilesForCoast = mapInfo.HeightMapGenConfigs.minSeaTilesForCoast;

                    if(mapInfo.HeightMapGenConfigs.customHeightMaps != null && mapInfo.HeightMapGenConfigs.customHeightMaps.Length > 0)
                    {
                        // Only one random custom heightmap is tried. If it is null or its size
                        // differs from the grid, it is ignored and the existing or generated
                        // heightmap is used instead.
                        int i = Helper.RandomRange(0, mapInfo.HeightMapGenConfigs.customHeightMaps.Length);
                        if (mapInfo.HeightMapGenConfigs.customHeightMaps[i] != null && mapInfo.HeightMapGenConfigs.customHeightMaps[i].width == heightmapWidth && mapInfo.HeightMapGenConfigs.customHeightMaps[i].height == height)
                        {
                            heightMap = mapInfo.HeightMapGenConfigs.customHeightMaps[i];
                        }
                    }
                }
            }

            //Heightmap
            if (heightMap == null)
            {
                Debug.Log("Generate without Hightmap...");
                heightMap = new Texture2D(heightmapWidth, height);
                heightMap.filterMode = FilterMode.Point; //Needed for pixel to worldpos conversion 
                heightMap.wrapMode = TextureWrapMode.Clamp; //Needed for pixel to worldpos conversion 
                heightMap.name = "Perlin Noise Heightmap";
                // The noise comes back quantized to 0.2 steps, so elevations fall into a few
                // discrete levels.
                heightMap.SetPixels(CalculateNoise(heightmapWidth, height, hashedSeed, noiseMapScale, heightMapScale, mapData.landscape, mapData.normalizedCurveOffset));
                heightMap.Apply();
            }

            if (islandMaskMap == null)
            {
                // Built only when none exists; CreateCellData turns every pixel whose mask red
                // value is below 1 into a ghost cell.
                islandMaskMap = new Texture2D(heightmapWidth, height);
                islandMaskMap.filterMode = FilterMode.Point; //Needed for pixel to worldpos conversion 
                islandMaskMap.wrapMode = TextureWrapMode.Clamp; //Needed for pixel to worldpos conversion 
                islandMaskMap.name = "Map Mask";
                islandMaskMap = CreateMaskMap(heightmapWidth, height, hashedSeed, mapShapeConfig, mapData.normalizedCurveOffset);
                islandMaskMap.Apply();
            }

            
            
            // Both textures must be in place first, because CreateCellData samples them for every
            // cell.
            HexCell[] cells = CreateCells(cellPrefab, width, onCellCreated);

            if (onMapCreated != null)
                onMapCreated(cells);

            return cells;

        }

        public override void DestroyMap()
        {
            base.DestroyMap();
            // Clearing the texture makes the next CreateMap pick or generate a heightmap instead
            // of reusing this one.
            heightMap = null;
        }

        

        #region Map-Content Generation

        /// <summary>
        /// Cells are linked only to cells created before them (west and the two southern
        /// directions), because later cells do not exist yet. The callback runs before the cell is
        /// stored in the array.
        /// </summary>
        public HexCell[] CreateCells(HexCell cellPrefab, int chunkCount, Action<int, int, int,HexCell> onCellCreated)
        {
            int heightMapWidth = chunkCount * 4;
            int heightMapHeight = chunkCount * 4;
            HexCell[] createdCells = new HexCell[heightMapWidth * heightMapHeight];
            int i = 0;
            for (int z = 0; z < heightMapHeight; z++)
            {
                for (int x = 0; x < heightMapWidth; x++)
                {
                    /* Coordinate conversion from pixel on heightmap to our offset coordinates.
                     * We have to 'normalize' this values also, which means we need to take
                     * direct neighbors into account.
                     */

                    HexCellData cellData = CreateCellData(chunkCount, heightMap, x, z, heightMapElevationOffset);
                    HexCell cell = CreateCell(cellPrefab, cellData, x, z);

                    /* Equal rows:
                     * i-1 (currentcell-1 on x)
                     * i-width (currentcell-5 on x)
                     * i-width-1 (currentcell-6 on x)
                     */
                    /* Uneven rows:
                     * i-1 (currentcell-1 on x)
                     * i-width (currentcell-5 on x)
                     * i-width+1 (currentcell-6 on x)
                     */
                    if (x > 0) 
                    {
                        //Important part. RIP half of my weekend.
                        cell.SetNeighbor(HexDirection.W, createdCells[i - 1]);
                    }
                    // With a 32-wide grid, cell x=5, z=2 (i=69) links SE to 37 and SW to 36, and
                    // cell x=5, z=3 (i=101) links SW to 69 and SE to 70. Odd rows sit half a cell
                    // further east, hence the shifted indices.
                    if (z > 0) //if we are in the second row or further up
                    {
                        if ((z & 1) == 0) //if we are on an even row
                        {
                            cell.SetNeighbor(HexDirection.SE, createdCells[i - heightMapWidth]);
                            // At x=0 on an even row, i - width - 1 would land on the last cell of
                            // the row two below.
                            if (x > 0) //all cells but the first one on the row
                            {
                                cell.SetNeighbor(HexDirection.SW, createdCells[i - heightMapWidth - 1]);
                            }
                        }
                        else //we are on an uneven row
                        {
                            cell.SetNeighbor(HexDirection.SW, createdCells[i - heightMapWidth]);
                            // On the last cell of an odd row, i - width + 1 would land on the
                            // first cell of the current row.
                            if (x < heightMapWidth - 1) //all cells but the last one on the row
                            {
                                cell.SetNeighbor(HexDirection.SE, createdCells[i - heightMapWidth + 1]);
                            }
                        }
                    }

                    #region collider setup for procedural generator - REMOVE when LOD collider setup works
                    // Receives the chunk count and the pixel coordinates of the cell.
                    if (onCellCreated != null)
                        onCellCreated(chunkCount, x, z, cell);
                    #endregion
                    createdCells[i] = cell;
                    i++;
                }
            }

            return createdCells;
        }
        /// <summary>
        /// Decides ghost status from the mask and the grid border, then reads elevation from the
        /// heightmap for non-ghost cells.
        /// </summary>
        private HexCellData CreateCellData(int chunkCount, Texture2D heightMap, int x, int z, int elevationOffset = 0)
        {
            HexCoordinates coords = HexCoordinates.FromOffsetCoordinates(x, z);
            // vcoord is the second axis used for the border test and as the heightmap column;
            // cells stay non-ghost only when both it and coords.Z lie in 1..size-2, which is 1..30
            // for a 32 grid.
            int vcoord = (coords.X - coords.Y) / 2;
            int elevation = 1;
            HexCellBiome biome = HexCellBiome.Ocean;
            HexCellBiome currentBiome = HexCellBiome.Ocean;
            bool isGhostCell = false;

            //Edge cells should not have a elevation value
            if(islandMaskMap.GetPixel(x, z).r < 1f
                || coords.Z >= (chunkCount * 4) - 1
                || vcoord >= (chunkCount * 4) - 1
                || coords.Z < 1
                || vcoord < 1)
            {
                // Ghost cells keep elevation 1 and Ocean as their base biome; only their current
                // biome becomes Ghost.
                isGhostCell = true;
                currentBiome = HexCellBiome.Ghost;
            }

            // Shapes whose integer value is 1000 or above leave every cell at elevation 1.
            if ((int)mapShapeConfig.mapShape < 1000  && isGhostCell == false)
            {
                int cellgridheight = coords.Z;
                int cellgridwidth = (coords.X - coords.Y) / 2;
                // The heightmap column is vcoord and the row is coords.Z. Example: red 0.4,
                // elevationScale 5 and offset 1 give 2 + 1 = 3.
                elevation = (int)(GetElevationAtHeightmapCoordiantes(cellgridheight, cellgridwidth, heightMap) * elevationScale) + elevationOffset;
            }

            return new HexCellData()
            {
                coordinates = coords,
                elevation = elevation,
                isGhostCell = isGhostCell,
                biome = biome,
                currentBiome = currentBiome
            };
        }
        private HexCell CreateCell(HexCell cellPrefab, HexCellData cellData, int x, int z)
        {
            Vector3 position;
            // The integer division z / 2 shifts odd rows by half a step: x=2, z=3 gives 2 + 1.5 -
            // 1 = 2.5 steps, about 43.3 units, and z=3 gives 45 units deep.
            position.x = (x + z * 0.5f - z / 2) * 17.320507f;
            position.y = 0f;
            position.z = z * 15f;

            // Parented under this component's transform.
            HexCell cell = Instantiate<HexCell>(cellPrefab, transform);

            /* IMPORTANT: the neighbors are set externally in the calling method CreateCells.
             * 
             * Example: cell.SetNeighbor(HexDirection.W, createdCells[i - 1]); 
             * GOES TO: HexCell:SetNeighbor(HexDirection direction, HexCell cell)
             */
            cell.Intitialize(cellData, position);
            // Called after Intitialize, so the cell already has its data and position.
            cell.InitPropSpawnPositions();

            return cell;
        }
        /// <summary>
        /// Recursive function to get a list of connected water cells (e.g. a lake cluster)
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="checkedCells"></param>
        /// <param name="waterCluster"></param>
        /// <returns></returns>
        private HashSet<HexCell> GetWaterCluster(HexCell cell, List<HexCell> checkedCells, HashSet<HexCell> waterCluster)
        {
            // Depth-first flood fill. The waterCluster set passed in goes unchanged to each
            // recursive call, so every water cell reached from the start is added to it.
            // checkedCells prevents revisits, and a revisit returns the shared set.
            if (checkedCells.Contains(cell) == false)
            {
                checkedCells.Add(cell);
                waterCluster.Add(cell);
                foreach (HexCell neighborCell in cell.neighbors)
                {
                    if (neighborCell != null)
                    {
                        // Underwater cells and cells whose current biome is Lake both join the
                        // cluster.
                        if (neighborCell.IsUnderwater || neighborCell.CurrentBiome == HexCellBiome.Lake)
                        {
                            // The result is merged into this cell's own set; for the starting
                            // cell, that is the same set SetWaterBiomes passed in.
                            cell.waterCluster.UnionWith(GetWaterCluster(neighborCell, checkedCells, waterCluster));
                        }
                    }
                }

                return cell.waterCluster;
            }
            else
            {
                return waterCluster;
            }
        }
        #endregion

        #region Map-Content-Setup
        public override HexCell[] SetBiomes(HexCell[] cells)
        {
            cells = SetWaterBiomes(cells);
            cells = SetLandBiomes(cells);

            return cells;
        }
        private HexCell[] SetWaterBiomes(HexCell[] cells)
        {
            // Each entry is one connected body of water, found by flood fill from its first cell
            // in array order.
            List<HashSet<HexCell>> waterClusters = new List<HashSet<HexCell>>();
            for (int i = 0; i < cells.Length; i++)
            {
                HexCell cell = cells[i];
                if (cell != null)
                {
                    if (cell.IsUnderwater || cell.CurrentBiome == HexCellBiome.Lake)
                    {
                        bool addWaterCluster = true;
                        // A cell already reached by an earlier flood fill adopts that cluster, so
                        // each body of water is filled only once.
                        foreach (HashSet<HexCell> waterCluster in waterClusters)
                        {
                            if (waterCluster.Contains(cell))
                            {
                                cell.waterCluster = waterCluster;
                                addWaterCluster = false;
                                break;
                            }
                        }
                        if (addWaterCluster)
                        {
                            // The cell's existing waterCluster set becomes the shared accumulator
                            // for the fill.
                            cell.waterCluster = GetWaterCluster(cell, new List<HexCell>(), cell.waterCluster);
                            waterClusters.Add(cell.waterCluster);
                        }
                    }
                }
            }

            foreach (var waterCluster in waterClusters)
            {
                foreach (var cell in waterCluster)
                {
                    // Size decides the blocker: with maxLakeSize 6, a 4-cell body becomes Lake and
                    // a 40-cell body becomes Ocean.
                    cell.SetBlocker(cell.waterCluster.Count <= maxLakeSize ? HexCellFeature.Lake : HexCellFeature.Ocean);

                    foreach (var neighborCell in cell.neighbors)
                    {
                        // Underwater ghost neighbours take the same blocker, so the water carries
                        // on into the border cells.
                        if (neighborCell != null && neighborCell.IsGhostCell && neighborCell.IsUnderwater)
                        {
                            neighborCell.SetBlocker(cell.waterCluster.Count <= maxLakeSize ? HexCellFeature.Lake : HexCellFeature.Ocean);
                        }
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Rules apply in order, and each later rule overrides earlier ones: underwater gives Lake,
        /// otherwise Plains; level-1 Plains beside enough ocean gives Shore; elevation 4 or more
        /// gives Rocky, even for underwater cells.
        /// </summary>
        private HexCell[] SetLandBiomes(HexCell[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                HexCell cell = cells[i];
                var biome = cell.OriginalBiome;

                // Border cells keep their original biome unchanged.
                if (biome != HexCellBiome.Border) //if we have a border cell, we do not need a biome setup
                {
                    if (cell.IsUnderwater)
                    {
                        biome = HexCellBiome.Lake;
                    }
                    else
                    {
                        biome = HexCellBiome.Plains;
                    }

                    if (biome == HexCellBiome.Plains && cell.Elevation == 1)
                    {
                        int amountOfSeaInNeighborhood = 0;
                        foreach (var neighborCell in cell.neighbors)
                        {
                            if (neighborCell != null && neighborCell.IsUnderwater && neighborCell.BlockerType == HexCellFeature.Ocean)
                            {
                                amountOfSeaInNeighborhood++;
                            }
                        }

                        // With minSeaTilesForCoast 2, a level-1 cell touching three ocean cells
                        // becomes Shore, while one touching only lake cells stays Plains.
                        if (amountOfSeaInNeighborhood >= minSeaTilesForCoast)
                        {
                            biome = HexCellBiome.Shore;
                        }
                    }

                    if (cell.Elevation >= 4)
                    {
                        biome = HexCellBiome.Rocky;
                    }
                }

                cell.SetBiome(biome);

                //Do not set current biome for ghost cell biomes which lay flat on the surround border cells, which makes the edge of the map connect to the map seemingly. 
                if (cell.IsGhostCell == false || cell.IsHalfOrThirdCell)
                {
                    cell.CurrentBiome = biome;
                }
            }
            return cells;
        }

        /// <summary>
        /// Cells are visited in array order, and mountains placed earlier count toward later cells'
        /// neighbour limit, so which cells of a high area become mountains depends on that order.
        /// Cells that fail the test get their existing blocker set again.
        /// </summary>
        public override HexCell[] SetMountains(HexCell[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                HexCell cell = cells[i];
                var blocker = cell.BlockerType;

                if ((int)mapShapeConfig.mapShape < 1000 && !cell.IsGhostCell)
                {
                    // Needs elevation of at least 5 and fewer than maxMountainNeighborCount
                    // mountain neighbours; with a limit of 3, a cell that already has 3 mountain
                    // neighbours is left alone.
                    if (!cell.IsUnderwater && cell.Elevation >= 5 && !cell.HasRiver && cell.GetNeighborsWithBlocker(HexCellFeature.Mountain).Count < maxMountainNeighborCount)
                    {
                        blocker = HexCellFeature.Mountain;
                    }

                    cell.SetBlocker(blocker);
                }
            }

            return cells;
        }

        public override HexCell[] SetFeatures(HexCell[] cells, HexGrid hexGrid)
        {
            // Forests come first, and the random pass only touches cells with no feature, so
            // forested cells are skipped.
            cells = SetForestClusters(cells, hexGrid);
            cells = SetRandomSpawnableFeatures(cells);

            return cells;
        }

        private HexCell[] SetForestClusters(HexCell[] cells, HexGrid hexGrid)
        {
            // Seed candidates are non-ghost Plains cells with no blocker or only a river.
            List<HexCell> validSpawnCells = new List<HexCell>();
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i] != null && !cells[i].IsGhostCell && cells[i].CurrentBiome == HexCellBiome.Plains)
                {
                    if (cells[i].BlockerType == HexCellFeature.None || cells[i].BlockerType == HexCellFeature.River)
                    {
                        // All six neighbours must be Plains, which keeps seeds away from water,
                        // shore, rock and ghost edges.
                        if (cells[i].GetNeighborsWithBiome(HexCellBiome.Plains).Count == 6)
                        {
                            validSpawnCells.Add(cells[i]);
                        }
                    }
                }
            }

            int currentForestClustercount = 0;
            // A fixed budget of 100 picks; each pick removes its candidate even when the candidate
            // is rejected.
            int currentTries = 100;
            {
                for (int i = 0; i < currentTries && validSpawnCells.Count > 0 && currentForestClustercount < forestClustersMaxCount; i++)
                {
                    int randomCellIndex = Helper.RandomRange(0, validSpawnCells.Count);
                    HexCell randomCell = validSpawnCells[randomCellIndex];

                    validSpawnCells.RemoveAt(randomCellIndex);

                    // River candidates pass the filter above but are rejected here, and a
                    // candidate next to an existing forest is skipped.
                    if (randomCell.BlockerType == HexCellFeature.None && randomCell.GetNeighborsWithFeature(HexCellFeature.Forest).Count == 0)
                    {
                        currentForestClustercount++;
                        randomCell.SetFeature(HexCellFeature.Forest);
                        randomCell.SetCurrentFeature(HexCellFeature.Forest);
                        // With forestClusterRange 4, rings 1, 2 and 3 around the seed are tried.
                        for (int j = 1; j < forestClusterRange; j++)
                        {
                            var nearbyCoordinates = randomCell.GetCellCoordsOfRange(j);
                            for (int k = 0; k < nearbyCoordinates.Count; k++)
                            {
                                HexCell nearbyCell = hexGrid.GetCell(nearbyCoordinates[k]);
                                // Only the Plains biome is checked. The chance falls with the
                                // coordinate's index k within its ring: a decrease of 0.1 gives
                                // 1.0 at k=0, 0.5 at k=5 and 0 from k=10.
                                if (nearbyCell != null && nearbyCell.CurrentBiome == HexCellBiome.Plains && Helper.ChanceNormalizedToBool(Mathf.Clamp01(1f - (k * forestClusterChanceDecreasePerRange))))
                                {
                                    // Grown cells leave the candidate list, so they never seed a
                                    // new cluster.
                                    validSpawnCells.Remove(nearbyCell);
                                    nearbyCell.SetFeature(HexCellFeature.Forest);
                                    nearbyCell.SetCurrentFeature(HexCellFeature.Forest);
                                }
                            }
                        }
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Gives each featureless, non-ghost cell at most one feature, looked up by biome and
        /// blocker and rolled against the map's spawn chances.
        /// </summary>
        private HexCell[] SetRandomSpawnableFeatures(HexCell[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                HexCell cell = cells[i];
                MapFeature validFeature = null; //we don't need a default value as we always assign something. "= null" is just for the compiler.

                if ((int)mapShapeConfig.mapShape < 1000 && !cell.IsGhostCell && cell.FeatureType == HexCellFeature.None)
                {
                    // Features come grouped by priority key; only keys 5 down to 1 are looked at.
                    var spawnableFeatures = Configurations._configs.mapFeatures.GetSpawnableFeaturesTypesForBiomeAndBlocker(cell.CurrentBiome, cell.BlockerType);

                    if (spawnableFeatures.Count > 0)
                    {
                        // Stops at the highest priority that yields a feature; if every roll at
                        // one priority fails, the next lower priority is tried.
                        for (int prio = 5; prio >= 1 && validFeature == null; prio--)
                        {
                            if (spawnableFeatures.TryGetValue(prio, out var featuresOfPriority))
                            {
                                if (featuresOfPriority.Count > 1)
                                {
                                    List<MapFeature> possibleCandidates = new List<MapFeature>();

                                    //Each feature has its own percent chance to spawn, to assure somewhat realistic distribution of the features.
                                    for (int j = 0; j < featuresOfPriority.Count; j++)
                                    {
                                        // Example: features with chances 0.2 and 0.5 may both
                                        // pass, and one of them is then picked uniformly, so
                                        // passing features have equal odds whatever their chance.
                                        if (Helper.ChanceNormalizedToBool(mapInfo.GetFeatureSpawnChanceByType(featuresOfPriority[j].FeatureType)))
                                        {
                                            possibleCandidates.Add(featuresOfPriority[j]);
                                        }
                                    }

                                    if (possibleCandidates.Count > 0)
                                    {
                                        int randomFeature = Helper.RandomRange(0, possibleCandidates.Count);
                                        validFeature = possibleCandidates[randomFeature];
                                    }
                                }
                                else if (featuresOfPriority.Count == 1 && Helper.ChanceNormalizedToBool(mapInfo.GetFeatureSpawnChanceByType(featuresOfPriority[0].FeatureType)))
                                {
                                    validFeature = featuresOfPriority[0];
                                }
                            }
                        }

                    }
                    
                    if (validFeature != null)
                    {
                        // Blocker features fill the blocker slot; other features set both the
                        // feature and the current feature.
                        if (validFeature.IsBlocker)
                        {
                            cell.SetBlocker(validFeature.FeatureType);
                        }
                        else
                        {
                            cell.SetFeature(validFeature.FeatureType);
                            cell.SetCurrentFeature(validFeature.FeatureType);
                        }
                    }
                }
            }

            return cells;
        }
        #endregion

        /// <summary>
        /// Returns width times height greyscale pixels of seeded Perlin noise, shaped by the
        /// landscape curve over a radial gradient and then quantized or made binary. It also
        /// rebuilds landscapeMap from the curve values.
        /// </summary>
        private Color[] CalculateNoise(int width, int height, int seed, float scale, float heightScale, LandscapeType type, Vector2 normalizedCurveOffset, bool binary = false)
        {
            Color[] pixels = new Color[width * height];

            int p = Mathf.Abs(seed);
            string str = p.ToString();
            // The absolute seed's digits are split in half to form two offsets: 123456 gives 123
            // and 456, and 12345 gives 12 and 34.
            float seedX = float.Parse(str.Substring(0, str.Length / 2));
            float seedY = float.Parse(str.Substring(str.Length / 2, str.Length / 2));

            AnimationCurve curve = Configurations._configs.mapShapes.GetLandscapeConfigurationsByLandscapeType(type).Value.curve;
            // Each pixel's gradient value is passed through the landscape curve, and the result
            // multiplies the noise, so the curve shapes where land can rise.
            float[,] radialGradient = CreateRadialGradient(width, height, normalizedCurveOffset);
            float[,] landscapeTextureArray = new float[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < height; x++)
                {
                    float xCoord = (float)x / width * scale;
                    float yCoord = (float)y / height * scale;

                    // PerlinNoise can stray slightly outside 0..1, so it is clamped before
                    // scaling; a heightScale above 1 can still push the value past 1.
                    float perlin = Mathf.Clamp(Mathf.PerlinNoise(seedX + xCoord, seedY + yCoord), 0f, 1f) * heightScale;

                    float curveValue = curve.Evaluate(radialGradient[x,y]);
                    
                    landscapeTextureArray[x, y] = curveValue;
                    
                    perlin *= curveValue;

                    if (binary == true)
                    {
                        // Any value above 0.01 counts as land.
                        perlin = perlin > 0.01f ? 1 : 0;
                    }
                    else
                    {
                        // Quantizes to 0.2 steps: 0.73 becomes (int)3.65 = 3, which gives 0.6.
                        perlin = ((int)(perlin * 5)) * 0.2f;
                    }

                    // The row-major index matches the order SetPixels reads, so pixel (x, y) here
                    // is GetPixel(x, y) later.
                    pixels[y * width + x] = new Color(perlin, perlin, perlin);
                }
            }

            // Keeps the curve values as a texture for inspection alongside the heightmap.
            landscapeMap = HexMetrics.ArrayToImage(landscapeTextureArray);
            landscapeMap.Apply();

            return pixels;
        }

        #region Utilities
        private float GetElevationAtHeightmapCoordiantes(int xCoord, int yCoord, Texture2D heightmap)
        {
            // The arguments are swapped: xCoord selects the row and yCoord the column, which
            // matches CreateCellData's (coords.Z, vcoord) call.
            float elevation = heightMap.GetPixel(yCoord, xCoord).r;

            return elevation;
        }
        #endregion
    }
}
