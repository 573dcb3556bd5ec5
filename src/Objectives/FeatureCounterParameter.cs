/*
 * Serializable counter setting that holds one hex cell feature type, exposed read-only through
 * GetHexCellFeature.
 */
using UnityEngine;
using SelviNia.Configs;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class FeatureCounterParameter : CounterParameter
    {
        [SerializeField, Tooltip("None is currently not supported.")] private HexCellFeature destroyedFeatureType;
        public HexCellFeature GetHexCellFeature => destroyedFeatureType;
    }
}
