using SelviNia.Configs;
using SelviNia.Utilities;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// A statistic sent with a leaderboard score as one detail value.
    /// </summary>
    public struct LeaderboardStat
    {
        public GameStatType statType;

        public LeaderboardStat(GameStatType statType)
        {
            this.statType = statType;
        }

        public string LocaID()
        {
            return Helper.ToLocaId(statType);
        }
    }

    /// <summary>
    /// The leaderboard details: the local player's game statistics, in a fixed order that
    /// uploads and the leaderboard rows share.
    /// </summary>
    public static class GameStatsHelper
    {
        private static readonly LeaderboardStat[] leaderboardStats =
        {
            new LeaderboardStat(GameStatType.BuildingsBuiltTotal),
            new LeaderboardStat(GameStatType.MergedBuildings),
            new LeaderboardStat(GameStatType.ExtraCardsBuiltTotal),
            new LeaderboardStat(GameStatType.DecksDrawnTotal),
        };

        public static LeaderboardStat[] GetLeaderboardStats()
        {
            return leaderboardStats;
        }

        public static int GetLeaderboardStatsCount()
        {
            return leaderboardStats.Length;
        }

        /// <summary>
        /// One value per leaderboard stat, from the local player's stats; zeros outside a game.
        /// </summary>
        public static int[] GetLeaderboardScoreDetails()
        {
            int[] details = new int[leaderboardStats.Length];
            if (Game.currentGame == null || Game.currentGame.localPlayer == null)
            {
                return details;
            }

            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            for (int i = 0; i < leaderboardStats.Length; i++)
            {
                details[i] = gameStats.GetStatByType(leaderboardStats[i].statType);
            }
            return details;
        }
    }
}
