using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// Hex coordinate rules as the map uses them: HeightmapMapGeneration places cell (x, z) of the
    /// grid array and links its neighbours by array index, HexGrid.GetCell finds cells by
    /// coordinates and by position, HexGridChunk joins neighbours with the solid corners and the
    /// bridge. The map built from a seed (the same seed, the same map) is J05's test, in
    /// GameTests.
    /// </summary>
    public class MapTests
    {
        private const int CellCountX = 12;
        private const int CellCountZ = 12;

        // World position of grid cell (x, z), as HeightmapMapGeneration.CreateCell places it.
        private static Vector3 CellPosition(int x, int z)
        {
            return new Vector3((x + z * 0.5f - z / 2) * (HexMetrics.innerRadius * 2f), 0f, z * (HexMetrics.outerRadius * 1.5f));
        }

        // The cell HeightmapMapGeneration.CreateCells links in a direction: W, SW and SE by index,
        // E, NE and NW as the other side of HexCell.SetNeighbor.
        private static (int x, int z) OffsetNeighbor(int x, int z, HexDirection direction)
        {
            bool even = (z & 1) == 0;
            switch (direction)
            {
                case HexDirection.W: return (x - 1, z);
                case HexDirection.E: return (x + 1, z);
                case HexDirection.SW: return even ? (x - 1, z - 1) : (x, z - 1);
                case HexDirection.SE: return even ? (x, z - 1) : (x + 1, z - 1);
                case HexDirection.NW: return even ? (x - 1, z + 1) : (x, z + 1);
                default: return even ? (x, z + 1) : (x + 1, z + 1);
            }
        }

        private static void AssertClose(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.001f, $"expected {expected}, got {actual}");
        }

        private static IEnumerable<(int x, int z)> InnerCells()
        {
            for (int z = 1; z < CellCountZ - 1; z++)
            {
                for (int x = 1; x < CellCountX - 1; x++)
                {
                    yield return (x, z);
                }
            }
        }

        [Fact]
        public void OffsetCoordinatesMatchTheGridIndexOfHexGrid()
        {
            for (int z = 0; z < CellCountZ; z++)
            {
                for (int x = 0; x < CellCountX; x++)
                {
                    HexCoordinates coordinates = HexCoordinates.FromOffsetCoordinates(x, z);

                    Assert.Equal(0, coordinates.X + coordinates.Y + coordinates.Z);
                    Assert.Equal(z, coordinates.Z);
                    // HexGrid.GetCell(HexCoordinates): column X + Z / 2, row Z.
                    Assert.Equal(x, coordinates.X + coordinates.Z / 2);
                    // HexGrid.GetCell(Vector3): index X + Z * cellCountX + Z / 2.
                    Assert.Equal(x + z * CellCountX, coordinates.X + coordinates.Z * CellCountX + coordinates.Z / 2);
                    // HeightmapMapGeneration.CreateCellData: column (X - Y) / 2.
                    Assert.Equal(x, (coordinates.X - coordinates.Y) / 2);
                    Assert.Equal(coordinates, new HexCoordinates(coordinates.X, coordinates.Z));
                    Assert.Equal($"({coordinates.X}, {coordinates.Z})", coordinates.ToString2D());
                }
            }
        }

        [Fact]
        public void NeighboursAreOneStepInTheirDirection()
        {
            var steps = new Dictionary<HexDirection, (int dx, int dz)>();

            foreach ((int x, int z) in InnerCells())
            {
                HexCoordinates cell = HexCoordinates.FromOffsetCoordinates(x, z);
                for (HexDirection d = HexDirection.NE; d <= HexDirection.NW; d++)
                {
                    (int nx, int nz) = OffsetNeighbor(x, z, d);
                    HexCoordinates neighbor = HexCoordinates.FromOffsetCoordinates(nx, nz);

                    Assert.Equal(1, cell.DistanceTo(neighbor));
                    // Linking is symmetric: the neighbour's opposite side leads back.
                    Assert.Equal((x, z), OffsetNeighbor(nx, nz, d.Opposite()));

                    // A direction is the same cube step in even and odd rows.
                    var step = (neighbor.X - cell.X, neighbor.Z - cell.Z);
                    if (steps.TryGetValue(d, out var known))
                    {
                        Assert.Equal(known, step);
                    }
                    else
                    {
                        steps[d] = step;
                    }

                    // The chunk's connection: a solid corner plus the bridge is the neighbour's
                    // matching solid corner.
                    Vector3 center = CellPosition(x, z);
                    Vector3 neighborCenter = CellPosition(nx, nz);
                    AssertClose(neighborCenter + HexMetrics.GetSecondSolidCorner(d.Opposite()),
                        center + HexMetrics.GetFirstSolidCorner(d) + HexMetrics.GetBridge(d));
                    AssertClose(neighborCenter + HexMetrics.GetFirstSolidCorner(d.Opposite()),
                        center + HexMetrics.GetSecondSolidCorner(d) + HexMetrics.GetBridge(d));
                }
            }

            Assert.Equal(6, steps.Count);
            for (HexDirection d = HexDirection.NE; d <= HexDirection.NW; d++)
            {
                Assert.Equal((-steps[d].dx, -steps[d].dz), steps[d.Opposite()]);
                Assert.Equal(d, d.Next().Previous());
                Assert.Equal(d.Next().Next(), d.Next2());
                Assert.Equal(d.Previous().Previous(), d.Previous2());
            }
        }

        [Fact]
        public void PositionFindsTheCellUnderIt()
        {
            foreach ((int x, int z) in InnerCells())
            {
                HexCoordinates cell = HexCoordinates.FromOffsetCoordinates(x, z);
                Vector3 center = CellPosition(x, z);

                Assert.Equal(cell, HexCoordinates.FromPosition(center));

                for (HexDirection d = HexDirection.NE; d <= HexDirection.NW; d++)
                {
                    // Near a corner, still inside the hexagon.
                    Assert.Equal(cell, HexCoordinates.FromPosition(center + HexMetrics.GetFirstCorner(d) * 0.95f));
                    // Inside the solid part of the sector.
                    Assert.Equal(cell, HexCoordinates.FromPosition(center + HexMetrics.GetSolidEdgeMiddle(d)));

                    // Just across the edge lies the neighbour in that direction.
                    (int nx, int nz) = OffsetNeighbor(x, z, d);
                    Vector3 acrossEdge = center + HexMetrics.GetSolidEdgeMiddle(d) * (1.05f / HexMetrics.solidFactor);
                    Assert.Equal(HexCoordinates.FromOffsetCoordinates(nx, nz), HexCoordinates.FromPosition(acrossEdge));
                }
            }
        }

        [Fact]
        public void EdgeTypesAndTerracesFollowTheElevations()
        {
            Assert.Equal(HexEdgeType.Flat, HexMetrics.GetEdgeType(2, 2));
            Assert.Equal(HexEdgeType.Slope, HexMetrics.GetEdgeType(2, 3));
            Assert.Equal(HexEdgeType.Slope, HexMetrics.GetEdgeType(3, 2));
            Assert.Equal(HexEdgeType.Cliff, HexMetrics.GetEdgeType(0, 2));

            Vector3 a = new Vector3(0f, 0f, 0f);
            Vector3 b = new Vector3(4f, 2f, 8f);
            AssertClose(b, HexMetrics.TerraceLerp(a, b, HexMetrics.terraceSteps));
            // Odd steps climb, even steps stay level.
            Assert.Equal(HexMetrics.TerraceLerp(a, b, 1).y, HexMetrics.TerraceLerp(a, b, 2).y);
            Assert.True(HexMetrics.TerraceLerp(a, b, 3).y > HexMetrics.TerraceLerp(a, b, 2).y);
        }

        [Fact]
        public void PerturbationIsTheSameEveryTimeAndStaysSmall()
        {
            bool moved = false;
            foreach ((int x, int z) in InnerCells())
            {
                Vector3 point = CellPosition(x, z) + HexMetrics.GetFirstSolidCorner(HexDirection.NE) + new Vector3(0f, 3f, 0f);
                Vector3 perturbed = HexMetrics.Perturb(point);

                Assert.Equal(perturbed, HexMetrics.Perturb(point));
                Assert.Equal(point.y, perturbed.y);
                Assert.True(Mathf.Abs(perturbed.x - point.x) <= HexMetrics.cellPerturbStrength);
                Assert.True(Mathf.Abs(perturbed.z - point.z) <= HexMetrics.cellPerturbStrength);
                moved |= perturbed != point;
            }
            Assert.True(moved);
        }
    }
}
