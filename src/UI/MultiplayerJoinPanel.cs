/*
 * Drives the join side of the multiplayer menu: a list of Steam lobbies, a two-step dialog for
 * joining a LAN host by address, and a lobby view that replaces the list once joined. Initialize
 * hands JoinServerSteam to the lobby list and subscribes to the network manager's player-stopped
 * event, which OnDestroy removes again. When the local player stops, the panel returns to the list
 * and leaves any Steam lobby. UpdateGameData shows the given game settings on the start pane.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Networking;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class MultiplayerJoinPanel : TabPanel
    {
        [SerializeField]
        private string joinLanNameHeadingLoca = "ui_multiplayer_join_lan";
        [SerializeField]
        private string joinLanNameTextLoca = "ui_multiplayer_name";
        [SerializeField]
        private string joinLanIpTextLoca = "ui_multiplayer_ip";
        [SerializeField]
        private string dialogPositiveLoca = "ui_okay";
        [SerializeField]
        private string dialogNegativeLoca = "ui_cancel";

        [SerializeField]
        private LobbyList lobbyList;
        [SerializeField]
        private RectTransform lobbyPanel;
        [SerializeField]
        private LobbyManager lobbyManager;
        [SerializeField]
        private MultiplayerStartPane multiplayerStartPane;

        //
        // Steam Offline
        //
        [Header("Steam Oflline")]
        [SerializeField]
        private List<GameObject> showWhenSteamOffline = new List<GameObject>();
        [SerializeField]
        private List<GameObject> hideWhenSteamOffline = new List<GameObject>();
        [SerializeField]
        private List<Button> disableWhenSteamOffline = new List<Button>();

        //
        // Methods
        //
        public void Initialize()
        {
            lobbyList.Initialize(JoinServerSteam);
            lobbyManager.Initialize();
            // Removed in OnDestroy; without that, the network manager would keep calling into a
            // destroyed panel.
            NetworkManager._networkManager.onPlayerStopped += PlayerRemoved;
        }
        protected override void OnDestroy()
        {
            NetworkManager._networkManager.onPlayerStopped -= PlayerRemoved;
            lobbyManager.Uninit();
            base.OnDestroy();
        }
        public void RefeshSteamComponents()
        {
            bool steamOffline = Selvinia.Steamworks.SteamLobby.DisableSteamLobby
                || !Selvinia.Steamworks.SteamManager.Initialized
                || !Selvinia.Steamworks.SteamManager.IsSteamProject;

            foreach (var go in showWhenSteamOffline)
            {
                go.SetActive(steamOffline);
            }
            foreach (var go in hideWhenSteamOffline)
            {
                go.SetActive(!steamOffline);
            }
            foreach (var button in disableWhenSteamOffline)
            {
                button.interactable = !steamOffline;
            }
            // Only the server list content is rebuilt here.
            Helper.ForceRebuildLayout(lobbyList.ClientLobbyServerListContent);
        }
        //
        // Join
        //
        public void SelectConnectLAN()
        {
            // The first dialog asks for the name, prefilled from player prefs. On confirm, the
            // name is saved and a second dialog asks for the address, starting empty. Cancelling
            // at either step ends the flow.
            DialogPanel.Instance.ShowInputDialog(
                joinLanNameHeadingLoca,
                joinLanNameTextLoca,
                dialogNegativeLoca,
                dialogPositiveLoca,
                (DialogOption option, string name) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        NetworkPlayer.SetPlayerNameFromPlayerPrefs(name);

                        DialogPanel.Instance.ShowInputDialog(
                            joinLanNameHeadingLoca,
                            joinLanIpTextLoca,
                            dialogNegativeLoca,
                            dialogPositiveLoca,
                            (DialogOption a, string uri) =>
                            {
                                if (a == DialogOption.Positive)
                                {
                                    // Addresses that FormatUri can't turn into an absolute URI are
                                    // dropped without joining and without feedback.
                                    Uri t = FormatUri(uri);
                                    if (t != null)
                                    {
                                        JoinServerLAN(t);
                                    }
                                }
                            },
                            true,
                            "");
                    }
                },
                true,
                NetworkPlayer.GetPlayerNameFromPlayerPrefs());
            
        }

        private Uri FormatUri(string uri)
        {
            string uriSheme = NetworkManager._networkManager.UriSheme;

            if (!string.IsNullOrEmpty(uri) && !string.IsNullOrWhiteSpace(uri))
            {
                if (uri.StartsWith("http://"))
                {
                    uri = uri.Replace("http://", uriSheme);
                }
                else if (!uri.StartsWith(uriSheme))
                {
                    uri = uriSheme + uri;
                }

                // exchange commas with dots
                uri = uri.Replace(",", ".");

                if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                {
                    Uri.TryCreate(uri, UriKind.Absolute, out Uri uriResult);
                    return uriResult;
                }
            }

            return null;
        }

        private void JoinServerLAN(Uri uri)
        {
            Debug.LogFormat("JOIN SERVER LAN... {0}", uri);
            // Uses the non-Steam transport, and the lobby manager is always set to Free mode on
            // this path.
            NetworkManager._networkManager.UseSteamworksTransport = false;
            NetworkManager._networkManager.StartClient(uri);
            lobbyManager.UpdateData(GameMode.Free);
            OnJoined();
        }

        /// <summary>
        /// Called by the lobby list with the chosen lobby id. Joins the Steam lobby only when Steam
        /// is available, but OnJoined switches the view either way.
        /// </summary>
        public void JoinServerSteam(CSteamID lobbyId)
        {
            Debug.Log("JOIN SERVER STEAM...");
            NetworkManager._networkManager.UseSteamworksTransport = true;
            if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
            {
                Selvinia.Steamworks.SteamLobby._steamLobby.JoinLobby(lobbyId);
            }
            OnJoined();
        }
        // 
        // Utility
        //
        private void OnJoined()
        {
            // Swaps the server list for the lobby panel; Cancel reverses this.
            lobbyList.gameObject.SetActive(false);
            lobbyPanel.gameObject.SetActive(true);
            RebuildLayout();
        }

        public void LeaveServer()
        {
            Debug.Log("LEAVE SERVER...");
            NetworkManager._networkManager.StopClient();
        }

        public void UpdateGameData(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed, int customMultiplayerMapGoal, MultiplayerTargetScoreType targetScoreType, GameMode mpGameMode)
        {
            // The start pane is re-initialized with no callbacks before the given values are
            // applied.
            multiplayerStartPane.Intitialize(null, null, null, null, null);
            multiplayerStartPane.UpdateGameData(
                mapSize,
                mapShape,
                landshape, 
                seed, 
                customMultiplayerMapGoal,
                targetScoreType,
                mpGameMode);
            // at end of frame added because TMP-field wasn't updated
            RebuildLayoutAtEndOfFrame();
        }

        public void PlayerRemoved(NetworkPlayer player)
        {
            // Only the local player's stop matters: the view returns to the list and any Steam
            // lobby is left. Other players stopping are ignored.
            if (player.isLocalPlayer)
            {
                Cancel();
                if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
                {
                    Selvinia.Steamworks.SteamLobby._steamLobby.LeaveLobby();
                }
            }
        }

        /// <summary>
        /// Resets the view only and doesn't touch networking; SelectCancel handles the stop.
        /// </summary>
        public void Cancel()
        {
            ActivateContent(false, null, true);
            if (lobbyList != null)
            {
                lobbyList.gameObject.SetActive(true);
            }
            if (lobbyList != null)
            {
                lobbyPanel.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// User-initiated leave: resets the view, leaves the Steam lobby if Steam is available,
        /// then stops networking.
        /// </summary>
        public void SelectCancel()
        {
            Cancel();
            if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
            {
                Selvinia.Steamworks.SteamLobby._steamLobby.LeaveLobby();
            }
            NetworkManager._networkManager.Stop();
        }
    }
}
