/*
 * Runs turn-based multiplayer on the server. It records which players have reported that their
 * game started and starts the match once every connected player has. It then rotates the active
 * turn through the NetworkManager's connected player list and decides when a versus or co-op match
 * is over. StartNextPlayersTurn first asks IsMultiplayerGameOver, which notifies all players
 * itself when it returns true; otherwise it ends the previous player's turn and passes that
 * player's turn data on through StartPlayersTurn. The shared state is currentTurnPlayerIndex,
 * which indexes connectedPlayers, and the maxPlayerTurn limit, which versus mode can lower as the
 * match goes on.
 */
using System.Collections.Generic;
using Mirror;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Networking
{
    public class GameNetworking : NetworkBehaviour
    {
        /// <summary>
        /// Awake sets this only when it is empty, so the first instance keeps the static accessor
        /// and later instances leave it unchanged.
        /// </summary>
        private static GameNetworking _networking = null;
        public static GameNetworking networking
        {
            get { return _networking; }
        }

        /// <summary>
        /// Read from the NetworkManager singleton on every access, so it is null until the manager
        /// has a local player.
        /// </summary>
        public NetworkPlayer localPlayer
        {
            get { return NetworkManager._networkManager.localPlayer; }
        }

        public int connectedPlayersCount
        {
            get { return NetworkManager._networkManager.connectedPlayersCount; }
        }

        /// <summary>
        /// Ids of players that reported game start. Duplicates are skipped, and the count is
        /// compared against connectedPlayers.Count to decide when the match starts.
        /// </summary>
        public List<string> startedGamePlayerIds = new List<string>();

        /// <summary>
        /// Turn limit used only in versus mode. It starts at int.MaxValue, so no player reaches it
        /// until IsMultiplayerGameOver lowers it after a win or after all but one player cannot
        /// build.
        /// </summary>
        private int maxPlayerTurn = int.MaxValue;

        public int currentTurnPlayerIndex = 0;

        /// <summary>
        /// Keeps StartGame from running a second time when another start report arrives after all
        /// players are counted.
        /// </summary>
        private bool gameStarted = false;

        private void Awake()
        {
            if (_networking == null)
            {
                _networking = this;
            }
        }

        void Start()
        {
            InitializeNetwork();
        }

        private void OnDestroy()
        {
            // Unsubscribes so the manager does not call back into a destroyed component.
            NetworkManager._networkManager.onServerLocalPlayerStarted -= OnLocalPlayerStarted;
        }

        public void InitializeNetwork()
        {
            Debug.Log("GAME NETWORKING: InitializeNetwork");

            if (localPlayer != null)
            {
                localPlayer.InitializePlayer();
            }
            else
            {
                // Removing the handler before adding it leaves exactly one subscription, even when
                // InitializeNetwork runs more than once.
                NetworkManager._networkManager.onServerLocalPlayerStarted -= OnLocalPlayerStarted;
                NetworkManager._networkManager.onServerLocalPlayerStarted += OnLocalPlayerStarted;
            }
        }

        private void OnLocalPlayerStarted(NetworkPlayer localPlayer)
        {
            Debug.Log("GAME NETWORKING: OnLocalPlayerStarted");

            // Uses the property, which is the manager's current local player, not the event
            // argument of the same name.
            this.localPlayer.InitializePlayer();
        }

        public void SetPlayerGameStarted(NetworkPlayer player)
        {
            if (!startedGamePlayerIds.Contains(player.GetPlayerId()))
            {
                startedGamePlayerIds.Add(player.GetPlayerId());
            }

            // All players reached game started -> start game for all
            if (startedGamePlayerIds.Count == NetworkManager._networkManager.connectedPlayers.Count)
            {
                if (gameStarted == false)
                {
                    StartGame();
                }
            }
            else
            {
                // While players are still missing, a host with other players asks each player
                // whose id is not yet listed to report again via RPC. A client or a lone host
                // sends nothing.
                if (NetworkClient.activeHost && connectedPlayersCount > 1)
                {
                    for (int i = 0; i < connectedPlayersCount; i++)
                    {
                        if (!startedGamePlayerIds.Contains(NetworkManager._networkManager.connectedPlayers[i].GetPlayerId()))
                        {
                            NetworkManager._networkManager.connectedPlayers[i].RpcRequestGameStarted();
                        }
                    }
                }
            }
        }

        [Server]
        public void StartGame()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void SelviNia.Networking.GameNetworking::StartGame()' called when server was not active");
                return;
            }

            Debug.LogFormat("GAME NETWORKING - SERVER: StartGame (Player count: {0})", NetworkManager._networkManager.connectedPlayers.Count);

            gameStarted = true;

            // With several players, each one gets RpcOnGameStarted. The player whose id matches
            // the host's local player gets the first turn, and every other player has its turn
            // ended. For players [A, host, C], index 1 starts.
            if (connectedPlayersCount > 1)
            {
                for (int i = 0; i < connectedPlayersCount; i++)
                {
                    NetworkManager._networkManager.connectedPlayers[i].RpcOnGameStarted();

                    if (localPlayer.GetPlayerId().Equals(NetworkManager._networkManager.connectedPlayers[i].GetPlayerId()))
                    {
                        currentTurnPlayerIndex = i;
                        Debug.LogFormat("GAME NETWORKING - SERVER: start player {0} (Player count: {1})", currentTurnPlayerIndex, connectedPlayersCount);

                        // A null previous player makes StartPlayersTurn hand over a fresh
                        // TurnData.
                        StartPlayersTurn(null, i);
                    }
                    else
                    {
                        NetworkManager._networkManager.connectedPlayers[i].EndCurrentTurnOnServer();
                    }
                }
            }
            else
            {
                // With one player, only a host starts the game and the first turn, using empty
                // turn data.
                if (NetworkClient.activeHost)
                {
                    localPlayer.RpcOnGameStarted();
                    localPlayer.StartNextTurnOnServer(new NetworkPlayer.TurnData());
                }
            }
        }

        [Server]
        public bool IsMultiplayerGameOver()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Boolean SelviNia.Networking.GameNetworking::IsMultiplayerGameOver()' called when server was not active");
                return false;
            }

            int mapIsFullPlayers = 0;
            int reachedMaxTurnPlayers = 0;
            int gameOverPlayers = 0;
            int lostPlayers = 0;
            int wonPlayers = 0;
            // This local shadows the field. It collects the highest turn of any player, while
            // this.maxPlayerTurn stays the turn limit.
            int maxPlayerTurn = int.MinValue;
            int wonPlayerTurn = int.MinValue;

            foreach (var connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (connectedPlayer.isMapFullMultiplayer)
                {
                    mapIsFullPlayers++;
                }
                // Compares against the limit field, not the local maximum.
                if (connectedPlayer.Turn >= this.maxPlayerTurn)
                {
                    reachedMaxTurnPlayers++;
                }
                if (connectedPlayer.isGameOverMultiplayer)
                {
                    gameOverPlayers++;
                }
                if (connectedPlayer.cannotBuildMultiplayer)
                {
                    lostPlayers++;
                }
                if (connectedPlayer.hasWonMultiplayer)
                {
                    wonPlayers++;
                    // The highest turn among the players who have won.
                    wonPlayerTurn = Mathf.Max(wonPlayerTurn, connectedPlayer.Turn);
                }

                maxPlayerTurn = Mathf.Max(maxPlayerTurn, connectedPlayer.Turn);
            }

            Debug.LogFormat("GAME NETWORKING: IsMultiplayerGameOver - mapIsFullPlayers: {0}, reachedMaxTurnPlayers: {1}, gameOverPlayers: {2}, lostPlayers: {3}, wonPlayers: {4}, maxPlayerTurn: {5}, connectedPlayers: {6}",
                mapIsFullPlayers, reachedMaxTurnPlayers, gameOverPlayers, lostPlayers, wonPlayers, maxPlayerTurn, NetworkManager._networkManager.connectedPlayers.Count);

            bool result = false;

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                // Versus ends when every player's map is full, every player reached the limit, or
                // every player is game over. It also ends when at least one player lost or won and
                // those counts together cover all connected players.
                result = mapIsFullPlayers >= connectedPlayersCount || reachedMaxTurnPlayers >= connectedPlayersCount || gameOverPlayers >= connectedPlayersCount || ((lostPlayers + wonPlayers > 0) && (lostPlayers + wonPlayers) >= connectedPlayersCount);

                if (!result)
                {
                    // The winner's turn becomes the limit, so the others play up to it. Example: A
                    // wins at turn 12 and the limit becomes 12; the game ends once each player
                    // that can still build reaches turn 12.
                    if (wonPlayers > 0)
                    {
                        // Sync according to won player
                        this.maxPlayerTurn = wonPlayerTurn;
                    }
                    // When all but one player cannot build, the limit becomes the highest turn
                    // reached by anyone.
                    if (lostPlayers > 0 && lostPlayers == connectedPlayersCount - 1)
                    {
                        this.maxPlayerTurn = maxPlayerTurn;
                    }

                    // Starts true and is ANDed per player, skipping those that cannot build. While
                    // the limit is still int.MaxValue, no player can satisfy it.
                    result = true;
                    foreach (var connectedPlayer in NetworkManager._networkManager.connectedPlayers)
                    {
                        if (!connectedPlayer.cannotBuildMultiplayer)
                        {
                            result = result && connectedPlayer.Turn >= this.maxPlayerTurn;
                        }
                    }
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                // Co-op ends only when every map is full or every player cannot build; wins and
                // turn limits are not checked.
                result = mapIsFullPlayers >= connectedPlayersCount || lostPlayers >= connectedPlayersCount;
            }

            Debug.LogFormat("GAME NETWORKING: IsMultiplayerGameOver: {0}", result);

            if (result)
            {
                // Checking has a side effect: a true result already sends game over to every
                // player.
                SetMultiplayerGameOver();
            }

            return result;
        }

        private void SetMultiplayerGameOver()
        {
            foreach (var connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                // Each player receives the whole connected list.
                connectedPlayer.RpcSetGameOver(NetworkManager._networkManager.connectedPlayers);
            }
        }

        [Server]
        public void StartNextPlayersTurn()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void SelviNia.Networking.GameNetworking::StartNextPlayersTurn()' called when server was not active");
                return;
            }

            Debug.LogFormat("GAME NETWORKING - SERVER: StartNextPlayersTurn (current {0})", currentTurnPlayerIndex);

            // When the match is over, the game over RPCs were already sent inside the check, so no
            // turn is started.
            if (IsMultiplayerGameOver())
            {
                return;
            }

            if (connectedPlayersCount > 1)
            {
                NetworkPlayer prevPlayer = NetworkManager._networkManager.connectedPlayers[currentTurnPlayerIndex];
                // The previous player's turn ends before the search, so a player found as next
                // again gets a new turn.
                prevPlayer.EndCurrentTurnOnServer();
                // Change currentTurnPlayerIndex - find next turn player if not game over
                bool foundNextPlayer = false;
                // Starts at offset 1, so the current player is checked last. For example with 3
                // players and current index 2, the order checked is 0, then 1, then 2.
                for (int i = 1; i <= NetworkManager._networkManager.connectedPlayers.Count; i++)
                {
                    // The modulo wraps the index around the list.
                    int nextPlayerIndex = (currentTurnPlayerIndex + i) % (NetworkManager._networkManager.connectedPlayers.Count);
                    NetworkPlayer nextPlayer = NetworkManager._networkManager.connectedPlayers[nextPlayerIndex];

                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                    {
                        // Versus skips players who cannot build, have won, have a full map or are
                        // game over.
                        if (nextPlayer.cannotBuildMultiplayer || nextPlayer.hasWonMultiplayer || nextPlayer.isMapFullMultiplayer || nextPlayer.isGameOverMultiplayer)
                        {
                            continue;
                        }

                        currentTurnPlayerIndex = nextPlayerIndex;
                        foundNextPlayer = true;
                        break;
                    }
                    else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                    {
                        // Co-op skips only full-map and game-over players, so players that cannot
                        // build still take turns.
                        if (!nextPlayer.isMapFullMultiplayer && !nextPlayer.isGameOverMultiplayer)
                        {
                            currentTurnPlayerIndex = nextPlayerIndex;
                            foundNextPlayer = true;
                            break;
                        }
                    }
                }

                if (foundNextPlayer)
                {
                    StartPlayersTurn(prevPlayer, currentTurnPlayerIndex);
                }
                else
                {
                    // When no player, including the current one, qualifies, every player is sent
                    // game over.
                    SetMultiplayerGameOver();
                }
            }
            else
            {
                // With one player, the local player starts its next turn with its own turn data.
                localPlayer.StartNextTurnOnServer(localPlayer.turnData);
            }
        }

        [Server]
        public void StartPlayersTurn(NetworkPlayer prevPlayer, int index)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void SelviNia.Networking.GameNetworking::StartPlayersTurn(SelviNia.Networking.NetworkPlayer,System.Int32)' called when server was not active");
                return;
            }

            // The modulo keeps the stored index inside the connected list.
            currentTurnPlayerIndex = index % NetworkManager._networkManager.connectedPlayers.Count;
            Debug.LogFormat("GAME NETWORKING - SERVER: StartNextPlayersTurn: {0}", currentTurnPlayerIndex);

            NetworkPlayer nextPlayer = NetworkManager._networkManager.connectedPlayers[currentTurnPlayerIndex];
            // The previous player's turn data is passed on, so turn state carries from player to
            // player. A null or destroyed player gives a new TurnData, because Unity objects
            // evaluate as false in that case.
            nextPlayer.StartNextTurnOnServer(prevPlayer ? prevPlayer.turnData : new NetworkPlayer.TurnData());
        }
    }
}
