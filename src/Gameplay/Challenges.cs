/*
 * ScriptableObject asset, created from the editor's asset menu, that holds the ordered challenge
 * list together with reward amounts, a keep upgrade step and a periodic challenges asset. Id
 * lookups match against each entry's parsed ChallengeData, and list order decides which challenge
 * follows another.
 */
using System;
using System.Linq;
using UnityEngine;
using Mirror;
using DG.Tweening;
using SelviNia.UI;
using System.Collections.Generic;
using SelviNia.Configs;

namespace SelviNia.Gameplay {
    [CreateAssetMenu(fileName = "Challenges", menuName = "SelviNia/Challenges/Challenges", order = 1)]
    public class Challenges : ScriptableObject
    {
        [SerializeField] private List<Challenge> challenges = new List<Challenge>();

        [SerializeField] private KeepUpgradeStep challengeKeepInfo;
        
        [HeaderAttribute("Rewards")]
        [SerializeField] private int rewardBronze = 100;
        [SerializeField] private int rewardSilver = 100;
        [SerializeField] private int rewardGold = 100;

        [SerializeField] private PeriodicChallenges periodicChallenges;

        private bool alwaysSaveToNew = true;

        public int RewardBronze => rewardBronze;
        public int RewardSilver => rewardSilver;
        public int RewardGold => rewardGold;

        public KeepUpgradeStep GetChallengeKeepUpgradeStep()
        {
            return challengeKeepInfo;
        }

        public List<Challenge> GetChallenges()
        {
            // Returns a new list holding the same Challenge references, so callers can add or
            // remove entries without changing the asset's own list.
            return new List<Challenge>(challenges);
        }
        
        public Challenge GetChallengeById(string id)
        {
            // Each comparison reads the ChallengeData property, which parses that entry's JSON
            // again; no match gives index -1 and a null result.
            int index = challenges.FindIndex(x => x.ChallengeData.challengeId == id);
            if (index > -1) return challenges[index];
            return null;
        }

        public Challenge GetChallengeAfterId(string id)
        {
            int index = challenges.FindIndex(x => x.ChallengeData.challengeId == id);
            // Example: with three challenges and the id at index 2, indexNext is 3, which is not
            // below Count, so null is returned; an unknown id gives -1 and also null.
            int indexNext = index + 1;
            if (index > -1 && indexNext < challenges.Count)
            {
                return challenges[indexNext];
            }
            return null;
        }

        public PeriodicChallenges GetPeriodicChallengesScriptable()
        {
            return periodicChallenges;
        }
    }
}
