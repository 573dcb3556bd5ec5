/*
 * Serializable pair that links a BuildingValue to a frame GameObject.
 */
using System;
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.UI
{
    [Serializable]
    public struct QualityFrame
    {
        public BuildingValue buildingValue;
        public GameObject frame;
    }
}
