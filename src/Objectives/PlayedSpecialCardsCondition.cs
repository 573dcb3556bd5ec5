/*
 * Allows an event to be created once the global count of played special cards reaches
 * requiredAmount, which defaults to 1.
 */
using SelviNia.Configs;
using SelviNia.GameEvents;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class PlayedSpecialCardsCondition : MonoBehaviour, ICanCreateGameEvent
    {
        [SerializeField] int requiredAmount = 1;
        public bool CanCreate()
        {
            return GlobalStatsTracker.GetValue(GlobalStatType.PlayedSpecialCards) >= requiredAmount;
        }
    }
}
