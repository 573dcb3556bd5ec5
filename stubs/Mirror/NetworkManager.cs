// Stand-in for Mirror (networking library): the network manager base class, running host, server and clients in one process. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public bool dontDestroyOnLoad = true;
        public bool autoCreatePlayer = true;
        public Transport transport;
        public string networkAddress = "localhost";
        // The player slots of a session (the prefab's value is not known; 4 players).
        public int maxConnections = 4;
        public GameObject playerPrefab;

        internal static NetworkManager singleton;
        public static string networkSceneName { get; protected set; } = "";
        public static int startPositionIndex;
        public static List<Transform> startPositions = new List<Transform>();

        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

        internal static void ResetStatics()
        {
            singleton = null;
            networkSceneName = "";
            startPositionIndex = 0;
            startPositions.Clear();
        }

        public virtual void Awake()
        {
            MirrorRuntime.Touch();
            if (singleton != null && singleton != this)
            {
                if (dontDestroyOnLoad)
                {
                    Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                    Destroy(gameObject);
                    return;
                }
            }
            singleton = this;
            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
            if (transport == null)
            {
                transport = GetComponent<Transport>();
            }
            Transport.active = transport;
        }

        /// <summary>
        /// This stub leaves LateUpdate empty. Mirror's LateUpdate checks whether an asynchronous
        /// scene load has finished and then completes the scene change. Here that completion
        /// happens inside ServerChangeScene instead.
        /// </summary>
        public virtual void LateUpdate() { }

        public virtual void OnDestroy()
        {
            if (singleton == this)
            {
                singleton = null;
            }
        }

        public virtual void OnApplicationQuit()
        {
            if (NetworkServer.active && NetworkClient.active)
            {
                StopHost();
            }
            else if (NetworkClient.active)
            {
                StopClient();
            }
        }

        // Server and the local client start together; the local client connects at once and is given its
        // player through OnServerAddPlayer.
        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active)
            {
                Debug.LogWarning("Server or Client already started.");
                return;
            }
            singleton = this;
            Transport.active = transport;

            NetworkServer.Listen(maxConnections);
            OnStartServer();

            NetworkClient.ConnectHost();
            NetworkServer.SetLocalConnection(new NetworkConnectionToClient(0));
            OnStartHost();
            OnStartClient();

            NetworkClient.isConnected = true;
            OnServerConnect(NetworkServer.localConnection);
            OnClientConnect();
        }

        // A client alone has no server to reach in this process: it starts, then fails to connect on the next frame.
        public void StartClient()
        {
            if (NetworkClient.active)
            {
                Debug.LogWarning("Client already started.");
                return;
            }
            Transport.active = transport;
            NetworkClient.active = true;
            NetworkClient.connection = new NetworkConnectionToServer();
            OnStartClient();
            Debug.LogWarning($"NetworkManager: no server at '{networkAddress}' is reachable from this process (in-process networking only).");
            StartCoroutine(FailClientConnect());
        }

        /// <summary>
        /// This stub keeps only the URI's host as networkAddress and then fails like StartClient.
        /// Mirror hands the whole URI to the active transport to connect.
        /// </summary>
        public void StartClient(Uri uri)
        {
            if (uri != null)
            {
                networkAddress = uri.Host;
            }
            StartClient();
        }

        private IEnumerator FailClientConnect()
        {
            yield return null;
            if (!NetworkServer.active && NetworkClient.active && !NetworkClient.isConnected)
            {
                StopClient();
            }
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        private void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            OnStopServer();
            NetworkServer.Shutdown();
            startPositionIndex = 0;
            networkSceneName = "";
        }

        public void StopClient()
        {
            if (!NetworkClient.active)
            {
                return;
            }
            OnStopClient();
            OnClientDisconnect();
            NetworkClient.Shutdown();
        }

        // Base scene change: clients not ready, the scene loaded by name, the clients told, then finished.
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName))
            {
                Debug.LogError("ServerChangeScene empty scene name");
                return;
            }
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            OnServerChangeScene(newSceneName);
            NetworkServer.isLoadingScene = true;
            // This stub loads the scene with the synchronous LoadScene and finishes the change
            // within this call. Mirror loads with LoadSceneAsync and finishes only once that
            // operation is done.
            UnityEngine.SceneManagement.SceneManager.LoadScene(newSceneName);
            if (NetworkServer.active)
            {
                NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName });
            }
            startPositionIndex = 0;
            startPositions.Clear();
            FinishLoadScene();
        }

        // Ends a scene change: the server takes messages again, in-process clients (which share this process's
        // scene) report ready again, and the host's client is told.
        protected void FinishLoadScene()
        {
            NetworkServer.isLoadingScene = false;
            if (NetworkServer.active)
            {
                foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToList())
                {
                    if (!conn.isLocalClient && !conn.isReady)
                    {
                        OnServerReady(conn);
                    }
                }
            }
            if (NetworkClient.isConnected)
            {
                OnClientSceneChanged();
            }
        }

        public virtual void OnServerChangeScene(string newSceneName) { }

        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }

        public virtual void OnClientSceneChanged()
        {
            if (NetworkClient.isConnected && !NetworkClient.ready)
            {
                NetworkClient.Ready();
            }
            if (autoCreatePlayer && NetworkClient.localPlayer == null)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }

        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }

        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnectionToClient conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            // This stub always spawns the player at the prefab's own position and ignores
            // startPositions. Mirror places the player at GetStartPosition() when a start position
            // exists.
            GameObject player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnClientConnect()
        {
            if (!NetworkClient.ready)
            {
                NetworkClient.Ready();
            }
            if (autoCreatePlayer)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnClientDisconnect() { }
    }
}
