namespace SelviNia.Utilities
{
    /// <summary>
    /// Layer and tag names used for raycasts and prop spawning. An empty water layer or building
    /// tag switches that check off.
    /// </summary>
    public static class LayerSettings
    {
        public static string terrainLayerName = "Terrain";
        public static string waterLayerName = "Water";
        public static string raycastHelperLayerName = "RaycastHelper";
        public static string noPropSpawningLayerName = "NoPropSpawning";
        public static string challengeMapLayerName = "ChallengeMap";
        public static string buildingTag = "Building";
    }
}
