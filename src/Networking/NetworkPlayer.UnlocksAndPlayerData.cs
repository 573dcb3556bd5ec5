/*
 * Holds the unlock queries and the player-identity data for NetworkPlayer. The keep-level queries
 * walk the current map config's unlock lists and look up decks, buildings and extra cards in
 * _configs, keeping entries inside a keep-level window and, if asked, only those whose
 * dependencies are unlocked; each call builds and returns a new list. The Set methods change one
 * field of playerData and pass it to OnPlayerDataChanged, which notifies the network manager,
 * raises onPlayerDataChanged and calls CmdOnPlayerDataChanged. The Mirror lifecycle overrides
 * register the local and host player with the network manager, fill playerData from PlayerPrefs,
 * Steam and the player profile, and remove or report the player when the server or client stops.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Steamworks;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Objectives;
using SelviNia.PlayerProfile;
using Selvinia.Steamworks;
using UnityEngine;
using static SelviNia.Configs.Configurations;
using static SelviNia.Gameplay.ExtensionMethods;
using static SelviNia.Gameplay.MetaProgression;

namespace SelviNia.Networking
{
    public partial class NetworkPlayer : NetworkBehaviour
    {
        /// <summary>
        /// Synced list of completed Unlock-type objectives. Only the host fills it, in
        /// OnStartLocalPlayer, and HostMetaUnlockIDsChanged is named as the hook for changes.
        /// </summary>
        [SyncVar(hook = nameof(HostMetaUnlockIDsChanged))]
        public List<ObjectiveData> hostMetaUnlockedObjectives = new List<ObjectiveData>();


        [SerializeField] List<BuildingStack> currentSelectableBuildings = new List<BuildingStack>();
        [SerializeField] List<CardStack> currentSelectableExtraCards = new List<CardStack>();
        [SerializeField] List<DeckType> currentSelectableDecks = new List<DeckType>();
        [SerializeField] List<CardStack> currentSelectableExtraCardStacks = new List<CardStack>();
        [SerializeField] List<DeckLevel> deckLevels = new List<DeckLevel>();
        [SerializeField] List<DeckType> guaranteedDecks = new List<DeckType>();
        [SerializeField] List<DeckType> unlockedDecks = new List<DeckType>();
        [SerializeField] List<BuildingType> newlyUnlockedBuildings = new List<BuildingType>();
        [SerializeField] List<DeckType> newlyUnlockedDecks = new List<DeckType>();
        [SerializeField] List<NotificationEntryData> notificationEntryDatas = new List<NotificationEntryData>();
        [SerializeField] List<Deterministics> deckDeterministics = new List<Deterministics>();
        [SerializeField] List<Deterministics> deckBudgetDeterministics = new List<Deterministics>();
        [SerializeField] List<Deterministics> buildingDeterministics = new List<Deterministics>();
        [SerializeField] List<Deterministics> extraCategoryDeterministics = new List<Deterministics>();
        [SerializeField] List<Deterministics> extraDeterministics = new List<Deterministics>();
        [SerializeField] List<ObjectiveData> objectives = new List<ObjectiveData>();

        [SerializeField] bool dontDestroyOnLoad = true;
        
       
        /// <summary>
        /// Returns each deck type that the map unlocks by keep and that is open at keepLevel. The
        /// window is half-open: with keepUnlockLevel 2 and keepLockedAgainLevel 5, the deck is
        /// returned for keep levels 2, 3 and 4, but not for 5. The result is empty if no entry
        /// matches.
        /// </summary>
        public List<DeckType> GetUnlockableDeckTypesByKeepLevel(Configs.Map currentMapConfig, int keepLevel,
            bool onlyRandomSelectable = true)
        {
            List<DeckType> returnData = new List<DeckType>();
            List<DeckUnlockData> deckUnlockDatas = currentMapConfig.DeckUnlockDatas;
            for (int i = 0; i < deckUnlockDatas.Count; i++)
            {
                // The RandomSelectable test is an equality, not an "only if". Passing false
                // returns only decks that are not random-selectable. Duplicates and decks already
                // in GetUnlockedDecksWithoutKeep are skipped, and that list is fetched again on
                // each pass of the loop.
                if (deckUnlockDatas[i].deckType != DeckType.None && 
                    deckUnlockDatas[i].unlockByKeep &&
                    deckUnlockDatas[i].keepUnlockLevel <= keepLevel &&
                    deckUnlockDatas[i].keepLockedAgainLevel > keepLevel &&
                    _configs.decks.GetDeckByType(deckUnlockDatas[i].deckType).RandomSelectable == onlyRandomSelectable &&
                    !returnData.Contains(deckUnlockDatas[i].deckType) &&
                    !GetUnlockedDecksWithoutKeep().Contains(deckUnlockDatas[i].deckType))
                {
                    returnData.Add(deckUnlockDatas[i].deckType);
                }
            }

            return returnData;
        }

        /// <summary>
        /// Lists the buildings in the deck whose deckUnlockLevel is at or below deckLevel. A
        /// building listed in this deck counts only if its MainBuildingInDeck is this same deck, so
        /// buildings that belong mainly to another deck are left out. There is no Contains check,
        /// so a building listed twice in the deck appears twice.
        /// </summary>
        public List<BuildingType> GetUnlockedBuildingsInDeck(DeckType deckType, int deckLevel)
        {
            Deck currentDeck = _configs.decks.GetDeckByType(deckType);
            List<BuildingType> returnData = new List<BuildingType>();
            for (int i = 0; i < currentDeck.DeckBuildings.Count; i++)
            {
                if (currentDeck.DeckBuildings[i].deckUnlockLevel <= deckLevel &&
                    _configs.buildings.GetBuildingByType(currentDeck.DeckBuildings[i].buildingType).MainBuildingInDeck ==
                    deckType)
                {
                    returnData.Add(currentDeck.DeckBuildings[i].buildingType);
                }
            }

            return returnData;
        }
        
        /// <summary>
        /// Returns the buildings that become unlocked when the deck goes from oldDeckLevel to
        /// newDeckLevel, over the range (old, new]. For example, old 1 and new 3 pick buildings at
        /// unlock levels 2 and 3 but not 1. If newDeckLevel is not above oldDeckLevel, the list is
        /// empty. The same main-deck ownership filter as GetUnlockedBuildingsInDeck applies.
        /// </summary>
        public List<BuildingType> GetNowNewlyUnlockedBuildingsInDeck(DeckType deckType, int oldDeckLevel, int newDeckLevel)
        {
            Deck currentDeck = _configs.decks.GetDeckByType(deckType);
            List<BuildingType> returnData = new List<BuildingType>();
            for (int i = 0; i < currentDeck.DeckBuildings.Count; i++)
            {
                if (currentDeck.DeckBuildings[i].deckUnlockLevel > oldDeckLevel && 
                    currentDeck.DeckBuildings[i].deckUnlockLevel <= newDeckLevel &&
                    _configs.buildings.GetBuildingByType(currentDeck.DeckBuildings[i].buildingType).MainBuildingInDeck ==
                    deckType)
                {
                    returnData.Add(currentDeck.DeckBuildings[i].buildingType);
                }
            }

            return returnData;
        }

        /// <summary>
        /// Uses the same keep window as the deck lookup: unlockKeep &lt;= keepLevel &lt;
        /// lockedAgain. The deck and building dependencies are checked only when
        /// checkDeckDependencies is true.
        /// </summary>
        public List<ExtraCardType> GetUnlockedExtraTypesByKeepLevel(Configs.Map currentMapConfig, int keepLevel,bool checkDeckDependencies)
        {
            List<ExtraCardType> returnData = new List<ExtraCardType>();
            List<ExtraUnlockData> extraUnlockDatas = currentMapConfig.ExtraUnlockDatas;
            for (int i = 0; i < extraUnlockDatas.Count; i++)
            {
                // Entries with None, entries not unlocked by keep, and entries outside the keep
                // window are skipped before any extra-card lookup is done.
                if (extraUnlockDatas[i].extraType != ExtraCardType.None && 
                    extraUnlockDatas[i].unlockByKeep &&
                    extraUnlockDatas[i].keepUnlockLevel <= keepLevel &&
                    extraUnlockDatas[i].keepLockedAgainLevel > keepLevel)
                {
                    // Starts as unlocked, so when checkDeckDependencies is false, or the extra
                    // card is not found in the config, the type is added with no dependency test.
                    bool unlocked = true;
                    if (checkDeckDependencies)
                    {
                        ExtraCard extraCard = _configs.extraCards.GetExtraByType(extraUnlockDatas[i].extraType);
                        if (extraCard != null)
                        {
                            // AND dependencies: every listed deck must be unlocked, and the first
                            // locked one stops the loop.
                            if (extraCard.HasDeckDependencyAnd)
                            {
                                for (int j = 0; j < extraCard.DeckDependenciesAnd.Count; j++)
                                {
                                    if (!(extraCard.DeckDependenciesAnd[j].isUnlocked()))
                                    {
                                        unlocked = false;
                                        break;
                                    }
                                }
                            }

                            if (unlocked && extraCard.HasBuildingDependency)
                            {
                                if (!(extraCard.BuildingDependency.isUnlocked()))
                                    unlocked = false;
                            }

                            // The OR test runs only if the AND and building tests passed. It
                            // resets to false and needs at least one unlocked deck, so a card that
                            // has the OR flag but an empty OR list always comes out locked.
                            if (unlocked && extraCard.HasDeckDependencyOr)
                            {
                                unlocked = false;  
                                for (int j = 0; j < extraCard.DeckDependenciesOr.Count; j++)
                                {
                                    if ((extraCard.DeckDependenciesOr[j].isUnlocked()))
                                    {
                                        unlocked = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Several unlock entries may name the same extra type, and only the first is
                    // kept.
                    if (unlocked && !returnData.Contains(extraUnlockDatas[i].extraType))
                    {
                        returnData.Add(extraUnlockDatas[i].extraType);
                    }

                   
                }
            }

            return returnData;
        }
        
        /// <summary>
        /// Same keep window and dependency tests as GetUnlockedExtraTypesByKeepLevel, but it
        /// returns categories. Unlike that method, the extra card must exist and pass
        /// IsNotMetaUnlockableOrMetaUnlocked whether or not checkDeckDependencies is set. A missing
        /// card is skipped here instead of being counted as unlocked.
        /// </summary>
        public List<ExtraCardCategory> GetUnlockedExtraCategoriesTypesByKeepLevel(Configs.Map currentMapConfig, int keepLevel,bool checkDeckDependencies)
        {
            List<ExtraCardCategory> returnData = new List<ExtraCardCategory>();
            List<ExtraUnlockData> extraUnlockDatas = currentMapConfig.ExtraUnlockDatas;
            for (int i = 0; i < extraUnlockDatas.Count; i++)
            {
                if (extraUnlockDatas[i].extraType != ExtraCardType.None && 
                    extraUnlockDatas[i].unlockByKeep &&
                    extraUnlockDatas[i].keepUnlockLevel <= keepLevel &&
                    extraUnlockDatas[i].keepLockedAgainLevel > keepLevel)
                {
                    ExtraCard extraCard = _configs.extraCards.GetExtraByType(extraUnlockDatas[i].extraType);
                    if (extraCard != null && extraCard.IsNotMetaUnlockableOrMetaUnlocked())
                    {
                        bool unlocked = true;
                        if (checkDeckDependencies)
                        {
                            if (extraCard.HasDeckDependencyAnd)
                            {
                                for (int j = 0; j < extraCard.DeckDependenciesAnd.Count; j++)
                                {
                                    if (!(extraCard.DeckDependenciesAnd[j].isUnlocked()))
                                    {
                                        unlocked = false;
                                        break;
                                    }
                                }
                            }

                            if (unlocked && extraCard.HasBuildingDependency)
                            {
                                if (!(extraCard.BuildingDependency.isUnlocked()))
                                    unlocked = false;
                            }

                            if (unlocked && extraCard.HasDeckDependencyOr)
                            {
                                unlocked = false;  
                                for (int j = 0; j < extraCard.DeckDependenciesOr.Count; j++)
                                {
                                    if ((extraCard.DeckDependenciesOr[j].isUnlocked()))
                                    {
                                        unlocked = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Many extra types can share one category, and each category is returned
                        // once.
                        if (unlocked && !returnData.Contains(extraCard.ExtraCategory))
                        {
                            returnData.Add(extraCard.ExtraCategory);
                        }
                    }

                   
                }
            }

            return returnData;
        }

        //CLIENT
        [Client]
        public List<Deterministics> GetDeckDeterministics()
        {
            // Outside an active client the getter logs a warning and returns null, so callers must
            // handle null. Otherwise it returns the live field list itself, and any change a
            // caller makes to it changes this player's stored list.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Gameplay.Deterministics> SelviNia.Networking.NetworkPlayer::GetDeckDeterministics()' called when client was not active");
                return default;
            }
            return deckDeterministics;
        }
        
        //CLIENT
        [Client]
        public List<Deterministics> GetDeckBudgetDeterministics()
        {
            // Same client guard as GetDeckDeterministics. It returns the live
            // deckBudgetDeterministics list, or null when no client is active.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Gameplay.Deterministics> SelviNia.Networking.NetworkPlayer::GetDeckBudgetDeterministics()' called when client was not active");
                return default;
            }
            return deckBudgetDeterministics;
        }
        
        //CLIENT
        [Client]
        public List<Deterministics> GetBuildingDeterministics()
        {
            // Same client guard. It returns the live buildingDeterministics list, or null when no
            // client is active.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Gameplay.Deterministics> SelviNia.Networking.NetworkPlayer::GetBuildingDeterministics()' called when client was not active");
                return default;
            }
            return buildingDeterministics;
        }
        
        //CLIENT
        [Client]
        public List<Deterministics> GetExtraCategoryDeterministics()
        {
            // Same client guard. It returns the live extraCategoryDeterministics list, or null
            // when no client is active.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Gameplay.Deterministics> SelviNia.Networking.NetworkPlayer::GetExtraCategoryDeterministics()' called when client was not active");
                return default;
            }
            return extraCategoryDeterministics;
        }
        
        //CLIENT
        [Client]
        public List<Deterministics> GetExtraDeterministics()
        {
            // Same client guard. It returns the live extraDeterministics list, or null when no
            // client is active.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Collections.Generic.List`1<SelviNia.Gameplay.Deterministics> SelviNia.Networking.NetworkPlayer::GetExtraDeterministics()' called when client was not active");
                return default;
            }
            return extraDeterministics;
        }

        [Client]
        public List<NotificationEntryData> GetNotificationEntryData()
        {
            // Returns null with a warning when no client is active. Otherwise it returns the
            // stored notification list by reference.
            if (!NetworkClient.active)
            {
                Debug.LogWarning(
                    "[Client] function 'System.Collections.Generic.List`1<SelviNia.Gameplay.NotificationEntryData> SelviNia.Networking.NetworkPlayer::GetNotificationEntryData()' called when client was not active");
                return default;
            }

            return notificationEntryDatas;
        }

        [Client]
        public List<ObjectiveData> GetObjectives()
        {
            // Returns null with a warning when no client is active. Otherwise it returns the
            // stored objectives list by reference.
            if (!NetworkClient.active)
            {
                Debug.LogWarning(
                    "[Client] function 'System.Collections.Generic.List`1<SelviNia.Objectives.ObjectiveData> SelviNia.Networking.NetworkPlayer::GetObjectives()' called when client was not active");
                return default;
            }

            return objectives;
        }
        
        /// <summary>
        /// Logs both the incoming newPlayerData and the current playerData field. The manager and
        /// the onPlayerDataChanged listeners receive the playerData field, not newPlayerData.
        /// Unlike OnPlayerDataChanged, it does not call CmdOnPlayerDataChanged.
        /// </summary>
        void PlayerDataChanged(NetworkPlayerData oldPlayerData, NetworkPlayerData newPlayerData)
        {
            Debug.LogFormat("NETWORK PLAYER: PlayerDataChanged displayName = {0}, steamId = {1} playerId = {2} [displayName = {3}, steamId = {4}, playerId = {5}]",
                newPlayerData.playerName,
                newPlayerData.steamId,
                newPlayerData.playerId,
                playerData.playerName,
                playerData.steamId,
                playerData.playerId);

            NetworkManager._networkManager.OnClientPlayerDataChanged(playerData);
            onPlayerDataChanged?.Invoke(playerData);
         
        }
        
        /// <summary>
        /// Central path for local changes. It first updates the network manager's client-side view,
        /// then raises onPlayerDataChanged, then calls CmdOnPlayerDataChanged with the same data.
        /// Every Set method below ends here, so each change it makes triggers all three steps.
        /// </summary>
        public void OnPlayerDataChanged(NetworkPlayerData playerData)
        {
            Debug.LogFormat("NETWORK PLAYER: OnPlayerDataChanged displayName = {0}, steamId = {1} playerId = {2} [displayName = {3}, steamId = {4}, playerId = {5}]",
                playerData.playerName,
                playerData.steamId,
                playerData.playerId,
                this.playerData.playerName,
                this.playerData.steamId,
                this.playerData.playerId);
          
            NetworkManager._networkManager.OnClientPlayerDataChanged(playerData);
            onPlayerDataChanged?.Invoke(playerData);
            
            CmdOnPlayerDataChanged(playerData);
        }

        public void SetPlayerId(string playerId)
        {
            // Null or empty ids are ignored, and setting the same id again does nothing, so no
            // event or command is sent in those cases.
            if (string.IsNullOrEmpty(playerId)) return;
            if (!playerId.Equals(playerData.playerId))
            {
                Debug.LogFormat("NETWORK PLAYER: SetPlayerId {0} -> {1} [playerName = {2}, steamId = {3}]",
                    playerData.playerId,
                    playerId,
                    playerData.playerName,
                    playerData.steamId);
                playerData.playerId = playerId;
                
                OnPlayerDataChanged(playerData);
               
            }
        }

        public string GetPlayerId()
        {
            return playerData.playerId;
        }

        public void SetPlayerSteamId(ulong steamId)
        {
            // A Steam id of 0 is ignored, as is an unchanged id. OnStartLocalPlayer uses 0 when
            // Steam is not available.
            if(steamId.Equals(0)) return;
            if ( !steamId.Equals(playerData.steamId))
            {
                Debug.LogFormat("NETWORK PLAYER: SetPlayerSteamId {0} -> {1} [playerName = {2}, playerId = {3}]",
                    playerData.steamId,
                    steamId,
                    playerData.playerName,
                    playerData.playerId);
                playerData.steamId = steamId;
                OnPlayerDataChanged(playerData);
            }
        }

        public ulong GetPlayerSteamId()
        {
            return playerData.steamId;
        }

        public void SetPlayerName(string playerName)
        {
            // Null, empty or unchanged names are ignored, so no change is sent.
            if (string.IsNullOrEmpty(playerName)) return;
            if (!playerName.Equals(playerData.playerName))
            {
                Debug.LogFormat("NETWORK PLAYER: playerName {0} -> {1} [steamId = {2}, playerId = {3}]",
                    playerData.playerName,
                    playerName,
                    playerData.steamId,
                    playerData.playerId);
                playerData.playerName = playerName;
                OnPlayerDataChanged(playerData);
            }
        }

        public string GetPlayerName()
        {
            return playerData.playerName;
        }

        public string GetPlayerDisplayName()
        {
            return playerData.displayName;
        }

        /// <summary>
        /// Unlike the id and name setters, this has no equality check. Every call logs and sends
        /// the data again, even when isHost is unchanged.
        /// </summary>
        public void SetPlayerIsHost(bool isHost)
        {
            Debug.LogFormat("NETWORK PLAYER: playerName {0} is host: {1} [steamId = {2}, playerId = {3}]",
                    playerData.playerName,
                    isHost,
                    playerData.steamId,
                    playerData.playerId);
            playerData.isHost = isHost;
            OnPlayerDataChanged(playerData);
        }

        public bool GetPlayerIsHost()
        {
            return playerData.isHost;
        }

        /// <summary>
        /// No equality or range check: any int, including negatives, is stored and sent on each
        /// call.
        /// </summary>
        public void SetPlayerPoints(int points)
        {
            Debug.LogFormat("NETWORK PLAYER: playerName {0} points: {1} [steamId = {2}, playerId = {3}]",
                playerData.playerName,
                points,
                playerData.steamId,
                playerData.playerId);
            playerData.points = points;
            OnPlayerDataChanged(playerData);
        }

        public int GetPlayerPoints()
        {
            return playerData.points;
        }

        public string GetPlayerTitleID()
        {
            return playerData.playerTitleID;
        }

        /// <summary>
        /// Stores the title id as given, including null, and sends it on every call.
        /// </summary>
        public void SetPlayerTitleID(string playerTitleId)
        {
            Debug.LogFormat("NETWORK PLAYER: playerName {0} titleID: {1} [steamId = {2}, playerId = {3}]",
                playerData.playerName,
                playerTitleId,
                playerData.steamId,
                playerData.playerId);
            playerData.playerTitleID = playerTitleId;
            OnPlayerDataChanged(playerData);
        }

        public MetaBannerData GetMetaBannerData()
        {
            return playerData.metaBannerData;
        }

        /// <summary>
        /// Calls metaBannerData.ToString() for the log before storing the value, then sends the
        /// update on every call.
        /// </summary>
        public void SetMetaBannerData(MetaBannerData metaBannerData)
        {
            Debug.LogFormat("NETWORK PLAYER: playerName {0} metaBannerData: {1} [steamId = {2}, playerId = {3}]",
                playerData.playerName,
                metaBannerData.ToString(),
                playerData.steamId,
                playerData.playerId);
            playerData.metaBannerData = metaBannerData;
            OnPlayerDataChanged(playerData);
        }
        
        [Client]        //CLIENT
        public void UpdatePlayersList()
        {
            // Does nothing but warn when no client is active. Otherwise it asks for the player
            // list update through CmdUpdatePlayersList.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::UpdatePlayersList()' called when client was not active");
                return;
            }
            Debug.LogFormat("NETWORK PLAYER: UpdatePlayersList");
            CmdUpdatePlayersList();
        }

        public override void OnStartClient()
        {
            // Logs, runs Mirror's base start, then notifies onClientStarted subscribers with this
            // player.
            Debug.LogFormat("NETWORK PLAYER: OnStartClient [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            base.OnStartClient();
            onClientStarted?.Invoke(this);
        }


        /// <summary>
        /// Runs only for the player object this client owns. It registers that object as the
        /// manager's localPlayer first, and as hostPlayer too when this client is also the host,
        /// before playerData is filled.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            NetworkManager._networkManager.localPlayer = this;
           
        
            if (NetworkClient.activeHost)
            {
                NetworkManager._networkManager.hostPlayer = this;
            }

            // The PlayerPrefs name wins. The Steam persona name is used only when that name is
            // empty, and only when Steam is initialized and the project is a Steam one, since the
            // Steamworks calls need an initialized Steam API.
            string playerName = GetPlayerNameFromPlayerPrefs() ;
            ulong steamId = 0;
            if(SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                steamId = SteamUser.GetSteamID().m_SteamID;
                // Getting the Steam Username, if the player doesn't have a name in the PlayerPrefs
                if (string.IsNullOrEmpty(playerName))
                {
                    string newPlayerName = SteamFriends.GetPersonaName();
                    // An empty persona name or the literal "[unknown]" is not used. Otherwise it
                    // is saved back to PlayerPrefs, so later starts take it from there.
                    if (!string.IsNullOrEmpty(newPlayerName)&&!newPlayerName.Equals("[unknown]"))
                    {
                        SetPlayerNameFromPlayerPrefs(newPlayerName);
                        playerName = newPlayerName;
                    }
                }
            }
              
            // Name, Steam id, banner and title are written straight into playerData, with no
            // setter. That skips the setters' empty and zero checks, so an empty name or a Steam
            // id of 0 is stored here as is.
            playerData.playerName = playerName;
            playerData.steamId = steamId;
            playerData.metaBannerData = GetPlayerProfileData().BannerData;
            playerData.playerTitleID = GetPlayerProfileData().GetCurrentTitle().LocaID;

            // Sends the filled data once through OnPlayerDataChanged, which already calls
            // CmdOnPlayerDataChanged, then calls CmdOnPlayerDataChanged directly again.
            OnPlayerDataChanged(playerData);
            CmdOnPlayerDataChanged(playerData);
            
            Debug.LogFormat("NETWORK PLAYER: OnStartLocalPlayer [displayName = {0}, playerName = {1} playerId = {2}]", playerData.displayName, playerData.playerName, playerData.playerId);
            
            // Reads isHost from playerData, so this branch runs only if isHost was already set to
            // true before local start. The host publishes its completed Unlock-type objectives
            // into the synced list and then applies them with UpdateHostMetaUnlockIDs.
            if (GetPlayerIsHost())
            {
                // Getting MetaUnlock Objectives
                NetworkhostMetaUnlockedObjectives = GetCompletedObjectivesByType(ObjectiveType.Unlock);
                UpdateHostMetaUnlockIDs(hostMetaUnlockedObjectives);
            }

            // The base call and the onLocalPlayerStarted event come last, so subscribers see
            // playerData and the host unlock list already filled.
            base.OnStartLocalPlayer();
            onLocalPlayerStarted?.Invoke(this);

        }

        public override void OnStartServer()
        {
            Debug.LogFormat("NETWORK PLAYER: OnStartServer [displayName = {0}, playerId = {1}]", playerData.displayName,
                playerData.playerId);
            base.OnStartServer();
            // Unity calls UpdateData by its string name, first after 1 second and then every
            // second. Renaming the method would make these calls fail silently.
            InvokeRepeating("UpdateData", 1, 1);
        }

        public override void OnStopServer()
        {
            Debug.LogFormat("NETWORK PLAYER: OnStopServer [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            // Removes the player from the network manager by playerId, so the id must still be set
            // when the server stops.
            NetworkManager._networkManager.RemovePlayerById(playerData.playerId);
            
            base.OnStopServer();}

        public override void OnStopClient()
        {
            Debug.LogFormat("NETWORK PLAYER: OnStopClient [displayName = {0}, playerId = {1}]", playerData.playerName, playerData.playerId);
            // Subscribers to onClientStopped are told before the network manager's OnClientStopped
            // runs, and the base stop runs last.
            onClientStopped?.Invoke(this);
            NetworkManager._networkManager.OnClientStopped(this);
            base.OnStopClient();
        }

        [ServerCallback]
        void UpdateData()
        {
            if (!NetworkServer.active) { return; }
        }
    }

   
}
