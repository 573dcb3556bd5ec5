/*
 * Runs one local game session on a hex map as a scene singleton, from network and map startup
 * through card selection, building and undo. Initialize starts a host (unless Mirror is already
 * running), and InitializeLocalPlayer receives the local NetworkPlayer. From there StartLocalGame
 * waits one frame, builds the UI for the current game mode, generates the map and, in
 * OnMapCreationCompleted, restores the saved buildings, merged buildings, extras and markers
 * before unpausing. During play, the OnXSelected methods set exactly one selection (building,
 * extra card, marker or ping) together with a pooled preview. ShowPreview follows the pointer with
 * that preview, and TryBuild turns it into placed objects, points, deck progress and merges. Every
 * scoring path goes through AddPoints and SetPoints, which also re-evaluate keep upgrades and deck
 * offers. Most player actions are stored in lastPlayerAction, which drives a single-step undo and
 * locks once a game-over action is recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using SelviNia.Animations;
using SelviNia.Audio;
using SelviNia.Buildings;
using SelviNia.Configs;
using SelviNia.HintSystem;
using SelviNia.Map;
using SelviNia.Map.Editor;
using SelviNia.Networking;
using SelviNia.Optimizations;
using SelviNia.PlayerProfile;
using SelviNia.Settings;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public partial class Game : MonoBehaviour
    {
        #region VARIABLES

        /// <summary>
        /// Backing field for currentGame. Awake sets it only when it is still null, so the first
        /// Game to wake stays the singleton and later instances never replace it.
        /// </summary>
        private static Game _game;

        public static string playerPrefString_playerName = "playerName";
        
        /// <summary>
        /// Serialized, but StartLocalGame overwrites it with GameData.loadedData. Nearly all logic
        /// here reads GameData.loadedData directly rather than this field.
        /// </summary>
        [SerializeField] private GameData gameData;

       [Header("Networking")]
        [SerializeField] private Mirror.NetworkManager networkManagerPrefab;
        /// <summary>
        /// Instantiated anew on every InitializeNetwork call, whether or not a host is then
        /// started.
        /// </summary>
        [SerializeField] private GameNetworking gameNetworkingPrefab;
        /// <summary>
        /// The player whose state (points, cards, keeps, decks, built objects) the whole class
        /// reads and writes. InitializeLocalPlayer sets it. Only a few entry points
        /// (StartLocalPlayerNextTurn, EndLocalPlayerTurn, TryAutoEndCurrentTurn,
        /// CheckAndHandleGameOverState) check it for null; every other path expects it to be
        /// assigned.
        /// </summary>
        public NetworkPlayer localPlayer;

        [Header("World")]
        [SerializeField] public HexGrid hexGrid;
        [Header("Buildings")]
        [SerializeField] private Transform buildingsContainer;
        /// <summary>
        /// Prefab instantiated by StartReachAnimation once per placement whose range is above zero.
        /// </summary>
        [SerializeField] public PointsAndReachAnimation pointsAndReachAnimation;

        [Header("Menu")]
        [SerializeField] public GameMenu gameMenu;

        /// <summary>
        /// Map configuration chosen in InitializeLocalPlayer from the saved map size and shape. In
        /// Challenge mode it is null, so the Challenge paths of SelectBuilding and Build read keep
        /// steps from GameManager instead of this object.
        /// </summary>
        public Configs.Map currentMapInfo;
        
        /// <summary>
        /// Points that placing the current selection on the hovered cell would give, as produced by
        /// UpdatePreview or SetCurrentPreviewPoints. Build and BuildExtra award this value, so the
        /// preview must have been evaluated on the target cell first. HidePreview and
        /// DeselectPreview reset it to 0.
        /// </summary>
        private int currentPreviewPoints;
        /// <summary>
        /// Selected building type and prefab variant index, or null. Together with
        /// currentExtraCard, currentMarker and currentPing it forms the current selection. The
        /// Select methods clear the other three, and DeselectPreview clears all four.
        /// </summary>
        private BuildingData? currentBuildingData;
        private ExtraCard currentExtraCard;
        /// <summary>
        /// Pooled preview object for the current selection, or null when nothing is selected.
        /// CreatePreview spawns it; DeselectPreview and CycleVariantInPreview return it to the
        /// pool.
        /// </summary>
        private BuildingPreview currentPreview;

        /// <summary>
        /// Rotation used by the preview and by the next object built from it. SelectBuilding picks
        /// it at random within the building's rotation step. Extras, markers and pings use
        /// Unrotated, and DeselectPreview resets it.
        /// </summary>
        private Rotation currentRotation;
        private MapMarker currentMarker;
        private MapPing currentPing;

        /// <summary>
        /// Filled once in OnMapCreationCompleted from hexGrid.GetCellCount and not recomputed
        /// anywhere in this class.
        /// </summary>
        private int buildableCells;
        private int buildableLandCells;
        private int buildableWaterCells;
        /// <summary>
        /// Starts true. ShowPreview clears it when it renders; HidePreview and the hide branch of
        /// ShowPreview set it again. This keeps the highlight cleanup from running more than once
        /// per hide.
        /// </summary>
        private bool previewIsHidden = true;
        /// <summary>
        /// Whether the preview has reached its target cell. It gates UpdatePreviewOnSnap so that
        /// the call happens once per arrival rather than on every ShowPreview call.
        /// </summary>
        private bool previewSnapped;
        /// <summary>
        /// Coordinates the preview has highlighted or labelled around the hovered cell. The preview
        /// update calls replace it through their out parameter. HidePreview un-highlights these
        /// cells and clears the list, and PreparePointsRangeAnimation reads it when a build
        /// happens.
        /// </summary>
        private List<HexCoordinates> previewRangeCoordinates = new List<HexCoordinates>();
        /// <summary>
        /// Decks to mark as newly unlocked in the deck selection panel. ToggleDeckSelection removes
        /// each one once it has appeared among the selectable decks, so each is marked only on its
        /// first appearance.
        /// </summary>
        private List<DeckType> currentNewlyUnlockedDecks = new List<DeckType>();
        private List<DeckType> currentNewlyUnlockedBuildingDecks = new List<DeckType>();
        
        /// <summary>
        /// Invoked once by LateStartLocalGame after the UI and the map have been initialized.
        /// </summary>
        public Action onLateStartLocalGame;
        public Action onLocalPlayerInitialized;
        public Action onGameInitializationComplete;
        /// <summary>
        /// Preview lifecycle events. onCreatePreview receives the selected building, or null for
        /// extras, markers and pings. onShowPreview and onHidePreview receive the preview, the
        /// building and the cell involved.
        /// </summary>
        public Action<Building> onCreatePreview;
        public Action onDeselectPreview;
        public Action<BuildingPreview, Building, HexCell> onShowPreview;
        public Action<BuildingPreview, Building, HexCell> onHidePreview;
        /// <summary>
        /// Raised from StartLocalPlayerNextTurn when the local player's turn begins while a
        /// building is selected.
        /// </summary>
        public Action<Building> onGetsTurnActive;
        /// <summary>
        /// Raised by PlaceObject and PlaceMarkerOrPing when another player's object is placed while
        /// a building is selected, so listeners can re-evaluate that selection.
        /// </summary>
        public Action<Building> onChangesByOtherPlayer;
        /// <summary>
        /// onPlayerBuildingBuilt carries the building and the points awarded. onPlayerUndoBuilding
        /// carries the same pair when a build is undone.
        /// </summary>
        public Action<Building, int> onPlayerBuildingBuilt;
        public Action<Building, int> onPlayerUndoBuilding;
        public Action<PlayerAction> onUpdatePlayerAction;
        public Action<PlayerAction> onUndoPlayerAction;
        public Action<DeckType> onDeckUnlocked;
        public Action<BuildingType> onBuildingUnlocked;
        
        /// <summary>
        /// CellNumber of the cell the preview was last evaluated for. -1 means none, which forces
        /// the next ShowPreview to recompute; HidePreview resets it to -1.
        /// </summary>
        private int previousHexCellNumber = -1;

        #endregion

        #region PROPERTIES
        public static Game currentGame => _game;
        /// <summary>
        /// True while the deck selection panel opened by ToggleDeckSelection is showing.
        /// OnMadeSelection and the second toggle reset it.
        /// </summary>
        public bool deckSelectionTriggered { get; private set; }
        /// <summary>
        /// When true, the next AllowNewDeckSelection that is allowed rolls a fresh random set of
        /// decks and extras instead of keeping the current offer. It stays true when the roll
        /// yields no decks, so the next call tries again.
        /// </summary>
        public bool rollNewRandomDecks { get; private set; }
        /// <summary>
        /// Set by OnMadeSelection after a deck or extra is picked, and cleared by
        /// ToggleDeckSelection.
        /// </summary>
        public bool isNewDeckSelection { get; private set; }
        /// <summary>
        /// When true, ShowPreview calls UpdatePreview itself each time the hovered cell changes,
        /// and PreparePointsRangeAnimation works from previewRangeCoordinates. When false, range
        /// labels on build come from PreviewSystem instead.
        /// </summary>
        public bool InternalUpdatePreview { get; set; }
        /// <summary>
        /// Relies on Unity's implicit bool conversion of the component, which is false both for
        /// null and for a destroyed object.
        /// </summary>
        public bool HasBuildingPreview => currentPreview;
        public BuildingPreview BuildingPreview => currentPreview;
        public ExtraCard ExtraCard => currentExtraCard;
        public MapMarker MapMarker => currentMarker;
        public MapPing MapPing => currentPing;
        public int BuildableCells => buildableCells;
        public int BuildableLandCells => buildableLandCells;
        public int BuildableWaterCells => buildableWaterCells;

        /// <summary>
        /// Last undoable or informative player action. Each accepted assignment notifies
        /// onUpdatePlayerAction and refreshes the undo button.
        /// </summary>
        PlayerAction lastPlayerAction
        {
            get => _lastPlayerAction;
            set
            {
                // After a GameOver action is stored, every later assignment is ignored, including
                // the null set by UndoLastPlayerAction. The undo button therefore stays in its
                // game-over state.
                if (this._lastPlayerAction == null || this._lastPlayerAction.actionType != PlayerAction.PlayerActionType.GameOver)
                {
                    this._lastPlayerAction = value;
                    onUpdatePlayerAction?.Invoke(this._lastPlayerAction);
                    UpdateUndoButtonState();
                }
            }
        }

        private PlayerAction _lastPlayerAction;
        /// <summary>
        /// Mask with every layer except UI, built in Initialize.
        /// </summary>
        private LayerMask ignoreInputLayers;
        #endregion

        #region MONOBEHAVIOUR
        /// <summary>
        /// Registers the singleton and makes sure a network manager exists before Initialize calls
        /// StartHost on it.
        /// </summary>
        private void Awake()
        {
            if (_game == null)
            {
                _game = this; 
            }
            
            if (SelviNia.Networking.NetworkManager._networkManager == null)
            {
                Instantiate(networkManagerPrefab);
            }
        }

        private void Start()
        {
        }
        #endregion

        /// <summary>
        /// Setup order: reset theme XP, resolve the grid, clear the finished flag, pause the game
        /// (OnMapCreationCompleted unpauses it), apply the saved settings, then start networking.
        /// </summary>
        public void Initialize()
        {
            Debug.Log("GAME - Initialize");
            GameOver.ResetXp(ThemeType.Default);
            if (hexGrid == null)
            {
                hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
            }
            
            CurrentSettings.isOver = false;
            GameManager.SetPaused(true);
            // Clears only the UI layer's bit and sets all others. Example: with UI on Unity's
            // built-in layer 5, the mask is ~(1<<5), every bit except bit 5.
            ignoreInputLayers = (LayerMask)~(1<<LayerMask.NameToLayer("UI"));
            CurrentSettings.ApplyAllCurrentSettings(EscMenuPanel.Instance.SettingsPanel.audioMixer);
            InitializeNetwork();
        }

        /// <summary>
        /// If Mirror is neither a client nor a server, starts a host on the KCP transport's
        /// configured port. On a SocketException it stops host and server and retries on 7778, then
        /// on 7779. After the third failure it only logs, and the session continues without a host.
        /// If Mirror is already active, nothing is started.
        /// </summary>
        public void InitializeNetwork()
        {
            Debug.Log("GAME - InitializeNetwork");

            var gameNetworking = Instantiate(gameNetworkingPrefab);
            // A session that is already running as client or server, such as a joined game, skips
            // hosting altogether.
            if (!NetworkClient.active && !NetworkServer.active)
            {
                Debug.Log("GAME - InitializeNetwork: server not active");
                try
                {
                    Debug.Log("GAME - InitializeNetwork: start host...");
                    SelviNia.Networking.NetworkManager._networkManager.StartHost();
                }
                catch (System.Net.Sockets.SocketException se)
                {
                    // The retry changes the port on the KCP transport component attached to the
                    // network manager.
                    var kcpTransport = SelviNia.Networking.NetworkManager._networkManager.GetComponent<kcp2k.KcpTransport>();
                    
                    // A failed StartHost may have partly started the server. Both are stopped so
                    // the retry binds from a clean state.
                    SelviNia.Networking.NetworkManager._networkManager.StopHost();
                    kcpTransport.ServerStop();
                    
                    Debug.LogWarningFormat("GAME - SOCKET EXCEPTION: cannot use port 7777 trying to switch to 7778\n", se);
                    try
                    {
                        kcpTransport.Port = 7778;
                        SelviNia.Networking.NetworkManager._networkManager.StartHost();
                    }
                    catch (System.Net.Sockets.SocketException se2)
                    {
                        SelviNia.Networking.NetworkManager._networkManager.StopHost();
                        kcpTransport.ServerStop();
                        
                        Debug.LogWarningFormat("GAME - SOCKET EXCEPTION: cannot use port 7778 trying to switch to 7779\n", se2);
                        try
                        {
                            kcpTransport.Port = 7779;
                            SelviNia.Networking.NetworkManager._networkManager.StartHost();
                        }
                        catch (System.Net.Sockets.SocketException se3)
                        {
                            SelviNia.Networking.NetworkManager._networkManager.StopHost();
                            kcpTransport.ServerStop();
                            
                            Debug.LogWarningFormat("GAME - SOCKET EXCEPTION: cannot use port 7777, 7778 or 7779\n", se3);
                            Debug.LogException(se3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the given player, resolves the map configuration for every mode except Challenge,
        /// builds its level tables, notifies listeners and then starts the local game.
        /// </summary>
        public void InitializeLocalPlayer(NetworkPlayer localPlayer)
        {
            Debug.LogFormat("GAME: InitializeLocalPlayer {0} ({1})", localPlayer.playerData.displayName, localPlayer.playerData.playerId);
            this.localPlayer = NetworkClient.localPlayer.GetComponent<NetworkPlayer>();
            
            this.localPlayer = localPlayer;

            MapSize currentMapSize = GameData.loadedData.GetCurrentMapSize();
            MapShape currentMapShape = GameData.loadedData.GetCurrentMapShape();
            // Challenge maps are described by challenge data rather than a size and shape entry,
            // so currentMapInfo stays null there.
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Challenge)
            {
                currentMapInfo = Configurations._configs.mapInfos.GetMapBySizeAndShape(currentMapSize, currentMapShape);
                currentMapInfo.CreateLevelTables();
            }
            else
            {
                currentMapInfo = null;
            }
            
            onLocalPlayerInitialized?.Invoke();
            StartLocalGame();
        }
        
        /// <summary>
        /// Caches the loaded game data and defers the rest of the start to a coroutine.
        /// </summary>
        public void StartLocalGame()
        {
            gameData = GameData.loadedData;
            Debug.Log("GAME: StartLocalGame");
            StartCoroutine(LateStartLocalGame());
        }

        /// <summary>
        /// Waits for the end of the current frame, then builds the UI and starts map generation.
        /// </summary>
        IEnumerator LateStartLocalGame()
        {
            yield return new WaitForEndOfFrame();
            
            InitializeUiElements();
            InitializeMap();
            
            // ForceCheckAndHandleGameOverState is subscribed only for this one invocation. A
            // loaded game that already meets a win or lose condition is handled at once, after the
            // handlers that were subscribed earlier, since delegates run in the order they were
            // added.
            onLateStartLocalGame += ForceCheckAndHandleGameOverState;
            onLateStartLocalGame?.Invoke();
            onLateStartLocalGame -= ForceCheckAndHandleGameOverState;
        }
        
        #region GAME INITIALIZATION

        /// <summary>
        /// Sets up the menu by game mode. Free and both multiplayer modes restore points, deck,
        /// keep and notification panels from the player's state. Challenge derives card stacks and
        /// unlocked decks from the challenge data minus what is already built. Sandbox offers every
        /// sandbox building and extra.
        /// </summary>
        private void InitializeUiElements()
        {
            Debug.Log("GAME: InitializeUiElements");
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                gameMenu.Initialize();
                // Evaluates the deck offer for the restored points before the points panel is
                // built with OnDeckSelectionsChange as its callback.
                CheckAllowNewDeckSelection(localPlayer.GetCurrentPoints());
                gameMenu.InitializePointsPanel(localPlayer.GetCurrentPoints(), OnDeckSelectionsChange);
                gameMenu.SetCurrentSelectableBuildings(localPlayer.GetCurrentSelectableBuildings());
                gameMenu.SetCurrentSelectableExtraCards(localPlayer.GetCurrentSelectableExtraCards());
                gameMenu.SetDeckAndKeepButtonActive(true);
                gameMenu.SetLeftDeckSelections(localPlayer.GetNumberOfLeftDeckSelections());
                gameMenu.InitNotificationPanel();
                gameMenu.SetUpgradeKeepNotificationPanelLevel(localPlayer.GetCurrentKeepLevel());
                gameMenu.AddNotificationsEntries(localPlayer.GetNotificationEntryData());
                gameMenu.InitializeMapRatingPanel(true);

                // Restores the progress display for each deck the player has levelled.
                foreach (var data in localPlayer.GetDeckLevels())
                {
                    gameMenu.AddDeckProgress(data);
                }
                gameMenu.ShowMultiplayerPanel(GameData.loadedData.IsCurrentGameModeMultiplayer());

                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    // Scenario maps use their gold medal points as the target. Free maps use a
                    // target tier derived from the current points.
                    if (currentMapInfo.IsScenarioTerra)
                    {
                        gameMenu.SetTargetMapPoints(currentMapInfo.GoldMedalPoints);
                    }
                    else if (currentMapInfo.IsFreeTerra)
                    {
                        MapTier currentTargetTierFromPoints = GameHelper.GetCurrentTargetTierFromPoints(localPlayer.GetCurrentPoints());
                        gameMenu.InitializeTargetMapTier(localPlayer.GetCurrentPoints(), currentTargetTierFromPoints);
                    }
                    
                    gameMenu.InitializeUndoButton(GameSettings.gameSettings.enableUndoInFreePlay, UndoLastPlayerAction);
                    gameMenu.ShowMultiplayerPanel(false);
                }
                else if (GameData.loadedData.IsCurrentGameModeMultiplayer())
                {
                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                    {
                        gameMenu.SetTargetMapPoints(GameData.loadedData.GetMultiplayerMapGoal());
                    }
                    else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                    {
                        MapTier currentTargetTierFromPoints = GameHelper.GetCurrentTargetTierFromPoints(localPlayer.GetCurrentPoints());
                        gameMenu.InitializeTargetMapTier(localPlayer.GetCurrentPoints(), currentTargetTierFromPoints);
                    }
                    // Undo is disabled for both multiplayer modes, and tutorial hints are cleared
                    // and switched off.
                    gameMenu.InitializeUndoButton(false, null);
                    GlobalHintManager.Clear();
                    GlobalHintManager.SetHintTypeState(HintType.Tutorial, false);
                }
                
                // Passes false so that loading a save restores the keep upgrade button without
                // replaying its notification.
                CheckNewDeckChoice(localPlayer.GetCurrentPoints(), false);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                ChallengeData challengeData = GameData.loadedData.challengeData;
                Challenge currentChallenge = GameManager.GetChallengeById(challengeData.challengeId);
                
                gameMenu.SetChallengeInfo(currentChallenge);
                
                // Collects the distinct main decks of the challenge's buildings, skipping
                // DeckType.None. Example: A in deck X, B in deck X and C in None give [X]. This
                // list becomes the player's unlocked decks.
                List<DeckType> possibleDecks = new List<DeckType>();
                List<BuildingStack> buildingStacks = new List<BuildingStack>(challengeData.buildings);

                foreach (var buildingStack in buildingStacks)
                {
                    DeckType deckType = Configurations._configs.buildings.GetBuildingByType(buildingStack.buildingType).MainBuildingInDeck;
                    if (deckType != DeckType.None && !possibleDecks.Contains(deckType))
                    {
                        possibleDecks.Add(deckType);
                    }
                }

                // Takes one card off the matching stack for each building already built, so a
                // reloaded challenge shows only the remaining cards.
                foreach (var builtBuilding in localPlayer.GetBuiltBuildings())
                {
                    buildingStacks.AddOrRemoveBuilding(builtBuilding.buildingType, -1);
                }
                
                // Same reduction for extras, one per built extra.
                List<CardStack> extraCardStacks = new List<CardStack>(challengeData.extras);
                foreach (var builtExtra in localPlayer.GetBuiltExtras())
                {
                    extraCardStacks.AddOrRemoveExtra(builtExtra.extraType, -1);
                }
                
                gameMenu.Initialize();
                localPlayer.SetCurrentSelectableBuildings(buildingStacks);
                localPlayer.SetCurrentSelectableExtraCards(extraCardStacks);
                localPlayer.SetUnlockedDecks(possibleDecks);
                
                gameMenu.SetCurrentSelectableBuildings(localPlayer.GetCurrentSelectableBuildings());
                gameMenu.SetCurrentSelectableExtraCards(localPlayer.GetCurrentSelectableExtraCards());
                gameMenu.InitializePointsPanel(localPlayer.GetCurrentPoints());
                // The gold ranking value of the challenge becomes the target points.
                gameMenu.SetTargetMapPoints(challengeData.GetChallengeRankingValue(MapRanking.Gold));
                // Challenges and Sandbox hide the deck and keep buttons, since their cards are
                // fixed.
                gameMenu.SetDeckAndKeepButtonActive(false);
                gameMenu.InitNotificationPanel();
                gameMenu.AddNotificationsEntries(localPlayer.GetNotificationEntryData());
                gameMenu.InitializeMapRatingPanel(true);
                
                gameMenu.InitializeUndoButton(GameSettings.gameSettings.enableUndoInChallenges, UndoLastPlayerAction);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                gameMenu.Initialize();
                
                List<BuildingStack> buildingStacks = new List<BuildingStack>();
                // Each sandbox building and extra becomes a stack created with the boolean
                // constructor, rather than with a count.
                foreach (var building in Configurations._configs.buildings.GetAllSandboxBuildings())
                {
                    buildingStacks.Add(new BuildingStack(building.BuildingType, true));
                }
                List<CardStack> extraCardStacks = new List<CardStack>();
                foreach (var extraCard in Configurations._configs.extraCards.GetAllSandboxExtras())
                {
                    extraCardStacks.Add(new CardStack(extraCard.CardType, true));
                }
                localPlayer.SetCurrentSelectableBuildings(buildingStacks);
                localPlayer.SetCurrentSelectableExtraCards(extraCardStacks);
                
                gameMenu.SetCurrentSelectableBuildings(localPlayer.GetCurrentSelectableBuildings());
                gameMenu.SetCurrentSelectableExtraCards(localPlayer.GetCurrentSelectableExtraCards());
                // Sandbox points stay at 0; SetPoints returns early in Sandbox.
                gameMenu.InitializePointsPanel(0, null, null, true);
                gameMenu.SetTargetMapPoints(0);
                gameMenu.SetDeckAndKeepButtonActive(false);
                gameMenu.InitNotificationPanel();
                gameMenu.AddNotificationsEntries(localPlayer.GetNotificationEntryData());
                gameMenu.InitializeMapRatingPanel(true);
                
                // Undo is always allowed in sandbox (UndoLastPlayerAction and UpdateUndoButtonState).
                gameMenu.InitializeUndoButton(true, UndoLastPlayerAction);
            }                         
            // Only Free mode lets the player finish the game from the menu.
            gameMenu.SetFinishGameInteractable(GameData.loadedData.GetCurrentGameMode() == GameMode.Free);
        }

        /// <summary>
        /// Shows the map generation step and starts building the map. Setup continues in
        /// OnMapCreationCompleted when the grid raises onMapCreationCompleted.
        /// </summary>
        public void InitializeMap()
        {
            LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.GenerateMap);
            hexGrid.onMapCreationCompleted += OnMapCreationCompleted;
            hexGrid.InitializeMap();
        }

        /// <summary>
        /// Runs once the map exists. Caches buildable cell counts, restores saved objects, tells
        /// the player the game started, fires onGameInitializationComplete, then removes the
        /// loading screen and unpauses the game that Initialize paused.
        /// </summary>
        private void OnMapCreationCompleted()
        {
            int takenCellCount, unbuildableWaterCellCount, plainsCellCount, hillCellCount, mountainCellCount, anomalyCellCount;
            // Only the first three counts are kept in fields; the rest go to locals that this
            // method doesn't read.
            hexGrid.GetCellCount(out buildableCells, out buildableLandCells, out buildableWaterCells,
                out takenCellCount, out unbuildableWaterCellCount, out plainsCellCount,
                out hillCellCount, out mountainCellCount, out anomalyCellCount);
            EscMenuPanel.Instance.UpdateSeedText();
            // Must run after map creation, since every placement looks up its cell on the grid.
            InitializeBuiltObjects();
        
            localPlayer.OnGameStarted();
            onGameInitializationComplete?.Invoke();
            
            LoadingScreen.DestroyScreen();
            GameManager.SetPaused(false);
            OverlayPanel.Instance.StartFadeOut();
        }
        
        /// <summary>
        /// Rebuilds saved state in a fixed order: buildings, then merged buildings, then extras,
        /// then markers.
        /// </summary>
        private void InitializeBuiltObjects()
        {
            Debug.Log("GAME: InitializeBuildings");

            foreach (var builtBuilding in GameData.loadedData.GetBuiltBuildings())
            {
                List<HexCellData> otherHexCellData;
                PlaceBuilding(builtBuilding, out otherHexCellData);
            }

            // Passes wasBuilt false, so restored merged buildings get OnPlaced but not the build
            // reaction.
            foreach (var builtMergedBuilding in GameData.loadedData.GetBuiltMergedBuildings())
            {
                List<BuiltBuilding> prevBuiltBuildings;
                List<HexCellData> otherHexCellData; 
                PlaceMergedBuilding(builtMergedBuilding, out prevBuiltBuildings, out otherHexCellData, false);
            }
            
            // Iterates over a copy, so the enumeration stays valid if PlaceExtra changes the
            // stored list while removing an older extra on the same cell.
            foreach (var builtExtra in new List<BuiltExtra>(GameData.loadedData.GetBuiltExtras()))
            {
                PlaceExtra(builtExtra);
            }
                
            foreach (var placedMarker in new List<PlacedMapMarker>(GameData.loadedData.GetPlacedMarkers()))
            {
                PlaceMarker(placedMarker);
            }
        }

        #endregion

        #region GAME
        
        /// <summary>
        /// Starts the local player's turn. It can first run a forced game-over check, and in Coop
        /// it syncs progression. If the player is still running or has won, it shows the turn
        /// controls; otherwise it ends the turn immediately.
        /// </summary>
        public void StartLocalPlayerNextTurn(int turnsOverall, int lastOverallTurn, bool isLastTurn = false, bool checkGameOverState = false)
        {
            if (localPlayer != null)
            {
                if (checkGameOverState)
                {
                    CheckAndHandleGameOverState(true);
                }

                // Coop raises the local level to the highest level any player has reached, then
                // recomputes the remaining deck selections and end-turn state.
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    int targetLevel = Mathf.Max(localPlayer.playerGameData.overallHighestPlayerLevel, localPlayer.GetCurrentLevel());
                    localPlayer.SetCurrentLevel(targetLevel);
                
                    int numberOfLeftDeckSelections = localPlayer.GetNumberOfLeftDeckSelections(localPlayer.GetCurrentPoints());
                    gameMenu.SetLeftDeckSelections(numberOfLeftDeckSelections);
                    CheckAllowNewDeckSelection(localPlayer.GetCurrentPoints());
                    
                    CheckGameOverAndCoopState();
                }

                Debug.LogFormat("GAME: StartLocalPlayerNextTurn: {0} - displayName = {1}, playerId = {2}",
                    localPlayer.GetCurrentLevel(), localPlayer.playerData.displayName, localPlayer.playerData.playerId);

                // The win states count as still playing, so a winner keeps taking turns. Any other
                // state passes the turn straight back.
                if (localPlayer.GetGameOverState() == GameOverState.running ||
                    localPlayer.GetGameOverState() == GameOverState.SPWon || localPlayer.GetGameOverState() == GameOverState.MPWon)
                {
                    if (GameData.loadedData.IsCurrentGameModeMultiplayer())
                    {
                        UpdateEndCurrentTurnButton();
                    }
                    if (currentBuildingData != null)
                    {
                        onGetsTurnActive?.Invoke(currentBuildingData.Value.building);
                    }

                    gameMenu.ShowOthersPlayersTurnOverlay(false, isLastTurn);
                }
                else
                {
                    localPlayer.EndCurrentTurn();
                }
            }
         }

        /// <summary>
        /// Handler for the end-turn button. It ends the singleton's local player's turn.
        /// </summary>
        public void OnEndTurnButtonClicked()
        {
            Debug.LogFormat("GAME: OnEndTurnButtonClicked");
            currentGame.localPlayer.EndCurrentTurn();
        }
        
        /// <summary>
        /// Called when the local turn ends. In multiplayer it hides the end-turn button and shows
        /// the other-players overlay.
        /// </summary>
        public void EndLocalPlayerTurn()
        {
            if (localPlayer != null)
            {
                Debug.LogFormat("GAME: EndLocalPlayerNextTurn - displayName = {0}, playerId = {1}", localPlayer.GetPlayerDisplayName(), localPlayer.GetPlayerId());
            }
            else
            {
                Debug.LogFormat("GAME: EndLocalPlayerNextTurn");
            }

            // Single-player modes have no turn UI to switch.
            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                gameMenu.SetNextTurnButtonActive(false);
                gameMenu.ShowOthersPlayersTurnOverlay(true);
            }
        }

        /// <summary>
        /// Ends the local turn on its own in multiplayer when the auto-end setting is on, the deck
        /// progress display has finished counting, the turn may end, the player holds the turn and
        /// no building or extra cards are left.
        /// </summary>
        public void TryAutoEndCurrentTurn()
        {
            if (localPlayer != null && GameData.loadedData.IsCurrentGameModeMultiplayer() &&
                GameSettings.gameSettings.autoEndTurnsInMultiplayer && !gameMenu.IsDeckButtonProgressUpdating())
            {
                if (CouldEndCurrentTurn() && localPlayer.HasTurn &&
                    localPlayer.GetCurrentSelectableBuildings().Count == 0 &&
                    localPlayer.GetCurrentSelectableExtraCards().Count == 0)
                {
                    // A player who has won in single-player does not reach this path, since it
                    // runs only in multiplayer. Only the running and MPWon states end the turn
                    // here.
                    if (localPlayer.GetGameOverState() == GameOverState.running ||
                        localPlayer.GetGameOverState() == GameOverState.MPWon)
                    {
                        Debug.LogFormat("GAME - multiplayer auto end current turn");
                        localPlayer.EndCurrentTurn();   
                    }
                }
            }
        }

        /// <summary>
        /// Multiplayer only. The button is visible once the turn may end, and interactable only
        /// when the local player also holds the turn.
        /// </summary>
        void UpdateEndCurrentTurnButton()
        {
            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                var couldEndCurrentTurn = CouldEndCurrentTurn();
                var showButtonInteractable = couldEndCurrentTurn && localPlayer.HasTurn;
                gameMenu.SetNextTurnButtonActive(couldEndCurrentTurn);
                gameMenu.SetNextTurnButtonInteractable(showButtonInteractable);
            }
        }
        
        /// <summary>
        /// Decides whether the local player has done enough to end the turn. VS needs a keep level
        /// of at least 0 and a deck or extra chosen this turn. Coop needs keep level ≥0 on the
        /// first overall turn or ≥1 later, plus either a choice made or no selections left. Every
        /// other mode returns false.
        /// </summary>
        private bool CouldEndCurrentTurn()
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                var levelUpKeep = localPlayer.GetCurrentKeepLevel() >= 0;
                var choseSomethingThisTurn = localPlayer.choseDeckOrExtraThisTurn;
                return levelUpKeep && choseSomethingThisTurn;
            }

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                // Example: on overall turn 3 with keep level 0, both keep conditions are false, so
                // the turn can't end even if a deck was chosen.
                var levelUpKeepFirstTurn = localPlayer.turnData.overallTurn <= 1 && localPlayer.GetCurrentKeepLevel() >= 0;
                var levelUpKeep = localPlayer.turnData.overallTurn > 1 && localPlayer.GetCurrentKeepLevel() >= 1;
                var levelUpKeepCondition = levelUpKeepFirstTurn || levelUpKeep;
                
                var cannotSelectSomethingThisTurn = localPlayer.GetNumberOfLeftDeckSelections() <= 0;
                var choseSomethingThisTurn = localPlayer.choseDeckOrExtraThisTurn;
                return levelUpKeepCondition && (cannotSelectSomethingThisTurn || choseSomethingThisTurn);
            }

            return false;
        }

        /// <summary>
        /// Refreshes the end-turn button, then runs a forced game-over check even while the deck
        /// progress display is counting.
        /// </summary>
        public void CheckGameOverAndCoopState()
        {
            UpdateEndCurrentTurnButton();
            CheckAndHandleGameOverState(true);
        }

        /// <summary>
        /// Callback used when point label animations finish: a normal game-over check, then an
        /// attempt to auto-end the turn while the game still runs.
        /// </summary>
        private void CheckCurrentState()
        {
            CheckAndHandleGameOverState();
            if (localPlayer.GetGameOverState() == GameOverState.running || localPlayer.GetGameOverState() == GameOverState.MPWon)
            {
                TryAutoEndCurrentTurn();
            }
        }

        /// <summary>
        /// Runs the forced game-over check now if the deck progress display is idle. Otherwise it
        /// adds zero points only to hand a callback to gameMenu.SetCurrentPoints, and the check
        /// runs from that callback. In Sandbox, SetPoints returns before passing the callback on,
        /// so no check follows.
        /// </summary>
        private void CheckAndHandleGameOverStateWhenCountingFinished()
        {
            if (!gameMenu.IsDeckButtonProgressUpdating())
            {
                CheckAndHandleGameOverState(true);
            }
            else
            {
                AddPoints(0, () =>
                {
                    CheckAndHandleGameOverState(true);
                });
            }
        }

        /// <summary>
        /// Used once at load. Applies the win/lose result through the immediate handler and, when
        /// it reports game over, records the GameOver action (which locks lastPlayerAction) and
        /// disables the deck and keep buttons.
        /// </summary>
        private void ForceCheckAndHandleGameOverState()
        {
            GameOverState gameOverState = GameOver.CheckWinLoseCondition(localPlayer.GetCurrentPoints());
            
            if (GameOver.HandleGameOverStateImmediate(gameOverState))
            {
                lastPlayerAction = new PlayerAction(PlayerAction.PlayerActionType.GameOver);
                gameMenu.SetDeckSelectionButtonActive(false);
                gameMenu.SetKeepUpgradeButtonActive(false);
            }
        }
        
        /// <summary>
        /// Evaluates the win/lose condition from the current points. Without
        /// forceCheckWhileUpdating it is skipped while the deck progress display is still counting,
        /// so the result isn't based on a total that is still animating.
        /// </summary>
        private void CheckAndHandleGameOverState(bool forceCheckWhileUpdating = false)
        {
            if (localPlayer != null)
            {
                if (forceCheckWhileUpdating || !gameMenu.IsDeckButtonProgressUpdating())
                {
                    GameOverState gameOverState = GameOver.CheckWinLoseCondition(localPlayer.GetCurrentPoints());

                    // Same follow-up as the forced variant, but through HandleGameOverState.
                    if (GameOver.HandleGameOverState(gameOverState))
                    {
                        lastPlayerAction = new PlayerAction(PlayerAction.PlayerActionType.GameOver);
                        gameMenu.SetDeckSelectionButtonActive(false);
                        gameMenu.SetKeepUpgradeButtonActive(false);
                    }
                }
            }
        }

        public void SetLocalPlayerGameOverState(GameOverState gameOver)
        {
            // The rating panel shows the text and buttons of the new state.
            gameMenu.SetGameOverCondition(gameOver);
        }
        #endregion
        
        #region PREVIEW
        /// <summary>
        /// Spawns the preview from the pool at the origin, turned to currentRotation under the
        /// buildings container. ShowPreview moves it onto a cell later. Listeners receive the
        /// selected building, or null when the selection isn't a building.
        /// </summary>
        private void CreatePreview(GameObject prefab)
        {
            var rotation = GameHelper.GetDegreeFromRotation(currentRotation);
            var quaternion = Quaternion.Euler(0, rotation, 0);
            currentPreview = ObjectPool.Spawn(prefab, Vector3.zero, quaternion, buildingsContainer).GetComponent<BuildingPreview>();
            currentPreview.InitializePreview(prefab);
            onCreatePreview?.Invoke(currentBuildingData?.building);
        }
        /// <summary>
        /// Buildability for a building. Keeps, when KeepBuildingRange is above 0, use a seven-cell
        /// footprint; every other type needs only a valid type and a matching ground check on the
        /// one cell.
        /// </summary>
        public bool CheckBuildable(Building building, HexCell hexCell)
        {
            // A keep needs the center and all six neighbours to pass the ground check. It also
            // needs no River or Water edge from the center to any neighbour, and none between
            // neighbours next to each other around the ring.
            if (building.BuildingType == BuildingType.Keep && Configurations._configs.buildings.KeepBuildingRange > 0)
            {
                bool buildable = CheckBuildableGround(building.GroundType, hexCell);
                bool nextToRiver = true;

                if (buildable)
                {
                    int armsCount = 6;
                    for (int i = 0; i < armsCount; i++)
                    {
                        // e is the direction before i, wrapping around: i=0 gives e=5, i=3 gives
                        // e=2. Pairing neighbour e with neighbour i checks each edge of the outer
                        // ring once.
                        int e = (i + 6 - 1) % 6;
                        
                        var neighbor = hexCell.GetNeighbor((HexDirection)i);
                        buildable &= CheckBuildableGround(building.GroundType, neighbor);

                        var edgeType = hexCell.GetEdgeType(neighbor);
                        // GetNeighbor can return null at the map border; buildable is then
                        // already false.
                        var neighborEdgeType = hexCell.GetNeighbor((HexDirection)e)?.GetEdgeType(neighbor);
                        
                        // neighborEdgeType is nullable. A null value compares unequal to River and
                        // Water, so it never blocks on its own.
                        nextToRiver &= edgeType != HexEdgeType.River && edgeType != HexEdgeType.Water &&
                            neighborEdgeType != HexEdgeType.River && neighborEdgeType != HexEdgeType.Water ;
                    }
                }
                
                return buildable && nextToRiver;
            }
            
            return building.BuildingType != BuildingType.None && CheckBuildableGround(building.GroundType, hexCell);
        }

        /// <summary>
        /// Extras need a real card type and a ground match on the target cell.
        /// </summary>
        public bool CheckBuildable(ExtraCard extra, HexCell hexCell)
        {
            return extra.CardType != ExtraCardType.None && CheckBuildableGround(extra.GroundType, hexCell);
        }

        public bool CheckBuildable(MapMarker marker, HexCell hexCell)
        {
            return marker.MarkerType != MapMarkerType.None && CheckBuildableGround(marker.GroundType, hexCell);
        }
        
        /// <summary>
        /// Applies one GroundType rule to one cell. Null and ghost cells never qualify. Cases that
        /// return decide on their own condition only. Cases that break fall through to the combined
        /// test at the end, which also requires the cell to have no building.
        /// </summary>
        public bool CheckBuildableGround(GroundType groundType, HexCell hexCell)
        {
            if (hexCell != null && !hexCell.IsGhostCell)
            {
                bool extraBuildCondition = true;
                bool maxElevationCondition = true;
                
                // hasElevation means the cell currently shows a feature. isEmptyCell starts as "no
                // blocker", and several cases widen it to also accept Vulcano and Anomaly
                // blockers.
                bool hasElevation = hexCell.CurrentFeatureType != HexCellFeature.None;
                bool isEmptyCell = hexCell.BlockerType == HexCellFeature.None;
                bool hasNoBuilding = hexCell.HasBuilding == false;
                bool isUnderWater = false;
                bool hasNoRiver = true;
                
                // isUnderWater holds each case's water or river requirement. Example: for Land it
                // is true when the cell is dry or has a river, not only when it is under water.
                switch (groundType)
                {
                    // True only on a cell that already has a building other than the keep.
                    case GroundType.Empty:
                        return !hasNoBuilding && hexCell.BuildingType != BuildingType.Keep;
                        
                    // Any building counts; outside Sandbox the keep is excluded.
                    case GroundType.AnyGround:
                        if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
                        {
                            return hexCell.BuildingType != BuildingType.None;
                        }
                        return hexCell.BuildingType != BuildingType.None &&
                               hexCell.BuildingType != BuildingType.Keep;

                    // Requires a merged building on the cell.
                    case GroundType.OnGroundOrTerraceWithBuilding:
                        return hexCell.MergedBuildingType != MergedBuildingType.None;
                    
                    case GroundType.OnGroundOrOceanWithExtraCard:
                        return hexCell.ExtraType != ExtraCardType.None;
                    
                    case GroundType.OnFeature:
                        return hasElevation;
                        
                    case GroundType.OnRemoved:
                        return !hasElevation;
                        
                    case GroundType.UnbuiltLand:
                        return hexCell.IsUnbuilt;
                    
                    // Blocker must be none, Vulcano or Anomaly, and the cell must be unbuilt.
                    case GroundType.NoBlocker:
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Vulcano;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Anomaly;
                        if (isEmptyCell)
                        {
                            return hexCell.IsUnbuilt;
                        }
                        return false;
                        
                    // Only checks that there is no building; blockers are ignored.
                    case GroundType.NoBlockerNoBuilding:
                        return !hexCell.HasBuilding;
                    
                    // Blocker must be none, Vulcano or Anomaly, and the cell must have no
                    // building.
                    case GroundType.UnbuiltNoBlocker:
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Vulcano;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Anomaly;
                        if (isEmptyCell)
                        {
                            return !hexCell.HasBuilding;
                        }
                        return false;

                    case GroundType.AnyGroundAndMapMarker:
                        return hexCell.MapMarkerType != MapMarkerType.None;
                        
                    case GroundType.Anywhere:
                        return true;
                        
                    // True when the blocker is anything other than none, Vulcano or Anomaly,
                    // because the widened isEmptyCell is negated.
                    case GroundType.OnPlainsOrShore:
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Vulcano;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Anomaly;
                        return !isEmptyCell;
                        
                    // As the case above, and additionally the cell must have no river.
                    case GroundType.OnPlainsOrShoreWithoutRiver:
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Vulcano;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Anomaly;
                        if (!isEmptyCell)
                        {
                            return !hexCell.HasRiver;
                        }
                        return false;
                    
                    // True when the blocker is none, Vulcano or Anomaly.
                    case GroundType.OnNoAnomaly:  
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Vulcano;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Anomaly;
                        return isEmptyCell;
                    
                    // Falls through to the combined test, with the water requirement being "dry,
                    // or has a river".
                    case GroundType.Land:
                        isUnderWater =!hexCell.IsUnderwater;
                        isUnderWater |= hexCell.HasRiver;
                        break;
                        
                    // Needs an underwater cell whose blocker is none, Vulcano or Anomaly.
                    case GroundType.Ocean:
                        isUnderWater = hexCell.IsUnderwater;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Vulcano;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Anomaly;
                        break;
        
                    // Needs elevation above 1, so a cell at elevation 1 fails, plus the shared
                    // "dry or no river" requirement.
                    case GroundType.Mountains:
                        maxElevationCondition = hexCell.Elevation > 1;
                        isUnderWater =!hexCell.IsUnderwater;
                        isUnderWater |= !hexCell.HasRiver;
                        break;

                    // Needs elevation below 5, so a cell at elevation 5 fails.
                    case GroundType.MountainsWithoutPeeks:
                        maxElevationCondition = hexCell.Elevation < 5;
                        isUnderWater =!hexCell.IsUnderwater;
                        isUnderWater |= !hexCell.HasRiver;
                        break;

                    // Besides no blocker, a cell with a river also satisfies isEmptyCell here.
                    case GroundType.Deltas:
                        isEmptyCell |= hexCell.HasRiver;
                        isUnderWater =!hexCell.IsUnderwater;
                        isUnderWater |= !hexCell.HasRiver;
                        break;

                    // Same as Deltas, and the cell must also show no feature.
                    case GroundType.Hills:
                        isEmptyCell |= hexCell.HasRiver;
                        extraBuildCondition = !hasElevation;
                        isUnderWater =!hexCell.IsUnderwater;
                        isUnderWater |= !hexCell.HasRiver;
                        break;

                    // No feature, no blocker, and dry or without a river.
                    case GroundType.Plains:
                        extraBuildCondition = !hasElevation;
                        isUnderWater =!hexCell.IsUnderwater;
                        isUnderWater |= !hexCell.HasRiver;
                        break;
                        
                    // Needs an underwater cell with no feature and a blocker of none, Vulcano or
                    // Anomaly.
                    case GroundType.Shore:
                        extraBuildCondition = !hasElevation;
                        isUnderWater = hexCell.IsUnderwater;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Vulcano;
                        isEmptyCell |= hexCell.BlockerType == HexCellFeature.Anomaly;
                        break;
                    
                    // Any other ground type uses the shared "dry or no river" requirement with the
                    // default no-blocker rule.
                    default:
                        isUnderWater =!hexCell.IsUnderwater;
                        isUnderWater |= !hexCell.HasRiver;
                        break;
                }
                
                // hasNoRiver keeps its initial true value in every case shown here.
                return hasNoBuilding && isEmptyCell && isUnderWater && hasNoRiver &&
                       maxElevationCondition && extraBuildCondition;
            }
            return false;
        }
        
        /// <summary>
        /// Convenience entry: a cell shows the preview there, and null hides it.
        /// </summary>
        public void ShowOrHideCurrentPreview(HexCell hexCell)
        {
            if (hexCell != null)
            {
                ShowPreview(hexCell);
            }
            else
            {
                HidePreview();
            }
        }

        /// <summary>
        /// Evaluates and draws the preview on a cell. It decides buildability for whichever
        /// selection is set, colours or hides the preview, eases it toward the cell, re-scores on
        /// cell change, and updates the points panel. With no preview or no cell, the else branch
        /// clears the shown state once.
        /// </summary>
        public void ShowPreview(HexCell hexCell)
        {
            if (currentPreview != null && hexCell != null)
            {
                // A preview without any selection (for example between despawn and reset) is left
                // untouched.
                if (currentBuildingData != null || currentExtraCard != null || currentMarker != null || currentPing != null)
                {
                    // Only the selection that is set can make this true. A ping counts as
                    // buildable on any cell that isn't a half or third cell.
                    bool buildable = currentBuildingData != null && 
                                         CheckBuildable(currentBuildingData.Value.building, hexCell);
                    buildable |= currentExtraCard != null && 
                                     CheckBuildable(currentExtraCard, hexCell);
                    buildable |= currentMarker != null && 
                                     CheckBuildable(currentMarker, hexCell);
                    buildable |= currentPing != null && hexCell != null && !hexCell.IsHalfOrThirdCell;
                    
                    previewIsHidden = false;

                    // With hidePreviewIfNotBuildable on, an unbuildable cell hides the preview
                    // model and its collidables instead of showing a red version.
                    bool hidePreview = Configurations._configs.buildingPreviewSettings.hidePreviewIfNotBuildable;
                    if (Configurations._configs.buildingPreviewSettings.colorizePreview)
                    {
                        currentPreview.Colorize(buildable);
                    }

                    // activeState records whether the preview was visible before this call, which
                    // decides below whether it slides or jumps.
                    bool activeState = currentPreview.IsActive;
                    currentPreview.SetActive(!hidePreview || buildable);
                    UpdatePreviewPlaceables(!hidePreview || buildable);
                    
                    // Underwater cells get the preview at the water height, using the same formula
                    // PlaceObject uses for Ocean ground.
                    var targetPosition = hexCell.Position;
                    if (hexCell.IsUnderwater)
                    {
                        targetPosition.y = hexCell.WaterLevel * 2f + -0.1f;
                    }
                    float distance = Vector3.Distance(currentPreview.position, targetPosition);
                    
                    // A preview that was hidden until now jumps straight to the cell. Distance
                    // forced to 0 with previewSnapped cleared sends it to the snap branch, instead
                    // of sliding from wherever it was last shown.
                    if (!activeState)
                    {
                        previewSnapped = false;
                        distance = 0.0f;
                    }

                    // Eases toward the cell by lerp factor times deltaTime per call until it is
                    // within 0.01 units. The next call then snaps exactly and runs
                    // UpdatePreviewOnSnap once.
                    if (distance > 0.01f)
                    {
                        currentPreview.position = Vector3.Lerp(currentPreview.transform.position, targetPosition,
                            Configurations._configs.buildingPreviewSettings.previewPositioningLerpFactor * Time.deltaTime);
                        previewSnapped = false;
                    }
                    else if (!previewSnapped)
                    {
                        previewSnapped = true;
                        currentPreview.position = targetPosition;
                        UpdatePreviewOnSnap(hexCell, buildable);
                    }
                    
                    // Re-scoring happens only when the hovered cell changes, not on every call.
                    if (hexCell.CellNumber != previousHexCellNumber)
                    {
                        previousHexCellNumber = hexCell.CellNumber;

                        if (InternalUpdatePreview)
                        {
                            UpdatePreview(hexCell, buildable);
                        }
                    }

                    // The panel shows the current points plus the preview's gain, or plus 0 when
                    // the cell isn't buildable.
                    BuildingPreview.Buildable = buildable;
                    onShowPreview?.Invoke(BuildingPreview, currentBuildingData?.building, hexCell);
                    gameMenu.SetPreviewPoints(localPlayer.GetCurrentPoints(), buildable ? currentPreviewPoints : 0);
                }
            }
            else if (!previewIsHidden)
            {
                // Hide path: clears the label and highlight on the given cell and every range
                // cell, zeroes the preview points and notifies onHidePreview. previewIsHidden then
                // keeps this from repeating.
                hexCell.pointsLabel?.HidePooledObject();
                
                hexCell.Highlight(
                    false, Configurations._configs.buildingPreviewSettings.colorPreviewNotBuildable, true);

                if (previewRangeCoordinates != null)
                {
                    foreach (var preview in previewRangeCoordinates)
                    {
                        var cell = hexGrid.GetCell(preview);
                        if (cell != null)
                        {
                            cell.Highlight(false, new Color(1f, 1f, 1f, 0.0f), true);
                            cell.pointsLabel?.HidePooledObject();
                            cell.PreviewBiome = HexCellBiome.None;
                        }
                    }
                }
      
                BuildingPreview.Buildable = false;
                previewIsHidden = true;
                currentPreviewPoints = 0;
                onHidePreview?.Invoke(BuildingPreview, currentBuildingData.Value.building, hexCell);
                gameMenu.SetPreviewPoints(localPlayer.GetCurrentPoints(), currentPreviewPoints);
            }
        }
        
        /// <summary>
        /// Asks the preview to score the hovered cell for whichever selection is set and stores the
        /// result in currentPreviewPoints. The call also hands back the new set of range cells,
        /// which replaces previewRangeCoordinates.
        /// </summary>
        public void UpdatePreview(HexCell hexCell, bool buildable)
        {
            if (currentPreview != null)
            {
                if (currentBuildingData != null)
                {
                    currentPreviewPoints = currentPreview.UpdateBuildingPreview(hexCell, buildable, currentBuildingData.Value.building,
                        previewRangeCoordinates, Configurations._configs.buildingPreviewSettings, hexGrid, out previewRangeCoordinates);
                }
                else if (currentExtraCard != null)
                {
                    currentPreviewPoints = currentPreview.UpdateExtraPreview(hexCell, buildable, currentExtraCard,
                        previewRangeCoordinates, Configurations._configs.buildingPreviewSettings, hexGrid, out previewRangeCoordinates);
                }
                else if (currentMarker != null)
                {
                    currentPreviewPoints = currentPreview.UpdateMarkerOrPingPreview(hexCell, buildable, 
                        previewRangeCoordinates, Configurations._configs.buildingPreviewSettings, hexGrid, out previewRangeCoordinates);
                }
                else if (currentPing != null)
                {
                    currentPreviewPoints = currentPreview.UpdateMarkerOrPingPreview(hexCell, buildable, 
                        previewRangeCoordinates, Configurations._configs.buildingPreviewSettings, hexGrid, out previewRangeCoordinates);
                }
            }
        }

        /// <summary>
        /// Tells the preview's placeable which cell it now sits on.
        /// </summary>
        public void UpdatePreviewOnSnap(HexCell hexCell, bool buildable)
        {
            if (currentPreview.placeable != null)
            {
                currentPreview.placeable.hexCell = hexCell;
            }
        }
        
        /// <summary>
        /// Hides the preview and removes every range highlight, label and preview biome. With
        /// nullcheck true it does nothing when there is no preview; without it, the cleanup also
        /// runs with no preview object. Either way it runs only once per hide.
        /// </summary>
        public void HidePreview(bool nullcheck = false)
        {
            if (!nullcheck || currentPreview != null)
            {
                if (!previewIsHidden)
                {
                    previewIsHidden = true;
                    
                    if (currentPreview != null)
                    {
                        currentPreview.SetActive(false);
                        UpdatePreviewPlaceables(false);
                    }
                    
                    if (previewRangeCoordinates != null && previewRangeCoordinates.Count > 0)
                    {
                        foreach (var preview in previewRangeCoordinates)
                        {
                            var cell = hexGrid.GetCell(preview);
                            
                            if (cell != null)
                            {
                                cell.Highlight(false, new Color(1f, 1f, 1f, 0.0f), true);
                                cell.pointsLabel?.HidePooledObject();
                                cell.PreviewBiome = HexCellBiome.None;

                                // onHidePreview is raised per range cell, but only for building
                                // selections.
                                if (currentBuildingData != null)
                                {
                                    onHidePreview?.Invoke(BuildingPreview, currentBuildingData.Value.building, cell);
                                }
                            }
                        }
                        previewRangeCoordinates.Clear();
                    }
                    
                    // Forces the next ShowPreview to re-score even on the same cell.
                    previousHexCellNumber = -1;
                    currentPreviewPoints = 0;
                    gameMenu.SetPreviewPoints(localPlayer.GetCurrentPoints(), currentPreviewPoints);
                }
            }
        }

        /// <summary>
        /// Deselects using the cell the preview is currently on.
        /// </summary>
        public void DeselectCurrentPreview()
        {
            if (currentPreview != null)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }

        /// <summary>
        /// Deselects only if the current selection is this building type. Used when its last card
        /// is recycled.
        /// </summary>
        public void DeselectCurrentPreviewIfThis(BuildingType building)
        {
            if (currentPreview != null && currentBuildingData != null && currentBuildingData.Value.buildingType == building)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }
        
        public void DeselectCurrentPreviewIfThis(ExtraCardType extra)
        {
            if (currentPreview != null && currentExtraCard != null && currentExtraCard.CardType == extra)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }
        
        /// <summary>
        /// Ends the current selection. It clears the card and marker buttons, returns the preview
        /// to the pool, resets rotation, updates the preview biome of the hovered cell, hides
        /// everything and finally clears all four selection fields before raising
        /// onDeselectPreview.
        /// </summary>
        public void DeselectPreview(HexCell hexCell)
        {
            gameMenu.DeselectCurrentCardButton();
            MapMarkerPanelVertical.Instance.DeselectAllMarkerButtons();
            
            if (currentPreview != null)
            {
                currentPreview.ResetPreview();
                ObjectPool.Despawn(currentPreview.Prefab, currentPreview.gameObject);
            }

            currentRotation = Rotation.Unrotated;
            // For a building selection, the cell's onPreview callback fires and its preview biome
            // is reset to None.
            if (hexCell != null && currentBuildingData != null)
            {
                hexCell.onPreview?.Invoke(hexCell, true);
                hexCell.PreviewBiome = HexCellBiome.None;

                // A keep with a footprint instead sets the keep's changed biome as the preview
                // biome on the center and every non-null neighbour.
                if (currentBuildingData.Value.buildingType == BuildingType.Keep &&
                    Configurations._configs.buildings.KeepBuildingRange > 0)
                {
                    hexCell.PreviewBiome = currentBuildingData.Value.building.ChangedMapBiome;

                    foreach (var neighbor in hexCell.neighbors)
                    {
                        if (neighbor != null)
                        {
                            neighbor.onPreview?.Invoke(neighbor, true);
                            neighbor.PreviewBiome = currentBuildingData.Value.building.ChangedMapBiome;
                        }
                    }
                }
            }

            // Must run before currentBuildingData is cleared below, because HidePreview uses it to
            // raise onHidePreview for each range cell.
            HidePreview();
            gameMenu.TryHideInfo();
            currentPreviewPoints = 0;
            currentPreview = null;
            currentBuildingData = null;
            currentExtraCard = null;
            currentMarker = null;
            currentPing = null;
            
            onDeselectPreview?.Invoke();
        }

        /// <summary>
        /// Switches the preview's collidables on or off to match visibility.
        /// </summary>
        private void UpdatePreviewPlaceables(bool buildable)
        {
            currentPreview.UpdateCollidables(buildable);
        }
        
        /// <summary>
        /// Rotates a building preview by the building's rotation step in the given direction. The
        /// preview turns by the degree difference between old and new rotation. Example: from 300°
        /// to 0° it turns by -300, the same final orientation as +60. Other selections don't
        /// rotate.
        /// </summary>
        public void RotatePreview(int direction)
        {
            if (currentBuildingData != null)
            {
                var newRotation = GameHelper.GetRotatedRotation(currentRotation, direction, currentBuildingData.Value.building.RotationStep);
                var currentDegree = GameHelper.GetDegreeFromRotation(currentRotation);
                var newDegree = GameHelper.GetDegreeFromRotation(newRotation);
                var rotation = (int)(newDegree - currentDegree);
                
                currentRotation = newRotation;
                currentPreview.Rotate(rotation);
            }
        }

        public void SetPreviewRangeCoordinates(List<HexCoordinates> coordinates)
        {
            previewRangeCoordinates = coordinates;
        }

        /// <summary>
        /// Swaps the building preview to the next unlocked prefab variant, wrapping around and
        /// skipping locked ones. Example: 4 variants with variant 2 showing, it tries 3, then 0,
        /// then 1. If none qualifies, nothing changes. currentRotation is kept for the new preview.
        /// </summary>
        public void CycleVariantInPreview()
        {
            if (currentPreview != null && currentBuildingData != null)
            {
                // Outside Sandbox the keep's variant follows its upgrade step, so it can't be
                // cycled.
                if (currentBuildingData.Value.buildingType == BuildingType.Keep && 
                    GameData.loadedData.GetCurrentGameMode() != GameMode.Sandbox)
                {
                    return;
                }
                
                var prefabCount = currentBuildingData.Value.building.WeightedPrefabs.Count;
                for (int i = 1; i < prefabCount; i++)
                {
                    var index = (currentBuildingData.Value.prefabIndex + i) % prefabCount;
                    if (currentBuildingData.Value.building.WeightedPrefabs[index].IsNotMetaUnlockableOrMetaUnlocked())
                    {
                        currentPreview.ResetPreview();
                        ObjectPool.Despawn(currentPreview.Prefab, currentPreview.gameObject);
                        // The old preview is despawned before the selection is replaced, because
                        // CreatePreview overwrites currentPreview.
                        currentBuildingData = new BuildingData(currentBuildingData.Value.building, index);
                        CreatePreview(currentBuildingData.Value.building.WeightedPrefabs[index].prefab);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Lets outside preview code supply the points a build would award.
        /// </summary>
        public void SetCurrentPreviewPoints(int points)
        {
            currentPreviewPoints = points;
        }
        #endregion
        
        #region NEW SELECTION LOGIC

        /// <summary>
        /// Re-runs the deck selection check with the player's current points.
        /// </summary>
        public void CheckDeckSelectionsChange()
        {
            OnDeckSelectionsChange(localPlayer.GetCurrentPoints());
        }

        /// <summary>
        /// Callback from the points panel. It updates the number of remaining deck selections and
        /// offers a new selection once the points reach the current deck threshold.
        /// </summary>
        void OnDeckSelectionsChange(int points)
        {
            var numberOfLeftDeckSelections = localPlayer.GetNumberOfLeftDeckSelections(points);
            gameMenu.SetLeftDeckSelections(numberOfLeftDeckSelections);
            var newChoice = points >= localPlayer.GetCurrentDeckThreshhold();
            AllowNewDeckSelection(newChoice, points);
        }
        
        /// <summary>
        /// Only Free, VS and Coop have deck offers. The offer is allowed once points reach the
        /// current threshold.
        /// </summary>
        private void CheckAllowNewDeckSelection(int points)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                var newChoice = points >= localPlayer.GetCurrentDeckThreshhold();
                AllowNewDeckSelection(newChoice, points);
            }
        }

        /// <summary>
        /// Builds or keeps the offer of selectable decks and extras. At level 0 it can auto-pick
        /// the start deck instead. Otherwise it keeps the current offer, unless it is empty or
        /// rollNewRandomDecks is set, and then rolls a new one. When not allowed, it clears the
        /// selection count and forces a reroll for next time.
        /// </summary>
        private void AllowNewDeckSelection(bool allow, int points)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                if (allow)
                {
                    bool checkCurrentDecks = true;
                    // With startWithLevel0Decks, a player at level 0 or below gets the configured
                    // start deck without a choice. In Coop only the server does this.
                    if (localPlayer.GetCurrentLevel() <= 0 && GameSettings.gameSettings.startWithLevel0Decks)
                    {
                        var startDeck = Configurations._configs.decks.StartDeck;
                        if (GameData.loadedData.GetCurrentGameMode() != GameMode.MultiplayerCoop ||
                            localPlayer.isServer)
                        {
                            if (startDeck != DeckType.None)
                            {
                                checkCurrentDecks = false;
                            
                                Debug.LogFormat("GAME - Auto start with Deck {0}", startDeck);
                                OnDeckSelected(startDeck, false);
                                localPlayer.AddUnlockedDeck(startDeck);
                            }
                        }
                    }

                    // checkCurrentDecks is false only when the start deck was just applied, which
                    // skips building an offer for this call.
                    if (checkCurrentDecks)
                    {
                        List<DeckType> currentSelectableDecks = localPlayer.GetCurrentSelectableDeckTypes();
                        List<DeckType> guaranteedDecks = localPlayer.GetGuaranteedAndChosableDecks();
                        List<BuildingType> newlyUnlockedBuildings = localPlayer.GetNewlyUnlockedAndChosableBuildings();
                        List<DeckType> newlyUnlockedDecks = localPlayer.GetNewlyUnlockedDecks();

                        // An existing offer is kept, but it is flagged for a reroll if any newly
                        // unlocked building's main deck, or any newly unlocked deck, is missing
                        // from it. The reroll happens on the next call.
                        if (!rollNewRandomDecks && currentSelectableDecks.Count > 0)
                        {
                            if (!rollNewRandomDecks && newlyUnlockedBuildings.Count > 0)
                            {
                                foreach (var unlockedBuilding in newlyUnlockedBuildings)
                                {
                                    DeckType mainDeckType =
                                        Configurations._configs.buildings
                                            .GetBuildingByType(unlockedBuilding)
                                            .MainBuildingInDeck;
                                    rollNewRandomDecks |= !currentSelectableDecks.Contains(mainDeckType);
                                }
                            }

                            if (!rollNewRandomDecks && newlyUnlockedDecks.Count > 0)
                            {
                                foreach (var newDeck in newlyUnlockedDecks)
                                {
                                    rollNewRandomDecks |= !currentSelectableDecks.Contains(newDeck);
                                }
                            }
                        }
                        else
                        {
                            // Default offer is one deck and no extras. With
                            // DetermineDeckSelectionCountByKeepUpgrade, the current keep step sets
                            // both counts.
                            int numberOfDeckSelectableCards = 1;
                            int numberOfExtraSelectableCard = 0;
                            var baseUnlockedExtraCardSlots = MetaProgression.GetData.ExtraCardsData.GetUnlockedExtraCardSlots();
                            if (Configurations._configs.decks.DetermineDeckSelectionCountByKeepUpgrade)
                            {
                                KeepUpgradeStep currentUpgradeStep = currentMapInfo.GetKeepUpgradeStepByKeepLevel(localPlayer.GetCurrentKeepLevel());
                                numberOfDeckSelectableCards = currentUpgradeStep.selectableDecks;
                                numberOfExtraSelectableCard = currentUpgradeStep.selectableExtras;
                                // Adds the meta-unlocked extra slots: only when the step already
                                // grants at least one extra if
                                // addUnlockedExtraSlotsOnlyIfMinOneAvailable is on, otherwise in
                                // every case. Example: step gives 0 extras, 2 slots unlocked,
                                // setting on gives 0, setting off gives 2.
                                if (GameSettings.gameSettings.addUnlockedExtraSlotsOnlyIfMinOneAvailable &&
                                    numberOfExtraSelectableCard > 0)
                                {
                                    numberOfExtraSelectableCard += baseUnlockedExtraCardSlots;
                                }
                                else if (!GameSettings.gameSettings.addUnlockedExtraSlotsOnlyIfMinOneAvailable)
                                {
                                    numberOfExtraSelectableCard += baseUnlockedExtraCardSlots;
                                }
                            }

                            // A step that grants no deck slots falls back to the configured
                            // DeckSelectionCount.
                            if (numberOfDeckSelectableCards <= 0)
                            {
                                numberOfDeckSelectableCards = Configurations._configs.decks.DeckSelectionCount;
                            }
                            
                            List<DeckType> newRandomDecks = new List<DeckType>();
                            // With guaranteeNewUnlocksOnlyOnce the roll is seeded with the
                            // guaranteed decks only. Otherwise the newly unlocked decks and
                            // buildings seed it.
                            if (GameSettings.gameSettings.guaranteeNewUnlocksOnlyOnce)
                            {
                                newRandomDecks = localPlayer.GetRandomSelectableDecks(guaranteedDecks,
                                    null,
                                    numberOfDeckSelectableCards);
                            }
                            else
                            {
                                newRandomDecks = localPlayer.GetRandomSelectableDecks(newlyUnlockedDecks, 
                                    newlyUnlockedBuildings,
                                    numberOfDeckSelectableCards);
                            }

                            localPlayer.GetRandomSelectableExtraCardsByBudget(numberOfExtraSelectableCard);
                            // An empty roll leaves rollNewRandomDecks true, so the next call tries
                            // again.
                            rollNewRandomDecks = newRandomDecks.Count <= 0;
                        }
                    }
                 }
                else
                {
                    // Not enough points: the panel shows zero selections and closes, and the next
                    // allowed call rolls fresh.
                    gameMenu.SetLeftDeckSelections(0);
                    gameMenu.HideNewDeckSelection();
                    rollNewRandomDecks = true;
                }
            }
        }

        #endregion
        
        #region SELECTION LOGIC
        /// <summary>
        /// Opens or closes the deck selection panel. In multiplayer it won't open once the turn may
        /// end, which already implies a choice was made this turn.
        /// </summary>
        public void ToggleDeckSelection()
        {
            if (deckSelectionTriggered)
            {
                gameMenu.HideNewDeckSelection();
            }
            else
            {
                if (GameData.loadedData.IsCurrentGameModeMultiplayer() && CouldEndCurrentTurn())
                {
                    return;
                }
                
                // Refreshes the offer before reading the lists shown in the panel.
                CheckAllowNewDeckSelection(localPlayer.GetCurrentPoints());

                List<DeckType> newlyUnlockedDecks = localPlayer.GetNewlyUnlockedDecks();
                List<DeckType> newlyUnlockedBuildingDecks = localPlayer.GetNewlyUnlockedBuildingDecks();
                List<DeckType> currentSelectableDecks = localPlayer.GetCurrentSelectableDeckTypes();
                List<CardStack> currentSelectableExtraCardStacks = localPlayer.GetCurrentSelectableExtraCardStacks();
                gameMenu.ShowDeckSelection(currentSelectableDecks, newlyUnlockedDecks, newlyUnlockedBuildingDecks,
                      currentNewlyUnlockedDecks, currentNewlyUnlockedBuildingDecks, currentSelectableExtraCardStacks);

                // Removes from the "newly unlocked" lists every deck shown now, so each is
                // highlighted only on its first appearance.
                currentNewlyUnlockedDecks = currentNewlyUnlockedDecks.Except(currentSelectableDecks).ToList();
                currentNewlyUnlockedBuildingDecks = currentNewlyUnlockedBuildingDecks.Except(currentSelectableDecks).ToList();
            }

            // Toggled after the panel is opened or closed. The early return above leaves it
            // unchanged.
            deckSelectionTriggered = !deckSelectionTriggered;
            isNewDeckSelection = false;
        }

        /// <summary>
        /// Applies a picked deck: closes the selection, adds its buildings, raises the level by one
        /// and records stats. If points are positive and the minimum deck points are reached, it
        /// rolls the next offer; otherwise no selections remain. Then it runs the game-over check
        /// and records the action.
        /// </summary>
        public void OnDeckSelected(DeckType type, bool checkGameOver = true)
        {
            OnMadeSelection();
            AddDeck(type);
            AddToCurrentLevel();
            localPlayer.AddGameStats(type);
            
            // Forcing rollNewRandomDecks makes AllowNewDeckSelection draw a fresh offer for the
            // next selection instead of reusing the one just picked from.
            if (localPlayer.GetCurrentPoints() > 0 && localPlayer.HasReachedMinDeckPoints())
            {
                rollNewRandomDecks = true;
                AllowNewDeckSelection(true, localPlayer.GetCurrentPoints());
                gameMenu.SetLeftDeckSelections(localPlayer.GetNumberOfLeftDeckSelections());
            }
            else
            {
                gameMenu.SetLeftDeckSelections(0);
            }

            // Multiplayer also refreshes the end-turn button. Single player only runs the forced
            // game-over check.
            if (checkGameOver)
            {
                if (GameData.loadedData.IsCurrentGameModeMultiplayer())
                {
                    CheckGameOverAndCoopState();
                }
                else
                {
                    CheckAndHandleGameOverState(true);
                }
            }
            
            lastPlayerAction = new PlayerAction(type);
        }

        /// <summary>
        /// Same flow as OnDeckSelected, for an extra card stack picked from the offer. It records
        /// no deck stats.
        /// </summary>
        public void OnExtraCardStackSelected(CardStack cardStack, bool checkGameOver = true)
        {
            OnMadeSelection();
            
            AddExtraCardStack(cardStack);
            AddToCurrentLevel();
            
            if (localPlayer.GetCurrentPoints() > 0 && localPlayer.HasReachedMinDeckPoints())
            {
                rollNewRandomDecks = true;
                AllowNewDeckSelection(true, localPlayer.GetCurrentPoints());
                gameMenu.SetLeftDeckSelections(localPlayer.GetNumberOfLeftDeckSelections());
            }
            else
            {
                gameMenu.SetLeftDeckSelections(0);
            }


            if (checkGameOver)
            {
                if (GameData.loadedData.IsCurrentGameModeMultiplayer())
                {
                    CheckGameOverAndCoopState();
                }
                else
                {
                    CheckAndHandleGameOverState(true);
                }
            }
            
            lastPlayerAction = new PlayerAction(cardStack.cardType);
        }

        /// <summary>
        /// Shared reset after a pick: closes the panel, tooltip and info, and clears the player's
        /// guaranteed decks and current deck and extra offers so the next offer is built from
        /// scratch.
        /// </summary>
        private void OnMadeSelection()
        {
            deckSelectionTriggered = false;
            gameMenu.SetSelectionDecksToNotInteractable();
            gameMenu.HideNewDeckSelection();
            TooltipPanel.Instance.HideTooltip();
            gameMenu.TryHideInfo();
            
            localPlayer.ResetGetGuaranteedDecks();
            localPlayer.ResetCurrentSelectableDecks();
            localPlayer.ResetCurrentSelectableExtras();

            isNewDeckSelection = true;
        }
        
        /// <summary>
        /// Shows or hides the keep upgrade button. With exactly one relevant keep, the button
        /// appears when a next step at a higher player level exists and the points reach that
        /// level's deck threshold (or the keep and step are both at level 0). Zero or several keeps
        /// reset the button. Mirror's Client attribute limits it to client contexts.
        /// </summary>
        [Client]
        public void CheckNewDeckChoice(int points, bool triggerNotification = true)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                List<BuiltBuilding> keeps = new List<BuiltBuilding>();
                // Coop counts every keep on the map; the other modes count only the local player's
                // own keeps.
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    keeps = localPlayer.GetBuiltBuildings().GetAllByType(BuildingType.Keep);
                }
                else
                {
                    keeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.GetPlayerId(), BuildingType.Keep);
                }
                
                if (keeps.Count == 1)
                {
                    bool showUpgradeButton = false;
            
                    var keep = keeps[0];
                    var keepCell = hexGrid.GetCell(keep.coordinates);
                    var buildingButton = gameMenu.inWorldUiPoolingSystem.GetPooledBuildingButton(keepCell);
                    
                    KeepUpgradeStep upgrade = localPlayer.GetCurrentKeepUpgradeStep();
                    KeepUpgradeStep? nextKeepUpgrade = localPlayer.GetNextKeepUpgradeStep();
                    
                    if (nextKeepUpgrade != null && upgrade.playerLevel < nextKeepUpgrade.Value.playerLevel)
                    {
                        // Example: next step at player level 3 with a threshold of 500 for level
                        // 3; 520 points shows the button, 480 doesn't.
                        if ((localPlayer.GetCurrentKeepLevel() == 0 && upgrade.playerLevel == 0) ||
                            GameHelper.GetDeckThreshholdForLevel(nextKeepUpgrade.Value.playerLevel) <= points)
                        {
                            showUpgradeButton = true;
                            if (triggerNotification)
                            {
                                TriggerKeepUpgradeNotification(nextKeepUpgrade.Value);
                            }
                            buildingButton.SetContent(Configurations._configs.buildings.UpgradeLoca, Configurations._configs.buildings.UpgradeIcon);
                            gameMenu.SetKeepProgress(1);
                        }
                    }
            
                    // While the button is shown, a pending deck choice is reopened.
                    if (showUpgradeButton)
                    {
                        if (localPlayer.HasDeckChoice())
                        {
                            TriggerNewDeckChoice();
                        }
                    }
                    else
                    {
                        buildingButton.HidePooledObject();
                    }
                    gameMenu.SetKeepUpgradeButtonActive(showUpgradeButton);
                    gameMenu.SetKeepLevelButton(upgrade.keepLevel);
                }
                else
                {
                    gameMenu.SetKeepUpgradeButtonActive(false);
                    gameMenu.SetKeepProgress(0);
                    gameMenu.SetKeepLevelButton(0);
                }
            }
        }

        /// <summary>
        /// Opens the deck choice with the decks unlockable at the next keep level, if the player
        /// may choose a new deck.
        /// </summary>
        public void TriggerNewDeckChoice()
        {
            List<DeckType> openableDecksNextLevel = new List<DeckType>();
            if (localPlayer.CanChooseNewDeck())
            {
                openableDecksNextLevel = localPlayer.GetUnlockableDeckTypesByKeepLevel(currentMapInfo, 
                    localPlayer.GetNextKeepUpgradeStep().keepLevel, true);
                OpenDeckChoicePanel(openableDecksNextLevel);
            }
        }

        /// <summary>
        /// Marks a pending deck choice, drops any preview and disables the deck button. A non-empty
        /// list shows the choice panel with cards locked. An empty list hides it and forces a
        /// reroll. Records DeckChoiceOpened, which leaves undo disabled.
        /// </summary>
        private void OpenDeckChoicePanel(List<DeckType> unlockableDecks)
        {
            DeselectCurrentPreview();
            localPlayer.SetHasDeckChoice(true);
            gameMenu.SetDeckSelectionButtonActive(false);
            
            if (unlockableDecks != null && unlockableDecks.Count > 0)
            {
                gameMenu.HideNewDeckSelection();
                gameMenu.SetCardsInteractable(false);
                gameMenu.ShowDeckChoice(unlockableDecks);
            }
            else
            {
                gameMenu.HideDeckChoice();
                rollNewRandomDecks = true;
            }
            
            lastPlayerAction = new PlayerAction(PlayerAction.PlayerActionType.DeckChoiceOpened);
        }

        /// <summary>
        /// Applies a chosen deck. It is unlocked, marked newly unlocked and guaranteed, and the
        /// buildings it unlocks at its current level are flagged. Then the keep is upgraded, the
        /// offer re-evaluated, the notification shown, the menu refreshed and the choice panel
        /// closed.
        /// </summary>
        public void OnDeckChosen(DeckType chosenDeck)
        {
            localPlayer.AddUnlockedDeck(chosenDeck);
            localPlayer.AddNewlyUnlockedDeck(chosenDeck);
            localPlayer.AddGuaranteedDeck(chosenDeck);
            lastPlayerAction = new PlayerAction(PlayerAction.PlayerActionType.DeckChosen);
            localPlayer.SetHasDeckChoice(false);

            // onDeckUnlocked fires only the first time a deck enters the newly unlocked list.
            if (!currentNewlyUnlockedDecks.Contains(chosenDeck))
            {
                currentNewlyUnlockedDecks.Add(chosenDeck);
                onDeckUnlocked?.Invoke(chosenDeck);
            }

            DeckLevel deckLevel = localPlayer.GetCurrentDeckDeckLevel(chosenDeck);
            List<BuildingType> unlockedBuildings = localPlayer.GetUnlockedBuildingsInDeck(chosenDeck, deckLevel.level);
            
            localPlayer.AddNewlyUnlockedBuildings(unlockedBuildings);
            
            // Choosing a deck is what triggers the keep upgrade, so the upgrade follows the
            // choice.
            UpgradeKeep();
            CheckAllowNewDeckSelection(localPlayer.GetCurrentPoints());
            
            TriggerDeckUnlockNotification(chosenDeck);

            // The deck button is enabled only with selections left and at least one unlocked deck.
            var hasAvailableSelections = localPlayer.GetNumberOfLeftDeckSelections(localPlayer.GetCurrentPoints()) > 0;
            gameMenu.SetDeckSelectionButtonActive(hasAvailableSelections && localPlayer.GetUnlockedDecks().Count > 0);
            gameMenu.UpdateKeepPoints(localPlayer.GetCurrentPoints());
            gameMenu.UpdateDeckProgress(deckLevel);
            
            gameMenu.SetChoiceDecksToNotInteractable();
            gameMenu.SetCardsInteractable();
            gameMenu.HideDeckChoice();
            CheckGameOverAndCoopState();
        }

        private void TriggerDeckUnlockNotification(DeckType newlyUnlockedDeck)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                if (localPlayer.GetGameOverState() == GameOverState.running ||
                    localPlayer.GetGameOverState() == GameOverState.SPWon)
                {
                    if (newlyUnlockedDeck != DeckType.None)
                    {
                        Debug.LogFormat("NEW DECK UNLOCKED: {0}", newlyUnlockedDeck);
                        gameMenu.TriggerDeckUnlockNotification(newlyUnlockedDeck);
                    }
                }
            }
        }

        /// <summary>
        /// Adds deck level for a built building (or removes it on undo with negative points) and
        /// updates which buildings count as newly unlocked. Gains flag the unlocked buildings,
        /// guarantee their decks and force a fresh offer. Losses unflag buildings the gain had
        /// unlocked.
        /// </summary>
        public void CheckNewlyUnlockedBuildings(Building building, int deckIncreasePoints)
        {
            // A null result means the building's deck has no level to change, and nothing else
            // happens.
            DeckLevel deckLevel = localPlayer.IncreaseDeckLevel(building, deckIncreasePoints);
            if (deckLevel != null)
            {
                int currentDeckLevel = deckLevel.level;
                // Reconstructs the level before the change. Example: level 120 after +20 gives
                // 100, so buildings unlocked between 100 and 120 are reported.
                int previousDeckLevel = currentDeckLevel - deckIncreasePoints;
                gameMenu.UpdateDeckProgress(deckLevel);
                List<BuildingType> unlockedBuildings =
                    localPlayer.GetNowNewlyUnlockedBuildingsInDeck(building.MainBuildingInDeck,
                        previousDeckLevel, currentDeckLevel);

                if (deckIncreasePoints > 0)
                {
                    localPlayer.AddNewlyUnlockedBuildings(unlockedBuildings);
                    TriggerBuildingUnlockNotifications(unlockedBuildings);
                    
                    // Each unlocked building's main deck is marked for highlighting and guaranteed
                    // in the next offer.
                    foreach (var unlockedBuilding in unlockedBuildings)
                    {
                        DeckType unlockedBuildingDeckType = Configurations._configs.buildings.GetBuildingByType(unlockedBuilding).MainBuildingInDeck;
                        currentNewlyUnlockedBuildingDecks.Add(unlockedBuildingDeckType);
                        localPlayer.AddGuaranteedDeck(unlockedBuildingDeckType);
                        onBuildingUnlocked?.Invoke(unlockedBuilding);
                    }
                    
                    // New unlocks invalidate the current offer, so the panel closes and the next
                    // offer is rolled.
                    if (unlockedBuildings.Count > 0)
                    {
                        gameMenu.HideNewDeckSelection();
                        rollNewRandomDecks = true;
                    }
                }
                else if (deckIncreasePoints < 0)
                {
                    // For a negative change, the range is queried in both directions. Any building
                    // that the reversed query reports but the forward one doesn't loses its newly
                    // unlocked flag, and the building's deck loses its guarantee.
                    List<BuildingType> reverseActiveBuildings =
                        localPlayer.GetNowNewlyUnlockedBuildingsInDeck(building.MainBuildingInDeck,
                            currentDeckLevel, previousDeckLevel);
                    bool hasRollCondition = false;
                    foreach (var buildingType in reverseActiveBuildings)
                    {
                        if (!unlockedBuildings.Contains(buildingType))
                        {
                            localPlayer.RemoveNewlyUnlockedBuilding(buildingType);
                            localPlayer.RemoveGuaranteedDeck(building.MainBuildingInDeck);
                            hasRollCondition = true;
                        }
                    }

                    if (hasRollCondition)
                    {
                        gameMenu.HideNewDeckSelection();
                        rollNewRandomDecks = true;
                    }
                }
            }
        }

        /// <summary>
        /// Notifies about newly unlocked buildings while the game runs or is won in single player.
        /// Deck and level are taken from the first building in the list.
        /// </summary>
        private void TriggerBuildingUnlockNotifications(List<BuildingType> newlyUnlockedBuildings)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                if (localPlayer.GetGameOverState() == GameOverState.running ||
                    localPlayer.GetGameOverState() == GameOverState.SPWon)
                {
                    if (newlyUnlockedBuildings.Count > 0)
                    {
                        DeckType deckType = Configurations._configs.buildings
                            .GetBuildingByType(newlyUnlockedBuildings[0]).MainBuildingInDeck;
                        int deckLevel = localPlayer.GetCurrentDeckLevel(deckType);

                        foreach (var building in newlyUnlockedBuildings)
                        {
                            Debug.LogFormat("NEW BUILDING UNLOCKED: {0}", building);
                        }
                        
                        gameMenu.TriggerBuildingUnlockNotification(deckType, deckLevel, newlyUnlockedBuildings);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the keep upgrade notification at most once per player level. It is skipped when
        /// the keep is already at that level or the menu has already notified for it.
        /// </summary>
        public void TriggerKeepUpgradeNotification(KeepUpgradeStep keepUpgradeStep)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                if (localPlayer.GetGameOverState() == GameOverState.running ||
                    localPlayer.GetGameOverState() == GameOverState.SPWon)
                {
                    if (localPlayer.GetCurrentKeepLevel() != keepUpgradeStep.keepLevel &&
                        gameMenu.GetUpgradeKeepNotificationLevel() < keepUpgradeStep.playerLevel)
                    {
                        Debug.LogFormat("KEEP CAN BE UPGRADED TO LEVEL: {0}", keepUpgradeStep.keepLevel);
                        gameMenu.TriggerKeepUpgradeNotification(keepUpgradeStep);
                    }
                }
            }
        }
        
        /// <summary>
        /// Draws this deck's random buildings for the player and adds them to the menu with the
        /// previous and current deck thresholds. Sandbox has no decks.
        /// </summary>
        public void AddDeck(DeckType type)
        {
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Sandbox)
            {
                var deck = Configurations._configs.decks.GetDeckByType(type);
                if (deck != null)
                {
                    List<BuildingType> previouslyDisabledBuilding = new List<BuildingType>();
                    bool isDisabled = false;
                    List<BuildingStack> chosenBuildingTypes = localPlayer.GetRandomDeckBuildings(type, out isDisabled, out previouslyDisabledBuilding);
                    gameMenu.AddDeck(type, localPlayer.GetPreviousDeckThreshhold(), localPlayer.GetCurrentDeckThreshhold(), chosenBuildingTypes, isDisabled, previouslyDisabledBuilding);
                }
            }
        }

        /// <summary>
        /// Grants a picked extra stack. Town and Industry extras arrive as building cards of the
        /// extra's building type; the rest arrive as extra cards. Sandbox is skipped.
        /// </summary>
        public void AddExtraCardStack(CardStack cardStack)
        {
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Sandbox)
            {
                ExtraCard extra = Configurations._configs.extraCards.GetExtraByType(cardStack.cardType);
                if (extra != null)
                {
                    if (extra.ExtraCategory == ExtraCardCategory.Town || extra.ExtraCategory == ExtraCardCategory.Industry)
                    {
                        gameMenu.AddBuilding(new BuildingStack(extra.BuildingType, cardStack.count));
                        
                    }
                    else
                    {
                        gameMenu.AddExtraCards(new List<CardStack>{cardStack});   
                    }

                    localPlayer.OnExtraStackSelected(cardStack);
                }
            }
        }

        /// <summary>
        /// Wraps one building stack. Undo passes negative counts to take cards back.
        /// </summary>
        public void AddBuilding(BuildingType buildingType, int count = 1, bool byCheat = false)
        {
            BuildingStack buildingStack = new BuildingStack(buildingType, count);
            AddDeckBuildings(new List<BuildingStack>{buildingStack}, byCheat);
        }

        /// <summary>
        /// Sandbox only accepts additions made with byCheat, and only for types the player doesn't
        /// hold yet. Merge rewards and undo calls therefore change nothing there. Other modes pass
        /// any non-empty list to both the player and the menu.
        /// </summary>
        public void AddDeckBuildings(List<BuildingStack> buildingStacks, bool byCheat = false)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                if (byCheat)
                {
                    for (int i = 0; i < buildingStacks.Count; i++)
                    {
                        if (!localPlayer.HasCurrentSelectableBuilding(buildingStacks[i].buildingType))
                        {
                            var buildingStack = new BuildingStack(buildingStacks[i].buildingType, true);
                            localPlayer.AddBuildings(buildingStack);
                            gameMenu.AddBuilding(buildingStack);
                        }
                    }
                }
            }
            else
            {
                if (buildingStacks.Count > 0)
                {
                    localPlayer.AddBuildings(buildingStacks);
                    gameMenu.AddBuildings(buildingStacks);       
                }
                else if (buildingStacks.Count < 0)
                {
                    localPlayer.AddBuildings(buildingStacks);
                    gameMenu.AddBuildings(buildingStacks);
                }
            }
        }
        
        public void AddExtra(ExtraCardType type, int count = 1, bool byCheat = false)
        {
            CardStack extraCardStack = new CardStack(type, count);
            AddExtraCards(new List<CardStack> {extraCardStack}, byCheat);
        }

        /// <summary>
        /// Extra-card counterpart of AddDeckBuildings, with the same Sandbox rule.
        /// </summary>
        private void AddExtraCards(List<CardStack> cardStacks, bool byCheat = false)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                if (byCheat)
                {
                    for (int i = 0; i < cardStacks.Count; i++)
                    {
                        if (!localPlayer.HasCurrentSelectableExtraCard(cardStacks[i].cardType))
                        {
                            var stack = new CardStack(cardStacks[i].cardType, true);
                            localPlayer.AddExtraCards(stack);
                            gameMenu.AddExtraCards(new List<CardStack>{stack});
                        }
                    }
                }
            }
            else
            {
                if (cardStacks.Count > 0)
                {
                    localPlayer.AddExtraCards(cardStacks);
                    gameMenu.AddExtraCards(cardStacks);   
                }
            }
        }

        /// <summary>
        /// Clicking the selected building again deselects it. Clicking a different one replaces the
        /// current preview.
        /// </summary>
        public void OnBuildingSelected(BuildingType type)
        {
            if (currentPreview != null)
            {
                if (currentBuildingData == null || currentBuildingData.Value.buildingType != type)
                {
                    DeselectPreview(currentPreview.hexCell);
                    SelectBuilding(type);
                }
                else
                {
                    DeselectPreview(currentPreview.hexCell);
                }
            }
            else
            {
                SelectBuilding(type);
            }
        }
        
        /// <summary>
        /// Selects a building only if the player holds a stack of it with a positive count. The
        /// prefab is chosen at random among unlocked variants, restricted for the keep to the
        /// variant of the current upgrade step, with a random rotation. Without such a stack any
        /// leftover preview is removed.
        /// </summary>
        private void SelectBuilding(BuildingType type)
        {
            currentExtraCard = null;
            currentMarker = null;
            currentPing = null;
            foreach (var buildingStack in localPlayer.GetCurrentSelectableBuildings())
            {
                if (buildingStack.buildingType == type && buildingStack.count > 0)
                {
                    BuildingVariant keepVariant = BuildingVariant.None;
                    // Challenge keeps take their step from GameManager, since currentMapInfo is
                    // null there.
                    if (type == BuildingType.Keep)
                    {
                        var currentKeepUpgradeStep = GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge ?
                            GameManager.GetChallengeKeepUpgradeStep() :
                            currentMapInfo.GetKeepUpgradeStepByKeepLevel(localPlayer.GetCurrentKeepLevel());
                        keepVariant = currentKeepUpgradeStep.keepVariant;
                    }
                    
                    var building = Configurations._configs.buildings.GetBuildingByType(type);
                    var randomInactivePrefabIndices = building.WeightedPrefabs.GetAllNotMetaUnlockableOrMetaUnlocked();
                    int prefabIndex = building.GetRandomPrefabIndex(randomInactivePrefabIndices, keepVariant);
                    
                    currentBuildingData = new BuildingData(building, prefabIndex);
                    // Random rotation is picked within the building's rotation step.
                    currentRotation = GameHelper.GetRandomRotation(building.RotationStep);
                    CreatePreview(building.WeightedPrefabs[prefabIndex].prefab);
                    
                    gameMenu.SelectBuildingCardButtonByType(type);
                    return;
                }
            }

            if (currentPreview != null)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }

        /// <summary>
        /// Same toggle behaviour as OnBuildingSelected, for extra cards.
        /// </summary>
        public void OnExtraCardSelected(ExtraCardType type)
        {
            if (currentPreview != null)
            {
                if (currentExtraCard == null || currentExtraCard.CardType != type)
                {
                    DeselectPreview(currentPreview.hexCell);
                    SelectExtraCard(type);
                }
                else
                {
                    DeselectPreview(currentPreview.hexCell);
                }
            }
            else
            {
                SelectExtraCard(type);
            }
        }
        
        /// <summary>
        /// Selects an extra if the player holds a stack of it with a positive count. Extras are
        /// never rotated.
        /// </summary>
        private void SelectExtraCard(ExtraCardType type)
        {
            currentBuildingData = null;
            currentMarker = null;
            currentPing = null;
            foreach (var cardStack in localPlayer.GetCurrentSelectableExtraCards())
            {
                if (cardStack.cardType == type && cardStack.count > 0)
                {
                    currentExtraCard = Configurations._configs.extraCards.GetExtraByType(type);
                    currentRotation = Rotation.Unrotated;
                    CreatePreview(currentExtraCard.PreviewPrefab);
                    
                    gameMenu.SelectExtraCardButtonByType(type);
                    return;
                }
            }

            if (currentPreview != null)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }
        
        /// <summary>
        /// Marker buttons act as toggles. With a marker selected, a different real marker type
        /// switches to it, while the same type or None deselects.
        /// </summary>
        public void OnMapMarkerSelected(MapMarkerType type)
        {
            // With no marker selected, the existing preview is removed before the new choice.
            if (currentMarker != null)
            {
                if (currentMarker.MarkerType != type && type != MapMarkerType.None)
                {
                    currentMarker = Configurations._configs.markers.GetMarkerByType(type);
                    
                    if (currentPreview != null)
                    {
                        DeselectPreview(currentPreview.hexCell);
                    }
                    SelectMapMarker(type);
                }
                else
                {
                    if (currentPreview != null)
                    {
                        DeselectPreview(currentPreview.hexCell);
                    }
                }
            }
            else
            {
                // A building, extra or ping preview is removed first; picking Ping again
                // deselects it.
                bool samePing = type == MapMarkerType.Ping && currentPing != null;
                if (currentPreview != null)
                {
                    DeselectPreview(currentPreview.hexCell);
                }
                if (!samePing)
                {
                    SelectMapMarker(type);
                }
            }
        }
        
        /// <summary>
        /// Ping and the other marker types use separate fields. MapMarkerType.None clears both and
        /// drops the preview.
        /// </summary>
        private void SelectMapMarker(MapMarkerType type)
        {
            currentBuildingData = null;
            currentExtraCard = null;
            
            if (type == MapMarkerType.Ping)
            {
                MapMarkerPanelVertical.Instance.SetMarkerButtonActive(type);
                MapPing mapPing = Configurations._configs.markers.MapPing;
                currentPing = mapPing;
                currentMarker = null;
                currentRotation = Rotation.Unrotated;
                CreatePreview(mapPing.PreviewPrefab);     
            }
            else if (type != MapMarkerType.None)
            {
                MapMarkerPanelVertical.Instance.SetMarkerButtonActive(type);
                MapMarker markerType = Configurations._configs.markers.GetMarkerByType(type);
                currentMarker = markerType;
                currentPing = null;
                currentRotation = Rotation.Unrotated;
                CreatePreview(markerType.Prefab);
            }
            else
            {
                currentMarker = null;
                currentPing = null;

                if (currentPreview != null)
                {
                    DeselectPreview(currentPreview.hexCell);
                }   
            }
        }
        #endregion

        #region BUILD STUFF
        /// <summary>
        /// Places the current selection on the clicked cell. Buildings and extras need the player's
        /// turn. A failed building check plays the denied sound. Extras are ignored while the
        /// Batcher is running. Markers and pings don't depend on the turn.
        /// </summary>
        public void TryBuild(HexCell hexCell)
        {
            if (hexCell != null)
            {
                if (localPlayer.HasTurn)
                {
                    if (currentBuildingData != null && currentBuildingData.Value.buildingType != BuildingType.None)
                    {
                        if (CheckBuildable(currentBuildingData.Value.building, hexCell))
                        {
                            Build(hexCell, currentBuildingData.Value);
                        }
                        else
                        {
                            var sfx = Configurations._configs.buildings.BuildSfxDenied;
                            var sfxVol = Configurations._configs.buildings.BuildSfxVolumeScale;
                            AudioSystem.Spawn3DSourceOneShot(currentPreview.position, sfx, sfxVol, AudioChannel.Overdrive);
                        }
                    }
                    else if (currentExtraCard != null && currentExtraCard.CardType != ExtraCardType.None &&
                             CheckBuildable(currentExtraCard, hexCell))
                    {
                        if (!Batcher.Instance.IsRunning)
                        {
                            BuildExtra(hexCell, currentExtraCard);
                        }
                    }
                }

                // The marker and ping branch runs only when no building or extra is selected.
                if (currentBuildingData == null || currentBuildingData.Value.buildingType == BuildingType.None)
                {
                    if (currentExtraCard == null || currentExtraCard.CardType == ExtraCardType.None)
                    {
                        if (currentMarker != null && currentMarker.MarkerType != MapMarkerType.None)
                        {
                            if (CheckBuildable(currentMarker, hexCell))
                            {
                                SetMapMarker(hexCell, currentMarker);
                            }
                            else
                            {
                                if (GameSettings.gameSettings.playPlaceMarkerSfx)
                                {
                                    var sfx = Configurations._configs.markers.PlaceSfxDenied;
                                    var sfxVol = Configurations._configs.markers.PlaceSfxVolumeScale;
                                    AudioSystem.Spawn3DSourceOneShot(currentPreview.position, sfx, sfxVol, AudioChannel.Overdrive);
                                }
                            }
                        }
                        else if (currentPing != null)
                        {
                            SetMapPing(hexCell, currentPing);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds on an empty cell, awarding the points the preview last computed. Keeps grant
        /// their step's bonus points and set the keep level. Other buildings add points, animate,
        /// level their deck and may merge. The action is recorded for undo, and the same building
        /// can be reselected afterwards.
        /// </summary>
        public void Build(HexCell hexCell, BuildingData buildingData)
        {
            if (!hexCell.HasBuilding && buildingData.buildingType != BuildingType.None && currentPreview != null)
            {
                // Range labels are prepared before placing, while the preview's range data is
                // still intact.
                PreparePointsRangeAnimation(hexCell, buildingData.building.Range);
                
                var buildingPoints = currentPreviewPoints;

                if (buildingData.buildingType == BuildingType.Keep)
                {
                    gameMenu.SetKeepFocusButton();
                }

                var degree = GameHelper.GetDegreeFromRotation(currentRotation);
                var buildingRotation = Quaternion.Euler(0, degree, 0);

                // Built with a null building id; the model and cell are set up by PlaceBuilding
                // below.
                BuiltBuilding newlyBuiltBuilding = new BuiltBuilding(
                    localPlayer.GetPlayerId(),
                    null,
                    buildingData.buildingType,
                    buildingData.prefabIndex,
                    currentRotation,
                    hexCell.Coordinates,
                    buildingPoints);
                
                List<BuiltBuilding> prevBuiltBuildings = new List<BuiltBuilding>();
                List<HexCellData> prevMergeCellDatas = new List<HexCellData>
                {
                    new HexCellData(hexCell.CellData)
                };

                if (buildingData.buildingType == BuildingType.Keep)
                {
                    for (int i = 0; i < hexCell.neighbors.Length; i++)
                    {
                        prevMergeCellDatas.Add(new HexCellData(hexCell.neighbors[i].CellData));
                    }
                }
                
                // PlaceBuilding's out list is a fresh snapshot, taken before the cell changes, of
                // the center and, for a keep with KeepBuildingRange 1, its non-null neighbours. It
                // replaces the list built just above.
                var placedBuilding = PlaceBuilding(newlyBuiltBuilding, out prevMergeCellDatas);
                // Sandbox doesn't consume a card. Other modes take one card from the menu before
                // storing the building.
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
                {
                    localPlayer.AddBuiltBuilding(newlyBuiltBuilding);
                }
                else
                {
                    gameMenu.ReduceBuildingCount(buildingData.buildingType, 1, false);
                    localPlayer.AddBuiltBuilding(newlyBuiltBuilding, true); 
                }
              
                // Deselecting here clears the selection fields; Build keeps its own copy of the
                // data in buildingData.
                DeselectPreview(hexCell);

                if (buildingData.buildingType == BuildingType.Keep)
                {
                    KeepUpgradeStep upgrade = GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge ?
                        GameManager.GetChallengeKeepUpgradeStep() :
                        currentMapInfo.GetKeepUpgradeStepByKeepLevel(localPlayer.GetCurrentKeepLevel());
                    
                    // A keep's bonus points animate on a label whose finish triggers
                    // CheckCurrentState.
                    if (upgrade.additionalPoints > 0)
                    {
                        currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabelAnimated(hexCell, PointsLabelBuildingType.SpecialBuilding).SetTotalSpecialPoints(upgrade.additionalPoints, ()=> {CheckCurrentState(); });
                        AddPoints(upgrade.additionalPoints);   
                    }

                    localPlayer.SetCurrentKeepLevel(upgrade.keepLevel);
                    gameMenu.SetKeepFocusButton();
                    CheckNewDeckChoice(localPlayer.GetCurrentPoints());
                }
                else
                {
                    // Non-keep buildings add the preview points; the animation shows the breakdown
                    // into biome, base and quality points.
                    AddPoints(buildingPoints);
                    var biomePoints = buildingData.building.GetInfluencePointsForMapBiome(hexCell.CurrentBiome);
                    var basePoints = buildingData.building.BasePoints;
                    var qualityPoints = buildingData.building.QualityPoints;
                    StartPointsAnimation(hexCell, buildingData.building.Range, buildingPoints, biomePoints, basePoints, qualityPoints);
                    StartReachAnimation(hexCell, buildingData.building.Range);

                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                        GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                        GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                    {
                        // Deck progress uses either the awarded points or the points for the
                        // building's value, depending on
                        // useBuildingPointsInsteadOfValueForDeckLeveling.
                        var deckPoints = GameSettings.gameSettings.useBuildingPointsInsteadOfValueForDeckLeveling
                            ? buildingPoints
                            : Configurations._configs.buildings.GetPointsByBuildingValue(buildingData.building.BuildingValue);
                        CheckNewlyUnlockedBuildings(buildingData.building, deckPoints);
                    }

                    List<HexCellData> previousMergedBuildingCellDatas = new List<HexCellData>();
                    if (CheckMergedBuilding(hexCell, buildingData.buildingType, out prevBuiltBuildings, out previousMergedBuildingCellDatas))
                    {
                        if (previousMergedBuildingCellDatas.Count > 0)
                        {
                            for (int i = 0; i < previousMergedBuildingCellDatas.Count; i++)
                            {
                                // The merge's cell snapshots are appended for undo, minus the
                                // built cell, whose pre-build snapshot is already first.
                                if (!previousMergedBuildingCellDatas[i].coordinates.Equals(hexCell.Coordinates))
                                {
                                    prevMergeCellDatas.Add(previousMergedBuildingCellDatas[i]);
                                }
                            }
                        }
                    }
                }
                
                placedBuilding.OnBuilt(hexCell);
                onPlayerBuildingBuilt?.Invoke(buildingData.building, buildingPoints);
                lastPlayerAction = new PlayerAction(hexCell, buildingData.buildingType, buildingPoints, prevMergeCellDatas, prevBuiltBuildings);
                // Only if the game isn't lost: with keepBuildingsSelected on and the turn still
                // held, the same building is selected again.
                HandleBuildEnd(() =>
                {
                    SelectBuilding(buildingData.buildingType);
                });
            }
        }

        /// <summary>
        /// Places a stored building on its cell and links the cell (and, for a footprint keep, all
        /// six neighbours) to the model, repainting terrace transitions if the prefab uses them.
        /// For another player's building it also plays the built or upgraded reaction and, in Coop,
        /// applies that building's points and progression locally.
        /// </summary>
        public PlacedBuilding PlaceBuilding(BuiltBuilding builtBuilding, out List<HexCellData> prevMergeCellDatas, bool byOtherPlayer = false, bool isUpgrade = false)
        {
            prevMergeCellDatas = new List<HexCellData>();
            
            Building building = Configurations._configs.buildings.GetBuildingByType(builtBuilding.buildingType);
            Building.WeightedPrefab randomPrefab = building.GetWeightedPrefabByIndex(builtBuilding.prefabIndex);
            HexCell hexCell = hexGrid.GetCell(builtBuilding.coordinates);
            
            var newlyPlacedBuilding = PlaceBuilding(hexCell, building, builtBuilding, out prevMergeCellDatas, byOtherPlayer);
            hexCell.builtObjectId = builtBuilding.buildingId;
            hexCell.placedBuilding = newlyPlacedBuilding;
            
            // Keep banners are set to the building owner's player id.
            if (building.BuildingType == BuildingType.Keep && Configurations._configs.buildings.KeepBuildingRange > 0)
            {
                for (int i = 0; i < hexCell.neighbors.Length; i++)
                {
                    hexCell.neighbors[i].builtObjectId = builtBuilding.buildingId;
                    hexCell.neighbors[i].placedBuilding = newlyPlacedBuilding;
                }
                
                var keepBanners = newlyPlacedBuilding.GetComponent<KeepBanners>();
                if (keepBanners != null)
                {
                    keepBanners.Initialize(builtBuilding.playerId);
                }
            }
            
            if (randomPrefab.useTerraceTransitionAssets)
            {
                HexMapEditor.RepaintTransitionsStatic(hexCell);
                
                if (building.BuildingType == BuildingType.Keep &&
                    Configurations._configs.buildings.KeepBuildingRange > 0)
                {
                    for (int i = 0; i < hexCell.neighbors.Length; i++)
                    {
                        HexMapEditor.RepaintTransitionsStatic(hexCell.neighbors[i]);
                    }
                }
            }

            if (byOtherPlayer)
            {
                if (newlyPlacedBuilding != null)
                {
                    if (isUpgrade)
                    {
                        newlyPlacedBuilding.OnUpgraded(hexCell, byOtherPlayer);
                    }
                    else
                    {
                        newlyPlacedBuilding.OnBuiltBuilding(builtBuilding.buildingType, byOtherPlayer);
                    }
                    newlyPlacedBuilding.OnPlaced();
                }
                
                // Coop shares points and progress, so another player's building also scores here.
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    DoCoopBuiltBuildingAction(building, builtBuilding, isUpgrade);
                }
            }
            return newlyPlacedBuilding;
        }
        
        /// <summary>
        /// Core placement on one cell. Snapshots the cell, removes any extra and (for local builds)
        /// any own marker, marks the building type, and reshapes the footprint for a range-1 keep.
        /// Then it spawns the prefab.
        /// </summary>
        PlacedBuilding PlaceBuilding(HexCell hexCell, Building building, BuiltBuilding builtBuilding, out List<HexCellData> prevMergeCellDatas, bool byOtherPlayer = false)
        {
            List<HexCellData> cellDatas = new List<HexCellData>();
            cellDatas.Add(new HexCellData(hexCell.CellData));
            prevMergeCellDatas = cellDatas;
                
            // A building replaces any extra on the cell, both in the player's records and as a
            // model.
            var builtExtra = localPlayer.GetBuiltExtras().GetByHexCell(hexCell);
            if (builtExtra != null && builtExtra.Value.extraType != ExtraCardType.None)
            {
                localPlayer.RemoveBuiltExtra(builtExtra.Value);
                RemoveBuiltExtra(hexCell);
            }
            
            hexCell.SetBuilding(builtBuilding.buildingType);
            // Only local builds remove markers; another player's building leaves the local
            // player's marker in place.
            if (!byOtherPlayer)
            {
                var marker = localPlayer.GetPlacedMarkers().GetByHexCell(hexCell);
                if (marker != null)
                {
                    RemoveMarker(hexCell, byOtherPlayer);
                    localPlayer.OnPlayerRemovedPlacedMarker(marker.Value);
                }
            }
            
            // A range-1 keep flattens its seven cells to one elevation: the average of the center
            // and non-null neighbours.
            if (builtBuilding.buildingType == BuildingType.Keep && Configurations._configs.buildings.KeepBuildingRange == 1)
            {
                float mergeElevations = hexCell.Elevation;
                int mergedCellCount = 1;
                
                for (int i = 0; i < hexCell.neighbors.Length; i++)
                {
                    if (hexCell.neighbors[i] != null)
                    {
                        prevMergeCellDatas.Add(new HexCellData(hexCell.neighbors[i].CellData));
                        mergeElevations += hexCell.neighbors[i].Elevation;
                        mergedCellCount++;
                    }
                }

                var elevationAverage = mergeElevations / mergedCellCount;
                int finalKeepCellElevation;
                // A fraction of exactly .5 is rounded up with Ceil because Mathf.Round rounds
                // halves to the even number. Example: an average of 2.5 gives 3 here, where
                // Mathf.Round alone would give 2; 17/7 ≈ 2.43 gives 2.
                if (elevationAverage - (int)elevationAverage == 0.5f)
                {
                    finalKeepCellElevation = (int)Mathf.Ceil(elevationAverage);
                }
                else
                {
                    finalKeepCellElevation = (int)Mathf.Round(elevationAverage);
                }
                hexCell.Elevation = finalKeepCellElevation;
                
                // Each neighbour loses its extra and own marker, takes the keep's building type,
                // drops its feature, takes the keep's biome if one is set, and is set to the
                // shared elevation.
                foreach (HexCell neighbor in hexCell.neighbors)
                {
                    var neighborBuiltExtra = localPlayer.GetBuiltExtras().GetByHexCell(neighbor);
                    if (neighborBuiltExtra != null && neighborBuiltExtra.Value.extraType != ExtraCardType.None)
                    {
                        localPlayer.RemoveBuiltExtra(neighborBuiltExtra.Value);
                        RemoveBuiltExtra(neighbor);
                    }
                    
                    if (!byOtherPlayer)
                    {
                        var marker = localPlayer.GetPlacedMarkers().GetByHexCell(neighbor);
                        if (marker != null)
                        {
                            RemoveMarker(neighbor, byOtherPlayer);
                            localPlayer.OnPlayerRemovedPlacedMarker(marker.Value);
                        }
                    }
                    
                    neighbor.SetBuilding(builtBuilding.buildingType);
                    neighbor.SetCurrentFeature(HexCellFeature.None);
                    if (neighbor.featureObject != null)
                    {
                        Destroy(neighbor.featureObject);
                        neighbor.featureObject = null;
                    }

                    if (building.ChangedMapBiome != HexCellBiome.None)
                    {
                        HexMapEditor.SetCurrentBiomeStatic(neighbor, building.ChangedMapBiome);
                    }
                    HexMapEditor.SetElevationStatic(neighbor, finalKeepCellElevation);
                    if (neighbor.CurrentFeatureType != HexCellFeature.None)
                    {
                        localPlayer.AddGameStats(neighbor.CurrentFeatureType);
                    }
                }
            }
            
            // The model's position and biome change come from the building's ground type and
            // changed biome.
            var newlyPlacedBuilding = PlaceObject(hexCell, building.GetWeightedPrefabByIndex(builtBuilding.prefabIndex).prefab, 
                building.GroundType, building.ChangedMapBiome, builtBuilding.rotation, byOtherPlayer);
            
            // For a range-1 keep all neighbours point to the same placed model.
            if (builtBuilding.buildingType == BuildingType.Keep && Configurations._configs.buildings.KeepBuildingRange == 1)
            {
                for (int i = 0; i < hexCell.neighbors.Length; i++)
                {
                    if (hexCell.neighbors[i] != null)
                    {
                        hexCell.neighbors[i].placedBuilding = newlyPlacedBuilding;
                    }
                }
            }

            return newlyPlacedBuilding;
        }
         
        /// <summary>
        /// Removes a building model from its cell and restores the cell: no building, cleared
        /// object references, original biome. It does nothing unless the cell still holds this
        /// building type. byDemolition also resets feature state on cells with a FeatureType. A
        /// range-1 keep clears its neighbours the same way.
        /// </summary>
        public void RemoveBuiltBuilding(BuiltBuilding builtBuilding, bool byDemolition, bool byOtherPlayer = false)
        {
            if (builtBuilding.buildingType != BuildingType.None)
            {
                Building building = Configurations._configs.buildings.GetBuildingByType(builtBuilding.buildingType);
                Building.WeightedPrefab randomPrefab = building.GetWeightedPrefabByIndex(builtBuilding.prefabIndex);
                HexCell hexCell = hexGrid.GetCell(builtBuilding.coordinates);
                
                if (hexCell != null && hexCell.BuildingType == builtBuilding.buildingType)
                {
                    DestroyBuilding(hexCell, builtBuilding);
                    
                    hexCell.SetBuilding(BuildingType.None);
                    hexCell.builtObject = null;
                    hexCell.builtObjectId = "";
                    if (hexCell.CurrentBiome != hexCell.OriginalBiome)
                    {
                        HexMapEditor.SetCurrentBiomeStatic(hexCell, hexCell.OriginalBiome);
                    }
                    
                    if (byDemolition && hexCell.FeatureType != HexCellFeature.None)
                    {
                        hexCell.SetCurrentFeature(hexCell.FeatureType);
                        HexMapEditor.SetCurrentFeatureStatic(hexCell, HexCellFeature.None);
                    }
                    
                    // Neighbour clearing mirrors PlaceBuilding's range-1 keep footprint.
                    if (builtBuilding.buildingType == BuildingType.Keep &&
                        Configurations._configs.buildings.KeepBuildingRange == 1)
                    {
                        for (int i = 0; i < hexCell.neighbors.Length; i++)
                        {
                            if (hexCell.neighbors[i] != null)
                            {
                                hexCell.neighbors[i].placedBuilding = null;
                                hexCell.neighbors[i].builtObject = null;
                                hexCell.neighbors[i].builtObjectId = "";
                                hexCell.neighbors[i].SetBuilding(BuildingType.None);
                                if (hexCell.neighbors[i].CurrentBiome != hexCell.neighbors[i].OriginalBiome)
                                {
                                    HexMapEditor.SetCurrentBiomeStatic(hexCell.neighbors[i],
                                        hexCell.neighbors[i].OriginalBiome);
                                }

                                if (byDemolition && hexCell.neighbors[i].FeatureType != HexCellFeature.None)
                                {
                                    hexCell.neighbors[i].SetCurrentFeature(hexCell.neighbors[i].FeatureType);
                                    HexMapEditor.SetCurrentFeatureStatic(hexCell.neighbors[i], HexCellFeature.None);
                                }
                            }
                        }
                    }
                    
                    // Terrace transitions are repainted only if the prefab used them.
                    if (randomPrefab.useTerraceTransitionAssets)
                    {
                        HexMapEditor.RepaintTransitionsStatic(hexCell);
                
                        if (builtBuilding.buildingType == BuildingType.Keep &&
                            Configurations._configs.buildings.KeepBuildingRange == 1)
                        {
                            for (int i = 0; i < hexCell.neighbors.Length; i++)
                            {
                                if (hexCell.neighbors[i] != null)
                                {
                                    HexMapEditor.RepaintTransitionsStatic(hexCell.neighbors[i]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies another player's building upgrade. In Coop, a keep upgrade that isn't above the
        /// highest keep level already on the map only runs the shared Coop effects, without
        /// swapping the model. Example: keeps at level 2, incoming level 2, no swap.
        /// </summary>
        public void UpgradeBuiltBuilding(BuiltBuilding oldBuilding, BuiltBuilding newBuilding, bool byOtherPlayer)
        {
            if (byOtherPlayer)
            {
                List<HexCellData> hexCellCountData = new List<HexCellData>();
                
                bool hasPointCondition = true;
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop &&
                    newBuilding.buildingType == BuildingType.Keep)
                {
                    var builtKeeps = localPlayer.GetBuiltBuildings().GetAllByType(BuildingType.Keep);
                    int highestCurrentKeepUpgradeLevel = -1;
                    for (int i = 0; i < builtKeeps.Count; i++)
                    {
                        if (builtKeeps[i].upgradeLevel > highestCurrentKeepUpgradeLevel)
                        {
                            highestCurrentKeepUpgradeLevel = builtKeeps[i].upgradeLevel;
                        }
                    }
                    if (newBuilding.upgradeLevel <= highestCurrentKeepUpgradeLevel)
                    {
                        hasPointCondition = false;
                    }
                }

                // The swap removes the old model and places the new one as an upgrade by another
                // player.
                if (hasPointCondition)
                {
                    RemoveBuiltBuilding(oldBuilding, false, byOtherPlayer);
                    PlaceBuilding(newBuilding, out hexCellCountData, byOtherPlayer, true);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    Building building = Configurations._configs.buildings.GetBuildingByType(newBuilding.buildingType);
                    DoCoopBuiltBuildingAction(building, newBuilding, true);  
                }
            }
        }
        
        /// <summary>
        /// Merges the buildings around the newly built cell when they complete the formation of a
        /// merged building that contains the built type. The first complete formation found is
        /// merged.
        /// </summary>
        private bool CheckMergedBuilding(HexCell hexCell, BuildingType buildingType, out List<BuiltBuilding> prevBuiltBuildings,
            out List<HexCellData> prevMergeCellDatas)
        {
            prevBuiltBuildings = new List<BuiltBuilding>();
            prevMergeCellDatas = new List<HexCellData>();

            foreach (MergedBuilding mergedBuilding in Configurations._configs.mergedBuildings.GetAllMergedBuildings())
            {
                if (!mergedBuilding.ContainsBuildingType(buildingType)) continue;

                foreach (MergedBuildingFormationOnMap formationOnMap in hexCell.GetAllElementsInMergedBuildingShape(mergedBuilding))
                {
                    // Each candidate formation is compared with the merged building's formation
                    // turned to the candidate's rotation direction.
                    if (formationOnMap.formation.IsEqualTo(mergedBuilding.GetRotatedFormation(formationOnMap.rotationDirection)))
                    {
                        MergeBuildings(mergedBuilding, formationOnMap, out prevBuiltBuildings, out prevMergeCellDatas);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Completes a merge found by CheckMergedBuilding. It posts the notification, places the
        /// merged building and awards its points, extra cards and building cards; the last two do
        /// nothing in Sandbox. Then it shows the notice at the reward position.
        /// </summary>
        public void MergeBuildings(MergedBuilding mergedBuilding, MergedBuildingFormationOnMap formationOnMap, out List<BuiltBuilding> prevBuiltBuildings, 
            out List<HexCellData> prevMergeCellDatas)
        {
            Debug.LogFormat("GAME: MergeBuildings -> {0}", mergedBuilding.MergedBuildingType);
            gameMenu.AddMergedBuildingNotificationEntry(mergedBuilding);
            prevBuiltBuildings = new List<BuiltBuilding>();
            prevMergeCellDatas = new List<HexCellData>();
            
            // Placement comes before the rewards, since it removes the buildings being merged.
            PlaceMergedBuilding(mergedBuilding, formationOnMap, out prevBuiltBuildings, out prevMergeCellDatas);
            
            Vector3 mergedBuildingRewardPosition = AddMergedBuildingPoints(mergedBuilding, formationOnMap);
            AddExtraCards(mergedBuilding.ExtraCardReward, false);
            AddDeckBuildings(mergedBuilding.BuildingReward, false);
            gameMenu.ShowMergedBuildingNotice(mergedBuilding, formationOnMap, mergedBuildingRewardPosition);
        }

        /// <summary>
        /// Turns a matched formation into a stored merged building. It collects the center and
        /// every existing neighbour the formation uses, picks a random prefab, places and stores
        /// it, and spawns the range reward features. Their cell snapshots are added for undo.
        /// </summary>
        public void PlaceMergedBuilding(MergedBuilding mergedBuilding, MergedBuildingFormationOnMap formationOnMap, out List<BuiltBuilding> prevBuiltBuildings, 
                                                out List<HexCellData> prevMergeCellDatas)
        {
            prevBuiltBuildings = new List<BuiltBuilding>();
            prevMergeCellDatas = new List<HexCellData>();

            List<HexCell> cells = new List<HexCell>{formationOnMap.centerCell};
            List<HexCoordinates> coordinates = new List<HexCoordinates>{formationOnMap.centerCell.Coordinates};

            // Formation elements are indexed by HexDirection value, so element i belongs to the
            // neighbour in direction i.
            foreach (HexDirection dir in Enum.GetValues(typeof(HexDirection)))
            {
                if (formationOnMap.formation.outerElements[(int) dir].IsValidElement())
                {
                    HexCell neighbor = formationOnMap.centerCell.GetNeighbor(dir);
                    if (neighbor != null)
                    {
                        cells.Add(neighbor);
                        coordinates.Add(neighbor.Coordinates);
                    }
                }
            }

            BuiltMergedBuilding builtMergedBuilding = new BuiltMergedBuilding(
                localPlayer.GetPlayerId(),
                null,
                mergedBuilding.MergedBuildingType,
                mergedBuilding.GetRandomPrefabIndex(),
                formationOnMap.rotationDirection,
                formationOnMap.centerCell.Coordinates,
                coordinates.ToArray());

            PlaceMergedBuilding(builtMergedBuilding, out prevBuiltBuildings, out prevMergeCellDatas, true);
            localPlayer.AddBuiltMergedBuilding(builtMergedBuilding, true);
            List<HexCellData> spawnedMergedBuildingRewardFeatures =
                SpawnMergedBuildingRewardFeatures(mergedBuilding, cells);

            prevMergeCellDatas.AddRange(spawnedMergedBuildingRewardFeatures);
        }

        /// <summary>
        /// Places a stored merged building, whether just merged, loaded, another player's, or
        /// restored by undo. It removes the covered buildings, extras, features and blockers, marks
        /// the cells, and terraforms if configured. After the terraforming finishes, a callback
        /// spawns the model.
        /// </summary>
        public void PlaceMergedBuilding(BuiltMergedBuilding builtMergedBuilding, out List<BuiltBuilding> prevBuiltBuildings, out List<HexCellData> prevMergeCellDatas, bool wasBuilt, bool byOtherPlayer = false)
        {
            prevBuiltBuildings = new List<BuiltBuilding>();
            
            MergedBuilding mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(builtMergedBuilding.buildingType);
            HexCell centerHexCell = hexGrid.GetCell(builtMergedBuilding.centerCoordinates);
            HexDirection rotationDirection = builtMergedBuilding.directionRotation;
            // The saved rotation turns the formation so it matches the cells it covered when
            // merged.
            MergedBuildingFormation rotatedFormation = mergedBuilding.Formation.GetRotated(rotationDirection);
            
            List<HexCell> cells = new List<HexCell>{centerHexCell};
            List<HexCellData> cellDatas = new List<HexCellData>();
            cellDatas.Add(new HexCellData(centerHexCell.CellData));
            prevMergeCellDatas = cellDatas;
            
            float elevationSum = centerHexCell.Elevation;
            float maxElevation = centerHexCell.Elevation;
            
            foreach (HexDirection dir in Enum.GetValues(typeof(HexDirection)))
            {
                if (rotatedFormation.outerElements[(int) dir].IsValidElement())
                {
                    HexCell neighbor = centerHexCell.GetNeighbor(dir);
                    
                    if (neighbor != null)
                    {
                        elevationSum += neighbor.Elevation;
                        maxElevation = Mathf.Max(maxElevation, neighbor.Elevation);
                        cells.Add(neighbor);
                        prevMergeCellDatas.Add(new HexCellData(neighbor.CellData));
                    }
                }
            }

            var finalMergedBuildingElevation = centerHexCell.Elevation;
            // With AdjustTerrainHeight, all covered cells take the average elevation, with the
            // same round-half-up rule as the keep. Otherwise the center's elevation is used.
            if (mergedBuilding.AdjustTerrainHeight)
            {
                var elevationAverage = elevationSum / cells.Count;
                if (elevationAverage - (int)elevationAverage == 0.5f)
                {
                    finalMergedBuildingElevation = (int)Mathf.Ceil(elevationAverage);
                }
                else
                {
                    finalMergedBuildingElevation = (int)Mathf.Round(elevationAverage); 
                }
            }
            
            // Reward features and Coop points for another player's merge are produced locally
            // here, because that player's MergeBuildings doesn't run on this client.
            if (byOtherPlayer)
            {
                List<HexCellData> spawnedMergedBuildingRewardFeatures =
                    SpawnMergedBuildingRewardFeatures(mergedBuilding, cells);
                prevMergeCellDatas.AddRange(spawnedMergedBuildingRewardFeatures);
                
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop &&
                    mergedBuilding.PointsReward > 0)
                {
                    AddPoints(mergedBuilding.PointsReward);
                    CheckGameOverAndCoopState();
                }
            }
         
            // Each covered cell drops its building, which is recorded for undo. When the list
            // holds several buildings at the same coordinates, the last match is used.
            for (int i = 0; i < cells.Count; i++)
            {
                var builtBuildings = localPlayer.GetBuiltBuildings();
                BuiltBuilding? builtBuilding = null;
                for (int j = 0; j < builtBuildings.Count; j++)
                {
                    if (builtBuildings[j].coordinates.Equals(cells[i].Coordinates))
                    {
                        builtBuilding = builtBuildings[j];
                    }
                }
                if (builtBuilding != null)
                {
                    prevBuiltBuildings.Add(builtBuilding.Value);
                    if (builtBuilding.Value.buildingType != BuildingType.None)
                    {
                        RemoveBuiltBuilding(builtBuilding.Value, false);
                        localPlayer.RemoveBuiltBuilding(builtBuilding.Value, false);
                    }
                }

                var builtExtra = localPlayer.GetBuiltExtras().GetByHexCell(cells[i]);
                if (builtExtra != null && builtExtra.Value.extraType != ExtraCardType.None)
                {
                    localPlayer.RemoveBuiltExtra(builtExtra.Value);
                    RemoveBuiltExtra(cells[i]);
                }
                
                hexGrid.RemoveFeatures(cells[i]);
                hexGrid.RemoveBlockerFeatures(cells[i]);

                // Cells are marked as merged and given the merged building's id, which undo uses
                // to find it.
                cells[i].SetMergedBuilding(mergedBuilding.MergedBuildingType);
                cells[i].builtObjectId = builtMergedBuilding.mergedBuildingId;
            }

            // Height uses the same elevation-to-world scale of 2 that the water formula uses.
            Vector3 mergedBuildingPosition = centerHexCell.Position;
            mergedBuildingPosition.y = finalMergedBuildingElevation * 2f;
            
            // Terrain changes run through editor callbacks, so the model is spawned only after the
            // last cell reports completion.
            if (mergedBuilding.AdjustTerrainHeight || mergedBuilding.ChangedMapBiome != HexCellBiome.None)
            {
                AdjustMapFormergedBuilding(cells, mergedBuilding.ChangedMapBiome, 
                    mergedBuilding.AdjustTerrainHeight, finalMergedBuildingElevation,() =>
                    {
                        PlaceMergedBuilding(
                            centerHexCell,
                            cells,
                            mergedBuilding.WeightedPrefabs[builtMergedBuilding.prefabIndex].prefab,
                            builtMergedBuilding.buildingType,
                            rotationDirection, mergedBuildingPosition, wasBuilt, byOtherPlayer);
                    });
            }
            else
            {
                PlaceMergedBuilding(centerHexCell, cells,
                    mergedBuilding.WeightedPrefabs[builtMergedBuilding.prefabIndex].prefab,
                    builtMergedBuilding.buildingType,
                    rotationDirection, mergedBuildingPosition, wasBuilt, byOtherPlayer);
            }
        }

        /// <summary>
        /// Applies the biome and/or elevation change to each cell and calls callback once, from the
        /// completion of the last cell in the list. With neither change it is invoked directly when
        /// the loop reaches the last cell.
        /// </summary>
        private void AdjustMapFormergedBuilding(List<HexCell> cells, HexCellBiome changedMapBiome, 
                                    bool adjustTerrainHeight,  int actualMergedBuildingCellElevation, Action callback) 
        {
            HexCell lastCell = cells[cells.Count - 1];
            for (int i = 0; i < cells.Count; i++)
            {
                HexCell cell = cells[i];
                if (changedMapBiome != HexCellBiome.None)
                {
                    if (adjustTerrainHeight)
                    {
                        HexMapEditor.SetCurrentBiomeAndElevationStatic(cell, changedMapBiome, actualMergedBuildingCellElevation,
                            () =>
                            {
                                // Every cell gets a completion handler, but only the one for the
                                // last cell's coordinates triggers the callback.
                                if (cell.Coordinates.Equals(lastCell.Coordinates))
                                {
                                    callback?.Invoke();
                                }
                            });
                    }
                    else
                    {
                        HexMapEditor.SetCurrentBiomeStatic(cell, changedMapBiome, 
                            () =>
                            {
                                if (cell.Coordinates.Equals(lastCell.Coordinates))
                                {
                                    callback?.Invoke();
                                }
                            });
                    }
                }
                else if (adjustTerrainHeight)
                {
                    HexMapEditor.SetElevationStatic(cell, actualMergedBuildingCellElevation, false,
                        () =>
                        {
                            if (cell.Coordinates.Equals(lastCell.Coordinates))
                            {
                                callback?.Invoke();
                            }
                        });
                }
                else if (cell.Coordinates.Equals(lastCell.Coordinates))
                {
                    callback?.Invoke();
                }
            }
        }

        /// <summary>
        /// Spawns the merged model, turned 60° per direction step (direction 2 gives 120°), and
        /// links every covered cell to it. New merges play a build reaction: OnBuiltMergedBuilding
        /// for another player, OnBuilt for the local one. Then placeables under the cells are
        /// removed.
        /// </summary>
        private PlacedBuilding PlaceMergedBuilding(HexCell centerHexCell, List<HexCell> cells, GameObject prefab, 
                                                    MergedBuildingType type, HexDirection rotationDirection, 
                                                        Vector3 position, bool wasBuilt, bool byOtherPlayer = false)
        {
            Quaternion rotation = Quaternion.Euler(0, (int)rotationDirection * 60, 0);
            var builtObjectWrapper = ObjectPool.Spawn(prefab, position, rotation, buildingsContainer);
            PlacedBuilding placedBuilding = builtObjectWrapper.GetComponent<PlacedBuilding>();

            for (int i = 0; i < cells.Count; i++)
            {
                cells[i].placedBuilding = placedBuilding;
                cells[i].builtObject = builtObjectWrapper;
            }
            
            if (placedBuilding != null)
            {
                if (wasBuilt)
                {
                    if (byOtherPlayer)
                    {
                        placedBuilding.OnBuiltMergedBuilding(type, byOtherPlayer);
                    }
                    else
                    {
                        placedBuilding.OnBuilt(centerHexCell);
                    }
                }
                placedBuilding.OnPlaced();
            }

            var placeable = builtObjectWrapper.GetComponent<Placeable>();
            DestroyPlaceables(placeable, cells, byOtherPlayer);
            return placedBuilding;
        }
        
        /// <summary>
        /// Removes the map props that the placed object covers. A local placement first resets the
        /// preview's placeable mode.
        /// </summary>
        private void DestroyPlaceables(Placeable placeable, List<HexCell> cells, bool byOtherPlayer)
        {
            if (placeable != null)
            {
                if (currentPreview != null && !byOtherPlayer)
                {
                    currentPreview.placeable.ResetPreviewMode();
                }
                placeable.GatherAndDestroyPlaceables(cells);
            }
        }
        
        /// <summary>
        /// Spawns the merged building's range reward feature on eligible cells within range of any
        /// covered cell. It returns their pre-change snapshots for undo. Nothing happens unless the
        /// range is positive, the feature is set, and its enum value is below 100.
        /// </summary>
        private List<HexCellData> SpawnMergedBuildingRewardFeatures(MergedBuilding mergedBuilding, List<HexCell> mergedBuildingCells)
        {
            List<HexCellData> cellDatas = new List<HexCellData>();
            if (mergedBuilding.RangeReward.range > 0 &&
                (int)mergedBuilding.RangeReward.feature < 100 &&
                mergedBuilding.RangeReward.feature != HexCellFeature.None)
            {
                List<HexCell> targetRewardCells = new List<HexCell>();
                // Cells are collected from the range of every covered cell and deduplicated.
                for (int i = 0; i < mergedBuildingCells.Count; i++)
                {
                    var hexCellCoordinates = mergedBuildingCells[i].GetCellCoordsInRange(mergedBuilding.RangeReward.range);
                    foreach (var hexCellCoordinate in hexCellCoordinates)
                    {
                        var hexCell = hexGrid.GetCell(hexCellCoordinate);
                        if (hexCell != null)
                        {
                            bool condition = false;
                            switch (mergedBuilding.RangeReward.feature)
                            {
                                // Trees need an empty cell with no blocker or a river blocker.
                                case HexCellFeature.Tree:
                                    condition = hexCell.IsEmpty && (hexCell.BlockerType == HexCellFeature.None || hexCell.BlockerType == HexCellFeature.River);
                                    break;
                                
                                // Crystals need an empty cell with a Vulcano or Anomaly blocker.
                                case HexCellFeature.Crystal:
                                    condition = hexCell.IsEmpty && (hexCell.BlockerType == HexCellFeature.Vulcano || hexCell.BlockerType == HexCellFeature.Anomaly);
                                    break;
                                
                                // Birds and fish need an empty cell with no blocker. Feature types
                                // without a case never qualify.
                                case HexCellFeature.Bird:
                                case HexCellFeature.Fish:
                                    condition = hexCell.IsEmpty &&  hexCell.BlockerType == HexCellFeature.None;
                                    break;
                            }

                            if (condition && !targetRewardCells.Contains(hexCell))
                            {
                                targetRewardCells.Add(hexCell);
                                // Snapshot taken before the cell is changed, so undo can restore
                                // it.
                                HexCellData hexCellData = new HexCellData(hexCell.CellData);
                                cellDatas.Add(hexCellData);
                            }
                        }
                    }
                }

                var spawnDelay = Configurations._configs.mergedBuildings.SpawnFeatureRewardDelaySec;
                var spawnStepDelay = Configurations._configs.mergedBuildings.SpawnFeatureRewardDelayStepSec;

                // Draws the cells in random order without repeats, one index taken out of the
                // remaining list per step.
                List<int> shuffledIndices = new List<int>();
                for (int i = 0; i < targetRewardCells.Count; i++)
                {
                    shuffledIndices.Add(i);
                }
                
                for (int i = 0; i < targetRewardCells.Count; i++)
                {
                    var index = Helper.RandomRange(0, shuffledIndices.Count);
                    int targetIndex = shuffledIndices[index];
                    shuffledIndices.RemoveAt(index);
                    
                    // A Demolition extra on a reward cell is removed before the feature spawns.
                    if (targetRewardCells[targetIndex].ExtraType == ExtraCardType.Demolition)
                    {
                        RemoveBuiltExtra(targetRewardCells[targetIndex]);
                    }

                    // The reward biome is applied unless it is None or Swamp, or the cell already
                    // has it.
                    if (mergedBuilding.RangeReward.biome != HexCellBiome.None &&
                        mergedBuilding.RangeReward.biome != HexCellBiome.Swamp  &&
                        targetRewardCells[targetIndex].CurrentBiome != mergedBuilding.RangeReward.biome)
                    {
                        targetRewardCells[targetIndex].CurrentBiome = mergedBuilding.RangeReward.biome;
                        hexGrid.RepaintAllTransitions(targetRewardCells[targetIndex]);
                    }
                    // Spawns are staggered: the base delay plus i times the step. Example: 0.5 s
                    // and 0.1 s give 0.5, 0.6, 0.7 s. Each spawn can add a VFX.
                    HexMapEditor.SetCurrentFeatureStatic(targetRewardCells[targetIndex],
                        mergedBuilding.RangeReward.feature, spawnDelay + (i * spawnStepDelay),
                        (spawnedObject) =>
                        {
                            if (GameSettings.gameSettings.playSpawnFeatureVfx &&
                                spawnedObject != null)
                            {
                                Instantiate(Configurations._configs.mapFeatures.SpawnFeatureVfx,
                                    spawnedObject.transform);
                            }
                        });
                }
            }

            return cellDatas;
        }

        /// <summary>
        /// Removes a merged building model and restores its center and covered neighbours: merged
        /// type cleared, original biome, and on demolition reset feature and blocker state. Then it
        /// repaints terrace transitions if the building uses them.
        /// </summary>
        public void RemoveBuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding, bool byDemolition, bool byOtherPlayer = false)
        {
            if (builtMergedBuilding.buildingType != MergedBuildingType.None)
            {
                MergedBuilding mergedBuilding =
                    Configurations._configs.mergedBuildings.GetMergedBuildingByType(builtMergedBuilding.buildingType);
                HexCell hexCell = hexGrid.GetCell(builtMergedBuilding.centerCoordinates);
                HexDirection rotationDirection = builtMergedBuilding.directionRotation;
                MergedBuildingFormation rotatedFormation = mergedBuilding.Formation.GetRotated(rotationDirection);
                
                DestroyMergedBuilding(hexCell, builtMergedBuilding);
                
                hexCell.builtObject = null;
                hexCell.builtObjectId = "";
                hexCell.SetMergedBuilding(MergedBuildingType.None);
                if (hexCell.CurrentBiome != hexCell.OriginalBiome)
                {
                    HexMapEditor.SetCurrentBiomeStatic(hexCell, hexCell.OriginalBiome);
                }
                if (byDemolition && hexCell.FeatureType != HexCellFeature.None)
                {
                    hexCell.SetCurrentFeature(hexCell.FeatureType);
                    HexMapEditor.SetCurrentFeatureStatic(hexCell, HexCellFeature.None);
                }
                
                // Covered neighbours come from the saved rotation, as in PlaceMergedBuilding.
                foreach (HexDirection dir in Enum.GetValues(typeof(HexDirection)))
                {
                    if (rotatedFormation.outerElements[(int) dir].IsValidElement())
                    {
                        HexCell neighbor = hexCell.GetNeighbor(dir);
                        
                        if (neighbor != null)
                        {
                            neighbor.builtObject = null;
                            neighbor.builtObjectId = "";
                            neighbor.SetMergedBuilding(MergedBuildingType.None);
                            if (neighbor.CurrentBiome != neighbor.OriginalBiome)
                            {
                                HexMapEditor.SetCurrentBiomeStatic(neighbor, neighbor.OriginalBiome);
                            }
                            if (byDemolition && neighbor.FeatureType != HexCellFeature.None)
                            {
                                neighbor.SetCurrentFeature(neighbor.FeatureType);
                                HexMapEditor.SetCurrentFeatureStatic(neighbor, HexCellFeature.None);
                                HexMapEditor.SetBlockerStatic(neighbor, HexCellFeature.None);
                            }
                        }
                    }
                }

                // Transitions are repainted only for transition types other than Empty and
                // MaxPropAmout.
                if (mergedBuilding.TerraceTransitionTye != HexCellTransition.Empty &&
                    mergedBuilding.TerraceTransitionTye != HexCellTransition.MaxPropAmout)
                {
                    HexMapEditor.RepaintTransitionsStatic(hexCell);
                
                    foreach (HexDirection dir in Enum.GetValues(typeof(HexDirection)))
                    {
                        if (rotatedFormation.outerElements[(int) dir].IsValidElement())
                        {
                            HexCell neighbor = hexCell.GetNeighbor(dir);

                            if (neighbor != null)
                            {
                                HexMapEditor.RepaintTransitionsStatic(neighbor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses an extra card on a cell. Its effect on an existing building or merged building runs
        /// first, then it is placed and its map change applied. The card is used up outside
        /// Sandbox, the preview's points are awarded and animated, and the action is recorded for
        /// undo. The same extra can be reselected afterwards.
        /// </summary>
        private void BuildExtra(HexCell hexCell, ExtraCard extra)
        {
            if (extra.CardType != ExtraCardType.None && currentPreview != null)
            {
                int range = 0;
                HexCellData prevHexCellData = new HexCellData(hexCell.CellData);
                // Existing objects are looked up by the cell's built object id, before the extra
                // changes the cell.
                var building = localPlayer.GetBuiltBuildings().GetByID(hexCell.builtObjectId);
                var mergedBuilding = localPlayer.GetBuiltMergedBuildings().GetByID(hexCell.builtObjectId);

                // Range labels are only prepared for extras worth points.
                if (extra.Points != 0)
                {
                    PreparePointsRangeAnimation(hexCell, range);
                }
                int extraPoints = currentPreviewPoints;

                // Demolition and Streets remove their target here, before PlaceExtra overwrites
                // the cell's id and type.
                DoLocalExtraAction(hexCell, extra.CardType, building, mergedBuilding);
                
                var degree = GameHelper.GetDegreeFromRotation(currentRotation);
                var buildingRotation = Quaternion.Euler(0, degree, 0);
                BuiltExtra newlyBuiltExtra = new BuiltExtra(localPlayer.GetPlayerId(), 
                    null, extra.CardType, extraPoints, currentRotation, hexCell.Coordinates);
                var placedBuilding = PlaceExtra(newlyBuiltExtra);
                PerformExtraAction(hexCell, newlyBuiltExtra.extraType);
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
                {
                    localPlayer.AddBuiltExtra(newlyBuiltExtra);
                }
                else
                {
                    gameMenu.ReduceExtraCardCount(extra.CardType, 1, false);
                    localPlayer.AddBuiltExtra(newlyBuiltExtra, true);
                }
                DeselectPreview(hexCell);

                AddPoints(extraPoints);
                // A zero-point extra has no counting animation, so the game-over check waits for
                // the deck progress display instead.
                if (extra.Points != 0)
                {
                    StartPointsAnimation(hexCell, range, extraPoints);
                }
                else
                {
                    CheckAndHandleGameOverStateWhenCountingFinished();
                }

                // Range here is 0, so this goes straight to OnHexCellPointsReached without
                // spawning an animation.
                StartReachAnimation(hexCell, range);
                
                if (placedBuilding != null)
                {
                    placedBuilding.OnBuilt(hexCell);
                }
                
                lastPlayerAction = new PlayerAction(hexCell, extra.CardType, extraPoints, prevHexCellData, building, mergedBuilding);
                // Same reselection rule as for buildings.
                HandleBuildEnd(() =>
                {
                    SelectExtraCard(extra.CardType);
                });
            }
        }
        
        /// <summary>
        /// Places an extra's model on its cell. A previous extra on the cell is removed first.
        /// Buildable extras also clear the feature and store their id and type on the cell. For
        /// another player's extra it plays the reaction, applies the map change and, in Coop, adds
        /// its points.
        /// </summary>
        public PlacedBuilding PlaceExtra(BuiltExtra builtExtra, bool byOtherPlayer = false)
        {
            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(builtExtra.extraType);
            HexCell hexCell = hexGrid.GetCell(builtExtra.coordinates);
            // Only the stored extra matching both the cell and its current extra type is replaced.
            if (hexCell.ExtraType != ExtraCardType.None)
            {
                var builtExtras = localPlayer.GetBuiltExtras();
                BuiltExtra? builtMergedBuilding = builtExtras.FirstOrDefault(
                    x => x.coordinates.Equals(hexCell.Coordinates) && x.extraType == hexCell.ExtraType);
                if (builtMergedBuilding != null && builtMergedBuilding.Value.extraType != ExtraCardType.None)
                {
                    localPlayer.RemoveBuiltExtra(builtMergedBuilding.Value);
                    RemoveBuiltExtra(hexCell);
                }
            }

            // Non-buildable extras leave the cell's id and extra type as they were.
            if (extraCard.Buildable)
            {
                HexMapEditor.SetCurrentFeatureStatic(hexCell, HexCellFeature.None);
                hexCell.builtObjectId = builtExtra.extraId;
                hexCell.SetExtra(extraCard.CardType);
            }
            var newlyPlacedBuilding = PlaceObject(hexCell, extraCard.Prefab, extraCard.GroundType, extraCard.ChangedMapBiome, builtExtra.rotation, byOtherPlayer);

            if (newlyPlacedBuilding != null)
            {
                hexCell.placedBuilding = newlyPlacedBuilding;
                if (byOtherPlayer)
                {
                    newlyPlacedBuilding.OnBuiltExtra(builtExtra.extraType, byOtherPlayer);
                }
                newlyPlacedBuilding.OnPlaced();
            }
            
            // Another player's map change is replayed locally, because their PerformExtraAction
            // doesn't run on this client.
            if (byOtherPlayer)
            {
                PerformExtraAction(hexCell, builtExtra.extraType);
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    AddPoints(builtExtra.points);
                    CheckGameOverAndCoopState();
                }
            }
            return newlyPlacedBuilding;
        }

        /// <summary>
        /// Local-only effect on what is already on the cell. Demolition removes the building and
        /// records its stats. Streets removes the merged building. Capsule grants one card of the
        /// cell's building type.
        /// </summary>
        private void DoLocalExtraAction(HexCell cell, ExtraCardType type, BuiltBuilding? building, BuiltMergedBuilding? builtMergedBuilding)
        {
            if (cell != null)
            {
                switch (type)
                {
                    case ExtraCardType.Demolition:
                        if (building != null)
                        {
                            localPlayer.AddGameStats(building.Value.buildingType);
                            RemoveBuiltBuilding(building.Value, true);
                            localPlayer.RemoveBuiltBuilding(building.Value, true);
                            return;
                        }
                        break;
                        
                    case ExtraCardType.Streets:
                        if (builtMergedBuilding != null)
                        {
                            RemoveBuiltMergedBuilding(builtMergedBuilding.Value, true);
                            localPlayer.RemoveBuiltMergedBuilding(builtMergedBuilding.Value, true);
                            return;
                        }
                        break;
                    
                    case ExtraCardType.Capsule:
                        AddBuilding(cell.BuildingType);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Applies an extra's map change to a cell, chaining editor callbacks so each step follows
        /// the previous one. Non-buildable extras also play their build sound here.
        /// </summary>
        private void PerformExtraAction(HexCell cell, ExtraCardType type)
        {
            if (cell != null)
            {
                ExtraCard extra = Configurations._configs.extraCards.GetExtraByType(type);
                switch (type)
                {
                    case ExtraCardType.Clearing:
                        HexMapEditor.SetCurrentFeatureStatic(cell, HexCellFeature.None);
                        break;
                        
                    case ExtraCardType.Blasting:
                        HexMapEditor.SetBlockerStatic(cell, HexCellFeature.None);
                        break;
                    
                    // Wheel raises and Explosion lowers the elevation by one. Any marker on the
                    // cell is moved to the new height after the change completes.
                    case ExtraCardType.Wheel:
                        HexMapEditor.SetElevationStatic(cell, cell.Elevation + 1, false, () =>
                        {
                            UpdatePlacedMarkerPosition(cell);
                        });
                        break;
                    
                    case ExtraCardType.Explosion:
                        HexMapEditor.SetElevationStatic(cell, cell.Elevation - 1, false, () =>
                        {
                            UpdatePlacedMarkerPosition(cell);
                        });
                        break;
                    
                    // Terraforming extras replace any extra on the cell, then change the biome
                    // and, once that completes, spawn their feature with an optional VFX.
                    case ExtraCardType.Canal:
                    case ExtraCardType.Oasis:
                    case ExtraCardType.Hill:
                    case ExtraCardType.Mountain:
                    case ExtraCardType.Vulcano:
                    case ExtraCardType.GhostTown:
                        if (cell.ExtraType != ExtraCardType.None)
                        {
                            RemoveBuiltExtra(cell);
                        }
                        HexMapEditor.SetCurrentBiomeStatic(cell, extra.ChangedMapBiome,
                            () =>
                            {
                                HexMapEditor.SetCurrentFeatureStatic(cell, extra.SpawnFeature, 0,
                                    (spawnedObject) =>
                                    {
                                        if (GameSettings.gameSettings.playSpawnFeatureVfx &&
                                            spawnedObject != null)
                                        {
                                            Instantiate(Configurations._configs.mapFeatures.SpawnFeatureVfx,
                                                spawnedObject.transform);
                                        }
                                    });
                            });
                        break;
                    
                    // These extras only change the biome.
                    case ExtraCardType.Antenna:
                    case ExtraCardType.Fish:
                    case ExtraCardType.Bird:
                        HexMapEditor.SetCurrentBiomeStatic(cell, extra.ChangedMapBiome);
                        break;
                    
                    // River and Lake change the biome, clear the feature, and then set their spawn
                    // feature as the blocker.
                    case ExtraCardType.River:
                    case ExtraCardType.Lake:
                        if (cell.ExtraType != ExtraCardType.None)
                        {
                            RemoveBuiltExtra(cell);
                        }
                        HexMapEditor.SetCurrentBiomeStatic(cell, extra.ChangedMapBiome,
                            () =>
                            {
                                HexMapEditor.SetCurrentFeatureStatic(cell, HexCellFeature.None,
                                    0, null, () =>
                                    {
                                        HexMapEditor.SetBlockerStatic(cell, extra.SpawnFeature, default(HexDirection?),
                                            (spawnedObject) =>
                                            {
                                                if (GameSettings.gameSettings.playSpawnFeatureVfx &&
                                                    spawnedObject != null)
                                                {
                                                    Instantiate(Configurations._configs.mapFeatures.SpawnFeatureVfx,
                                                        spawnedObject.transform);
                                                }
                                            });
                                    });
                            });
                        break;
                }
                
                if (!extra.Buildable && extra.BuildSfx != null)
                {
                    AudioSystem.Spawn3DSourceOneShot(cell.Position, extra.BuildSfx, extra.BuildSfxVolumeScale, 
                        AudioChannel.Overdrive);
                }
            }
        }
        
        /// <summary>
        /// Removes the extra model on a cell and clears the cell's extra type and id. A null cell
        /// or a cell without an extra is ignored.
        /// </summary>
        public void RemoveBuiltExtra(HexCell cell)
        {
            if (cell != null && cell.ExtraType != ExtraCardType.None)
            {
                DestroyExtra(cell);
                
                cell.SetExtra(ExtraCardType.None);
                cell.builtObjectId = "";
            }
        }
        
        /// <summary>
        /// Looks up the extra's cell by coordinates and removes it there.
        /// </summary>
        public void RemoveBuiltExtra(BuiltExtra extra, bool byOtherPlayer = false)
        {
            RemoveBuiltExtra(hexGrid.GetCell(extra.coordinates));
        }
        
        /// <summary>
        /// Spawns a prefab on a cell and links it as the cell's built object. It removes covered
        /// props and any feature on the cell, with stats, and applies the object's biome. Returns
        /// the PlacedBuilding component, or null when there is no prefab or nothing was spawned.
        /// </summary>
        private PlacedBuilding PlaceObject(HexCell hexCell, GameObject prefab, GroundType groundType, HexCellBiome changedMapBiome, Rotation rotation, bool byOtherPlayer = false)
        {
            Vector3 position;
            switch (groundType)
            {
                default:
                    position = hexCell.Position;
                    break;
                // Ocean objects sit at the water height instead of the seabed position.
                case GroundType.Ocean:
                    position = new Vector3(hexCell.Position.x, hexCell.WaterLevel * 2f - 0.1f, hexCell.Position.z);
                    break;
            }
            
            if (prefab != null)
            {
                var degree = GameHelper.GetDegreeFromRotation(rotation);
                var buildingRotation = Quaternion.Euler(0, degree, 0);
                var builtObjectWrapper = ObjectPool.Spawn(prefab, position, buildingRotation, buildingsContainer);
                hexCell.builtObject = builtObjectWrapper;
                if (builtObjectWrapper != null)
                {
                    PlacedBuilding placedBuilding = builtObjectWrapper.GetComponent<PlacedBuilding>();
                    hexCell.placedBuilding = placedBuilding;
                    if (placedBuilding != null)
                    {
                        placedBuilding.OnPlaced();
                    }
                    
                    // Placeables under the object are removed and the preview's placeable is reset
                    // for local placements.
                    var placeable = builtObjectWrapper.GetComponent<Placeable>();
                    DestroyPlaceables(placeable, new List<HexCell>{hexCell}, byOtherPlayer);

                    if (byOtherPlayer)
                    {
                        if (currentBuildingData != null)
                        {
                            onChangesByOtherPlayer?.Invoke(currentBuildingData.Value.building);
                        }
                    }

                    // A feature on the cell counts into the player's stats and is cleared.
                    // Destroying a feature object other than a tree marks the props for a redraw.
                    bool repaintProps = false;
                    if (hexCell.CurrentFeatureType != HexCellFeature.None)
                    {
                        localPlayer.AddGameStats(hexCell.CurrentFeatureType);
                        hexCell.SetCurrentFeature(HexCellFeature.None);
                        if (hexCell.featureObject != null)
                        {
                            Destroy(hexCell.featureObject);
                            hexCell.featureObject = null;
                            if (hexCell.FeatureType != HexCellFeature.Tree)
                            {
                                repaintProps = true;
                            }
                        }
                    }

                    // A biome change redraws the cell anyway, so an explicit prop redraw is only
                    // needed when the biome stays the same.
                    if (changedMapBiome != HexCellBiome.None)
                    {
                        if (hexCell.CurrentBiome != changedMapBiome)
                        {
                            HexMapEditor.SetCurrentBiomeStatic(hexCell, changedMapBiome);
                        }
                        else if (repaintProps)
                        {
                            HexMapEditor.RedrawPropsStatic(hexCell);
                        }
                    }
                    else if (repaintProps)
                    {
                        HexMapEditor.RedrawPropsStatic(hexCell);
                    }

                    return placedBuilding;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Spawns a marker or ping, at water height on underwater cells. Only markers are stored on
        /// the cell (placedMarker); pings are not linked to any cell.
        /// </summary>
        private PlacedBuilding PlaceMarkerOrPing(HexCell hexCell, GameObject prefab, bool isMarker, bool byOtherPlayer = false)
        {
            Vector3 position;
            if (hexCell.IsUnderwater)
            {
                position = new Vector3(hexCell.Position.x, hexCell.WaterLevel * 2 - 0.1f, hexCell.Position.z);
            }
            else
            {
                position = hexCell.Position;
            }
            
            if (prefab != null)
            {
                var builtObjectWrapper = ObjectPool.Spawn(prefab, position, Quaternion.identity, buildingsContainer);
                if (isMarker)
                {
                    hexCell.placedMarker = builtObjectWrapper;
                }

                if (builtObjectWrapper != null)
                {
                    PlacedBuilding placedBuilding = builtObjectWrapper.GetComponent<PlacedBuilding>();
                    if (placedBuilding != null)
                    {
                        placedBuilding.OnPlaced();
                    }

                    if (byOtherPlayer)
                    {
                        if (currentBuildingData != null)
                        {
                            onChangesByOtherPlayer?.Invoke(currentBuildingData.Value.building);
                        }
                    }
                    
                    return placedBuilding;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Moves a cell's marker to the cell's current height, for example after an elevation
        /// change.
        /// </summary>
        public void UpdatePlacedMarkerPosition(HexCell hexCell)
        {
            if (hexCell != null && hexCell.placedMarker != null && hexCell.MapMarkerType != MapMarkerType.None)
            {
                Vector3 position;
                if (hexCell.IsUnderwater)
                {
                    position = new Vector3(hexCell.Position.x, hexCell.WaterLevel * 2 - 0.1f, hexCell.Position.z);
                }
                else
                {
                    position = hexCell.Position;
                }

                hexCell.placedMarker.transform.position = position;
            }
        }

        /// <summary>
        /// Returns an extra model to the pool by its type and restores the cell's original biome.
        /// </summary>
        private void DestroyExtra(HexCell hexCell)
        {
            if (hexCell != null && hexCell.builtObject != null)
            {
                if (hexCell.ExtraType != ExtraCardType.None)
                {
                    ObjectPool.DespawnExtraCardByType(hexCell.builtObject, hexCell.ExtraType, false);
                }
                if (hexCell.CurrentBiome != hexCell.OriginalBiome)
                {
                    HexMapEditor.SetCurrentBiomeStatic(hexCell, hexCell.OriginalBiome);
                }
            }
        }
        
        /// <summary>
        /// Returns the building model to the pool, passing the configured prefab of the stored
        /// variant with the instance, and restores the original biome.
        /// </summary>
        private void DestroyBuilding(HexCell hexCell, BuiltBuilding builtBuilding)
        {
            if (hexCell != null && hexCell.builtObject != null)
            {
                if (hexCell.BuildingType != BuildingType.None)
                {
                    ObjectPool.Despawn(Configurations._configs.buildings.GetBuildingByType(builtBuilding.buildingType).GetWeightedPrefabByIndex(builtBuilding.prefabIndex).prefab, 
                        hexCell.builtObject);
                }
                if (hexCell.CurrentBiome != hexCell.OriginalBiome)
                {
                    HexMapEditor.SetCurrentBiomeStatic(hexCell, hexCell.OriginalBiome);
                }
            }
        }
        
        /// <summary>
        /// Merged building counterpart, using the stored prefab index.
        /// </summary>
        private void DestroyMergedBuilding(HexCell hexCell, BuiltMergedBuilding builtMergedBuilding)
        {
            if (hexCell != null && hexCell.builtObject != null)
            {
                if (hexCell.MergedBuildingType != MergedBuildingType.None)
                {
                    ObjectPool.Despawn(Configurations._configs.mergedBuildings.GetMergedBuildingByType(builtMergedBuilding.buildingType).WeightedPrefabs[builtMergedBuilding.prefabIndex].prefab, 
                        hexCell.builtObject);
                }
                if (hexCell.CurrentBiome != hexCell.OriginalBiome)
                {
                    HexMapEditor.SetCurrentBiomeStatic(hexCell, hexCell.OriginalBiome);
                }
            }
        }

        /// <summary>
        /// Returns the marker model to the pool using the prefab of the cell's marker type.
        /// </summary>
        private void DestroyMapMarker(HexCell hexCell)
        {
            if (hexCell != null && hexCell.placedMarker != null && hexCell.MapMarkerType != MapMarkerType.None)
            {
                ObjectPool.Despawn(Configurations._configs.markers.GetMarkerByType(hexCell.MapMarkerType).Prefab,
                    hexCell.placedMarker);
            }
        }
        
        /// <summary>
        /// After a build, in any state that is running or won: reselect through the callback if
        /// keepBuildingsSelected is on and the turn is still held, then refresh the end-turn
        /// button. SelectBuilding drops the preview if no cards are left.
        /// </summary>
        private void HandleBuildEnd(Action keepSelectedCallback)
        {
            var gameOverState = localPlayer.GetGameOverState();
            if (gameOverState == GameOverState.running || 
                gameOverState == GameOverState.SPWon || 
                gameOverState == GameOverState.ChallengeWon ||
                gameOverState == GameOverState.MPWon)
            {
                if (GameSettings.gameSettings.keepBuildingsSelected && 
                    localPlayer.HasTurn && keepSelectedCallback != null)
                {
                    keepSelectedCallback.Invoke(); 
                }
                UpdateEndCurrentTurnButton();
            }
        }
        
        #endregion
        
        #region GENERAL BUILDING MANAGEMENT
        /// <summary>
        /// Raises the keep to the next upgrade step when exactly one relevant keep exists and that
        /// step is at a higher player level. A variant change swaps the model. Then it sets the
        /// keep level, notifies, forces a new deck offer, records UpgradedKeep and awards the
        /// step's bonus points. New deck or extra slots are announced.
        /// </summary>
        public void UpgradeKeep()
        {
            // Free, VS and Sandbox use the local player's own keeps. Coop uses every keep on the
            // map.
            List<BuiltBuilding> ownKeeps = new List<BuiltBuilding>();
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                ownKeeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(
                    localPlayer.GetPlayerId(), BuildingType.Keep);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                ownKeeps = localPlayer.GetBuiltBuildings().GetAllByType(BuildingType.Keep);
            }
            
            if (ownKeeps.Count == 1)
            {
                var keep = ownKeeps[0];
                KeepUpgradeStep upgrade = localPlayer.GetCurrentKeepUpgradeStep();
                KeepUpgradeStep? nextKeepUpgrade = localPlayer.GetNextKeepUpgradeStep();
                if (nextKeepUpgrade != null)
                {
                    KeepUpgradeStep newUpgrade = nextKeepUpgrade.Value;
                    if (upgrade.playerLevel < newUpgrade.playerLevel)
                    {
                        Debug.LogFormat("GAME: UpgradeKeep {0} -> {1} (variant: {2})", upgrade.keepLevel, newUpgrade.keepLevel, newUpgrade.keepVariant);
                        var performUpgrade = true;
                        
                        // The model is swapped only when the step changes the keep variant. The
                        // first prefab with the new variant is used, or index 0 when none matches.
                        if (upgrade.keepVariant != nextKeepUpgrade.Value.keepVariant)
                        {
                            Building keepBuilding = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep);
                            int prefabIndex = 0;
                            for (int i = 0; i < keepBuilding.WeightedPrefabs.Count; i++)
                            {
                                var keepVariant = keepBuilding.WeightedPrefabs[i];
                                if (keepVariant.buildingVariant == newUpgrade.keepVariant)
                                {
                                    prefabIndex = i;
                                    break;
                                }
                            }
                            // Copy of the stored keep with the new level, prefab and bonus points.
                            var upgradedKeep = new BuiltBuilding(keep);
                            upgradedKeep.upgradeLevel = newUpgrade.keepLevel;
                            upgradedKeep.prefabIndex = prefabIndex;
                            upgradedKeep.points = newUpgrade.additionalPoints;

                            // In Coop a keep already at or above the new level keeps its model and
                            // only records stats.
                            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop &&
                                upgradedKeep.upgradeLevel <= keep.upgradeLevel)
                            {
                                performUpgrade = false;
                            }

                            if (performUpgrade)
                            {
                                RemoveBuiltBuilding(keep, false);
                                List<HexCellData> prevMergeCellDatas;
                                var placedBuilding = PlaceBuilding(upgradedKeep, out prevMergeCellDatas);
                                placedBuilding.OnUpgraded(hexGrid.GetCell(upgradedKeep.coordinates), false);
                                localPlayer.UpgradeBuilding(keep, upgradedKeep);
                            }
                            else
                            {
                                localPlayer.AddGameStats(upgradedKeep.buildingType, upgradedKeep.points);
                            }
                        }

                        localPlayer.SetCurrentKeepLevel(newUpgrade.keepLevel);
                        gameMenu.AddKeepHasBeenUpgradedNotificationEntry(newUpgrade.keepLevel);
                        
                        // A keep upgrade changes the slot counts, so the next offer is rolled
                        // fresh.
                        rollNewRandomDecks = true;
                        lastPlayerAction = new PlayerAction(PlayerAction.PlayerActionType.UpgradedKeep);
                        
                        // Bonus points animate on the keep's cell and end in CheckCurrentState.
                        // Without a model swap, or without bonus points, the state is checked
                        // directly.
                        if (newUpgrade.additionalPoints > 0)
                        {
                            if (performUpgrade)
                            {
                                currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabelAnimated(hexGrid.GetCell(keep.coordinates), PointsLabelBuildingType.SpecialBuilding).SetTotalSpecialPoints(newUpgrade.additionalPoints, ()=> {CheckCurrentState(); });
                                AddPoints(newUpgrade.additionalPoints);
                            }
                            else
                            {
                                CheckGameOverAndCoopState();
                            }
                        }
                        else
                        {
                            CheckGameOverAndCoopState();
                        }
                    }
                    
                    // A new deck slot is announced first; a new extra slot then follows with a
                    // delay. An extra slot on its own is announced immediately.
                    if (newUpgrade.selectableDecks > upgrade.selectableDecks)
                    {
                        gameMenu.ShowDeckSelectionSlotNotice();
                        if (newUpgrade.selectableExtras > upgrade.selectableExtras)
                        {
                            gameMenu.ShowExtraSelectionSlotNoticeWithDelay();
                        }
                    }
                    else if (newUpgrade.selectableExtras > upgrade.selectableExtras)
                    {
                        gameMenu.ShowExtraSelectionSlotNotice();
                    }
                    
                    CheckNewDeckChoice(localPlayer.GetCurrentPoints());
                    gameMenu.SetKeepCurrentProgress(localPlayer.GetCurrentPoints());
                }
            }
            else if (ownKeeps.Count > 1)
            {
                // Several own keeps is logged as an error and nothing is upgraded.
                Debug.LogErrorFormat("GAME: TryUpgradeKeep - Invalid keep count");
            }
        }

        /// <summary>
        /// Moves the camera to the local player's first own keep at the configured zoom. The list
        /// is indexed at 0, so the player needs at least one own keep.
        /// </summary>
        public void FocusKeep()
        {
            BuiltBuilding playerKeep = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.playerData.playerId, BuildingType.Keep)[0];
            HexMapCamera.FocusStatic(hexGrid.GetCell(playerKeep.coordinates).Position, Configurations._configs.buildings.KeepUpgradeZoomLevel);
        }

        #endregion

        #region MARKERS
        /// <summary>
        /// Places a local marker, stores it for the player, plays its build reaction and ends the
        /// selection. With keepMarkersSelected on, the same marker type is selected again.
        /// </summary>
        public void SetMapMarker(HexCell hexCell, MapMarker marker)
        {
            PlacedMapMarker placedMarker = new PlacedMapMarker(localPlayer.GetPlayerId(),
                null, marker.MarkerType, hexCell.Coordinates);
            
            var placedBuilding = PlaceMarker(hexCell, marker);
            localPlayer.AddPlacedMarker(placedMarker);
            
            if (placedBuilding != null)
            {
                placedBuilding.OnBuilt(hexCell);
            }

            DeselectPreview(hexCell);
            MapMarkerPanelVertical.Instance.DeselectAllMarkerButtons();
            if (GameSettings.gameSettings.keepMarkersSelected)
            {
                SelectMapMarker(marker.MarkerType);
            }
        }

        /// <summary>
        /// Places a stored marker by looking up its type and cell.
        /// </summary>
        public PlacedBuilding PlaceMarker(PlacedMapMarker placedMarker, bool byOtherPlayer = false)
        {
            MapMarker marker = Configurations._configs.markers.GetMarkerByType(placedMarker.markerType);
            HexCell hexCell = hexGrid.GetCell(placedMarker.coordinates);
            return PlaceMarker(hexCell, marker, byOtherPlayer);
        }

        /// <summary>
        /// The Remove type only clears the cell's marker and returns null. Any other type replaces
        /// the marker already on the cell.
        /// </summary>
        public PlacedBuilding PlaceMarker(HexCell hexCell, MapMarker marker, bool byOtherPlayer = false)
        {
            if (marker.MarkerType == MapMarkerType.Remove)
            {
                RemoveMarker(hexCell);
                return null;
            }
            
            RemoveMarker(hexCell, byOtherPlayer);
            var placedBuilding = PlaceMarkerOrPing(hexCell, marker.Prefab, true, byOtherPlayer);
            hexCell.SetMapMarker(marker.MarkerType);
            if (byOtherPlayer && placedBuilding != null)
            {
                placedBuilding.OnPlacedMarker(byOtherPlayer);
                placedBuilding.OnPlaced();
            }
            return placedBuilding;
        }
        
        /// <summary>
        /// Removes a stored marker, ignoring None and Remove entries.
        /// </summary>
        public void RemoveMarker(PlacedMapMarker placedMarker, bool byOtherPlayer = false)
        {
            if (placedMarker.markerType != MapMarkerType.None && placedMarker.markerType != MapMarkerType.Remove)
            {
                RemoveMarker(hexGrid.GetCell(placedMarker.coordinates), byOtherPlayer);
            }
        }
        
        /// <summary>
        /// Clears a real marker from a cell: its model, its type and the cell's reference.
        /// </summary>
        public void RemoveMarker(HexCell hexCell, bool byOtherPlayer = false)
        {
            if (hexCell != null && hexCell.MapMarkerType != MapMarkerType.None && 
                hexCell.MapMarkerType != MapMarkerType.Remove)
            {
                DestroyMapMarker(hexCell);
                hexCell.SetMapMarker(MapMarkerType.None);
                hexCell.placedMarker = null;
            }
        }
        #endregion

        #region MARKERS
        /// <summary>
        /// Places a local ping and stores it for the player by coordinates. The marker panel is
        /// reset, and the ping is reselected if keepPingSelected is on.
        /// </summary>
        public void SetMapPing(HexCell hexCell, MapPing ping)
        {
            var placedBuilding = PlacePing(hexCell, ping);
            localPlayer.AddPing(hexCell.Coordinates);
            
            if (placedBuilding != null)
            {
                placedBuilding.OnBuilt(hexCell);
            }
            
            DeselectPreview(hexCell);
            MapMarkerPanelVertical.Instance.DeselectAllMarkerButtons();
            if (GameSettings.gameSettings.keepPingSelected)
            {
                SelectMapMarker(MapMarkerType.Ping);
            }
        }

        /// <summary>
        /// Places a ping model. A null ping places nothing. Another player's ping also plays its
        /// reaction.
        /// </summary>
        public PlacedBuilding PlacePing(HexCell hexCell, MapPing ping, bool byOtherPlayer = false)
        {
            if (ping != null)
            {
                var placedBuilding = PlaceMarkerOrPing(hexCell, ping.Prefab, false, byOtherPlayer);
                if (byOtherPlayer && placedBuilding != null)
                {
                    placedBuilding.OnPlacedPing(byOtherPlayer);
                    placedBuilding.OnPlaced();
                }
                
                return placedBuilding;
            }

            return null;
        }
        
        /// <summary>
        /// Places a ping from stored coordinates, using the configured ping.
        /// </summary>
        public PlacedBuilding PlacePing(HexCoordinates coordinates, bool byOtherPlayer = false)
        {
            MapPing ping = Configurations._configs.markers.MapPing;
            HexCell hexCell = hexGrid.GetCell(coordinates);
            return PlacePing(hexCell, ping, byOtherPlayer);
        }
        #endregion
        
        #region RECYLING
        /// <summary>
        /// Recycles one card of the current selection for its recycle points; Sandbox has no
        /// recycling. A selected extra is handled before a building.
        /// </summary>
        public void TryRecycleCurrent()
        {
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Sandbox)
            {
                if (currentExtraCard != null && currentExtraCard.CardType != ExtraCardType.None)
                {
                    var recyclePoints = Configurations._configs.extraCards
                        .GetExtraByType(currentExtraCard.CardType).RecyclePoints;
                    RecycleExtra(currentExtraCard.CardType, 1, recyclePoints);
                }
                else if(currentBuildingData != null && currentBuildingData.Value.buildingType != BuildingType.None)
                {
                    var recyclePoints = Configurations._configs.buildings
                        .GetBuildingByType(currentBuildingData.Value.buildingType).QualityRecyclePoints;
                    RecycleBuilding(currentBuildingData.Value.buildingType, 1, recyclePoints);
                }
            }
        }
        /// <summary>
        /// Turns building cards into points; keeps can't be recycled. The player's stack is reduced
        /// by the requested count, then count is clamped to what was held. Example: 3 requested, 2
        /// held, 10 points each gives count 2 and 20 points. Recorded for undo.
        /// </summary>
        public void RecycleBuilding(BuildingType building, int count, int recyclePoints)
        {
            if (building != BuildingType.Keep)
            {
                int remainingCount = localPlayer.GetCurrentSelectableBuildingCount(building);
                if (remainingCount > 0)
                {
                    localPlayer.ReduceCurrentSelectableBuilding(building, count);
                    count = Mathf.Min(count, remainingCount);
                    recyclePoints *= count;
                    AddPoints(recyclePoints);
                    lastPlayerAction = new PlayerAction(building, count, recyclePoints);

                    gameMenu.ShowRecyclingNoticeAtCard(building, recyclePoints);
                    // When the menu reports true from reducing the stack, a matching preview is
                    // dropped and the game-over check waits for the counting to finish.
                    if (gameMenu.ReduceBuildingCount(building, count))
                    {
                        currentGame.DeselectCurrentPreviewIfThis(building);
                        CheckAndHandleGameOverStateWhenCountingFinished();
                    }
                }
            }
        }

        /// <summary>
        /// Extra-card counterpart of RecycleBuilding with the same clamp. There is no type
        /// excluded.
        /// </summary>
        public void RecycleExtra(ExtraCardType extra, int count, int recyclePoints)
        {
            int remainingCount = localPlayer.GetCurrentSelectableExtraCardCount(extra);
            if (remainingCount > 0)
            {
                localPlayer.ReduceCurrentSelectableExtraCard(extra, count);
                count = Mathf.Min(count, remainingCount);
                recyclePoints *= count;
                AddPoints(recyclePoints);
                lastPlayerAction = new PlayerAction(extra, count, recyclePoints);
                
                gameMenu.ShowRecyclingNoticeAtCard(extra, recyclePoints);
                if (gameMenu.ReduceExtraCardCount(extra, count))
                {
                    currentGame.DeselectCurrentPreviewIfThis(extra);
                    CheckAndHandleGameOverStateWhenCountingFinished();
                }
            }
        }

        /// <summary>
        /// Ends the game by converting everything left into points. All remaining building and
        /// extra cards are recycled. The keep is upgraded as far as the points allow, scaled by
        /// keepRecycleMultiplier. Every remaining deck selection is spent for its level's budget,
        /// scaled by drawRecycleMultiplier. The menu tallies each part, and the action is recorded
        /// as RecycledGameOver, which disables undo.
        /// </summary>
        public void RecycleAll()
        {
            int recyclePoints = 0;
            
            int buildingRecyclePoints = 0;
            int keepRecyclePoints = 0;
            int deckRecyclePoints = 0;
            gameMenu.InitRecyclePointsAnimation();
            
            // The preview is dropped first because its card stacks are about to be emptied.
            currentGame.DeselectCurrentPreview();
            var remainingBuildingStacks = localPlayer.GetCurrentSelectableBuildings();
            for (int i = 0; i < remainingBuildingStacks.Count; i++)
            {
                var buildingPoints =
                    Configurations._configs.buildings
                        .GetBuildingByType(remainingBuildingStacks[i].buildingType).QualityRecyclePoints *
                    remainingBuildingStacks[i].count;

                gameMenu.ReduceBuildingCount(remainingBuildingStacks[i].buildingType, remainingBuildingStacks[i].count);
                recyclePoints += buildingPoints;
                buildingRecyclePoints += buildingPoints;
                gameMenu.SetRecyclePoints(recyclePoints, buildingRecyclePoints, keepRecyclePoints, deckRecyclePoints);
            }
            
            var remainingExtraStacks = localPlayer.GetCurrentSelectableExtraCards();
            for (int i = 0; i < remainingExtraStacks.Count; i++)
            {
                var extraPoints = Configurations._configs.extraCards
                    .GetExtraByType(remainingExtraStacks[i].cardType).RecyclePoints;
                var points = extraPoints * remainingExtraStacks[i].count;
                
                gameMenu.ReduceExtraCardCount(remainingExtraStacks[i].cardType, remainingExtraStacks[i].count);
                recyclePoints += points;
                // Extra card points are added to the same tally as building points.
                buildingRecyclePoints += points;
                gameMenu.SetRecyclePoints(recyclePoints, buildingRecyclePoints, keepRecyclePoints, deckRecyclePoints);
            }
            
            // The card points are added in one step; the stacks are then emptied.
            AddPoints(buildingRecyclePoints);
            localPlayer.SetCurrentSelectableBuildings(new List<BuildingStack>());
            localPlayer.SetCurrentSelectableExtraCards(new List<CardStack>());

            // Each keep upgrade can add points that enable the next, so this repeats until no
            // upgrade is possible.
            while (localPlayer.CanUpgradeKeep())
            {
                var keepUpgradeStep = localPlayer.GetNextKeepUpgradeStep();
                localPlayer.SetCurrentKeepLevel(keepUpgradeStep.keepLevel);
                // The cast truncates. Example: 155 bonus points at multiplier 0.5 give 77.
                var keepUpgradePoints = (int)(keepUpgradeStep.additionalPoints * GameSettings.gameSettings.keepRecycleMultiplier);
                recyclePoints += keepUpgradePoints;
                keepRecyclePoints += keepUpgradePoints;
                gameMenu.SetRecyclePoints(recyclePoints, buildingRecyclePoints, keepRecyclePoints, deckRecyclePoints);
                AddPoints(keepUpgradePoints);
            }
            
            // Each spent selection adds one level and budget points, which can open more
            // selections or another keep upgrade. The condition is re-evaluated with the new
            // points.
            while (localPlayer.GetNumberOfLeftDeckSelections(localPlayer.GetCurrentPoints()) > 0)
            {
                AddToCurrentLevel();
                int deckBudgetPoints = (int) (GameHelper.GetDeckBudgetForLevel(localPlayer.GetCurrentLevel()) * GameSettings.gameSettings.drawRecycleMultiplier);
                recyclePoints += deckBudgetPoints;
                deckRecyclePoints += deckBudgetPoints;
                gameMenu.SetRecyclePoints(recyclePoints, buildingRecyclePoints, keepRecyclePoints, deckRecyclePoints);
                AddPoints(deckBudgetPoints);

                if (localPlayer.CanUpgradeKeep())
                {
                    var keepUpgradeStep = localPlayer.GetNextKeepUpgradeStep();
                    localPlayer.SetCurrentKeepLevel(keepUpgradeStep.keepLevel);
                    var keepUpgradePoints = (int)(keepUpgradeStep.additionalPoints * GameSettings.gameSettings.keepRecycleMultiplier);
                    recyclePoints += keepUpgradePoints;
                    keepRecyclePoints += keepUpgradePoints;
                    gameMenu.SetRecyclePoints(recyclePoints, buildingRecyclePoints, keepRecyclePoints, deckRecyclePoints);
                    AddPoints(keepUpgradePoints);
                }
            }
            
            lastPlayerAction = new PlayerAction(PlayerAction.PlayerActionType.RecycledGameOver);
            Debug.LogFormat("GAME: recycled all -> points: {0}", recyclePoints);
            CheckAndHandleGameOverStateWhenCountingFinished();
        }
        #endregion
        
        #region POINTS AND RANGE ANIMATIONS
        
        /// <summary>
        /// Shows and awards a merged building's points reward. The label sits at the mean position
        /// of the center and its existing formation neighbours; example: two cells at x 0 and x 2
        /// put it at x 1. Returns that position, or Vector3.zero when there is no points reward.
        /// </summary>
        private Vector3 AddMergedBuildingPoints(MergedBuilding mergedBuilding, MergedBuildingFormationOnMap formationOnMap)
        {
            if (mergedBuilding.PointsReward > 0)
            {
                var pointsLabel = currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabelAnimated(formationOnMap.centerCell, PointsLabelBuildingType.SpecialBuilding);
                pointsLabel.SetTotalSpecialPoints(mergedBuilding.PointsReward, ()=> {  CheckCurrentState(); });

                Vector3 positionSum = formationOnMap.centerCell.Position;
                int cellCount = 1;
                foreach (var dir in (HexDirection[])Enum.GetValues(typeof(HexDirection)))
                {
                    if (formationOnMap.formation.outerElements[(int) dir].IsValidElement())
                    {
                        HexCell neighbor = formationOnMap.centerCell.GetNeighbor(dir);
                        
                        if (neighbor != null)
                        {
                            positionSum += neighbor.Position;
                            cellCount++;
                        }
                    }
                }

                var mergedBuildingPostion = positionSum / cellCount;
                pointsLabel.SetCustomPosition(mergedBuildingPostion);
                
                AddPoints(mergedBuilding.PointsReward);
                return mergedBuildingPostion;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Prepares the range point labels that animate when a build lands. With
        /// InternalUpdatePreview it uses previewRangeCoordinates and skips the built cell and cells
        /// without range points; otherwise PreviewSystem does it.
        /// </summary>
        private void PreparePointsRangeAnimation(HexCell hexCell, int range)
        {
            if (InternalUpdatePreview)
            {
                for (int i = 0; i < previewRangeCoordinates.Count; i++)
                {
                    var cell = hexGrid.GetCell(previewRangeCoordinates[i]);
                    var cellPointsLabel = gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(cell);
                    if (cell != hexCell && cellPointsLabel.HasRangePoints)
                    {
                        cellPointsLabel.PrepareRangeLabelAnimation(cell, hexCell);
                    }
                }
            }
            else
            {
                PreviewSystem.SetAnimatedRangeLabelsOnBuild(hexCell);
            }
        }

        /// <summary>
        /// Starts the built cell's points label with its total and breakdown. CheckCurrentState
        /// runs when it finishes.
        /// </summary>
        private void StartPointsAnimation(HexCell hexCell, int range, int totalPoints, int biomePoints = 0, int basePoints = 0, int qualityPoints = 0)
        {
            currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabelAnimated(hexCell, PointsLabelBuildingType.Building).SetTotalPoints(totalPoints, range, biomePoints, basePoints, qualityPoints, ()=> {CheckCurrentState(); });
        }
        
        /// <summary>
        /// Range above 0 spawns the reach animation, which reports back through
        /// OnHexCellPointsReached and OnRangeAnimationComplete. Range 0 reports straight away.
        /// </summary>
        private void StartReachAnimation(HexCell hexCell, int range)
        {
            if (range > 0)
            {
                var rangeAnimation = Instantiate(pointsAndReachAnimation, hexCell.Position, Quaternion.identity);
                rangeAnimation.StartAnimation(hexCell, range, OnHexCellPointsReached, OnRangeAnimationComplete);
            }
            else
            {
                OnHexCellPointsReached(hexCell, 0);
            }
        }

        /// <summary>
        /// Plays the prepared range labels on the cells returned by GetCellCoordsOfRange(range)
        /// around the built cell and sums their range points. With countBuildingPointsWithRange,
        /// that sum is added to the built cell's label.
        /// </summary>
        private void OnHexCellPointsReached(HexCell hexCell, int range)
        {
            int rangePoints = 0;
            if (range > 0)
            {
                var onRangeCoordinates = hexCell.GetCellCoordsOfRange(range);

                foreach (var coordinate in onRangeCoordinates)
                {
                    var cell = hexGrid.GetCell(coordinate);
                    if (cell != null && cell != hexCell)
                    {
                        PointsRangeLabelAnimated cellPointsLabel = gameMenu.inWorldUiPoolingSystem.GetExistingPooledPointsRangeLabelAnimated(cell, hexCell);

                        if (cellPointsLabel != null && cellPointsLabel.HasRangePoints)
                        {
                            cellPointsLabel.PlayAnimations();
                            rangePoints += cellPointsLabel.RangePoints;
                        }
                    }
                }
            }

            if (GameSettings.gameSettings.countBuildingPointsWithRange)
            {
                PointsLabelAnimated buildingPointsLabelAnimated =
                    gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabelAnimated(hexCell, PointsLabelBuildingType.Building);
                buildingPointsLabelAnimated.AddAnimationRangePoints(rangePoints);
            }
        }

        /// <summary>
        /// Tells the built cell's points label to finish counting, if that label still exists.
        /// </summary>
        private void OnRangeAnimationComplete(HexCell builtCell)
        {
             PointsLabelAnimated buildingPointsLabelAnimated =
                gameMenu.inWorldUiPoolingSystem.GetExistingPooledPointsLabelAnimated(builtCell, PointsLabelBuildingType.Building);
            if (buildingPointsLabelAnimated != null)
            {
                buildingPointsLabelAnimated.FinishCountingAnimationPoints();    
            }
        }
        
        #endregion

        /// <summary>
        /// Updates the multiplayer scoreboard entry for a player. VS also passes whether that
        /// player can no longer build.
        /// </summary>
        public void OnPlayerPointsChanged(NetworkPlayer player, int currentPoints, int previousDeckThreshhold = 0, int currentDeckThreshhold = 0)
        {
            Debug.LogFormat("GAME - OnPlayerPointsChanged: {0}, {1}", player.GetPlayerDisplayName(), currentPoints);
            
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                gameMenu.CreateOrUpdatePlayersPoints(player.playerData, player.playerGameData, currentPoints, 
                    player.isLocalPlayer, player.cannotBuildMultiplayer);
            }
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                gameMenu.CreateOrUpdatePlayersPoints(player.playerData, player.playerGameData, currentPoints, player.isLocalPlayer);
            }
        }
        
        /// <summary>
        /// Adds a delta to the current points. Example: 120 plus 30 calls SetPoints(150). Negative
        /// deltas are used by undo.
        /// </summary>
        public void AddPoints(int points, Action callback = null)
        {
            int points_sum = localPlayer.GetCurrentPoints() + points;
            SetPoints(points_sum, callback);
        }
        
        /// <summary>
        /// Sets the local points, with no effect in Sandbox. It reports the difference to
        /// GameManager, updates the display (passing callback on), then re-checks the keep upgrade
        /// and the deck offer. Crossing the minimum deck points forces a fresh offer.
        /// </summary>
        public void SetPoints(int points, Action callback = null)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                return;
            }
            
            // The difference is computed before the points change. Example: setting 150 from 120
            // reports +30.
            GameManager.AddNewPoints(points - localPlayer.GetCurrentPoints());
            // Whether the minimum was reached is captured before the change, so only a transition
            // from below to at-or-above triggers the reroll.
            bool hasReachedMinDecksLevel = localPlayer.HasReachedMinDeckPoints();
            localPlayer.SetPoints(points);
            gameMenu.SetCurrentPoints(localPlayer.GetCurrentPoints(), true, callback);
           
            CheckNewDeckChoice(points);
            CheckAllowNewDeckSelection(points);
            if (localPlayer.HasReachedMinDeckPoints() && !hasReachedMinDecksLevel)
            {
                rollNewRandomDecks = true;
            }
        }
        
        /// <summary>
        /// Adds levels on top of the current level, one by default.
        /// </summary>
        public void AddToCurrentLevel(int levels = 1)
        {
            int level_sum = localPlayer.GetCurrentLevel() + levels;
            SetCurrentLevel(level_sum);
        }

        /// <summary>
        /// Every level change also copies the current keep level into the previous keep level.
        /// </summary>
        public void SetCurrentLevel(int level)
        {
            localPlayer.SetCurrentLevel(level);
            localPlayer.SetPreviousKeepLevel(localPlayer.GetCurrentKeepLevel());
        }
        #region UNDO

        /// <summary>
        /// Single-step undo for Challenge and Free (when enabled in settings) and for Sandbox. It
        /// drops any preview, reverses the last action by type, notifies with the undone action and
        /// clears lastPlayerAction, which turns undo off until the next action. After game over the
        /// setter ignores the clearing.
        /// </summary>
        public void UndoLastPlayerAction()
        {
            if ((GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge && GameSettings.gameSettings.enableUndoInChallenges) ||
                ((GameData.loadedData.GetCurrentGameMode() == GameMode.Free && GameSettings.gameSettings.enableUndoInFreePlay) ||
                 GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox))
            {
                if (currentPreview != null)
                {
                    DeselectPreview(currentPreview.hexCell);   
                }

                // Action types without a case here are ignored. UpdateUndoButtonState keeps the
                // button disabled for them.
                switch (lastPlayerAction.actionType)
                {
                    case PlayerAction.PlayerActionType.Built:
                        UndoLastPlayerBuildAction(lastPlayerAction);
                        break;
                    case PlayerAction.PlayerActionType.BuiltAndMerged:
                        UndoLastPlayerBuildAndMergeAction(lastPlayerAction);
                        break;
                    case PlayerAction.PlayerActionType.UsedExtra:
                        UndoLastPlayerUsedExtraAction(lastPlayerAction);
                        break;
                    case PlayerAction.PlayerActionType.RecycledBuilding:
                        UndoLastPlayerRecycledBuildingAction(lastPlayerAction);
                        break;
                    case PlayerAction.PlayerActionType.RecycledExtra:
                        UndoLastPlayerRecycledExtraAction(lastPlayerAction);
                        break;
                }
                // Uses the backing field because the action is still stored at this point.
                onUndoPlayerAction?.Invoke(_lastPlayerAction);
                lastPlayerAction = null;
            }
        }

        /// <summary>
        /// Reverses a building placement. The own building at the action's cell is found (last
        /// match), its stats, record and model removed, and the cells restored from the build-time
        /// snapshots. Then the points and the card are given back, and in Free mode the deck
        /// progress is reduced.
        /// </summary>
        private void UndoLastPlayerBuildAction(PlayerAction playerAction)
        {
            var type = (BuildingType) playerAction.enumIndex;
            var builtBuildings = localPlayer.GetOwnBuiltBuildings();
            BuiltBuilding? builtBuilding = null;
            for (int i = 0; i < builtBuildings.Count; i++)
            {
                var dataBuilding = builtBuildings[i];
                if (dataBuilding.coordinates.Equals(playerAction.cell.Coordinates))
                {
                    builtBuilding = builtBuildings[i];
                }
            }
            
            if (builtBuilding != null)
            {
                localPlayer.RemoveGameStats(builtBuilding.Value.buildingType, playerAction.points);
                localPlayer.RemoveBuiltBuilding(builtBuilding.Value, false);
                RemoveBuiltBuilding(builtBuilding.Value, false);
                
                // Several snapshots mean a range-1 keep footprint. Each cell gets its biome back,
                // and its elevation if it changed, together with its feature and the stats for
                // that feature.
                if (playerAction.prevCellDatas != null && playerAction.prevCellDatas.Count > 1)
                {
                    for (int i = 0; i < playerAction.prevCellDatas.Count; i++)
                    {
                        var cell = hexGrid.GetCell(playerAction.prevCellDatas[i].coordinates);
                        cell.builtObjectId = "";
                        cell.SetBuilding(BuildingType.None);
                        cell.CurrentBiome = playerAction.prevCellDatas[i].currentBiome;
                        if (cell.Elevation != playerAction.prevCellDatas[i].elevation)
                        {
                            if (playerAction.prevCellDatas[i].currentFeatureType != HexCellFeature.None)
                            {
                                localPlayer.RemoveGameStats(playerAction.prevCellDatas[i].featureType);
                                cell.SetCurrentFeature(playerAction.prevCellDatas[i].currentFeatureType);
                            }
                            HexMapEditor.SetElevationStatic(cell, playerAction.prevCellDatas[i].elevation);
                        }
                        else
                        {
                            hexGrid.RepaintAllTransitions(cell);
                            if (playerAction.prevCellDatas[i].currentFeatureType != HexCellFeature.None)
                            {
                                localPlayer.RemoveGameStats(playerAction.prevCellDatas[i].currentFeatureType);
                                HexMapEditor.SetCurrentFeatureStatic(cell, playerAction.prevCellDatas[i].currentFeatureType);
                            }
                            else
                            {
                                HexMapEditor.RedrawPropsStatic(cell);
                            }
                        }
                    }
                }
                else if (playerAction.prevCellDatas != null && playerAction.prevCellDatas.Count == 1)
                {
                    // A single snapshot restores only the built cell's biome and feature.
                    if (playerAction.cell.CurrentBiome != playerAction.prevCellDatas[0].currentBiome)
                    {
                        playerAction.cell.CurrentBiome = playerAction.prevCellDatas[0].currentBiome;
                        hexGrid.RepaintAllTransitions(playerAction.cell);
                    }

                    if (playerAction.prevCellDatas[0].currentFeatureType != HexCellFeature.None)
                    {
                        HexMapEditor.SetCurrentFeatureStatic(playerAction.cell, playerAction.prevCellDatas[0].currentFeatureType);
                        localPlayer.RemoveGameStats(playerAction.prevCellDatas[0].currentFeatureType);
                    }
                    else
                    {
                        HexMapEditor.SetCurrentFeatureStatic(playerAction.cell, HexCellFeature.None);
                        HexMapEditor.RedrawPropsStatic(playerAction.cell);
                    }
                }
                

                // Undoing a keep resets the keep controls and lowers the keep level by one.
                if (type == BuildingType.Keep)
                {
                    gameMenu.SetKeepUpgradeButtonActive(false);
                    gameMenu.SetKeepProgress(0);
                    gameMenu.SetKeepLevelButton(0);
                    localPlayer.SetCurrentKeepLevel(localPlayer.GetCurrentKeepLevel() - 1);
                    gameMenu.inWorldUiPoolingSystem.GetPooledBuildingButton(playerAction.cell).HidePooledObject();
                }
            }
            // Points and the card are returned even if no matching building record was found.
            AddPoints(-1 * playerAction.points);
            AddBuilding(type);
            onPlayerUndoBuilding?.Invoke(Configurations._configs.buildings.GetBuildingByType(type), playerAction.points);
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                Building building = Configurations._configs.buildings.GetBuildingByType(type);
                CheckNewlyUnlockedBuildings(building, -1 * playerAction.points);
            }
        }

        /// <summary>
        /// Reverses a build that completed a merge. Rewards are taken back at once. The covered
        /// cells are restored from their snapshots through editor callbacks, and once the chosen
        /// cell finishes, the previous buildings are placed again and the build itself is undone.
        /// </summary>
        private void UndoLastPlayerBuildAndMergeAction(PlayerAction playerAction)
        {
            BuiltMergedBuilding? builtMergedBuilding = null;
            var builtMergedBuildings = localPlayer.GetOwnBuiltMergedBuildings();
            for (int i = 0; i < builtMergedBuildings.Count; i++)
            {
                var builtMergedBuilding_ = builtMergedBuildings[i];
                if (builtMergedBuilding_.mergedBuildingId.Equals(playerAction.cell.builtObjectId))
                {
                    builtMergedBuilding = builtMergedBuildings[i];
                }
            }
            if (builtMergedBuilding != null)
            {
                var buildingType = (BuildingType) playerAction.enumIndex;
                var mergedBuildingType = builtMergedBuilding.Value.buildingType;

                MergedBuilding mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType);
                // Points, extra cards and building cards granted by the merge are removed through
                // negative amounts.
                AddPoints(-1 * mergedBuilding.PointsReward);
                for (int i = 0; i < mergedBuilding.ExtraCardReward.Count; i++)
                {
                    AddExtra(mergedBuilding.ExtraCardReward[i].cardType, -1 * mergedBuilding.ExtraCardReward[i].count);
                }
                for (int i = 0; i < mergedBuilding.BuildingReward.Count; i++)
                {
                    AddBuilding(mergedBuilding.BuildingReward[i].buildingType, -1 * mergedBuilding.BuildingReward[i].count);
                }
                DestroyMergedBuilding(playerAction.cell, builtMergedBuilding.Value);
                
                // Final step, run once after terraforming. It re-places every building the merge
                // absorbed (except on the built cell, whose building is undone), removes stats and
                // the merged record, and takes back the build points and card.
                Action onAllTerraformedCellsUpdatedAction = () =>
                {
                    Debug.LogFormat("%%% ON ALL CELLS UPDATED ACTION");
                    for (int i = 0; i < playerAction.prevBuiltBuildings.Count; i++)
                    {
                        BuiltBuilding? prevBuiltBuilding = playerAction.prevBuiltBuildings[i];
                        if (prevBuiltBuilding != null)
                        {
                            var cell = hexGrid.GetCell(prevBuiltBuilding.Value.coordinates);
                            
                            cell.SetMergedBuilding(MergedBuildingType.None);
                            hexGrid.RepaintAllTransitions(cell);

                            if (!cell.Coordinates.Equals(playerAction.cell.Coordinates))
                            {
                                cell.builtObjectId = prevBuiltBuilding.Value.buildingId;
                                cell.SetBuilding(prevBuiltBuilding.Value.buildingType);

                                List<HexCellData> cellDatas;
                                PlaceBuilding(prevBuiltBuilding.Value, out cellDatas);
                                
                                localPlayer.AddBuiltBuilding(prevBuiltBuilding.Value, false, false);
                            }
                        }
                    }
                    
                    localPlayer.RemoveGameStats(buildingType, playerAction.points);
                    localPlayer.RemoveGameStats(mergedBuildingType);
                    localPlayer.RemoveBuiltMergedBuilding(builtMergedBuilding.Value, false);

                    AddPoints(-1 * playerAction.points);
                    AddBuilding(buildingType);
                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                    {
                        Building building = Configurations._configs.buildings.GetBuildingByType(buildingType);
                        CheckNewlyUnlockedBuildings(building, -1 * playerAction.points);
                    }
                };
                
                List<HexCell> cells = new List<HexCell>();
                if (playerAction.prevCellDatas.Count > 0)
                {
                    // Index of the last snapshot whose elevation differs, or 0 when none does.
                    // Example: snapshots [center, n1, n2, reward] with n1 and n2 changed give 2,
                    // so n2's completion runs the final step.
                    int highestTerraformedCell = 0;

                    for (int i = 0; i < playerAction.prevCellDatas.Count; i++)
                    {
                        HexCell cell = hexGrid.GetCell(playerAction.prevCellDatas[i].coordinates);
                        cells.Add(cell);
                        HexCellData prevCellData = playerAction.prevCellDatas[i];

                        if (cell.Elevation != prevCellData.elevation)
                        {
                            highestTerraformedCell = i;
                        }
                    }

                    for (int i = 0; i < playerAction.prevCellDatas.Count; i++)
                    {
                        HexCell cell = cells[i];
                        HexCellData prevCellData = playerAction.prevCellDatas[i];

                        // A Demolition extra that sat on a cell before the merge is placed again
                        // once that cell is restored.
                        Action onCellUpdatedAction = () =>
                        {
                            if (prevCellData.extraType == ExtraCardType.Demolition)
                            {
                                localPlayer.RemoveGameStats(prevCellData.extraType);
                                
                                BuiltExtra builtExtra = new BuiltExtra(localPlayer.GetPlayerId(), null, 
                                    ExtraCardType.Demolition, 0, currentRotation, cell.Coordinates);
                                PlaceExtra(builtExtra);
                            }
                        };

                        Action doAfterCellUpdate = onCellUpdatedAction;
                        if (i == highestTerraformedCell)
                        {
                            doAfterCellUpdate = () =>
                            {
                                onCellUpdatedAction.Invoke();
                                onAllTerraformedCellsUpdatedAction.Invoke();
                            };
                        }
                        
                        // Biome is set directly; elevation, feature and blocker changes go through
                        // editor calls whose last callback is doAfterCellUpdate.
                        cell.CurrentBiome = prevCellData.currentBiome;
                        if (cell.Elevation != prevCellData.elevation)
                        {
                            if (cell.CurrentFeatureType != prevCellData.currentFeatureType)
                            {
                                // The built cell's feature stats are handled by the final step, so
                                // they are skipped here.
                                if (cell != playerAction.cell)
                                {
                                    localPlayer.RemoveGameStats(prevCellData.currentFeatureType);
                                }
                                HexMapEditor.SetElevationStatic(cell, prevCellData.elevation, false, () =>
                                {
                                    HexMapEditor.SetCurrentFeatureStatic(cell, prevCellData.currentFeatureType, 0, 
                                        null, doAfterCellUpdate);
                                });
                            }
                            else if (cell.BlockerType != prevCellData.blockerType)
                            {
                                // A cell whose blocker must return is unmarked as merged before
                                // its blocker is restored.
                                cell.SetMergedBuilding(MergedBuildingType.None);
                                HexMapEditor.SetElevationStatic(cell, prevCellData.elevation, false, () =>
                                {
                                    HexMapEditor.SetBlockerStatic(cell, prevCellData.blockerType, default(HexDirection?), 
                                        null, doAfterCellUpdate);
                                });
                            }
                            else
                            {
                                HexMapEditor.SetElevationStatic(cell, prevCellData.elevation, false, 
                                    doAfterCellUpdate);
                            }
                        }
                        else
                        {
                            // Cells at the right elevation are repainted first, and the feature or
                            // blocker is restored in the repaint's callback.
                            if (cell.CurrentFeatureType != prevCellData.currentFeatureType)
                            {
                                hexGrid.RepaintAllTransitions(cell, true, () =>
                                {
                                    if (cell != playerAction.cell)
                                    {
                                        localPlayer.RemoveGameStats(prevCellData.currentFeatureType);
                                    }
                                    HexMapEditor.SetCurrentFeatureStatic(cell, prevCellData.currentFeatureType, 0, 
                                        null, doAfterCellUpdate);
                                });
                            }
                            else if (cell.BlockerType != prevCellData.blockerType)
                            {
                                cell.SetMergedBuilding(MergedBuildingType.None);
                                hexGrid.RepaintAllTransitions(cell, true, () =>
                                {
                                    HexMapEditor.SetBlockerStatic(cell, prevCellData.blockerType, default(HexDirection?), 
                                        null, doAfterCellUpdate);
                                });
                            }
                            else
                            {
                                hexGrid.RepaintAllTransitions(cell, true, 
                                    doAfterCellUpdate);
                            }
                        }
                    }
                }
                else
                {
                    // Without snapshots the final step runs directly.
                    onAllTerraformedCellsUpdatedAction.Invoke();
                }
            }
        }
        
        /// <summary>
        /// Reverses an extra card use. Points, the card and its stats are given back, then its
        /// effect is undone by type from the action's snapshot and saved buildings.
        /// </summary>
        private void UndoLastPlayerUsedExtraAction(PlayerAction playerAction)
        {
            var type = (ExtraCardType) playerAction.enumIndex;
            var mergedBuilding = playerAction.prevBuiltMergedBuilding;
            
            AddPoints(-1 * playerAction.points);
            AddExtra(type);
            localPlayer.RemoveGameStats(type);
            switch (type)
            {
                // Demolition re-places the removed building with its biome and no feature, and
                // stores it again.
                case ExtraCardType.Demolition:
                    BuiltBuilding? building = playerAction.prevBuiltBuildings.Count > 0
                        ? playerAction.prevBuiltBuildings[0]
                        : (BuiltBuilding?)null;
                    if (building != null)
                    {
                        var building_ = Configurations._configs.buildings.GetBuildingByType(building.Value.buildingType);
                        localPlayer.RemoveGameStats(building_.BuildingType);
                        List<HexCellData> cs;
                        PlaceBuilding(building.Value, out cs);
                        if (playerAction.cell.CurrentBiome != building_.ChangedMapBiome)
                        {
                            HexMapEditor.SetCurrentBiomeStatic(playerAction.cell, building_.ChangedMapBiome);
                        }
                        HexMapEditor.SetCurrentFeatureStatic(playerAction.cell, HexCellFeature.None);
                        localPlayer.AddBuiltBuilding(building.Value, false, false);
                    }
                    break;
                    
                // Streets re-places the removed merged building without a build reaction and
                // stores it again.
                case ExtraCardType.Streets:
                    if (mergedBuilding != null)
                    {
                        var mergedBuilding_ = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuilding.Value.buildingType);
                        localPlayer.RemoveGameStats(mergedBuilding_.MergedBuildingType);
                        List<BuiltBuilding> listOfBuildings;
                        List<HexCellData> cs;
                        PlaceMergedBuilding(mergedBuilding.Value, out listOfBuildings, out cs, false);
                        localPlayer.AddBuiltMergedBuilding(mergedBuilding.Value, false);
                    }
                    break;

                // Elevation changes are undone from the snapshot's elevation.
                case ExtraCardType.Wheel:
                case ExtraCardType.Explosion:
                    HexMapEditor.SetElevationStatic(playerAction.cell, playerAction.prevCellDatas[0].elevation, false);
                    break;
                
                // Capsule takes back the granted building card.
                case ExtraCardType.Capsule:
                    AddBuilding(playerAction.cell.BuildingType, -1);
                    break;
                
                // These extras restore the snapshot's biome and feature.
                case ExtraCardType.Clearing:
                case ExtraCardType.Canal:
                case ExtraCardType.Oasis:
                case ExtraCardType.Hill:
                case ExtraCardType.Mountain:
                case ExtraCardType.Vulcano:
                case ExtraCardType.GhostTown:
                case ExtraCardType.Antenna:
                case ExtraCardType.Fish:
                case ExtraCardType.Bird:
                    if (playerAction.cell.CurrentBiome != playerAction.prevCellDatas[0].currentBiome)
                    {
                        HexMapEditor.SetCurrentBiomeStatic(playerAction.cell, playerAction.prevCellDatas[0].currentBiome);
                    }
                    HexMapEditor.SetCurrentFeatureStatic(playerAction.cell, playerAction.prevCellDatas[0].currentFeatureType);
                    break;
                
                // These also restore the blocker when it differs.
                case ExtraCardType.Blasting:
                case ExtraCardType.River:
                case ExtraCardType.Lake:
                    if (playerAction.cell.CurrentBiome != playerAction.prevCellDatas[0].currentBiome)
                    {
                        HexMapEditor.SetCurrentBiomeStatic(playerAction.cell, playerAction.prevCellDatas[0].currentBiome);
                    }
                    if (playerAction.cell.BlockerType != playerAction.prevCellDatas[0].blockerType)
                    {
                        HexMapEditor.SetBlockerStatic(playerAction.cell, playerAction.prevCellDatas[0].blockerType);
                    }
                    HexMapEditor.SetCurrentFeatureStatic(playerAction.cell, playerAction.prevCellDatas[0].currentFeatureType);
                    break;
            }
        }
        
        /// <summary>
        /// Takes back the recycle points and returns the recycled count of building cards.
        /// </summary>
        private void UndoLastPlayerRecycledBuildingAction(PlayerAction playerAction)
        {
            var type = (BuildingType)playerAction.enumIndex;

            AddPoints(-1 * playerAction.points);
            AddBuilding(type, playerAction.count);
        }

        /// <summary>
        /// Same for extra cards.
        /// </summary>
        private void UndoLastPlayerRecycledExtraAction(PlayerAction playerAction)
        {
            var type = (ExtraCardType)playerAction.enumIndex;
            
            AddPoints(-1 * playerAction.points);
            AddExtra(type, playerAction.count);
        }

        /// <summary>
        /// Enables undo only in the modes UndoLastPlayerAction accepts, and only for the five
        /// reversible action types. A null action or any other type (deck choice, keep upgrade,
        /// game over, recycled all) leaves it disabled.
        /// </summary>
        private void UpdateUndoButtonState()
        {
            bool interactable = false;
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge && GameSettings.gameSettings.enableUndoInChallenges ||
                (GameData.loadedData.GetCurrentGameMode() == GameMode.Free && GameSettings.gameSettings.enableUndoInFreePlay ||
                 GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox))
            {
                if (lastPlayerAction != null)
                {
                    switch (lastPlayerAction.actionType)
                    {
                        case PlayerAction.PlayerActionType.Built:
                        case PlayerAction.PlayerActionType.BuiltAndMerged:
                        case PlayerAction.PlayerActionType.UsedExtra:
                        case PlayerAction.PlayerActionType.RecycledBuilding:
                        case PlayerAction.PlayerActionType.RecycledExtra:
                            interactable = true;
                            break;
                        case PlayerAction.PlayerActionType.RecycledGameOver:
                            interactable = false;
                            break;
                    }
                }
            }
            gameMenu.SetUndoInteractable(interactable);
        }
        
        #endregion

        #region MAP_RATING

        /// <summary>
        /// Returns 100 × (first − fourth) / first over GetCellCount's outputs. The local named
        /// totalCellCount receives the same first output that OnMapCreationCompleted stores as
        /// buildableCells, and takenCellCount receives the fourth. Example: 200 and 50 give 75. The
        /// division is in float, so a first count of 0 yields a non-finite value rather than an
        /// exception.
        /// </summary>
        public float GetCoverage()
        {
            int totalCellCount = 0;
            int unbuildableCellCount = 0;
            int unbuildableLandCellCount = 0;
            int unbuildableWaterCellCount = 0;
            int takenCellCount = 0;
            int plainsCellCount = 0;
            int hillCellCount = 0;
            int mountainCellCount = 0;
            int anomalyCellCount = 0;
            
            hexGrid.GetCellCount(out totalCellCount, out unbuildableCellCount, out unbuildableLandCellCount, 
                out takenCellCount, out unbuildableWaterCellCount, out plainsCellCount, 
                out hillCellCount, out mountainCellCount, out anomalyCellCount);
            float coverage = 100 * ((totalCellCount - takenCellCount) / (float) totalCellCount);
            return coverage;
        }
        #endregion

        #region NOTIFICATION

        /// <summary>
        /// Stores a notification entry on the local player, so it is kept with the player's state.
        /// </summary>
        public void AddNotificationEntryData(NotificationEntryData notificationEntryData)
        {
            localPlayer.AddNotificationEntryData(notificationEntryData);
        }

        public List<NotificationEntryData> GetNotificationEntryData()
        {
            return localPlayer.GetNotificationEntryData();
        }
        #endregion

        #region MULTIPLAYER
        
        /// <summary>
        /// Coop side effects of another player's building. A newly placed keep sets the keep level
        /// from the current step. The building's points are added, and its deck progresses by
        /// points or value. The full unlock logic runs only when the deck is unlocked locally;
        /// otherwise the level is raised silently.
        /// </summary>
        void DoCoopBuiltBuildingAction(Building building, BuiltBuilding builtBuilding, bool isUpgrade = false)
        {
            if (builtBuilding.buildingType == BuildingType.Keep && !isUpgrade)
            {
                var keepUpgrade = currentMapInfo.GetKeepUpgradeStepByKeepLevel(localPlayer.GetCurrentKeepLevel());
                localPlayer.SetCurrentKeepLevel(keepUpgrade.keepLevel);
                gameMenu.SetKeepFocusButton();
            }
            
            AddPoints(builtBuilding.points);
            CheckGameOverAndCoopState();
            if (building.MainBuildingInDeck != DeckType.None)
            {
                int increasedPoints;
                if (GameSettings.gameSettings.useBuildingPointsInsteadOfValueForDeckLeveling)
                {
                    increasedPoints = builtBuilding.points;
                }
                else
                {
                    increasedPoints = Configurations._configs.buildings.GetPointsByBuildingValue(building.BuildingValue);
                }

                if (localPlayer.GetUnlockedDecks().Contains(building.MainBuildingInDeck))
                {
                    CheckNewlyUnlockedBuildings(building, increasedPoints);    
                }
                else
                {
                    localPlayer.IncreaseDeckLevel(building, increasedPoints);
                }
            }
        }
        
        /// <summary>
        /// Passes the new player list to the menu in multiplayer.
        /// </summary>
        public void OnPlayersListChanged(List<NetworkPlayer> players)
        {
            Debug.LogFormat("GAME - OnPlayersListChanged");

            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                gameMenu.UpdatePlayers(players);
            }
        }

        /// <summary>
        /// Disables the multiplayer deck, turn and keep controls and hides the in-world upgrade
        /// button on the local player's single own keep.
        /// </summary>
        public void DisableMultiplayerComponents()
        {
            Debug.LogFormat("GAME - DisableMultiplayerComponents");
            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                gameMenu.HideNewDeckSelection();
                gameMenu.SetDeckSelectionButtonActive(false);
                gameMenu.SetNextTurnButtonActive(false);
                gameMenu.SetNextTurnButtonInteractable(false);
                
                gameMenu.SetKeepUpgradeButtonActive(false);
                List<BuiltBuilding> keeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.GetPlayerId(), BuildingType.Keep);
                if (keeps.Count == 1)
                {
                    var keepCell = hexGrid.GetCell(keeps[0].coordinates);
                    var buildingButton = gameMenu.inWorldUiPoolingSystem.GetPooledBuildingButton(keepCell);
                    buildingButton.HidePooledObject();
                }
            }
        }

        /// <summary>
        /// Shows the multiplayer game-over panel with the final players and turns off the remaining
        /// multiplayer controls.
        /// </summary>
        public void EndMultiplayerGame(List<NetworkPlayer> players)
        {
            Debug.LogFormat("GAME - EndMultiplayerGame");
            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                gameMenu.HideBuildingsPanelOnGameOver();
                gameMenu.ShowMultiplayerGameOverPanel(players);
                gameMenu.ShowMapRatingPanel(false);
                
                DisableMultiplayerComponents();
            }
        }
        
        #endregion
    }
}
