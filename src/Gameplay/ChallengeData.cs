/*
 * Holds one challenge's saveable state: an id, a timestamp, building and extra card stacks, and a
 * list of point goals per map ranking. It reads and writes that state as JSON through Helper,
 * under a path built from the static directory, prefix and appendix fields. Each constructor
 * starts with Bronze, Silver and Gold rankings at 0 points, which the ranking getters and setter
 * then look up by MapRanking.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Gameplay
{
    [Serializable]
    public class ChallengeData
    {
        #region Save Variables

        /// <summary>
        /// These statics are shared by every instance, so changing one changes the path that every
        /// later Save and Load uses.
        /// </summary>
        public static string saveAppendix = ".challengesave.json";
        public static string savePrefix = "";
        public static string projectDirectoryPath = "Assets/ScriptableObjects/Challenges/";

        [SerializeField] public Timestamp timestamp;

        [SerializeField] public string challengeId;

        [SerializeField] public List<BuildingStack> buildings;

        [SerializeField] public List<CardStack> extras;

        [SerializeField] public List<ChallengeRanking> rankings;

        #endregion Save Variables

        #region Constructor

        public ChallengeData()
        {
            challengeId = "";
            buildings = new List<BuildingStack>();
            extras = new List<CardStack>();
            rankings = new List<ChallengeRanking>
            {
                new ChallengeRanking { mapRanking = MapRanking.Bronze, points = 0 },
                new ChallengeRanking { mapRanking = MapRanking.Silver, points = 0 },
                new ChallengeRanking { mapRanking = MapRanking.Gold, points = 0 }
            };
            // Initialize replaces the values set above with a fresh timestamp, a time-derived id
            // and new lists.
            Initialize();
        }

        public ChallengeData(ChallengeData challengeData)
        {
            this.challengeId = "";
            this.buildings = new List<BuildingStack>();
            this.extras = new List<CardStack>();
            this.rankings = new List<ChallengeRanking>
            {
                new ChallengeRanking { mapRanking = MapRanking.Bronze, points = 0 },
                new ChallengeRanking { mapRanking = MapRanking.Silver, points = 0 },
                new ChallengeRanking { mapRanking = MapRanking.Gold, points = 0 }
            };


            if (challengeData is not null)
            {
                timestamp = challengeData.timestamp;
                challengeId = challengeData.challengeId;
                // Only the lists are new here; the stacks and rankings they hold come straight
                // from the source's lists.
                buildings = new List<BuildingStack>(challengeData.buildings);
                extras = new List<CardStack>(challengeData.extras);
                rankings = new List<ChallengeRanking>(challengeData.rankings);
            }
            else
                Initialize();
        }

        private void Initialize()
        {
            timestamp = new Timestamp(DateTime.Now);
            // The id is the hash of the current time as decimal text, so it can be negative.
            challengeId = DateTime.Now.GetHashCode().ToString();
            buildings = new List<BuildingStack>();
            extras = new List<CardStack>();
            rankings = new List<ChallengeRanking>
            {
                new ChallengeRanking { mapRanking = MapRanking.Bronze, points = 0 },
                new ChallengeRanking { mapRanking = MapRanking.Silver, points = 0 },
                new ChallengeRanking { mapRanking = MapRanking.Gold, points = 0 }
            };
        }

        #endregion Constructor

        #region Setter/Adder

        /// <summary>
        /// Passes the stack's type and count to the list's SetBuilding, while AddDeckBuilding below
        /// passes them to AddOrRemoveBuilding.
        /// </summary>
        public void SetDeckBuilding(BuildingStack deckBuilding) =>
            buildings.SetBuilding(deckBuilding.buildingType, deckBuilding.count);

        public void AddDeckBuilding(BuildingStack deckBuilding) =>
            buildings.AddOrRemoveBuilding(deckBuilding.buildingType, deckBuilding.count);

        public void SetExtraStack(CardStack extaCardStack) => extras.SetExtra(extaCardStack.cardType, extaCardStack.count);

        public void AddExtraStack(CardStack extaCardStack) => extras.AddOrRemoveExtra(extaCardStack.cardType, extaCardStack.count);

        #endregion Setter/Adder

        #region Getter

        public List<ChallengeRanking> GetChallengeRankings(){
            // Returns the stored list itself, so a caller's edits change this challenge's
            // rankings.
            return rankings;
        }

        public int GetChallengeRankingValue(MapRanking ranking)
        {
            int goalPointId = rankings.FindIndex(x => x.mapRanking == ranking);
            // FindIndex gives -1 when no entry has this ranking, and the method then returns 0.
            if (goalPointId > -1)
            {
                return rankings[goalPointId].points;
            }
            return 0;
        }
        #endregion Getter

        #region Setter

        public void SetMapPointsObjectiveValue(MapRanking ranking, int points)
        {
            // With the default list, Gold is found at index 2.
            int goalPointId = rankings.FindIndex(x => x.mapRanking == ranking);
            // If the ranking is absent, the index is -1 and the list indexer throws.
            ChallengeRanking goalPoints = rankings[goalPointId];
            goalPoints.points = points;
            // The element is read out, changed and written back into the list, which stores the
            // new points.
            rankings[goalPointId] = goalPoints;
        }

        #endregion Setter

        #region Save/Load

        public void Save(string filename, Action<bool> callback, bool createNewId = false)
        {
            if (createNewId)
            {
                // With createNewId the challenge gets a new id, so it is saved as a separate
                // challenge.
                challengeId = DateTime.Now.GetHashCode().ToString();
            }
            // The timestamp is refreshed on every save, even when the id is kept.
            timestamp = new Timestamp(DateTime.Now);
            var fullpath = Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix);
            // The callback receives Helper's success flag, and a null callback is skipped.
            Helper.SaveAsJson(this, fullpath, false, success => callback?.Invoke(success));
        }

        public ChallengeData Load(string filename, Action<ChallengeData> callbackSuccess = null, Action callbackFailure = null)
        {
            filename = Helper.FilenameToPath(projectDirectoryPath, filename, saveAppendix);
            var loadedData = Helper.ReadFromJson<ChallengeData>(filename, callbackSuccess, callbackFailure);
            // Only the id, buildings, extras and rankings are copied from the loaded data, so the
            // timestamp stays as it was.
            if (loadedData is not null)
            {
                this.challengeId = loadedData.challengeId;
                this.buildings = loadedData.buildings;
                this.extras = loadedData.extras;
                this.rankings = loadedData.rankings;
            }
            // This object is returned whether or not the read worked, so callers need the
            // callbacks to tell the two cases apart.
            return this;
        }

        #endregion Save/Load
    }
}
