namespace SelviNia.Objectives
{
    /// <summary>
    /// Stats summed over all games, each kept by a hidden GlobalStatObjective.
    /// </summary>
    public enum GlobalStatType
    {
        GoldMedalChallengeModeTerras,
        GoldMedalScapeModeTerras,
        PlayedSpecialCards,
        Upgrades,
    }
}
