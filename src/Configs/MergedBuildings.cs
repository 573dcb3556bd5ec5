/*
 * Describes merged buildings as hex formations: a center element plus six outer elements, each a
 * building, a blocker or empty. Formations are compared across all six rotations by building
 * turned copies with GetRotated, so the configured formation is never changed. MergedBuilding
 * pairs a formation with its rewards, visuals and a weighted random prefab pick. MergedBuildings
 * holds the list and looks entries up by type. CollectValidBlockers fills the static blocker list
 * shared by every MergedBuilding, which stays empty until it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Map;

namespace SelviNia.Configs
{
    // One hex of a formation: a building, a blocker, or empty (any content matches).
    [Serializable]
    public struct MergedBuildingFormationElement
    {
        /// <summary>
        /// When true, this flag overrides both type fields: every Is* check returns false whatever
        /// buildingType and blockerType hold.
        /// </summary>
        public bool isEmpty;
        public BuildingType buildingType;
        public HexCellFeature blockerType;

        /// <summary>
        /// Copies the three fields one by one; GetRotated uses it so the rotated formation gets its
        /// own element values.
        /// </summary>
        public MergedBuildingFormationElement(MergedBuildingFormationElement other)
        {
            isEmpty = other.isEmpty;
            buildingType = other.buildingType;
            blockerType = other.blockerType;
        }

        public bool IsBuilding(BuildingType type)
        {
            // Because None is excluded, IsBuilding(BuildingType.None) is false even for an element
            // whose type is None.
            return !isEmpty && buildingType != BuildingType.None && buildingType == type;
        }

        public bool IsBlocker(HexCellFeature type)
        {
            return !isEmpty && blockerType != HexCellFeature.None && blockerType == type;
        }

        public bool IsValidBuilding()
        {
            return !isEmpty && buildingType != BuildingType.None;
        }

        /// <summary>
        /// An element with both types set counts as a valid building and a valid blocker at the
        /// same time.
        /// </summary>
        public bool IsValidBlocker()
        {
            return !isEmpty && blockerType != HexCellFeature.None;
        }

        // A hex that is part of the merged building.
        public bool IsValidElement()
        {
            // An element that is not marked empty but has both types None is not valid, and
            // SameElement treats it like an empty hex.
            return IsValidBuilding() || IsValidBlocker();
        }

        public override string ToString()
        {
            // A building takes precedence over a blocker, so an element with both set prints only
            // its building type.
            if (IsValidBuilding())
                return buildingType.ToString();
            if (IsValidBlocker())
                return blockerType.ToString();
            return "-";
        }
    }

    // A center hex and its six neighbours, indexed by HexDirection.
    [Serializable]
    public class MergedBuildingFormation
    {
        public MergedBuildingFormationElement centerElement;
        /// <summary>
        /// Indexed by (int)HexDirection from 0 to 5; GetRotated, IsEqualTo and the other loops here
        /// assume exactly six entries.
        /// </summary>
        public MergedBuildingFormationElement[] outerElements = new MergedBuildingFormationElement[6];
        /// <summary>
        /// Records the direction a rotated copy was made with; IsEqualTo does not compare it.
        /// </summary>
        public HexDirection rotation;

        // The formation turned by the direction: the element of direction d moves to d + rotation.
        public MergedBuildingFormation GetRotated(HexDirection direction)
        {
            // The new formation allocates its own six-entry array, so writing the turned elements
            // leaves this one untouched. For example, with direction 2 the element at index 5
            // lands at (5 + 2) % 6 = 1, and the center is copied unchanged.
            MergedBuildingFormation rotated = new MergedBuildingFormation();
            rotated.centerElement = new MergedBuildingFormationElement(centerElement);
            for (int i = 0; i < 6; i++)
                rotated.outerElements[(i + (int)direction) % 6] = new MergedBuildingFormationElement(outerElements[i]);
            rotated.rotation = direction;
            return rotated;
        }

        public bool IsEqualTo(MergedBuildingFormation other)
        {
            // Comparison is index by index, so the same formation in another rotation is not equal
            // here.
            if (other == null || !SameElement(centerElement, other.centerElement))
                return false;
            for (int i = 0; i < 6; i++)
                if (!SameElement(outerElements[i], other.outerElements[i]))
                    return false;
            return true;
        }

        // Equal in some rotation.
        public bool IsSimilarTo(MergedBuildingFormation other)
        {
            if (other == null)
                return false;
            // Only this formation is turned and other stays as it is, so other's own rotation
            // field has no effect; each call allocates up to six copies.
            for (int d = 0; d < 6; d++)
                if (GetRotated((HexDirection)d).IsEqualTo(other))
                    return true;
            return false;
        }

        private static bool SameElement(MergedBuildingFormationElement a, MergedBuildingFormationElement b)
        {
            // Two non-valid elements always match, whatever isEmpty or leftover type values they
            // hold, and a valid element never matches a non-valid one. Two valid elements must
            // agree on both fields, so a building with a stray blocker type differs from the same
            // building without it.
            if (!a.IsValidElement() || !b.IsValidElement())
                return a.IsValidElement() == b.IsValidElement();
            return a.buildingType == b.buildingType && a.blockerType == b.blockerType;
        }
    }

    // Features (and biome) a merged building spreads in its range when it is built.
    [Serializable]
    public struct RangeReward
    {
        public int range;
        public HexCellFeature feature;
        public HexCellBiome biome;
    }

    [Serializable]
    public class MergedBuilding
    {
        // The blockers that take part in some formation; filled from the data on load.
        public static List<HexCellFeature> validBlockersForMBFormations = new List<HexCellFeature>();

        public MergedBuildingType MergedBuildingType;
        public string MergedBuildingLoca;
        public string TooltipLoca;
        public Sprite Image;
        public Sprite BakedImage;
        public AudioClip MergeClip;
        public string UnlockID;
        public MergedBuildingFormation Formation = new MergedBuildingFormation();
        public List<Building.WeightedPrefab> WeightedPrefabs = new List<Building.WeightedPrefab>();

        public int PointsReward;
        public List<CardStack> ExtraCardReward = new List<CardStack>();
        public List<BuildingStack> BuildingReward = new List<BuildingStack>();
        public RangeReward RangeReward;

        public bool AdjustTerrainHeight;
        public HexCellBiome ChangedMapBiome;
        public HexCellTransition TerraceTransitionTye;

        public MergedBuildingFormation GetRotatedFormation(HexDirection direction)
        {
            // Returns a new copy on every call.
            return Formation.GetRotated(direction);
        }

        // The six rotations of the formation.
        public List<MergedBuildingFormation> GetRotatedFormations()
        {
            List<MergedBuildingFormation> formations = new List<MergedBuildingFormation>();
            // Entry d is the formation turned by direction d, so entry 0 is an unturned copy.
            for (int d = 0; d < 6; d++)
                formations.Add(Formation.GetRotated((HexDirection)d));
            return formations;
        }

        // The distinct building types of the formation.
        public BuildingType[] GetBuildingsInFormation()
        {
            // The center comes first, then the outer elements in direction order; repeats and
            // blockers are skipped, and a formation with no building gives an empty array.
            List<BuildingType> types = new List<BuildingType>();
            if (Formation.centerElement.IsValidBuilding())
                types.Add(Formation.centerElement.buildingType);
            foreach (MergedBuildingFormationElement element in Formation.outerElements)
                if (element.IsValidBuilding() && !types.Contains(element.buildingType))
                    types.Add(element.buildingType);
            return types.ToArray();
        }

        public bool ContainsBuildingType(BuildingType type)
        {
            // Builds a new array from the formation on every call.
            return GetBuildingsInFormation().Contains(type);
        }

        public int GetRandomPrefabIndex()
        {
            // With no prefabs 0 is returned anyway, so callers must not use the index on an empty
            // list.
            if (WeightedPrefabs.Count == 0)
                return 0;
            // Weights below 1 count as 1, so every prefab can be picked. For weights 3, 0 and 1
            // the total is 5; a roll of 3 leaves 0 after the first prefab and -1 after the second,
            // picking index 1.
            int total = WeightedPrefabs.Sum(x => Mathf.Max(x.weight, 1));
            int roll = SelviNia.Utilities.Helper.RandomRange(0, total);
            for (int i = 0; i < WeightedPrefabs.Count; i++)
            {
                roll -= Mathf.Max(WeightedPrefabs[i].weight, 1);
                if (roll < 0)
                    return i;
            }
            // Reached only if the roll never drops below zero, for example a roll equal to the
            // total.
            return WeightedPrefabs.Count - 1;
        }
    }

    [Serializable]
    public class MergedBuildings
    {
        public List<MergedBuilding> mergedBuildings = new List<MergedBuilding>();
        public string MergeNotificationLocaID;
        public float MergeSfxVolumeScale = 1f;
        public float SpawnFeatureRewardDelaySec = 0.5f;
        public float SpawnFeatureRewardDelayStepSec = 0.1f;

        /// <summary>
        /// The first entry of the type wins, so a later duplicate type is never returned; null if
        /// none matches.
        /// </summary>
        public MergedBuilding GetMergedBuildingByType(MergedBuildingType type)
        {
            for (int i = 0; i < mergedBuildings.Count; i++)
                if (mergedBuildings[i].MergedBuildingType == type)
                    return mergedBuildings[i];
            return null;
        }

        public List<MergedBuilding> GetAllMergedBuildings()
        {
            // A shallow copy: changing the returned list leaves the config list alone, but the
            // MergedBuilding objects are shared.
            return new List<MergedBuilding>(mergedBuildings);
        }

        // Collects the blockers used in formations into MergedBuilding.validBlockersForMBFormations.
        public void CollectValidBlockers()
        {
            // A fresh list is built and assigned at the end, so anyone holding the old static list
            // keeps seeing its old contents.
            List<HexCellFeature> blockers = new List<HexCellFeature>();
            foreach (MergedBuilding mergedBuilding in mergedBuildings)
            {
                // The outer elements are copied first and the center appended last; each blocker
                // type is recorded once across all merged buildings.
                List<MergedBuildingFormationElement> elements = new List<MergedBuildingFormationElement>(mergedBuilding.Formation.outerElements);
                elements.Add(mergedBuilding.Formation.centerElement);
                foreach (MergedBuildingFormationElement element in elements)
                    if (element.IsValidBlocker() && !blockers.Contains(element.blockerType))
                        blockers.Add(element.blockerType);
            }
            MergedBuilding.validBlockersForMBFormations = blockers;
        }
    }
}
