/*
 * Map editor tool modes with NONE first, covering elevation, biome, feature, blocker, special,
 * river, water and ghost edits, plus Current variants.
 */
namespace SelviNia.Map.Editor
{
    public enum MapEditorMode
    {
        NONE,
        Elevation,
        BiomeChange,
        FeatureOrBlockerPlacement,
        SpecialPlacement,
        RiverPlacement,
        RiverRemovement,
        WaterPlacement,
        Ghost,
        UnGhost,
        FeaturePlacement,
        CurrentFeaturePlacement,
        BlockerPlacement,
        CurrentBiomeChange,
        CurrentBiomeAndElevationChange,
    }
}
