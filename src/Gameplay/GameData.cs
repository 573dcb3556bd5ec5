/*
 * Defines the records kept between sessions: a short summary read from save game files, the
 * highscore store with its per-map and per-challenge entries, and map definition files. After a
 * game, HighscoreData.AddCurrentHighscoreData reads GameData.loadedData and the local player's
 * points, picks an entry list by game mode and map kind, keeps only better results, and may queue
 * Steam leaderboard requests. Pending points and medals are collected in memory and folded into
 * the matching scenario-map entry when Save runs, and Save then writes the store as JSON under
 * Application.persistentDataPath. Loading goes through ApplyLoadedData, which converts older
 * stored versions, while MapData reads and writes its own JSON files under a project asset folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Utilities;
using SelviNia.Leaderboards;

namespace SelviNia.Gameplay
{
    /// <summary>
    ///     Minimal Basic data only used for reading data from save game files
    /// </summary>
    [Serializable]
    public struct BasicGameDataInfos
    {
        public string filePath;
        public string name;
        public Timestamp timestamp;

        public string saveGameVersion;
        /// <summary>
        /// Supplied by the caller together with the raw version string; nothing here derives it
        /// from saveGameVersion.
        /// </summary>
        public bool isValidSaveGameVersion;

        public GameMode gameMode;
        public int currentPoints;
        public int currentKeepLevel;
        public int playerCount;

        public int customMPMapgGoal;

        public string seed;
        public MapSize mapSize;
        public MapShape mapShape;
        public LandscapeType landscape;

        /// <summary>
        /// Copies each argument into the matching field, with no checks or defaults.
        /// </summary>
        public BasicGameDataInfos(string filePath, string name, Timestamp timestamp, string saveGameVersion, bool isValidSaveGameVersion, GameMode gameMode, int currentPoints, int currentKeepLevel, 
            int playerCount, int customMPMapgGoal, string seed, MapSize mapSize, MapShape mapShape, LandscapeType landscape)
        {
            this.filePath = filePath;
            this.name = name;
            this.timestamp = timestamp;

            this.saveGameVersion = saveGameVersion;
            this.isValidSaveGameVersion = isValidSaveGameVersion;

            this.gameMode = gameMode;
            this.currentPoints = currentPoints;
            this.currentKeepLevel = currentKeepLevel;
            this.playerCount = playerCount;

            this.customMPMapgGoal = customMPMapgGoal;

            this.seed = seed;
            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.landscape = landscape;
        }
    }

    /// <summary>
    ///     Data class containing highscore infos. Independent from other savegames
    /// </summary>
    [Serializable]
    public class HighscoreData
    {
        /// <summary>
        /// Save and Load both pass this name, combined with Application.persistentDataPath, to
        /// Helper.FilenameToPath, so every instance reads and writes the same file.
        /// </summary>
        public static string saveName = "highscores";
        public static string saveAppendix = ".save";

        /// <summary>
        /// Stamped into version on every Save and handled as the current format by ApplyLoadedData.
        /// Raising it needs a matching case there; otherwise files written in the new version would
        /// hit the default case on load and be reset.
        /// </summary>
        public static string currentHighscoreSaveVersion = "v0002";
        /// <summary>
        /// Holds the format read from disk until Save overwrites it with the current version.
        /// </summary>
        [SerializeField] private string version;

        // data
        [SerializeField] public List<HighscoreEntryData> highscoreDatas = new List<HighscoreEntryData>();
        /// <summary>
        /// The Add methods keep at most one entry per key (map size and shape, or challenge id):
        /// they update the first match instead of appending, and the lookups return that same first
        /// match.
        /// </summary>
        [SerializeField] public List<TierHighscoreEntryData> tierHighscoreDatas = new List<TierHighscoreEntryData>();
        [SerializeField] public List<ChallengeEntryData> challengeDatas = new List<ChallengeEntryData>();

        // get events
        public Action onAddNewMedal;

        // temp - to saveeach bit of better progression an update in stats
        private int newPoints;
        /// <summary>
        /// newPoints and newMedals collect totals between saves. Save hands them to the
        /// scenario-map entry of the current free-mode game. They are cleared once used, or when
        /// the current map is a free-terra map, and stay pending while no free-mode game is loaded.
        /// </summary>
        private int newMedals;

        /// <summary>
        /// Only adds to the pending total; the value reaches an entry's overallPoints when Save
        /// runs, either right here through saveInstant or on a later save.
        /// </summary>
        public void AddNewPoints(int points, bool saveInstant = false)
        {
            newPoints += points;
            if (saveInstant)
            {
                Save();
            }
        }

        /// <summary>
        /// Follows the same pending path as AddNewPoints and ends up in overallMedals.
        /// </summary>
        public void AddNewMedals(int medals, bool saveInstant = false)
        {
            newMedals += medals;
            if (saveInstant)
            {
                Save();
            }
        }

        /// <summary>
        /// A linear search that returns the first entry for the size and shape pair, or null. The
        /// returned object is the stored one, so changing it changes what the next Save writes.
        /// </summary>
        public HighscoreEntryData GetHighscoreDataForMap(MapSize mapSize, MapShape mapShape)
        {
            for (int i = 0; i < highscoreDatas.Count; i++)
            {
                if (highscoreDatas[i].mapSize == mapSize && highscoreDatas[i].mapShape == mapShape)
                {
                    return highscoreDatas[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The same lookup over the tier list used for free-terra maps.
        /// </summary>
        public TierHighscoreEntryData GetTierHighscoreDataForMap(MapSize mapSize, MapShape mapShape)
        {
            for (int i = 0; i < tierHighscoreDatas.Count; i++)
            {
                if (tierHighscoreDatas[i].mapSize == mapSize && tierHighscoreDatas[i].mapShape == mapShape)
                {
                    return tierHighscoreDatas[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Matches challenge ids by string equality and returns null when the challenge has no
        /// entry yet.
        /// </summary>
        public ChallengeEntryData GetHighscoreDataChallenge(string challengeId)
        {
            for (int i = 0; i < challengeDatas.Count; i++)
            {
                if (challengeDatas[i].challengeId.Equals(challengeId))
                {
                    return challengeDatas[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Create new highscore data and save it
        /// </summary>
        /// <param name="saveInstant"></param>
        public void AddCurrentHighscoreData(bool saveInstant = true)
        {
            // Does nothing without loaded game data, a current game and a local player.
            GameData gameData = GameData.loadedData;
            if (gameData != null && Game.currentGame != null && Game.currentGame.localPlayer != null)
            {
                int currentPoints = Game.currentGame.localPlayer.GetCurrentPoints();
                // Free mode splits by map preset. Scenario maps record a ranking, and free-terra
                // maps record a tier and also submit to Steam. A map that is neither records
                // nothing but still raises onAddNewMedal below.
                if (gameData.GetCurrentGameMode() == GameMode.Free)
                {
                    SelviNia.Configs.Map map = Configurations._configs.mapInfos.GetMapPreset(gameData.GetCurrentMapSize(), gameData.GetCurrentMapShape(), gameData.GetCurrentLandscape());
                    if (map.IsScenarioTerra)
                    {
                        MapRanking mapRanking = map.GetMapRakingFromPoints(currentPoints);

                        // Overall counts start at zero here; they grow only when Save folds in the
                        // pending points and medals.
                        HighscoreEntryData highscoreData = new HighscoreEntryData(gameData.GetCurrentMapSize(), gameData.GetCurrentMapShape(), currentPoints, mapRanking, 0, 0);
                        AddHighscoreData(highscoreData, saveInstant);
                    }
                    else if (map.IsFreeTerra)
                    {
                        TierHighscoreEntryData tierHighscoreData = new TierHighscoreEntryData(gameData.GetCurrentMapSize(), gameData.GetCurrentMapShape(), currentPoints, map.GetCurrentReachedTierFromPoints(currentPoints).tierType);
                        // The Steam request is queued before the local entry is added and saved,
                        // and it is queued whether or not the local score improves.
                        SaveHighscoreToSteamLeaderboards(map, currentPoints);
                        AddTierHighscoreData(tierHighscoreData, saveInstant);
                    }
                }
                else if (gameData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    // Periodic challenges store progress in MetaProgression and on a dated Steam
                    // leaderboard instead of in challengeDatas, then return early, so
                    // onAddNewMedal is not raised for them.
                    if (gameData.IsPeriodicChallenge)
                    {
                        PeriodicChallenge periodicChallenge = gameData.PeriodicChallenge;
                        MetaProgression.GetData.PeriodicChallengeData.AddOrUpdate(periodicChallenge.ID, currentPoints);

                        SteamLeaderboard.AddRequest(() => SteamLeaderboard.SetValidatedScore(periodicChallenge.GetLeaderboardName(), currentPoints, periodicChallenge.ScoreLimit, periodicChallenge.StartDateTime, periodicChallenge.EndDateTime));
                        return;
                    }
                    else
                    {
                        // Keeps the highest ranking whose point threshold is reached. List order
                        // does not matter, because rankings are compared by enum value. Example:
                        // thresholds of 100, 250 and 500 with rising rankings and 300 points end
                        // on the 250-point ranking.
                        MapRanking mapRanking = MapRanking.None;
                        if (gameData.challengeData != null)
                        {
                            List<ChallengeRanking> rankingList = gameData.challengeData.GetChallengeRankings();
                            for (int i = 0; i < rankingList.Count; i++)
                            {
                                if (currentPoints >= rankingList[i].points && rankingList[i].mapRanking > mapRanking)
                                {
                                    mapRanking = rankingList[i].mapRanking;
                                }
                            }
                        }

                        ChallengeEntryData challengeEntryData = new ChallengeEntryData(gameData.challengeData.challengeId, currentPoints, mapRanking);
                        AddChallengeData(challengeEntryData, saveInstant);
                    }
                }

                // Raised on every path except the periodic challenge, after the entry has been
                // added, and saved when saveInstant is set.
                onAddNewMedal?.Invoke();
            }
        }

        /// <summary>
        ///     Add new highscore or replace existing one if highscore is better then before
        /// </summary>
        /// <param name="highscoreData">Highscore data that should be new or replace an old one for a map</param>
        /// <param name="saveInstant"></param>
        public void AddHighscoreData(HighscoreEntryData highscoreData, bool saveInstant = true)
        {
            // Finds the first entry with the same size and shape. Only a strictly higher score
            // replaces the stored score and ranking, and overallPoints and overallMedals are never
            // touched here. Example: with 400 stored, a new 350 keeps 400, while a new 450 stores
            // 450 together with the new ranking.
            bool entryFound = false;
            int entryIndex = -1;

            for (int i = 0; i < highscoreDatas.Count; i++)
            {
                if (highscoreDatas[i].mapSize == highscoreData.mapSize && highscoreDatas[i].mapShape == highscoreData.mapShape)
                {
                    entryFound = true;
                    entryIndex = i;
                    break;
                }
            }

            // update entry
            if (entryFound && highscoreDatas[entryIndex].highscore < highscoreData.highscore)
            {
                highscoreDatas[entryIndex].highscore = highscoreData.highscore;
                highscoreDatas[entryIndex].ranking = highscoreData.ranking;
            }
            else if (!entryFound)
            {
                // A new key stores the passed object itself, so later changes to it through the
                // caller's reference change the stored entry.
                highscoreDatas.Add(highscoreData);
            }

            // Saving happens even when nothing changed, and each save also flushes the pending
            // points and medals.
            if (saveInstant)
            {
                Save();
            }
        }

        /// <summary>
        ///     Add new highscore or replace existing one if highscore is better then before
        /// </summary>
        /// <param name="tierHighscoreData">Highscore data that should be new or replace an old one for a map</param>
        /// <param name="saveInstant"></param>
        public void AddTierHighscoreData(TierHighscoreEntryData tierHighscoreData, bool saveInstant = true)
        {
            // Follows the same rule as AddHighscoreData over the tier list: the tier is replaced
            // only together with a strictly higher score.
            bool entryFound = false;
            int entryIndex = -1;

            for (int i = 0; i < tierHighscoreDatas.Count; i++)
            {
                if (tierHighscoreDatas[i].mapSize == tierHighscoreData.mapSize && tierHighscoreDatas[i].mapShape == tierHighscoreData.mapShape)
                {
                    entryFound = true;
                    entryIndex = i;
                    break;
                }
            }

            // update entry
            if (entryFound && tierHighscoreDatas[entryIndex].highscore < tierHighscoreData.highscore)
            {
                tierHighscoreDatas[entryIndex].highscore = tierHighscoreData.highscore;
                tierHighscoreDatas[entryIndex].tier = tierHighscoreData.tier;
            }
            else if (!entryFound)
            {
                tierHighscoreDatas.Add(tierHighscoreData);
            }

            if (saveInstant)
            {
                Save();
            }
        }

        /// <summary>
        ///     Add new highscore or replace existing one if highscore is better then before
        /// </summary>
        /// <param name="challengeEntryData">Highscore data that should be new or replace an old one for a challenge</param>
        /// <param name="saveInstant"></param>
        public void AddChallengeData(ChallengeEntryData challengeEntryData, bool saveInstant = true)
        {
            bool entryFound = false;
            int entryIndex = -1;

            for (int i = 0; i < challengeDatas.Count; i++)
            {
                if (challengeDatas[i].challengeId == challengeEntryData.challengeId)
                {
                    entryFound = true;
                    entryIndex = i;
                    break;
                }
            }

            // update entry
            if (entryFound)
            {
                ChallengeEntryData existingEntry = challengeDatas[entryIndex];
                // either highscore is higher or or a higher medal has been achived
                if (existingEntry.highscore < challengeEntryData.highscore || existingEntry.ranking < challengeEntryData.ranking)
                {
                    // A better ranking alone is enough here, and both fields are then overwritten,
                    // so the stored score can go down. Example: a stored 500 with ranking 1 and a
                    // new 450 with ranking 2 becomes 450 with ranking 2.
                    challengeDatas[entryIndex].highscore = challengeEntryData.highscore;
                    challengeDatas[entryIndex].ranking = challengeEntryData.ranking;
                }
            }
            else
            {
                challengeDatas.Add(challengeEntryData);
            }

            if (saveInstant)
            {
                Save();
            }
        }

        /// <summary>
        /// Write temporary stat values to persistent data right before saving
        /// </summary>
        private void AddNewPointsAndMedalsToEntry()
        {
            // Runs only while the loaded game is in Free mode; otherwise the pending values stay
            // for a later save. The map here is looked up by size and shape only.
            GameData gameData = GameData.loadedData;
            if (gameData != null && gameData.GetCurrentGameMode() == GameMode.Free)
            {
                MapSize mapSize = gameData.GetCurrentMapSize();
                MapShape mapShape = gameData.GetCurrentMapShape();
                SelviNia.Configs.Map map = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapSize, mapShape);

                if (gameData != null)
                {
                    if (map.IsScenarioTerra)
                    {
                        int entryIndex = -1;
                        for (int i = 0; i < highscoreDatas.Count; i++)
                        {
                            if (highscoreDatas[i].mapSize == mapSize && highscoreDatas[i].mapShape == mapShape)
                            {
                                entryIndex = i;
                                break;
                            }
                        }

                        // With no entry yet, AddCurrentHighscoreData(true) tries to add one and
                        // save. When it adds the entry, that save re-enters this method, finds the
                        // new entry, adds the pending values and clears them, so the addition
                        // below then adds zeros.
                        if (entryIndex == -1)
                        {
                            AddCurrentHighscoreData(true);
                            // Looks the entry up again; if none was added, for instance without a
                            // local player, the pending values are kept for a later save.
                            entryIndex = highscoreDatas.FindIndex(e => e.mapSize == mapSize && e.mapShape == mapShape);
                            if (entryIndex == -1)
                            {
                                return;
                            }
                        }

                        // These are running totals across saves, unlike highscore, which keeps
                        // only the best single result.
                        highscoreDatas[entryIndex].overallPoints += newPoints;
                        highscoreDatas[entryIndex].overallMedals += newMedals;

                        newPoints = 0;
                        newMedals = 0;
                    }
                    else if (map.IsFreeTerra)
                    {
                        int entryIndex = -1;
                        for (int i = 0; i < tierHighscoreDatas.Count; i++)
                        {
                            if (tierHighscoreDatas[i].mapSize == mapSize && tierHighscoreDatas[i].mapShape == mapShape)
                            {
                                entryIndex = i;
                                break;
                            }
                        }

                        // Free-terra maps keep no running totals, so the pending values are
                        // dropped after trying to add a tier entry when none exists.
                        if (entryIndex == -1)
                        {
                            AddCurrentHighscoreData(true);
                        }

                        newPoints = 0;
                        newMedals = 0;
                    }
                }
            }
        }

        #region Serialisation

        public void Save(Action<bool> callback = null)
        {
            // Pending values are folded in first so they are part of the written file; this call
            // can itself save again through AddCurrentHighscoreData.
            AddNewPointsAndMedalsToEntry();
            version = currentHighscoreSaveVersion;

            // The callback, if given, receives the success flag from Helper.SaveAsJson.
            Helper.SaveAsJson(this, Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), false, callback);
        }

        /// <summary>
        /// Returns this without using the read result directly; the stored data is applied only
        /// inside the success callback, which then receives this instance rather than the freshly
        /// read object. On failure, nothing here changes and callbackFailure is forwarded.
        /// </summary>
        public HighscoreData Load(Action<HighscoreData> callbackSuccess = null, Action callbackFailure = null)
        {
            Helper.ReadFromJson<HighscoreData>(Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix),
                (highscoreData) =>
                {
                    this.ApplyLoadedData(highscoreData);
                    if (callbackSuccess != null)
                    {
                        callbackSuccess(this);
                    }
                },
                callbackFailure);

            return this;
        }

        private void ApplyLoadedData(HighscoreData highscoreData)
        {
            // A null read result leaves the current lists as they are.
            if (highscoreData != null)
            {
                if (!string.IsNullOrEmpty(highscoreData.version))
                {
                    switch (highscoreData.version)
                    {
                        // For the oldest format, the tier and challenge lists start empty and only
                        // highscore entries for scenario maps are kept. When mapInfos is null,
                        // every list ends up empty. The version on this instance is left
                        // unchanged; Save stamps the current one anyway.
                        case "v0001":
                            {
                                this.challengeDatas = new List<ChallengeEntryData>();
                                this.tierHighscoreDatas = new List<TierHighscoreEntryData>();
                                this.highscoreDatas = new List<HighscoreEntryData>();

                                if (Configurations._configs.mapInfos != null)
                                {
                                    for (int i = 0; i < highscoreData.highscoreDatas.Count; i++)
                                    {
                                        if (Configurations._configs.mapInfos.GetMapBySizeAndShape(highscoreData.highscoreDatas[i].mapSize, highscoreData.highscoreDatas[i].mapShape).IsScenarioTerra)
                                        {
                                            highscoreDatas.Add(highscoreData.highscoreDatas[i]);
                                        }
                                    }
                                }
                            }
                            break;
                        case "v0002":
                            {
                                // For the current format, the loaded lists are taken over as they
                                // are, without copying.
                                this.tierHighscoreDatas = highscoreData.tierHighscoreDatas;
                                this.highscoreDatas = highscoreData.highscoreDatas;
                                this.challengeDatas = highscoreData.challengeDatas;
                            }
                            break;
                        default:
                            {
                                // An unknown version string is handled like a missing one: all
                                // lists are emptied and the current version is set.
                                this.version = currentHighscoreSaveVersion;

                                this.tierHighscoreDatas = new List<TierHighscoreEntryData>();
                                this.highscoreDatas = new List<HighscoreEntryData>();
                                this.challengeDatas = new List<ChallengeEntryData>();
                            }
                            break;
                    }
                }
                else
                {
                    this.version = currentHighscoreSaveVersion;

                    this.tierHighscoreDatas = new List<TierHighscoreEntryData>();
                    this.highscoreDatas = new List<HighscoreEntryData>();
                    this.challengeDatas = new List<ChallengeEntryData>();
                }
            }
        }

        private void SaveHighscoreToSteamLeaderboards(SelviNia.Configs.Map currentMap, int points)
        {
            // The name and limit are read now, while the score details are computed inside the
            // lambda, that is, when the queued request runs.
            string leaderboardName = currentMap.LeaderboardName;
            int scoreLimit = currentMap.LeaderboardScoreLimit;
            SteamLeaderboard.AddRequest(() => SteamLeaderboard.SetValidatedScore(leaderboardName, points, scoreLimit, GameStatsHelper.GetLeaderboardScoreDetails()));
        }

        #endregion
    }

    /// <summary>
    ///     Data class containing infos about a highscore entry (depends on combination or mapsize and mapshape)
    /// </summary>
    [Serializable]
    public class HighscoreEntryData
    {
        // Map infos (not changeable - for save purposes!)
        public MapSize mapSize = MapSize.Medium;
        /// <summary>
        /// Size and shape together form the key that the Add and lookup methods match on; the only
        /// constructor overwrites the Medium initializer.
        /// </summary>
        public MapShape mapShape;

        // highscore infos
        public int highscore;
        /// <summary>
        /// ranking follows highscore, because AddHighscoreData replaces both together.
        /// </summary>
        public MapRanking ranking;
        /// <summary>
        /// These grow across saves from the pending points and medals; AddHighscoreData never
        /// changes them.
        /// </summary>
        public int overallPoints;
        public int overallMedals;

        public HighscoreEntryData(MapSize mapSize, MapShape mapShape, int highscore, MapRanking mapRanking, int overallPoints, int overallMedals)
        {
            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.highscore = highscore;
            this.ranking = mapRanking;
            this.overallPoints = overallPoints;
            this.overallMedals = overallMedals;
        }
    }

    /// <summary>
    ///     Data class containing infos about a tier-highscore entry (depends on combination or mapsize and mapshape)
    /// </summary>
    [Serializable]
    public class TierHighscoreEntryData
    {
        // Map infos (not changeable - for save purposes!)
        public MapSize mapSize = MapSize.Medium;
        /// <summary>
        /// Uses the same size and shape key as HighscoreEntryData, for free-terra maps.
        /// </summary>
        public MapShape mapShape;

        // highscore infos
        public int highscore;
        /// <summary>
        /// The tier reached with highscore; it is replaced only together with a higher score.
        /// </summary>
        public TierType tier;

        public TierHighscoreEntryData(MapSize mapSize, MapShape mapShape, int highscore, TierType tier)
        {
            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.highscore = highscore;
            this.tier = tier;
        }
    }

    /// <summary>
    ///     Data class containing infos about a highscore entry (depends on the challenge id)
    /// </summary>
    [Serializable]
    public class ChallengeEntryData
    {
        // Map infos (not changeable - for save purposes!)
        public string challengeId;
        // highscore infos
        public int highscore;
        /// <summary>
        /// challengeId is the only key. AddChallengeData can replace ranking and highscore when
        /// either one improves.
        /// </summary>
        public MapRanking ranking;

        public ChallengeEntryData(string challengeId, int highscore, MapRanking mapRanking)
        {
            this.challengeId = challengeId;

            this.highscore = highscore;
            this.ranking = mapRanking;
        }
    }

    /// <summary>
    ///     Data class containing infos about a map save file
    /// </summary>
    [Serializable]
    public class MapData
    {
        // helper
        public static string saveAppendix = ".mapsave.json";
        public static string savePrefix = "";
        /// <summary>
        /// Save and Load resolve files against this project-relative asset folder, not
        /// Application.persistentDataPath, with saveAppendix as the file ending.
        /// </summary>
        public static string projectDirectoryPath = "Assets/ScriptableObjects/Maps/";

        // map data
        [SerializeField] public Timestamp timestamp; // used for sorting in savegame and map lists
        /// <summary>
        /// The non-copy constructors set this to the decimal text of DateTime.Now's hash code; Save
        /// replaces it only when createNewId is true.
        /// </summary>
        [SerializeField] public string mapId = "";
        [HeaderAttribute("NOTICE: modifiedCellDatas are hidden for performance - use the Inspector's debug mode to see them")]
        [SerializeField] public string seed = "";
        [SerializeField] public MapSize mapSize = MapSize.Medium;
        [SerializeField] public MapShape mapShape = MapShape.Hexagon;
        [SerializeField] public LandscapeType landscape = LandscapeType.Normal;
        /// <summary>
        /// Min and Range limit only edits made in the Unity inspector; constructors and Load store
        /// any value passed.
        /// </summary>
        [SerializeField, Min(0)] public int elevationOffset = 0; // added to every cell
        [SerializeField, Range(-1, 1)] public float normalizedCurveOffsetX = 0; // can be between -1 and 1
        [SerializeField, Range(-1, 1)] public float normalizedCurveOffsetY = 0; // can be between -1 and 1
        /// <summary>
        /// The constructors and Load always wrap the cell lists in new lists, so no two MapData
        /// instances share a list object.
        /// </summary>
        [SerializeField] public List<HexCellData> allCellDatas = new List<HexCellData>();
        [SerializeField] public List<HexCellData> modifiedCellDatas = new List<HexCellData>();

        public Vector2 normalizedCurveOffset => new Vector2(normalizedCurveOffsetX, normalizedCurveOffsetY);

        /// <summary>
        /// Builds the default map: a medium hexagon with normal landscape, no offsets, a random
        /// seed and empty cell lists.
        /// </summary>
        public MapData()
        {
            timestamp = new Timestamp(DateTime.Now);
            this.mapId = DateTime.Now.GetHashCode().ToString();

            mapSize = MapSize.Medium;
            mapShape = MapShape.Hexagon;
            landscape = LandscapeType.Normal;
            elevationOffset = 0;
            normalizedCurveOffsetX = 0f;
            normalizedCurveOffsetY = 0f;

            SetRandomSeed();
            allCellDatas = new List<HexCellData>();
            modifiedCellDatas = new List<HexCellData>();
        }

        public MapData(string seed, MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset)
        {
            timestamp = new Timestamp(DateTime.Now);
            this.mapId = DateTime.Now.GetHashCode().ToString();

            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.landscape = landscape;
            this.elevationOffset = elevationOffset;
            this.normalizedCurveOffsetX = normalizedCurveOffset.x;
            this.normalizedCurveOffsetY = normalizedCurveOffset.y;

            // A null or empty seed is replaced by a random one, so a map built here always has a
            // seed.
            if (string.IsNullOrEmpty(seed))
            {
                SetRandomSeed();
            }
            else
            {
                this.seed = seed;
            }

            allCellDatas = new List<HexCellData>();
            modifiedCellDatas = new List<HexCellData>();
        }

        public MapData(MapData mapData)
        {
            // A null source leaves every field at its initializer value, including empty cell
            // lists and an empty mapId.
            if (mapData != null)
            {
                this.timestamp = mapData.timestamp;
                this.mapId = mapData.mapId;
                this.seed = mapData.seed;

                this.mapSize = mapData.mapSize;
                this.mapShape = mapData.mapShape;
                this.landscape = mapData.landscape;

                this.elevationOffset = mapData.elevationOffset;
                this.normalizedCurveOffsetX = mapData.normalizedCurveOffsetX;
                this.normalizedCurveOffsetY = mapData.normalizedCurveOffsetY;

                // New lists over the same elements: adding or removing cells in one map does not
                // affect the other.
                this.allCellDatas = new List<HexCellData>(mapData.allCellDatas);
                this.modifiedCellDatas = new List<HexCellData>(mapData.modifiedCellDatas);
            }
        }

        public MapData(Timestamp timestamp, string mapId, string seed, MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset, List<HexCellData> allCellDatas, List<HexCellData> modifiedCellDatas)
        {
            this.timestamp = timestamp;
            this.mapId = mapId;
            this.seed = seed;

            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.landscape = landscape;

            this.elevationOffset = elevationOffset;
            this.normalizedCurveOffsetX = normalizedCurveOffset.x;
            this.normalizedCurveOffsetY = normalizedCurveOffset.y;

            // Both lists must be non-null, since List's copy constructor throws on null.
            this.allCellDatas = new List<HexCellData>(allCellDatas);
            this.modifiedCellDatas = new List<HexCellData>(modifiedCellDatas);
        }

        public void SetRandomSeed()
        {
            string seed = Helper.GenerateRandomSeed();
            this.seed = seed;
        }

        #region Serialisation

        public void Save(string filename, Action<bool> callback = null, bool createNewId = false)
        {
            // set new id so we know we are saving from scratch
            if (createNewId)
            {
                this.mapId = DateTime.Now.GetHashCode().ToString();
            }
            // The timestamp is refreshed on every save, which moves the map in lists sorted by it.
            this.timestamp = new Timestamp(DateTime.Now);

            // caclulate path
            string filePath = Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix);

            // save data
            Helper.SaveAsJson(this, filePath, false, (success) =>
            {
                callback?.Invoke(success);
            });
        }

        public MapData Load(string filename, Action<MapData> callbackSuccess = null, Action callbackFailure = null)
        {
            // Uses the value returned by ReadFromJson rather than the callbacks; the callbacks
            // receive the read object, not this instance.
            MapData loadedMapData = Helper.ReadFromJson<MapData>(Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix), callbackSuccess, callbackFailure);
            // timestamp is not copied, so this instance keeps its own. When nothing is read, all
            // fields stay unchanged and this is still returned.
            if (loadedMapData != null)
            {
                this.mapId = loadedMapData.mapId;
                this.seed = loadedMapData.seed;

                this.mapSize = loadedMapData.mapSize;
                this.mapShape = loadedMapData.mapShape;
                this.landscape = loadedMapData.landscape;

                this.elevationOffset = loadedMapData.elevationOffset;
                this.normalizedCurveOffsetX = loadedMapData.normalizedCurveOffsetX;
                this.normalizedCurveOffsetY = loadedMapData.normalizedCurveOffsetY;

                this.allCellDatas = new List<HexCellData>(loadedMapData.allCellDatas);
                this.modifiedCellDatas = new List<HexCellData>(loadedMapData.modifiedCellDatas);
            }

            return this;
        }

        #endregion
    }
}
