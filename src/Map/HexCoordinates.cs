using System;
using UnityEngine;
using SelviNia.Map;

namespace SelviNia.Configs
{
    /// <summary>
    /// Cube coordinates of a cell (X + Y + Z = 0); only X and Z are stored. Offset coordinates are
    /// the column and row of the grid array: odd rows are shifted half a cell to the right, so
    /// X = column - row / 2 and Z = row.
    /// </summary>
    [Serializable]
    public struct HexCoordinates : IEquatable<HexCoordinates>
    {
        [SerializeField] private int x, z;

        public int X => x;
        public int Z => z;
        public int Y => -x - z;

        public HexCoordinates(int x, int z)
        {
            this.x = x;
            this.z = z;
        }

        public static HexCoordinates FromOffsetCoordinates(int x, int z)
        {
            return new HexCoordinates(x - z / 2, z);
        }

        /// <summary>
        /// The cell whose hexagon holds the point (grid-local, y ignored): the fractional cube
        /// coordinates are rounded and the component that moved most is rebuilt from the other two.
        /// </summary>
        public static HexCoordinates FromPosition(Vector3 position)
        {
            float fz = position.z / (HexMetrics.outerRadius * 1.5f);
            float fx = position.x / (HexMetrics.innerRadius * 2f) - fz * 0.5f;
            float fy = -fx - fz;

            int ix = (int)MathF.Round(fx);
            int iy = (int)MathF.Round(fy);
            int iz = (int)MathF.Round(fz);

            float dx = MathF.Abs(fx - ix);
            float dy = MathF.Abs(fy - iy);
            float dz = MathF.Abs(fz - iz);

            if (dx > dy && dx > dz)
            {
                ix = -iy - iz;
            }
            else if (dz > dy)
            {
                iz = -ix - iy;
            }

            return new HexCoordinates(ix, iz);
        }

        /// <summary>
        /// Number of steps between two cells.
        /// </summary>
        public int DistanceTo(HexCoordinates other)
        {
            return (Math.Abs(x - other.x) + Math.Abs(Y - other.Y) + Math.Abs(z - other.z)) / 2;
        }

        public override string ToString() => $"({X}, {Y}, {Z})";

        public string ToString2D() => $"({X}, {Z})";

        public bool Equals(HexCoordinates other) => x == other.x && z == other.z;
        public override bool Equals(object obj) => obj is HexCoordinates other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, z);
        public static bool operator ==(HexCoordinates a, HexCoordinates b) => a.Equals(b);
        public static bool operator !=(HexCoordinates a, HexCoordinates b) => !a.Equals(b);
    }
}
