/*
 * Decides whether a challenge-map objective applies to the loaded game, and narrows challenge
 * highscore entries to the configured challenge. CanCreate reads the current mode and challenge
 * from GameData.loadedData. GetFilteredChallengeDatas works only on the list it is given.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.Serialization;
using MyBox;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class ChallengeMapCounterParameter : CounterParameter
    {
        public enum MapCounterType
        {
            /// <summary>
            /// Any is -1, so the named options start at 0, and a field left at its default int
            /// value is AnyPuzzleChallenge, not Any.
            /// </summary>
            Any = -1,

            [InspectorName("Any Puzzle Challenge")]
            AnyPuzzleChallenge,

            [InspectorName("Specific Puzzle Challenge")]
            SpecificPuzzleChallenge,

            [InspectorName("Any Periodic Challenge")]
            AnyPeriodicChallenge,

            [InspectorName("Specific Periodic Challenge")]
            SpecificPeriodicChallenge
        }
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name. The ID is only
        /// editable for the two Specific types.
        /// </summary>
        [SerializeField, FormerlySerializedAs("challengePathID"), ConditionalField(nameof(mapCounterType), false, MapCounterType.SpecificPuzzleChallenge, MapCounterType.SpecificPeriodicChallenge)] private string challengeID = string.Empty;

        [SerializeField] private MapCounterType mapCounterType;

        public override bool CanCreate()
        {
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Challenge) { return false; }

            if (mapCounterType == MapCounterType.Any)
            {
                return true;
            }

            if (mapCounterType == MapCounterType.AnyPuzzleChallenge && GameData.loadedData.IsPeriodicChallenge == false)
            {
                return true;
            }

            if (mapCounterType == MapCounterType.AnyPeriodicChallenge && GameData.loadedData.IsPeriodicChallenge)
            {
                return true;
            }

            // A specific periodic type needs both a periodic run and a matching periodic ID. An ID
            // mismatch falls through to the puzzle-challenge ID check below.
            if (mapCounterType == MapCounterType.SpecificPeriodicChallenge && GameData.loadedData.IsPeriodicChallenge &&
                challengeID == GameData.loadedData.PeriodicChallenge.ID)
            {
                return true;
            }

            // Reached by every type not accepted above. It passes when challengeID equals the ID
            // stored in challengeData.
            if (challengeID == GameData.loadedData.challengeData.challengeId)
            {
                return true;
            }

            return false;
        }

        public List<ChallengeEntryData> GetFilteredChallengeDatas(List<ChallengeEntryData> highscores)
        {
            // Any, AnyPuzzleChallenge and AnyPeriodicChallenge keep the list as is; the specific
            // types filter by challenge ID.
            if (mapCounterType == MapCounterType.Any || mapCounterType == MapCounterType.AnyPuzzleChallenge ||
                mapCounterType == MapCounterType.AnyPeriodicChallenge)
            {
                return highscores;
            }

            // Specific types get a new list, while the Any types get the input list itself. For
            // entries with IDs A, B, A and challengeID A, two entries are kept, in their original
            // order.
            List<ChallengeEntryData> listToReturn = new List<ChallengeEntryData>();

            for (int i = 0; i < highscores.Count; i++)
            {
                if (challengeID == highscores[i].challengeId)
                {
                    listToReturn.Add(highscores[i]);
                }
            }

            return listToReturn;
        }
    }
}
