/*
 * None plus eight directions: four sides and four diagonal corners.
 */
namespace SelviNia.HintSystem
{
    public enum HintDirection
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
