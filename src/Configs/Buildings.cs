/*
 * Holds the building configuration. Each Building carries its prefab variants and its influence
 * tables. BuildingData is the card value that pairs a config with a chosen prefab index. Buildings
 * is the catalogue with the global build settings. Influence lookups sum the points of every
 * matching entry, while highlight checks only ask whether any matching entry is flagged. Prefab
 * choice works on indices into WeightedPrefabs, so an index stored in BuildingData keeps its
 * meaning only while that list keeps its order. Placement quality compares a placement's points
 * with a building's budget, using the two shares kept on Buildings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Map;

namespace SelviNia.Configs
{
    /// <summary>
    /// Configuration of one building type; the GetInfluencePoints methods below score its influence
    /// lists one type at a time.
    /// </summary>
    [Serializable]
    public class Building
    {
        /// <summary>
        /// Points that a nearby building of buildingType adds; highlight is read by
        /// HasHighlightInfluencePointsForBuilding.
        /// </summary>
        [Serializable]
        public struct BuildingInfluence
        {
            public BuildingType buildingType;
            public int points;
            public bool highlight;
        }

        [Serializable]
        public struct MergedBuildingInfluence
        {
            public MergedBuildingType mergedBuildingType;
            public int points;
            public bool highlight;
        }

        [Serializable]
        public struct MapFeatureInfluence
        {
            public HexCellFeature featureType;
            public int points;
            public bool highlight;
        }

        [Serializable]
        public struct MapBiomeInfluence
        {
            public HexCellBiome biomeType;
            public int points;
            public bool highlight;
        }

        /// <summary>
        /// One prefab option of the building. In GetRandomPrefabIndex its weight sets how often it
        /// is drawn, and a weight of 0 or below counts as 1.
        /// </summary>
        [Serializable]
        public struct WeightedPrefab
        {
            public GameObject prefab;
            public int weight;
            public BuildingVariant buildingVariant;
            public bool useTerraceTransitionAssets;
            public HexCellTransition terraceTransitionTye;
            public bool IsUnlockable;
            public string UnlockID;
            public string overrideLocaID;
            public Sprite overrideImage;
        }

        public BuildingType BuildingType;
        public string BuildingName;
        public string BuildingLoca;
        public string TooltipLoca;
        public Sprite Image;
        public Sprite BakedImage;
        public DeckType MainBuildingInDeck;
        public GroundType GroundType;
        public BuildingValue BuildingValue;
        public RotationStep RotationStep;
        public bool AvailableInSandbox = true;

        public int Range = 1;
        public int BasePoints;
        // The points budget of the building: the most it is expected to make.
        public int QualityPoints;
        public int QualityPenalty;
        public int QualityRecyclePoints;

        public bool ChangeMapBiomeOnPreview;
        public HexCellBiome ChangedMapBiome;

        public List<WeightedPrefab> WeightedPrefabs = new List<WeightedPrefab>();
        public List<BuildingInfluence> BuildingInfluences = new List<BuildingInfluence>();
        public List<MergedBuildingInfluence> MergedBuildingInfluences = new List<MergedBuildingInfluence>();
        public List<MapFeatureInfluence> MapFeatureInfluences = new List<MapFeatureInfluence>();
        public List<MapBiomeInfluence> MapBiomeInfluences = new List<MapBiomeInfluence>();

        // An influence type listed more than once adds up.
        public int GetInfluencePointsForBuilding(BuildingType type)
        {
            // Every matching entry is added, so duplicates stack. Entries (House, 2) and (House,
            // 3) give 5 for House, and a type with no entry gives 0.
            int points = 0;
            foreach (BuildingInfluence influence in BuildingInfluences)
                if (influence.buildingType == type)
                    points += influence.points;
            return points;
        }

        public int GetInfluencePointsForMergedBuilding(MergedBuildingType type)
        {
            int points = 0;
            foreach (MergedBuildingInfluence influence in MergedBuildingInfluences)
                if (influence.mergedBuildingType == type)
                    points += influence.points;
            return points;
        }

        public int GetInfluencePointsForMapFeature(HexCellFeature type)
        {
            int points = 0;
            foreach (MapFeatureInfluence influence in MapFeatureInfluences)
                if (influence.featureType == type)
                    points += influence.points;
            return points;
        }

        public int GetInfluencePointsForMapBiome(HexCellBiome type)
        {
            int points = 0;
            foreach (MapBiomeInfluence influence in MapBiomeInfluences)
                if (influence.biomeType == type)
                    points += influence.points;
            return points;
        }

        public bool HasHighlightInfluencePointsForBuilding(BuildingType type)
        {
            // One flagged entry is enough, even if its points are 0 or negative; this is
            // independent of the summed points.
            return BuildingInfluences.Any(x => x.buildingType == type && x.highlight);
        }

        public bool HasHighlightInfluencePointsForMapFeature(HexCellFeature type)
        {
            return MapFeatureInfluences.Any(x => x.featureType == type && x.highlight);
        }

        public WeightedPrefab GetWeightedPrefabByIndex(int index)
        {
            // Clamping maps an out-of-range index to the first or last prefab. With three prefabs,
            // -1 gives index 0 and 7 gives index 2. An empty list has no valid index to clamp to,
            // so the lookup fails.
            return WeightedPrefabs[Mathf.Clamp(index, 0, WeightedPrefabs.Count - 1)];
        }

        /// <summary>
        /// Returns the first prefab of that variant. The nullable return lets callers tell a miss,
        /// null, from a default struct.
        /// </summary>
        public WeightedPrefab? GetWeightedPrefabByVariant(BuildingVariant variant)
        {
            for (int i = 0; i < WeightedPrefabs.Count; i++)
                if (WeightedPrefabs[i].buildingVariant == variant)
                    return WeightedPrefabs[i];
            return null;
        }

        // Picks one of the candidates by weight and returns its index in WeightedPrefabs. With a
        // variant other than None only candidates of that variant count (all, if none has it).
        public int GetRandomPrefabIndex(List<WeightedPrefab> candidates, BuildingVariant variant = BuildingVariant.None)
        {
            // Candidates are matched with List.Contains, which compares the structs field by
            // field. A candidate therefore counts only if all of its fields equal a list entry. A
            // null list admits every prefab.
            List<int> indices = new List<int>();
            for (int i = 0; i < WeightedPrefabs.Count; i++)
                if (candidates == null || candidates.Contains(WeightedPrefabs[i]))
                    indices.Add(i);
            // If no candidate has the requested variant, the variant is ignored rather than
            // leaving nothing to pick.
            if (variant != BuildingVariant.None && indices.Any(i => WeightedPrefabs[i].buildingVariant == variant))
                indices = indices.Where(i => WeightedPrefabs[i].buildingVariant == variant).ToList();
            // With no candidates the method returns index 0; this also happens when
            // WeightedPrefabs is empty.
            if (indices.Count == 0)
                return 0;

            // Worked example: weights 3, 0 and 2 count as 3, 1 and 2, so the total is 6. A roll of
            // 4 gives 4-3=1, then 1-1=0, which is not below 0, then 0-2=-2, so the third index is
            // returned.
            int total = indices.Sum(i => Mathf.Max(WeightedPrefabs[i].weight, 1));
            int roll = SelviNia.Utilities.Helper.RandomRange(0, total);
            foreach (int i in indices)
            {
                roll -= Mathf.Max(WeightedPrefabs[i].weight, 1);
                if (roll < 0)
                    return i;
            }
            // Reached only when the subtractions never push the roll below 0, for example a roll
            // equal to or above the total; the last candidate then wins.
            return indices[indices.Count - 1];
        }
    }

    // The building card in hand: its config and the chosen prefab.
    public struct BuildingData
    {
        public Building building;
        public BuildingType buildingType;
        public int prefabIndex;

        public BuildingData(Building building, int prefabIndex)
        {
            this.building = building;
            // A null config gives BuildingType.None instead of throwing, so an empty card can
            // still be built.
            this.buildingType = building != null ? building.BuildingType : BuildingType.None;
            this.prefabIndex = prefabIndex;
        }
    }

    [Serializable]
    public class Buildings
    {
        [Serializable]
        public struct BuildingValuePoints
        {
            public BuildingValue buildingValue;
            public int points;
        }

        public List<Building> buildings = new List<Building>();
        public List<BuildingValuePoints> buildingValuePoints = new List<BuildingValuePoints>();
        // Share of the points budget from which a placement counts as average / good.
        public float averageQualityShare = 0.5f;
        /// <summary>
        /// Checked before averageQualityShare in GetPointsQuality, so a share that meets both
        /// counts as Good.
        /// </summary>
        public float goodQualityShare = 1f;

        public int KeepBuildingRange = 1;
        public float KeepUpgradeZoomLevel = 0.5f;
        public string UpgradeLoca;
        public Sprite UpgradeIcon;
        public string MetaRewardUnlockTooltipLocaID;
        public AudioClip BuildSfx;
        public AudioClip BuildSfxDenied;
        public float BuildSfxVolumeScale = 1f;
        public AudioClip UpgradeSfx;
        public float UpgradeSfxVolumeScale = 1f;
        public GameObject OtherPlayerBuildVfx;
        // Random start delay of a building's animation, between x and y seconds.
        public Vector2 AnimationStartDelay;

        public Building GetBuildingByType(BuildingType type)
        {
            // The first entry of a type wins, so a later duplicate of the same type is never
            // returned.
            for (int i = 0; i < buildings.Count; i++)
                if (buildings[i].BuildingType == type)
                    return buildings[i];
            return null;
        }

        public Building[] GetAllBuildings()
        {
            // The array is a copy, so reordering it leaves the list alone; the Building objects in
            // it are shared, though.
            return buildings.ToArray();
        }

        public List<Building> GetAllBuildingsWithoutKeep()
        {
            // Builds a new list on each call, leaving out only entries of type Keep.
            return buildings.Where(x => x.BuildingType != BuildingType.Keep).ToList();
        }

        public List<Building> GetAllSandboxBuildings()
        {
            return buildings.Where(x => x.AvailableInSandbox).ToList();
        }

        public int GetPointsByBuildingValue(BuildingValue value)
        {
            // The first matching entry wins, and a value with no entry is worth 0 points.
            foreach (BuildingValuePoints entry in buildingValuePoints)
                if (entry.buildingValue == value)
                    return entry.points;
            return 0;
        }

        // Quality of a placement: its points against the building's points budget.
        public PointsQuality GetPointsQuality(int points, int pointsBudget)
        {
            // A budget of zero or less cannot serve as a divisor. Positive points then count as
            // Good, and zero or negative points count as Average.
            if (pointsBudget <= 0)
                return points > 0 ? PointsQuality.Good : PointsQuality.Average;
            // With the default shares of 0.5 and 1: 6 points on a budget of 10 give 0.6, which is
            // Average; 10 or more is Good; 4 gives 0.4, which is Bad.
            float share = (float)points / pointsBudget;
            if (share >= goodQualityShare)
                return PointsQuality.Good;
            if (share >= averageQualityShare)
                return PointsQuality.Average;
            return PointsQuality.Bad;
        }
    }
}
