/*
 * Maintains one score element per player inside the panel content, matched by player id.
 * CreateOrUpdatePlayerPoints updates the points and decks of an existing element or instantiates a
 * new one. UpdatePlayers destroys every element and rebuilds the list from the given players,
 * including their turn and lost states. The remaining setters find elements by id and change their
 * highlight, lost, won or deck display.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Networking;
using UnityEngine;


namespace SelviNia.UI
{
	public class PlayersPointsPanel : Panel
	{
		[SerializeField]
		private GameObject pointsPrefab;

		private List<PlayerPoints> playerPointsElements = new List<PlayerPoints>();


		public void CreateOrUpdatePlayerPoints(NetworkPlayer.NetworkPlayerData playerData, NetworkPlayer.PlayerGameData playerGameData, int currentPoints, bool isLocalPlayer, bool hasLost)
		{
			bool createNew = true;
			// Update
			foreach (PlayerPoints pc in playerPointsElements)
			{
				// Only the first element with a matching id is updated; the local-player, host and
				// lost flags passed here take effect only when a new element is created.
				if (pc.playerId.Equals(playerData.playerId))
				{
					pc.SetPoints(currentPoints);
					pc.SetDecks(playerGameData.unlockedDecks);
					createNew = false;
					break;
				}
			}

			// Create
			if (createNew)
			{
				PlayerPoints pc = CreatePlayerPoints(playerData, playerGameData, currentPoints, isLocalPlayer, hasLost);
				playerPointsElements.Add(pc);
			}

			// Runs after updates as well as creations, so any score change also shows the panel.
			ActivateContent(true);
		}

		public void UpdatePlayers(List<NetworkPlayer> players)
		{
			// Destroy current player point elements first (just in this UI)
			foreach (PlayerPoints pc in playerPointsElements)
			{
				// Unity reports destroyed objects as null, so elements already destroyed elsewhere
				// are skipped here.
				if (pc != null)
					Destroy(pc.gameObject);
			}
			playerPointsElements.Clear();

			// Create points for each player
			foreach (NetworkPlayer player in players)
			{
				if (player != null)
				{
					// A player counts as lost only in versus mode with cannotBuildMultiplayer set;
					// in any other mode the lost marker is cleared.
					bool playerHasLost = GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS && player.cannotBuildMultiplayer;
					PlayerPoints pc = CreatePlayerPoints(player.playerData, player.playerGameData, player.GetCurrentPoints(), player.isLocalPlayer, playerHasLost);
					pc.SetTurnHighlight(player.HasTurn);
					pc.SetLost(playerHasLost);
					playerPointsElements.Add(pc);
				}

				// This call sits inside the loop, so it runs once per player, and an empty list
				// leaves the content's active state unchanged.
				ActivateContent(true);
			}
		}

		private PlayerPoints CreatePlayerPoints(NetworkPlayer.NetworkPlayerData playerData, NetworkPlayer.PlayerGameData playerGameData, int currentPoints, bool isLocalPlayer, bool hasLost)
		{
			// The prefab must carry a PlayerPoints component for SetData to succeed. Each element
			// is parented to the panel content, and the layout is rebuilt after every single
			// creation.
			PlayerPoints pc = Instantiate(pointsPrefab, content.transform).GetComponent<PlayerPoints>();
			pc.SetData(playerData.playerId, playerData.displayName, playerData.playerTitleID, playerData.metaBannerData, currentPoints, playerGameData.unlockedDecks, isLocalPlayer, playerData.isHost, hasLost);
			RebuildLayout();

			return pc;
		}

		/// <summary>
		/// Sets the given player's score item to be highlighted (or not if given false). Others will be unhighlighted.
		/// </summary>
		public void SetPlayersTurn(string playerId)
		{
			// An id that matches no element clears every highlight.
			foreach (PlayerPoints pointsElement in playerPointsElements)
				pointsElement.SetTurnHighlight(pointsElement.playerId.Equals(playerId));
		}

		/// <summary>
		/// Activates the "Lost" image on the given player's ranking item.
		/// </summary>
		public void SetPlayerHasLost(string playerId, bool hasLost)
		{
			foreach (PlayerPoints pointsElement in playerPointsElements)
			{
				if (pointsElement.playerId.Equals(playerId))
					pointsElement.SetLost(hasLost);
			}
		}

		/// <summary>
		/// Activates the "Won" image and text on the given player's ranking item.
		/// </summary>
		public void SetPlayerHasWon(string playerId, bool hasWon)
		{
			foreach (PlayerPoints pointsElement in playerPointsElements)
			{
				if (pointsElement.playerId.Equals(playerId))
					pointsElement.SetWon(hasWon);
			}
		}

		public void SetPlayerDecks(string playerId, List<DeckType> decks)
		{
			// Every element with a matching id receives the same deck list; an unknown id changes
			// nothing.
			foreach (PlayerPoints pointsElement in playerPointsElements)
			{
				if (pointsElement.playerId.Equals(playerId))
					pointsElement.SetDecks(decks);
			}
		}
	}
}
