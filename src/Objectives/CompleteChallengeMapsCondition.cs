/*
 * Allows an event to be created once enough challenge-map highscore entries reach a ranking
 * threshold: the serialized ranking, or Bronze when any is set. It rescans the game manager's
 * highscores on each CanCreate call.
 */
using MyBox;
using SelviNia.Configs;
using SelviNia.GameEvents;
using UnityEngine;
using static SelviNia.Gameplay.HighscoreData;

namespace SelviNia.Objectives
{
    public class CompleteChallengeMapsCondition : MonoBehaviour, ICanCreateGameEvent
    {
        [SerializeField] int requiredAmount = 1;
        [SerializeField] bool any;
        [SerializeField, ConditionalField(nameof(any), inverse:true)] MapRanking mapRanking;

        public bool CanCreate()
        {
            // With requiredAmount at 0 or below, this passes even when there are no entries.
            return GetChallengeCount() >= requiredAmount;
        }

        int GetChallengeCount()
        {
            Gameplay.HighscoreData meta_highscoreData = Gameplay.GameManager.highscores;
            int count = 0;

            for (int i = 0; i < meta_highscoreData.challengeDatas.Count; i++)
            {
                // With any set, Bronze or better counts; otherwise the configured ranking.
                if (meta_highscoreData.challengeDatas[i].ranking >= (any ? MapRanking.Bronze : mapRanking))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
