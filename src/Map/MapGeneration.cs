/*
 * Abstract base component for procedural hex-map generation. InitializeMap must run first: it
 * stores the MapData, looks up the size, chunk and shape configurations, seeds UnityEngine.Random
 * and hands the noise texture to HexMetrics. Subclasses implement cell creation, biomes, mountains
 * and features, while the base supplies mountain ridges, rivers and the land mask. CreateRivers
 * picks source cells and grows each through the recursive GenerateRiver, collecting kept rivers in
 * the shared rivers list. CreateMaskMap multiplies a smoothstep radial gradient by a Perlin shape
 * map and thresholds the result into a binary land mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Utilities;

namespace SelviNia.Map
{
    /// <summary>
    /// The base class for creating a map
    /// Generates the outline/shape for the map and the necessary data.
    /// Delegates the cell creation to separate the map shape and logic from the cell creation itself.
    /// The map is responsible for the shape and the rules behind cells and their placements.
    /// The outlines are flexible to change without touching the final map and cell generation logic.
    /// </summary>
    public abstract class MapGeneration : MonoBehaviour
    {
        /// <summary>
        /// Puts the serialized settings below under a "Map Settings" Inspector header preceded by
        /// 20 pixels of space.
        /// </summary>
        [HeaderAttribute("Map Settings")]
        [SpaceAttribute(20f)]

        #region SerializedFields

        
        [SerializeField] protected int riverSpawnHeight = 3;
        /// <summary>
        /// When a river ends on dry land and becomes a lake, also floods neighbours at the lake
        /// cell's original elevation that touch no other water.
        /// </summary>
        [SerializeField] protected bool makeBiggerLakesFromRivers = true;

        [SerializeField] protected int maxMountainNeighborCount = 2;

        /// <summary>
        /// Upper bound on the rivers CreateRivers keeps; only rivers that GenerateRiver accepts
        /// count toward it, and DestroyMap sets it to 0.
        /// </summary>
        [SerializeField] protected int riverCount = 3;
        /// <summary>
        /// A river that runs out of valid directions is kept only if it has at least this many
        /// cells, source included.
        /// </summary>
        [SerializeField] protected int minRiverLength = 4;
        /// <summary>
        /// Growth stops at this many cells; a river that reaches it while a valid direction is
        /// still open is discarded rather than kept.
        /// </summary>
        [SerializeField] protected int maxRiverLength = 16;
        /// <summary>
        /// Highest number of blocked neighbours a river source or destination may have; for
        /// destinations, water blockers are not counted.
        /// </summary>
        [SerializeField] protected int maxRiverNeighborBlocker = 2;

        [SerializeField] protected int maxLakeSize = 12;

        #endregion

        #region Fields

        /// <summary>
        /// Filled in by InitializeMap together with the configuration lookups and hashedSeed below.
        /// </summary>
        protected MapData mapData;

        protected SelviNia.Configs.Map mapInfo;
        protected MapChunkSize chunkInfo;
        protected MapShapeConfigurations mapShapeConfig;
        protected int hashedSeed;

        /// <summary>
        /// Copied by InitializeMap into the static HexMetrics.noiseSource.
        /// </summary>
        [SerializeField] private Texture2D noiseSource;
        [SerializeField] protected Texture2D islandMaskMap;
        [SerializeField] protected Texture2D shapeMap;
        [SerializeField] protected Texture2D gradientMap;
        [SerializeField] protected Texture2D maskMap;
        
        /// <summary>
        /// Each inner list holds one river's cells in flow order, from the source cell to the cell
        /// where it ends.
        /// </summary>
        protected List<List<HexCell>> rivers = new List<List<HexCell>>();

        #endregion

        #region Properties

        /// <summary>
        /// Returns the same list instance that CreateRivers appends to and DestroyMap clears, so
        /// callers see later changes.
        /// </summary>
        public List<List<HexCell>> Rivers => rivers;

        #endregion

        #region UnityEvents

        public abstract HexCell[] CreateMap(HexCell cellPrefab, Action<int, int, int, HexCell> onCellCreated, Action<HexCell[]> onMapCreated);

        /// <summary>
        /// The base steps SetMountainRidges and CreateRivers return the same array they receive,
        /// matching these signatures so steps can be chained.
        /// </summary>
        public abstract HexCell[] SetBiomes(HexCell[] cells);

        public abstract HexCell[] SetMountains(HexCell[] cells);

        public abstract HexCell[] SetFeatures(HexCell[] cells, HexGrid hexGrid);

        #endregion

        #region Methods

        /// <summary>
        /// Drops the texture references and the river list before a new map; because riverCount
        /// becomes 0, a later CreateRivers on this instance adds no rivers until riverCount is set
        /// again.
        /// </summary>
        public virtual void DestroyMap()
        {
            islandMaskMap = null;
            gradientMap = null;
            shapeMap = null;
            maskMap = null;
            rivers.Clear();
            riverCount = 0;
        }

        /// <summary>
        /// Seeding UnityEngine.Random here means draws from it in later steps repeat for the same
        /// hashedSeed as long as the steps run in the same order.
        /// </summary>
        public virtual void InitializeMap(MapData mapData, int hashedSeed)
        {
            this.mapData = mapData;
            this.mapInfo = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapData.mapSize, mapData.mapShape);
            this.chunkInfo = Configurations._configs.mapInfos.GetMapChunkSizesBySize(mapData.mapSize).Value;
            this.mapShapeConfig = Configurations._configs.mapShapes.GetMapShapeConfigurationsByMapShape(mapData.mapShape).Value;
            this.hashedSeed = hashedSeed;
            UnityEngine.Random.InitState(hashedSeed);
            // noiseSource is static, so this assignment affects every HexMetrics user, not just
            // this map.
            HexMetrics.noiseSource = noiseSource;
        }

        /// <summary>
        /// Gives some mountain cells a ridge direction toward a random mountain neighbour, visiting
        /// cells in array order so ridges set earlier are seen by later cells.
        /// </summary>
        public virtual HexCell[] SetMountainRidges(HexCell[] cells, HexGrid hexGrid)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                // Random mountain ridge

                if (cells[i].BlockerType == HexCellFeature.Mountain)
                {
                    // Spawn chance of the mountain ridge transition, looked up anew for every
                    // mountain cell and rolled once per cell that has no ridge yet.
                    float randomChance = SelviNia.Configs.Configurations._configs.mapTransitions.GetMapTransition(HexCellTransition.TransitionMountainRidge).SpawnChance;

                    if (!cells[i].HasMountainRidge && Helper.ChanceNormalizedToBool(randomChance))
                    {
                        List<HexCell> neighborsWithMountain = cells[i].GetNeighborsWithBlocker(HexCellFeature.Mountain);

                        // Drops neighbours whose own ridge already points at this cell, so two
                        // mountains never get ridges pointing at each other; if none remain, the
                        // cell gets no ridge.
                        neighborsWithMountain.RemoveAll(x => x.mountainRidgeDirection != null && x.GetNeighbor(x.mountainRidgeDirection.Value) == cells[i]);

                        if (neighborsWithMountain.Count > 0)
                        {
                            HexCell randomNeighbor = neighborsWithMountain[Helper.RandomRange(0, neighborsWithMountain.Count)];
                            cells[i].SetMountainRidgeDirection(cells[i].GetDirection(randomNeighbor));
                        }
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Builds a pool of candidate source cells, then draws from it at random without
        /// replacement, stopping after 100 draws, when the pool is empty or when riverCount rivers
        /// are kept. Example: riverCount 3 with 40 candidates means at most 40 draws, fewer if
        /// three rivers succeed first.
        /// </summary>
        public virtual HexCell[] CreateRivers(HexCell[] cells)
        {
            // We only want to spawn it on cells with 0 neigbor count from choice => that means that all cells are valid.
            // in addition, riverspawnheight defines the minimum height of cells in the neighborhood.
            // Make a list of all the valid cells in the grid.
            // then spawn the river and repeat until 0 unfitting cells on map or the total river count.

            List<HexCell> validCells = new List<HexCell>();
            for (int i = 0; i < cells.Length; i++)
            {
                // A candidate needs all six neighbours present, no blocker of its own, at least
                // riverSpawnHeight elevation and at most maxRiverNeighborBlocker blocked
                // neighbours.
                if (cells[i] != null 
                    && !cells[i].IsGhostCell 
                    && cells[i].GetNeighborCount(false) == 6 
                    && cells[i].BlockerType == HexCellFeature.None 
                    && cells[i].Elevation >= riverSpawnHeight
                    && cells[i].GetNeighborsWithBlockers().Count <= maxRiverNeighborBlocker)
                {
                    validCells.Add(cells[i]);
                }
            }

            // Choose between all valid cells by ranomly stepping through all cells.
            // if a cell is not valid it will be not chosen again next time.
            // spawn a river if the cell can have one then remove cell from valid cells.

            int riverCellCount = 0;

            for (int tryCount = 0; tryCount < 100 && validCells.Count > 0 && riverCellCount < riverCount; tryCount++)
            {
                int removeIndex = Helper.RandomRange(0, validCells.Count);
                HexCell cell = validCells[removeIndex];
                // Removing the drawn cell means it is never tried twice, even if its river is
                // rejected.
                validCells.RemoveAt(removeIndex);

                // Checked again because rivers made in earlier iterations may have changed this
                // cell or its neighbours since the pool was built; a cell next to an existing
                // river is skipped.
                if (cell.BlockerType == HexCellFeature.None && cell.GetNeighborsWithBlocker(HexCellFeature.River).Count == 0 && cell.GetNeighborsWithBlockers().Count <= maxRiverNeighborBlocker)
                {
                    // The source is marked before growth; if the river is rejected, GenerateRiver
                    // calls RemoveRiver on every cell, this one included.
                    cell.SetBlocker(HexCellFeature.River);

                    List<HexCell> validRiver = new List<HexCell> 
                    { 
                        cell
                    };

                    List<HexCell> river = GenerateRiver(validRiver);

                    if (river != null)
                    {
                        rivers.Add(river);
                        // Counts accepted rivers, not river cells, and is compared against
                        // riverCount.
                        riverCellCount++;
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Grows a river one cell per recursive call from the last cell of riverCells, appending to
        /// that shared list. Returns the list when the river ends in water or becomes a lake, and
        /// null after calling RemoveRiver on every cell when it fails. Example with minRiverLength
        /// 4: a river stuck after 3 cells fails, while one stuck after 5 cells on dry land with no
        /// water neighbour becomes a lake.
        /// </summary>
        private List<HexCell> GenerateRiver(List<HexCell> riverCells)
        {
            bool created = false;
            
            HexCell lastCell = riverCells.LastOrDefault();

            if (lastCell != null)
            {
                List<HexDirection> validRiverDirections = new List<HexDirection>();
                // An underwater last cell collects no directions, so the river stops there.
                if (!lastCell.IsUnderwater)
                {
                    foreach (HexDirection direction in Enum.GetValues(typeof(HexDirection)))
                    {
                        HexCell destination = lastCell.GetNeighbor(direction);
                        
                        // A destination must exist, not be a ghost cell, pass
                        // IsValidRiverDestination, have all six neighbours, have at most
                        // maxRiverNeighborBlocker non-water blocked neighbours and carry no river
                        // yet.
                        if (destination != null 
                            && !destination.IsGhostCell 
                            && lastCell.IsValidRiverDestination(destination) 
                            && destination.GetNeighborCount(false) == 6 
                            && destination.GetNeighborsWithBlockersExceptWater().Count <= maxRiverNeighborBlocker 
                            && !destination.HasRiver)
                        {
                            validRiverDirections.Add(direction);
                        }
                    }
                }

                if (validRiverDirections.Count > 0 && riverCells.Count < maxRiverLength)
                {
                    // RandomRange excludes its maximum, so every collected direction can be picked.
                    HexDirection randomDirection = validRiverDirections[Helper.RandomRange(0, validRiverDirections.Count)];
                    lastCell.SetOutgoingRiver(randomDirection);
                    riverCells.Add(lastCell.GetNeighbor(randomDirection));
                    // The outcome depends on the deepest call; if that fails, this level also runs
                    // the cleanup and returns null.
                    created = GenerateRiver(riverCells) != null;
                }
                else if (validRiverDirections.Count == 0 && riverCells.Count >= minRiverLength)
                {
                    // Ending in water keeps the river as it is; no lake is made.
                    if (lastCell.IsUnderwater)
                    {
                        return riverCells;
                    }
                    else
                    {
                        // Only a dry end cell with no water-biome neighbour becomes a lake; if it
                        // borders water, created stays false and the river is discarded.
                        if (lastCell.GetNeighborsWithBiome(HexCellBiome.Water).Count == 0)
                        {
                            // Captured before SetElevation lowers the cell, so neighbours are
                            // compared with the lake cell's original height.
                            int blockerLevel = lastCell.Elevation;
                            // One below the cell's water level, so the new lake cell lies beneath
                            // its water surface.
                            int cellElevation = lastCell.WaterLevel - 1;

                            lastCell.SetBlocker(HexCellFeature.Water);
                            lastCell.SetBiome(HexCellBiome.Water);
                            lastCell.SetCurrentBiome(HexCellBiome.Water);
                            lastCell.SetElevation(cellElevation);


                            // The river entered from the IncomingRiver direction; lowering that
                            // cell to at most the water level keeps it from standing above the new
                            // lake.
                            HexCell neighborRiverCell = lastCell.GetNeighbor(lastCell.IncomingRiver);
                            neighborRiverCell.SetElevation(Mathf.Min(neighborRiverCell.Elevation, lastCell.WaterLevel));

                            if (makeBiggerLakesFromRivers)
                            {
                                // Attempt to make the water body bigger.
                                // Only do this when on the same height as the last cell.

                                foreach (HexCell neighbor in lastCell.neighbors)
                                {
                                    // Count == 1 means the new lake cell is the neighbour's only
                                    // water neighbour; since converted neighbours become water
                                    // during this loop, a later neighbour next to one of them sees
                                    // 2 and is skipped.
                                    if (!neighbor.HasRiver && neighbor.GetNeighborsWithBiome(HexCellBiome.Water).Count == 1 && neighbor.Elevation == blockerLevel)
                                    {
                                        neighbor.SetBlocker(HexCellFeature.Water);
                                        neighbor.SetBiome(HexCellBiome.Water);
                                        neighbor.SetCurrentBiome(HexCellBiome.Water);
                                        neighbor.SetElevation(cellElevation);
                                    }
                                }
                            }

                            created = true;
                        }
                    }
                }
                else
                {
                    // Reached when a direction is still open but the river is already
                    // maxRiverLength cells long, or when no direction is open before
                    // minRiverLength cells.
                    created = false;
                }
            }

            if (!created && riverCells != null)
            {
                
                foreach (HexCell cell in riverCells)
                {
                    cell.RemoveRiver();
                }
                
                return null;
            }
            else
            {
                return riverCells;
            }
        }

        /// <summary>
        /// Builds the land mask texture and stores it in maskMap. Sandbox returns an unfilled
        /// texture of the given size, Infinite fills every value with 1, and other shapes combine
        /// the gradient and shape maps, which are also stored as gradientMap and shapeMap.
        /// </summary>
        protected Texture2D CreateMaskMap(int width, int height, int seed, MapShapeConfigurations mapShapeConfig, Vector2 normalizedCurveOffset)
        {
            float[,] maskData = new float[width, height];
            if (mapShapeConfig.mapShape == MapShape.Sandbox)
            {
                // Sandbox does not have outlines, it has only one large outline of the map.
                maskMap = new Texture2D(width, height);
                return maskMap;
            }


            if (mapShapeConfig.mapShape == MapShape.Infinite)
            {
                // No outline, Everywhere is land.
                for (int zLocal = 0; zLocal < width; zLocal++)
                {
                    for (int xLocal = 0; xLocal < height; xLocal++)
                    {
                        maskData[zLocal, xLocal] = 1f;
                    }
                }
            }
            else
            {
                // create the gradient
                float[,] gradientMapData = CreateGradientMap(width, height, mapShapeConfig.edge0, mapShapeConfig.edge1);
                this.gradientMap = HexMetrics.ArrayToImage(gradientMapData);
                gradientMap.Apply();
                // create a random noise map which will be simple noise or perlin
                float[,] shapeMapData = CreateShapeMap(width, height, seed, mapShapeConfig);
                this.shapeMap = HexMetrics.ArrayToImage(shapeMapData);
                shapeMap.Apply();


                Vector2Int resultingOffset = Vector2Int.zero;

                // apply the random noise to the gradient. multiply them.
                maskData = HexMetrics.MultiplyMaps(gradientMapData, shapeMapData);

                if (mapShapeConfig.addMiddleLandmass)
                {
                    // create a second gradient without noise of smaller size and add both gradients together.
                    maskData = HexMetrics.AddMap(maskData, CreateGradientMap(width, height, mapShapeConfig.edge0 - 0.1f, mapShapeConfig.edge1 - 0.3f));
                }

                // convert to binary 0 and 1 without noise.
                maskData = HexMetrics.ConvertArrayToBinary(maskData, mapShapeConfig.maskThreshold);
            }

            maskMap = HexMetrics.ArrayToImage(maskData);

            return maskMap;
        }

        /// <summary>
        /// Returns a binary map indexed [x, y]. Shapes ordered before Infinite in the MapShape enum
        /// sample IsLandInPerlinShape with each coordinate rescaled from the grid range to -1..1;
        /// all later shapes are land everywhere.
        /// </summary>
        protected float[,] CreateShapeMap(int width, int height, int seed, MapShapeConfigurations mapShapeConfig)
        {
            // create a random noise map which will be simple noise or perlin

            float[,] islandMaskData = new float[width, height];

            for (int yLocal = 0; yLocal < height; yLocal++)
            {
                for (int xLocal = 0; xLocal < width; xLocal++)
                {
                    float maskValue = 0;
                    bool isLand = true;
                    if (mapShapeConfig.mapShape < MapShape.Infinite)
                    {
                        isLand = IsLandInPerlinShape(new Vector2(
                        HexMetrics.RescaleValue(xLocal, 0f, width, -1f, 1f),
                        HexMetrics.RescaleValue(yLocal, 0f, height, -1f, 1f)), seed, mapShapeConfig);
                    }
                    else
                    {
                        isLand = true;
                    }

                    if (isLand)
                    {
                        maskValue = 1;
                    }
                    islandMaskData[xLocal, yLocal] = maskValue;
                }
            }
            return islandMaskData;
        }

        /// <summary>
        /// Shapes the normalized distance from the centre, which runs from 0 to 1 at the farthest
        /// pixel, with HexMetrics.Smoothstep between edge0 and edge1, giving the falloff the shape
        /// map is multiplied with.
        /// </summary>
        protected float[,] CreateGradientMap(int width, int height, float edge0, float edge1)
        {
            float[,] radialData = CreateRadialGradient(width, height);
            float[,] edgeData = new float[width, height];
            for (int yLocal = 0; yLocal < height; yLocal++)
            {
                for (int xLocal = 0; xLocal < width; xLocal++)
                {
                    edgeData[xLocal, yLocal] = HexMetrics.Smoothstep(edge0, edge1, radialData[xLocal, yLocal]);
                }
            }
            return edgeData;
        }

        protected float[,] CreateRadialGradient(int width, int height)
        {
            return CreateRadialGradient(width, height, Vector2.zero);
        }

        /// <summary>
        /// Fills each pixel with its Euclidean distance from the centre, then divides by the
        /// largest distance. The centre uses integer division: on a 10 by 10 map it is (5, 5),
        /// pixel (0, 0) is farthest at about 7.07, and pixel (5, 0) gets 5 / 7.07 ≈ 0.71.
        /// </summary>
        protected float[,] CreateRadialGradient(int width, int height, Vector2 offset)
        {
            float[,] rolloffData = new float[width, height];

            Vector2 center = new Vector2(width / 2, height / 2);
            float farthest = 0;

            for (int yLocal = 0; yLocal < height; yLocal++)
            {
                for (int xLocal = 0; xLocal < width; xLocal++)
                {
                    rolloffData[xLocal, yLocal] = Mathf.Sqrt(Mathf.Abs(Mathf.Pow(xLocal - center.x, 2)) + Mathf.Abs(Mathf.Pow(yLocal - center.y, 2)));
                    if (farthest < rolloffData[xLocal, yLocal])
                    {
                        farthest = rolloffData[xLocal, yLocal];
                    }
                }
            }

            for (int yLocal = 0; yLocal < height; yLocal++)
            {
                for (int xLocal = 0; xLocal < width; xLocal++)
                {
                    rolloffData[xLocal, yLocal] = (float)rolloffData[xLocal, yLocal] / (float)farthest;
                }
            }
            if (offset != Vector2.zero)
            {
                float[,] newRolloffData = new float[width, height];
                // The shift is the truncated integer half-size times the offset: width 10 and
                // offset.x 0.5 give 5 × 0.5 = 2.5, truncated to 2, so column 9 moves to (10 + 11)
                // % 10 = 1, wrapping around instead of being cut off.
                Vector2Int resultingOffset = new Vector2Int((int)(width / 2 * offset.x), (int)(height / 2 * offset.y));

                // Using "+ height" & "+ width" in case resulting value is negative after clamping.
                for (int yLocal = 0; yLocal < height; yLocal++)
                {
                    for (int xLocal = 0; xLocal < width; xLocal++)
                    {
                        int newXLocalIndex = (width + (xLocal + resultingOffset.x)) % width;
                        int newYLocalIndex = (height + (yLocal + resultingOffset.y)) % height;
                        newRolloffData[newXLocalIndex, newYLocalIndex] = rolloffData[xLocal, yLocal];
                    }
                }

                return newRolloffData;
            }
            return rolloffData;
        }

        /// <summary>
        /// Samples Perlin noise at the position plus perlinOffset and a tiny seed shift, scaled by
        /// perlinScale, and counts it as land when the sample beats perlinThreshold × (1 + x² +
        /// y²). With threshold 0.3, the centre needs more than 0.3 and corner (1, 1) more than 0.9.
        /// Seed 123456789 shifts both coordinates by about 1.23.
        /// </summary>
        protected bool IsLandInPerlinShape(Vector2 position, int seed, MapShapeConfigurations mapShapeConfig)
        {
            return Mathf.PerlinNoise(
                (position.x + mapShapeConfig.perlinOffset + (seed * Mathf.Pow(10, -8))) * mapShapeConfig.perlinScale,
                (position.y + mapShapeConfig.perlinOffset + (seed * Mathf.Pow(10, -8))) * mapShapeConfig.perlinScale
                ) > mapShapeConfig.perlinThreshold + mapShapeConfig.perlinThreshold * position.sqrMagnitude;
        }

        #endregion

    }
}
