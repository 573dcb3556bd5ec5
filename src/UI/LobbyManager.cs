/*
 * Keeps the in-lobby player list and header in step with the network session. Initialize
 * subscribes to NetworkManager's player-data and player-stopped events and, on Steam, to
 * SteamLobby's current-lobby update; Uninit removes all three. Incoming player data creates or
 * updates one row per playerId. A stopped player loses its row unless it is the host. The header
 * shows the lobby name and the VS or Coop indicator, taken from Steam lobby data or from
 * UpdateData for LAN.
 */
using System.Collections.Generic;
using Steamworks;
using Selvinia.Steamworks;
using SelviNia.Gameplay;
using SelviNia.Networking;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    public class LobbyManager : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI lobbyName;
        [SerializeField] private LobbyPlayerEntry lobbyPlayerEntryPrefab = default;
        [SerializeField] private RectTransform lobbyPlayerListContent = default;
        /// <summary>
        /// One row per playerId; entries are matched by id, and rows already destroyed are skipped.
        /// </summary>
        private List<LobbyPlayerEntry> connectedPlayerEntries = new List<LobbyPlayerEntry>();
        [SerializeField] public GameObject mpModeVS;
        [SerializeField] public GameObject mpModeCoop;

        public void Initialize()
        {
            // Removing before adding keeps a repeated Initialize from subscribing a handler twice.
            NetworkManager._networkManager.onClientPlayerDataChanged -= CreateOrUpdatePlayer;
            NetworkManager._networkManager.onClientPlayerDataChanged += CreateOrUpdatePlayer;
            NetworkManager._networkManager.onPlayerStopped -= RemovePlayerEntry;
            NetworkManager._networkManager.onPlayerStopped += RemovePlayerEntry;
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby.onCurrentLobbyDataUpdated -= UpdateLobbyData;
                SteamLobby.onCurrentLobbyDataUpdated += UpdateLobbyData;
            }
        }

        public void Uninit()
        {
            NetworkManager._networkManager.onClientPlayerDataChanged -= CreateOrUpdatePlayer;
            NetworkManager._networkManager.onPlayerStopped -= RemovePlayerEntry;
            SteamLobby.onCurrentLobbyDataUpdated -= UpdateLobbyData;
        }

        private void OnDestroy()
        {
        }

        public void CreateOrUpdatePlayer(NetworkPlayer.NetworkPlayerData playerData)
        {
            foreach (LobbyPlayerEntry lobbyPlayerEntry in connectedPlayerEntries)
            {
                // A destroyed Unity object compares equal to null, so stale entries fail this
                // check instead of throwing.
                if (lobbyPlayerEntry != null)
                {
                    if (playerData.playerId.Equals(lobbyPlayerEntry.playerId))
                    {
                        // activeHost is true when this client is also the server, which lets the
                        // row keep its host-only controls. isSelf is false while no local player
                        // exists yet.
                        bool isServer = Mirror.NetworkClient.activeHost;
                        bool isSelf = NetworkManager._networkManager.localPlayer != null ?
                        playerData.playerId == NetworkManager._networkManager.localPlayer.GetPlayerId() : false;
                        lobbyPlayerEntry.SetData(playerData, isServer, isSelf, KickPlayer);
                        return;
                    }
                }
            }

            // No row has this id yet, so a new one is made.
            CreatePlayer(playerData);
        }

        private void CreatePlayer(NetworkPlayer.NetworkPlayerData playerData)
        {
            // An empty id never gets a row, so repeated empty updates add nothing.
            if (string.IsNullOrEmpty(playerData.playerId))
            {
                return;
            }

            // Without a content parent nothing is created or tracked, so a later update for this
            // player will try to create it again.
            if (lobbyPlayerListContent != null)
            {
                bool isServer = Mirror.NetworkClient.activeHost;
                bool isSelf = NetworkManager._networkManager.localPlayer != null ?
                playerData.playerId == NetworkManager._networkManager.localPlayer.GetPlayerId() : false;
                LobbyPlayerEntry playerEntry = Instantiate(lobbyPlayerEntryPrefab, lobbyPlayerListContent);
                playerEntry.SetData(playerData, isServer, isSelf, KickPlayer);
                connectedPlayerEntries.Add(playerEntry);
            }
        }

        /// <summary>
        /// Passed to each row as its kick callback; the row supplies its own playerId.
        /// </summary>
        public void KickPlayer(string playerId)
        {
            NetworkManager._networkManager.RemovePlayerById(playerId);
        }

        public void RemovePlayerEntry(NetworkPlayer player)
        {
            if (player != null)
            {
                // The host's row is kept when the host stops; if no host player is known, any
                // stopped player's row is removed.
                if (NetworkManager._networkManager.hostPlayer == null
                    || player.GetPlayerId() != NetworkManager._networkManager.hostPlayer.GetPlayerId())
                {
                    RemovePlayer(player.playerData.playerId);
                }
            }
        }

        public void RemovePlayer(string playerId)
        {
            if (string.IsNullOrEmpty(playerId))
            {
                return;
            }

            LobbyPlayerEntry lobbyPlayerEntry = null;

            foreach (LobbyPlayerEntry entry in connectedPlayerEntries)
            {
                // Equals is called on the non-empty argument, so an entry whose id is null simply
                // does not match.
                if (playerId.Equals(entry.playerId))
                {
                    lobbyPlayerEntry = entry;
                    break;
                }
            }

            if (lobbyPlayerEntry != null)
            {
                // Only the first matching row is removed; the list entry goes after its object is
                // destroyed.
                Destroy(lobbyPlayerEntry.gameObject);
                connectedPlayerEntries.Remove(lobbyPlayerEntry);
            }
        }

        public void RemoveAllPlayers()
        {
            foreach (LobbyPlayerEntry entry in connectedPlayerEntries)
            {
                Destroy(entry.gameObject);
            }
            connectedPlayerEntries.Clear();
        }

        public void UpdateData(GameMode gameMode)
        {
            // The LAN path has no lobby metadata, so the name is fixed and the mode comes from the
            // caller.
            string name = "LAN Lobby";

            lobbyName.text = name;

            if (mpModeVS != null)
            {
                mpModeVS.SetActive(gameMode == GameMode.MultiplayerVS);
            }

            if (mpModeCoop != null)
            {
                mpModeCoop.SetActive(gameMode == GameMode.MultiplayerCoop);
            }
        }

        public void UpdateLobbyData(CSteamID lobbyId)
        {
            if (lobbyId.IsValid())
            {
                // Reads the "LobbyName" metadata key of the current Steam lobby.
                string name = SteamMatchmaking.GetLobbyData(lobbyId, "LobbyName");

                lobbyName.text = name;

                // Each indicator is shown only for its own mode, so any other mode hides both.
                GameMode gameMode = lobbyId.GetMultiplayerGameMode();

                if (mpModeVS != null)
                {
                    mpModeVS.SetActive(gameMode == GameMode.MultiplayerVS);
                }

                if (mpModeCoop != null)
                {
                    mpModeCoop.SetActive(gameMode == GameMode.MultiplayerCoop);
                }
            }
        }
    }
}
