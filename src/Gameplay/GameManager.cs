/*
 * Starts the game once and then serves as a static hub for the other scenes. Awake keeps the
 * object across scene loads and subscribes to sceneLoaded before Start issues the first main menu
 * load. Start loads the language, localisation, configurations and highscores, then opens the main
 * menu. Each later scene load passes through OnSceneLoaded, which initialises that scene's root
 * object and then raises onPersistentInitializationComplete. The static challenge helpers go
 * through _gameManager, and the highscore helpers go through highscores, so both need that startup
 * to have run; the pause state lives in CurrentSettings.isPaused.
 */
using System;
using System.Collections.Generic;
using SelviNia.Challenges.Editor;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Map.Editor;
using SelviNia.Settings;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// The bootstrap of the game. It lives in the first scene and is kept across scenes: it loads the
    /// settings, localisation, configuration data, meta progression and highscores, opens the main
    /// menu, and initialises every scene that is loaded afterwards.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Set only on the first main menu load, so the static challenge methods that use it need
        /// that load to have happened.
        /// </summary>
        public static GameManager _gameManager;
        /// <summary>
        /// Loaded in Start; the highscore and challenge-unlock helpers below read it.
        /// </summary>
        public static HighscoreData highscores;
        public static OverlayPanel overlayPanel;

        /// <summary>Raised once, when the bootstrap has loaded everything.</summary>
        public static Action<GameManager> onInitializationComplete;
        /// <summary>Raised each time a loaded scene has been initialised.</summary>
        public static Action onPersistentInitializationComplete;

        /// <summary>
        /// May be left empty in the inspector; Start then loads the Challenges asset from
        /// Resources.
        /// </summary>
        [SerializeField] private Challenges challenges;
        [SerializeField] private OverlayPanel overlay;
        [SerializeField] private GameSettings gameSettings;

        /// <summary>
        /// Limits the one-time setup to the first main menu load, so returning to the menu later
        /// initialises the menu again but does not raise onInitializationComplete a second time.
        /// </summary>
        private bool initialized;

        private void Awake()
        {
            // Keeps this object and its sceneLoaded subscription alive when the first scene is
            // unloaded.
            DontDestroyOnLoad(gameObject);
            overlayPanel = overlay;
            gameSettings.InitStaticGameSettings();
            // Subscribed here, before Start, so the main menu load issued at the end of Start is
            // already caught; OnDestroy removes it.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void Start()
        {
            CurrentSettings.ReadCurrentLanguage();
            LocaDB.Init();
            Configurations.Load();
            // A failed meta progression load is only logged, and startup continues.
            if (MetaProgression.GetData == null)
            {
                Debug.LogError("GAME MANAGER: meta progression could not be loaded");
            }
            highscores = new HighscoreData().Load();
            if (challenges == null)
            {
                challenges = Resources.Load<Challenges>("Challenges");
            }

            // Issued last, so everything loaded above is ready when OnSceneLoaded initialises the
            // menu.
            SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.MainMenu);
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnApplicationQuit()
        {
            MetaProgression.Save();
        }

        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            // A scene that matches none of these cases gets no initialisation here but still
            // raises onPersistentInitializationComplete below.
            switch (SceneLoader.GetSceneByName(scene.name))
            {
                case SceneLoader.Scene.MainMenu:
                    if (!initialized)
                    {
                        initialized = true;
                        _gameManager = this;
                        // Raised a frame later: the menu's panels subscribe in Start (PlayerProfilePanel).
                        StartCoroutine(RaiseInitializationComplete());
                    }
                    FindObjectOfType<MainMenu>().Initialize();
                    break;
                case SceneLoader.Scene.GameplayScene:
                    FindObjectOfType<Game>().Initialize();
                    break;
                case SceneLoader.Scene.MapEditor:
                    FindObjectOfType<HexMapEditorUi>().Initialize();
                    break;
                case SceneLoader.Scene.ChallengeMapEditor:
                    FindObjectOfType<ChallengeMapEditorUi>().Initialize();
                    break;
            }
            onPersistentInitializationComplete?.Invoke();
        }

        private System.Collections.IEnumerator RaiseInitializationComplete()
        {
            // Waits one frame so that listeners subscribing in Start are in place before the event
            // is raised.
            yield return null;
            onInitializationComplete?.Invoke(this);
        }

        #region scenes

        /// <summary>
        /// Shows the loading screen only when one exists; the scene-changing methods call this just
        /// before they load.
        /// </summary>
        public static void TryShowLoadingScreen()
        {
            if (LoadingScreen.Exists)
            {
                LoadingScreen.Show();
            }
        }

        public static void OpenMainMenu()
        {
            // Leaving the game ends its network session (the main menu hosts a new one).
            SelviNia.Networking.NetworkManager._networkManager.Stop();
            SetPaused(false);
            TryShowLoadingScreen();
            SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.MainMenu);
        }

        public static void OpenMapEditor()
        {
            SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.MapEditor);
        }

        public static void OpenChallengeMapEditor()
        {
            SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.ChallengeMapEditor);
        }

        /// <summary>
        /// Starts the current game again from its map: a challenge or weekly challenge from its data,
        /// any other game from the same map and mode.
        /// </summary>
        public static void Retry()
        {
            GameData current = GameData.loadedData;
            // Checked first, so a periodic challenge takes this branch whatever GetCurrentGameMode
            // returns. Every branch builds a new GameData instead of reusing the finished one.
            if (current.IsPeriodicChallenge)
            {
                GameData.loadedData = current.PeriodicChallenge.GetGameData();
            }
            else if (current.GetCurrentGameMode() == GameMode.Challenge)
            {
                GameData.loadedData = new GameData(GetChallengeById(current.challengeData.challengeId));
            }
            else
            {
                GameData.loadedData = new GameData(new MapData(current.mapData), current.GetCurrentGameMode());
            }
            StartGameplayScene();
        }

        public static void NextChallenge()
        {
            // When there is no challenge after the current one, the method returns and the current
            // scene stays.
            Challenge next = _gameManager.challenges.GetChallengeAfterId(GameData.loadedData.challengeData.challengeId);
            if (next == null) return;

            GameData.loadedData = new GameData(next);
            StartGameplayScene();
        }

        private static void StartGameplayScene()
        {
            // Unpauses before loading, because the pause flag in CurrentSettings outlives the
            // scene.
            SetPaused(false);
            TryShowLoadingScreen();
            SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameplayScene);
        }

        public static void Quit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Called once the game has been saved.
        /// </summary>
        public static void SaveQuit()
        {
            Quit();
        }

        #endregion

        #region pause

        public static void SetPaused(bool paused)
        {
            CurrentSettings.isPaused = paused;
        }

        /// <summary>
        /// Pauses or continues the running game and opens or closes its menu.
        /// </summary>
        public static void TogglePause()
        {
            // The flag is flipped first, and the game menu is then set to the new value. For
            // example, a running game becomes paused, and its menu opens.
            SetPaused(!CurrentSettings.isPaused);
            if (Game.currentGame != null)
            {
                Game.currentGame.gameMenu.SetPaused(CurrentSettings.isPaused);
            }
        }

        public static void Continue()
        {
            // Only unpauses: when the game is not paused, nothing happens, unlike TogglePause.
            if (CurrentSettings.isPaused)
            {
                TogglePause();
            }
        }

        #endregion

        #region highscores

        public static void AddCurrentHighscoreAndSave()
        {
            highscores.AddCurrentHighscoreData(true);
        }

        public static void AddNewPoints(int points)
        {
            highscores.AddNewPoints(points);
        }

        public static void AddNewMedals(int medals)
        {
            highscores.AddNewMedals(medals);
        }

        #endregion

        #region challenges

        public static List<Challenge> GetChallenges()
        {
            return _gameManager.challenges.GetChallenges();
        }

        public static Challenge GetChallengeById(string id)
        {
            return _gameManager.challenges.GetChallengeById(id);
        }

        public static KeepUpgradeStep GetChallengeKeepUpgradeStep()
        {
            return _gameManager.challenges.GetChallengeKeepUpgradeStep();
        }

        public static PeriodicChallenges GetPeriodicChallengesData()
        {
            return _gameManager.challenges.GetPeriodicChallengesScriptable();
        }

        public static bool HasNextChallenge(string id)
        {
            return _gameManager.challenges.GetChallengeAfterId(id) != null;
        }

        /// <summary>
        /// The next challenge is unlocked once this one has been finished with a ranking.
        /// </summary>
        public static bool HasNextUnlockedChallenge(string id)
        {
            ChallengeEntryData entry = highscores.GetHighscoreDataChallenge(id);
            // Needs both a next challenge and a stored ranking of at least Bronze. With no stored
            // entry the result is false, even after a finished run that was never recorded.
            return HasNextChallenge(id) && entry != null && entry.ranking >= MapRanking.Bronze;
        }

        /// <summary>
        /// Whether the ranking beats the best one reached so far in the current challenge.
        /// </summary>
        public static bool IsNewChallengeHighscore(MapRanking mapRanking, out MapRanking lastReachedMapRanking)
        {
            // A periodic challenge keeps its best score in the meta progression, not in the highscores.
            if (GameData.loadedData.IsPeriodicChallenge)
            {
                PeriodicChallenge periodicChallenge = GameData.loadedData.PeriodicChallenge;
                // The stored periodic score is turned into a ranking by the challenge itself and
                // then compared in the same way as a normal challenge ranking.
                lastReachedMapRanking = periodicChallenge.GetMapRanking(MetaProgression.GetData.PeriodicChallengeData.GetScore(periodicChallenge.ID));
                return mapRanking > lastReachedMapRanking;
            }
            ChallengeEntryData entry = highscores.GetHighscoreDataChallenge(GameData.loadedData.challengeData.challengeId);
            // With no stored entry the last ranking is None, so any ranking above None is a new
            // highscore. For example, a first Bronze finish returns true with
            // lastReachedMapRanking set to None.
            lastReachedMapRanking = entry != null ? entry.ranking : MapRanking.None;
            return mapRanking > lastReachedMapRanking;
        }

        public static int GetChallengeRewardByRanking(MapRanking mapRanking)
        {
            // Only Bronze, Silver and Gold have rewards; None and any other ranking give 0.
            switch (mapRanking)
            {
                case MapRanking.Bronze: return _gameManager.challenges.RewardBronze;
                case MapRanking.Silver: return _gameManager.challenges.RewardSilver;
                case MapRanking.Gold: return _gameManager.challenges.RewardGold;
                default: return 0;
            }
        }

        #endregion
    }
}
