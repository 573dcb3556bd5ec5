/*
 * Keeps every section of the game configuration in one ScriptableObject and caches it in the
 * static _configs field after the first Load. Code that reads Configurations._configs directly, as
 * Deck does, needs Load to have run first, since the field stays null until then. On that first
 * load, Prepare collects the merged-building blockers and builds each map's level tables.
 */
using UnityEngine;
using SelviNia.Configs.PlayerConfig;

namespace SelviNia.Configs
{
    // The game's configuration data, one asset: Resources/Configurations(.json).
    public class Configurations : ScriptableObject
    {
        public static Configurations _configs;

        public Buildings buildings = new Buildings();
        public Decks decks = new Decks();
        public ExtraCards extraCards = new ExtraCards();
        public MergedBuildings mergedBuildings = new MergedBuildings();
        public Tiers tiers = new Tiers();
        public RewardXPs rewardXPs = new RewardXPs();
        public MapInfos mapInfos = new MapInfos();
        public MapShapes mapShapes = new MapShapes();
        public MapBiomes mapBiomes = new MapBiomes();
        public MapFeatures mapFeatures = new MapFeatures();
        public MapTransitions mapTransitions = new MapTransitions();
        public MapDecorations mapDecorations = new MapDecorations();
        public MapMarkers markers = new MapMarkers();
        public PlayerConfigs playerConfig = new PlayerConfigs();
        public Objectives.ObjectiveSettings objectives = new Objectives.ObjectiveSettings();
        public Hints hints = new Hints();
        public BuildingPreviewSettings buildingPreviewSettings = new BuildingPreviewSettings();
        public GameCursorIcons gameCursorIcons = new GameCursorIcons();

        // Loads the configuration asset once and prepares its derived tables. Returns it (or
        // null when the asset is missing).
        public static Configurations Load()
        {
            // Later calls return the cached instance, so Prepare runs once for each loaded asset.
            if (_configs != null)
                return _configs;
            Configurations configs = Resources.Load<Configurations>("Configurations");
            if (configs == null)
            {
                Debug.LogError("Configurations: Resources/Configurations not found");
                // A failed load caches nothing, so the next call tries again.
                return null;
            }
            // Prepare runs before the asset is cached, so Load never returns an unprepared
            // instance.
            configs.Prepare();
            _configs = configs;
            return _configs;
        }

        private void Prepare()
        {
            mergedBuildings.CollectValidBlockers();
            foreach (Map map in mapInfos.maps)
                map.CreateLevelTables();
        }
    }
}
