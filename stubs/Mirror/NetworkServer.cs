// Stand-in for Mirror (networking library): server and client state for one process (host + in-process clients). Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static bool isLoadingScene;
        internal static int maxConnections;
        internal static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        internal static NetworkConnectionToClient localConnection;
        // One object world: the server's spawned objects are also the ones every client sees.
        internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        private static uint nextNetId = 1;
        private static int nextConnectionId = 1;

        /// <summary>
        /// This stub only sets the flags. Mirror's Listen also starts the active transport
        /// listening for connections.
        /// </summary>
        internal static void Listen(int maxConns)
        {
            MirrorRuntime.Touch();
            maxConnections = maxConns;
            active = true;
        }

        internal static void SetLocalConnection(NetworkConnectionToClient conn)
        {
            conn.isLocalClient = true;
            localConnection = conn;
            connections[conn.connectionId] = conn;
        }

        // A second (third…) player joins as a client inside this process: OnServerConnect, OnServerReady and
        // OnServerAddPlayer run on the network manager as for a remote client. Returns null when no server runs or it is full.
        public static NetworkConnectionToClient ConnectInProcessClient()
        {
            if (!active)
            {
                Debug.LogError("NetworkServer.ConnectInProcessClient: the server is not active.");
                return null;
            }
            if (connections.Count >= maxConnections)
            {
                Debug.LogWarning($"NetworkServer.ConnectInProcessClient: server full ({maxConnections} connections).");
                return null;
            }
            var conn = new NetworkConnectionToClient(nextConnectionId++);
            connections[conn.connectionId] = conn;
            NetworkManager manager = NetworkManager.singleton;
            if (manager != null)
            {
                manager.OnServerConnect(conn);
                manager.OnServerReady(conn);
                if (manager.autoCreatePlayer)
                {
                    manager.OnServerAddPlayer(conn);
                }
            }
            return conn;
        }

        // An in-process client left (conn.Disconnect()).
        internal static void OnClientDisconnected(NetworkConnectionToClient conn)
        {
            if (!connections.Remove(conn.connectionId))
            {
                return;
            }
            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnServerDisconnect(conn);
            }
            else
            {
                DestroyPlayerForConnection(conn);
            }
        }

        internal static void SetClientReady(NetworkConnectionToClient conn)
        {
            // This stub only sets the flag. Mirror also spawns, for this connection, the objects
            // it observes once it becomes ready.
            conn.isReady = true;
        }

        public static void SetAllClientsNotReady()
        {
            foreach (NetworkConnectionToClient conn in connections.Values)
            {
                conn.isReady = false;
                if (conn.isLocalClient)
                {
                    NetworkClient.ready = false;
                }
            }
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            if (conn == null || player == null)
            {
                Debug.LogWarning("AddPlayerForConnection: no connection or no player object.");
                return false;
            }
            // Mirror logs a warning and returns false when the player has no NetworkIdentity, but
            // this stub adds one.
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                identity = player.AddComponent<NetworkIdentity>();
            }
            if (conn.identity != null)
            {
                Debug.Log("AddPlayer: player object already exists for " + conn);
                return false;
            }
            conn.identity = identity;
            identity.connectionToClient = conn;
            SetClientReady(conn);

            identity.netId = nextNetId++;
            identity.destroyCalled = false;
            spawned[identity.netId] = identity;
            identity.isServer = true;
            identity.InvokeStartServer();

            // The host's client sees the new object at once; for the host's own connection it is the local player.
            if (NetworkClient.active && NetworkClient.isConnected)
            {
                identity.isClient = true;
                if (conn.isLocalClient)
                {
                    identity.isLocalPlayer = true;
                    identity.connectionToServer = NetworkClient.connection;
                    NetworkClient.localPlayer = identity;
                }
                identity.InvokeStartClient();
                if (identity.isLocalPlayer)
                {
                    identity.InvokeStartLocalPlayer();
                }
            }
            return true;
        }

        // Takes the player away from its connection (a client-side connection means the host's own).
        public static void RemovePlayerForConnection(NetworkConnection conn, bool destroyServerObject = false)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(conn), "RemovePlayerForConnection: no connection.");
            }
            NetworkConnectionToClient serverConn = conn as NetworkConnectionToClient ?? (conn is NetworkConnectionToServer ? localConnection : null);
            if (serverConn == null || serverConn.identity == null)
            {
                return;
            }
            NetworkIdentity identity = serverConn.identity;
            serverConn.identity = null;
            DestroyObject(identity, destroyServerObject);
        }

        internal static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            if (conn.identity != null)
            {
                NetworkIdentity identity = conn.identity;
                conn.identity = null;
                DestroyObject(identity, true);
            }
        }

        // Stops the object on the host's client and on the server, then forgets it (and destroys it when asked).
        internal static void DestroyObject(NetworkIdentity identity, bool destroyGameObject)
        {
            if (ReferenceEquals(identity, null) || identity.destroyCalled)
            {
                return;
            }
            identity.destroyCalled = true;
            if (identity.isClient)
            {
                identity.InvokeStopClient();
            }
            if (identity.isServer)
            {
                identity.InvokeStopServer();
            }
            spawned.Remove(identity.netId);
            if (identity.connectionToClient != null && ReferenceEquals(identity.connectionToClient.identity, identity))
            {
                identity.connectionToClient.identity = null;
            }
            if (ReferenceEquals(NetworkClient.localPlayer, identity))
            {
                NetworkClient.localPlayer = null;
            }
            identity.isServer = identity.isClient = identity.isLocalPlayer = false;
            identity.netId = 0;
            if (destroyGameObject && identity.gameObject != null)
            {
                UnityEngine.Object.Destroy(identity.gameObject);
            }
        }

        // Messages go straight to the receivers in this process; the host's client handles the scene message.
        public static void SendToAll<T>(T message, int channelId = 0, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            if (!active)
            {
                Debug.LogWarning("Can not send using NetworkServer.SendToAll<T>(T msg) because NetworkServer is not active");
                return;
            }
            // This stub delivers only a SceneMessage, and only to the host's client through
            // OnClientChangeScene, ignoring channelId and sendToReadyOnly. Mirror serializes any
            // message and sends it to every connection, or only to ready ones when asked.
            if (message is SceneMessage scene && NetworkClient.isConnected && NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnClientChangeScene(scene.sceneName, scene.sceneOperation, scene.customHandling);
            }
        }

        internal static void ResetStatics()
        {
            active = false;
            isLoadingScene = false;
            connections.Clear();
            spawned.Clear();
            localConnection = null;
            nextNetId = 1;
            nextConnectionId = 1;
        }

        internal static void Shutdown()
        {
            NetworkManager manager = NetworkManager.singleton;
            foreach (NetworkConnectionToClient conn in connections.Values.ToList())
            {
                connections.Remove(conn.connectionId);
                if (manager != null)
                {
                    manager.OnServerDisconnect(conn);
                }
                else
                {
                    DestroyPlayerForConnection(conn);
                }
            }
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                DestroyObject(identity, true);
            }
            spawned.Clear();
            connections.Clear();
            localConnection = null;
            isLoadingScene = false;
            active = false;
            // A new session numbers its in-process clients from 1 again (player ids follow join order).
            nextConnectionId = 1;
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool activeHost { get; internal set; }
        public static bool isConnected { get; internal set; }
        public static bool ready { get; set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        internal static NetworkConnectionToServer connection;

        internal static void ResetStatics()
        {
            active = false;
            activeHost = false;
            isConnected = false;
            ready = false;
            localPlayer = null;
            connection = null;
        }

        internal static void ConnectHost()
        {
            MirrorRuntime.Touch();
            active = true;
            activeHost = true;
            connection = new NetworkConnectionToServer();
        }

        // Tells the server this client has loaded its scene.
        internal static bool Ready()
        {
            // Mirror logs an error and returns false when the client is already ready, but this
            // stub readies it again. The host's readiness also reaches OnServerReady here by a
            // direct call, not by a ready message.
            if (!isConnected || connection == null)
            {
                return false;
            }
            ready = true;
            connection.isReady = true;
            if (activeHost && NetworkServer.localConnection != null && NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnServerReady(NetworkServer.localConnection);
            }
            return true;
        }

        // Asks the server for this client's player object.
        internal static bool AddPlayer()
        {
            // Mirror also refuses, with an error, while the client is not yet ready, and this stub
            // has no such check. For a client that is not the host's, this stub returns false
            // without sending any request.
            if (localPlayer != null)
            {
                Debug.LogError("NetworkClient.AddPlayer: a player object already exists");
                return false;
            }
            if (activeHost && NetworkServer.localConnection != null && NetworkManager.singleton != null)
            {
                NetworkManager.singleton.OnServerAddPlayer(NetworkServer.localConnection);
                return true;
            }
            return false;
        }

        internal static void Disconnect()
        {
            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.StopClient();
            }
            else
            {
                Shutdown();
            }
        }

        // The host's client stops seeing the spawned objects.
        internal static void Shutdown()
        {
            foreach (NetworkIdentity identity in NetworkServer.spawned.Values.ToList())
            {
                if (identity != null && identity.isClient)
                {
                    identity.InvokeStopClient();
                    identity.isClient = false;
                    identity.isLocalPlayer = false;
                    identity.connectionToServer = null;
                }
            }
            active = false;
            activeHost = false;
            isConnected = false;
            ready = false;
            localPlayer = null;
            connection = null;
        }
    }
}
