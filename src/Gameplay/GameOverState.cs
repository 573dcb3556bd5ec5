/*
 * End-of-game outcomes with running (0) meaning no end yet; values are implicit, so each entry's
 * number is its position, and inserting one shifts every later value.
 */
namespace SelviNia.Gameplay
{
    [System.Serializable]
    public enum GameOverState
    {
        running,

        SPWon,
        SPMapFullWon,
        SPCannotBuildWon,

        SPLost,

        MPMapFull,
        MPCannotBuild,
        MPGameOver,
        MPWon,

        SPMapFullLost,
        SPCannotBuildLost,

        ChallengeWon,
        ChallengeCannotBuildWon,

        ChallengeLost
    }
}
