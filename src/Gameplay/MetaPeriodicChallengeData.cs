using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// A meta container holding all periodic challenge data.
    /// </summary>
    [Serializable]
    public class MetaPeriodicChallengeData
    {
        [SerializeField]
        private List<PeriodicChallengeSaveData> elements = new List<PeriodicChallengeSaveData>();

        public void AddData(PeriodicChallengeSaveData data)
        {
            elements.Add(data);
        }

        /// <summary>
        /// Adds a new player's periodic challenge if no data is found. If data is found this will also update the player's score.
        /// </summary>
        public void AddOrUpdate(string id, int score)
        {
            PeriodicChallengeSaveData data = GetByID(id);
            if (data != null)
            {
                if (data.Score < score)
                    data.Score = score;
            }
            else
            {
                AddData(new PeriodicChallengeSaveData(id, score));
            }
        }

        /// <summary>
        /// Returns the player's periodic challenge score or 0 if no data is found.
        /// </summary>
        public int GetScore(string id)
        {
            PeriodicChallengeSaveData data = GetByID(id);
            return data != null ? data.Score : 0;
        }

        /// <summary>
        /// Looks for the data and returns it or returns null if no data exists for the given id.
        /// </summary>
        public PeriodicChallengeSaveData GetByID(string id)
        {
            // Linear search by id; only the first entry with a matching id is found.
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i].ID == id)
                    return elements[i];
            }
            return null;
        }
    }
}
