/*
 * Allows an event to be created once enough entries in the game manager's highscoreDatas list
 * reach the configured ranking, or Bronze when any is set. It works like the challenge-map
 * condition but counts the other list.
 */
using MyBox;
using SelviNia.Configs;
using SelviNia.GameEvents;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class CompleteScapeModeTerrasCondition : MonoBehaviour, ICanCreateGameEvent
    {
        [SerializeField] int requiredAmount = 1;
        [SerializeField] bool any;
        [SerializeField, ConditionalField(nameof(any), inverse:true)] MapRanking mapRanking;

        public bool CanCreate()
        {
            return GetTerraCount() >= requiredAmount;
        }

        int GetTerraCount()
        {
            // The list is read fresh on each call, so the result follows the latest stored
            // highscores.
            Gameplay.HighscoreData meta_highscoreData = Gameplay.GameManager.highscores;
            int count = 0;

            for (int i = 0; i < meta_highscoreData.highscoreDatas.Count; i++)
            {
                // As in the challenge condition: with any set, Bronze or better counts.
                if (meta_highscoreData.highscoreDatas[i].ranking >= (any ? MapRanking.Bronze : mapRanking))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
