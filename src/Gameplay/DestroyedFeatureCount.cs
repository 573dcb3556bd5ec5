/*
 * Serializable pair of a HexCellFeature type and an integer count.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [System.Serializable]
    public struct DestroyedFeatureCount
    {
        public HexCellFeature featureType;
        public int count;
    }
}
