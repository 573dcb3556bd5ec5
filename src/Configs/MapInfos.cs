/*
 * Serializable map presets and the lookups the game runs on them. Map turns its level settings
 * into two cached tables on first use: EnsureLevelTables calls CreateLevelTables while either
 * table is null. The points-to-level, progress and tier queries all read thresholds through
 * GetDeckThreshholdForLevel. Tier and keep-step lookups walk their lists in stored order, while
 * the medal lookup sorts by points first. MapInfos selects presets by size, shape and landscape
 * and maps a size to its chunk count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Map;

namespace SelviNia.Configs
{
    // River, lake and forest settings of a preset's map generation.
    [Serializable]
    public struct MapGenConfigs
    {
        public int maxNumberOfRivers;
        public int minRiverLength;
        public int maxRiverLength;
        public int maxRiverNeighborBlocker;
        public int maxLakeSize;
        // Percent.
        public float mixedForestChance;
        public float broadleafForestChance;
    }

    // Heightmap generation settings; with useDefaults the generator keeps its own values.
    [Serializable]
    public struct HeightMapGenConfigs
    {
        public bool useDefaults;
        public int forestClustersMaxCount;
        public int forestClusterRange;
        public float forestClusterChanceDecreasePerRange;
        public float noiseMapScale;
        public float heightMapScale;
        public float elevationScale;
        public int heightMapElevationOffset;
        public int minSeaTilesForCoast;
        public Texture2D[] customHeightMaps;
    }

    [Serializable]
    public struct FeatureSpawnChance
    {
        public HexCellFeature featureType;
        // 0..1
        public float chance;
    }

    // A map preset: size, shape and landscape with its generation settings, its level table,
    // tiers, medals, keep upgrade steps and deck / extra unlocks.
    [Serializable]
    public class Map
    {
        public string Loca;
        public string DescriptionLoca;
        public Sprite MapIcon;
        public Color Color = Color.white;
        public int Order;
        public string UnlockID;
        public MapSize MapSize;
        public MapShape MapShape;
        public LandscapeType LandscapeType;
        public int ElevationOffset;
        public float NormalizedCurveOffsetX;
        public float NormalizedCurveOffsetY;
        // Free terra: played for tiers. Scenario terra: played for medals.
        public bool IsFreeTerra;
        public bool IsScenarioTerra;
        public string LeaderboardName;
        public int LeaderboardScoreLimit;

        public MapGenConfigs MapGenConfigs;
        public HeightMapGenConfigs HeightMapGenConfigs;
        public List<FeatureSpawnChance> FeatureSpawnChances = new List<FeatureSpawnChance>();

        // Level table: the points needed for level 0 are firstDeckThreshold; every further level
        // needs deckThresholdGrowth times the step before (rounded). The deck budget of a level
        // is firstDeckBudget plus deckBudgetIncrease per level.
        public int levelCount = 40;
        public int firstDeckThreshold = 40;
        public float deckThresholdGrowth = 1.15f;
        public int firstDeckBudget = 12;
        public int deckBudgetIncrease = 2;

        public List<MapTier> MapTiers = new List<MapTier>();
        public float MapTierRewardMultiplier = 1f;
        public List<MapRankingPoints> MapRankings = new List<MapRankingPoints>();
        public List<KeepUpgradeStep> KeepUpgradeSteps = new List<KeepUpgradeStep>();
        public List<DeckUnlockData> DeckUnlockDatas = new List<DeckUnlockData>();
        public List<ExtraUnlockData> ExtraUnlockDatas = new List<ExtraUnlockData>();
        // Goal points per MultiplayerTargetScoreType, in the enum's order.
        public int[] MultiplayerTargetScoreTypes = new int[0];
        public int MultiplayerVSBaseReward;

        /// <summary>
        /// Built lazily by CreateLevelTables and not serialized. EnsureLevelTables only builds the
        /// tables while they are null, so changing the level settings at runtime needs another
        /// CreateLevelTables call.
        /// </summary>
        [NonSerialized] private int[] deckThresholds;
        [NonSerialized] private int[] deckBudgets;

        public int GoldMedalPoints => GetRankingPoints(MapRanking.Gold);
        public int BronzeMedalPoints => GetRankingPoints(MapRanking.Bronze);

        private int GetRankingPoints(MapRanking ranking)
        {
            return MapRankings.FirstOrDefault(x => x.mapRanking == ranking).points;
        }

        #region Levels
        public void CreateLevelTables()
        {
            // Always at least one level, so the lookups below have a last entry even with a
            // levelCount of 0 or less.
            int count = Mathf.Max(levelCount, 1);
            deckThresholds = new int[count];
            deckBudgets = new int[count];
            float step = firstDeckThreshold;
            int total = 0;
            for (int i = 0; i < count; i++)
            {
                // Thresholds are cumulative. With the defaults, step 40 gives 40; 40*1.15 = 46
                // gives 86; 46*1.15 = 52.9 rounds to 53 and gives 139. Each step adds at least 1,
                // so the table rises strictly.
                total += Mathf.Max(1, Mathf.RoundToInt(step));
                deckThresholds[i] = total;
                step *= deckThresholdGrowth;
                // Budgets grow linearly: 12, 14, 16 and so on with the defaults.
                deckBudgets[i] = firstDeckBudget + i * deckBudgetIncrease;
            }
        }

        private void EnsureLevelTables()
        {
            if (deckThresholds == null || deckBudgets == null)
                CreateLevelTables();
        }

        // Points needed to complete the level; 0 below level 0. Past the table the last step repeats.
        public int GetDeckThreshholdForLevel(int level)
        {
            EnsureLevelTables();
            // Level -1 maps to 0, so the progress search can use the threshold below level 0 as
            // its start.
            if (level < 0)
                return 0;
            int last = deckThresholds.Length - 1;
            if (level <= last)
                return deckThresholds[level];
            // Beyond the table, the last increment is extended linearly. With the table 40, 86,
            // 139, level 5 gives 139 + 3*53 = 298; a one-entry table repeats its only value as the
            // step.
            int lastStep = last > 0 ? deckThresholds[last] - deckThresholds[last - 1] : deckThresholds[last];
            return deckThresholds[last] + (level - last) * lastStep;
        }

        public int GetDeckBudgetForLevel(int level)
        {
            EnsureLevelTables();
            // Levels outside the table are clamped: any level past the end gets the last budget,
            // and negative levels get the first.
            level = Mathf.Clamp(level, 0, deckBudgets.Length - 1);
            return deckBudgets[level];
        }

        // The level being worked on: the number of level thresholds the points have reached.
        // (One above the level that the points have reached, which is what deck progress uses.)
        public int GetLevelFromPoints_WrongCalc(int points)
        {
            int level = 0;
            // Counts the thresholds reached. With 40, 86, 139, 90 points pass 40 and 86 and stop
            // at 139, giving 2; fewer than 40 points give 0. The loop ends because the thresholds
            // keep rising past the table.
            while (points >= GetDeckThreshholdForLevel(level))
                level++;
            return level;
        }

        // The highest level whose threshold the points have reached; -1 if none.
        public int GetLevelFromPoints_CorrectCalc_CurrentlyUseForTiersOnly(int points)
        {
            int level = -1;
            // The same search shifted by one: 90 points give 1, and fewer than 40 give -1.
            while (points >= GetDeckThreshholdForLevel(level + 1))
                level++;
            return level;
        }

        // Progress (0..1) of the points between the thresholds of the level being worked on.
        public float CalculateHighestDeckProgress(int points)
        {
            if (points < 0)
                return 0f;
            // Example with 40, 86, 139: 90 points work on level 2, so progress is (90 - 86) / (139
            // - 86) ≈ 0.08. 20 points work on level 0 with a previous threshold of 0, so progress
            // is 0.5.
            int level = GetLevelFromPoints_WrongCalc(points);
            int previous = GetDeckThreshholdForLevel(level - 1);
            int current = GetDeckThreshholdForLevel(level);
            // Avoids dividing by zero if both thresholds match.
            if (current == previous)
                return 0f;
            return Mathf.Clamp01((float)(points - previous) / (current - previous));
        }
        #endregion

        #region Tiers
        /// <summary>
        /// A new placeholder on every access, returned when no tier matches or none is reached.
        /// </summary>
        private static MapTier NoTier => new MapTier { tierType = TierType.None, playerLevel = 0 };

        public MapTier GetMapTierByType(TierType type)
        {
            foreach (MapTier tier in MapTiers)
                if (tier.tierType == type)
                    return tier;
            return NoTier;
        }

        public MapTier GetCurrentReachedTierFromLevel(int level)
        {
            MapTier reached = NoTier;
            foreach (MapTier tier in MapTiers)
                if (tier.playerLevel <= level)
                    reached = tier;
            return reached;
        }

        public MapTier GetCurrentReachedTierFromPoints(int points)
        {
            // Uses the highest level whose threshold was reached, not the level being worked on.
            return GetCurrentReachedTierFromLevel(GetLevelFromPoints_CorrectCalc_CurrentlyUseForTiersOnly(points));
        }

        // The next tier to reach; the highest tier once all are reached.
        public MapTier GetCurrentTargetTierFromPoints(int points)
        {
            int level = GetLevelFromPoints_CorrectCalc_CurrentlyUseForTiersOnly(points);
            foreach (MapTier tier in MapTiers)
                if (tier.playerLevel > level)
                    return tier;
            return MapTiers.Count > 0 ? MapTiers[MapTiers.Count - 1] : NoTier;
        }

        public List<MapTier> GetAllReachedMapTiersFromPoints(int points)
        {
            int level = GetLevelFromPoints_CorrectCalc_CurrentlyUseForTiersOnly(points);
            return MapTiers.Where(x => x.playerLevel <= level).ToList();
        }

        // The tiers up to and including the given one.
        public List<MapTier> GetAllReachedMapTiersFromPoints(TierType reachedTier)
        {
            List<MapTier> tiers = new List<MapTier>();
            if (reachedTier == TierType.None)
                return tiers;
            foreach (MapTier tier in MapTiers)
            {
                tiers.Add(tier);
                if (tier.tierType == reachedTier)
                    return tiers;
            }
            // A tier type that is not in the list gives an empty list rather than all tiers.
            return new List<MapTier>();
        }
        #endregion

        #region Keep
        // The step of the keep level; past the last step the last one.
        public KeepUpgradeStep GetKeepUpgradeStepByKeepLevel(int keepLevel)
        {
            if (KeepUpgradeSteps.Count == 0)
                return new KeepUpgradeStep(BuildingVariant.Original, 0, 0, 0, 0);
            // Starts with the first step, so a keep level below every step still gets it; after
            // that, the last step in list order whose keepLevel is at most the given level wins.
            KeepUpgradeStep found = KeepUpgradeSteps[0];
            foreach (KeepUpgradeStep step in KeepUpgradeSteps)
                if (step.keepLevel <= keepLevel)
                    found = step;
            return found;
        }

        public KeepUpgradeStep GetHighestKeepUpgradeStep()
        {
            // Every keepLevel is at most int.MaxValue, so this returns the last step in list
            // order.
            return GetKeepUpgradeStepByKeepLevel(int.MaxValue);
        }

        // Steps whose player level lies after the tier before the target tier, up to the target tier.
        public List<KeepUpgradeStep> GetKeepUpgradeStepsWihtinCurrentTierRange(TierType targetTier)
        {
            int from = 0;
            int to = int.MaxValue;
            for (int i = 0; i < MapTiers.Count; i++)
            {
                if (MapTiers[i].tierType == targetTier)
                {
                    to = MapTiers[i].playerLevel;
                    // Example: with tiers at player levels 5 and 12 and the second as target,
                    // steps of player level 6 to 12 are returned; the first tier as target gives 1
                    // to 5. A target not in the list keeps from at 0 and to at int.MaxValue, so
                    // every step above level 0 is returned.
                    from = i > 0 ? MapTiers[i - 1].playerLevel : 0;
                    break;
                }
            }
            return KeepUpgradeSteps.Where(x => x.playerLevel > from && x.playerLevel <= to).ToList();
        }

        public List<KeepUpgradeStep> GetKeepUpgradeStepsWihtinPointsRange(int points)
        {
            // Once all tiers are reached, the target is the last tier, so its range is returned
            // again.
            return GetKeepUpgradeStepsWihtinCurrentTierRange(GetCurrentTargetTierFromPoints(points).tierType);
        }
        #endregion

        #region Unlocks
        public DeckUnlockData? GetDeckUnlockDataByType(DeckType type)
        {
            foreach (DeckUnlockData data in DeckUnlockDatas)
                if (data.deckType == type)
                    return data;
            return null;
        }

        public ExtraUnlockData? GetExtraUnlockDataByType(ExtraCardType type)
        {
            foreach (ExtraUnlockData data in ExtraUnlockDatas)
                if (data.extraType == type)
                    return data;
            return null;
        }
        #endregion

        #region Rankings
        // The best medal the points reach; None if none.
        public MapRanking GetMapRakingFromPoints(int points)
        {
            MapRanking ranking = MapRanking.None;
            // Sorted by points so that the last medal reached is the best. Example: with Bronze at
            // 100 and Gold at 300, 250 points give Bronze, 300 give Gold and 50 give None.
            foreach (MapRankingPoints entry in MapRankings.OrderBy(x => x.points))
                if (points >= entry.points)
                    ranking = entry.mapRanking;
            return ranking;
        }

        public int GetXpFromMapRanking(MapRanking ranking)
        {
            return MapRankings.FirstOrDefault(x => x.mapRanking == ranking).reward;
        }

        public int GetMultiplayerTargetScoreByType(MultiplayerTargetScoreType type)
        {
            int index = (int)type;
            // Types outside the array, including those beyond a short array, give 0.
            return index >= 0 && index < MultiplayerTargetScoreTypes.Length ? MultiplayerTargetScoreTypes[index] : 0;
        }
        #endregion

        public float GetFeatureSpawnChanceByType(HexCellFeature type)
        {
            // Returns 0 for a feature without an entry.
            foreach (FeatureSpawnChance entry in FeatureSpawnChances)
                if (entry.featureType == type)
                    return entry.chance;
            return 0f;
        }
    }

    [Serializable]
    public struct MapChunkSizeEntry
    {
        public MapSize mapSize;
        public int chunkCount;
    }

    [Serializable]
    public class MapInfos
    {
        public List<Map> maps = new List<Map>();
        public List<MapChunkSizeEntry> chunkSizes = new List<MapChunkSizeEntry>();

        public Map GetMapBySizeAndShape(MapSize size, MapShape shape)
        {
            return maps.FirstOrDefault(x => x.MapSize == size && x.MapShape == shape);
        }

        // The preset of size, shape and landscape; else the one of size and shape.
        public Map GetMapPreset(MapSize size, MapShape shape, LandscapeType landscape)
        {
            // Tries an exact match on all three first, then the first preset of that size and
            // shape whatever its landscape, and otherwise returns null.
            Map map = maps.FirstOrDefault(x => x.MapSize == size && x.MapShape == shape && x.LandscapeType == landscape);
            return map ?? GetMapBySizeAndShape(size, shape);
        }

        public Map[] GetOrderedFreePresets()
        {
            // Only free-terra presets, ordered by Order; OrderBy keeps list order for equal Order
            // values.
            return maps.Where(x => x.IsFreeTerra).OrderBy(x => x.Order).ToArray();
        }

        public Map[] GetOrderedTerraPresets()
        {
            // Scenario presets, with the same ordering as the free presets.
            return maps.Where(x => x.IsScenarioTerra).OrderBy(x => x.Order).ToArray();
        }

        public MapChunkSize? GetMapChunkSizesBySize(MapSize size)
        {
            foreach (MapChunkSizeEntry entry in chunkSizes)
                if (entry.mapSize == size)
                    return new MapChunkSize { chunkCount = entry.chunkCount };
            return null;
        }
    }
}
