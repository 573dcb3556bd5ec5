/*
 * Serializable pair of a BuildingType and an integer count for it.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [System.Serializable]
    public struct DemolishedBuildingCount
    {
        public BuildingType buildingType;
        public int count;
    }
}
