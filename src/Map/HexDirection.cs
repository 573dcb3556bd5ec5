namespace SelviNia.Configs
{
    /// <summary>
    /// The six edge directions of a cell, clockwise from north-east. Arithmetic on the values
    /// (d + 3, d++, d &lt;= SE) relies on this order.
    /// </summary>
    public enum HexDirection
    {
        NE = 0,
        E = 1,
        SE = 2,
        SW = 3,
        W = 4,
        NW = 5
    }

    public static class HexDirectionExtensions
    {
        public static HexDirection Opposite(this HexDirection direction)
        {
            return (int)direction < 3 ? direction + 3 : direction - 3;
        }

        public static HexDirection Previous(this HexDirection direction)
        {
            return direction == HexDirection.NE ? HexDirection.NW : direction - 1;
        }

        public static HexDirection Next(this HexDirection direction)
        {
            return direction == HexDirection.NW ? HexDirection.NE : direction + 1;
        }

        public static HexDirection Previous2(this HexDirection direction)
        {
            direction -= 2;
            return direction >= HexDirection.NE ? direction : direction + 6;
        }

        public static HexDirection Next2(this HexDirection direction)
        {
            direction += 2;
            return direction <= HexDirection.NW ? direction : direction - 6;
        }

        /// <summary>
        /// The direction an asset faces after a turn of rotationY degrees about the up axis; an
        /// asset turned by (int)direction * 60 faces direction (as transitions are placed).
        /// </summary>
        public static HexDirection GetDirectionFromRotation(this float rotationY)
        {
            float degrees = rotationY % 360f;
            if (degrees < 0f)
            {
                degrees += 360f;
            }
            return (HexDirection)((int)((degrees + 0.01f) / 60f) % 6);
        }
    }
}
