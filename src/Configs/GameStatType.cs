namespace SelviNia.Configs
{
    /// <summary>
    /// Statistics of one game: shown on the rating panel, rewarded with experience, sent as
    /// leaderboard details. GameStats.GetStatByType counts the totals.
    /// </summary>
    public enum GameStatType
    {
        PlayTime,
        KeepLevelReached,
        BuildingsBuiltTotal,
        MostPointsBuilding,
        DecksDrawnTotal,
        MostDrawnDeck,
        MostPointsDeck,
        MergedBuildings,
        BuildingsRating,
        TerraCoverage,
        AverageBuildingPoints,
        MostPointsBuildingType,
        ExtraCardsBuiltTotal,
        MostBuiltBuilding,
        HighestValue,
        DestroyedFeatures,
    }
}
