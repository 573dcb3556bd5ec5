/*
 * Allows an event to be created once the global gold-medal scape-mode stat reaches requiredAmount,
 * which defaults to 0.
 */
using SelviNia.Configs;
using SelviNia.GameEvents;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class EarnGoldMedalsInScapeMode : MonoBehaviour, ICanCreateGameEvent
    {
        [SerializeField] int requiredAmount;

        public bool CanCreate()
        {
            return GlobalStatsTracker.GetValue(GlobalStatType.GoldMedalScapeModeTerras) >= requiredAmount;
        }
    }
}
