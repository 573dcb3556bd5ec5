/*
 * Serializable pair of a MapRanking and the integer points tied to it.
 */
using System;
using SelviNia.Configs;

namespace SelviNia.Gameplay
{
    [Serializable]
    public struct ChallengeRanking
    {
        public MapRanking mapRanking;
        public int points;
    }
}
