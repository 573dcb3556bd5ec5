/*
 * Handles the game-start handshake, the delivery of game settings and loaded save data to clients,
 * scene changes, and the sharing of player progress for a Mirror networked player. Commands run on
 * the server, and ClientRpcs run on each client's copy of this object. The usual round trip is
 * that the server sends an Rpc, the local player's copy acts on it, and then a Command reports
 * back to the server. Four synced fields are exposed through properties that route every write
 * through Mirror's sync var setter.
 */
using Mirror;
using MyBox;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Objectives;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelviNia.Networking
{
    public partial class NetworkPlayer : NetworkBehaviour
    {
        /// <summary>
        /// Each wrapper passes its own dirty bit (1, 2, 4, 8) and change hook to the generated
        /// setter. Assign through these properties rather than the raw fields so the change is
        /// marked for syncing and the hook can run.
        /// </summary>
        public NetworkPlayerData NetworkplayerData { get 
            { 
                return playerData; 
            } 
            [param: In] 
            set 
            { 
                GeneratedSyncVarSetter(value, ref playerData, 1uL, PlayerDataChanged); 
            } 
        }
        public TurnData NetworkturnData { get 
            { 
                return turnData; 
            } 
            [param: In] 
            set 
            { 
                GeneratedSyncVarSetter(value, ref turnData, 2uL, TurnDataChanged); 
            } 
        }
        public PlayerGameData NetworkplayerGameData { get 
            { 
                return playerGameData; 
            } 
            [param: In] 
            set 
            { 
                GeneratedSyncVarSetter(value, ref playerGameData, 4uL, PlayerGameDataChanged); 
            } 
        }
        public List<ObjectiveData> NetworkhostMetaUnlockedObjectives { get 
            { 
                return hostMetaUnlockedObjectives; 
            } 
            [param: In] 
            set 
            { 
                GeneratedSyncVarSetter(value, ref hostMetaUnlockedObjectives, 8uL, HostMetaUnlockIDsChanged); 
            } 
        }

        /// <summary>
        /// Runs on the server. The player passed in is recorded as started only when the networking
        /// singleton exists, and it is skipped otherwise.
        /// </summary>
        [Command]
        public void CmdOnGameStarted(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnGameStarted [playerId = {0}]", player.GetPlayerId());
            if (GameNetworking.networking != null)
            {
                GameNetworking.networking.SetPlayerGameStarted(player);
            }
        }

        [ClientRpc]
        public void RpcOnGameStarted()
        {
            Debug.LogFormat("NETWORK PLAYER: RpcOnGameStarted [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            // This is set on every client copy, but only the local player's copy updates the menus
            // below.
            allPlayersStarted = true;
            if (isLocalPlayer)
            {
                Game.currentGame.gameMenu.ShowWaitingForOtherPlayersPanel(false);
                // The other-players'-turn overlay is shown exactly when this player does not hold
                // the turn.
                Game.currentGame.gameMenu.ShowOthersPlayersTurnOverlay(!HasTurn, false);
            }
        }

        [ClientRpc]
        public void RpcRequestGameStarted()
        {
            Debug.LogFormat("NETWORK PLAYER: RpcRequestGameStarted [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            // Clients whose local game has not started do not answer, so the server only hears
            // from players that are ready.
            if (gameStarted)
            {
                CmdOnGameStarted(this);
            }
        }

        [ClientRpc]
        public void RpcUpdateGameData(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed, int customMultiplayerMapGoal, MultiplayerTargetScoreType targetScoreType, GameMode mpGameMode)
        {
            // Only the client that owns this player object forwards the settings, so other clients
            // ignore their copies of this Rpc.
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcUpdateGameData: {0} {1} {2} {3} {4} {5} {6}", mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
                NetworkManager._networkManager.onGameDataUpdated.Invoke(mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
            }
        }

        [ClientRpc]
        public void RpcSetLoadedGameData(GameData gameData)
        {
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcSetLoadedGameData: {0}", JsonUtility.ToJson(gameData));
                // The data is stored before the event fires and before the server is told. This
                // way both the listeners and the server see a client that already holds the data.
                GameData.loadedData.Set(gameData);
                NetworkManager._networkManager.onLoadedGameDataSet.Invoke(gameData);
                CmdOnClientLoadedGameDataSet(this);
            }
        }

        [Command]
        public void CmdOnClientLoadedGameDataSet(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnClientLoadedGameDataSet: displayName = {0}, playerId = {1}", playerData.displayName, playerData.playerId);
            NetworkManager._networkManager.onClientLoadedGameDataSet.Invoke(player);
        }

        [ClientRpc]
        public void RpcLoadScene(SceneLoader.Scene scene)
        {
            Scene activeScene = SceneManager.GetActiveScene();
            // A request for the menu scene is ignored when that scene is already active, so a
            // repeated call does not reload it; every other request loads, even the scene already
            // shown.
            if (scene != SceneLoader.Scene.MainMenu || !activeScene.name.Equals(SceneLoader.GetSceneName(SceneLoader.Scene.MainMenu)))
            {
                System.Action loadScene = delegate
                {
                    // The loading screen is requested only for the gameplay scene, before the load
                    // starts.
                    if (scene == SceneLoader.Scene.GameplayScene)
                    {
                        GameManager.TryShowLoadingScreen();
                    }
                    SceneLoader.LoadAddressableSceneStatic(scene, null);
                };
                if (GameManager.overlayPanel != null)
                {
                    // When an overlay panel exists, the load is handed to its fade-in as a
                    // callback instead of running at once.
                    GameManager.overlayPanel.StartFadeIn(loadScene);
                }
                else
                {
                    loadScene?.Invoke();
                }
            }
        }

        [Command]
        public void CmdOnPlayerGameDataChanged(PlayerGameData playerGameData)
        {
            // The incoming data is assigned first, so this player's entry in connectedPlayers, if
            // it appears there, takes part in the maximum below.
            NetworkplayerGameData = playerGameData;

            // The maxima start from the sender's reported overall values and rise to any higher
            // current level. For example, if the sender reports an overall value of 5 and the
            // players are at levels 3 and 7, the result is 7.
            int overallHighestPlayerLevel = playerGameData.overallHighestPlayerLevel;
            int overallHighestKeepLevel = playerGameData.overallHighestKeepLevel;
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                if (player.playerGameData.playerLevel > overallHighestPlayerLevel)
                {
                    overallHighestPlayerLevel = player.playerGameData.playerLevel;
                }
                if (player.playerGameData.keepLevel > overallHighestKeepLevel)
                {
                    overallHighestKeepLevel = player.playerGameData.keepLevel;
                }
            }
            playerGameData.overallHighestPlayerLevel = overallHighestPlayerLevel;
            playerGameData.overallHighestKeepLevel = overallHighestKeepLevel;

            // Writes the adjusted totals back through the property so they reach the sync var
            // setter.
            NetworkplayerGameData = playerGameData;
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                // The sender is skipped because its data was just set. Every other player gets a
                // copy built from its own data, carrying the new maxima and assigned through its
                // property.
                if (!GetPlayerId().Equals(player.GetPlayerId()))
                {
                    PlayerGameData playerGameData1 = new PlayerGameData(player.playerGameData);
                    playerGameData1.overallHighestPlayerLevel = overallHighestPlayerLevel;
                    playerGameData1.overallHighestKeepLevel = overallHighestKeepLevel;
                    player.NetworkplayerGameData = playerGameData1;
                }
            }
        }

        [Command]
        public void CmdUpdateHostMetaUnlockIDs(List<ObjectiveData> metaUnlockedObjectives)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdUpdateHostMetaUnlockIDs {0} [displayName = {1}, playerId = {2}]", "LIST_OF_IDS", playerData.displayName, playerData.playerId);
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!player.GetPlayerIsHost())
                {
                    // Runs on the server. The list is copied into a new List, so the synced value
                    // is a separate instance from the argument.
                    NetworkhostMetaUnlockedObjectives = new List<ObjectiveData>(metaUnlockedObjectives);
                }
            }
        }
    }
}
