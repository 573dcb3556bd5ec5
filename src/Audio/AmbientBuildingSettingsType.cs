/*
 * Three categories with explicit values 0, 1000 and 2000, spaced apart.
 */
namespace SelviNia.Audio
{
    public enum AmbientBuildingSettingsType
    {
        None = 0,
        Building = 1000,
        MergedBuilding = 2000
    }
}
