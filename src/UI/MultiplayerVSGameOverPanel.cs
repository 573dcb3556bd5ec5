/*
 * Builds the versus game-over screen. It shows the map's point goal, sorts players by points in
 * descending order, instantiates one ranked entry per player and enables the local player's medal.
 * Empty entries pad the list up to the network manager's maximum connections. The layout is then
 * rebuilt, the serialized event receives the sorted list, and the content is activated last.
 */
using System.Collections.Generic;
using System.Linq;
using SelviNia.Gameplay;
using SelviNia.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SelviNia.UI
{
	public class MultiplayerVSGameOverPanel : Panel
	{
		[SerializeField, Tooltip("MUST be in order gold -> bronze")]
		private List<GameObject> rankingMedals;
		[SerializeField]
		private TextMeshProUGUI headingText;
		[SerializeField]
		private RectTransform playerListContainer;
		[SerializeField]
		private MPVSPlayerEntry playerEntryPrefab;
		[SerializeField]
		private TextMeshProUGUI targetPoints;

		[SerializeField]
		private UnityEvent<List<NetworkPlayer>> onShowGameOverPanel;

		#region PUBLIC FUNCTIONS
		public void ShowMultiplayerGameOverPanel(List<NetworkPlayer> players)
		{
			if (isActive)
				return;

			// Grab and display points goal
			if (targetPoints != null)
				targetPoints.text = GameData.loadedData.GetMultiplayerMapGoal().ToString();

			// Sort list
			players = players.OrderByDescending(x => x.GetPlayerPoints()).ToList();

			int currentRanking = 0;
			for (int i = 0; i < players.Count; i++)
			{
				// Ranking is dense: the rank advances only when points drop, so points of 50, 50
				// and 30 give ranks 0, 0 and 1, and tied players share a medal.
				if (i > 0 && players[i].GetPlayerPoints() < players[i - 1].GetPlayerPoints())
					currentRanking++;

				// Instantiate new entry
				MPVSPlayerEntry entry = Instantiate(playerEntryPrefab, playerListContainer);
				entry.SetPlayerData(players[i].playerData, currentRanking);

				// Highlight and display medal of local player
				if (players[i].GetPlayerId() == Game.currentGame.localPlayer.GetPlayerId())
				{
					EnableMedal(currentRanking);
				}
			}

			// Instantiate empty entries (in order to have same size for all)
			for (int i = players.Count; i < NetworkManager._networkManager.maxConnections; i++)
				Instantiate(playerEntryPrefab, playerListContainer);

			RebuildLayout();
			onShowGameOverPanel?.Invoke(players);
			SetContentActive(true);
		}

		/// <summary>
		/// Shows the medal at rankingIndex and hides all others; a rank at or beyond the list's
		/// count hides every medal.
		/// </summary>
		private void EnableMedal(int rankingIndex)
		{
			for (int i = 0; i < rankingMedals.Count; i++)
				rankingMedals[i].SetActive(rankingIndex == i);
		}
		#endregion

		#region BUTTON FUNCTIONS
		public void MainMenu()
		{
			GameManager.OpenMainMenu();
		}
		#endregion
	}
}
