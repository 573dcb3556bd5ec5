/*
 * Holds one leaderboard row: player name, global rank, score and detail values.
 */
namespace SelviNia.Leaderboards
{
    [System.Serializable]
    public struct LeaderboardUserData
    {
        public string username;
        public int rank;
        public int score;
        public int[] details;
    }
}
