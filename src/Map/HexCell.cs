/*
 * Wraps a map cell's data record (HexCellData) in a scene object and keeps the visuals in step
 * with it. Property setters for elevation, ghost state, biome, water level and vertex color change
 * the data only when the value differs, then move the transform, recheck rivers, reposition the
 * highlight and refresh the owning chunk plus any neighboring chunks. The plain Set* methods write
 * raw data and at most raise a change event. Neighbors are held in a direction-indexed array
 * linked both ways, and rivers, edge types and area queries are built on it. A small extension
 * formats a cell as a one-line debug string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.UI;
using SelviNia.Utilities;
using SelviNia.Buildings;
using System.Linq;

namespace SelviNia.Map
{
    /// <summary>
    /// Nearly all cell state lives in cellData; most properties and setters read or write it, while
    /// this component holds scene references, events and spawn bookkeeping.
    /// </summary>
    public class HexCell : MonoBehaviour
    {
        /// <summary>
        /// Replaced wholesale by OverrideCellData, SetCellData or the second Intitialize; none of
        /// these run the update logic of the property setters.
        /// </summary>
        [SerializeField]
        private HexCellData cellData;
        //Only allow access
        public HexCellData CellData => cellData;
        /// <summary>
        /// Stores the given record itself without refreshing visuals or raising events. SetCellData
        /// instead builds a new HexCellData from the argument.
        /// </summary>
        public void OverrideCellData(HexCellData cellData)
        {
            this.cellData = cellData;
        }

        public HexGridChunk chunk;
        [SerializeField] private GameObject collider;

        /// <summary>
        /// Upper bound for the spawn rings built by InitPropSpawnPositions; ring radii are the odd
        /// numbers below it.
        /// </summary>
        [SerializeField, Range(0, 20)] private int cellPropSpawnRadius = 10;
        [SerializeField] private HexCellHighlight highlightPrefab;
        public HexCellHighlight highlight;
        public PointsLabel pointsLabel;
        /// <summary>
        /// Indexed by (int)HexDirection. Slots with no cell stay null and count as missing in the
        /// neighbor counts and edge types.
        /// </summary>
        [SerializeField]
        public HexCell[] neighbors;

        /// <summary>
        /// One slot per direction, filled by SetTransition together with the matching entry in
        /// cellData.transitionTypes.
        /// </summary>
        public GameObject[] transitions = new GameObject[6];
        [SerializeField] public GameObject riverDecal;
        public PlacedBuilding placedBuilding;
        public GameObject featureObject;
        public GameObject builtObject;
        public GameObject placedMarker;
        public GameObject mountainRidgeObject;

        /// <summary>
        /// Raised by the setters below only when the stored value actually changes:
        /// onElevationUpdate by Elevation, onBuildingPlacement by SetBuilding,
        /// onMergedBuildingPlacement by SetMergedBuilding, onSetTransition by SetTransition,
        /// onChangeFeature by SetCurrentFeature and onChangeBlocker by SetBlocker.
        /// </summary>
        public Action<HexCell, bool> onPreview;
        public Action<HexCell> onElevationUpdate;
        public Action<HexCell> onBuildingPlacement;
        public Action<HexCell> onMergedBuildingPlacement;
        public Action<HexCell> onSetTransition;
        public Action<HexCell> onChangeProps;
        public Action<HexCell> onChangeFeature;
        public Action<HexCell> onChangeBlocker;

        [Header("Editor")]
        public bool showVisuals;

        /// <summary>
        /// Filled by InitPropSpawnPositions as offsets on concentric rings around the cell center.
        /// </summary>
        public List<Vector3> propSpawnPositions = new List<Vector3>();
        public string builtObjectId = "";
        public List<GameObject> props = new List<GameObject>();
        public List<GameObject> borderCliffs = new List<GameObject>();
        public HashSet<HexCell> waterCluster = new HashSet<HexCell>();

        #region Properties
        public Vector3 Position => transform.localPosition;
        public Vector3 WorldPosition => transform.position;
        public HexCoordinates Coordinates
        {
            get => cellData.coordinates;
        }
        public int CellNumber => cellData.cellNumber;

        /// <summary>
        /// The setter updates visuals first and raises onElevationUpdate afterward, so listeners
        /// see the new height, the rechecked rivers and the refreshed chunks.
        /// </summary>
        public int Elevation
        {
            get => cellData.elevation;
            set
            {
                if (cellData.elevation == value) return;

                cellData.elevation = value;
                OnElevationUpdate();
                onElevationUpdate?.Invoke(this);
            }
        }

        /// <summary>
        /// One elevation step is 2 world units in local y. For example, elevation 3 puts the cell
        /// at y = 6. Rivers are rechecked before the refresh so that rivers dropped for uphill flow
        /// are already gone when the chunk meshes rebuild.
        /// </summary>
        public void OnElevationUpdate()
        {
            Vector3 position = transform.localPosition;
            position.y = cellData.elevation * 2f;
            transform.localPosition = position;
            UpdateHighlight();

            ValidateRivers();
            Refresh();
        }

        /// <summary>
        /// IsClear also requires no extra card, while IsEmpty ignores extra cards and only looks at
        /// regular and merged buildings.
        /// </summary>
        public bool IsClear => IsUnbuilt && CurrentFeatureType == HexCellFeature.None;

        public bool IsEmpty => !HasBuilding && CurrentFeatureType == HexCellFeature.None;

        public bool IsUnbuilt => BuildingType == BuildingType.None && MergedBuildingType == MergedBuildingType.None && ExtraType == ExtraCardType.None;

        public bool HasBuilding => (BuildingType != BuildingType.None) || (MergedBuildingType != MergedBuildingType.None);

        /// <summary>
        /// Only non-ghost neighbors are counted here, so a real or half/third cell next to a ghost
        /// cell counts as border. IsMapEdge below also counts ghosts, so it only reports cells with
        /// empty neighbor slots.
        /// </summary>
        public bool IsBorder => (!IsGhostCell || IsHalfOrThirdCell) && GetNeighborCount() < 6;

        public bool IsBorderGhostCell => IsGhostCell && GetNeighborCount() < 6;

        public bool IsHalfOrThirdCell 
        { 
            get => cellData.isHalfOrThirdCell; 
            // Turning the flag on restores the original biome and flattens a raised SlopeDeep cell
            // to elevation 0 through the Elevation setter. Turning it off only swaps a ghost cell
            // back to PartialGhost; elevation is left as it is.
            set
            {
                if (IsHalfOrThirdCell != value)
                {
                    cellData.isHalfOrThirdCell = value;

                    if (value)
                    {
                        //Half / Third cells always have their original biome
                        CurrentBiome = OriginalBiome;

                        if (cellData.currentBiome == HexCellBiome.SlopeDeep && Elevation > 0)
                        {
                            Elevation = 0;
                        }
                    }
                    else
                    {
                        if (cellData.isGhostCell) { CurrentBiome = HexCellBiome.PartialGhost; }
                    }
                }
            }
        }

        public bool IsGhostCell {
            get => cellData.isGhostCell; 
            set
            {
                if (cellData.isGhostCell == value) return;

                cellData.isGhostCell = value;
                OnGhostCellUpdate();

            }
        }

        /// <summary>
        /// Real cells and half/third cells get their original biome, and SlopeDeep is forced down
        /// to elevation 0. Pure ghost cells are set to PartialGhost at elevation 1. The Elevation
        /// setter runs its own update, and the closing refresh, highlight and collider calls cover
        /// the case where elevation did not change.
        /// </summary>
        public void OnGhostCellUpdate()
        {
            int targetElevation = Elevation;

            if (!IsGhostCell || IsHalfOrThirdCell)
            {
                //Reset to original cell data                
                CurrentBiome = OriginalBiome;
                if (CurrentBiome == HexCellBiome.SlopeDeep) { targetElevation = 0; }
            }
            else
            {
                //Set to Ghost if cell has no originalBiome and is pure "ghost"
                targetElevation = 1;
                CurrentBiome = HexCellBiome.PartialGhost;
            }

            if (targetElevation != Elevation)
            {
                Elevation = targetElevation;
            }

            Refresh();
            UpdateHighlight();
            UpdateCollider();
        }

        /// <summary>
        /// The collider object is active exactly when the cell is a ghost cell.
        /// </summary>
        public void UpdateCollider()
        {
            collider.SetActive(IsGhostCell);
        }

        public bool IsMapEdge => GetNeighborCount(true) < 6;

        #region Biome
        public HexCellBiome OriginalBiome => cellData.biome;
        /// <summary>
        /// An override in currentBiome wins; None means no override, and the getter falls back to
        /// the original biome.
        /// </summary>
        public HexCellBiome CurrentBiome
        {
            get
            {
                if (cellData.currentBiome != HexCellBiome.None)
                {
                    return cellData.currentBiome;
                }
                else
                {
                    return cellData.biome;
                }
            }
            // The comparison uses the raw stored field, so assigning None clears the override, and
            // the vertex color then follows the original biome.
            set
            {
                if (cellData.currentBiome != value)
                {
                    cellData.currentBiome = value;
                    UpdateBiomeVertexColor();
                }
            }
        }

        /// <summary>
        /// Both branches yield the color of the effective biome, which is the override when set and
        /// the original biome otherwise.
        /// </summary>
        private void UpdateBiomeVertexColor()
        {
            if (cellData.currentBiome != HexCellBiome.None)
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(CurrentBiome);
            }
            else
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(cellData.biome);
            }
        }

        /// <summary>
        /// A temporary display biome: while it is not None, its color replaces the cell's vertex
        /// color. Setting it back to None restores the CurrentBiome color. CurrentBiome itself is
        /// never changed.
        /// </summary>
        public HexCellBiome PreviewBiome
        {
            get => cellData.previewBiome;
            set
            {
                if (cellData.previewBiome != value)
                {
                    cellData.previewBiome = value;
                    OnPreviewBiomeUpdate();
                }
            }
        }

        private void OnPreviewBiomeUpdate()
        {
            if(cellData.previewBiome != HexCellBiome.None)
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(cellData.previewBiome);                
            }
            else
            {
                VertexColor = MapBiomes.GetBiomeVertexColor(CurrentBiome);
            }
        }

        #endregion

        #region Terrain / Vertex Color

        public int WaterLevel
        {
            get => cellData.waterLevel;
            set
            {
                if (cellData.waterLevel == value) return;

                cellData.waterLevel = value;
                OnWaterLevelUpdate();
            }
        }

        /// <summary>
        /// A new water level can change which river connections are still valid, so rivers are
        /// rechecked before the chunks redraw.
        /// </summary>
        public void OnWaterLevelUpdate()
        {
            ValidateRivers();
            Refresh();
        }

        /// <summary>
        /// Fully transparent black, assigned on first initialization before any biome color is
        /// applied.
        /// </summary>
        private Color defaultColor = new Color(0, 0, 0, 0);
        public Color VertexColor
        {
            get => cellData.vertexColor;
            // Each effective color change triggers a chunk refresh, so biome and preview changes
            // redraw through this setter.
            set
            {
                if (cellData.vertexColor == value) return;

                cellData.vertexColor = value;
                Refresh();
            }
        }

        #endregion

        #region ExtraCard

        public BuildingType BuildingType => cellData.buildingType;

        public MergedBuildingType MergedBuildingType => cellData.mergedBuildingType;

        public ExtraCardType ExtraType => cellData.extraType;

        #endregion

        #region Feature Setter / Getter

        public HexCellFeature FeatureType => cellData.featureType;

        public HexCellFeature CurrentFeatureType => cellData.currentFeatureType;

        #endregion

        #region Blocker Setter / Getter

        public HexCellFeature BlockerType => cellData.blockerType;

        #endregion

        #region River Setter / Getter

        public bool HasIncomingRiver => cellData.hasIncomingRiver;

        public bool HasOutgoingRiver => cellData.hasOutgoingRiver;

        public HexDirection IncomingRiver => cellData.incomingRiver;

        public HexDirection OutgoingRiver => cellData.outgoingRiver;

        public bool HasRiver => cellData.hasIncomingRiver || cellData.hasOutgoingRiver;

        /// <summary>
        /// All derived heights use the same scale of 2 units per level. For elevation 2, the stream
        /// bed is at (2 − 1) × 2 = 2 and the river surface at (2 − 0.2) × 2 = 3.6.
        /// </summary>
        public float StreamBedY => (cellData.elevation + -1f) *
                                       2f;

        public float RiverSurfaceY => (cellData.elevation + -0.2f) *
                                              2f;

        #endregion

        #region Water Level Setter / Getter

        /// <summary>
        /// For water level 1, the surface is at (1 − 0.1) × 2 = 1.8, slightly below the flat top of
        /// an elevation-1 cell at y = 2.
        /// </summary>
        public float WaterSurfaceY => (cellData.waterLevel + -0.1f) *
                                               2f;
        #endregion

        #region Ground Setter / Getter
        public bool IsUnderwater => cellData.IsUnderwater;
        #endregion

        #region River Calculation

        /// <summary>
        /// True if either river end of this cell uses the given edge.
        /// </summary>
        public bool HasRiverThroughEdge(HexDirection direction) =>
            (HasIncomingRiver && IncomingRiver == direction) ||
            (HasOutgoingRiver && OutgoingRiver == direction);

        #endregion

        #region Mountain Ridge based on curved river
        public HexDirection? mountainRidgeDirection => cellData.mountainRidgeDirection;
        /// <summary>
        /// A ridge exists whenever a direction is stored; the direction itself comes from
        /// mountainRidgeDirection.
        /// </summary>
        public bool HasMountainRidge => this.cellData.mountainRidgeDirection.HasValue;
        #endregion

        #region Transitions
        public HexCellTransition[] TransitionTypes => cellData.transitionTypes;
        #endregion

        #region Map Marker
        public MapMarkerType MapMarkerType => cellData.mapMarkerType;
        #endregion

        #endregion

        #region Initialize / SetData

        /// <summary>
        /// Builds a fresh data record and derives biome, ghost state, water and elevation from the
        /// arguments. The highlight is created before Elevation is assigned last, so the elevation
        /// update can position it when the value differs from the stored one.
        /// </summary>
        public void Intitialize(
            Vector3 position, 
            HexCoordinates coordinates, 
            int elevation, 
            HexCellBiome biome, 
            bool isGhostCell)
        {
            cellData = new HexCellData();

            cellData.coordinates = coordinates;
            VertexColor = defaultColor;
            //Order is crucial
            CurrentBiome = biome;            
            IsGhostCell = isGhostCell;

            transform.localPosition = position;
            name = $"HexCell {cellData.coordinates.ToString2D()}";

            // Real and half/third cells at elevation 0 or below become water: water level 1, Water
            // blocker, and SlopeDeep written as their original biome.
            if (!isGhostCell || IsHalfOrThirdCell)
            {
                if (elevation < 1)
                {
                    //Create Water
                    WaterLevel = 1;
                    cellData.blockerType = HexCellFeature.None;

                    if (elevation < 2)
                    {
                        cellData.blockerType = HexCellFeature.Water;
                        cellData.biome = HexCellBiome.SlopeDeep;
                    }
                }
            }


            HexCellHighlight newHighlight = Instantiate<HexCellHighlight>(highlightPrefab, transform);
            // The cell's ground-plane x and z become the highlight's x and y.
            newHighlight.SetPosition(new Vector3(position.x, position.z));
            highlight = newHighlight;

           Elevation = elevation;            
        }

        /// <summary>
        /// Restores a cell from an existing record. No setter runs, so no refresh, river check,
        /// collider update or event happens here.
        /// </summary>
        public void Intitialize(HexCellData cellData, Vector3 position)
        {
            this.cellData = cellData;
            transform.localPosition = position;
            name = $"HexCell {this.cellData.coordinates.ToString2D()}";

            HexCellHighlight newHighlight = Instantiate<HexCellHighlight>(highlightPrefab, transform);
            newHighlight.SetPosition(new Vector3(position.x, position.z));
            highlight = newHighlight;
        }

        /// <summary>
        /// Links the cell to its chunk. Refresh only redraws once a chunk is set here.
        /// </summary>
        public void SetData(int number, int chunkNumber, HexGridChunk chunk)
        {
            cellData.cellNumber = number;
            cellData.chunkNumber = chunkNumber;
            this.chunk = chunk;
        }

        public void SetCellData(HexCellData cellData)
        {
            this.cellData = new HexCellData(cellData);
        }

        /// <summary>
        /// For each odd radius i below cellPropSpawnRadius, points are placed around a circle of
        /// radius i in the x/z plane. The angle step of 0.333/i turns keeps the arc spacing at
        /// about 0.333 × 2π ≈ 2.09 units, so outer rings get more points. With the default radius
        /// of 10, rings 1, 3, 5, 7 and 9 are used. Vector3 is a struct, so each Add stores its own
        /// copy of randomPos.
        /// </summary>
        public void InitPropSpawnPositions()
        {
            propSpawnPositions.Clear();

            for (int i = 1; i < cellPropSpawnRadius; i = i + 2)
            {
                Vector3 randomPos = new Vector3();
                for (float angle = 0f; angle < 1f; angle += 0.333f / i)
                {
                    float radAngle = angle * 2 * Mathf.PI;
                    randomPos.x = Mathf.Sin(radAngle) * i;
                    randomPos.z = Mathf.Cos(radAngle) * i;

                    propSpawnPositions.Add(randomPos);
                }
            }
        }

        #endregion

        #region Update UI

        public void UpdateHighlight()
        {
            if (highlight != null)
            {
                //Always set in front of other objects (e.g. cliffs, terrain etc.)
                Vector3 pos = highlight.GetComponent<RectTransform>().localPosition;
                pos.z = -(transform.localPosition.y + 2);
                pos.z = Mathf.Min(pos.z, -1.9f);
                if (IsUnderwater)
                {
                    pos.z += -0.1f;
                }
                highlight.SetLocalPosition(pos);
            }
        }

        #endregion

        #region Set/Get Properties

        /// <summary>
        /// Unlike the Elevation property, this only writes the number: no transform move, river
        /// check, refresh or event. The raw setters below work the same way, except where they
        /// raise the noted event.
        /// </summary>
        public void SetElevation(int elevation)
        {
            if (cellData.elevation != elevation)
            {
                cellData.elevation = elevation;
            }
        }

        /// <summary>
        /// Changes the base feature silently, while SetCurrentFeature below raises onChangeFeature.
        /// </summary>
        public void SetFeature(HexCellFeature featureType)
        {
            if (cellData.featureType != featureType)
            {
                cellData.featureType = featureType;
            }
        }

        public void SetCurrentFeature(HexCellFeature featureType)
        {
            if (cellData.currentFeatureType != featureType)
            {
                cellData.currentFeatureType = featureType;
                onChangeFeature?.Invoke(this);
            }
        }

        public void SetBlocker(HexCellFeature blockerType)
        {
            if (cellData.blockerType != blockerType)
            {
                cellData.blockerType = blockerType;
                onChangeBlocker?.Invoke(this);
            }
        }

        /// <summary>
        /// Writes the original biome without touching vertex color. SetCurrentBiome likewise skips
        /// the color update that the CurrentBiome property performs.
        /// </summary>
        public void SetBiome(HexCellBiome biome)
        {
            if (cellData.biome != biome)
            {
                cellData.biome = biome;
            }
        }

        public void SetCurrentBiome(HexCellBiome biome)
        {
            if (cellData.currentBiome != biome)
            {
                cellData.currentBiome = biome;
            }
        }

        public void SetBuilding(BuildingType buildingType)
        {
            if (cellData.buildingType != buildingType)
            {
                cellData.buildingType = buildingType;
                onBuildingPlacement?.Invoke(this);
            }
        }

        public void SetMergedBuilding(MergedBuildingType mergedBuilding)
        {
            if (cellData.mergedBuildingType != mergedBuilding)
            {
                cellData.mergedBuildingType = mergedBuilding;
                onMergedBuildingPlacement?.Invoke(this);
            }
        }

        public void SetExtra(ExtraCardType extraType)
        {
            if (cellData.extraType != extraType)
            {
                cellData.extraType = extraType;
            }
        }

        public void SetMountainRidgeDirection(HexDirection? direction)
        {
            if (cellData.mountainRidgeDirection != direction)
            {
                cellData.mountainRidgeDirection = direction;
            }
        }

        public void SetMapMarker(MapMarkerType mapMarkerType)
        {
            if(cellData.mapMarkerType != mapMarkerType)
            {
                cellData.mapMarkerType = mapMarkerType;
            }
        }

        #endregion

        #region River setter / getter

        /// <summary>
        /// A river may only flow to an existing, non-ghost neighbor that is not higher than this
        /// cell, so level or downhill flow is allowed.
        /// </summary>
        public bool IsValidRiverDestination(HexCell neighbor) =>
            neighbor != null && !neighbor.IsGhostCell && Elevation >= neighbor.Elevation;

        /// <summary>
        /// Clears both ends of the outgoing connection. Each affected cell that is not Water or
        /// Lake then gets the River marker if it still has another river end, and no blocker
        /// otherwise.
        /// </summary>
        public void RemoveOutgoingRiver()
        {

            if (HasOutgoingRiver)
            {
                HexCell neighbor = GetNeighbor(OutgoingRiver);
                neighbor.cellData.hasIncomingRiver = false;

                //If neighbor is not water/lake, then set Rivermarker
                if (neighbor.BlockerType != HexCellFeature.Water && neighbor.BlockerType != HexCellFeature.Lake)
                {
                    neighbor.SetBlocker(neighbor.HasRiver ? HexCellFeature.River : HexCellFeature.None);
                }
            }
            cellData.hasOutgoingRiver = false;
            if (BlockerType != HexCellFeature.Water && BlockerType != HexCellFeature.Lake)
            {
                SetBlocker(HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }
        }

        public void RemoveIncomingRiver()
        {

            if (HasIncomingRiver)
            {
                HexCell neighbor = GetNeighbor(IncomingRiver);
                neighbor.cellData.hasOutgoingRiver = false;

                //If neighbor is not water/lake, then set Rivermarker
                if (neighbor.BlockerType != HexCellFeature.Water && neighbor.BlockerType != HexCellFeature.Lake)
                {
                    neighbor.SetBlocker(neighbor.HasRiver ? HexCellFeature.River : HexCellFeature.None);
                }
            }

            cellData.hasIncomingRiver = false;
            if (BlockerType != HexCellFeature.Water && BlockerType != HexCellFeature.Lake)
            {
                SetBlocker(HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }
        }

        /// <summary>
        /// The remove calls re-derive the blocker, but a cell that carried the River marker
        /// beforehand still ends here with no blocker.
        /// </summary>
        public void RemoveRiver()
        {
            bool hadBlocker_River = this.cellData.blockerType == HexCellFeature.River;

            RemoveOutgoingRiver();
            RemoveIncomingRiver();

            if (hadBlocker_River)
            {
                SetBlocker(HexCellFeature.None);
            }
        }

        /// <summary>
        /// True for a river source (outgoing only) or a river end (incoming only).
        /// </summary>
        public bool HasRiverBeginOrEnd => HasIncomingRiver != HasOutgoingRiver;

        /// <summary>
        /// Returns false without changes if the target is invalid. Otherwise it drops a different
        /// outgoing river, drops an incoming river on the same edge and drops the neighbor's
        /// existing incoming river, so each cell keeps at most one of each. It then writes both
        /// ends, with the neighbor's incoming side set to the opposite direction, and re-derives
        /// both blocker markers.
        /// </summary>
        public bool SetOutgoingRiver(HexDirection direction)
        {
            HexCell neighbor = GetNeighbor(direction);
            if (!IsValidRiverDestination(neighbor))
            {
                return false;
            }

            if (HasOutgoingRiver)
            {
                if(OutgoingRiver != direction)
                {
                    RemoveOutgoingRiver();
                }
            }

            if (HasIncomingRiver)
            {
                if (IncomingRiver == direction)
                {
                    RemoveIncomingRiver();
                }
            }

            if (neighbor.HasIncomingRiver)
            {
                neighbor.RemoveIncomingRiver();
            }

            cellData.outgoingRiver = direction;
            cellData.hasOutgoingRiver = true;
            
            neighbor.cellData.incomingRiver = direction.Opposite();
            neighbor.cellData.hasIncomingRiver = true;

            if (BlockerType != HexCellFeature.Water && BlockerType != HexCellFeature.Lake)
            {
                SetBlocker(HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }
            if (neighbor.BlockerType != HexCellFeature.Water && neighbor.BlockerType != HexCellFeature.Lake)
            {
                neighbor.SetBlocker(neighbor.HasRiver ? HexCellFeature.River : HexCellFeature.None);
            }

            return true;
        }

        #endregion

        #region Neighbor setter / getter

        /// <summary>
        /// featureObject is toggled only when its active state differs from setFeatureActive, so
        /// the default true re-shows a hidden feature.
        /// </summary>
        public void Highlight(bool showHighlight, Color color, bool setFeatureActive = true)
        {
            if (highlight != null)
            {
                highlight.Highlight(showHighlight, color);
            }

            if(featureObject != null)
            {
                if(featureObject.activeSelf != setFeatureActive) featureObject.SetActive(setFeatureActive);
            }
        }

        public List<HexCell> GetAllNotNullNeighbors()
        {
            List<HexCell> returnList = new List<HexCell>();
            for(int i=0; i < neighbors.Length; i++)
            {
                if (neighbors[i] != null)
                {
                    returnList.Add(neighbors[i]);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Returns null for an empty slot, and callers that dereference the result rely on the slot
        /// being filled.
        /// </summary>
        public HexCell GetNeighbor(HexDirection direction) => neighbors[(int)direction];

        /// <summary>
        /// Ghost neighbors are skipped unless alsoGhosts is true; null slots never count.
        /// </summary>
        public int GetNeighborCount(bool alsoGhosts = false)
        {
            int cnt = 0;
            for(int i = 0; i < neighbors.Length; i++)
            {
                if(neighbors[i] != null && (!neighbors[i].IsGhostCell || alsoGhosts))
                {
                    cnt++;
                }
            }
            return cnt;
        }

        /// <summary>
        /// Links both cells in opposite directions; cell must not be null, since its own array is
        /// written.
        /// </summary>
        public void SetNeighbor(HexDirection direction, HexCell cell)
        {
            neighbors[(int)direction] = cell;
            cell.neighbors[(int)direction.Opposite()] = this;
        }

        #region Transition Setter / getter

        public void SetTransition(HexDirection direction, HexCellTransition transitionType, GameObject transition)
        {
            cellData.transitionTypes[(int)direction] = transitionType;
            transitions[(int)direction] = transition;
            onSetTransition?.Invoke(this);
        }
        #endregion

        #region EdgeType setter / getter
        /// <summary>
        /// A missing neighbor is treated as a Cliff edge; otherwise the two elevations are passed
        /// to HexMetrics.GetEdgeType.
        /// </summary>
        public HexEdgeType GetEdgeType(HexDirection direction)
        {
            if (neighbors[(int)direction] == null)
            {
                return HexEdgeType.Cliff;
            }

            return HexMetrics.GetEdgeType(
                Elevation, neighbors[(int)direction].Elevation
            );
        }

        public HexEdgeType GetEdgeType(HexCell otherCell)
        {
            if (otherCell == null)
            {
                return HexEdgeType.Cliff;
            }

            return HexMetrics.GetEdgeType(
                Elevation, otherCell.Elevation
            );
        }
        #endregion

        #region Direction setter / getter
        /// <summary>
        /// A linear scan over the slots that returns null when the cell is not a neighbor. Passing
        /// null returns the direction of the first empty slot, if there is one.
        /// </summary>
        public HexDirection? GetDirection(HexCell neighbor)
        {
            for (int i = 0; i < neighbors.Length; i++)
            {
                if (neighbors[i] == neighbor)
                {
                    return (HexDirection)i;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Walks the hex area row by row in X/Z coordinates. Rows from Z − range up to Z start at X
        /// and widen by one cell to the left per row. Rows from Z + range down to Z + 1 end at X
        /// and widen by one cell to the right per row. For range 1, this gives 2 + 3 + 2 = 7
        /// coordinates, and for range 2 it gives 19. A range of 0 or less returns only the center.
        /// </summary>
        public List<HexCoordinates> GetCellCoordsInRange(int range)
        {
            List<HexCoordinates> coords = new();

            int coordsX = cellData.coordinates.X;
            int coordsZ = cellData.coordinates.Z;

            if (range > 0)
            {
                //Start from top
                //Get every cell until middle section (horizontal)
                int xOffset = 0;               
                for (int yOffset = coordsZ-range; yOffset <= coordsZ; yOffset++)
                {
                    for(int x = (coordsX - xOffset); x <= coordsX + range; x++)
                    {
                        HexCoordinates coord = new HexCoordinates(x, yOffset);
                        coords.Add(coord);
                    }
                    xOffset++;
                }

                //Get every cell countdown (until lowest edge)
                int yOffset2 = 0;
                for (int y = (coordsZ + range); y > coordsZ; y--)
                {
                    for (int x = (coordsX - range); x <= (coordsX + yOffset2); x++)
                    {
                        HexCoordinates coord = new HexCoordinates(x, y);
                        coords.Add(coord);
                    }
                    yOffset2++;
                }
            }
            else
            {
                coords.Add(cellData.coordinates);
            }

            return coords;
        }

        /// <summary>
        /// The ring at exactly this distance: the full area minus the area one step smaller, for
        /// example 7 − 1 = 6 for range 1. Except also removes duplicates from the result.
        /// </summary>
        public List<HexCoordinates> GetCellCoordsOfRange(int range)
        {
            List<HexCoordinates> returnList = GetCellCoordsInRange(range);
            if (range > 0)
            {
                List<HexCoordinates> subtract = this.GetCellCoordsInRange(range - 1);
                return returnList.Except(subtract).ToList();
            }
            else
            {
                return returnList;
            }
        }

        #endregion

        #region Area Effect Related Helper Functions
        /// <summary>
        /// Any blocker type counts, including Water and Lake. The variant below excludes those two.
        /// </summary>
        public List<HexCell> GetNeighborsWithBlockers()
        {
            List<HexCell> returnList = new List<HexCell>();
            HexCell neighbor;
            for (int i = 0; i < this.neighbors.Length; i++)
            {
                neighbor = this.neighbors[i];

                if (neighbor != null && neighbor.BlockerType != HexCellFeature.None)
                {
                    returnList.Add(neighbor);
                }
            }

            return returnList;
        }

        public List<HexCell> GetNeighborsWithBlockersExceptWater()
        {
            List<HexCell> returnList = new List<HexCell>();
            HexCell neighbor;
            for (int i = 0; i < this.neighbors.Length; i++)
            {
                neighbor = this.neighbors[i];

                if (neighbor != null 
                    && neighbor.BlockerType != HexCellFeature.None 
                    && neighbor.BlockerType != HexCellFeature.Lake
                    && neighbor.BlockerType != HexCellFeature.Water)
                {
                    returnList.Add(neighbor);
                }
            }

            return returnList;
        }

        public List<HexCell> GetNeighborsWithBlocker(HexCellFeature blocker)
        {
            List<HexCell> returnList = new List<HexCell>();
            HexCell neighbor;
            for (int i = 0; i < this.neighbors.Length; i++)
            {
                neighbor = this.neighbors[i];

                if (neighbor != null && neighbor.BlockerType == blocker)
                {
                    returnList.Add(neighbor);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Matches the base FeatureType, not CurrentFeatureType.
        /// </summary>
        public List<HexCell> GetNeighborsWithFeature(HexCellFeature feature)
        {
            List<HexCell> returnList = new List<HexCell>();
            HexCell neighbor;
            for (int i = 0; i < this.neighbors.Length; i++)
            {
                neighbor = this.neighbors[i];

                if (neighbor != null && neighbor.FeatureType == feature)
                {
                    returnList.Add(neighbor);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Uses CurrentBiome, so a neighbor without an override is matched on its original biome.
        /// </summary>
        public List<HexCell> GetNeighborsWithBiome(HexCellBiome biome)
        {
            List<HexCell> returnList = new List<HexCell>();
            HexCell neighbor;
            for (int i = 0; i < this.neighbors.Length; i++)
            {
                neighbor = this.neighbors[i];

                if (neighbor != null && neighbor.CurrentBiome == biome)
                {
                    returnList.Add(neighbor);
                }
            }

            return returnList;
        }
        #endregion

        #region Refreshing
        /// <summary>
        /// Redraws the own chunk, and each neighbor in another chunk has its chunk redrawn as well.
        /// A chunk shared by several such neighbors is refreshed once per neighbor. Nothing happens
        /// while no chunk is assigned.
        /// </summary>
        public void Refresh()
        {
            if (chunk)
            {
                chunk.Refresh();
                for (int i = 0; i < neighbors.Length; i++)
                {
                    HexCell neighbor = neighbors[i];
                    if (neighbor != null && neighbor.chunk != chunk)
                    {
                        neighbor.chunk.Refresh();
                    }
                }
            }
        }

        public void RefreshSelfOnly()
        {
            chunk.Refresh();
        }
        #endregion

        /// <summary>
        /// Runs after elevation or water level changes. For example, if a cell at elevation 2 flows
        /// into a neighbor at 1 and that neighbor is raised to 3, the neighbor's check finds its
        /// source lower than itself and removes the incoming river, which also clears the source's
        /// outgoing end.
        /// </summary>
        public void ValidateRivers()
        {
            if (
                HasOutgoingRiver && !IsValidRiverDestination(GetNeighbor(OutgoingRiver))
            )
            {
                RemoveOutgoingRiver();
            }
            if (
                HasIncomingRiver && !GetNeighbor(IncomingRiver).IsValidRiverDestination(this)
            )
            {
                RemoveIncomingRiver();
            }
        }

        public void AddProp(GameObject prop)
        {
            props.Add(prop);
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// The text reports "free" whenever BuildingType is None, even if a merged building is
        /// present. The first part goes through ExtendWidth with 50 and a space before the feature,
        /// blocker, land type and biome are appended.
        /// </summary>
        public static string ToConsoleString(this HexCell cell, int indentation = 0)
        {
            string tmp = $"{Helper.GetIndentationStr(indentation)}HexCell at {cell.Coordinates.ToString2D()}: " + ((cell.BuildingType != BuildingType.None) ? cell.BuildingType.ToString() : "free");

            return tmp.ExtendWidth(50, ' ') + "Feature: " + cell.FeatureType.ToString() + " / Blocker: " + cell.BlockerType.ToString() 
                                    + " / Land Type: " + (cell.IsUnderwater ? GroundType.Underwater : GroundType.Land).ToString()
                                    + " / Biome:" + cell.CurrentBiome.ToString();
        }
    }

}
