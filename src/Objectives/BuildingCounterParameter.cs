/*
 * Serializable settings telling an objective which buildings to count and how. The three Use flags
 * all read the one countType, so at most one of them is true at a time.
 */
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Objectives;
using MyBox;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class BuildingCounterParameter : CounterParameter
    {
        public enum CountType { Count, OverallPoints, HighestPoints }

        [SerializeField] private Option option;
        /// <summary>
        /// ConditionalField hides this in the inspector unless option is Specific, but the value is
        /// still serialized and returned by GetBuildingType.
        /// </summary>
        [SerializeField, ConditionalField(nameof(option), false, Option.Specific)] private BuildingType buildingType;
        [SerializeField] private CountType countType;

        public Option GetOption => option;
        public BuildingType GetBuildingType => buildingType;
        public bool UseOverallPoints => countType == CountType.OverallPoints;
        public bool UseHighestPoints => countType == CountType.HighestPoints;
        public bool UseCountAsPoints => countType == CountType.Count;
    }
}
