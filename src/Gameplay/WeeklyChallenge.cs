/*
 * Weekly challenge backed by two JSON text assets, one for challenge settings and one for the map,
 * deserialized with JsonUtility whenever their properties are read. Validation also requires both
 * files. LoadMap builds game data from them and loads the gameplay scene, and ranking uses the
 * challenge file's score thresholds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Loca;
using Debug = UnityEngine.Debug;
using SelviNia.Utilities;
using SelviNia.UI;
using SelviNia.Leaderboards;
using TMPro;

namespace SelviNia.Gameplay
{
    [Serializable]
    public class WeeklyChallenge : PeriodicChallenge
    {
        /// <summary>
        /// Each access parses the asset again and returns a new object, or null when the asset is
        /// unassigned.
        /// </summary>
        public ChallengeData ChallengeData => LoadChallengeData();
        public MapData MapData => LoadMapData();

        //--- Weekly Data ---------------------------------------------------

        [Header("Weekly Data")]
        [SerializeField] public TextAsset challengeFile;
        [SerializeField] public TextAsset mapFile;

        //--- Constructor ----------------------------------------------------

        public override void SetInitialData(int number)
        {
            base.SetInitialData(number);

            challengeFile = null;
            mapFile = null;
        }

        protected override void InternalValidation()
        {
            base.InternalValidation();

            if (challengeFile == null || mapFile == null)
                throw new Exception();
        }

        //--- Json ----------------------------------------------------

        private ChallengeData LoadChallengeData()
        {
            if (challengeFile != null)
            {
                ChallengeData challengeData = JsonUtility.FromJson<ChallengeData>(challengeFile.text);
                return challengeData;
            }

            return null;
        }

        private MapData LoadMapData()
        {
            if (mapFile != null)
            {
                MapData mapData = JsonUtility.FromJson<MapData>(mapFile.text);
                return mapData;
            }

            return null;
        }

        //--- Gameplay ------------------------------------------------------

        public override void LoadMap()
        {
            Action loadAction = () =>
                {
                    GameManager.TryShowLoadingScreen();
                    // The game data is stored in the static slot before the scene load starts.
                    GameData.loadedData = GetGameData();
                    SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameplayScene);
                };

            if (OverlayPanel.Instance != null)
            {
                // When an overlay exists, the load is passed to its fade-in; without one it runs
                // immediately.
                OverlayPanel.Instance.StartFadeIn(loadAction);
            }
            else
            {
                loadAction.Invoke();
            }
        }

        public override MapRanking GetMapRanking(int score)
        {
            List<ChallengeRanking> challengeRankings = ChallengeData.rankings;
    
            // The scan runs from last to first and returns the first threshold the score reaches,
            // so the list is expected in ascending order. With points 100, 500 and 1000, a score
            // of 600 fails 1000 and matches 500.
            for (int index = challengeRankings.Count - 1; index >= 0; index--)
            {
                if (score >= challengeRankings[index].points)
                    return challengeRankings[index].mapRanking;
            }

            // A score below every threshold, or an empty list, yields None.
            return MapRanking.None;
        }

        public override string GetLeaderboardName()
        {
            return "Weekly #" + Number;
        }

        public override GameData GetGameData()
        {
            GameData newGameData = new GameData(ChallengeData, MapData);
            // The back-reference lets holders of the game data reach the challenge that produced
            // it.
            newGameData.PeriodicChallenge = this;
            return newGameData;
        }
    }
}
