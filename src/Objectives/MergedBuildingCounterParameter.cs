/*
 * Serializable counter settings that choose either all merged buildings or, when option is
 * Specific, one MergedBuildingType. The inspector shows the type field only for Specific.
 */
using UnityEngine;
using SelviNia.Configs;
using MyBox;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class MergedBuildingCounterParameter : CounterParameter
    {
        [SerializeField] private Option option;
        [SerializeField, ConditionalField(nameof(option), false, Option.Specific)] private MergedBuildingType mergedBuildingType;

        public Option GetOption => option;
        public MergedBuildingType GetMergedBuildingType => mergedBuildingType;
    }
}
