/*
 * Serializable record of a DeckType with an integer count and an overall points total.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [System.Serializable]
    public struct DeckCount
    {
        public DeckType deckType;
        public int count;
        public int overallPoints;
    }
}
