/*
 * Creates, finds, joins and leaves Steam lobbies, and connects them to the Mirror NetworkManager.
 * Hosting sets the name and game mode first, then asks Steam to create a lobby; OnLobbyCreated
 * starts the host and writes the host's Steam ID, version, name and mode into the lobby data.
 * Joining leaves the current lobby, and OnLobbyEntered reads the host's Steam ID as the client's
 * network address. Lobby lists and data updates come back through Steam callbacks and are
 * forwarded to the static events. Most static members go through the one instance stored in Awake.
 */
using Mirror;
using Steamworks;
using System;
using System.Collections.Generic;
using SelviNia.Gameplay;
using SelviNia.Networking;
using UnityEngine;
using NetworkManager = SelviNia.Networking.NetworkManager;

namespace Selvinia.Steamworks
{
    public class SteamLobby : MonoBehaviour
    {
        /// <summary>
        /// Holds the first SteamLobby to wake. Later instances do not replace it but are not
        /// destroyed either.
        /// </summary>
        public static SteamLobby _steamLobby;

        private static string defaultLobbyNameAppendix = "'s Lobby";

        [SerializeField] private bool disableSteamLobby = false;
        /// <summary>
        /// Reads the field through the stored instance, so it only works after some SteamLobby has
        /// run Awake.
        /// </summary>
        public static bool DisableSteamLobby => _steamLobby.disableSteamLobby;

        public static string defaultLobbyName
        {
            get
            {
                if(SteamManager.Initialized && SteamManager.IsSteamProject)
                {
                    // Outside Steam the name is just "Lobby"; with Steam it is the player's
                    // persona name followed by the appendix.
                    return $"{SteamFriends.GetPersonaName()}{defaultLobbyNameAppendix}";
                }
                return "Lobby";
            }
        }
        /// <summary>
        /// Stores the name chosen for hosting. The setters compare against it, so setting the same
        /// name again does no Steam call.
        /// </summary>
        public static string customLobbyName { get; private set; }

        /// <summary>
        /// Set when a lobby is created or entered, and reset to Nil by LeaveLobby; lobby data
        /// events for this ID also raise onCurrentLobbyDataUpdated.
        /// </summary>
        public static CSteamID steamLobbyId { get; private set; }

        public static GameMode multiplayerGameMode = GameMode.MultiplayerVS;

        /// <summary>
        /// Metadata keys written by the host and read by ExtensionMethods; the host address entry
        /// holds the host's Steam ID as a string.
        /// </summary>
        public const string hostAdressKey = "HostAdress";
        public const string nameKey = "LobbyName";
        public const string gameModeKey = "MultiplayerGameMode";
        public const string versionKey = "GameVersion";
        public const string gameStatusKey = "GameStatus";
        public static string gameStatusRunning = "GameRunning";

        /// <summary>
        /// The Callback objects are kept in fields so they stay registered while this component
        /// exists.
        /// </summary>
        protected Callback<LobbyCreated_t> lobbyCreated;
        protected Callback<GameLobbyJoinRequested_t> lobbyJoinRequested;
        protected Callback<LobbyEnter_t> lobbyEntered;
        protected Callback<LobbyInvite_t> lobbyInvited;
        protected Callback<LobbyMatchList_t> lobbyListGet;
        protected Callback<LobbyDataUpdate_t> lobbyDataUpdated;

        /// <summary>
        /// onLobbyDataUpdated fires for every lobby whose data arrives; onCurrentLobbyDataUpdated
        /// fires only for the current lobby. The three issue events report why a join was refused.
        /// </summary>
        public static Action<LobbyMatchList_t> onLobbyDataGet = null;
        public static Action<CSteamID> onLobbyDataUpdated = null;
        public static Action<CSteamID> onCurrentLobbyDataUpdated = null;
        public static Action<CSteamID> onJoinLobbyFromOutside = null;
        public static Action onGameVersionIssue = null;
        public static Action onGameFullIssue = null;
        public static Action onGameRunningIssue = null;

        /// <summary>
        /// Rebuilt from scratch on every lobby list result.
        /// </summary>
        public static List<CSteamID> steamLobbyIds = new List<CSteamID>();

        /// <summary>
        /// The lobby whose data update should trigger a deferred join; any other lobby's updates
        /// are ignored by JoinLobbyOnRequest.
        /// </summary>
        private CSteamID requestedJoinLobbyId = CSteamID.Nil;

        void Awake()
        {
            if(_steamLobby == null)
            {
                _steamLobby = this;
            }
        }

        void Start()
        {
            // Without Steam no callbacks are registered, so no lobby results ever arrive.
            if (!SteamManager.Initialized || !SteamManager.IsSteamProject)
            {
                return;
            }
            lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            lobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequested);
            lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
            lobbyInvited = Callback<LobbyInvite_t>.Create(OnLobbyInvited);
            lobbyListGet = Callback<LobbyMatchList_t>.Create(OnLobbyListGet);
            lobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdated);
        }

        //setter for lobby name, can set on host
        public static void SetCustomLobbyName(string lobbyName)
        {
            string newLobbyName;
            if (string.IsNullOrEmpty(lobbyName))
            {
                newLobbyName = defaultLobbyName;
            }
            else
            {
                newLobbyName = lobbyName;
            }

            // The lobby data is pushed before customLobbyName is assigned: the overload skips
            // lobbies whose name equals customLobbyName, so assigning first would stop the update
            // from reaching Steam.
            if (!newLobbyName.Equals(customLobbyName))
            {
                if (steamLobbyId.IsValidSelviniaLobby())
                {
                    SetCustomLobbyName(steamLobbyId, newLobbyName);
                }
                customLobbyName = newLobbyName;
            }
        }

        //setter for lobby name, can set on host
        public static void SetCustomLobbyName(CSteamID lobbyId, string lobbyName)
        {
            // Does nothing for an invalid lobby. An empty name becomes the default name, and the
            // lobby data is only written when the name differs from the stored one.
            if (lobbyId.IsValidSelviniaLobby())
            {
                string newLobbyName;
                if (string.IsNullOrEmpty(lobbyName))
                {
                    newLobbyName = defaultLobbyName;
                }
                else
                {
                    newLobbyName = lobbyName;
                }

                if (!newLobbyName.Equals(customLobbyName))
                {
                    customLobbyName = newLobbyName;
                    SteamMatchmaking.SetLobbyData(lobbyId, nameKey, customLobbyName);
                    Debug.LogFormat("STEAM: SetCustomLobbyName (rename): {0}", SteamMatchmaking.GetLobbyData(lobbyId, nameKey));
                }
            }
        }

        //setter for the multiplayer game mode, can set on host
        public static void SetMultiplayerGameMode(GameMode multiplayerGameMode)
        {
            // The static field is always updated, so a lobby created later picks it up in
            // OnLobbyCreated. An existing valid lobby gets the mode in its data right away.
            SteamLobby.multiplayerGameMode = multiplayerGameMode;

            if (steamLobbyId.IsValidSelviniaLobby())
            {
                SetMultiplayerGameMode(steamLobbyId, SteamLobby.multiplayerGameMode);
            }
        }

        //setter for the multiplayer game mode of a lobby, can set on host
        public static void SetMultiplayerGameMode(CSteamID lobbyId, GameMode multiplayerGameMode)
        {
            if (lobbyId.IsValidSelviniaLobby())
            {
                SteamLobby.multiplayerGameMode = multiplayerGameMode;
                SteamMatchmaking.SetLobbyData(lobbyId, gameModeKey, SteamLobby.multiplayerGameMode.ToString());
                Debug.LogFormat("STEAM: SetMultiplayerGameMode: {0}", SteamMatchmaking.GetLobbyData(lobbyId, gameModeKey));
            }
        }

        //make lobby joinable or not
        public static void SetLobbyJoinable(bool joinable)
        {
            SetLobbyJoinable(steamLobbyId, joinable);
        }

        //make lobby joinable or not
        public static void SetLobbyJoinable(CSteamID lobbyId, bool joinable)
        {
            SteamMatchmaking.SetLobbyJoinable(lobbyId, joinable);
        }

        /// <summary>
        /// Looks only at the first "+connect_lobby" argument, compared without regard to case. The
        /// loop stops one short of the end so an ID argument always follows; for example,
        /// "+connect_lobby 42" requests lobby 42. A non-numeric or zero ID ends the search without
        /// a join.
        /// </summary>
        public static void CheckSteamLauchParams()
        {
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs.Length >= 2)
            {
                for (int i = 0; i < commandLineArgs.Length - 1; i++)
                {
                    if (commandLineArgs[i].ToLower() == "+connect_lobby")
                    {
                        if (ulong.TryParse(commandLineArgs[i + 1], out var lobbyIdForSteam) && lobbyIdForSteam > 0)
                        {
                            CSteamID steamLobbyId = new CSteamID(lobbyIdForSteam);
                            // The join waits for the lobby's data, because the join checks need
                            // its name, version and status.
                            _steamLobby.RequestJoinLobby(steamLobbyId);
                        }
                        break;
                    }
                }
            }
        }

        void OnJoinLobbyFromOutside(CSteamID lobbyId)
        {
            // When the lobby cannot be joined, only the first matching reason is reported, checked
            // in the order version, full, running. An invalid lobby fails HasSameGameVersion, so
            // it is reported as a version issue.
            if (lobbyId.IsJoinableSelviniaLobby())
            {
                onJoinLobbyFromOutside?.Invoke(lobbyId);
            }
            else
            {
                if (!lobbyId.HasSameGameVersion())
                {
                    onGameVersionIssue?.Invoke();
                }
                else if (lobbyId.IsFullSelviniaLobby())
                {
                    onGameFullIssue?.Invoke();
                }
                else if (lobbyId.IsRunningSelviniaLobby())
                {
                    onGameRunningIssue?.Invoke();
                }
            }
        }

        public void HostLobby(bool friendsOnly = false, string customLobbyName = null, GameMode multiplayerGameMode = GameMode.MultiplayerVS)
        {
            // Maps the flag to a friends-only or public lobby type and passes everything else
            // through unchanged.
            HostLobby(friendsOnly ? ELobbyType.k_ELobbyTypeFriendsOnly : ELobbyType.k_ELobbyTypePublic, customLobbyName, multiplayerGameMode);
        }

        public void HostLobby(ELobbyType lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly, string customLobbyName = null, GameMode multiplayerGameMode = GameMode.MultiplayerVS, bool setMaxConnections = false)
        {
            Debug.LogFormat("STEAM: HostLobby (name: {0}, mode: {1}, maxConnections: {2})", customLobbyName, multiplayerGameMode, setMaxConnections ? NetworkManager._networkManager.maxConnections : 99);

            // The name and mode are stored before the lobby exists so OnLobbyCreated can write
            // them into the new lobby's data.
            SetCustomLobbyName(customLobbyName);
            SetMultiplayerGameMode(multiplayerGameMode);

            // The member limit is either the network's maxConnections or a fixed 99. Creation
            // finishes asynchronously in OnLobbyCreated.
            if (setMaxConnections)
            {
                SteamMatchmaking.CreateLobby(lobbyType, NetworkManager._networkManager.maxConnections);
            }
            else
            {
                SteamMatchmaking.CreateLobby(lobbyType, 99);
            }
        }

        public void JoinLobby(CSteamID lobbyId)
        {
            // Leaves the current lobby before joining, so only one lobby is held at a time.
            // Entering the lobby is completed in OnLobbyEntered.
            if (lobbyId.IsJoinableSelviniaLobby())
            {
                Debug.LogFormat("STEAM: JoinLobby {0}", lobbyId);
                LeaveLobby();

                SteamMatchmaking.JoinLobby(lobbyId);
            }
            else
            {
                if (!lobbyId.HasSameGameVersion())
                {
                    onGameVersionIssue?.Invoke();
                }
                else if (lobbyId.IsFullSelviniaLobby())
                {
                    onGameFullIssue?.Invoke();
                }
                else if (lobbyId.IsRunningSelviniaLobby())
                {
                    onGameRunningIssue?.Invoke();
                }
            }
        }

        public void LeaveLobby()
        {
            LeaveLobby(steamLobbyId);
        }

        public void LeaveLobby(CSteamID lobbyId)
        {
            // steamLobbyId is cleared only when a valid ID was left; leaving with a Nil ID does
            // nothing.
            if (lobbyId.IsValid())
            {
                Debug.LogFormat("STEAM: LeaveLobby {0}", lobbyId);
                SteamMatchmaking.LeaveLobby(lobbyId);
                steamLobbyId = CSteamID.Nil;
            }
        }

        public void InviteUserToLobby(CSteamID lobbyId, CSteamID userId)
        {
            Debug.LogFormat("STEAM: InviteUserToLobby {0} {1}", userId, lobbyId);
            SteamMatchmaking.InviteUserToLobby(lobbyId, userId);
        }

        public void GetPublicLobbies(bool worldwide = true)
        {
            Debug.LogFormat("STEAM: GetPublicLobbies (worldwide: {0})", worldwide);
            // The worldwide filter is added before the request, since Steam applies filters to the
            // next list request. Results arrive in OnLobbyListGet.
            if (worldwide)
            {
                SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide);
            }
            SteamMatchmaking.RequestLobbyList();
        }

        public void GetFriendsLobbies()
        {
            // The collected IDs are used only for the count in the log; each lobby's data comes
            // back through OnLobbyDataUpdated.
            var searchedSteamLobbyIds = new List<CSteamID>();
            var friendsCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < friendsCount; i++)
            {
                var steamID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);

                // Only friends who are in a game with a valid lobby ID have their lobby's data
                // requested.
                if (SteamFriends.GetFriendGamePlayed(steamID, out var friendGameInfo) && friendGameInfo.m_steamIDLobby.IsValid())
                {
                    var steamLobbyIdBuffer = friendGameInfo.m_steamIDLobby;

                    SteamMatchmaking.RequestLobbyData(steamLobbyIdBuffer);
                    searchedSteamLobbyIds.Add(steamLobbyIdBuffer);
                }
            }
            Debug.LogFormat("STEAM: GetFriendsLobbies: {0}", searchedSteamLobbyIds.Count);
        }

        public void GetAllLobbies()
        {
            Debug.LogFormat($"STEAM: GetAllLobbies");
            // Combines the friends' lobby data requests with a public list request; both results
            // arrive through the callbacks.
            var friendsCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < friendsCount; i++)
            {
                var steamID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);

                if (SteamFriends.GetFriendGamePlayed(steamID, out var friendGameInfo) && friendGameInfo.m_steamIDLobby.IsValid())
                {
                    var steamLobbyIdBuffer = friendGameInfo.m_steamIDLobby;
                    SteamMatchmaking.RequestLobbyData(steamLobbyIdBuffer);
                }
            }
            SteamMatchmaking.RequestLobbyList();
        }

        void OnLobbyCreated(LobbyCreated_t result)
        {
            Debug.LogFormat($"STEAM: OnLobbyCreated...");
            // A failed creation stops here, so no host is started and steamLobbyId keeps its old
            // value.
            if (result.m_eResult != EResult.k_EResultOK)
            {
                return;
            }

            // The host is started only when networking is not already active.
            if (!NetworkManager._networkManager.isNetworkActive)
            {
                NetworkManager._networkManager.StartHost();
            }

            steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);
            // Clients use this Steam ID string as their network address in OnLobbyEntered.
            SteamMatchmaking.SetLobbyData(steamLobbyId, hostAdressKey, SteamUser.GetSteamID().ToString());

            var gameVersion = Application.version;
            SteamMatchmaking.SetLobbyData(steamLobbyId, versionKey, gameVersion);

            // Fills in the default name if none was set before the lobby was created.
            if (string.IsNullOrEmpty(customLobbyName))
            {
                customLobbyName = defaultLobbyName;
            }
            SteamMatchmaking.SetLobbyData(steamLobbyId, nameKey, customLobbyName);

            SteamMatchmaking.SetLobbyData(steamLobbyId, gameModeKey, multiplayerGameMode.ToString());
            Debug.LogFormat("STEAM: OnLobbyCreated: {0}", SteamMatchmaking.GetLobbyData(steamLobbyId, nameKey));
        }

        /// <summary>
        /// Lobby metadata must be loaded before the join checks can pass, so the join is deferred
        /// until the requested lobby's data update.
        /// </summary>
        void OnLobbyJoinRequested(GameLobbyJoinRequested_t result)
        {
            // Hands off to RequestJoinLobby; the join itself happens when this lobby's data update
            // arrives.
            var joinLobbyId = result.m_steamIDLobby;
            RequestJoinLobby(joinLobbyId);

            Debug.LogFormat("STEAM: OnLobbyJoinRequested {0}", SteamMatchmaking.GetLobbyData(joinLobbyId, nameKey));
        }

        /// <summary>
        /// Unsubscribes first so it runs once. Updates for lobbies other than the requested one
        /// are ignored.
        /// </summary>
        void JoinLobbyOnRequest(CSteamID joinLobbyId)
        {
            if (joinLobbyId != requestedJoinLobbyId)
            {
                return;
            }
            onLobbyDataUpdated -= JoinLobbyOnRequest;
            // Both JoinLobby and OnJoinLobbyFromOutside run the joinability checks, so the
            // outside-join event or an issue event follows the join attempt.
            JoinLobby(joinLobbyId);
            OnJoinLobbyFromOutside(joinLobbyId);

            Debug.LogFormat("STEAM: JoinLobbyOnRequest {0}", SteamMatchmaking.GetLobbyData(joinLobbyId, nameKey));
        }

        private void RequestJoinLobby(CSteamID lobbyId)
        {
            // The ID and the handler are set before the data request, so the update cannot arrive
            // before the handler is listening.
            requestedJoinLobbyId = lobbyId;
            onLobbyDataUpdated += JoinLobbyOnRequest;
            SteamMatchmaking.RequestLobbyData(lobbyId);
        }

        void OnLobbyEntered(LobbyEnter_t result)
        {
            Debug.LogFormat($"STEAM: OnLobbyEntered...");
            // The host also enters its own lobby; it already runs the server, so only clients go
            // on to connect.
            if (NetworkServer.active)
            {
                return;
            }

            steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);
            var hostAdress = SteamMatchmaking.GetLobbyData(steamLobbyId, hostAdressKey);
            // The host's Steam ID string from the lobby data becomes the client's network address
            // before the client starts.
            NetworkManager._networkManager.networkAddress = hostAdress;
            NetworkManager._networkManager.StartClient();

            Debug.LogFormat("STEAM: OnLobbyEntered: {0}", SteamMatchmaking.GetLobbyData(steamLobbyId, nameKey));
        }

        void OnLobbyListGet(LobbyMatchList_t result)
        {
            Debug.LogFormat("STEAM: OnLobbyListGet: {0}", result.m_nLobbiesMatching);
            // The list is cleared, then filled in Steam's index order. The lobby data for each
            // entry arrives later through OnLobbyDataUpdated.
            steamLobbyIds.Clear();
            for (int i = 0; i < result.m_nLobbiesMatching; i++)
            {
                var lobbyId = SteamMatchmaking.GetLobbyByIndex(i);
                steamLobbyIds.Add(lobbyId);
                SteamMatchmaking.RequestLobbyData(lobbyId);
            }

            // Listeners are called once the ID list is complete, but before the data for each
            // lobby has loaded.
            onLobbyDataGet?.Invoke(result);
        }

        void OnLobbyDataUpdated(LobbyDataUpdate_t result)
        {
            var lobbyId = new CSteamID(result.m_ulSteamIDLobby);
            Debug.LogFormat("STEAM: OnLobbyDataUpdated: {0}", SteamMatchmaking.GetLobbyData(lobbyId, nameKey));
            // The general event is raised first, for every lobby, and the current-lobby event only
            // when the ID matches steamLobbyId.
            onLobbyDataUpdated?.Invoke(lobbyId);
            if (lobbyId == steamLobbyId)
            {
                onCurrentLobbyDataUpdated?.Invoke(lobbyId);
            }
        }

        void OnLobbyInvited(LobbyInvite_t result)
        {
            var lobbyId = new CSteamID(result.m_ulSteamIDLobby);
            // Invitations are only logged here; nothing is joined.
            Debug.LogFormat("STEAM: OnLobbyInvited: {0}", SteamMatchmaking.GetLobbyData(lobbyId, nameKey));
        }

        //on start game called on host
        public static void OnStartGame()
        {
            // Marks the current lobby as running, which makes IsRunningSelviniaLobby true and
            // IsJoinableSelviniaLobby false for it.
            SteamMatchmaking.SetLobbyData(steamLobbyId, gameStatusKey, gameStatusRunning);
        }
    }
}
