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
        private void MirrorProcessed() { }

        /// <summary>
        /// Sync property for player data; assigning it marks dirty bit 1 and raises
        /// PlayerDataChanged.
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
        /// <summary>
        /// Sync property for per-game player data, dirty bit 4, which the level merge below relies
        /// on for propagation.
        /// </summary>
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
        /// <summary>
        /// Sync property for the host's unlocked objectives, dirty bit 8; a new list must be
        /// assigned for the change to be detected.
        /// </summary>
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

        protected void UserCode_CmdOnGameStarted__NetworkPlayer(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnGameStarted [playerId = {0}]", player.GetPlayerId());
            // The start is recorded only when the game networking instance exists; otherwise the
            // command is logged and dropped.
            if (GameNetworking.networking != null)
            {
                GameNetworking.networking.SetPlayerGameStarted(player);
            }
        }
        /// <summary>
        /// Mirror entry point for the command; it refuses to run unless the server is active, then
        /// reads the player argument from the message.
        /// </summary>
        protected static void InvokeUserCode_CmdOnGameStarted__NetworkPlayer(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"Command CmdOnGameStarted called on client.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_CmdOnGameStarted__NetworkPlayer(reader.ReadNetworkBehaviour<NetworkPlayer>());
        }

        /// <summary>
        /// Runs on every copy of this player on each client, but the waiting panel and turn overlay
        /// change only for the local player.
        /// </summary>
        protected void UserCode_RpcOnGameStarted()
        {
            Debug.LogFormat("NETWORK PLAYER: RpcOnGameStarted [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            allPlayersStarted = true;
            if (isLocalPlayer)
            {
                Game.currentGame.gameMenu.ShowWaitingForOtherPlayersPanel(false);
                // The other-players'-turn overlay is shown exactly when this player does not hold
                // the turn.
                Game.currentGame.gameMenu.ShowOthersPlayersTurnOverlay(!HasTurn, false);
            }
        }
        /// <summary>
        /// Mirror entry point for the RPC; it refuses to run unless a client is active.
        /// </summary>
        protected static void InvokeUserCode_RpcOnGameStarted(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"RPC RpcOnGameStarted called on server.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_RpcOnGameStarted();
        }

        /// <summary>
        /// The server asks clients whether they have started; only a client that already has
        /// gameStarted set answers with the command, so clients still loading stay silent until
        /// they start.
        /// </summary>
        protected void UserCode_RpcRequestGameStarted()
        {
            Debug.LogFormat("NETWORK PLAYER: RpcRequestGameStarted [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            if (gameStarted)
            {
                CmdOnGameStarted(this);
            }
        }
        protected static void InvokeUserCode_RpcRequestGameStarted(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"RPC RpcRequestGameStarted called on server.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_RpcRequestGameStarted();
        }

        /// <summary>
        /// Only the local player's copy raises the settings event, so listeners get one call per
        /// update rather than one per player object.
        /// </summary>
        protected void UserCode_RpcUpdateGameData__MapSize__MapShape__LandscapeType__String__Int32__MultiplayerTargetScoreType__GameMode(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed, int customMultiplayerMapGoal, MultiplayerTargetScoreType targetScoreType, GameMode mpGameMode)
        {
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcUpdateGameData: {0} {1} {2} {3} {4} {5} {6}", mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
                NetworkManager._networkManager.onGameDataUpdated.Invoke(mapSize, mapShape, landshape, seed, customMultiplayerMapGoal, targetScoreType, mpGameMode);
            }
        }
        protected static void InvokeUserCode_RpcUpdateGameData__MapSize__MapShape__LandscapeType__String__Int32__MultiplayerTargetScoreType__GameMode(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"RPC RpcUpdateGameData called on server.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_RpcUpdateGameData__MapSize__MapShape__LandscapeType__String__Int32__MultiplayerTargetScoreType__GameMode(GeneratedNetworkCode._Read_SelviNia_002EConfigs_002EMapSize(reader), GeneratedNetworkCode._Read_SelviNia_002EConfigs_002EMapShape(reader), GeneratedNetworkCode._Read_SelviNia_002EConfigs_002ELandscapeType(reader), reader.ReadString(), reader.ReadInt(), GeneratedNetworkCode._Read_SelviNia_002EConfigs_002EMultiplayerTargetScoreType(reader), GeneratedNetworkCode._Read_SelviNia_002EGameplay_002EGameMode(reader));
        }

        /// <summary>
        /// Only the local player's copy applies a loaded save and reports back, so each client
        /// answers once instead of once per player object it holds.
        /// </summary>
        protected void UserCode_RpcSetLoadedGameData__GameData(GameData gameData)
        {
            if (isLocalPlayer)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcSetLoadedGameData: {0}", JsonUtility.ToJson(gameData));
                GameData.loadedData.Set(gameData);
                NetworkManager._networkManager.onLoadedGameDataSet.Invoke(gameData);
                // Tells the server this client has stored the save, after the local listeners have
                // run.
                CmdOnClientLoadedGameDataSet(this);
            }
        }
        protected static void InvokeUserCode_RpcSetLoadedGameData__GameData(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"RPC RpcSetLoadedGameData called on server.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_RpcSetLoadedGameData__GameData(GeneratedNetworkCode._Read_SelviNia_002EGameplay_002EGameData(reader));
        }

        protected void UserCode_CmdOnClientLoadedGameDataSet__NetworkPlayer(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnClientLoadedGameDataSet: displayName = {0}, playerId = {1}", playerData.displayName, playerData.playerId);
            NetworkManager._networkManager.onClientLoadedGameDataSet.Invoke(player);
        }
        protected static void InvokeUserCode_CmdOnClientLoadedGameDataSet__NetworkPlayer(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"Command CmdOnClientLoadedGameDataSet called on client.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_CmdOnClientLoadedGameDataSet__NetworkPlayer(reader.ReadNetworkBehaviour<NetworkPlayer>());
        }

        protected void UserCode_RpcLoadScene__Scene(SceneLoader.Scene scene)
        {
            Scene activeScene = SceneManager.GetActiveScene();
            // A request for the settings scene is ignored when that scene is already active, so a
            // repeated call does not reload it; every other request loads, even the scene already
            // shown.
            if (scene != SceneLoader.Scene.GAME_SETTINGS || !activeScene.name.Equals(SceneLoader.GetSceneName(SceneLoader.Scene.GAME_SETTINGS)))
            {
                System.Action loadScene = delegate
                {
                    // Only the game scene brings up the loading screen; other scenes load straight
                    // after the fade.
                    if (scene == SceneLoader.Scene.GAME)
                    {
                        GameManager.TryShowLoadingScreen();
                    }
                    SceneLoader.LoadAddressableSceneStatic(scene, null);
                };
                // With an overlay panel the load waits for the fade-in to finish; without one it
                // loads at once.
                if (GameManager.overlayPanel != null)
                {
                    GameManager.overlayPanel.StartFadeIn(loadScene);
                }
                else
                {
                    loadScene?.Invoke();
                }
            }
        }
        protected static void InvokeUserCode_RpcLoadScene__Scene(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"RPC RpcLoadScene called on server.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_RpcLoadScene__Scene(GeneratedNetworkCode._Read_SelviNia_002EUtilities_002ESceneLoader_002FScene(reader));
        }

        /// <summary>
        /// Server side of a player's game-data update: stores the sender's data, raises the overall
        /// highest player and keep levels to the maximum seen across all connected players, then
        /// pushes those two maxima to every other player. Example: sender reports player level 4
        /// with overall 6, another player has level 9, so everyone ends with overall highest player
        /// level 9.
        /// </summary>
        protected void UserCode_CmdOnPlayerGameDataChanged__PlayerGameData(PlayerGameData playerGameData)
        {
            // Assigned before the scan so the loop below, which also visits this player, reads the
            // sender's new levels rather than the previous ones.
            NetworkplayerGameData = playerGameData;

            // Seeded from the incoming overall values, so a maximum never drops even when the
            // player who reached it has left the list.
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

            // Assigned a second time because the first assignment still carried the unmerged
            // maxima; each assignment goes through the sync setter with dirty bit 4.
            NetworkplayerGameData = playerGameData;
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                // The sender is skipped because its data was already set above; comparison is by
                // player id, not by object.
                if (!GetPlayerId().Equals(player.GetPlayerId()))
                {
                    // A new instance is built from the other player's data and assigned through
                    // the property so the sync setter runs for that player; only the two overall
                    // fields differ from its current data.
                    PlayerGameData playerGameData1 = new PlayerGameData(player.playerGameData);
                    playerGameData1.overallHighestPlayerLevel = overallHighestPlayerLevel;
                    playerGameData1.overallHighestKeepLevel = overallHighestKeepLevel;
                    player.NetworkplayerGameData = playerGameData1;
                }
            }
        }
        protected static void InvokeUserCode_CmdOnPlayerGameDataChanged__PlayerGameData(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"Command CmdOnPlayerGameDataChanged called on client.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_CmdOnPlayerGameDataChanged__PlayerGameData(NetworkReadWriteFunctions.ReadPlayerGameData(reader));
        }

        protected void UserCode_CmdUpdateHostMetaUnlockIDs__List_1_ObjectiveData_(List<ObjectiveData> metaUnlockedObjectives)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdUpdateHostMetaUnlockIDs {0} [displayName = {1}, playerId = {2}]", "LIST_OF_IDS", playerData.displayName, playerData.playerId);
            // Every non-host entry in the list assigns this object's own property rather than that
            // player's, so the value is set once when at least one non-host is connected and not
            // at all when every connected player is the host.
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
            {
                if (!player.GetPlayerIsHost())
                {
                    // A copy of the received list is stored, so later changes to the argument do
                    // not reach the synced value.
                    NetworkhostMetaUnlockedObjectives = new List<ObjectiveData>(metaUnlockedObjectives);
                }
            }
        }
        protected static void InvokeUserCode_CmdUpdateHostMetaUnlockIDs__List_1_ObjectiveData_(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"Command CmdUpdateHostMetaUnlockIDs called on client.");
                return;
            }
            ((NetworkPlayer)obj).UserCode_CmdUpdateHostMetaUnlockIDs__List_1_ObjectiveData_(NetworkReadWriteFunctions.ReadMetaUnlockIDs(reader));
        }
    }
}
