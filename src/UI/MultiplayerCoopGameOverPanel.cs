/*
 * Builds the cooperative game-over screen by showing the panel content, instantiating one entry
 * per player under the list container, and displaying the local player's reached tier based on
 * their current points. The entries are laid out immediately, then rebuilt several more times by a
 * coroutine across the following frames.
 */
using System.Collections;
using System.Collections.Generic;
using SelviNia.Gameplay;
using SelviNia.Networking;
using SelviNia.Configs;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	public class MultiplayerCoopGameOverPanel : Panel
	{
		[SerializeField]
		protected GameObject tierContainer;
		[SerializeField]
		private Image tierImage;
		[SerializeField]
		protected Image tierBackground;
		[SerializeField]
		private TMPLocalization tierLoca;
		[SerializeField]
		private RectTransform playerListContainer;
		[SerializeField]
		private MPCoopPlayerEntry playerEntryPrefab;
		[SerializeField]
		private GameObject seperatorPrefab;

		private List<MPCoopPlayerEntry> playerEntries = new List<MPCoopPlayerEntry>();


		public void ShowMultiplayerGameOverPanel(List<NetworkPlayer> players)
		{
			// isActive is set by SetContentActive below, so this guard stops a second call from
			// instantiating the entries again and appending duplicates to playerEntries.
			if (isActive)
				return;

			SetContentActive(true);

			for (int i = 0; i < players.Count; i++)
			{
				// Separators go only between entries, so three players produce three entries and
				// two separators.
				if (i > 0)
					Instantiate(seperatorPrefab, playerListContainer);
				MPCoopPlayerEntry playerEntry = Instantiate(playerEntryPrefab, playerListContainer);
				playerEntry.SetPlayerData(players[i].playerData, players[i].playerGameData);
				playerEntries.Add(playerEntry);

				// Set tier of local player
				if (players[i].GetPlayerId() == Game.currentGame.localPlayer.GetPlayerId())
				{
					MapTier reachedTier = GameHelper.GetCurrentReachedTierFromPoints(players[i].GetCurrentPoints());
					if (reachedTier.tierType != TierType.None)
					{
						Tier tier = Configurations._configs.tiers.GetTierByType(reachedTier.tierType);
						if (tierImage != null)
							tierImage.sprite = tier.Icon;
						if (tierBackground != null)
							tierBackground.color = tier.BackgroundColor;
						tierLoca.SetLoca(tier.TierLoca);
					}
					else
					{
						// With no tier reached, the tier container is hidden and the no-tier text
						// is set instead, leaving tierImage and tierBackground untouched.
						tierContainer.gameObject.SetActive(false);
						tierLoca.SetLoca(Configurations._configs.tiers.NoTierLoca);
					}
				}
			}
			RebuildLayout();
			// Additional player entry rebuild calls were necessary because of broken contest rank loca calculations / animations
			StartCoroutine(RebuildLayoutAtEndOfFrameCoroutine());
		}

		/// <summary>
		/// Rebuilds across three successive end-of-frame waits: the entries first, then the panel's
		/// forced rebuild list, then the entries again, so each pass works on sizes settled by the
		/// previous one.
		/// </summary>
		private IEnumerator RebuildLayoutAtEndOfFrameCoroutine()
		{
			yield return new WaitForEndOfFrame();
            for (int i = 0; i < playerEntries.Count; i++)
                playerEntries[i].RebuildLayout();

			yield return new WaitForEndOfFrame();
			RebuildLayout();

			yield return new WaitForEndOfFrame();
			for (int i = 0; i < playerEntries.Count; i++)
				playerEntries[i].RebuildLayout();
		}

		#region BUTTON FUNCTIONS
		public void MainMenu()
		{
			GameManager.OpenMainMenu();
		}
		#endregion
	}
}
