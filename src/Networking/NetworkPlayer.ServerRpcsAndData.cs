/*
 * Server-side commands and client RPCs for a networked player, plus the serializable structs that
 * carry player identity, turn state and progress data. A client calls a Cmd method, which runs on
 * the server. The server loops over NetworkManager._networkManager.connectedPlayers and calls
 * ClientRpc methods on the matching player objects. Those RPCs then update the client copies:
 * game-over state, points, notifications, objectives and the shared player list. NetworkPlayerData
 * and PlayerGameData have copy constructors that give new lists or banner objects, so a copy can
 * change without touching its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using SelviNia.Gameplay;
using SelviNia.Objectives;
using SelviNia.PlayerProfile;
using SelviNia.Utilities;
using SelviNia.Configs;
using Selvinia.Steamworks;
using Mirror;
using UnityEngine;
using SelviNia.Audio;

namespace SelviNia.Networking
{
    public partial class NetworkPlayer : NetworkBehaviour
    {
        #region Server Rpc'

        [ClientRpc]
        void RpcSetGameOverState(GameOverState gameOver)
        {
            // Runs on every client's copy of this player object, so gameOverState is set on all
            // copies. Only the owning client that currently has the turn acts on the state.
            Debug.LogFormat("NETWORK PLAYER: RpcSetGameOverState {0} [displayName = {1}, playerId = {2}]", gameOver, playerData.displayName, playerData.playerId);
            gameOverState = gameOver;

            if (isLocalPlayer && HasTurn)
            {
                // MPMapFull ends the turn here. It matches neither branch below, so the turn is
                // not ended a second time.
                if (gameOver == GameOverState.MPMapFull)
                {
                    EndCurrentTurn();
                }

                if (gameOver == GameOverState.MPCannotBuild || gameOver == GameOverState.MPGameOver)
                {
                    EndCurrentTurn();
                }
                else if (gameOver == GameOverState.MPWon)
                {
                    // On a win, the turn is closed through TryAutoEndCurrentTurn rather than
                    // EndCurrentTurn before the menu records the win.
                    Game.currentGame.TryAutoEndCurrentTurn();
                    Game.currentGame.gameMenu.SetPlayerHasWon(playerData.playerId, hasWonMultiplayer);
                }

                
            }

            // In MultiplayerVS, every state other than running reaches SetPlayerHasLost on every
            // client, and this check does not look at isLocalPlayer or HasTurn.
            if (gameOver != GameOverState.running && GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                Game.currentGame.gameMenu.SetPlayerHasLost(playerData.playerId, cannotBuildMultiplayer);
            }
        }

        [ClientRpc]
        public void RpcSetGameOver(List<NetworkPlayer> players)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcSetGameOver ({0}) [playerId = {1}]", GameOverState.MPGameOver, playerData.playerId);

            // Only the owning client runs the game-over handling and ends the match with the given
            // player list. Other copies just record the state so HasTurn-style checks elsewhere
            // see it.
            if (isLocalPlayer)
            {
                GameOver.HandleGameOverState(GameOverState.MPGameOver);
                gameOverState = GameOverState.MPGameOver;
                Game.currentGame.EndMultiplayerGame(players);
            }
            else
            {
                gameOverState = GameOverState.MPGameOver;
            }
        }

        /// <summary>
        /// requiresAuthority = false lets any client send this, not only the owner of this object.
        /// The player argument names whose points changed.
        /// </summary>
        [Command(requiresAuthority = false)]
        void CmdUpdatePoints(NetworkPlayer player, int currentPoints, int previousDeckThreshhold, int currentDeckThreshhold)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdUpdatePoints {0} [displayName = {1}, playerId = {2}]", currentPoints, player.playerData.displayName, player.playerData.playerId);
            foreach (NetworkPlayer networkPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                // This check does not depend on the loop variable. An empty or null playerId on
                // the reporting player means no RPC is sent to anyone.
                if(!string.IsNullOrEmpty(player.playerData.playerId))
                {
                    // Example: A, B and C are connected and A reports 40. A's object gets
                    // RpcSetPlayerPoints(40), and B's and C's objects get RpcUpdatePoints(A, 40,
                    // thresholds), each RPC reaching all clients for that object.
                    if (player.playerData.playerId.Equals(networkPlayer.GetPlayerId()))
                        networkPlayer.RpcSetPlayerPoints(player, currentPoints);
                    else
                        networkPlayer.RpcUpdatePoints(player, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
                }
            }
        }

        [ClientRpc]
        private void RpcUpdatePoints(NetworkPlayer player, int currentPoints, int previousDeckThreshhold,
            int currentDeckThreshhold)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcUpdatePoints [displayName = {0}, playerId = {1}]", player.playerData.displayName, player.playerData.playerId);
            // Listeners get the other player's points and both deck thresholds. Nothing is stored
            // on this object.
            onPointsChanged?.Invoke(player, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }

        [ClientRpc]
        void RpcSetPlayerPoints(NetworkPlayer player, int currentPoints)
        {
            // The log uses this object's playerData, not the player argument. The points are
            // applied to this object.
            Debug.LogFormat("NETWORK PLAYER: RpcSetPlayerPoints: {0} [displayName = {1}, playerId = {2}]", currentPoints, playerData.displayName, playerData.playerId);

            SetPlayerPoints(currentPoints);
        }

        [ClientRpc]
        private void RpcAddNotificationEntryData(NotificationEntryData notificationEntryData)
        {
            // Contains relies on NotificationEntryData equality. A repeated entry is moved to
            // index 0, but a new entry is appended at the end. For example, with [X, Y], adding Y
            // gives [Y, X] and adding Z gives [X, Y, Z].
            if (notificationEntryDatas.Contains(notificationEntryData))
            {
                notificationEntryDatas.Remove(notificationEntryData);
                notificationEntryDatas.Insert(0, notificationEntryData);
            }
            else
                notificationEntryDatas.Add(notificationEntryData);
        }

        [Command(requiresAuthority = false)]
        public void AddNotificationEntryData(NotificationEntryData notificationEntryData)
        {
            // The loop only matches this object, so the RPC goes out once, and only if this player
            // is in connectedPlayers.
            foreach (NetworkPlayer networkPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if(networkPlayer == this)
                    networkPlayer.RpcAddNotificationEntryData(notificationEntryData );
            }
        }

        [Command(requiresAuthority = false)]
        public void SetObjective(ObjectiveData objective)
        {
            foreach (NetworkPlayer networkPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if(networkPlayer == this)
                    networkPlayer.RpcUpdateObjective(objective);
            }
        }

        [ClientRpc]
        private void RpcUpdateObjective(ObjectiveData objective)
        {
            // Objectives are matched by uniqueID. For an existing match, only state and progress
            // are copied into it, and the stored instance is kept.
            for (var i = 0; i < objectives.Count; i++)
            {
                if (objectives[i].uniqueID == objective.uniqueID)
                {
                    objectives[i].state = objective.state;
                    objectives[i].progress = objective.progress;
                    return;
                }
            }

            // Reached only when no uniqueID matched, so each uniqueID appears at most once if
            // added only through this path.
            objectives.Add(objective);
        }
        #endregion
        [Command(requiresAuthority = false)]
        void CmdOnPlayerDataChanged(NetworkPlayerData playerData)
        {
            // Starts from a copy of the current data so fields the client left blank keep their
            // current values. playerColor and isHost are never taken from the client.
            NetworkPlayerData newPlayerData = new NetworkPlayerData(this.playerData);
            // Name and id are replaced only when non-empty, and steamId only when non-zero. This
            // lets a partial update leave identity intact.
            if (!string.IsNullOrEmpty(playerData.playerName))
                newPlayerData.playerName = playerData.playerName;
            if (!string.IsNullOrEmpty(playerData.playerId))
                newPlayerData.playerId = playerData.playerId;
            if (playerData.steamId != 0)
                newPlayerData.steamId = playerData.steamId;
            // Points and playerTitleID are always overwritten, even with 0 or null. The banner is
            // copied into a new MetaBannerData.
            newPlayerData.points = playerData.points;
            newPlayerData.playerTitleID = playerData.playerTitleID;
            newPlayerData.metaBannerData = new MetaBannerData(playerData.metaBannerData);
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerDataChanged displayName = {0}, steamId = {1} playerId = {2} " +
                "[displayName = {3}, steamId = {4}, playerId = {5}]",
                newPlayerData.playerName, newPlayerData.steamId, newPlayerData.playerId, this.playerData.playerName, this.playerData.steamId, this.playerData.playerId);
            NetworkplayerData = newPlayerData;
        }

        [Command(requiresAuthority = false)]
        private void CmdUpdatePlayersList()
        {
            Debug.LogFormat("NETWORK PLAYER: CmdUpdatePlayersList");

            // The body ignores the loop variable and calls the RPC on this object each time. With
            // N connected players, the list RPC is sent N times.
            foreach (NetworkPlayer networkPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                {
                    RpcUpdatePlayersList(NetworkManager._networkManager.connectedPlayers);
                }
            }
        }

        [ClientRpc]
        public void RpcUpdatePlayersList(List<NetworkPlayer> players)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcUpdatePlayersList");
            // playerDatas keeps the order of players, and that list is passed to SetAllPlayerDatas
            // before listeners get onPlayerListChanged.
            List<NetworkPlayerData> playerDatas = new List<NetworkPlayerData>();

            for (var i = 0; i < players.Count; i++)
            {
                playerDatas.Add(players[i].playerData);
            }
            NetworkManager._networkManager.SetAllPlayerDatas(playerDatas);
            onPlayerListChanged?.Invoke(players);
        }

        [Serializable]
        public struct NetworkPlayerData
        {
            public string playerId;
            public string playerName;
            public ulong steamId;
            public Color playerColor;
            public int points;
            public bool isHost;
            public string playerTitleID;
            public MetaBannerData metaBannerData;

            /// <summary>
            /// Field-by-field copy. metaBannerData is rebuilt through its own copy constructor, so
            /// the copy does not share that object with the source.
            /// </summary>
            public NetworkPlayerData(NetworkPlayerData playerData)
            {
                playerId = playerData.playerId;
                playerName = playerData.playerName;
                steamId = playerData.steamId;

                playerColor = playerData.playerColor;
                points = playerData.points;
                isHost = playerData.isHost;
                playerTitleID = playerData.playerTitleID;
                metaBannerData = new MetaBannerData(playerData.metaBannerData);
            }

            /// <summary>
            /// Unlike the copy constructor, this keeps the given metaBannerData reference as is.
            /// </summary>
            public NetworkPlayerData(string playerId, string playerName, ulong steamId, Color playerColor, int points,
                bool isHost, string playerTitleID, MetaBannerData metaBannerData)
            {
                this.playerId = playerId;
                this.playerName = playerName;
                this.steamId = steamId;
                this.playerColor = playerColor;
                this.points = points;
                this.isHost = isHost;
                this.playerTitleID = playerTitleID;
                this.metaBannerData = metaBannerData;
            }

            public string displayName
            {
                get
                {
                    // The Steam persona name is used only when Steam is initialized, this is a
                    // Steam project and steamId is non-zero. Otherwise playerName is returned.
                    if (SteamManager.Initialized && SteamManager.IsSteamProject && steamId != 0)
                    {
                        try
                        {
                            // Any exception from the Steam call is swallowed, and the getter falls
                            // through to playerName.
                            return SteamFriends.GetFriendPersonaName(new CSteamID(steamId));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return playerName;
                }
            }
        }

        [Serializable]
        public struct TurnData
        {
            public bool hasTurn;
            public int turn;
            public int overallTurn;
            public int lastOverallTurn;
            public bool isLastTurn;
            public bool checkGameOverStateAtStart;

            /// <summary>
            /// The turnOverall parameter fills the overallTurn field.
            /// </summary>
            public TurnData(bool hasTurn, int turn, int turnOverall, int lastOverallTurn, bool isLastTurn, bool checkGameOverStateAtStart)
            {
                this.hasTurn = hasTurn;
                this.turn = turn;
                this.lastOverallTurn = lastOverallTurn;
                this.overallTurn = turnOverall;
                this.isLastTurn = isLastTurn;
                this.checkGameOverStateAtStart = checkGameOverStateAtStart;
            }

            public TurnData(TurnData turnData)
            {
                hasTurn = turnData.hasTurn;
                turn = turnData.turn;
                lastOverallTurn = turnData.lastOverallTurn;
                overallTurn = turnData.overallTurn;
                isLastTurn = turnData.isLastTurn;
                checkGameOverStateAtStart = turnData.checkGameOverStateAtStart;
            }
        }
        
        [Serializable]
        public struct PlayerGameData
        {
            public int playerLevel;
            public int overallHighestPlayerLevel;
            public int keepLevel;
            public int overallHighestKeepLevel;
            public List<DeckType> unlockedDecks;
            
            public List<BuildingStack> currentBuildings;
            public List<CardStack> currentExtras;
            
            /// <summary>
            /// Each list is copied into a new List, so later Add or Remove on the source does not
            /// affect this struct. The elements themselves are not copied, and a null list argument
            /// makes the List constructor throw ArgumentNullException.
            /// </summary>
            public PlayerGameData(int playerLevel, int overallHighestPlayerLevel, int keepLevel, int overallHighestkeepLevel, List<DeckType> unlockedDecks,
                List<BuildingStack> currentBuildings, List<CardStack> currentExtras)
            {
                this.playerLevel = playerLevel;
                this.overallHighestPlayerLevel = overallHighestPlayerLevel;
                this.keepLevel = keepLevel;
                overallHighestKeepLevel = overallHighestkeepLevel;
                this.unlockedDecks = new List<DeckType>(unlockedDecks);
                this.currentBuildings = new List<BuildingStack>(currentBuildings);
                this.currentExtras = new List<CardStack>(currentExtras);
            }
            /// <summary>
            /// Same list copying as above, so a copied PlayerGameData can change its lists without
            /// changing the source's lists.
            /// </summary>
            public PlayerGameData(PlayerGameData playerGameData)
            {
                playerLevel = playerGameData.playerLevel;
                overallHighestPlayerLevel = playerGameData.overallHighestPlayerLevel;
                keepLevel = playerGameData.keepLevel;
                overallHighestKeepLevel = playerGameData.overallHighestKeepLevel;
                unlockedDecks = new List<DeckType>(playerGameData.unlockedDecks);
                currentBuildings = new List<BuildingStack>(playerGameData.currentBuildings);
                currentExtras = new List<CardStack>(playerGameData.currentExtras);
            }
        }
    }
}
