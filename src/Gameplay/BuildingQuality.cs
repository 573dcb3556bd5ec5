/*
 * Serializable pair of a PointsQuality value and an integer count.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [System.Serializable]
    public struct BuildingQuality
    {
        public PointsQuality quality;
        public int count;
    }
}
