/*
 * Builds five meshes for a chunk of up to 16 hex cells: terrain, rivers, water, shore and
 * estuaries. AddCell stores cells in fixed slots and parents them under the chunk. Refresh only
 * re-enables the component, so the next LateUpdate disables it and rebuilds once, however many
 * refreshes came in that frame. A rebuild clears all meshes, walks every stored cell in each of
 * its six directions, emits wedges, bridges, corners, water, shores and estuaries, then applies
 * all meshes. Ghost cells emit only the partial wedges their neighbor pattern selects, and
 * switches copied from the HexGrid in Awake gate each feature kind.
 */
using System.Collections.Generic;
using UnityEngine;
using SelviNia.Configs;

namespace SelviNia.Map
{
    /// <summary>
    /// Derives from GizmoUtility. The chunk owns its five meshes and its canvas, and stays disabled
    /// between rebuilds once LateUpdate has run.
    /// </summary>
    public class HexGridChunk : GizmoUtility
    {
        /// <summary>
        /// All five meshes are cleared and applied together in Triangulate(). terrain gets land,
        /// river-bed, cliff and corner geometry with vertex colors. rivers gets river-surface quads
        /// with UVs. water gets open-water and coast polygons, colored green for bush cells and
        /// blue otherwise. waterShore gets the shore strips and estuaries gets the estuary quads.
        /// </summary>
        public HexMesh terrain;
        public HexMesh rivers;
        public HexMesh water;
        public HexMesh waterShore;
        public HexMesh estuaries;
        /// <summary>
        /// Stays -1 until something assigns it. AddCell passes the value it holds at that moment to
        /// each cell's SetData, so it has to be set before cells are added.
        /// </summary>
        public int chunkNumber = -1;

        /// <summary>
        /// Allocated with 16 slots in Awake. AddCell writes by index, and unused slots stay null,
        /// which Triangulate(HexCell) skips.
        /// </summary>
        HexCell[] cells;
        Canvas gridCanvas;
        HexGrid hexGrid;
        /// <summary>
        /// Hash codes of every cell passed to AddCell. The HashSet keeps one entry per code, so
        /// adding the same cell twice, or two cells whose codes collide, leaves a single entry.
        /// Nothing here removes entries.
        /// </summary>
        HashSet<int> cellCodes = new();

        #region Features
        /// <summary>
        /// These defaults only matter until Awake, which overwrites each switch with the matching
        /// HexGrid field. Being copied bools, later changes on the HexGrid do not reach an existing
        /// chunk.
        /// </summary>
        bool generateConnections = true;
        bool generateCliffs = true;
        bool generateTerraces = true;
        bool generateFlats = true;
        bool generateSlopes = true;
        bool generateCorners = true;
        bool generateWater = true;
        bool generateShores = true;
        bool generateEstuaries = true;
        bool generateRivers = true;
        #endregion

        int uOffset;

        /// <summary>
        /// Order matters here. gridCanvas must be found before ShowUI(true) uses it, and cells must
        /// be allocated before any AddCell call. The HexGrid is looked up by the object name "Hex
        /// Grid". If no active object has that name, GameObject.Find returns null and the
        /// GetComponent call on it throws.
        /// </summary>
        void Awake()
        {
            gridCanvas = GetComponentInChildren<Canvas>();

            cells = new HexCell[16];

            ShowUI(true);

            hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();

            // Features
            generateConnections = hexGrid.generateConnections;
            generateCliffs = hexGrid.generateCliffs;
            generateTerraces = hexGrid.generateTerraces;
            generateFlats = hexGrid.generateFlats;
            generateSlopes = hexGrid.generateSlopes;
            generateCorners = hexGrid.generateCorners;
            generateWater = hexGrid.generateWater;
            generateShores = hexGrid.generateShores;
            generateEstuaries = hexGrid.generateEstuaries;
            generateRivers = hexGrid.generateRivers;
        }

        /// <summary>
        /// index must lie in 0–15 for the 16-slot array, and Awake must already have run. The cell
        /// receives its slot index, the current chunkNumber and this chunk. SetParent with
        /// worldPositionStays false keeps the cell's local transform values under the chunk.
        /// Reusing an index replaces the stored cell, but the old cell's hash code stays in
        /// cellCodes.
        /// </summary>
        public void AddCell(int index, HexCell cell)
        {
            cellCodes.Add(cell.GetHashCode());
            cells[index] = cell;
            cell.SetData(index, chunkNumber, this);
            cell.transform.SetParent(transform, false);
            // The highlight is moved under the canvas so that ShowUI hides and shows it together
            // with the rest of the overlay.
            if (cell.highlight != null)
            {
                cell.highlight.transform.SetParent(gridCanvas.transform, false);
            }
        }

        /// <summary>
        /// HashSet.TryGetValue reports whether an equal int is stored, so this gives the same
        /// answer as Contains: true only for codes recorded by AddCell.
        /// </summary>
        public bool HasCellHashCode(int hashCode)
        {
            if (cellCodes.TryGetValue(hashCode, out int _))
            {
                return true;
            }

            return false;
        }

        public void ShowUI(bool visible)
        {
            // Toggles the whole canvas object, and with it every highlight AddCell placed there.
            gridCanvas.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Only marks the chunk for rebuilding; the work happens in LateUpdate. Several calls
        /// before LateUpdate still produce a single rebuild.
        /// </summary>
        public void Refresh()
        {
            enabled = true;
        }

        /// <summary>
        /// Disabling first means Unity stops calling LateUpdate after this frame unless Refresh
        /// enables the chunk again. A Refresh raised while Triangulate runs therefore schedules one
        /// more rebuild for the next frame.
        /// </summary>
        void LateUpdate()
        {
            enabled = false;
            Triangulate();
        }

        /// <summary>
        /// Every mesh is cleared before any cell adds geometry and applied only after all cells are
        /// done, so each rebuild replaces the old geometry completely. Without Clear a second copy
        /// would be appended. Applying inside the loop would apply a mesh that still lacks later
        /// cells.
        /// </summary>
        void Triangulate()
        {
            terrain.Clear();
            rivers.Clear();
            water.Clear();
            waterShore.Clear();
            estuaries.Clear();

            for (int i = 0; i < cells.Length; i++)
            {
                Triangulate(cells[i]);
            }

            terrain.Apply();
            rivers.Apply();
            water.Apply();
            waterShore.Apply();
            estuaries.Apply();
        }

        /// <summary>
        /// Runs the six directions in enum order from NE to NW. For ghost cells it first checks,
        /// per direction, the ghost pattern of the five cells around that direction and may draw an
        /// extra partial fan. Every cell, ghost or not, then goes through Triangulate(direction,
        /// cell), which skips the inner wedge of ghost cells unless they carry a river.
        /// </summary>
        void Triangulate(HexCell cell)
        {
            if (cell != null)
            {
                for (HexDirection d = HexDirection.NE; d <= HexDirection.NW; d++)
                {
                    if (cell.IsGhostCell)
                    {
                        Vector3 center = cell.Position;

                        HexCell NeighborCell = cell.GetNeighbor(d);
                        HexCell NextCell = cell.GetNeighbor(d.Next());
                        HexCell Next2Cell = cell.GetNeighbor(d.Next2());
                        HexCell PreviousCell = cell.GetNeighbor(d.Previous());
                        HexCell Previous2Cell = cell.GetNeighbor(d.Previous2());

                        // Solid-edge vertex sets for d and its two neighboring directions, all
                        // measured from the cell's own center. The simple-fan mode used below
                        // reads only their end vertices v1 and v5.
                        EdgeVertices DirectionEdge = new(center + HexMetrics.GetFirstSolidCorner(d), center + HexMetrics.GetSecondSolidCorner(d));
                        EdgeVertices NextEdge = new(center + HexMetrics.GetFirstSolidCorner(d.Next()), center + HexMetrics.GetSecondSolidCorner(d.Next()));
                        EdgeVertices PreviousEdge = new(center + HexMetrics.GetFirstSolidCorner(d.Previous()), center + HexMetrics.GetSecondSolidCorner(d.Previous()));
                        // Half-cell pattern: the cells in d, d.Next() and d.Previous() are real,
                        // and the two cells beyond them, d.Next2() and d.Previous2(), exist but
                        // are ghosts. The three wedges facing real cells are drawn as single
                        // triangles from the unmoved center.
                        if (NeighborCell != null && !NeighborCell.IsGhostCell &&
                            NextCell != null && !NextCell.IsGhostCell &&
                            PreviousCell != null && !PreviousCell.IsGhostCell &&
                            Next2Cell != null && Next2Cell.IsGhostCell &&
                            Previous2Cell != null && Previous2Cell.IsGhostCell)
                        {
                            // TriangulateWater reads IsHalfOrThirdCell later in the same direction
                            // pass, so it must be set before Triangulate(d, cell) at the end of
                            // this loop body. Ghost cells only ever get it set to true here, so a
                            // value set in an earlier direction carries over to the following
                            // ones.
                            cell.IsHalfOrThirdCell = true;

                            // Used when the cell has a neighbor, but both next cells are ghost cells
                            TriangulateEdgeFan(center, DirectionEdge, cell.VertexColor, true, true);
                            TriangulateEdgeFan(center, NextEdge, cell.VertexColor, true, true);
                            TriangulateEdgeFan(center, PreviousEdge, cell.VertexColor, true, true);
                        }
                        else if (NeighborCell != null && !NeighborCell.IsGhostCell &&
                            NextCell != null && !NextCell.IsGhostCell &&
                            PreviousCell != null && PreviousCell.IsGhostCell &&
                            Next2Cell != null && Next2Cell.IsGhostCell)
                        {
                            // Third-cell pattern: the cells in d and d.Next() are real while
                            // d.Previous() and d.Next2() exist as ghosts; d.Previous2() is not
                            // checked. Only the two wedges for d and d.Next() are drawn.
                            cell.IsHalfOrThirdCell = true;

                            // The fan apex moves from the cell center to halfway toward the first
                            // solid corner of d.Next(). TriangulateThirdCellWater moves its water
                            // apex by the same rule using the water corner.
                            center = cell.Position + HexMetrics.GetFirstSolidCorner(d.Next()) / 2;

                            TriangulateEdgeFan(center, DirectionEdge, cell.VertexColor, true, true);
                            TriangulateEdgeFan(center, NextEdge, cell.VertexColor, true, true);
                        }
                    }
                    else
                    {
                        // Real cells clear the flag on every direction, so half or third state can
                        // never linger on them.
                        cell.IsHalfOrThirdCell = false;
                    }
                    // This runs for ghost cells too. Its own ghost checks decide which parts such
                    // cells still get: bridges, corners, water and shores.
                    Triangulate(d, cell);
                }
            }
        }

        /// <summary>
        /// Builds one direction of a cell in four independent stages: the inner wedge, the bridge
        /// and corner toward neighbors, the water surface, and an estuary. Each stage tests its own
        /// feature switch, so disabling one stage does not suppress the others.
        /// </summary>
        void Triangulate(HexDirection direction, HexCell cell)
        {
            if (cell != null)
            {
                Vector3 center = cell.Position;
                EdgeVertices edge = new(
                    center + HexMetrics.GetFirstSolidCorner(direction),
                    center + HexMetrics.GetSecondSolidCorner(direction)
                );

                // The two solid corners again, used for the single plain triangle drawn for a real
                // cell with neither river nor structure.
                Vector3 center1 = (center + HexMetrics.GetFirstSolidCorner(direction));
                Vector3 center2 = (center + HexMetrics.GetSecondSolidCorner(direction));

                // River cells are treated as such only while generateRivers is on. With it off, a
                // river cell falls through to the structure or plain wedge below.
                if (cell.HasRiver && generateRivers)
                {
                    if (cell.HasRiverThroughEdge(direction) && !cell.IsGhostCell)
                    {
                        // Lowering the middle edge vertex to the stream bed carves the channel.
                        // TriangulateConnection lowers the neighbor side's middle vertex the same
                        // way, so the bridge meets it.
                        edge.v3.y = cell.StreamBedY;
                        // A cell where the river begins or ends gets a channel that stops at the
                        // center. Otherwise TriangulateWithRiver shapes the channel toward the
                        // other river edge.
                        if (cell.HasRiverBeginOrEnd)
                        {
                            TriangulateWithRiverBeginOrEnd(direction, cell, center, edge);
                        }
                        else
                        {
                            TriangulateWithRiver(direction, cell, center, edge);
                        }
                    }
                    else
                    {
                        // Reached by real cells for directions the river does not cross, and by
                        // ghost river cells for every direction, since the test above requires a
                        // real cell.
                        TriangulateAdjacentToRiver(direction, cell, center, edge);
                    }
                }
                else
                {
                    // A structure blocker on a real cell gets the four-triangle fan over the
                    // subdivided edge. A plain real cell gets one triangle from the center to the
                    // two solid corners. Ghost cells add nothing in this branch.
                    if (cell.BlockerType == HexCellFeature.Structure && !cell.IsGhostCell)
                    {
                        TriangulateEdgeFan(center, edge, cell.VertexColor);
                    }
                    else
                    {
                        if (!cell.IsGhostCell)
                        {
                            terrain.AddTriangle(center, center1, center2);
                            terrain.AddTriangleColor(cell.VertexColor);
                        }
                    }

                }

                // Bridges are built only for directions up to SE in enum order. The remaining
                // three directions of a cell are left to the cell on the other side, which runs
                // the same code.
                if (direction <= HexDirection.SE && generateConnections)
                {
                    if (cell.GetNeighbor(direction) != null) TriangulateConnection(direction, cell, edge);
                }

                // Underwater cells of any kind, ghost or real, go to TriangulateWater, which sorts
                // out the ghost cases itself.
                if (cell.IsUnderwater && generateWater)
                {
                    TriangulateWater(direction, cell, center);
                }

                if (generateEstuaries)
                {
                    // An estuary needs a real underwater cell whose river comes in from a neighbor
                    // above water. The test does not depend on direction, so it passes on each of
                    // the six direction passes of such a cell.
                    if (!cell.IsGhostCell && cell.IsUnderwater && cell.HasIncomingRiver && !cell.GetNeighbor(cell.IncomingRiver)!.IsUnderwater)
                    {
                        TriangulateEstuary(cell, cell.IncomingRiver, center);
                    }
                }


            }
        }

        /// <summary>
        /// Raises center to the water surface, then draws this direction's water wedge. Real cells
        /// get a full wedge. Ghost cells get the half- or third-cell variant when their neighbors
        /// match the patterns Triangulate(HexCell) tests, and no water when they match neither.
        /// Coast and shore strips follow when the neighbor across this edge is land.
        /// </summary>
        void TriangulateWater(HexDirection direction, HexCell cell, Vector3 center)
        {
            center.y = cell.WaterSurfaceY;

            // previousCell is fetched with the same direction as neighbor, so both name the cell
            // across this edge. The open-water call and the shore tests below go through
            // previousCell.
            HexCell previousCell = cell.GetNeighbor(direction)!;
            HexCell neighbor = cell.GetNeighbor(direction)!;
            HexCell nextNeighbor = cell.GetNeighbor(direction.Next())!;
            HexCell Next2Neighbor = cell.GetNeighbor(direction.Next2())!;
            HexCell previousNeighbor = cell.GetNeighbor(direction.Previous())!;
            HexCell Previous2Neighbor = cell.GetNeighbor(direction.Previous2())!;

            if (!cell.IsGhostCell)
            {
                TriangulateOpenWater(direction, cell, previousCell, center);
            }
            else
            {
                // Same two ghost patterns as the terrain pass. Half cell: d, Next and Previous are
                // real while Next2 and Previous2 are ghosts. Third cell: d and Next are real while
                // Previous and Next2 are ghosts.
                if (neighbor != null && !neighbor.IsGhostCell &&
                    nextNeighbor != null && !nextNeighbor.IsGhostCell &&
                    previousNeighbor != null && !previousNeighbor.IsGhostCell &&
                    Next2Neighbor != null && Next2Neighbor.IsGhostCell &&
                    Previous2Neighbor != null && Previous2Neighbor.IsGhostCell)
                {
                    TriangulateHalfCellWater(direction, cell, previousCell, center);
                }
                else if (neighbor != null && !neighbor.IsGhostCell &&
                    nextNeighbor != null && !nextNeighbor.IsGhostCell &&
                    previousNeighbor != null && previousNeighbor.IsGhostCell &&
                    Next2Neighbor != null && Next2Neighbor.IsGhostCell)
                {
                    TriangulateThirdCellWater(direction, cell, previousCell, center);
                }
            }

            if (generateShores)
            {
                // Shores are considered for real cells and for ghost cells already marked as half
                // or third cells.
                if (!cell.IsGhostCell || cell.IsHalfOrThirdCell)
                {
                    // && binds tighter than ||, so this reads as "a land neighbor that is real" or
                    // "a land neighbor that is half or third", with the null check repeated in
                    // each half.
                    if (previousCell != null && !previousCell.IsUnderwater && !previousCell.IsGhostCell || previousCell != null && !previousCell.IsUnderwater && previousCell.IsHalfOrThirdCell)
                    {
                        // A real water cell draws the coast toward every land neighbor that
                        // passed. A half or third ghost cell does so only toward a real land
                        // neighbor that is not itself half or third. Example: a ghost half cell
                        // beside a real land cell gets a coast; beside a ghost half land cell it
                        // does not.
                        bool coast = false;
                        if (!cell.IsGhostCell)
                        {
                            coast = true;
                        }
                        else if (cell.IsHalfOrThirdCell && !previousCell!.IsGhostCell && !previousCell.IsHalfOrThirdCell)
                        {
                            coast = true;
                        }

                        if (coast)
                        {
                            TriangulateWaterCoast(direction, cell, center);
                            TriangulateWaterShore(direction, cell, center);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the bridge from the cell's solid edge e1 to the matching edge e2 on the neighbor,
        /// the river surface over it, and, for directions up to E, the corner shared with the next
        /// neighbor. e2 is e1 shifted by the bridge vector.
        /// </summary>
        void TriangulateConnection(HexDirection direction, HexCell cell, EdgeVertices e1)
        {
            HexCell neighbor = cell.GetNeighbor(direction)!;
            Vector3 bridge = HexMetrics.GetBridge(direction);

            if (neighbor == null)
            {
                return;
            }

            // The bridge height is replaced by the difference of the two cell centers, so e2 lands
            // at the neighbor's height. Example: cell center at y 2 and neighbor at y 5 give
            // bridge.y 3, so e2 sits 3 units above e1.
            bridge.y = neighbor.Position.y - cell.Position.y;
            EdgeVertices e2 = new(
                e1.v1 + bridge,
                e1.v5 + bridge
            );


            if (cell.HasRiverThroughEdge(direction))
            {
                // The neighbor side's middle vertex drops to the neighbor's stream bed, matching
                // the lowering of e1.v3 in Triangulate(direction, cell).
                e2.v3.y = neighbor.StreamBedY;
                if (cell.GetEdgeType(direction) == HexEdgeType.Cliff)
                {
                    // Across a cliff the river surface is split at the horizontal middle of the
                    // bridge. e1sub and e2sub share EdgeMiddle's x and z but keep the heights of
                    // e1 and e2. Each half is then a level quad at its own cell's river surface,
                    // and no river quad spans the drop.
                    EdgeVertices EdgeMiddle = new(
                    (e1.v1 + e2.v1) / 2,
                    (e1.v5 + e2.v5) / 2
                    );

                    EdgeVertices e1sub = EdgeMiddle;
                    e1sub.v1.y = e1.v1.y;
                    e1sub.v2.y = e1.v2.y;
                    e1sub.v3.y = e1.v3.y;
                    e1sub.v4.y = e1.v4.y;
                    e1sub.v5.y = e1.v5.y;

                    EdgeVertices e2sub = EdgeMiddle;
                    e2sub.v1.y = e2.v1.y;
                    e2sub.v2.y = e2.v2.y;
                    e2sub.v3.y = e2.v3.y;
                    e2sub.v4.y = e2.v4.y;
                    e2sub.v5.y = e2.v5.y;

                    // Both halves use V offset 0.8 and are reversed when the river enters the cell
                    // through this edge.
                    TriangulateRiverQuad(
                        e1.v2, e1.v4, e1sub.v2, e1sub.v4,
                        cell.RiverSurfaceY, cell.RiverSurfaceY, 0.8f,
                        cell.HasIncomingRiver && cell.IncomingRiver == direction
                    );

                    TriangulateRiverQuad(
                        e2sub.v2, e2sub.v4, e2.v2, e2.v4,
                        neighbor.RiverSurfaceY, neighbor.RiverSurfaceY, 0.8f,
                        cell.HasIncomingRiver && cell.IncomingRiver == direction
                    );
                }
                else
                {
                    // Without a cliff, one quad slopes from this cell's river surface to the
                    // neighbor's.
                    TriangulateRiverQuad(
                        e1.v2, e1.v4, e2.v2, e2.v4,
                        cell.RiverSurfaceY, neighbor.RiverSurfaceY, 0.8f,
                        cell.HasIncomingRiver && cell.IncomingRiver == direction);
                }
            }
            // Ground is skipped only when both the cell and the neighbor are ghosts. The edge type
            // picks the strip builder. Cliffs and flats need their switches here; slopes are
            // always drawn; TriangulateEdgeTerraces checks generateTerraces itself.
            if (!cell.IsGhostCell || !cell.GetNeighbor(direction).IsGhostCell)
            {
                if (cell.GetEdgeType(direction) == HexEdgeType.Terrace)
                {
                    TriangulateEdgeTerraces(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
                else if (cell.GetEdgeType(direction) == HexEdgeType.Cliff)
                {
                    if (generateCliffs) TriangulateEdgeCliff(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
                else if (cell.GetEdgeType(direction) == HexEdgeType.Flat)
                {
                    if (generateFlats) TriangulateEdgeFlat(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
                else
                {
                    TriangulateEdgeSlope(e1, cell, e2, neighbor, cell.HasRiverThroughEdge(direction));
                }
            }

            // The corner joins this cell, the direction neighbor and the next neighbor. It is
            // built only when both neighbors exist, at least one of the three cells is real, and
            // direction is at most E in enum order.
            HexCell nextNeighbor = cell.GetNeighbor(direction.Next())!;

            if (cell.GetNeighbor(direction)!=null && nextNeighbor != null)
            {
                if (((!cell.IsGhostCell || !cell.GetNeighbor(direction)!.IsGhostCell || !nextNeighbor!.IsGhostCell)) && 
                    (direction <= HexDirection.E && nextNeighbor != null) )
                {
                    // The third corner vertex is this cell's v5 moved across the next direction's
                    // bridge, then given the next neighbor's absolute center height.
                    Vector3 v5 = e1.v5 + HexMetrics.GetBridge(direction.Next());
                    v5.y = nextNeighbor.Position.y;

                    // TriangulateCorner expects the lowest cell first, then the other two in the
                    // same rotational order. Example: cell 2, neighbor 1, next neighbor 3 fail the
                    // first test and pass "1 <= 3". The call then takes neighbor as bottom,
                    // followed by next neighbor and cell.
                    if (cell.Elevation <= neighbor.Elevation)
                    {
                        if (cell.Elevation <= nextNeighbor.Elevation)
                        {
                            TriangulateCorner(e1.v5, cell, e2.v5, neighbor, v5, nextNeighbor);
                        }
                        else
                        {
                            TriangulateCorner(v5, nextNeighbor, e1.v5, cell, e2.v5, neighbor);
                        }
                    }
                    else if (neighbor.Elevation <= nextNeighbor.Elevation)
                    {
                        TriangulateCorner(e2.v5, neighbor, v5, nextNeighbor, e1.v5, cell);
                    }
                    else
                    {
                        TriangulateCorner(v5, nextNeighbor, e1.v5, cell, e2.v5, neighbor);
                    }
                }
            }
        }

        /// <summary>
        /// One strip straight from begin to end, colored from the begin cell's color to the end
        /// cell's. The river variant paints the middle of the strip with the water biome color.
        /// </summary>
        void TriangulateEdgeSlope(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {
            if (withRiver)
            {
                TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, end, endCell.VertexColor);
            }
            else
            {
                TriangulateEdgeStrip(begin, beginCell.VertexColor, end, endCell.VertexColor);
            }
        }

        /// <summary>
        /// Draws a stepped strip. The first strip reaches terrace step 1, each loop pass adds the
        /// strip from step i−1 to step i for i from 2 to terraceSteps−1, and the last strip closes
        /// to end, giving terraceSteps strips in all. Positions and colors use the same step index
        /// so they stay matched. Nothing is drawn when generateTerraces is off.
        /// </summary>
        void TriangulateEdgeTerraces(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {
            EdgeVertices e2 = EdgeVertices.TerraceLerp(begin, end, 1);
            Color c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, 1);

            if (generateTerraces)
            {
                if (withRiver)
                {
                    if (generateTerraces || (!generateTerraces && beginCell.GetEdgeType(endCell) != HexEdgeType.Terrace))
                    {
                        TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, e2, c2);
                    }

                    for (int i = 2; i < HexMetrics.terraceSteps; i++)
                    {
                        EdgeVertices e1 = e2;
                        Color c1 = c2;
                        e2 = EdgeVertices.TerraceLerp(begin, end, i);
                        c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, i);

                        if (generateTerraces || (!generateTerraces && beginCell.GetEdgeType(endCell) != HexEdgeType.Terrace))
                        {
                            TriangulateEdgeStripWithRiver(e1, c1, e2, c2);
                        }
                    }

                    TriangulateEdgeStripWithRiver(e2, c2, end, endCell.VertexColor);
                }
                else
                {
                    TriangulateEdgeStrip(begin, beginCell.VertexColor, e2, c2);
                    if (generateTerraces || (!generateTerraces && beginCell.GetEdgeType(endCell) != HexEdgeType.Terrace))
                    {
                        for (int i = 2; i < HexMetrics.terraceSteps; i++)
                        {
                            EdgeVertices e1 = e2;
                            Color c1 = c2;
                            e2 = EdgeVertices.TerraceLerp(begin, end, i);
                            c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, i);

                            TriangulateEdgeStrip(e1, c1, e2, c2);
                        }
                    }

                    TriangulateEdgeStrip(e2, c2, end, endCell.VertexColor);
                }
            }
        }

        /// <summary>
        /// Same stepped layout as the non-river branch of TriangulateEdgeTerraces, without a river
        /// variant and without a feature-switch check.
        /// </summary>
        void TriangulateMountainTerraces(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell)
        {
            EdgeVertices e2 = EdgeVertices.TerraceLerp(begin, end, 1);
            Color c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, 1);

            TriangulateEdgeStrip(begin, beginCell.VertexColor, e2, c2);

            for (int i = 2; i < HexMetrics.terraceSteps; i++)
            {
                EdgeVertices e1 = e2;
                Color c1 = c2;
                e2 = EdgeVertices.TerraceLerp(begin, end, i);

                TriangulateEdgeStrip(e1, c1, e2, c2);
            }

            TriangulateEdgeStrip(e2, c2, end, endCell.VertexColor);
        }

        /// <summary>
        /// Splits the bridge into three bands. The outer bands take the pure colors of their own
        /// cells. The middle band is drawn only when the cell-to-cell edge type is not Cliff.
        /// </summary>
        void TriangulateEdgeCliff(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {
            // Example: elevations 3 and 3 give 1/3, and plain interpolation places the split
            // points at 1/3 and 2/3. Elevations 3 and 5 give 1/2, which HorizontalLerpA receives
            // as is and HorizontalLerpB as 1 − 1/2.
            float distance = (beginCell.Elevation == endCell.Elevation) ? 1f / 3 : 1f / 2;

            EdgeVertices e3;
            Color c3 = beginCell.VertexColor;
            EdgeVertices e4;
            Color c4 = endCell.VertexColor;

            if (beginCell.Elevation == endCell.Elevation)
            {
                e3 = EdgeVertices.Lerp(begin, end, 1f / 3);
                e4 = EdgeVertices.Lerp(begin, end, 2f / 3);
            }
            else
            {
                e3 = EdgeVertices.HorizontalLerpA(begin, end, distance);
                e4 = EdgeVertices.HorizontalLerpB(begin, end, 1f - distance);
            }

            // All geometry here depends on generateCliffs, which TriangulateConnection has already
            // required before calling.
            if (withRiver && generateCliffs)
            {
                TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, e3, c3);
                if (beginCell.GetEdgeType(endCell) != HexEdgeType.Cliff) TriangulateEdgeStripWithRiver(e3, c3, e4, c4);
                TriangulateEdgeStripWithRiver(e4, c4, end, endCell.VertexColor);
            }
            else
            {
                if (generateCliffs)
                {
                    TriangulateEdgeStrip(begin, beginCell.VertexColor, e3, c3);
                    if (beginCell.GetEdgeType(endCell) != HexEdgeType.Cliff) TriangulateEdgeStrip(e3, c3, e4, c4);
                    TriangulateEdgeStrip(e4, c4, end, endCell.VertexColor);
                }
            }

        }

        /// <summary>
        /// Three equal bands at 1/3 and 2/3 with colors blended at the same fractions, so the color
        /// change across a flat bridge is spread evenly.
        /// </summary>
        void TriangulateEdgeFlat(EdgeVertices begin, HexCell beginCell, EdgeVertices end, HexCell endCell, bool withRiver = false)
        {

            EdgeVertices e3 = EdgeVertices.Lerp(begin, end, 1f / 3);
            EdgeVertices e4 = EdgeVertices.Lerp(begin, end, 2f / 3);
            Color c3 = Color.Lerp(beginCell.VertexColor, endCell.VertexColor, 1f / 3);
            Color c4 = Color.Lerp(beginCell.VertexColor, endCell.VertexColor, 2f / 3);

            if (withRiver)
            {
                TriangulateEdgeStripWithRiver(begin, beginCell.VertexColor, e3, c3);
                TriangulateEdgeStripWithRiver(e3, c3, e4, c4);
                TriangulateEdgeStripWithRiver(e4, c4, end, endCell.VertexColor);
            }
            else
            {
                TriangulateEdgeStrip(begin, beginCell.VertexColor, e3, c3);
                TriangulateEdgeStrip(e3, c3, e4, c4);
                TriangulateEdgeStrip(e4, c4, end, endCell.VertexColor);
            }
        }

        /// <summary>
        /// Classifies the corner's three sides (bottom–left, bottom–right, left–right) and
        /// dispatches. Terrace cases need generateTerraces, and mixed terrace cases reorder the
        /// vertices so each helper sees the layout it expects. Slope–slope draws directly, a slope
        /// with a non-slope right side goes to the cliff corner, and flat–flat is subdivided. Any
        /// other combination adds nothing, for example a cliff on the bottom–left side with no
        /// terraces anywhere.
        /// </summary>
        void TriangulateCorner(Vector3 bottom, HexCell bottomCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            HexEdgeType leftEdgeType = bottomCell.GetEdgeType(leftCell);
            HexEdgeType rightEdgeType = bottomCell.GetEdgeType(rightCell);
            HexEdgeType leftRightEdgeType = leftCell.GetEdgeType(rightCell);

            if (leftEdgeType == HexEdgeType.Terrace && generateTerraces)
            {
                if (rightEdgeType == HexEdgeType.Terrace)
                {
                    TriangulateCornerTerraces(
                        bottom, bottomCell, left, leftCell, right, rightCell
                    );
                }
                else if (rightEdgeType == HexEdgeType.Flat)
                {
                    // Bottom and right are level here, so both sides leaving the left cell are
                    // terraces; the left cell becomes the begin vertex.
                    TriangulateCornerTerraces(
                        left, leftCell, right, rightCell, bottom, bottomCell
                    );
                }
                else
                {
                    TriangulateCornerTerracesCliff_Right(
                        bottom, bottomCell, left, leftCell, right, rightCell
                    );
                }
            }
            else if (rightEdgeType == HexEdgeType.Terrace && generateTerraces)
            {
                if (leftEdgeType == HexEdgeType.Flat)
                {
                    // Left and bottom are level here, so both sides leaving the right cell are
                    // terraces; the right cell becomes the begin vertex.
                    TriangulateCornerTerraces(
                        right, rightCell, bottom, bottomCell, left, leftCell
                    );
                }
                else
                {
                    TriangulateCornerCliffTerraces_Left(bottom, bottomCell, right, rightCell, left, leftCell);
                }
            }
            else if (leftRightEdgeType == HexEdgeType.Terrace && generateTerraces)
            {
                // Only the left–right side is terraced here. If either side to the bottom cell
                // slopes, the slope variant is used; otherwise both bottom sides are handled as
                // cliffs.
                if (rightCell.GetEdgeType(bottomCell) == HexEdgeType.Slope || leftCell.GetEdgeType(bottomCell) == HexEdgeType.Slope)
                {
                    // With six arguments, C# prefers the overload that needs no default parameter.
                    // This therefore calls the six-parameter TriangulateCornerTerracesCliffSlope,
                    // not the one with the inverted flag.
                    TriangulateCornerTerracesCliffSlope(
                        left, leftCell, right, rightCell, bottom, bottomCell
                    );
                }
                else
                {
                    TriangulateCornerTerracesCliffCliff(
                        left, leftCell, right, rightCell, bottom, bottomCell
                    );
                }
            }
            else if (leftEdgeType == HexEdgeType.Slope)
            {
                if (rightEdgeType == HexEdgeType.Slope)
                {
                    if (leftRightEdgeType == HexEdgeType.Slope)
                    {
                        // All three sides slope, so one triangle ordered left, right, bottom
                        // covers the corner.
                        terrain.AddTriangle(left, right, bottom);
                        terrain.AddTriangleColor(leftCell.VertexColor, rightCell.VertexColor, bottomCell.VertexColor);
                    }
                    else
                    {
                        // Both bottom sides slope but left–right does not. The far side is cut at
                        // 1/3 and 2/3, matching TriangulateEdgeFlat's split, and fanned from
                        // bottom in three triangles.
                        terrain.AddTriangle(bottom, left, Vector3.Lerp(left, right, 1f / 3));
                        terrain.AddTriangleColor(bottomCell.VertexColor, leftCell.VertexColor, Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3));

                        terrain.AddTriangle(bottom, Vector3.Lerp(left, right, 1f / 3), Vector3.Lerp(left, right, 2f / 3));
                        terrain.AddTriangleColor(bottomCell.VertexColor, Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3), Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3));

                        terrain.AddTriangle(bottom, Vector3.Lerp(left, right, 2f / 3), right);
                        terrain.AddTriangleColor(bottomCell.VertexColor, Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3), rightCell.VertexColor);
                    }
                }
                else
                {
                    if (generateCliffs) TriangulateCornerCliff(left, leftCell, right, rightCell, bottom, bottomCell);
                }
            }
            else if (leftEdgeType == HexEdgeType.Flat && rightEdgeType == HexEdgeType.Flat)
            {
                TriangulateCornerSubdivided(bottom, bottomCell, left, leftCell, right, rightCell);
            }
        }

        /// <summary>
        /// Fills the corner in nine triangles when the bottom–left side slopes and the bottom–right
        /// side does not. On each side, level ends get points at 1/3 and 2/3. Unequal ends put both
        /// points at the midpoint, one at each end's height, forming a vertical wall. middleCenter
        /// ties the six side points together, and A is its color.
        /// </summary>
        void TriangulateCornerCliff(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {

            Vector3 left1 = Vector3.Lerp(begin, left, beginCell.Elevation == leftCell.Elevation ? 1f / 3 : 1f / 2);
            if (beginCell.Elevation != leftCell.Elevation) left1.y = begin.y;
            Color c1 = beginCell.VertexColor;

            Vector3 right1 = Vector3.Lerp(begin, right, beginCell.Elevation == rightCell.Elevation ? 1f / 3 : 1f / 2);
            if (beginCell.Elevation != rightCell.Elevation) right1.y = begin.y;
            Color R1 = beginCell.VertexColor;

            Vector3 left2 = Vector3.Lerp(begin, left, beginCell.Elevation == leftCell.Elevation ? 2f / 3 : 1f / 2);
            if (beginCell.Elevation != leftCell.Elevation) left2.y = left.y;
            Color c2 = leftCell.VertexColor;

            Vector3 right2 = Vector3.Lerp(begin, right, beginCell.Elevation == rightCell.Elevation ? 2f / 3 : 1f / 2);
            if (beginCell.Elevation != rightCell.Elevation) right2.y = right.y;
            Color R2 = rightCell.VertexColor;

            Vector3 middleLeft = Vector3.Lerp(left, right, leftCell.Elevation == rightCell.Elevation ? 1f / 3 : 1f / 2);
            if (leftCell.Elevation != rightCell.Elevation) middleLeft.y = left.y;
            Color L1 = leftCell.VertexColor;

            Vector3 middleRight = Vector3.Lerp(left, right, leftCell.Elevation == rightCell.Elevation ? 2f / 3 : 1f / 2);
            if (leftCell.Elevation != rightCell.Elevation) middleRight.y = right.y;
            Color L2 = rightCell.VertexColor;

            Vector3 middleCenter;
            Color A;
            // Example: begin 1, left 1, right 3. left1 and left2 sit at thirds of begin–left.
            // right1 and right2 share the begin–right midpoint at begin and right height, and
            // middleLeft and middleRight share the left–right midpoint. Only begin and left are
            // level, so middleCenter is the midpoint of right1 and middleLeft, and A blends the
            // begin and left colors.
            if (leftCell.Elevation == rightCell.Elevation)
            {
                middleCenter = (left2 + right2) / 2;
                A = Color.Lerp(c2, R2, 0.5f);
            }
            else if (rightCell.Elevation == beginCell.Elevation)
            {
                middleCenter = (left1 + middleRight) / 2;
                A = Color.Lerp(c1, L2, 0.5f);
            }
            else if (beginCell.Elevation == leftCell.Elevation)
            {
                middleCenter = (right1 + middleLeft) / 2;
                A = Color.Lerp(R1, L1, 0.5f);
            }
            else
            {
                // All three heights differ, so middleCenter averages the six side points. Its
                // height starts at begin's and may switch to left's or right's by the tests below.
                // Example: begin 5, left 3, right 1 pass the first test (5 > 3 and 1 < 3) and fail
                // the second (3 < 1 is false), so y is left's height.
                float y = begin.y;

                if (beginCell.Elevation > leftCell.Elevation && rightCell.Elevation < leftCell.Elevation)
                {
                    y = left.y;
                }

                if (beginCell.Elevation > rightCell.Elevation && leftCell.Elevation < rightCell.Elevation)
                {
                    y = right.y;
                }

                middleCenter = (left1 + right1 + left2 + right2 + middleLeft + middleRight) / 6;
                middleCenter.y = y;
                A = (c1 + R1 + c2 + R2 + L1 + L2) / 6;
            }

            // The nine triangles are listed first and their nine colors afterwards in the same
            // order. Keep both sequences aligned when editing.
            terrain.AddTriangle(begin, left1, right1);
            terrain.AddTriangle(right1, left1, middleCenter);
            terrain.AddTriangle(left1, left2, middleCenter);
            terrain.AddTriangle(right2, right1, middleCenter);
            terrain.AddTriangle(left2, middleLeft, middleCenter);
            terrain.AddTriangle(middleRight, right2, middleCenter);

            terrain.AddTriangle(left, middleLeft, left2);
            terrain.AddTriangle(right, right2, middleRight);
            terrain.AddTriangle(middleLeft, middleRight, middleCenter);

            terrain.AddTriangleColor(beginCell.VertexColor, c1, R1);
            terrain.AddTriangleColor(R1, c1, A);
            terrain.AddTriangleColor(c1, c2, A);
            terrain.AddTriangleColor(R2, R1, A);
            terrain.AddTriangleColor(c2, L1, A);
            terrain.AddTriangleColor(L2, R2, A);
            terrain.AddTriangleColor(leftCell.VertexColor, L1, c2);
            terrain.AddTriangleColor(rightCell.VertexColor, R2, L2);
            terrain.AddTriangleColor(L1, L2, A);
        }

        /// <summary>
        /// Terraces run from begin along both sides toward left and right: a triangle to step 1,
        /// then quads between steps i−1 and i on both sides. The last row, from the final step to
        /// the left–right side, is cut into three quads at 1/3 and 2/3 so it lines up with a
        /// three-band left–right side.
        /// </summary>
        void TriangulateCornerTerraces(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            Vector3 begin1 = HexMetrics.TerraceLerp(begin, left, 1, false);
            Vector3 begin2 = HexMetrics.TerraceLerp(begin, right, 1, false);
            Color c1 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);
            Color c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, rightCell.VertexColor, 1);

            terrain.AddTriangle(begin, begin1, begin2);
            terrain.AddTriangleColor(beginCell.VertexColor, c1, c2);

            for (int i = 2; i < HexMetrics.terraceSteps; i++)
            {
                Vector3 v3 = begin1;
                Vector3 v4 = begin2;
                Color c3 = c1;
                Color c4 = c2;

                begin1 = HexMetrics.TerraceLerp(begin, left, i, false);
                begin2 = HexMetrics.TerraceLerp(begin, right, i, false);
                c1 = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);
                c2 = HexMetrics.TerraceLerp(beginCell.VertexColor, rightCell.VertexColor, i);

                terrain.AddQuad(v3, v4, begin1, begin2);
                terrain.AddQuadColor(c3, c4, c1, c2);
            }

            Vector3 midLeft = Vector3.Lerp(left, right, 1f / 3);
            Color midLeftC = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3);

            Vector3 midRight = Vector3.Lerp(left, right, 2f / 3);
            Color midRightC = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3);

            // The last row's inner points are interpolated between already perturbed step points,
            // so they stay on the perturbed line. The row then goes through AddQuadUnperturbed
            // with every vertex perturbed explicitly.
            Vector3 ptl = HexMetrics.Perturb(begin1);
            Vector3 ptr = HexMetrics.Perturb(begin2);

            Vector3 midLeftP = Vector3.Lerp(ptl, ptr, 1f / 3);
            Color pc1 = Color.Lerp(c1, c2, 1f / 3);

            Vector3 midRightP = Vector3.Lerp(ptl, ptr, 2f / 3);
            Color pc2 = Color.Lerp(c1, c2, 2f / 3);

            terrain.AddQuadUnperturbed(HexMetrics.Perturb(begin1), midLeftP, HexMetrics.Perturb(left), HexMetrics.Perturb(midLeft));
            terrain.AddQuadColor(c1, pc1, leftCell.VertexColor, midLeftC);

            terrain.AddQuadUnperturbed(midLeftP, midRightP, HexMetrics.Perturb(midLeft), HexMetrics.Perturb(midRight));
            terrain.AddQuadColor(pc1, pc2, midLeftC, midRightC);

            terrain.AddQuadUnperturbed(midRightP, HexMetrics.Perturb(begin2), HexMetrics.Perturb(midRight), HexMetrics.Perturb(right));
            terrain.AddQuadColor(pc2, c2, midRightC, rightCell.VertexColor);
        }

        /// <summary>
        /// For each corner vertex i, the other two are (i+1)%3 and (i+2)%3. Around each vertex it
        /// emits five triangles: one to step 1 on both sides, two reaching step 2, and two to the
        /// shared centroid, one of them using step 3 toward (i+1)%3. That makes fifteen triangles
        /// in all. Example: for i = 2 the sides run toward vertex 0 and vertex 1.
        /// </summary>
        void TriangulateMultiTerracesCorner(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            List<Vector3> triangles = new()
            {
                begin,
                left,
                right
            };
            List<HexCell> triangleCells = new()
            {
                beginCell,
                leftCell,
                rightCell
            };

            for (int i = 0; i < triangles.Count; i++)
            {
                terrain.AddTriangle(
                    triangles[i],
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 1) % 3], 1, false),
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 2) % 3], 1, false)
                );

                terrain.AddTriangleColor(triangleCells[i].VertexColor,
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 1) % 3].VertexColor, 1),
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 2) % 3].VertexColor, 1)
                );

                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 1) % 3], 1, false),
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 1) % 3], 2, false),
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 2) % 3], 1, false)
                );

                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 1) % 3].VertexColor, 1),
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 1) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 2) % 3].VertexColor, 1)
                );

                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 1) % 3], 2, false),
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 2) % 3], 2, false),
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 2) % 3], 1, false)
                );

                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 1) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 2) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 2) % 3].VertexColor, 1)
                );

                // middlePoint and middleColor do not depend on i; each pass recomputes the same
                // centroid and average color.
                Vector3 middlePoint = (begin + left + right) / 3;
                Color middleColor = (beginCell.VertexColor + leftCell.VertexColor + rightCell.VertexColor) / 3;

                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 1) % 3], 2, false),
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 1) % 3], 3, false),
                    middlePoint
                );

                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 1) % 3].VertexColor, 2),
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 1) % 3].VertexColor, 3),
                    middleColor
                );

                terrain.AddTriangle(
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 1) % 3], 2, false),
                    middlePoint,
                    HexMetrics.TerraceLerp(triangles[i], triangles[(i + 2) % 3], 2, false)
                );

                terrain.AddTriangleColor(
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 1) % 3].VertexColor, 2),
                    middleColor,
                    HexMetrics.TerraceLerp(triangleCells[i].VertexColor, triangleCells[(i + 2) % 3].VertexColor, 2)
                );
            }
        }

        /// <summary>
        /// b is the fraction along begin→right where the terrace boundary sits. The begin elevation
        /// is clamped to within 2 of the right elevation, then b = |1 / difference|. Example: begin
        /// 1, right 4: clamp gives 2, so b = 1/2. Begin 5, right 4: clamp keeps 5, and b = |1/−1| =
        /// 1.
        /// </summary>
        void TriangulateCornerTerracesCliff_Right(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (rightCell.Elevation - Mathf.Clamp(beginCell.Elevation, rightCell.Elevation - 2, rightCell.Elevation + 2));
            if (b < 0)
            {
                b = -b;
            }

            Vector3 boundary = Vector3.Lerp(begin, right, b);
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            // The boundary is perturbed here because TriangulateBoundaryTriangle passes it as is
            // to AddTriangleUnperturbed.
            boundary = HexMetrics.Perturb(boundary);

            TriangulateBoundaryTriangle(begin, beginCell, left, leftCell, boundary, boundaryColor, right, rightCell);

            // A terraced left–right side gets a second boundary fan from the right cell, with
            // inverted winding. Otherwise a wall is built from the begin–right and left–right
            // midpoints: v2 and v4 at left's height, v5 and v6 at right's height. It closes with a
            // triangle to left, a quad between the two heights and a triangle to right.
            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Terrace)
            {
                TriangulateBoundaryTriangle(right, rightCell, left, leftCell, boundary, boundaryColor, begin, beginCell, true);
            }
            else
            {
                Vector3 v3 = Vector3.Lerp(begin, right, .5f);

                Vector3 v1 = v3;
                Vector3 v2 = v3;
                v3.y = begin.y;
                v2.y = left.y;

                Vector3 v4 = Vector3.Lerp(left, right, .5f);
                v4.y = left.y;

                terrain.AddTriangle(left, v4, v2);
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3));

                Vector3 v5 = v1;
                v5.y = right.y;
                Vector3 v6 = v4;
                v6.y = right.y;

                terrain.AddQuad(v4, v2, v6, v5);
                terrain.AddQuadColor(leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3), rightCell.VertexColor, rightCell.VertexColor);

                terrain.AddTriangle(v5, v6, right);
                terrain.AddTriangleColor(rightCell.VertexColor);
            }
        }

        /// <summary>
        /// Same layout with the terrace on the left. b = |1 / (left − begin)|; the boundary sits at
        /// b/2 along begin→right, while its color uses the full b along begin→left. Example: begin
        /// 1, left 3 give b = 1/2, so the boundary is a quarter of the way to right and its color
        /// halfway to left. The first fan is inverted, and the wall lists its vertices in mirrored
        /// order.
        /// </summary>
        void TriangulateCornerCliffTerraces_Left(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (
                leftCell.Elevation - beginCell.Elevation
                );
            if (b < 0) b = -b;

            Vector3 boundary = Vector3.Lerp(begin, right, b * 0.5f);
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, b);

            boundary = HexMetrics.Perturb(boundary);

            TriangulateBoundaryTriangle(begin, beginCell, left, leftCell, boundary, boundaryColor, right, rightCell, true);

            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Terrace)
            {
                TriangulateBoundaryTriangle(right, rightCell, left, leftCell, boundary, boundaryColor, begin, beginCell);
            }
            else
            {
                Vector3 v3 = Vector3.Lerp(begin, right, 0.5f);

                Vector3 v1 = v3;
                Vector3 v2 = v3;
                v3.y = begin.y;
                v2.y = left.y;

                Vector3 v4 = Vector3.Lerp(left, right, 0.5f);
                v4.y = left.y;

                terrain.AddTriangle(v4, left, v2);
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3));

                Vector3 v5 = v1;
                v5.y = right.y;
                Vector3 v6 = v4;
                v6.y = right.y;

                terrain.AddQuad(v2, v4, v5, v6);
                terrain.AddQuadColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3), leftCell.VertexColor, rightCell.VertexColor, rightCell.VertexColor);

                terrain.AddTriangle(v6, v5, right);
                terrain.AddTriangleColor(rightCell.VertexColor);
            }
        }

        /// <summary>
        /// Places the boundary on the begin–left side at fraction b = |1/(left − begin)| between
        /// the perturbed ends, then fans from right over it. Without a terraced left–right side,
        /// one triangle of left, right and boundary closes the gap.
        /// </summary>
        void TriangulateCornerCliffTerraces(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (
                leftCell.Elevation - beginCell.Elevation
                );
            if (b < 0) b = -b;

            Vector3 boundary = Vector3.Lerp(HexMetrics.Perturb(begin), HexMetrics.Perturb(left), b);
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, b);

            TriangulateBoundaryTriangle(right, rightCell, begin, beginCell, boundary, boundaryColor, left, leftCell);

            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Terrace)
            {
                TriangulateBoundaryTriangle(
                    left, leftCell,
                    right, rightCell,
                    boundary, boundaryColor,
                    begin, beginCell
                );
            }
            else
            {
                terrain.AddTriangleUnperturbed(HexMetrics.Perturb(left), HexMetrics.Perturb(right), boundary);
                terrain.AddTriangleColor(leftCell.VertexColor, rightCell.VertexColor, boundaryColor);
            }
        }

        /// <summary>
        /// The boundary is fixed at the begin–right midpoint at begin's height; b only sets its
        /// color. TriangulateBoundaryTriangleOnRightCliff builds the side toward left, and the rest
        /// closes like TriangulateCornerTerracesCliff_Right.
        /// </summary>
        void TriangulateCornerTerracesCliff_DONE(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (
                rightCell.Elevation - beginCell.Elevation
                );
            if (b < 0) b = -b;

            Vector3 boundary = Vector3.Lerp(begin, right, 0.5f);
            boundary.y = begin.y;
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            TriangulateBoundaryTriangleOnRightCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);

            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Terrace)
            {
                TriangulateBoundaryTriangle(left, leftCell, right, rightCell, boundary, boundaryColor, begin, beginCell);
            }
            else
            {
                Vector3 v3 = Vector3.Lerp(begin, right, .5f);

                Vector3 v1 = v3;
                Vector3 v2 = v3;
                v3.y = begin.y;
                v2.y = left.y;

                Vector3 v4 = Vector3.Lerp(left, right, .5f);
                v4.y = left.y;

                terrain.AddTriangle(left, v4, v2);
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3));

                Vector3 v5 = v1;
                v5.y = right.y;
                Vector3 v6 = v4;
                v6.y = right.y;

                terrain.AddQuad(v4, v2, v6, v5);
                terrain.AddQuadColor(leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3), rightCell.VertexColor, rightCell.VertexColor);

                terrain.AddTriangle(v5, v6, right);
                terrain.AddTriangleColor(rightCell.VertexColor);
            }
        }

        /// <summary>
        /// Boundary at the begin–right midpoint at begin's height, colored by b = |1/(right −
        /// begin)| toward right. After the cliff-side fan, two triangles link the boundary column
        /// to left and right: boundaryP takes the left cell's center height and leftP the right
        /// cell's. inverted selects the left-cliff fan and mirrors the winding.
        /// </summary>
        void TriangulateCornerTerracesCliffSlope(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell, bool inverted = false)
        {
            float b = 1f / (
                rightCell.Elevation - beginCell.Elevation
                );
            if (b < 0) b = -b;

            Vector3 boundary = Vector3.Lerp(begin, right, 0.5f);
            boundary.y = begin.y;
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            Vector3 boundaryP;
            Vector3 leftP;
            if (inverted)
            {
                TriangulateBoundaryTriangleOnLeftCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);
                boundaryP = boundary;
                leftP = boundary;
                boundaryP.y = leftCell.Position.y;
                leftP.y = rightCell.Position.y;

                terrain.AddTriangle(boundaryP, leftP, left);
                terrain.AddTriangleColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 0.5f), rightCell.VertexColor, leftCell.VertexColor);

                terrain.AddTriangle(leftP, right, left);
                terrain.AddTriangleColor(rightCell.VertexColor, rightCell.VertexColor, leftCell.VertexColor);
            }
            else
            {
                TriangulateBoundaryTriangleOnRightCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);
                boundaryP = boundary;
                leftP = boundary;
                boundaryP.y = leftCell.Position.y;
                leftP.y = rightCell.Position.y;

                terrain.AddTriangle(boundaryP, left, leftP);
                terrain.AddTriangleColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 0.5f), leftCell.VertexColor, rightCell.VertexColor);

                terrain.AddTriangle(leftP, left, right);
                terrain.AddTriangleColor(rightCell.VertexColor, leftCell.VertexColor, rightCell.VertexColor);
            }
        }

        /// <summary>
        /// top and mid are the terraced pair and bot is the cell below both. v1 and v2 are the
        /// midpoints of top–bot and mid–bot, held at top's and mid's heights. startP1 and startP2
        /// are the same points at bot's height, and v3 lies between v1 and v2 at bot's height. Four
        /// triangles after the loop close the walls down to bot.
        /// </summary>
        void TriangulateCornerTerracesCliffCliff(Vector3 top, HexCell topCell, Vector3 mid, HexCell midCell, Vector3 bot, HexCell botCell)
        {
            Vector3 v1, v2;

            v1 = Vector3.Lerp(top, bot, 0.5f);
            v2 = Vector3.Lerp(mid, bot, 0.5f);

            Vector3 startP1 = v1;
            Vector3 startP2 = v2;
            v1.y = top.y;
            v2.y = mid.y;
            startP1.y = bot.y;
            startP2.y = bot.y;

            Vector3 v3 = Vector3.Lerp(v1, v2, 0.5f);
            v3.y = bot.y;

            // Each pass i adds a band between steps i and i+1 on both terraced lines, top–mid and
            // v1–v2, plus a triangle from the v1–v2 line down to v3. The band's color pair is
            // reused for that triangle together with bot's color.
            for (int i = 0; i < HexMetrics.terraceSteps; i++)
            {
                Vector3 v4 = HexMetrics.TerraceLerp(top, mid, i, false);
                Vector3 v5 = HexMetrics.TerraceLerp(top, mid, i + 1, false);
                Vector3 v6 = HexMetrics.TerraceLerp(v1, v2, i, false);
                Vector3 v7 = HexMetrics.TerraceLerp(v1, v2, i + 1, false);

                terrain.AddQuad(v4, v6, v5, v7);
                terrain.AddTriangle(v6, v7, v3);

                terrain.AddQuadColor(HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i),
                    HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i + 1));
                terrain.AddTriangleColor(HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i),
                    HexMetrics.TerraceLerp(topCell.VertexColor, midCell.VertexColor, i + 1),
                    botCell.VertexColor
                    );
            }

            terrain.AddTriangle(v1, v3, startP1);
            terrain.AddTriangleColor(topCell.VertexColor, botCell.VertexColor, botCell.VertexColor);

            terrain.AddTriangle(v2, startP2, v3);
            terrain.AddTriangleColor(midCell.VertexColor, botCell.VertexColor, botCell.VertexColor);

            terrain.AddTriangle(startP1, v3, bot);
            terrain.AddTriangleColor(botCell.VertexColor);

            terrain.AddTriangle(startP2, bot, v3);
            terrain.AddTriangleColor(botCell.VertexColor);
        }

        /// <summary>
        /// left and right are the terraced pair and bot is the third cell. shouldInvert is true
        /// when left is higher; terraceBegin is then left, otherwise right, so terraces start at
        /// the higher cell, or at right when levels tie. The column stands at the terraceBegin–bot
        /// midpoint, from boundaryP1 at terraceBegin's height to boundaryP2 at bot's height.
        /// </summary>
        void TriangulateCornerTerracesCliffSlope(Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell, Vector3 bot, HexCell botCell)
        {
            bool shouldInvert = leftCell.Elevation > rightCell.Elevation;

            Vector3 terraceBegin, terraceEnd;
            HexCell beginCell, endCell;
            if (shouldInvert)
            {
                terraceBegin = left;
                beginCell = leftCell;

                terraceEnd = right;
                endCell = rightCell;
            }
            else
            {
                terraceBegin = right;
                beginCell = rightCell;

                terraceEnd = left;
                endCell = leftCell;
            }

            Vector3 boundary = Vector3.Lerp(terraceBegin, bot, 0.5f);

            Vector3 boundaryP1 = boundary;
            Vector3 boundaryP2 = boundary;
            boundaryP1.y = terraceBegin.y;
            boundaryP2.y = bot.y;

            float distance = 0.2f;

            // Each pass pairs terrace steps with column points at fractions i × 0.2 and (i+1) ×
            // 0.2; shouldInvert swaps which index goes first, flipping the winding. Example: i = 2
            // uses fractions 0.4 and 0.6.
            for (int i = 0; i < HexMetrics.terraceSteps; i++)
            {
                Vector3 v1 = HexMetrics.TerraceLerp(terraceBegin, terraceEnd, shouldInvert ? i : i + 1, false);
                Vector3 v2 = Vector3.Lerp(boundaryP1, boundaryP2, shouldInvert ? i * distance : (i + 1) * distance);

                Vector3 v3 = HexMetrics.TerraceLerp(terraceBegin, terraceEnd, shouldInvert ? i + 1 : i, false);
                Vector3 v4 = Vector3.Lerp(boundaryP1, boundaryP2, shouldInvert ? (i + 1) * distance : i * distance);

                terrain.AddQuad(v1, v2, v3, v4);

                terrain.AddQuadColor(
                    HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, shouldInvert ? i : i + 1),
                    Color.Lerp(beginCell.VertexColor, botCell.VertexColor, shouldInvert ? i * distance : (i + 1) * distance),
                    HexMetrics.TerraceLerp(beginCell.VertexColor, endCell.VertexColor, shouldInvert ? i + 1 : i),
                    Color.Lerp(beginCell.VertexColor, botCell.VertexColor, shouldInvert ? (i + 1) * distance : i * distance)
                );
            }

            // The closing triangle runs from bot and terraceEnd to the foot of the column, ordered
            // by shouldInvert to keep the winding consistent.
            terrain.AddTriangle(
                shouldInvert ? terraceEnd : bot,
                shouldInvert ? bot : terraceEnd,
                boundaryP2);
            terrain.AddTriangleColor(
                shouldInvert ? endCell.VertexColor : botCell.VertexColor,
                shouldInvert ? botCell.VertexColor : endCell.VertexColor,
                botCell.VertexColor);
        }

        /// <summary>
        /// A flat corner is split with points at 1/3 and 2/3 on each side: a small triangle at each
        /// corner and two quads across the middle, so it meets the three-band flat bridges.
        /// </summary>
        void TriangulateCornerSubdivided(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            Vector3 beginLeft1 = Vector3.Lerp(begin, left, 1f / 3);
            Color beginLeftC1 = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, 1f / 3);

            Vector3 beginLeft2 = Vector3.Lerp(begin, left, 2f / 3);
            Color beginLeftC2 = Color.Lerp(beginCell.VertexColor, leftCell.VertexColor, 2f / 3);

            Vector3 beginRight1 = Vector3.Lerp(begin, right, 1f / 3);
            Color beginRightC1 = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3);

            Vector3 beginRight2 = Vector3.Lerp(begin, right, 2f / 3);
            Color beginRightC2 = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 2f / 3);

            Vector3 leftRight1 = Vector3.Lerp(left, right, 1f / 3);
            Color leftRightC1 = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 1f / 3);

            Vector3 leftRight2 = Vector3.Lerp(left, right, 2f / 3);
            Color leftRightC2 = Color.Lerp(leftCell.VertexColor, rightCell.VertexColor, 2f / 3);


            terrain.AddTriangle(begin, beginLeft1, beginRight1);
            terrain.AddTriangleColor(beginCell.VertexColor, beginLeftC1, beginRightC1);

            terrain.AddTriangle(left, leftRight1, beginLeft2);
            terrain.AddTriangleColor(leftCell.VertexColor, leftRightC1, beginLeftC2);

            terrain.AddTriangle(right, beginRight2, leftRight2);
            terrain.AddTriangleColor(rightCell.VertexColor, beginRightC2, leftRightC2);

            terrain.AddQuad(beginRight1, beginRight2, beginLeft1, beginLeft2);
            terrain.AddQuadColor(beginRightC1, beginRightC2, beginLeftC1, beginLeftC2);

            terrain.AddQuad(beginRight2, leftRight2, beginLeft2, leftRight1);
            terrain.AddQuadColor(beginRightC2, leftRightC2, beginLeftC2, leftRightC1);
        }

        /// <summary>
        /// Mirror of TriangulateCornerTerracesCliff_DONE. The fan toward left comes from
        /// TriangulateBoundaryTriangleOnLeftCliff, and the wall lists its vertices in reversed
        /// order.
        /// </summary>
        void TriangulateCornerCliffTerraces_DONE(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell)
        {
            float b = 1f / (
                rightCell.Elevation - beginCell.Elevation
                );
            if (b < 0) b = -b;

            Vector3 boundary = Vector3.Lerp(begin, right, 0.5f);
            boundary.y = begin.y;
            Color boundaryColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, b);

            TriangulateBoundaryTriangleOnLeftCliff(begin, beginCell, left, leftCell, right, rightCell, boundary, boundaryColor);

            if (leftCell.GetEdgeType(rightCell) == HexEdgeType.Terrace)
            {
                TriangulateBoundaryTriangle(left, leftCell, right, rightCell, boundary, boundaryColor, begin, beginCell);
            }
            else
            {
                Vector3 v3 = Vector3.Lerp(begin, right, .5f);

                Vector3 v1 = v3;
                Vector3 v2 = v3;
                v3.y = begin.y;
                v2.y = left.y;

                Vector3 v4 = Vector3.Lerp(left, right, .5f);
                v4.y = left.y;

                terrain.AddTriangle(v4, left, v2);
                terrain.AddTriangleColor(leftCell.VertexColor, leftCell.VertexColor, Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3));

                Vector3 v5 = v1;
                v5.y = right.y;
                Vector3 v6 = v4;
                v6.y = right.y;

                terrain.AddQuad(v2, v4, v5, v6);
                terrain.AddQuadColor(Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / 3), leftCell.VertexColor, rightCell.VertexColor, rightCell.VertexColor);

                terrain.AddTriangle(v6, v5, right);
                terrain.AddTriangleColor(rightCell.VertexColor);

            }
        }

        /// <summary>
        /// Fans terrace steps from begin toward left against a vertical column at the boundary's x
        /// and z. boundaryP1 keeps the boundary as passed, while the working copy starts at begin's
        /// height and rises to step i's height on each pass. inverted swaps vertex order in every
        /// triangle.
        /// </summary>
        void TriangulateBoundaryTriangle(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 boundary, Color boundaryColor, Vector3 right, HexCell rightCell, bool inverted = false)
        {
            Vector3 boundaryP1 = boundary;
            boundary.y = begin.y;

            if (!inverted)
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(begin),
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false)),
                    boundary);
                terrain.AddTriangleColor(beginCell.VertexColor,
                    HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1),
                    boundaryColor);
            }
            else
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(begin),
                    boundary,
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false))
                );
                terrain.AddTriangleColor(beginCell.VertexColor,
                    boundaryColor,
                    HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1)
                );
            }

            Vector3 firstPoint = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false));
            Color firstPointColor = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);

            // For i from 2 to terraceSteps−1, each pass adds the triangle between steps i−1 and i
            // and the column point. Even i also add a column triangle between the heights of steps
            // i−1 and i−2.
            for (int i = 2; i < HexMetrics.terraceSteps; i++)
            {
                Vector3 lastPoint = firstPoint;
                Color lastPointColor = firstPointColor;

                boundary.y = HexMetrics.TerraceLerp(begin, left, i, false).y;
                firstPoint = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i, false));
                firstPointColor = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);

                // Example: i = 2 fails i % 4 == 0 and uses step 1's point (lastPoint) as the third
                // vertex. i = 4 passes it and uses the perturbed step 2 point.
                if (i % 2 == 0)
                {
                    Vector3 boundaryF1 = boundaryP1;
                    boundaryF1.y = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 1, false)).y;

                    Vector3 boundaryF2 = boundaryP1;
                    boundaryF2.y = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 2, false)).y;

                    if (!inverted)
                    {
                        terrain.AddTriangleUnperturbed(
                            boundaryF1, boundaryF2, (i % 4 == 0) ? HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 2, false)) : lastPoint);
                        terrain.AddTriangleColor(
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i-1),
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i-2),
                            (i % 4 == 0) ? HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i - 2) : lastPointColor);
                    }
                    else
                    {
                        terrain.AddTriangleUnperturbed(
                            boundaryF2, boundaryF1, (i % 4 == 0) ? HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i - 2, false)) : lastPoint);
                        terrain.AddTriangleColor(
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i-2),
                            HexMetrics.TerraceLerp(boundaryColor, leftCell.VertexColor, i-1),
                            (i % 4 == 0) ? HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i - 2) : lastPointColor);
                    }

                }

                if (!inverted)
                {
                    terrain.AddTriangleUnperturbed(
                    lastPoint, firstPoint, boundary);
                    terrain.AddTriangleColor(lastPointColor, firstPointColor, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i));
                }
                else
                {
                    terrain.AddTriangleUnperturbed(
                    firstPoint, lastPoint, boundary);
                    terrain.AddTriangleColor(firstPointColor, lastPointColor, HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i));
                }
            }

            // The closing pair uses column heights at fixed steps 4 and 5 and the step 4 point on
            // begin–left, whatever terraceSteps is.
            Vector3 nextPoint = boundaryP1;
            Vector3 backPoint = boundaryP1;
            nextPoint.y = HexMetrics.TerraceLerp(begin, left, 4, false).y;
            Color nextPointColor = HexMetrics.TerraceLerp(beginCell.VertexColor, boundaryColor, 4);

            backPoint.y = HexMetrics.TerraceLerp(begin, left, 5, false).y;
            Color backPointColor = HexMetrics.TerraceLerp(beginCell.VertexColor, boundaryColor, 5);

            if (!inverted)
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    backPoint,
                    nextPoint
                );

                terrain.AddTriangleColor(
                    leftCell.VertexColor,
                    backPointColor,
                    nextPointColor
                );

                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    nextPoint,
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 4, false))
                );
                terrain.AddTriangleColor(
                    leftCell.VertexColor,
                    nextPointColor,
                    HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 4)
                );
            }
            else
            {
                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    nextPoint,
                    backPoint
                );

                terrain.AddTriangleColor(
                    leftCell.VertexColor,
                    nextPointColor,
                    backPointColor
                );

                terrain.AddTriangleUnperturbed(
                    HexMetrics.Perturb(left),
                    HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 4, false)),
                    nextPoint
                );
                terrain.AddTriangleColor(
                    leftCell.VertexColor,
                    HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 4),
                    nextPointColor
                );
            }
        }


        /// <summary>
        /// Fans terrace steps from begin toward left against a cliff column at cliffEdgeTop.
        /// lastPoint takes the previous step's height on each pass. Even passes add a column
        /// triangle, and pass i = 4 adds one dropped to left's height. bottomCliffEdge is the
        /// perturbed top at left's height, and it closes the fan with the final step and left.
        /// </summary>
        void TriangulateBoundaryTriangleOnRightCliff(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell, Vector3 cliffEdgeTop, Color cliffEdgeTopColor)
        {
            Vector3 bottomCliffEdge = HexMetrics.Perturb(cliffEdgeTop);
            bottomCliffEdge.y = left.y;
            // Color.Lerp clamps t to [0, 1]. With begin 3 and right 1 the blend is 1/2, while a
            // negative difference clamps to 0, giving the begin color.
            Color bottomCliffEdgeColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / (beginCell.Elevation - rightCell.Elevation));

            Vector3 lastPoint = HexMetrics.Perturb(cliffEdgeTop);
            Vector3 firstPoint = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false));
            Color firstColor = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);

            // Start
            terrain.AddTriangleUnperturbed(
                HexMetrics.Perturb(begin),
                firstPoint,
                HexMetrics.Perturb(cliffEdgeTop)
            );

            terrain.AddTriangleColor(
                beginCell.VertexColor,
                firstColor,
                cliffEdgeTopColor
            );
            // End of start

            for (int i = 2; i < HexMetrics.terraceSteps; i++)
            {
                Vector3 rerferenceFirstPoint = firstPoint;
                Color rerferenceFirstPointColor = firstColor;
                Vector3 rereferenceLastPoint = lastPoint;

                firstPoint = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i, false));
                firstColor = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);
                lastPoint.y = rerferenceFirstPoint.y;

                if (i % 2 == 0)
                {
                    terrain.AddTriangleUnperturbed(lastPoint, rereferenceLastPoint, rerferenceFirstPoint);
                    // At i = 2, 1/(i − 2f) is 1/0, which is +∞ in float and clamps to 1, giving
                    // the bottom color. At i = 4 the two factors are 1/3 and 1/2.
                    terrain.AddTriangleColor(
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 1f)),
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 2f)),
                        rerferenceFirstPointColor);
                }

                if (i == 4)
                {
                    rereferenceLastPoint.y = left.y;

                    terrain.AddTriangleUnperturbed(
                        rereferenceLastPoint,
                        lastPoint,
                        firstPoint
                    );
                    terrain.AddTriangleColor(
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 1f)),
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 2f)),
                        leftCell.VertexColor);
                }

                terrain.AddTriangleUnperturbed(
                rerferenceFirstPoint, firstPoint, lastPoint
                );
                terrain.AddTriangleColor(rerferenceFirstPointColor, firstColor, cliffEdgeTopColor);
            }

            terrain.AddTriangleUnperturbed(
                firstPoint,
                HexMetrics.Perturb(left),
                bottomCliffEdge
            );
            terrain.AddTriangleColor(firstColor, leftCell.VertexColor, bottomCliffEdgeColor);


        }

        /// <summary>
        /// Mirror of TriangulateBoundaryTriangleOnRightCliff with every triangle's winding
        /// reversed, used where the cliff lies on the other side.
        /// </summary>
        void TriangulateBoundaryTriangleOnLeftCliff(Vector3 begin, HexCell beginCell, Vector3 left, HexCell leftCell, Vector3 right, HexCell rightCell, Vector3 cliffEdgeTop, Color cliffEdgeTopColor)
        {
            Vector3 bottomCliffEdge = HexMetrics.Perturb(cliffEdgeTop);
            bottomCliffEdge.y = left.y;
            Color bottomCliffEdgeColor = Color.Lerp(beginCell.VertexColor, rightCell.VertexColor, 1f / (beginCell.Elevation - rightCell.Elevation));

            Vector3 lastPoint = HexMetrics.Perturb(cliffEdgeTop);
            Vector3 firstPoint = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, 1, false));
            Color firstColor = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, 1);

            // Start
            terrain.AddTriangleUnperturbed(
                firstPoint,
                HexMetrics.Perturb(begin),
                HexMetrics.Perturb(cliffEdgeTop)
            );

            terrain.AddTriangleColor(
                firstColor,
                beginCell.VertexColor,
                cliffEdgeTopColor
            );
            // End of start

            for (int i = 2; i < HexMetrics.terraceSteps; i++)
            {
                Vector3 rerferenceFirstPoint = firstPoint;
                Color rerferenceFirstPointColor = firstColor;
                Vector3 rereferenceLastPoint = lastPoint;

                firstPoint = HexMetrics.Perturb(HexMetrics.TerraceLerp(begin, left, i, false));
                firstColor = HexMetrics.TerraceLerp(beginCell.VertexColor, leftCell.VertexColor, i);
                lastPoint.y = rerferenceFirstPoint.y;

                if (i % 2 == 0)
                {
                    terrain.AddTriangleUnperturbed(lastPoint, rerferenceFirstPoint, rereferenceLastPoint);
                    terrain.AddTriangleColor(
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 1f)),
                        rerferenceFirstPointColor,
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 2f)));
                }

                if (i == 4)
                {
                    rereferenceLastPoint.y = left.y;

                    terrain.AddTriangleUnperturbed(
                        rereferenceLastPoint,
                        firstPoint,
                        lastPoint
                    );
                    terrain.AddTriangleColor(
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 1f)),
                        leftCell.VertexColor,
                        Color.Lerp(cliffEdgeTopColor, bottomCliffEdgeColor, 1 / (i - 2f)));
                }

                terrain.AddTriangleUnperturbed(
                firstPoint, rerferenceFirstPoint, lastPoint
                );
                terrain.AddTriangleColor(firstColor, rerferenceFirstPointColor, cliffEdgeTopColor);
            }

            terrain.AddTriangleUnperturbed(
                HexMetrics.Perturb(left),
                firstPoint,
                bottomCliffEdge
            );
            terrain.AddTriangleColor(leftCell.VertexColor, firstColor, bottomCliffEdgeColor);
        }

        /// <summary>
        /// simpleTriangle draws one triangle straight to v1 and v5, skipping the inner vertices.
        /// Otherwise four triangles follow the subdivided edge, so they meet strips built on the
        /// same EdgeVertices. Every triangle takes the one color.
        /// </summary>
        void TriangulateEdgeFan(Vector3 center, EdgeVertices edge, Color color, bool unperturbed = false, bool simpleTriangle = false)
        {
            if (simpleTriangle)
            {
                terrain.AddTriangle(center, edge.v1, edge.v5);
                terrain.AddTriangleColor(color);
            }
            else
            {
                terrain.AddTriangle(center, edge.v1, edge.v2);
                terrain.AddTriangleColor(color);

                terrain.AddTriangle(center, edge.v2, edge.v3);
                terrain.AddTriangleColor(color);

                terrain.AddTriangle(center, edge.v3, edge.v4);
                terrain.AddTriangleColor(color);

                terrain.AddTriangle(center, edge.v4, edge.v5);
                terrain.AddTriangleColor(color);
            }
        }

        /// <summary>
        /// The outer vertices v1 and v5 keep the cell color and v2–v4 take the water biome color.
        /// This matches TriangulateEdgeStripWithRiver, so the channel color runs on through the
        /// fan.
        /// </summary>
        void TriangulateEdgeFanWithRiver(Vector3 center, EdgeVertices edge, Color color)
        {
            terrain.AddTriangle(center, edge.v1, edge.v2);
            terrain.AddTriangleColor(color, color, MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));

            terrain.AddTriangle(center, edge.v2, edge.v3);
            terrain.AddTriangleColor(color, MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));

            terrain.AddTriangle(center, edge.v3, edge.v4);
            terrain.AddTriangleColor(color, MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));

            terrain.AddTriangle(center, edge.v4, edge.v5);
            terrain.AddTriangleColor(color, MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), color);
        }

        /// <summary>
        /// Four quads between matching vertices of two edges, each given the color pair c1, c2.
        /// </summary>
        void TriangulateEdgeStrip(EdgeVertices e1, Color c1, EdgeVertices e2, Color c2)
        {
            terrain.AddQuad(e1.v1, e1.v2, e2.v1, e2.v2);
            terrain.AddQuadColor(c1, c2);

            terrain.AddQuad(e1.v2, e1.v3, e2.v2, e2.v3);
            terrain.AddQuadColor(c1, c2);

            terrain.AddQuad(e1.v3, e1.v4, e2.v3, e2.v4);
            terrain.AddQuadColor(c1, c2);

            terrain.AddQuad(e1.v4, e1.v5, e2.v4, e2.v5);
            terrain.AddQuadColor(c1, c2);
        }

        /// <summary>
        /// Each quad lists its vertices as e1.a, e1.b, e2.a, e2.b. The four-color calls therefore
        /// put land colors on v1 and v5 and water on the inner vertices, and the two middle quads
        /// are entirely water.
        /// </summary>
        void TriangulateEdgeStripWithRiver(EdgeVertices e1, Color c1, EdgeVertices e2, Color c2)
        {
            Color riverColor = MapBiomes.GetBiomeVertexColor(HexCellBiome.Water);

            terrain.AddQuad(
                e1.v1, e1.v2, e2.v1, e2.v2
            );
            terrain.AddQuadColor(
                c1, riverColor, c2, riverColor);


            terrain.AddQuad(
                e1.v2, e1.v3, e2.v2, e2.v3
            );
            terrain.AddQuadColor(
                riverColor
            );

            terrain.AddQuad(
                e1.v3, e1.v4, e2.v3, e2.v4
            );
            terrain.AddQuadColor(
                riverColor
            );

            terrain.AddQuad(
                e1.v4, e1.v5, e2.v4, e2.v5
            );
            terrain.AddQuadColor(
                riverColor, c1, riverColor, c2
            );
        }

        /// <summary>
        /// Perturbs only the e1 side and passes the e2 vertices through without perturbation.
        /// </summary>
        void TriangulateEdgeStripToUnperturbed(EdgeVertices e1, Color c1, EdgeVertices e2, Color c2)
        {
            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v1), HexMetrics.Perturb(e1.v2), e2.v1, e2.v2);
            terrain.AddQuadColor(c1, c2);

            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v2), HexMetrics.Perturb(e1.v3), e2.v2, e2.v3);
            terrain.AddQuadColor(c1, c2);

            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v3), HexMetrics.Perturb(e1.v4), e2.v3, e2.v4);
            terrain.AddQuadColor(c1, c2);

            terrain.AddQuadUnperturbed(HexMetrics.Perturb(e1.v4), HexMetrics.Perturb(e1.v5), e2.v4, e2.v5);
            terrain.AddQuadColor(c1, c2);
        }

        /// <summary>
        /// Shapes the channel in a cell the river passes through, by where the other river edge
        /// lies relative to direction. centerL and centerR are the channel banks near the center,
        /// and m is the edge halfway out. center becomes the banks' midpoint at stream-bed height.
        /// Quads and triangles between e, m and the banks are water inside the channel and land at
        /// the outer vertices.
        /// </summary>
        void TriangulateWithRiver(HexDirection direction, HexCell cell, Vector3 center, EdgeVertices e)
        {
            Vector3 centerL, centerR;
            EdgeVertices m;
            Color waterColor = MapBiomes.GetBiomeVertexColor(HexCellBiome.Water);

            if (cell.HasRiverThroughEdge(direction.Opposite()))
            {
                // Straight river: the banks move a quarter of the way toward the previous and next
                // solid corners.
                centerL = center + HexMetrics.GetFirstSolidCorner(direction.Previous()) * 0.25f;
                centerR = center + HexMetrics.GetSecondSolidCorner(direction.Next()) * 0.25f;
                m = new(
                    Vector3.Lerp(centerL, e.v1, 0.5f),
                    Vector3.Lerp(centerR, e.v5, 0.5f),
                    1f / 6
                );
            }
            else if (cell.HasRiverThroughEdge(direction.Next()))
            {
                // Sharp turn to the next edge: both banks lie on the line from center to e.v5, at
                // 1/4 and 3/4. m runs from a point pushed back from e.v5 to e.v5, then m.v1 is
                // reset to halfway along e.v1–center. The extra triangle covers the land between
                // the cell center, m.v1 and the bank.
                centerL = Vector3.Lerp(center, e.v5, 0.25f);
                centerR = Vector3.Lerp(center, e.v5, 0.75f);

                float distance = Vector3.Distance(cell.Position, e.v1);
                Vector3 v5PushedBack = (Vector3.Lerp(cell.Position, e.v1, 0.5f) - e.v5).normalized * (distance) + e.v5;
                m = new(v5PushedBack, e.v5);
                m.v1 = Vector3.Lerp(e.v1, cell.Position, 0.5f);

                terrain.AddTriangle(cell.Position, m.v1, Vector3.Lerp(cell.Position, e.v5, 0.25f));
                terrain.AddTriangleColor(cell.VertexColor, cell.VertexColor, waterColor);
            }
            else if (cell.HasRiverThroughEdge(direction.Previous()))
            {
                // Mirror of the case above for a sharp turn to the previous edge: it uses e.v1 and
                // resets m.v5.
                centerL = Vector3.Lerp(center, e.v1, 0.75f);
                centerR = Vector3.Lerp(center, e.v1, 0.25f);

                float distance = Vector3.Distance(cell.Position, e.v5);
                Vector3 v1PushedBack = (Vector3.Lerp(cell.Position, e.v5, 0.5f) - e.v1).normalized * (distance) + e.v1;
                m = new(e.v1, v1PushedBack);
                m.v5 = Vector3.Lerp(cell.Position, e.v5, 0.5f);

                terrain.AddTriangle(cell.Position, Vector3.Lerp(cell.Position, e.v1, 0.25f), m.v5);
                terrain.AddTriangleColor(cell.VertexColor, waterColor, cell.VertexColor);
            }
            else if (cell.HasRiverThroughEdge(direction.Next2()))
            {
                // Gentle bend toward Next2: the left bank stays at the center and the right bank
                // moves toward the middle of the next solid edge by 0.5 × innerToOuter.
                centerL = center;
                centerR = center + HexMetrics.GetSolidEdgeMiddle(direction.Next()) * (0.5f * HexMetrics.innerToOuter);
                m = new(
                    Vector3.Lerp(centerL, e.v1, 0.5f),
                    Vector3.Lerp(centerR, e.v5, 0.5f),
                    1f / 6
                );
            }
            else
            {
                // The four other river edges are excluded above, so this covers a bend toward
                // Previous2, mirroring the Next2 case.
                centerL = center + HexMetrics.GetSolidEdgeMiddle(direction.Previous()) * (0.5f * HexMetrics.innerToOuter);
                centerR = center;
                m = new(
                    Vector3.Lerp(centerL, e.v1, 0.5f),
                    Vector3.Lerp(centerR, e.v5, 0.5f),
                    1f / 6
                );
            }

            // Both the new center and m.v3 drop to e.v3's stream-bed height, so the channel floor
            // is level along its middle.
            center = Vector3.Lerp(centerL, centerR, 0.5f);

            m.v3.y = center.y = e.v3.y;

            terrain.AddQuad(e.v4, m.v4, e.v5, m.v5);
            terrain.AddQuadColor(waterColor, waterColor, cell.VertexColor, cell.VertexColor);
            terrain.AddQuad(e.v3, m.v3, e.v4, m.v4);
            terrain.AddQuadColor(waterColor);
            terrain.AddQuad(e.v2, m.v2, e.v3, m.v3);
            terrain.AddQuadColor(waterColor);
            terrain.AddQuad(e.v1, m.v1, e.v2, m.v2);
            terrain.AddQuadColor(cell.VertexColor, cell.VertexColor, waterColor, waterColor);
            terrain.AddTriangle(centerL, m.v1, m.v2);
            terrain.AddTriangleColor(MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), cell.VertexColor, MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));
            terrain.AddQuad(centerL, center, m.v2, m.v3);
            terrain.AddQuadColor(MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));
            terrain.AddQuad(center, centerR, m.v3, m.v4);
            terrain.AddQuadColor(MapBiomes.GetBiomeVertexColor(HexCellBiome.Water));
            terrain.AddTriangle(centerR, m.v4, m.v5);
            terrain.AddTriangleColor(MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), MapBiomes.GetBiomeVertexColor(HexCellBiome.Water), cell.VertexColor);

            // Both branches emit the same two river-surface quads at the cell's river surface,
            // with V offsets 0.4 and 0.6. The surface is left out only when the neighbor across
            // this edge is above water and this cell is underwater. reversed is set when the river
            // enters through this edge.
            if (cell.GetNeighbor(direction)!.IsUnderwater)
            {
                bool reversed = cell.IncomingRiver == direction;

                TriangulateRiverQuad(
                    centerL, centerR, m.v2, m.v4,
                    cell.RiverSurfaceY,
                    0.4f, reversed);
                TriangulateRiverQuad(
                    m.v2, m.v4, e.v2, e.v4,
                     cell.RiverSurfaceY,
                    0.6f, reversed);
            }
            else
            {
                if (!cell.IsUnderwater)
                {
                    bool reversed = cell.IncomingRiver == direction;
                    TriangulateRiverQuad(centerL, centerR, m.v2, m.v4, cell.RiverSurfaceY, 0.4f, reversed);
                    TriangulateRiverQuad(m.v2, m.v4, e.v2, e.v4, cell.RiverSurfaceY, 0.6f, reversed);
                }
            }
        }

        /// <summary>
        /// m is the edge halfway between center and e, with its middle vertex at e.v3's stream-bed
        /// height. The outer ring uses the river strip and the inner part the river fan, so the
        /// channel color reaches the center. An above-water cell then gets a surface quad from m to
        /// e and a triangle at the center. reversed follows HasIncomingRiver, mirroring V for a
        /// cell the river flows into.
        /// </summary>
        void TriangulateWithRiverBeginOrEnd(HexDirection direction, HexCell cell, Vector3 center, EdgeVertices e)
        {
            EdgeVertices m = new(Vector3.Lerp(center, e.v1, 0.5f),
                Vector3.Lerp(center, e.v5, 0.5f));
            m.v3.y = e.v3.y;

            TriangulateEdgeStripWithRiver(m, cell.VertexColor, e, cell.VertexColor);

            TriangulateEdgeFanWithRiver(center, m, cell.VertexColor);

            if (!cell.IsUnderwater)
            {
                bool reversed = cell.HasIncomingRiver;
                TriangulateRiverQuad(m.v2, m.v4, e.v2, e.v4, cell.RiverSurfaceY, 0.6f, reversed);

                // The chained assignment sets all three triangle vertices to the river surface.
                // Each reversed state then picks a fixed UV triple.
                center.y = m.v2.y = m.v4.y = cell.RiverSurfaceY;
                rivers.AddTriangle(center, m.v2, m.v4);
                if (reversed)
                {
                    rivers.AddTriangleUV(new Vector2(0.5f, 0.4f), new Vector2(1, 0.2f), new Vector2(0, 0.2f));
                }
                else
                {
                    rivers.AddTriangleUV(new Vector2(0.5f, 0.4f), new Vector2(0, 0.6f), new Vector2(1, 0.6f));
                }
            }
        }

        /// <summary>
        /// Pulls the wedge's center away from the channel before building the strip and fan. River
        /// on both Next and Previous pushes it toward the middle of this edge. River on Next with
        /// Previous2 shifts it a quarter toward the first solid corner, and river on Previous with
        /// Next2 a quarter toward the second. In any other layout the center stays put.
        /// </summary>
        void TriangulateAdjacentToRiver(HexDirection direction, HexCell cell, Vector3 center, EdgeVertices e)
        {
            if (cell.HasRiverThroughEdge(direction.Next()))
            {
                if (cell.HasRiverThroughEdge(direction.Previous()))
                {
                    center += HexMetrics.GetSolidEdgeMiddle(direction) * (0.5f * HexMetrics.innerToOuter);

                }
                else if (cell.HasRiverThroughEdge(direction.Previous2()))
                {
                    center += HexMetrics.GetFirstSolidCorner(direction) * 0.25f;
                }
            }
            else if (cell.HasRiverThroughEdge(direction.Previous()) && cell.HasRiverThroughEdge(direction.Next2()))
            {
                center += HexMetrics.GetSecondSolidCorner(direction) * 0.25f;
            }

            EdgeVertices m = new(
                Vector3.Lerp(center, e.v1, 0.5f),
                Vector3.Lerp(center, e.v5, 0.5f)
            );

            TriangulateEdgeStrip(m, cell.VertexColor, e, cell.VertexColor);
            TriangulateEdgeFan(center, m, cell.VertexColor);
        }

        /// <summary>
        /// Level river quad: both ends share the height y.
        /// </summary>
        void TriangulateRiverQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float y, float v, bool reversed)
        {
            TriangulateRiverQuad(v1, v2, v3, v4, y, y, v, reversed);
        }

        /// <summary>
        /// Forwards unchanged to the two-height overload.
        /// </summary>
        void TriangulateRiverQuadSloped(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float yStart, float yEnd, float v, bool reversed)
        {
            TriangulateRiverQuad(v1, v2, v3, v4, yStart, yEnd, v, reversed);
        }

        /// <summary>
        /// Sets the first two vertices to y1 and the last two to y2, then adds UVs. The four UV
        /// arguments are 0, 1, v, v + 0.2 normally and 1, 0, 0.8 − v, 0.6 − v when reversed.
        /// Example: v = 0.6 gives 0.6 and 0.8 normally but 0.2 and 0.0 reversed. v = 0.8 gives 0.8
        /// and 1.0 versus 0.0 and −0.2.
        /// </summary>
        void TriangulateRiverQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float y1, float y2, float v, bool reversed)
        {
            v1.y = v2.y = y1;
            v3.y = v4.y = y2;

            rivers.AddQuad(v1, v2, v3, v4);
            if (reversed)
            {
                rivers.AddQuadUV(1f, 0f, 0.8f - v, 0.6f - v);
            }
            else
            {
                rivers.AddQuadUV(0f, 1f, v, v + 0.2f);
            }
        }

        /// <summary>
        /// Draws one water triangle from the surface-height center to this direction's two water
        /// corners, and nothing when neighbor is null. Bush blocker cells are colored green and all
        /// others blue; every water builder here uses that rule.
        /// </summary>
        void TriangulateOpenWater(HexDirection direction, HexCell cell, HexCell neighbor, Vector3 center)
        {
            if (cell != null && neighbor != null)
            {
                Vector3 c1 = center + HexMetrics.GetFirstWaterCorner(direction);
                Vector3 c2 = center + HexMetrics.GetSecondWaterCorner(direction);

                water.AddTriangle(center, c1, c2);
                if (cell.BlockerType == HexCellFeature.Bush)
                {
                    water.AddTriangleColor(Color.green);
                }
                else
                {
                    water.AddTriangleColor(Color.blue);
                }
            }
        }

        /// <summary>
        /// Three water triangles from the unmoved center for direction, Next and Previous, matching
        /// the three terrain wedges of the half-cell pattern. Their three colors follow in the same
        /// order.
        /// </summary>
        void TriangulateHalfCellWater(HexDirection direction, HexCell cell, HexCell neighbor, Vector3 center)
        {
            Vector3 c1 = center + HexMetrics.GetFirstWaterCorner(direction);
            Vector3 c2 = center + HexMetrics.GetSecondWaterCorner(direction);

            Vector3 c1n = center + HexMetrics.GetFirstWaterCorner(direction.Next());
            Vector3 c2n = center + HexMetrics.GetSecondWaterCorner(direction.Next());

            Vector3 c1p = center + HexMetrics.GetFirstWaterCorner(direction.Previous());
            Vector3 c2p = center + HexMetrics.GetSecondWaterCorner(direction.Previous());

            water.AddTriangle(center, c1, c2);
            water.AddTriangle(center, c1n, c2n);
            water.AddTriangle(center, c1p, c2p);

            if (cell.BlockerType == HexCellFeature.Bush)
            {
                water.AddTriangleColor(Color.green);
                water.AddTriangleColor(Color.green);
                water.AddTriangleColor(Color.green);
            }
            else
            {
                water.AddTriangleColor(Color.blue);
                water.AddTriangleColor(Color.blue);
                water.AddTriangleColor(Color.blue);
            }
        }

        /// <summary>
        /// Two water triangles for direction and Next around an apex halfway to Next's first water
        /// corner, at the water height the caller set on center. The terrain fan of the third-cell
        /// pattern uses the same apex rule with solid corners.
        /// </summary>
        void TriangulateThirdCellWater(HexDirection direction, HexCell cell, HexCell neighbor, Vector3 center)
        {
            Vector3 c1 = center + HexMetrics.GetFirstWaterCorner(direction);
            Vector3 c2 = center + HexMetrics.GetSecondWaterCorner(direction);

            Vector3 c1n = center + HexMetrics.GetFirstWaterCorner(direction.Next());
            Vector3 c2n = center + HexMetrics.GetSecondWaterCorner(direction.Next());

            // Center, with a capital C, is the moved apex; center still supplies its y, the water
            // surface height.
            Vector3 Center = cell.Position + HexMetrics.GetFirstWaterCorner(direction.Next()) / 2;
            Center.y = center.y;

            water.AddTriangle(Center, c1, c2);
            water.AddTriangle(Center, c1n, c2n);

            if (cell.BlockerType == HexCellFeature.Bush)
            {
                water.AddTriangleColor(Color.green);
                water.AddTriangleColor(Color.green);
            }
            else
            {
                water.AddTriangleColor(Color.blue);
                water.AddTriangleColor(Color.blue);
            }
        }

        /// <summary>
        /// A quad runs from this cell's two water corners to the neighbor's opposite solid corners.
        /// All neighbor-side points are held at this cell's water surface, so the water reaches the
        /// land cell's solid edge. Like the other water builders, it is colored green for bush
        /// cells and blue otherwise.
        /// </summary>
        public void TriangulateWaterCoast(HexDirection direction, HexCell cell, Vector3 center)
        {
            if (cell != null)
            {
                HexCell neighbor = cell.GetNeighbor(direction)!;
                if (neighbor != null)
                {
                    Vector3 v1 = neighbor.Position;
                    v1.y = cell.WaterSurfaceY;
                    Vector3 c1 = center + HexMetrics.GetFirstWaterCorner(direction);
                    Vector3 c2 = center + HexMetrics.GetSecondWaterCorner(direction);

                    Vector3 v2 = v1 + HexMetrics.GetFirstSolidCorner(direction.Opposite());
                    Vector3 v3 = v1 + HexMetrics.GetSecondSolidCorner(direction.Opposite());

                    water.AddQuad(c1, c2, v3, v2);

                    if (cell.BlockerType == HexCellFeature.Bush)
                    {
                        water.AddQuadColor(Color.green);
                    }
                    else
                    {
                        water.AddQuadColor(Color.blue);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the shore strip along this edge at water height. Lerp with t = 1 returns its
        /// second argument, so v3 and v4 both equal center. coast1 is the midpoint of the two shore
        /// corners, while coast2 and coast3 lie 0.7 of the way along the previous and next shore
        /// edges.
        /// </summary>
        void TriangulateWaterShore(HexDirection direction, HexCell cell, Vector3 center)
        {
            if (cell != null)
            {
                center.y = cell.WaterSurfaceY;
                
                Vector3 v1 = center + HexMetrics.GetFirstShoreCorner(direction);
                Vector3 v2 = center + HexMetrics.GetSecondShoreCorner(direction);
                Vector3 v3 = Vector3.Lerp(center + HexMetrics.GetFirstShoreCorner(direction), center, 1f);
                Vector3 v4 = Vector3.Lerp(center + HexMetrics.GetSecondShoreCorner(direction), center, 1f);

                Vector3 coast1 = Vector3.Lerp(v1, v2, 0.5f);
                Vector3 coast2 = Vector3.Lerp(center + HexMetrics.GetSecondShoreCorner(direction.Previous()), center + HexMetrics.GetFirstShoreCorner(direction.Previous()), 0.7f);
                Vector3 coast3 = Vector3.Lerp(center + HexMetrics.GetFirstShoreCorner(direction.Next()), center + HexMetrics.GetSecondShoreCorner(direction.Next()), 0.7f);

                // Three base triangles are added first. Each underwater neighbor on either side
                // then adds one more, and every branch below adds exactly as many UV triples as
                // triangles: five, four, four or three.
                waterShore.AddTriangle(v3, v1, coast1);
                waterShore.AddTriangle(coast1, v4, v3);
                waterShore.AddTriangle(v4, coast1, v2);

                HexCell previousNeighbor = cell.GetNeighbor(direction.Previous())!;
                HexCell nextNeighbor = cell.GetNeighbor(direction.Next())!;

                if (previousNeighbor != null && previousNeighbor.IsUnderwater && nextNeighbor != null && nextNeighbor.IsUnderwater)
                {
                    waterShore.AddTriangle(v1, v3, coast2);
                    waterShore.AddTriangle(v4, v2, coast3);
                    // With both neighbors underwater, the five UV triples follow the triangle
                    // order: the three base triangles, then the coast2 triangle, then the coast3
                    // triangle.
                    waterShore.AddTriangleUV(
                        new Vector2(0.25f, 0),
                        new Vector2(0f, 1f),
                        new Vector2(0.5f, 1f));
                    waterShore.AddTriangleUV(
                        new Vector2(0.5f, 1f),
                        new Vector2(0.75f, 0f),
                        new Vector2(0.25f, 0f));
                    waterShore.AddTriangleUV(
                        new Vector2(0.75f, 0f),
                        new Vector2(0.5f, 1),
                        new Vector2(1, 1)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0f, 1),
                        new Vector2(0.25f, 0),
                        new Vector2(0, 0)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0.75f, 0),
                        new Vector2(1, 1),
                        new Vector2(1, 0)
                        );
                }
                else if (previousNeighbor!=null && previousNeighbor.IsUnderwater)
                {
                    waterShore.AddTriangle(v1, v3, coast2);
                    waterShore.AddTriangleUV(
                        new Vector2(0.33333334f, 0),
                        new Vector2(0, 1),
                        new Vector2(0.6666667f, 1)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0.6666667f, 1),
                        new Vector2(1, 0),
                        new Vector2(0.33333334f, 0)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(1, 0),
                        new Vector2(0.6666667f, 1),
                        new Vector2(1, 1)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0f, 1),
                        new Vector2(0.33333334f, 0),
                        new Vector2(0, 0)
                        );
                }
                else if (nextNeighbor != null && nextNeighbor.IsUnderwater)
                {
                    waterShore.AddTriangle(v4, v2, coast3);
                    waterShore.AddTriangleUV(
                        new Vector2(0f, 0),
                        new Vector2(0, 1),
                        new Vector2(0.33333334f, 1)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0.33333334f, 1),
                        new Vector2(0.6666667f, 0),
                        new Vector2(0, 0)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0.6666667f, 0),
                        new Vector2(0.33333334f, 1),
                        new Vector2(1, 1)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0.6666667f, 0),
                        new Vector2(1, 1),
                        new Vector2(1, 0)
                        );
                }
                else
                {
                    waterShore.AddTriangleUV(
                        new Vector2(0f, 0f),
                        new Vector2(0, 1),
                        new Vector2(0.5f, 1)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(0.5f, 1),
                        new Vector2(1, 0),
                        new Vector2(0, 0)
                        );
                    waterShore.AddTriangleUV(
                        new Vector2(1, 0),
                        new Vector2(0.5f, 1),
                        new Vector2(1, 1)
                        );
                }
            }
        }

        /// <summary>
        /// Clips a falling river quad at the water surface. After setting the heights and
        /// perturbing, the lower vertices move up toward the upper ones by t = (waterY − y2)/(y1 −
        /// y2). Example: y1 = 4, y2 = 0 and waterY = 1 give t = 0.25, a quarter of the way up. The
        /// quad goes in unperturbed because its points are already perturbed.
        /// </summary>
        void TriangulateWaterfallInWater(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float y1, float y2, float waterY)
        {
            v1.y = v2.y = y1;
            v3.y = v4.y = y2;

            v1 = HexMetrics.Perturb(v1);
            v2 = HexMetrics.Perturb(v2);
            v3 = HexMetrics.Perturb(v3);
            v4 = HexMetrics.Perturb(v4);

            float t = (waterY - y2) / (y1 - y2);
            v3 = Vector3.Lerp(v3, v1, t);
            v4 = Vector3.Lerp(v4, v2, t);

            rivers.AddQuadUnperturbed(v1, v2, v3, v4);
            rivers.AddQuadUV(0f, 1f, 0.8f, 1f);
        }

        /// <summary>
        /// One quad at water height between the shore corners of direction and the outer shore
        /// corners of Next2 and Previous2, with UV corners at 0 and 1. The caller passes the
        /// river's incoming side as direction, not the current pass direction.
        /// </summary>
        void TriangulateEstuary(HexCell cell, HexDirection direction, Vector3 center)
        {
            center.y = cell.WaterSurfaceY;

            Vector3 v1 = center + HexMetrics.GetFirstShoreCorner(direction);
            Vector3 v2 = center + HexMetrics.GetSecondShoreCorner(direction);
            Vector3 v3 = center + HexMetrics.GetSecondShoreCorner(direction.Next2());
            Vector3 v4 = center + HexMetrics.GetFirstShoreCorner(direction.Previous2());

            estuaries.AddQuad(v3, v2, v4, v1);
            estuaries.AddQuadUV(
                new Vector2(1, 1),
                new Vector2(1, 0),
                new Vector2(0, 1),
                new Vector2(0, 0));
        }

        /// <summary>
        /// Builds two shore triangles at the ends of the edge pair, then an estuary band of quad,
        /// triangle and quad across e1 and e2. UV and UV2 sets are added in that same quad,
        /// triangle, quad order. incomingRiver picks one of two fixed UV2 layouts.
        /// </summary>
        void TriangulateEstuary_old(EdgeVertices e1, EdgeVertices e2, bool incomingRiver)
        {
            waterShore.AddTriangle(e2.v1, e1.v2, e1.v1);
            waterShore.AddTriangle(e2.v5, e1.v5, e1.v4);
            waterShore.AddTriangleUV(
                new Vector2(0f, 1f),
                new Vector2(0f, 0f),
                new Vector2(0f, 0f));
            waterShore.AddTriangleUV(
                new Vector2(0f, 1f),
                new Vector2(0f, 0f),
                new Vector2(0f, 0f));

            estuaries.AddQuad(e2.v1, e1.v2, e2.v2, e1.v3);
            estuaries.AddTriangle(e1.v3, e2.v2, e2.v4);
            estuaries.AddQuad(e1.v3, e1.v4, e2.v4, e2.v5);

            estuaries.AddQuadUV(
                new Vector2(0f, 1f),
                new Vector2(0f, 0f),
                new Vector2(1f, 1f),
                new Vector2(0f, 0f));
            estuaries.AddTriangleUV(
                new Vector2(0f, 0f),
                new Vector2(1f, 1f),
                new Vector2(1f, 1f));
            estuaries.AddQuadUV(
                new Vector2(0f, 0f),
                new Vector2(0f, 0f),
                new Vector2(1f, 1f),
                new Vector2(0f, 1f));

            if (incomingRiver)
            {
                estuaries.AddQuadUV2(
                    new Vector2(1.5f, 1f),
                    new Vector2(0.7f, 1.15f),
                    new Vector2(1f, 0.8f),
                    new Vector2(0.5f, 1.1f));
                estuaries.AddTriangleUV2(
                    new Vector2(0.5f, 1.1f),
                    new Vector2(1f, 0.8f),
                    new Vector2(0f, 0.8f));
                estuaries.AddQuadUV2(
                    new Vector2(0.5f, 1.1f),
                    new Vector2(0.3f, 1.15f),
                    new Vector2(0f, 0.8f),
                    new Vector2(-0.5f, 1f));
            }
            else
            {
                estuaries.AddQuadUV2(
                    new Vector2(-0.5f, -0.2f),
                    new Vector2(0.3f, -0.35f),
                    new Vector2(0f, 0f),
                    new Vector2(0.5f, -0.3f));
                estuaries.AddTriangleUV2(
                    new Vector2(0.5f, -0.3f),
                    new Vector2(0f, 0f),
                    new Vector2(1f, 0f));
                estuaries.AddQuadUV2(
                    new Vector2(0.5f, -0.3f),
                    new Vector2(0.7f, -0.35f),
                    new Vector2(1f, 0f),
                    new Vector2(1.5f, -0.2f));
            }
        }
    }
}
