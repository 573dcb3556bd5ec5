/*
 * Holds one player's game progress on the client and keeps it in step with the networked game:
 * points, level, deck thresholds, keep levels, per-deck levels, and lists of unlocked, guaranteed
 * and newly unlocked decks and buildings. InitializePlayer loads the saved player records, and
 * Initialize copies the record whose id matches this player into the fields. It then either sets
 * this object up as the local player or reports its points to the game, and subscribes the game's
 * handlers. The level, point and deck mutators change the fields and then call UpdatePoints and/or
 * CheckUpdatePlayerGameData. Each [Client] method first checks that a client is active; if none
 * is, it logs a warning and returns without reading or changing state, returning the type's
 * default.
 */
using System;
using System.Collections.Generic;
using Mirror;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Networking
{
    [Serializable]
    public partial class NetworkPlayer : NetworkBehaviour
    {
        /// <summary>
        /// Read once when the type is initialized; both PlayerPrefs helpers below use this same key
        /// to store and read the player's name.
        /// </summary>
        private static string playerPrefString_playerName = Game.playerPrefString_playerName;

        /// <summary>
        /// Mirror SyncVar: when the server changes this value it is sent to clients and the named
        /// hook method runs there, so these three values are owned by the server and not by the
        /// client-side fields below.
        /// </summary>
        [SyncVar(hook = "PlayerDataChanged")]
        public NetworkPlayerData  playerData;
        [SyncVar(hook = "TurnDataChanged")]
        public TurnData  turnData;
        [SyncVar(hook = "PlayerGameDataChanged")]
        public PlayerGameData playerGameData;

        /// <summary>
        /// Client-side progress, serialized so it shows in the inspector; Initialize overwrites
        /// every one of these from a PlayerData.
        /// </summary>
        [Header("Game")]
        [SerializeField]
        private int currentPoints;
        /// <summary>
        /// Together with currentDeckThreshhold this bounds the point range of the current level;
        /// SetCurrentLevel moves the current value here before it computes the new one.
        /// </summary>
        [SerializeField]
        private int previousDeckThreshhold;
        [SerializeField]
        private int currentDeckThreshhold;

        [SerializeField]
        private int   currentLevel;
        /// <summary>
        /// Paired with previousKeepLevel: SetCurrentKeepLevel moves the old current value into
        /// previousKeepLevel before it stores the new one.
        /// </summary>
        [SerializeField]
        private int   currentKeepLevel;
        [SerializeField]
        private int   previousKeepLevel;
        
        /// <summary>
        /// Read by GetGameOverState and by the four multiplayer properties below.
        /// </summary>
        [SerializeField]
        private GameOverState gameOverState;

        [SerializeField]
        private bool hasDeckChoice;
    
        [SerializeField]
        private GameStats gameStats;
    
        [SerializeField]
        private int   extraBudgetDeterministics;
        
        /// <summary>
        /// Set by OnGameStarted before the start is sent to the server.
        /// </summary>
        private          bool gameStarted;
        public bool   allPlayersStarted;
        public bool choseDeckOrExtraThisTurn;

        /// <summary>
        /// Handler slots; OnDestroy clears some of them and InitializePlayer rebinds
        /// onPlayerListChanged and onPointsChanged to the current game.
        /// </summary>
        public Action<NetworkPlayer> onLocalPlayerStarted;
        public Action<NetworkPlayer> onClientStarted;
        public Action<NetworkPlayer> onClientStopped;
    
        public Action<List<NetworkPlayer>> onPlayerListChanged;
        /// <summary>
        /// Arguments in order: the player, its current points, the previous deck threshold and the
        /// current deck threshold, as passed in InitializePlayer.
        /// </summary>
        public Action<NetworkPlayer, int, int, int> onPointsChanged;
        public Action<NetworkPlayerData> onPlayerDataChanged;

        /// <summary>
        /// Reads the stored player name from PlayerPrefs under the shared key.
        /// </summary>
        public static string GetPlayerNameFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(playerPrefString_playerName);
        }

        /// <summary>
        /// Writes the name to PlayerPrefs under the same key that GetPlayerNameFromPlayerPrefs
        /// reads.
        /// </summary>
        public static void SetPlayerNameFromPlayerPrefs(string name)
        {
            PlayerPrefs.SetString(playerPrefString_playerName, name);
        }
        
        /// <summary>
        /// These read the synced turnData directly and skip the active-client check the [Client]
        /// methods make.
        /// </summary>
        public bool HasTurn => turnData.hasTurn;
        public int Turn => turnData.turn;
        public int OverallTurn => turnData.overallTurn;

        /// <summary>
        /// Each compares gameOverState with one enum value, so at most one of these four is true at
        /// a time, and all are false for any other state.
        /// </summary>
        public bool cannotBuildMultiplayer => gameOverState == GameOverState.MPCannotBuild;
        public bool hasWonMultiplayer => gameOverState == GameOverState.MPWon;
        public bool isMapFullMultiplayer => gameOverState == GameOverState.MPMapFull;
        public bool isGameOverMultiplayer => gameOverState == GameOverState.MPGameOver;

        /// <summary>
        /// Keeps this player object alive across scene loads when the dontDestroyOnLoad flag is
        /// set.
        /// </summary>
        void Awake()
        {
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
        }
    
        /// <summary>
        /// Drops the subscribed handlers so nothing is invoked through them, and they are not kept
        /// referenced, once the object is gone.
        /// </summary>
        void OnDestroy()
        {
            onPlayerDataChanged = null;
            onPointsChanged = null;
        
            onLocalPlayerStarted = null;
            onClientStopped = null;
        }

        #region Player

        /// <summary>
        /// Copies every saved progress field from one PlayerData into this player. The list fields
        /// take whatever the record holds, so the record and this player end up sharing those same
        /// objects.
        /// </summary>
        [Client]
        public void Initialize(PlayerData  player)
        {
            // Guard used by every [Client] method here: with no active client it logs and returns
            // before touching any field.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::Initialize(SelviNia.Gameplay.PlayerData)' called when client was not active");
                return;
            }

            Debug.LogFormat("NETWORK PLAYER: Initialize (points: {0}, level: {1})", player.currentPoints, player.currentLevel);
            
            this.currentPoints = player.currentPoints;
            this.previousDeckThreshhold = player.previousDeckThreshhold;
            this.currentDeckThreshhold = player.currentDeckThreshhold;
        
            this.currentLevel = player.currentLevel;
        
            this.currentKeepLevel = player.currentKeepLevel;
            this.previousKeepLevel = player.previousKeepLevel;
        
            this.currentSelectableBuildings = player.currentSelectableBuildings;
            this.currentSelectableExtraCards = player.currentSelectableExtraCards;
            this.currentSelectableDecks = player.currentSelectableDecks;
            this.currentSelectableExtraCardStacks = player.currentSelectableExtraCardStacks;
        
            this.gameOverState = player.gameOverState;
            this.hasDeckChoice = player.hasDeckChoice;
        
            this.deckLevels = player.deckLevels;
            this.unlockedDecks = player.unlockedDecks;
        
            this.newlyUnlockedBuildings = player.newlyUnlockedBuildings;
            this.newlyUnlockedDecks = player.newlyUnlockedDecks;
        
            this.gameStats = player.gameStats;
        
            this.notificationEntryDatas = player.notificationEntryDatas;
            this.objectives = player.objectives;
        
            this.deckDeterministics = player.deckDeterministics;
            this.deckBudgetDeterministics = player.deckBudgetDeterministics;
            this.buildingDeterministics = player.buildingDeterministics;
            this.extraCategoryDeterministics = player.extraCategoryDeterministics;
            this.extraDeterministics = player.extraDeterministics;

            // Runs after all fields are assigned so it sees the complete new state.
            CheckUpdatePlayerGameData();
        }

        /// <summary>
        /// Brings this player up from saved data: it marks the client ready, applies the saved
        /// record for this player's id, then sets up or reports the player to Game.currentGame,
        /// wires the game's handlers and refreshes the player list.
        /// </summary>
        public void InitializePlayer()
        {
            Debug.LogFormat("NETWORK PLAYER: InitializePlayer [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            // Set before loading, so the client counts as ready when the player data is applied.
            NetworkClient.ready = true;
            Initialize(GameData.loadedData.GetPlayers());
            
            // Only the local player becomes the game's own player; for a remote player the game is
            // just told its points and thresholds, read from the fields Initialize has just set.
            if (isLocalPlayer)
            {
                // Setup the local player on the Game client
                Game.currentGame.InitializeLocalPlayer(this);
            }
            else
            {
                // Notify the local player of the remote player's stats on the Game client
                Game.currentGame.OnPlayerPointsChanged(this, GetCurrentPoints(), GetPreviousDeckThreshhold(), GetCurrentDeckThreshhold());
            }
        
            // Update the UI for Current Players
            onPlayerListChanged = null;
            // Both handler slots are cleared before subscribing, so calling InitializePlayer again
            // leaves exactly one game handler in each rather than adding a duplicate.
            onPointsChanged = null;
        
            onPlayerListChanged += Game.currentGame.OnPlayersListChanged;
            onPointsChanged += Game.currentGame.OnPlayerPointsChanged;
            // Called last, after the handler is attached, so the list update reaches
            // Game.currentGame.OnPlayersListChanged.
            UpdatePlayersList();
        }

        /// <summary>
        /// Chooses which saved record applies to this player by comparing each record's playerId
        /// with GetPlayerId().
        /// </summary>
        [Client]
        public void Initialize(List<PlayerData>  players)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::Initialize(System.Collections.Generic.List`1<SelviNia.Gameplay.PlayerData>)' called when client was not active");
                return;
            }

            // With no saved records a fresh PlayerData is applied, so the fields are reset to that
            // record's values instead of left as they were.
            if (players == null || players.Count == 0)
            {
                Initialize(new PlayerData());
                return;
            }
        
            foreach (PlayerData  player in players)
            {
                // Every matching record is applied in list order, so with duplicates the last one
                // wins; if none matches, nothing is applied and the fields stay unchanged.
                if (GetPlayerId().Equals(player.playerId)) Initialize(player);
            }
        }
        
        #endregion
        
        #region Wait Other Players

        /// <summary>
        /// Marks the game as started locally and reports the start to the server through a command
        /// that carries this player object.
        /// </summary>
        [Client]
        public void OnGameStarted()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::OnGameStarted()' called when client was not active");
                return;
            }

            Debug.LogFormat("NETWORK PLAYER: OnGameStarted [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            
            gameStarted = true;
            // The player object is sent to the server, which records the start in GameNetworking.
            CmdOnGameStarted(this);
        }

        #endregion

        #region Game

        /// <summary>
        /// Returns the enum's default value instead of the stored state when no client is active.
        /// </summary>
        [Client]
        public GameOverState GetGameOverState()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'SelviNia.Gameplay.GameOverState SelviNia.Networking.NetworkPlayer::GetGameOverState()' called when client was not active");
                return default;
            }

            return gameOverState;
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that changes it changes this player's
        /// deck levels.
        /// </summary>
        [Client]
        public List<DeckLevel> GetDeckLevels()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckLevel> SelviNia.Networking.NetworkPlayer::GetDeckLevels()' called when client was not active");
                return default;
            }

            return deckLevels;
        }
    
        // Level
    
        [Client]
        public int GetCurrentLevel()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetCurrentLevel()' called when client was not active");
                return default;
            }

            return currentLevel;
        }
    
        /// <summary>
        /// Sets the level, never below 0, and shifts the thresholds: the old current threshold
        /// becomes the previous one and the new current one comes from GetDeckThreshholdForLevel.
        /// For example, with a current threshold of 40 and level 2, previous becomes 40 and current
        /// becomes the threshold for level 2.
        /// </summary>
        [Client]
        public int SetCurrentLevel(int level)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::SetCurrentLevel(System.Int32)' called when client was not active");
                return default;
            }

            // Must run before currentDeckThreshhold is overwritten, or the old value would be lost
            // and previous would equal current.
            previousDeckThreshhold = currentDeckThreshhold;
            // Negative input is clamped, e.g. -3 becomes 0.
            currentLevel = Mathf.Max(level, 0);
            currentDeckThreshhold = GameHelper.GetDeckThreshholdForLevel(currentLevel);
            Debug.LogFormat("NETWORK PLAYER: SetCurrentLevel {0}", currentLevel);
            // Reports the unchanged points against the new threshold pair, so a listener sees the
            // level's range move even though the points did not.
            UpdatePoints(currentPoints, previousDeckThreshhold, currentDeckThreshhold);
            CheckUpdatePlayerGameData();
            return currentLevel;
        }
    
        /// <summary>
        /// step may be negative; the result still goes through the clamp in SetCurrentLevel, so
        /// level 1 with step -3 ends at 0.
        /// </summary>
        [Client]
        public int AddToCurrentLevel(int step = 1)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::AddToCurrentLevel(System.Int32)' called when client was not active");
                return default;
            }

            return SetCurrentLevel(currentLevel + step);
        }
    
        // Current Points
    
        [Client]
        public int GetCurrentPoints()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetCurrentPoints()' called when client was not active");
                return default;
            }

            return currentPoints;
        }
    
        /// <summary>
        /// Replaces the point total without clamping, so negative totals are kept, and reports it
        /// with the current threshold pair.
        /// </summary>
        [Client]
        public void SetPoints(int points)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::SetPoints(System.Int32)' called when client was not active");
                return;
            }

            currentPoints = points;
            Debug.LogFormat("NETWORK PLAYER: SetPoints {0}", currentPoints);
            UpdatePoints(currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }
    
        [Client]
        public void AddPoints(int points)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddPoints(System.Int32)' called when client was not active");
                return;
            }

            SetPoints(currentPoints + points);

            UpdatePoints(currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }
    
        // Deck Threshholds
    
        [Client]
        public int GetCurrentDeckThreshhold()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetCurrentDeckThreshhold()' called when client was not active");
                return default;
            }

            return currentDeckThreshhold;
        }
    
        [Client]
        public int GetPreviousDeckThreshhold()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetPreviousDeckThreshhold()' called when client was not active");
                return default;
            }

            return previousDeckThreshhold;
        }
    
        /// <summary>
        /// Width of the current level's point band, e.g. previous 40 and current 90 give 50; it is
        /// 0 before any level change sets the two apart.
        /// </summary>
        [Client]
        public int GetCurrentDeckThreshholdRange()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetCurrentDeckThreshholdRange()' called when client was not active");
                return default;
            }

            return currentDeckThreshhold - previousDeckThreshhold;
        }
    
        // Deck Levels
    
        [Client]
        public DeckLevel GetCurrentDeckDeckLevel(DeckType deckType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'SelviNia.Configs.DeckLevel SelviNia.Networking.NetworkPlayer::GetCurrentDeckDeckLevel(SelviNia.Configs.DeckType)' called when client was not active");
                return default;
            }

            for (int i = 0; i < deckLevels.Count; i++)
            {
                if (deckLevels[i].deckType == deckType) return deckLevels[i];
            }

            // A deck with no stored entry is reported at its configured start level and is not
            // added to the list, so this lookup never changes deckLevels.
            return new DeckLevel(deckType, Configurations._configs.decks.GetDeckByType(deckType).StartDeckLevel);
        }
    
        /// <summary>
        /// Returns the stored level for the deck, or its configured start level when no entry
        /// exists.
        /// </summary>
        [Client]
        public int GetCurrentDeckLevel(DeckType deckType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetCurrentDeckLevel(SelviNia.Configs.DeckType)' called when client was not active");
                return default;
            }

            DeckLevel deck = GetCurrentDeckDeckLevel(deckType);
            if (deck != null) return deck.level;

            return Configurations._configs.decks.GetDeckByType(deckType).StartDeckLevel;
        }
    
        /// <summary>
        /// Raises the level of the deck that the building belongs to by points and returns the new
        /// entry. For example, a stored level 3 with points 2 becomes 5; with no stored entry, a
        /// start level of 1 and points 2 gives 3. Buildings with no main deck give null.
        /// </summary>
        [Client]
        public DeckLevel IncreaseDeckLevel(Building building, int points)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'SelviNia.Configs.DeckLevel SelviNia.Networking.NetworkPlayer::IncreaseDeckLevel(SelviNia.Configs.Building,System.Int32)' called when client was not active");
                return default;
            }

            // DeckType.None means the building belongs to no deck, so no level changes and the
            // method falls through to return null.
            if (building.MainBuildingInDeck != DeckType.None)
            {
                DeckType deckType = building.MainBuildingInDeck;
                // -1 means no stored entry yet; the loop stops at the first match, so only that
                // entry is updated.
                int index = -1;
                for (int i = 0; i < deckLevels.Count; i++)
                {
                    if (deckLevels[i].deckType == deckType)
                    {
                        index = i;
                        break;
                    }
                }

                if (index > -1)
                {
                    DeckLevel deckLevel = deckLevels[index];
                    int deckLevelValue = deckLevel.level + points;
                    // A new DeckLevel replaces the old one at the same index instead of changing
                    // it in place, so a DeckLevel returned by an earlier call keeps its old level.
                    DeckLevel _deckLevel = new DeckLevel(deckLevel.deckType, deckLevelValue);
                    deckLevels[index] = _deckLevel;
                    return _deckLevel;
                }
                else
                {
                    // First increase for this deck: it starts from the configured start level, the
                    // same base GetCurrentDeckDeckLevel reports, and the result is stored so later
                    // calls find it.
                    int deckLevel = Configurations._configs.decks.GetDeckByType(deckType).StartDeckLevel;
                    DeckLevel _deckLevel = new DeckLevel(deckType, deckLevel + points);
                    deckLevels.Add(_deckLevel);
                    return _deckLevel;
                }
            }

            // Also returned with no state change when the building has no main deck.
            return null;
        }
    
        // KEEP
    
        [Client]
        public int GetCurrentKeepLevel()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetCurrentKeepLevel()' called when client was not active");
                return default;
            }

            return currentKeepLevel;
        }
    
        /// <summary>
        /// Shifts the keep level: the old current value becomes previous, e.g. 2 then
        /// SetCurrentKeepLevel(3) leaves previous 2 and current 3. No clamping is applied, unlike
        /// SetCurrentLevel.
        /// </summary>
        [Client]
        public void SetCurrentKeepLevel(int level)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::SetCurrentKeepLevel(System.Int32)' called when client was not active");
                return;
            }

            previousKeepLevel = currentKeepLevel;
            currentKeepLevel = level;
            
            CheckUpdatePlayerGameData();
        }
    
        [Client]
        public int GetPreviousKeepLevel()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Int32 SelviNia.Networking.NetworkPlayer::GetPreviousKeepLevel()' called when client was not active");
                return default;
            }

            return previousKeepLevel;
        }
    
        /// <summary>
        /// Overwrites only the previous keep level; the current one is left alone.
        /// </summary>
        [Client]
        public void SetPreviousKeepLevel(int level)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::SetPreviousKeepLevel(System.Int32)' called when client was not active");
                return;
            }

            previousKeepLevel = level;
        }
    
        // Unlocked Decks
    
        [Client]
        public List<DeckType> GetUnlockedDecks()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::GetUnlockedDecks()' called when client was not active");
                return default;
            }

            return unlockedDecks;
        }
    
        /// <summary>
        /// Returns a new list, so removing Keep here never changes the stored unlocked decks.
        /// </summary>
        [Client]
        public List<DeckType> GetUnlockedDecksWithoutKeep()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::GetUnlockedDecksWithoutKeep()' called when client was not active");
                return default;
            }

            List<DeckType> result = new List<DeckType>(unlockedDecks);
            // List.Remove drops only the first Keep; AddUnlockedDeck never adds a duplicate, so
            // one removal is enough for lists built that way.
            if (result.Contains(DeckType.Keep)) result.Remove(DeckType.Keep);
            return result;
        }
    
        /// <summary>
        /// Adds the deck only if it is not already present, so repeated unlocks keep a single
        /// entry, and returns the live list.
        /// </summary>
        [Client]
        public List<DeckType> AddUnlockedDeck(DeckType unlockedDeck)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::AddUnlockedDeck(SelviNia.Configs.DeckType)' called when client was not active");
                return default;
            }

            if (!unlockedDecks.Contains(unlockedDeck)) unlockedDecks.Add(unlockedDeck);
            CheckUpdatePlayerGameData();
            return unlockedDecks;
        }
    
        /// <summary>
        /// Stores a copy, so later changes to the caller's list do not reach this player and
        /// changes here do not reach the caller.
        /// </summary>
        [Client]
        public void SetUnlockedDecks(List<DeckType> unlockedDecks)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::SetUnlockedDecks(System.Collections.Generic.List`1<SelviNia.Configs.DeckType>)' called when client was not active");
                return;
            }

            this.unlockedDecks = new List<DeckType>(unlockedDecks);
        }
        
        // Guaranteed Decks
    
        [Client]
        public List<DeckType> GetGuaranteedDecks()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::GetGuaranteedDecks()' called when client was not active");
                return default;
            }

            return guaranteedDecks;
        }
        
        /// <summary>
        /// Returns a new list holding only the guaranteed decks whose isUnlocked() is true, in
        /// their stored order; the stored list is not filtered.
        /// </summary>
        [Client]
        public List<DeckType> GetGuaranteedAndChosableDecks()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::GetGuaranteedAndChosableDecks()' called when client was not active");
                return default;
            }

            List<DeckType> result = new List<DeckType>();
            for (int i = 0; i < guaranteedDecks.Count; i++)
            {
                if (guaranteedDecks[i].isUnlocked()) result.Add(guaranteedDecks[i]);
            }

            return result;
        }
    
        /// <summary>
        /// Adds only a deck not yet present and returns the live list.
        /// </summary>
        [Client]
        public List<DeckType> AddGuaranteedDeck(DeckType guaranteedDeck)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::AddGuaranteedDeck(SelviNia.Configs.DeckType)' called when client was not active");
                return default;
            }

            if (!guaranteedDecks.Contains(guaranteedDeck)) guaranteedDecks.Add(guaranteedDeck);
            return guaranteedDecks;
        }
    
        /// <summary>
        /// The parameter has the same name as the field, so this. marks the stored list;
        /// duplicates, within the input or against stored entries, are skipped.
        /// </summary>
        [Client]
        public List<DeckType> AddGuaranteedDecks(List<DeckType> guaranteedDecks)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::AddGuaranteedDecks(System.Collections.Generic.List`1<SelviNia.Configs.DeckType>)' called when client was not active");
                return default;
            }

            foreach (DeckType guaranteedDeck in guaranteedDecks)
            {
                if (!this.guaranteedDecks.Contains(guaranteedDeck)) this.guaranteedDecks.Add(guaranteedDeck);
            }

            return this.guaranteedDecks;
        }
    
        /// <summary>
        /// List.Remove drops the first matching entry and does nothing when the deck is absent.
        /// </summary>
        [Client]
        public void RemoveGuaranteedDeck(DeckType guaranteedDeck)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveGuaranteedDeck(SelviNia.Configs.DeckType)' called when client was not active");
                return;
            }

            guaranteedDecks.Remove(guaranteedDeck);
        }
    
        /// <summary>
        /// Removes each listed deck once; the add methods here never store a duplicate, so one
        /// removal per deck clears it.
        /// </summary>
        [Client]
        public void RemoveGuaranteedDecks(List<DeckType> guaranteedDecks)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveGuaranteedDecks(System.Collections.Generic.List`1<SelviNia.Configs.DeckType>)' called when client was not active");
                return;
            }

            foreach (DeckType guaranteedDeck in guaranteedDecks)
            {
                this.guaranteedDecks.Remove(guaranteedDeck);
            }
        }
    
        /// <summary>
        /// Empties the guaranteed list in place, so any caller holding the list returned by the
        /// getters sees it empty too.
        /// </summary>
        [Client]
        public void ResetGetGuaranteedDecks()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::ResetGetGuaranteedDecks()' called when client was not active");
                return;
            }

            guaranteedDecks.Clear();
        }
    
        // Newly Unlocked Buildings
    
        [Client]
        public List<BuildingType> GetNewlyUnlockedBuildings()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.BuildingType> SelviNia.Networking.NetworkPlayer::GetNewlyUnlockedBuildings()' called when client was not active");
                return default;
            }

            return newlyUnlockedBuildings;
        }
    
        /// <summary>
        /// Returns a new list holding only the buildings whose isUnlocked() is true, in stored
        /// order.
        /// </summary>
        [Client]
        public List<BuildingType> GetNewlyUnlockedAndChosableBuildings()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.BuildingType> SelviNia.Networking.NetworkPlayer::GetNewlyUnlockedAndChosableBuildings()' called when client was not active");
                return default;
            }

            List<BuildingType> result = new List<BuildingType>();
            for (int i = 0; i < newlyUnlockedBuildings.Count; i++)
            {
                if (newlyUnlockedBuildings[i].isUnlocked()) result.Add(newlyUnlockedBuildings[i]);
            }

            return result;
        }
    
        /// <summary>
        /// Merges the given buildings into the stored list, skipping any already present, and
        /// returns the live list.
        /// </summary>
        [Client]
        public List<BuildingType> AddNewlyUnlockedBuildings(List<BuildingType> newlyUnlockedBuildings)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.BuildingType> SelviNia.Networking.NetworkPlayer::AddNewlyUnlockedBuildings(System.Collections.Generic.List`1<SelviNia.Configs.BuildingType>)' called when client was not active");
                return default;
            }

            foreach (BuildingType  building in newlyUnlockedBuildings)
            {
                if (!this.newlyUnlockedBuildings.Contains(building)) this.newlyUnlockedBuildings.Add(building);
            }

            return this.newlyUnlockedBuildings;
        }
    
        /// <summary>
        /// Does nothing when the building is not in the list.
        /// </summary>
        [Client]
        public void RemoveNewlyUnlockedBuilding(BuildingType building)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveNewlyUnlockedBuilding(SelviNia.Configs.BuildingType)' called when client was not active");
                return;
            }

            if (newlyUnlockedBuildings.Contains(building)) newlyUnlockedBuildings.Remove(building);
        }
    
        /// <summary>
        /// Removes each given building through RemoveNewlyUnlockedBuilding, so buildings not in the
        /// list are skipped.
        /// </summary>
        [Client]
        public void RemoveNewlyUnlockedBuildings(List<BuildingType> buildings)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveNewlyUnlockedBuildings(System.Collections.Generic.List`1<SelviNia.Configs.BuildingType>)' called when client was not active");
                return;
            }

            foreach (BuildingType  building in buildings)
            {
                RemoveNewlyUnlockedBuilding(building);
            }
        }
    
        /// <summary>
        /// Clears the list in place, so holders of the list returned by GetNewlyUnlockedBuildings
        /// see it empty.
        /// </summary>
        [Client]
        public void ResetNewlyUnlockedBuildings()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::ResetNewlyUnlockedBuildings()' called when client was not active");
                return;
            }

            newlyUnlockedBuildings.Clear();
        }
    
        // Newly Unlocked Decks
    
        [Client]
        public List<DeckType> GetNewlyUnlockedDecks()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Configs.DeckType> SelviNia.Networking.NetworkPlayer::GetNewlyUnlockedDecks()' called when client was not active");
                return default;
            }

            return newlyUnlockedDecks;
        }
        #endregion
    }
}
