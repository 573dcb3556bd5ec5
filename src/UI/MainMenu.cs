/*
 * Runs the main menu: it wires each panel to callbacks that store the player's choices in private
 * fields, and starts a game from those fields. For single player and challenges, it writes
 * GameData.loadedData and loads the gameplay scene, first fading in the overlay when one exists.
 * For multiplayer, the host sends every settings change to clients through NetworkPlayer RPCs, and
 * sends the current settings to each remote player when that player starts. On start, the host
 * sends the built GameData to every remote player and records each player that confirms it in
 * loadedDataSynchedPlayerIds. Once that count reaches the number of connected players, the server
 * changes scene. Initialize is called by GameManager and subscribes network and Steam lobby
 * events, and OnDestroy removes those subscriptions.
 */
using Mirror;
using System;
using System.Collections.Generic;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Networking;
using SelviNia.Save;
using SelviNia.Settings;
using Selvinia.Steamworks;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static UnityEngine.EventSystems.EventTrigger;
using NetworkManager = SelviNia.Networking.NetworkManager;
using UnityEngine.Serialization;

namespace SelviNia.UI
{
    /// <summary>
    /// Defines all functions related to the main menu and its buttons.
    /// </summary>
    public class MainMenu : MonoBehaviour
    {
        #region public fields

        /// <summary>
        /// Inspector references; CheckContinue returns early when continueButton is left
        /// unassigned.
        /// </summary>
        [Header("Buttons")]

        [SerializeField]
        private Button continueButton;
        [SerializeField]
        private Button autosaveContinueButton;

        [Header("Panels")]

        [SerializeField]
        [FormerlySerializedAs("settings")]
        private SettingsPanel settingsPanel;
        /// <summary>
        /// FormerlySerializedAs makes Unity load data serialized under the name "newGamePanel" into
        /// this field.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("newGamePanel")]
        private NewGamePanel freeGamePanel;
        /// <summary>
        /// Same panel type as the free game panel, but Initialize gives it no sandbox toggle
        /// callback.
        /// </summary>
        [SerializeField]
        private NewGamePanel scenariosPanel;
        [SerializeField]
        private ChallengePathPanel challengePathPanel;
        [SerializeField]
        private TabPanel multiplayerPanel;
        [SerializeField]
        private MultiplayerHostPanel multiplayerHostPanel;
        [SerializeField]
        private MultiplayerJoinPanel multiplayerJoinPanel;

        /// <summary>
        /// Localization keys passed to DialogPanel; all three join problems share
        /// joinIssueHeadingLoca and differ only in their text key.
        /// </summary>
        [Header("Locas")]

        [SerializeField]
        string quitHeadingLoca = "ui_quit_game_heading";
        [SerializeField]
        string quitTextLoca = "ui_quit_game_text";
        [SerializeField]
        string yesLoca = "ui_yes";
        [SerializeField]
        string noLoca = "ui_no";
        [SerializeField]
        string joinIssueHeadingLoca = "ui_multiplayer_cannot_join_header";
        [SerializeField]
        string versionIssueTextLoca = "ui_multiplayer_cannot_join_version_description";
        [SerializeField]
        string fullIssueTextLoca = "ui_multiplayer_cannot_join_full_description";
        [SerializeField]
        string runningIssueTextLoca = "ui_multiplayer_cannot_join_running_description";
        #endregion

        #region private fields

        /// <summary>
        /// Read by SelectStartNew to choose GameMode.Sandbox when true and GameMode.Free otherwise.
        /// </summary>
        private bool sandboxMode;
        /// <summary>
        /// Null when the seed input was left empty.
        /// </summary>
        private string customSeed;
        private string customMultiplayerSeed;
        /// <summary>
        /// Sent unchanged with each settings update, but at game start it is only used when
        /// mpGameMode is MultiplayerVS.
        /// </summary>
        private int customMultiplayerMapGoal;
        private MultiplayerTargetScoreType targetScoreType = MultiplayerTargetScoreType.TargetMilestone;
        /// <summary>
        /// Set only by SaveMapPreset; SelectStartNew reads its properties, so a preset must be
        /// saved before a free game or scenario starts.
        /// </summary>
        private Configs.Map mapConfig;
        private Configs.Map multiplayerMapConfig;
        private Challenge currentChallenge;


        /// <summary>
        /// Defaults to versus mode until the host panel reports a different mode.
        /// </summary>
        private GameMode mpGameMode = GameMode.MultiplayerVS;
        /// <summary>
        /// Ids of players whose loaded game data is confirmed. Ids are added at most once, and the
        /// count is compared with connectedPlayersCount to decide when to change scene.
        /// </summary>
        private List<string> loadedDataSynchedPlayerIds = new List<string>();
        private UnityEngine.InputSystem.PlayerInput playerInput;
        private InputActions inputActions;
        #endregion

        #region monobehaviour functions

        /// <summary>
        /// When no loading screen exists yet, one is created as soon as GameManager reports that
        /// initialization is complete.
        /// </summary>
        private void Awake()
        {
            if (!LoadingScreen.Exists)
            {
                GameManager.onInitializationComplete += CreateLoadingScreen;
            }
        }

        /// <summary>
        /// Makes the overlay opaque so the menu stays covered until Initialize starts the fade out.
        /// </summary>
        private void Start()
        {
            InitializeOverlayPanel();
        }

        private void InitializeOverlayPanel()
        {
            OverlayPanel.Instance.SetToOpaque();
        }

        private void CreateLoadingScreen(GameManager gameManager)
        {
            LoadingScreen.Create(SceneLoader.Scene.MainMenu, "MainMenu");

            // The handler removes itself, so a later initialization event does not create a second
            // loading screen.
            GameManager.onInitializationComplete -= CreateLoadingScreen;
        }

        /// <summary>
        /// Initializes the main menu. Called from <c>GameManager</c>.
        /// </summary>
        public void Initialize()
        {
            // fade out the loading screen
            LoadingScreen.DestroyScreen();
            // Fades out the overlay made opaque in Start.
            OverlayPanel.Instance.StartFadeOut();

            settingsPanel.Intitialize();
            // Each panel gets callbacks that store a selection here. The start callback then reads
            // those stored values, so sandboxMode can only change through the free game panel.
            freeGamePanel.Initialize(SelectStartNew, SaveCustomSeed, SaveSandboxModeToggle, SaveMapPreset);
            scenariosPanel.Initialize(SelectStartNew, SaveCustomSeed, null, SaveMapPreset);
            challengePathPanel.Initialize(SelectStartChallenge, SaveChallenge);
            // Each host settings callback stores its value and then calls
            // UpdateMultiplayerGameData, so connected clients see changes as they are made.
            multiplayerHostPanel.Initialize(SelectStartNewMultiplayer, SaveCustomMultiplayerSeed, SaveCustomMultiplayerMapGoal, SaveCustomMultiplayerTargetScoreTypeAndMapGoal, SaveMultiplayerMapPreset, SaveMultiplayerGameMode);
            multiplayerJoinPanel.Initialize();

            CheckContinue();

            // Settings are applied after the settings panel is initialized, because its audio
            // mixer is passed in.
            CurrentSettings.ApplyAllCurrentSettings(settingsPanel.audioMixer);

            InitializeInputActions();

            // Stops the network manager before its events are subscribed, so the menu starts its
            // own handling from this point.
            NetworkManager._networkManager.Stop();
            NetworkManager._networkManager.onPlayerStarted += OnPlayerStarted;
            NetworkManager._networkManager.onGameDataUpdated += OnGameDataUpdated;
            NetworkManager._networkManager.onLoadedGameDataSet += OnLocalGameDataSet;
            NetworkManager._networkManager.onClientLoadedGameDataSet += OnClientLoadedGameDataSet;

            // Steam lobby events are hooked only in an initialized Steam build. Launch parameters
            // are checked after subscribing, so any lobby join they trigger reaches
            // OnJoinedLobbyFromOutside.
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby.onJoinLobbyFromOutside += OnJoinedLobbyFromOutside;
                SteamLobby.onGameVersionIssue += OnGameVersionIssue;
                SteamLobby.onGameFullIssue += OnGameFullIssue;
                SteamLobby.onGameRunningIssue += OnGameRunningIssue;

                SteamLobby.CheckSteamLauchParams();
            }
        }

        /// <summary>
        /// The Steam handlers are removed even when they were never added; removing a handler that
        /// was not added leaves a C# event unchanged.
        /// </summary>
        private void OnDestroy()
        {
            NetworkManager._networkManager.onPlayerStarted -= OnPlayerStarted;
            NetworkManager._networkManager.onGameDataUpdated -= OnGameDataUpdated;
            NetworkManager._networkManager.onLoadedGameDataSet -= OnLocalGameDataSet;
            NetworkManager._networkManager.onClientLoadedGameDataSet -= OnClientLoadedGameDataSet;

            SteamLobby.onJoinLobbyFromOutside -= OnJoinedLobbyFromOutside;
            SteamLobby.onGameVersionIssue -= OnGameVersionIssue;
            SteamLobby.onGameFullIssue -= OnGameFullIssue;
            SteamLobby.onGameRunningIssue -= OnGameRunningIssue;
        }

        /// <summary>
        /// Creates a new InputActions instance, enables its UI map and binds Cancel to
        /// Input_Cancel.
        /// </summary>
        private void InitializeInputActions()
        {
            playerInput = GetComponent<UnityEngine.InputSystem.PlayerInput>();

            inputActions = new InputActions();
            inputActions.UI.Enable();
            inputActions.UI.Cancel.performed += Input_Cancel;
        }

        #endregion

        #region input callbacks

        private void Input_Cancel(InputAction.CallbackContext context)
        {
            // do nothing
            return;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Checks whether the save game can be continued.
        /// </summary>
        public void CheckContinue()
        {
            // Nothing to enable when the button is not assigned.
            if (continueButton == null) return;

            CheckContinueSaveGame(continueButton);
        }

        /// <summary>
        /// Checks whether the save game on this path can be continued or not.
        /// </summary>
        /// <param name="continueButton"></param>
        private void CheckContinueSaveGame(Button continueButton)
        {
            // Always makes the button interactable; CheckContinue passes the same object that the
            // field holds.
            this.continueButton.interactable = true;
        }

        /// <summary>
        /// Saves the sandboxmode toggle result. Called from UI.
        /// </summary>
        /// <param name="toggled"></param>
        public void SaveSandboxModeToggle(bool toggled)
        {
            sandboxMode = toggled;
        }

        /// <summary>
        /// Saves the custom seed. Called from UI.
        /// </summary>
        /// <param name="customSeedInput"></param>
        public void SaveCustomSeed(TMP_InputField customSeedInput)
        {
            // An empty input stores null instead of the empty text, so no custom seed is handed to
            // GameData.
            if (customSeedInput.text.Length > 0)
            {
                customSeed = customSeedInput.text;
            }
            else
            {
                customSeed = null;
            }
        }

        /// <summary>
        /// Saves the clicked map preset config. Called from UI.
        /// </summary>
        /// <param name="mapConfig"></param>
        public void SaveMapPreset(Configs.Map mapConfig)
        {
            this.mapConfig = mapConfig;
        }

        /// <summary>
        /// Starts a new game with previously selected map preset, custom seed and sandbox mode. Called from UI.
        /// </summary>
        public void SelectStartNew()
        {
            // The delegate reads the fields only when it runs, after the fade in, so it uses the
            // latest selections. For example, with sandboxMode true it builds a Sandbox game from
            // the saved preset.
            Action fadeOutCallback = delegate
            {
                GameManager.TryShowLoadingScreen();

                GameMode gameMode = sandboxMode ? GameMode.Sandbox : GameMode.Free;
                // The preset's two normalized curve offsets are combined into one Vector2 for
                // GameData.
                GameData.loadedData = new GameData(mapConfig.MapSize, mapConfig.MapShape, mapConfig.LandscapeType, mapConfig.ElevationOffset, new Vector2(mapConfig.NormalizedCurveOffsetX, mapConfig.NormalizedCurveOffsetY), gameMode, customSeed);
                SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameplayScene);
            };

            //if overlay panel is available, fade in - else call directly
            if (OverlayPanel.Instance != null)
            {
                // The overlay calls the delegate once its fade in completes, so the scene load
                // happens behind an opaque screen.
                OverlayPanel.Instance.StartFadeIn(fadeOutCallback);
            }
            else
            {
                fadeOutCallback();
            }
        }

        /// <summary>
        ///  Saves the clicked challenge. Called by map UI.
        /// </summary>
        /// <param name="challenge"></param>
        public void SaveChallenge(Challenge challenge)
        {
            currentChallenge = challenge;
        }

        /// <summary>
        /// Starts a challenge with the previously selected challenge map from map. Called by Play UI.
        /// </summary>
        public void SelectStartChallenge()
        {
            // A start request with no challenge saved does nothing.
            if (currentChallenge == null) return;

            Action fadeOutCallback = delegate
            {
                GameManager.TryShowLoadingScreen();
                GameData.loadedData = new GameData(currentChallenge);
                SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameplayScene);
            };

            //if overlay panel is available, fade in - else call directly
            if (OverlayPanel.Instance != null)
            {
                OverlayPanel.Instance.StartFadeIn(fadeOutCallback);
            }
            else
            {
                fadeOutCallback();
            }
        }

        /// <summary>
        /// Starts the requested challenge.
        /// </summary>
        public void StartChallenge(Challenge challenge)
        {
            // Unlike SelectStartChallenge, this sets the data and loads the scene at once, without
            // a fade or loading screen.
            GameData.loadedData = new GameData(challenge);
            SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameplayScene);
        }

        #region Multiplayer

        /// <summary>
        /// Saves the custom seed. Called from UI.
        /// </summary>
        /// <param name="customSeedInput"></param>
        public void SaveCustomMultiplayerSeed(TMP_InputField customSeedInput)
        {
            // Same empty-to-null rule as SaveCustomSeed, followed by pushing the settings to
            // clients.
            if (customSeedInput.text.Length > 0)
            {
                customMultiplayerSeed = customSeedInput.text;
            }
            else
            {
                customMultiplayerSeed = null;
            }
            UpdateMultiplayerGameData();
        }

        /// <summary>
        /// Saves the custom map goal. Called from UI.
        /// </summary>
        /// <param name="customTargetScore"></param>
        public void SaveCustomMultiplayerMapGoal(int customTargetScore)
        {
            customMultiplayerMapGoal = customTargetScore;
            UpdateMultiplayerGameData();
        }

        /// <summary>
        /// Saves the target score type and custom map goal. Called from UI.
        /// </summary>
        /// <param name="customTargetScore"></param>
        public void SaveCustomMultiplayerTargetScoreTypeAndMapGoal(int customTargetScore, MultiplayerTargetScoreType targetScoreType)
        {
            customMultiplayerMapGoal = customTargetScore;
            this.targetScoreType = targetScoreType;
            UpdateMultiplayerGameData();
        }

        /// <summary>
        /// Saves the multiplayer game mode. Called from UI.
        /// </summary>
        /// <param name="mpGameMode"></param>
        public void SaveMultiplayerGameMode(GameMode mpGameMode)
        {
            this.mpGameMode = mpGameMode;
            UpdateMultiplayerGameData();
        }

        /// <summary>
        /// Saves the clicked map preset config. Called from UI
        /// </summary>
        public void SaveMultiplayerMapPreset(Configs.Map mapConfig)
        {
            multiplayerMapConfig = mapConfig;
            UpdateMultiplayerGameData();
        }

        /// <summary>
        /// Opens the multiplayer tab first; the join panel is activated and the lobby joined only
        /// in the tab's callback.
        /// </summary>
        private void OnJoinedLobbyFromOutside(Steamworks.CSteamID lobbyId)
        {
            multiplayerPanel.ActivateContent(true, () => 
            {
                multiplayerJoinPanel.SetContentActive(true);
                multiplayerJoinPanel.JoinServerSteam(lobbyId);
            });
        }

        /// <summary>
        /// Each join problem reported by the Steam lobby is shown as an Ok dialog with its own text
        /// key.
        /// </summary>
        private void OnGameVersionIssue()
        {
            DialogPanel.Instance.ShowDialog(DialogType.Ok, joinIssueHeadingLoca, versionIssueTextLoca, null);
        }

        private void OnGameFullIssue()
        {
            DialogPanel.Instance.ShowDialog(DialogType.Ok, joinIssueHeadingLoca, fullIssueTextLoca, null);
        }

        private void OnGameRunningIssue()
        {
            DialogPanel.Instance.ShowDialog(DialogType.Ok, joinIssueHeadingLoca, runningIssueTextLoca, null);
        }

        public TabPanel GetMultiplayerPanel()
        {
            return multiplayerPanel;
        }

        /// <summary>
        /// Starts a multiplayer game with previously selected map and custom seed. Called from UI.
        /// </summary>
        [Server]
        public void SelectStartNewMultiplayer()
        {
            // In a Steam build, the lobby is told that the game is starting before the game data
            // is built.
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby.OnStartGame();
            }

            // In MultiplayerVS a goal of 5 is kept as 5, while any other mode passes 0 as the map
            // goal.
            int localCustomMultiplayerMapGoal = mpGameMode == GameMode.MultiplayerVS ? customMultiplayerMapGoal : 0;
            // The player count in the game data is the number of players connected at the moment
            // of starting.
            GameData gameData = new GameData(multiplayerMapConfig.MapSize, multiplayerMapConfig.MapShape, multiplayerMapConfig.LandscapeType, multiplayerMapConfig.ElevationOffset, new Vector2(multiplayerMapConfig.NormalizedCurveOffsetX, multiplayerMapConfig.NormalizedCurveOffsetY), NetworkManager._networkManager.connectedPlayersCount, mpGameMode, customMultiplayerSeed, localCustomMultiplayerMapGoal);
            GameData.loadedData = gameData;

            // This reaches only remote players; the host's own data was set on the previous line.
            SetLoadedGameDataForAllPlayers(gameData);

            // Kind of trigger hack, but we want this!
            OnClientLoadedGameDataSet(NetworkManager._networkManager.hostPlayer);
        }

        /// <summary>
        /// Changes scene only once every connected player has confirmed its data. For example, with
        /// 3 players connected, the host's own entry plus two client confirmations make a count of
        /// 3, which triggers the scene change; earlier calls return without effect.
        /// </summary>
        [Server]
        public void OnLoadedDataIsSynced()
        {
            if (!NetworkServer.active)
            {
                // Guard against calls on a machine that is not running the server.
                Debug.LogWarning("[Server] function 'System.Void SelviNia.UI.MainMenu::OnLoadedDataIsSynced()' called when server was not active");
                return;
            }

            if (loadedDataSynchedPlayerIds.Count >= NetworkManager._networkManager.connectedPlayersCount)
            {
                Action fadeOutCallback = delegate
                {
                    GameManager.TryShowLoadingScreen();
                    // The scene change goes through the network manager's ServerChangeScene, so
                    // clients follow the server into the gameplay scene.
                    NetworkManager._networkManager.ServerChangeScene(SceneLoader.GetSceneName(SceneLoader.Scene.GameplayScene));
                };

                //if overlay panel is available, fade in - else call directly
                if (OverlayPanel.Instance != null)
                {
                    OverlayPanel.Instance.StartFadeIn(fadeOutCallback);
                }
                else
                {
                    fadeOutCallback();
                }
            }
        }

        /// <summary>
        /// Only the host sends updates; on a client the stored values stay local.
        /// </summary>
        private void UpdateMultiplayerGameData()
        {
            if (NetworkClient.activeHost)
            {
                UpdateGameDataForAllPlayers(multiplayerMapConfig.MapSize, multiplayerMapConfig.MapShape, multiplayerMapConfig.LandscapeType, customMultiplayerSeed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
            }
        }

        /// <summary>
        /// A newly started remote player gets the host's current settings straight away; the host's
        /// own local player is skipped.
        /// </summary>
        private void OnPlayerStarted(NetworkPlayer player)
        {
            if (NetworkClient.activeHost && !player.isLocalPlayer)
            {
                UpdateGameDataForPlayer(player.playerData.playerId, multiplayerMapConfig.MapSize, multiplayerMapConfig.MapShape, multiplayerMapConfig.LandscapeType, customMultiplayerSeed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
            }
        }

        #region Target Score Customization

        /// <summary>
        /// Sends the settings RPC through every connected player object, including the host's own.
        /// </summary>
        [Server]
        public void UpdateGameDataForAllPlayers(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed, 
            int customMultiplayerMapGoal, MultiplayerTargetScoreType targetScoreType, GameMode mpGameMode)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void SelviNia.UI.MainMenu::UpdateGameDataForAllPlayers(SelviNia.Configs.MapSize,SelviNia.Configs.MapShape,SelviNia.Configs.LandscapeType,System.String,System.Int32,SelviNia.Configs.MultiplayerTargetScoreType,SelviNia.Gameplay.GameMode)' called when server was not active");
                return;
            }

            // Hack way to send information to all clients
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                player.RpcUpdateGameData(mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
            }
        }

        [Server]
        public void UpdateGameDataForPlayer(string playerId, MapSize mapSize, MapShape mapShape, LandscapeType landshape, 
            string seed, int customMultiplayerMapGoal, MultiplayerTargetScoreType targetScoreType, GameMode mpGameMode)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void SelviNia.UI.MainMenu::UpdateGameDataForPlayer(System.String,SelviNia.Configs.MapSize,SelviNia.Configs.MapShape,SelviNia.Configs.LandscapeType,System.String,System.Int32,SelviNia.Configs.MultiplayerTargetScoreType,SelviNia.Gameplay.GameMode)' called when server was not active");
                return;
            }

            // Hack way to send information for one client
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                // Matches only a non-empty id equal to the player's id, and excludes the local
                // player even when ids match.
                if (!string.IsNullOrEmpty(playerId) && playerId.Equals(player.GetPlayerId()) && !NetworkManager._networkManager.localPlayer.GetPlayerId().Equals(player.GetPlayerId()))
                {
                    Debug.LogFormat("MAIN MENU: UpdateGameDataForPlayer {0}:  {1} {2} {3} {4} {5} {6}", player.GetPlayerId(), mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, mpGameMode);
                    player.RpcUpdateGameData(mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
                }
            }
        }

        /// <summary>
        /// Client-side handler for onGameDataUpdated; passes the host's settings on to the join
        /// panel for display.
        /// </summary>
        public void OnGameDataUpdated(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed,
            int customMultiplayerMapGoal, MultiplayerTargetScoreType targetScoreType, GameMode mpGameMode)
        {
            multiplayerJoinPanel.UpdateGameData(mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
        }

        [Server]
        public void SetLoadedGameDataForAllPlayers(GameData gameData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void SelviNia.UI.MainMenu::SetLoadedGameDataForAllPlayers(SelviNia.Gameplay.GameData)' called when server was not active");
                return;
            }

            // Logs the full data as JSON before it is sent.
            Debug.LogFormat("MAIN MENU: SetLoadedGameDataForAllPlayers: {0}", JsonUtility.ToJson(gameData));

            // Hack way to send information to all clients
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                // Skips the host's own player, whose GameData.loadedData was already set in
                // SelectStartNewMultiplayer.
                if (!NetworkManager._networkManager.localPlayer.GetPlayerId().Equals(player.GetPlayerId()))
                {
                    player.RpcSetLoadedGameData(gameData);
                }
            }
        }

        /// <summary>
        /// Subscribed to onLoadedGameDataSet, but it takes no action.
        /// </summary>
        public void OnLocalGameDataSet(GameData gameData)
        {
        }

        /// <summary>
        /// Records a confirming player and rechecks whether all players are synced. A repeated
        /// confirmation from the same id adds nothing but still triggers the check.
        /// </summary>
        [Server]
        public void OnClientLoadedGameDataSet(NetworkPlayer player)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void SelviNia.UI.MainMenu::OnClientLoadedGameDataSet(SelviNia.Networking.NetworkPlayer)' called when server was not active");
                return;
            }

            if (!loadedDataSynchedPlayerIds.Contains(player.playerData.playerId))
            {
                loadedDataSynchedPlayerIds.Add(player.playerData.playerId);
            }
            OnLoadedDataIsSynced();
        }
        #endregion
        #endregion
        #endregion
        #region ui buttons

        /// <summary>
        /// Action callback for continue button. Opens load game settings. Called from UI.
        /// </summary>
        public void SelectContinue()
        {
            // Opens the load content of the SaveLoadManager instance.
            SaveLoadManager.Instance.ShowLoadContent(true);
        }

        /// <summary>
        /// Applies current settings. Called from UI.
        /// </summary>
        public void SelectApply()
        {
            // Applies the settings panel's current values.
            settingsPanel.Apply();
        }

        /// <summary>
        /// Quits the game. Called from UI.
        /// </summary>
        public void SelectQuit()
        {
            DialogPanel.Instance.ShowYesNoDialog(quitHeadingLoca, quitTextLoca, noLoca, yesLoca, delegate (DialogOption option, string inputValue)
            {
                // The "No" label sits in the negative slot and "Yes" in the positive slot, so
                // Positive is the answer that quits.
                if (option == DialogOption.Positive)
                {
                    // Application.Quit has no effect in the Unity editor.
                    Application.Quit();
                }
            });
        }

        #endregion
    }
}
