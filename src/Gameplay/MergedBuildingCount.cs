/*
 * Serializable pair of a MergedBuildingType and an integer count.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [System.Serializable]
    public struct MergedBuildingCount
    {
        public MergedBuildingType buildingType;
        public int count;
    }
}
