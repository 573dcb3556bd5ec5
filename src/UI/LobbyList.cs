/*
 * Shows Steam lobbies as a list of rows and keeps that list current. Initialize hooks the
 * friends-only toggle and SteamLobby's two events. A refresh can come from OnEnable, the refresh
 * button or the auto-refresh timer. When Steam is initialized, it destroys every row and asks
 * SteamLobby for either friends' lobbies or all lobbies. Results arrive through GetSteamLobbies,
 * and per-lobby changes arrive through CreateOrUpdateSteamLobby. Both add or refresh rows keyed by
 * lobby id, and each new row carries the join callback passed to Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MyBox;
using Steamworks;
using Selvinia.Steamworks;
using UnityEngine;
using UnityEngine.UI;


using SelviNia.Utilities;

namespace SelviNia.UI
{
    public class LobbyList : MonoBehaviour
    {
        [SerializeField] private RectTransform clientLobbyServerListContent;
        [SerializeField] private LobbyEntry lobbyServerEntryPrefab;
        [SerializeField] private Toggle friendsOnlyLobbyToggle;
        [SerializeField] private GameObject refreshIcon;
        /// <summary>
        /// Seconds the refresh icon stays visible after a refresh; a new refresh restarts this
        /// wait.
        /// </summary>
        [SerializeField] private float hideRefeshIconDelaySec = 2;

        [SerializeField] private bool autoRefresh = true;
		/// <summary>
		/// Seconds between automatic refreshes, used only while autoRefresh is set.
		/// </summary>
		[SerializeField, ConditionalField(nameof(autoRefresh))] private float autoRefreshTime = 30f;
        /// <summary>
        /// Seconds accumulated since the last refresh, reset to 0 by RefreshSteamLobbies. With
        /// autoRefreshTime 30, a refresh fires on the first frame where the sum reaches 30, then
        /// the count starts again.
        /// </summary>
        private float autoRefreshTimer;

        /// <summary>
        /// Rows currently shown, searched by lobby id to avoid duplicates and destroyed on every
        /// refresh.
        /// </summary>
        private List<LobbyEntry> steamLobbyEntries = new List<LobbyEntry>();

        private System.Action<CSteamID> onJoinLobby;
        private Coroutine hideRefreshIconRoutine;

        public RectTransform ClientLobbyServerListContent => clientLobbyServerListContent;

        /// <summary>
        /// Subscriptions happen only when Steam is initialized and this is a Steam project;
        /// otherwise onJoinLobby stays null and nothing updates the list.
        /// </summary>
        public void Initialize(Action<CSteamID> onJoinLobby)
        {
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                this.onJoinLobby = onJoinLobby;
                friendsOnlyLobbyToggle.onValueChanged.AddListener(RefreshSteamLobbies);
                SteamLobby.onLobbyDataUpdated += CreateOrUpdateSteamLobby;
                SteamLobby.onLobbyDataGet += GetSteamLobbies;
            }
        }

        protected void OnDestroy()
        {
            friendsOnlyLobbyToggle.onValueChanged.RemoveListener(RefreshSteamLobbies);
            SteamLobby.onLobbyDataUpdated -= CreateOrUpdateSteamLobby;
            SteamLobby.onLobbyDataGet -= GetSteamLobbies;
        }

        private void OnEnable()
        {
            RefreshSteamLobbies();
        }

        private void Update()
        {
            AutoRefreshTimer();
        }

        private void AutoRefreshTimer()
        {
            if (!autoRefresh)
                return;

            autoRefreshTimer += Time.deltaTime;

            if (autoRefreshTimer >= autoRefreshTime)
            {
                RefreshSteamLobbies();
            }
        }

        #region Steamworks Lobby
        public void GetSteamLobbies(LobbyMatchList_t result)
        {

            // m_nLobbiesMatching is the size of the result set that GetLobbyByIndex reads from, so
            // indices 0 to count-1 are the lobbies just returned. Invalid ids are skipped.
            for (int i = 0; i < (long)result.m_nLobbiesMatching; i++)
            {
                CSteamID lobbyId = SteamMatchmaking.GetLobbyByIndex(i);
                if (lobbyId.IsValid()) CreateOrUpdateSteamLobby(lobbyId);
            }
        }

        public void RefreshSteamLobbies()
        {
			// Resetting here means a manual refresh also postpones the next automatic one by a
			// full interval.
			autoRefreshTimer = 0;
			refreshIcon.SetActive(true);

            // Stops the previous hide routine so an earlier refresh cannot hide the icon before
            // this refresh's delay has passed.
            if (hideRefreshIconRoutine != null) StopCoroutine(hideRefreshIconRoutine);
			hideRefreshIconRoutine = StartCoroutine(HideRefreshIconDelayed(hideRefeshIconDelaySec));

            RefreshSteamLobbies(friendsOnlyLobbyToggle.isOn);
        }

        /// <summary>
        /// The toggle's listener calls this overload directly, so switching the toggle does not
        /// reset the timer or show the refresh icon.
        /// </summary>
        public void RefreshSteamLobbies(bool isOn)
        {
			if (isOn)
			{
                RefreshFriendsSteamLobbies();
                return;
			}
			
			RefreshPublicSteamLobbies();
        }

        public void RefreshFriendsSteamLobbies()
        {
            
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                foreach (LobbyEntry lobbyEntry in steamLobbyEntries)
                {
                    Destroy(lobbyEntry.gameObject);
                }
                
                // Cleared after destroying so later lookups never match rows that no longer exist.
                steamLobbyEntries.Clear();

                SteamLobby._steamLobby.GetFriendsLobbies();
            }
        }

        public void RefreshPublicSteamLobbies()
        {
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                foreach (LobbyEntry lobbyEntry in steamLobbyEntries)
                {
                    Destroy(lobbyEntry.gameObject);
                }
                
                steamLobbyEntries.Clear();
                	
				// The request is sent only if the SteamLobby instance exists; rows are cleared
				// either way.
				if (SteamLobby._steamLobby) SteamLobby._steamLobby.GetAllLobbies();
            }
        }

		/// <summary>
		/// Create or update the list entry for the steam Lobby.
		/// </summary>
		/// <param name="lobbyId"></param>
        public void CreateOrUpdateSteamLobby(CSteamID lobbyId)
		{
            // Rows are matched by lobby id, so a repeated id only refreshes its row and never
            // duplicates it. Only lobbies passing IsValidSelviniaLobby get a new row.
            if (lobbyId.IsValid())
            {
				foreach (LobbyEntry lobbyEntry in steamLobbyEntries)
				{
					if (lobbyEntry.lobbyId == lobbyId)
					{
						lobbyEntry.UpdateData(lobbyId);
						return;
					}
				}

				if (lobbyId.IsValidSelviniaLobby())
				{
					LobbyEntry lobbyEntry = Instantiate(lobbyServerEntryPrefab, clientLobbyServerListContent);
					lobbyEntry.SetData(lobbyId, onJoinLobby);
					steamLobbyEntries.Add(lobbyEntry);
					// Rebuilds the layout at once so the new row is positioned without waiting for
					// the next layout pass.
					Helper.ForceRebuildLayout(clientLobbyServerListContent);
				}
            }
        }
		#endregion

		private IEnumerator HideRefreshIconDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);

			refreshIcon.SetActive(false);
		}

        /// <summary>
        /// Handler for the refresh button; same path as OnEnable and the timer.
        /// </summary>
        public void OnSelectRefresh()
        {
            RefreshSteamLobbies();
        }
    }
}
