using System;
using UnityEngine;

namespace SelviNia.Leaderboards
{
    /// <summary>
    /// One leaderboard row; details holds extra score values.
    /// </summary>
    [Serializable]
    public struct LeaderboardUserData
    {
        public string username;
        public int rank;
        public int score;
        public int[] details;
    }
}
