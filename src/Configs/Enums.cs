/*
 * Defines the enumerations shared by configs, saves and gameplay, plus an extension that turns a
 * LocaTagType into its placeholder text. Several enums are compared by numeric order, as their
 * comments mark, so a member inserted in the middle changes both stored values and comparisons. A
 * member without an explicit number takes the number after the previous one. GroundType and
 * LocaTagType are numbered this way, so there the value depends on position.
 */
using System;

namespace SelviNia.Configs
{
    // Values are stored as ints in saves, network messages and config data: keep the numbers.

    [Serializable]
    public enum BuildingType
    {
        /// <summary>
        /// An unset field of this type reads as None, since 0 is the default value.
        /// </summary>
        None = 0,
        Keep = 1,
        House = 2,
        Farm = 3,
        FarmAdvanced = 4,
        Lumberjack = 5,
        Quarry = 6,
        Fisher = 7,
        Market = 8,
        Connector = 9,
        Flag = 10,
        // Buildings of the retired Fortress deck, still read from old saves.
        FourRings = 20,
        Citadel = 21,
        Castle = 22,
        Cannon = 23
    }

    [Serializable]
    public enum DeckType
    {
        None = 0,
        Keep = 1,
        Basic = 2,
        Farming = 3,
        Crafts = 4,
        SCENARIO = 5,
        // Retired deck, still read from old saves.
        Fortress = 20
    }

    [Serializable]
    public enum ExtraCardType
    {
        None = 0,
        Any = 1,
        Demolition = 2,
        Housing = 3,
        Mining = 4,
        Forest = 5,
        Remove = 6,
        Streets = 7,
        Capsule = 8,
        Clearing = 9,
        Blasting = 10,
        Wheel = 11,
        Explosion = 12,
        Canal = 13,
        Oasis = 14,
        Hill = 15,
        Mountain = 16,
        Vulcano = 17,
        GhostTown = 18,
        Antenna = 19,
        Fish = 20,
        Bird = 21,
        River = 22,
        Lake = 23,
        Weather = 24,
        Road = 25,
        Market = 26,
        Pasture = 27,
        PastureMoss = 28
    }

    [Serializable]
    public enum ExtraCardCategory
    {
        None = 0,
        Town = 1,
        Industry = 2,
        RoadBuildings = 3,
        Buildings = 4,
        PasturesPedestal = 5,
        PasturesPedestalMoss = 6
    }

    [Serializable]
    public enum MergedBuildingType
    {
        None = 0,
        Village = 1,
        Estate = 2
    }

    [Serializable]
    public enum TierType
    {
        None = 0,
        Dawn = 1,
        Daylight = 2,
        Twilight = 3,
        Starlight = 4
    }

    [Serializable]
    public enum GroundType
    {
        /// <summary>
        /// Empty is 0 and each later member counts up by one: AnyGround is 1, Water is 16 and Shore
        /// is 24.
        /// </summary>
        Empty = 0,
        AnyGround,
        OnGroundOrTerraceWithBuilding,
        OnGroundOrOceanWithExtraCard,
        OnFeature,
        OnRemoved,
        UnbuiltLand,
        NoBlocker,
        NoBlockerNoBuilding,
        UnbuiltNoBlocker,
        AnyGroundAndMapMarker,
        Anywhere,
        OnPlainsOrShore,
        OnPlainsOrShoreWithoutRiver,
        OnNoAnomaly,
        Land,
        Water,
        Underwater,
        Ocean,
        Mountains,
        MountainsWithoutPeeks,
        Deltas,
        Hills,
        Plains,
        Shore
    }

    [Serializable]
    public enum MapMarkerType
    {
        None = 0,
        Ping = 1,
        Remove = 2,
        Flag = 3
    }

    [Serializable]
    public enum BuildingValue
    {
        /// <summary>
        /// Low is 0, so a Building whose BuildingValue is never set counts as Low in
        /// GetPointsByBuildingValue.
        /// </summary>
        Low = 0,
        Medium = 1,
        High = 2
    }

    [Serializable]
    public enum BuildingVariant
    {
        /// <summary>
        /// GetRandomPrefabIndex takes None to mean no variant filter.
        /// </summary>
        None = 0,
        Original = 1,
        Upgrade1 = 2,
        Upgrade2 = 3,
        Upgrade3 = 4
    }

    // 12 steps of 30 degrees.
    [Serializable]
    public enum Rotation
    {
        /// <summary>
        /// Multiplying the value by 30 gives degrees: _90 is 3 and _270 is 9.
        /// </summary>
        Unrotated = 0,
        _30 = 1,
        _60 = 2,
        _90 = 3,
        _120 = 4,
        _150 = 5,
        _180 = 6,
        _210 = 7,
        _240 = 8,
        _270 = 9,
        _300 = 10,
        _330 = 11
    }

    [Serializable]
    public enum RotationStep
    {
        None = 0,
        R60 = 1,
        R90 = 2,
        R120 = 3
    }

    // Order follows Map.MultiplayerTargetScoreTypes (the dropdown index is cast to it).
    [Serializable]
    public enum MultiplayerTargetScoreType
    {
        TargetMilestone = 0,
        Short = 1,
        Long = 2
    }

    // Ordered: higher is better; Locked is below every real ranking.
    [Serializable]
    public enum MapRanking
    {
        /// <summary>
        /// Because Locked is -1, a check such as ranking &gt; None is false for a locked map and
        /// true from Bronze up.
        /// </summary>
        Locked = -1,
        None = 0,
        Bronze = 1,
        Silver = 2,
        Gold = 3
    }

    // Ordered: All accepts any quality.
    [Serializable]
    public enum PointsQuality
    {
        /// <summary>
        /// A required quality of All is met by every result, since Bad (1) &gt;= All (0).
        /// GetPointsQuality never returns All.
        /// </summary>
        All = 0,
        Bad = 1,
        Average = 2,
        Good = 3
    }

    [Serializable]
    public enum MapSize
    {
        Medium = 0,
        Normal = 1
    }

    // Ordered: rivers only below Circle_512x512, the Perlin outline only below Infinite,
    // heightmap elevation only below 1000.
    [Serializable]
    public enum MapShape
    {
        Hexagon = 0,
        Sphere = 1,
        Circle_512x512 = 2,
        /// <summary>
        /// Sandbox, at 1001, is also above Infinite, so it falls on the same side as Infinite in
        /// every comparison named above.
        /// </summary>
        Infinite = 1000,
        Sandbox = 1001
    }

    [Serializable]
    public enum LandscapeType
    {
        Auto = 0,
        Normal = 1,
        EarthLike = 2,
        Veteran = 3
    }

    [Serializable]
    public enum MergedBuildingPointsPosition
    {
        Centered = 0,
        LandmarkCenter = 1,
        StructuresPositions = 2
    }

    [Serializable]
    public enum LocaTagType
    {
        /// <summary>
        /// Members after Empty count up from 1: parsedCustom is 1 and SPRITE is 24.
        /// </summary>
        Empty = 0,
        parsedCustom,
        DynamicValue,
        UI,
        Name,
        Mod,
        Number,
        Integer,
        Points,
        Building,
        BuildingName,
        BuildingText,
        Deck,
        DeckName,
        DeckProgressText,
        Feature,
        FeatureText,
        ExtraCardName,
        MergedBuildingName,
        PointsQualityText,
        TierText,
        MapRankingText,
        TerraMedal,
        PlayerSecondaryLink,
        SPRITE
    }

    public static class LocaTagTypeExtensions
    {
        // The default placeholder of a tag type in a loca text, e.g. "{Building}".
        public static string ToStringTag(this LocaTagType type)
        {
            // Enum ToString gives the member name exactly as written, so SPRITE gives "{SPRITE}"
            // and parsedCustom gives "{parsedCustom}".
            return "{" + type.ToString() + "}";
        }
    }
}
