/*
 * Points label target: a regular building or a special building.
 */
namespace SelviNia.UI
{
    public enum PointsLabelBuildingType
    {
        Building,
        SpecialBuilding
    }
}
