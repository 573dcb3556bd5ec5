/*
 * Places a MergedBuildingFormation on the map by a center HexCell and a HexDirection rotation;
 * unlike its neighbors it is not Serializable.
 */
using SelviNia.Configs;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public struct MergedBuildingFormationOnMap
    {
        public HexCell centerCell;
        public HexDirection rotationDirection;
        public MergedBuildingFormation formation;
    }
}
