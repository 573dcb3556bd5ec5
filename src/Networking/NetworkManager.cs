using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using DG.Tweening;


using Mirror;

using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Objectives;
using SelviNia.UI;
using SelviNia.Utilities;

namespace SelviNia.Networking
{
    public class NetworkManager : Mirror.NetworkManager
    {
        [SerializeField] private string uriSheme = "tcp4://";
        /// <summary>
        /// List of connected player (NetworkPlayer object on server)
        /// </summary>
        public List<NetworkPlayer> connectedPlayers = new List<NetworkPlayer>();
        [SerializeField] private Mirror.FizzySteam.FizzySteamworks steamworksTransport;
        [SerializeField] private Mirror.Transport defaultTransport;

        /// <summary>
        /// Player datas from all the connected players
        /// </summary>
        private List<NetworkPlayer.NetworkPlayerData> allPlayerDatas = new List<NetworkPlayer.NetworkPlayerData>();

        #region Current Player Variables
        public NetworkPlayer localPlayer;
        #endregion
        public NetworkPlayer hostPlayer;

        #region Multiplayer specific
        // multiplayer gameData (not call OnGameDataUpdated events)
        public Action<MapSize, MapShape, LandscapeType, string, int, MultiplayerTargetScoreType, GameMode> onGameDataUpdated;
        public Action<GameData> onLoadedGameDataSet;
        #endregion

        #region Events
        public Action<NetworkPlayer> onClientLoadedGameDataSet;
        public Action<NetworkPlayer> onLocalPlayerConnected;
        public Action<NetworkPlayer> onPlayerConnected;
        public Action<NetworkPlayer> onServerLocalPlayerStarted;
        public Action<NetworkPlayer> onPlayerStarted;
        public Action<NetworkPlayer> onPlayerStopped;
        public Action<NetworkPlayer> onClientPlayerDisconnected;
        public Action<List<NetworkPlayer>> onPlayerListChanged;
        public Action<NetworkPlayer.NetworkPlayerData> onPlayerDataChanged, onClientPlayerDataChanged;
        public Action onServerReady;
        #endregion

        public static NetworkManager _networkManager { get; internal set; }
        public string UriSheme { get => uriSheme; }

        #region adressable scene loading
        public static AsyncOperationHandle<SceneInstance> loadingAdressableSceneAsync; // required for custom scene loading in adressables (default mirror loading only support SceneManager.LoadSceneAsync)
        bool isLoadingScene = false;
        #endregion

        public List<NetworkPlayer.NetworkPlayerData> AllPlayerDatas { get => allPlayerDatas; }
        public int connectedPlayersCount { get => connectedPlayers.Count; }
        public bool UseSteamworksTransport
        {
            set
            {
                // Steal the old 'Transport.activeTransport' and replace it with the new ones
                if (value)
                {
                    transport = steamworksTransport;
                }
                else
                {
                    transport = defaultTransport;
                }

                // Replace the default transport with the new one
                Transport.active = transport;
            }
        }

        #region Unity Callbacks
        /// <summary>
        /// Runs on both Server and Client
        /// Networking is NOT initialized when this fires
        /// </summary>
        public override void Awake()
        {
            // The first instance becomes the static reference; later instances leave it unchanged.
            if (_networkManager == null)
            {
                _networkManager = this;
            }
            base.Awake();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Handlers are cleared on destroy so objects subscribed to this manager are no longer
            // held by it or called through it.
            onLocalPlayerConnected = null;
            onPlayerConnected = null;
            onServerLocalPlayerStarted = null;
            onServerReady = null;
            onPlayerDataChanged = null;
        }

        /// <summary>
        /// Scene load polling replaces the base LateUpdate, which is not called.
        /// </summary>
        public override void LateUpdate()
        {
            UpdateScene();
        }

        #endregion

        #region Server and Client

        /// <summary>
        /// Updates the player datas list
        /// </summary>
        /// <param name="allPlayerDatas"></param>
        [Client]
        public void SetAllPlayerDatas(List<NetworkPlayer.NetworkPlayerData> allPlayerDatas)
        {
            // A copy is stored so later changes to the caller's list do not change this one.
            this.allPlayerDatas = new List<NetworkPlayer.NetworkPlayerData>(allPlayerDatas);
        }

        /// <summary>
        /// Returns the first unique playerData corresponding to the id matching the playerId variable
        /// </summary>
        /// <param name="playerId"></param>
        /// <returns></returns>
        [Client]
        public NetworkPlayer.NetworkPlayerData? GetPlayerDataById(string playerId)
        {
            for (int i = 0; i < allPlayerDatas.Count; i++)
            {
                if (allPlayerDatas[i].playerId == playerId)
                {
                    return allPlayerDatas[i];
                }
            }
            // Null means no player data carries this id.
            return null;
        }

        #endregion

        #region Server Callbacks

        /// <summary>
        /// Gets a player's NetworkPlayer script by a given ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>The NetworkPlayerScript attached to the player object matching the given I. null if not found</returns>
        [Server]
        public NetworkPlayer GetPlayerById(string id)
        {
            Debug.LogFormat("NETWORK MANAGER: GetPlayerById {0} (current connected: {1})",
            id, connectedPlayers.Count);
            foreach (NetworkPlayer player in connectedPlayers)
            {
                if (player.GetPlayerId().Equals(id))
                {
                    Debug.LogFormat("NETWORK MANAGER: player name: {0}",
                    player.playerData.displayName);
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// Remove the player with the given ID from the list of players
        /// </summary>
        /// <param name="id"></param>
        [Server]
        public void RemovePlayerById(string id)
        {
            Debug.LogFormat("NETWORK MANAGER: RemovePlayerById {0} (current connected: {1})",
            id, connectedPlayers.Count);
            int index = -1;
            for (int i = 0; i < connectedPlayers.Count; i++)
            {
                if (connectedPlayers[i].GetPlayerId().Equals(id))
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                NetworkPlayer p = connectedPlayers[index];

                bool currentTurnPlayerRemoved = false;
                Debug.LogFormat("NETWORK MANAGER: remove player {0} ({1})",
                    p.playerData.displayName, index);
                // The host's own player (server and local) is only dropped from the list; every
                // other player also has its network object removed.
                if (!p.isServer || !p.isLocalPlayer)
                {
                    if (GameNetworking.networking != null)
                    {
                        // Compared before RemoveAt, because afterwards the index no longer refers
                        // to the removed player.
                        if (GameNetworking.networking != null && GameNetworking.networking.currentTurnPlayerIndex == index)
                        {
                            currentTurnPlayerRemoved = true;
                        }
                        // If Mirror's removal throws, the object is destroyed directly so the
                        // player is still gone, and the list entry is removed below either way.
                        try
                        {
                            NetworkServer.RemovePlayerForConnection(p.connectionToServer, true);
                        }
                        catch (System.Exception)
                        {
                            Destroy(connectedPlayers[index].gameObject);
                        }

                        // remove connexion
                        connectedPlayers.RemoveAt(index);
                        // The list has already shrunk by one here, so connectedPlayersCount is the
                        // count after removal and the turn index is recomputed against it.
                        if (GameNetworking.networking != null)
                        {
                            // When the removed player held the turn and nobody is left, no new
                            // turn is started and the index is left as it was.
                            if (currentTurnPlayerRemoved && _networkManager.connectedPlayersCount > 0)
                            {
                                // If the current turn player removed, change the turn
                                int newCurentTurnIndex = index % _networkManager.connectedPlayersCount;
                                GameNetworking.networking.StartPlayersTurn(p, newCurentTurnIndex);
                            }
                            else if (GameNetworking.networking.currentTurnPlayerIndex > index)
                            {
                                // if the current turn player index is greater than the removed one, decrement it
                                GameNetworking.networking.currentTurnPlayerIndex--;
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            NetworkServer.RemovePlayerForConnection(p.connectionToServer, true);
                        }
                        catch (System.Exception)
                        {
                            Destroy(connectedPlayers[index].gameObject);
                        }

                        // remove connexion
                        connectedPlayers.RemoveAt(index);
                    }
                }
                else
                {
                    connectedPlayers.RemoveAt(index);
                }
            }
            // Raised and sent to every remaining player even when no player matched the id, so
            // callers always receive the current list.
            onPlayerListChanged?.Invoke(connectedPlayers);
            foreach (NetworkPlayer p in connectedPlayers)
            {
                p.RpcUpdatePlayersList(connectedPlayers);
            }
        }

        /// <summary>
        /// Destroy all players from server list
        /// </summary>
        [Server]
        public void RemoveAllPlayers()
        {
            Debug.LogFormat("NETWORK MANAGER: RemoveAllPlayers (current connected: {0})",
            connectedPlayers.Count);
            // Objects are destroyed directly, without Mirror's per-connection removal, and then
            // the list is cleared.
            foreach (NetworkPlayer p in connectedPlayers)
            {
                Debug.LogFormat("NETWORK MANAGER: remove player name: {0}",
                p.playerData.displayName);
                Destroy(p.gameObject);
            }
            connectedPlayers.Clear();
            onPlayerListChanged?.Invoke(connectedPlayers);
        }

        /// <summary>
        /// Event that fires when playerData of a connected player is changed
        /// </summary>
        /// <param name="playerData"></param>
        private void OnPlayerDataChanged(NetworkPlayer.NetworkPlayerData playerData)
        {
            onPlayerDataChanged?.Invoke(playerData);
        }

        #endregion

        #region Client Callbacks

        /// <summary>
        /// Event that fires when playerDatas on the client were updated.
        /// This function is called from the server to all connected clients
        /// </summary>
        /// <param name="playerData"></param>
        public void OnClientPlayerDataChanged(NetworkPlayer.NetworkPlayerData playerData)
        {
            onClientPlayerDataChanged?.Invoke(playerData);
        }

        #endregion

        #region Start and Host Calls

        /// <summary>
        /// Stop host if running host, or client if only a client is running
        /// </summary>
        public void Stop()
        {
            Debug.Log("NETWORK MANAGER: Stop");
            // Nothing is stopped while the static instance is inactive or disabled.
            if (_networkManager.isActiveAndEnabled)
            {
                // stop server
                if (NetworkServer.active && NetworkClient.isConnected)
                {
                    Debug.Log("NETWORK MANAGER: StopHost");
                    StopHost();
                    return;
                }
                // stop client
                if (NetworkClient.isConnected)
                {
                    Debug.Log("NETWORK MANAGER: StopClient");
                    StopClient();
                }
            }
        }

        /// <summary>
        /// NEED OVERRIDE
        /// </summary>
        public override void OnStartHost()
        {
            Debug.LogFormat("NETWORK MANAGER: OnStartHost");
            base.OnStartHost();
        }

        /// <summary>
        /// NEED OVERRIDE
        /// </summary>
        public override void OnStartServer()
        {
            Debug.LogFormat("NETWORK MANAGER: OnStartServer");
            base.OnStartServer();
        }


        /// <summary>
        /// NEED OVERRIDE
        /// </summary>
        /// <param name="conn"></param>
        public override void OnServerConnect(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerConnect [connId={0}]",
            conn.connectionId);
            base.OnServerConnect(conn);
        }

        /// <summary>
        /// NEED OVERRIDE
        /// </summary>
        /// <param name="conn"></param>
        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerDisconnect [connId={0}]",
            conn.connectionId);

            // Remove player with conn
            if (conn != null)
            {
                foreach (NetworkPlayer p in connectedPlayers)
                {
                    // Only remote players are matched, by their connection on the server, so the
                    // host's own player is never removed through a disconnect.
                    if (p != null && !p.isLocalPlayer && conn != null && p.connectionToClient != null && p.connectionToClient.connectionId.Equals(conn.connectionId))
                    {
                        Debug.LogFormat("NETWORK MANAGER: remove player name {0}",
                        p.playerData.displayName);
                        RemovePlayerById(p.GetPlayerId());
                        // Stop at the first match, since RemovePlayerById changes connectedPlayers
                        // and continuing the foreach would fail.
                        break;
                    }
                }

                base.OnServerDisconnect(conn);
            }
        }

        /// <summary>
        /// OVERRIDE: called when new player is added to server (called after OnServerConnect)
        /// </summary>
        /// <param name="conn"></param>
        public override void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerAddPlayer [connId={0}]",
            conn.connectionId);

            // The connection id as a string is the player id used by GetPlayerById and
            // RemovePlayerById; with Mirror the host's local connection has id 0.
            string playerId = conn.connectionId.ToString();
            bool isHost = false;

            GameObject newPlayerObj = GameObject.Instantiate(playerPrefab);
            newPlayerObj.name = $"{playerPrefab.name} [connId={conn.connectionId}], playerId={playerId}";

            // The object must be registered as the connection's player before isLocalPlayer is
            // read below, or the host's own player would not be seen as local.
            NetworkServer.AddPlayerForConnection(conn, newPlayerObj);
            NetworkPlayer newPlayer = newPlayerObj.GetComponent<NetworkPlayer>();

            connectedPlayers.Add(newPlayer);

            // add server events
            newPlayer.onPlayerDataChanged += OnPlayerDataChanged;
            newPlayer.onClientStopped += OnClientStopped;
            // Each handler is removed before being added so that a handler is never attached twice
            // to the same player.
            newPlayer.onClientStarted -= onPlayerStarted;
            newPlayer.onClientStarted += onPlayerStarted;
            newPlayer.onPlayerListChanged -= onPlayerListChanged;
            newPlayer.onPlayerListChanged += onPlayerListChanged;

            if (newPlayer.isLocalPlayer)
            {
                _networkManager.localPlayer = newPlayer;
                isHost = true;
                newPlayer.onLocalPlayerStarted -= onServerLocalPlayerStarted;
                newPlayer.onLocalPlayerStarted += onServerLocalPlayerStarted;
                onLocalPlayerConnected?.Invoke(newPlayer);
            }
            // Id and host flag are set after the local check, because isHost depends on it, and
            // then announced through OnPlayerDataChanged.
            newPlayer.playerData.playerId = playerId;
            newPlayer.playerData.isHost = isHost;
            newPlayer.OnPlayerDataChanged(newPlayer.playerData);

            // host - unlocked objectives sync
            if (!isHost)
            {
                // give already unlocked objectives to synchronize client's unlockes objectives list
                newPlayer.NetworkhostMetaUnlockedObjectives = MetaProgression.GetCompletedObjectivesByType(ObjectiveType.Unlock);  // NOTE: this function get unlocked unlocked objective status on CLIENT-SIDE
            }

            onPlayerConnected?.Invoke(newPlayer);
            onPlayerListChanged?.Invoke(connectedPlayers);
        }

        public override void OnServerReady(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerReady [connId={0}]",
            conn.connectionId);
            base.OnServerReady(conn);
            onServerReady?.Invoke();
        }
        #endregion

        #region Stop Calls
        /// <summary>
        /// NEED OVERRIDE
        /// Called when stopping Host, to change the scene of every players
        /// </summary>
        public override void OnStopHost()
        {
            // Handle all players except the host player leaving the game
            foreach (NetworkPlayer p in connectedPlayers)
            {
                // Every player except the host's is sent back to the main menu scene. On the server
                // every player object is a server object, so the host's own is the local player.
                if (!p.isLocalPlayer)
                {
                    // make the player return to title
                    p.RpcLoadScene(SceneLoader.Scene.MainMenu);
                }
            }
        }
        #endregion

        #region Client Callbacks

        /// <summary>
        /// NEED OVERRIDE
        /// </summary>
        public override void OnStartClient()
        {
            Debug.LogFormat("NETWORK MANAGER: OnStartClient");
            base.OnStartClient();
        }

        /// <summary>
        /// NEED OVERRIDE
        /// </summary>
        public override void OnClientConnect()
        {
            Debug.LogFormat("NETWORK MANAGER: OnClientConnect");
            base.OnClientConnect();
        }

        /// <summary>
        /// Called on client when disconnected from the server to return to main menu
        /// </summary>
        public override void OnClientDisconnect()
        {
            Debug.LogFormat("NETWORK MANAGER: OnClientDisconnect");
            // Open back main menu scene
            if (!NetworkClient.activeHost && NetworkClient.isConnected)
            {
                GameManager.OpenMainMenu();
            }
            base.OnClientDisconnect();
        }

        /// <summary>
        /// Called when one of the connected players stops
        /// </summary>
        /// <param name="player"></param>
        public void OnClientStopped(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK MANAGER: OnClientStopped [displayName = {0}, playerId = {1}]",
            player.playerData.displayName, player.playerData.playerId);
            onPlayerStopped?.Invoke(player);
        }
        #endregion

        #region Scene Management

        /// <summary>
        /// Updates the scene change (required for Addressable loading for Server and Clients)
        /// </summary>
        private void UpdateScene()
        {
            // Polled every frame because the Addressables handle gives no Mirror callback;
            // FinishLoadScene then re-enables server message handling.
            if (isLoadingScene && loadingAdressableSceneAsync.IsDone)
            {
                try
                {
                    FinishLoadScene();
                }
                finally
                {
                    // Cleared in finally so that an exception in FinishLoadScene does not make it
                    // run again every frame.
                    isLoadingScene = false;
                }
            }

        }

        /// <summary>
        /// Server function called after calling ServerChangeScene
        /// </summary>
        /// <param name="newSceneName"></param>
        public override void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName))
            {
                Debug.LogError("ServerChangeScene empty scene name");
                return;
            }

            // A second request for the scene already loading is ignored, while a request for a
            // different scene goes ahead.
            if (NetworkServer.isLoadingScene && newSceneName == networkSceneName)
            {
                Debug.LogError("Scene change is already in progress for " + newSceneName);
                return;
            }

            // Clients are set not ready before the new scene name is stored, so no spawn messages
            // reach them during the change.
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;

            // Let server prepare for scene change
            OnServerChangeScene(newSceneName);

            // set server flag to stop processing messages while changing scenes
            // it will be re-enabled in FinishLoadScene.
            NetworkServer.isLoadingScene = true;

            // Addressable load replacing loadingSceneAsync
            loadingAdressableSceneAsync = SceneLoader.LoadAddressableSceneStatic(SceneLoader.GetSceneByName(newSceneName));
            isLoadingScene = true;

            // ServerChangeScene can be called when stopping the server
            // when this happens the server is not active so does not need to tell clients about the change
            if (NetworkServer.active)
            {
                // notify all clients about the new scene
                NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName, customHandling = true });
            }

            // Spawn positions are reset because the new scene registers its own start positions.
            startPositionIndex = 0;
            startPositions.Clear();
        }

        /// <summary>
        /// Client callback
        /// </summary>
        /// <param name="newSceneName"></param>
        /// <param name="sceneOperation"></param>
        /// <param name="customHandling"></param>
        public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
        {
            // Only pure clients load here; on a host the server's own load already covers the
            // local client.
            if (!NetworkClient.activeHost && NetworkClient.isConnected)
            {
                if (customHandling)
                {
                    // Load async scene in Addressable only
                    SceneLoader.Scene sceneToLoad = SceneLoader.GetSceneByName(newSceneName);
                    // A request for the main menu scene is skipped when that scene is already loaded,
                    // so it is not reloaded; the change is finished at once, so the client is ready
                    // again.
                    if (sceneToLoad == SceneLoader.Scene.MainMenu && SceneLoader.IsSceneLoaded(sceneToLoad))
                    {
                        FinishLoadScene();
                        return;
                    }

                    // With an overlay present the load starts only when its fade-in ends, so the
                    // scene does not swap visibly; without one it starts at once.
                    OverlayPanel overlay = FindObjectOfType<OverlayPanel>();
                    Action loadScene = () =>
                    {
                        // enable loading screen at the end of fade in animation (EventTrigger in the Overlay animation)
                        if (SceneLoader.GetSceneByName(newSceneName) == SceneLoader.Scene.GameplayScene)
                        {
                            GameManager.TryShowLoadingScreen();
                        }
                        loadingAdressableSceneAsync = SceneLoader.LoadAddressableSceneStatic(sceneToLoad);
                        isLoadingScene = true;
                    };
                    if (overlay != null)
                    {
                        overlay.StartFadeIn(loadScene);
                    }
                    else
                    {
                        loadScene.Invoke();
                    }
                }
                else
                {
                    // Without custom handling Mirror loads the scene itself, so only the fade and
                    // loading screen are started here.
                    OverlayPanel overlay = FindObjectOfType<OverlayPanel>();
                    if (overlay != null)
                    {
                        overlay.StartFadeIn(null);
                    }
                    if (SceneLoader.GetSceneByName(newSceneName) == SceneLoader.Scene.GameplayScene)
                    {
                        GameManager.TryShowLoadingScreen();
                    }
                }
            }
            // else host calls 'OnLocalLoadCustomSceneAsyncComplete' (see NetworkPlayer)
            base.OnClientChangeScene(newSceneName, sceneOperation, customHandling);// does nothing
        }

        /// <summary>
        /// Called on the client when it finishes loading a scene using ServerChangeScene.
        /// <para>If <see cref="NetworkManager.autoCreatePlayer">autoCreatePlayer</see> is set and the client has not been
        /// sent a player, this will send a <see cref="AddPlayerMessage">AddPlayerMessage</see> to
        /// the server after this function returns.</para>
        /// </summary>
        public override void OnClientSceneChanged()
        {
            base.OnClientSceneChanged();
        }
        #endregion
    }
}
