using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// A special reference type for periodic challenges with one extra parameter - only contains the id of a reference which contains the GameSettings of it.
    /// </summary>
    [System.Serializable]
    public class PeriodicChallengeReference
    {
        public string Id => id;
        public PeriodicChallenge PeriodicChallenge
        {
            get
            {
                // Resolved lazily from the id and cached. An empty id stays null without a lookup.
                if (periodicChallenge == null && !string.IsNullOrEmpty(id))
                    periodicChallenge = GameManager.GetPeriodicChallengesData().GetPeriodicChallenge(id);

                return periodicChallenge;
            }
            set
            {
                periodicChallenge = value;
                // Setting null clears the id, so the serialized reference becomes empty.
                if (periodicChallenge != null)
                    id = value.ID;
                else
                    id = string.Empty;
            }
        }

        [SerializeField]
        private string id = string.Empty;

        private PeriodicChallenge periodicChallenge;
    }
}
