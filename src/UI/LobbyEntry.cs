/*
 * Shows one Steam lobby as a row and joins it on request. SetData stores the join callback and
 * lobby ID, asks Steam for fresh lobby data and fills in the name; UpdateData then sets the join
 * button, player count, mode icons and version or status hints from the lobby's current data, and
 * it can be called again later. A join click first requests fresh data and waits for the lobby
 * data event. It then either calls the join callback or refreshes the row and raises one issue
 * event explaining why joining is not possible.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Networking;
using Selvinia.Steamworks;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// Links lobbydata with UI elements
    /// </summary>
    public class LobbyEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText = null;
        [SerializeField] private GameObject joinInfoContainer = null;
        [SerializeField] private GameObject versionContainer = null;
        [SerializeField] private GameObject modeVsButton = null;
        [SerializeField] private GameObject modeCoopButton = null;
        [SerializeField] private TMPLocalization playerCountText = null;
        [SerializeField] private TMPLocalization versionText = null;
        [SerializeField] private GameObject statusContainer = null;
        [SerializeField] private Button joinButton = null;
        
        [Header("Layout")]
        [SerializeField] [Tooltip("Will be rebuild in this exact order!")]
        protected List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();

        public CSteamID lobbyId { get; private set; }

        private Action<CSteamID> onJoinLobby;

        private void OnDestroy()
        {
            onJoinLobby = null;
        }

        public void SetData(CSteamID lobbyId, Action<CSteamID> onJoinLobby)
        {
            // An invalid ID leaves the entry unset and stores no callback.
            if (lobbyId.IsValid())
            {
                this.onJoinLobby = onJoinLobby;
                SetData(lobbyId);
            }
        }

        private void SetData(CSteamID lobbyId)
        {
            this.lobbyId = lobbyId;

            // RequestLobbyData is asynchronous; GetLobbyData returns whatever Steam has cached
            // right now, which can be empty until the data arrives.
            SteamMatchmaking.RequestLobbyData(lobbyId);
            string name = SteamMatchmaking.GetLobbyData(lobbyId, "LobbyName");
            this.nameText.text = name;

            UpdateData(lobbyId);
        }

        public void UpdateData(CSteamID lobbyId)
        {
            bool canJoin = lobbyId.IsJoinableSelviniaLobby();
            this.joinButton.interactable = canJoin;

            // Members over the network manager's maximum, e.g. "3/4".
            string playerString = $"{SteamMatchmaking.GetNumLobbyMembers(lobbyId)}/{NetworkManager._networkManager.maxConnections}";
            playerCountText.SetLoca(playerString);

            GameMode gameMode = lobbyId.GetMultiplayerGameMode();
            modeVsButton.SetActive(gameMode == GameMode.MultiplayerVS);
            modeCoopButton.SetActive(gameMode == GameMode.MultiplayerCoop);

            // A running lobby shows the status hint instead of the join info; a lobby that is not
            // running but still can't be joined shows the join info and, if versions differ, the
            // lobby's GameVersion value.
            if (!canJoin)
            {
                bool runningSelviniaLobby = lobbyId.IsRunningSelviniaLobby();
                statusContainer.SetActive(runningSelviniaLobby);
                joinInfoContainer.SetActive(!runningSelviniaLobby);

                if (!runningSelviniaLobby)
                {
                    bool sameVersion = lobbyId.HasSameGameVersion();

                    if (!sameVersion)
                    {
                        string version = SteamMatchmaking.GetLobbyData(lobbyId, "GameVersion");
                        versionText.SetLoca(version);
                    }

                    versionContainer.SetActive(!sameVersion);
                }
            }
            else
            {
                versionContainer.SetActive(false);
                statusContainer.SetActive(false);
                joinInfoContainer.SetActive(true);
            }
            
            // Layouts are rebuilt after the containers change, so the row matches what is now
            // visible.
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }


        public void OnJoinLobbyClicked()
        {
            // Joining waits for fresh data instead of trusting the cached state shown in the row.
            SteamLobby.onLobbyDataUpdated += JoinAfterLobbyUpdate;
            SteamMatchmaking.RequestLobbyData(lobbyId);
        }

        private void JoinAfterLobbyUpdate(CSteamID lobbyId)
        {
            // The event is shared by all entries, so updates for other lobbies are ignored and the
            // handler stays subscribed until this lobby's update arrives.
            if (lobbyId == this.lobbyId)
            {
                SteamLobby.onLobbyDataUpdated -= JoinAfterLobbyUpdate;

                bool canJoin = this.lobbyId.IsJoinableSelviniaLobby();
                if (canJoin)
                {
                    onJoinLobby?.Invoke(this.lobbyId);
                    return;
                }

                UpdateData(lobbyId);
                
                bool correctVersion = lobbyId.HasSameGameVersion();
                bool lobbyIsFull = lobbyId.IsFullSelviniaLobby();
                bool selviniaLobbyRunning = lobbyId.IsRunningSelviniaLobby();

                // At most one issue is raised, checked in the order version, full, running; if
                // none applies, no event fires.
                if (!correctVersion)
                {
                    SteamLobby.onGameVersionIssue?.Invoke();
                }
                else if (lobbyIsFull)
                {
                    SteamLobby.onGameFullIssue?.Invoke();
                }
                else if (selviniaLobbyRunning)
                {
                    SteamLobby.onGameRunningIssue?.Invoke();
                }
            }
        }
    }
}
