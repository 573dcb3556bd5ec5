/*
 * Serializable record that pairs a challenge ID with a score, so a stored result can be matched
 * back to its challenge by ID.
 */
using System;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [Serializable]
    public class PeriodicChallengeSaveData
    {
        public string ID => id;

        public int Score
        {
            get => score;
            // The setter lets the stored score be replaced in place.
            set => score = value;
        }

        //--- Data -----------------------------------------------------------

        [SerializeField] private string id = string.Empty;
        [SerializeField] private int score;

        //--- Constructor ----------------------------------------------------

        public PeriodicChallengeSaveData(string id, int score)
        {
            this.id = id;
            this.score = score;
        }
    }
}
