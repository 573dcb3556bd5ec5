using System;

namespace SelviNia.Configs
{
    // Values are stored as ints in saves, network messages and config data: keep the numbers.

    /// <summary>
    /// Kind of the connection between two neighbouring cells. HexMetrics.GetEdgeType gives Flat,
    /// Slope or Cliff from the elevations; the other kinds are named by callers for their own
    /// tests.
    /// </summary>
    [Serializable]
    public enum HexEdgeType
    {
        Flat = 0,
        Slope = 1,
        Terrace = 2,
        Cliff = 3,
        CliffMap = 4,
        River = 5,
        Water = 6,
        None = 7
    }

    /// <summary>
    /// Biomes below 100 can be painted (GameHelper.GetHexCellBiomeEnums); 100 and above are the
    /// generator's own states. None means "no biome" (no current or preview biome, no change).
    /// </summary>
    [Serializable]
    public enum HexCellBiome
    {
        None = 0,
        Grass = 1,
        Forest = 2,
        Plains = 3,
        Shore = 4,
        Rocky = 5,
        Swamp = 6,
        Oasis = 7,
        Water = 8,
        Lake = 9,
        Ocean = 10,

        Border = 100,
        Ghost = 101,
        PartialGhost = 102,
        SlopeDeep = 103
    }

    /// <summary>
    /// Values below 100 are features, 100 and above blockers (GameHelper); None is "nothing" in
    /// both. Values after EndOfBlockerRange only name influences and are never set on a cell.
    /// </summary>
    [Serializable]
    public enum HexCellFeature
    {
        None = 0,

        Forest = 1,
        Ruin = 2,
        Tree = 3,
        Crystal = 4,
        Bird = 5,
        Fish = 6,

        Mountain = 100,
        Water = 101,
        Water_Upper = 102,
        Lake = 103,
        Ocean = 104,
        River = 105,
        RiverSource = 106,
        WaterDelta = 107,
        Kelp = 108,
        Cliff = 109,
        Wall = 110,
        Highlight = 111,
        Snowtrees = 112,
        Structure = 113,
        Bush = 114,
        Vulcano = 115,
        Anomaly = 116,
        Blockade = 117,
        NonMinableBlocker = 118,
        Camp = 119,
        CampBuildable = 120,
        AncientRuin = 121,
        BuildableWaterBody = 122,
        OreVein_3 = 123,
        OreVein_4 = 124,
        FOREST_WET = 125,

        EndOfBlockerRange = 999,

        Default = 1000,
        Riverside = 1001,
        CoastalWater = 1002
    }

    [Serializable]
    public enum HexCellFeatureVariant
    {
        None = 0,
        Forest = 1,
        MixedForest = 2,
        Broadleaf = 3,
        Coniferous = 4,
        StraightNormal = 10,
        CurveW = 11,
        CurveS = 12,
        RiverStartNormal = 13,
        RiverEndNormal = 14,
        DeltaSx = 20,
        DeltaWSx = 21,
        DeltaWDx = 22,
        DeltaEDx = 23,
        DeltaESx = 24
    }

    /// <summary>
    /// Asset placed on a cell edge. Empty and MaxPropAmout mean "no transition / no override";
    /// values of 800 and above are map border assets, reset when the border is rebuilt.
    /// </summary>
    [Serializable]
    public enum HexCellTransition
    {
        Empty = 0,
        Cliff = 1,
        Waterfall = 2,
        Terrace = 3,
        Border = 4,
        MountainRidge = 5,
        TransitionMountainRidge = 6,
        MaxPropAmout = 799,

        WaterBorderCliff = 800,
        WaterBorderCliffBlocked = 801
    }
}
