/*
 * Sources of influence: building, feature, biome, merged building, deck building.
 */
namespace SelviNia.UI
{
    public enum InfluenceType
    {
        Building,
        Feature,
        Biome,
        MergedBuilding,
        DeckBuilding
    }
}
