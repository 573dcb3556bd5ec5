/*
 * Sets up a SelectionButton for either a deck or an extra card and reports a deck pick. SetDeck
 * and SetExtra look up the config, fall back to the decks' default image, set the label and call
 * the base Show with an animation delay and callback. SetExtra sets deckType to None, so
 * SelectDeck then disables the button without calling onDeckSelectedCallback. Separate methods
 * toggle the new-unlock icons and highlight objects, and hovering can clear those highlights
 * before showing deck info.
 */
using System;
using System.Collections.Generic;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
	public class DeckSelectionButton : SelectionButton
	{
		[SerializeField] private List<GameObject> newUnlockHighlights = new List<GameObject>();
		[SerializeField] private GameObject newUnlockIcon;
		[SerializeField] private GameObject newUnlockBuildingIcon;
		[SerializeField] private GameObject newUnlockBuildingHighlight;

        [SerializeField] private DeckType deckType;

		private bool isNewUnlockHighlighted;
		private bool isNewUnlockBuildingHighlighted;

		public Action<DeckType> onDeckSelectedCallback;

		public void SetDeck(DeckType type, float animationDelay = 0f, Action callback = null)
		{
			deckType = type;
			var deck = Configurations._configs.decks.GetDeckByType(type);

			if (deck != null)
			{
				var sprite = deck.Image != null ? deck.Image : Configurations._configs.decks.DefaultImage;
				// The tint falls back to black when the deck has no image of its own.
				var tintColor = deck.Image != null ? deck.TintColor : Color.black;
				// The label is hidden only if hideLocaIfIconIsGiven is set and the deck has its
				// own image.
				var hideLoca = hideLocaIfIconIsGiven && deck.Image != null;

				locaText.SetLoca(deck.DeckLoca);
				nameContainer?.gameObject.SetActive(false);
				button.interactable = true;
				Show(sprite, tintColor, hideLoca, animationDelay, callback);
			}
		}

		public void SetExtra(CardStack extraCardStack, float animationDelay = 0f, Action callback = null)
		{
			deckType = DeckType.None;
			var extra = Configurations._configs.extraCards.GetExtraByType(extraCardStack.cardType);

			if (extra != null)
			{
				var sprite = extra.Image != null ? extra.Image : Configurations._configs.decks.DefaultImage;
				var tintColor = Color.black;
				var hideLoca = hideLocaIfIconIsGiven && extra.Image != null;

				locaText.SetLoca(extra.CardLoca);
				nameContainer?.gameObject.SetActive(false);
				button.interactable = true;
				Show(sprite, tintColor, hideLoca, animationDelay, callback);
			}
		}

		public void ShowNewUnlockIcon(bool highlighted = true)
		{
			if (newUnlockHighlights != null)
			{
				newUnlockIcon?.SetActive(highlighted);
			}
		}

		public void ShowNewUnlockedBuildingIcon(bool highlighted = true)
		{
			if (newUnlockBuildingHighlight != null)
			{
				newUnlockBuildingIcon?.SetActive(highlighted);
			}
		}

		/// <summary>
		/// The flag prevents re-toggling the objects when the state is unchanged; null entries in
		/// the list are skipped.
		/// </summary>
		public void ShowNewUnlockVfx(bool highlighted = true)
		{
			if (isNewUnlockHighlighted != highlighted && newUnlockHighlights != null)
			{
				isNewUnlockHighlighted = highlighted;

				foreach (var highlight in newUnlockHighlights)
				{
					highlight?.SetActive(highlighted);
				}
			}
		}

		public void ShowNewUnlockedBuildingVfx(bool highlighted = true)
		{
			if (isNewUnlockBuildingHighlighted != highlighted && newUnlockBuildingHighlight != null)
			{
				isNewUnlockBuildingHighlighted = highlighted;
				newUnlockBuildingHighlight?.SetActive(highlighted);
			}
		}

		/// <summary>
		/// Clearing interactable first means later clicks are ignored, so a deck is reported once
		/// per SetDeck call, which re-enables the button.
		/// </summary>
		public void SelectDeck()
		{
			if (button.interactable)
			{
				button.interactable = false;

				if (deckType != DeckType.None)
				{
					onDeckSelectedCallback?.Invoke(deckType);
				}
			}
		}

        protected override void OnHover(bool hover, PointerEventData eventData)
        {
            if (hideVfxOnHover)
			{
                ShowNewUnlockVfx(false);
                ShowNewUnlockedBuildingVfx(false);
            }

			ShowInfo(true, eventData.position);
        }

        /// <summary>
        /// Shows deck info while pointerHover is set and hides it otherwise.
        /// </summary>
        private void ShowInfo(bool show, Vector3 position)
        {
            if (showCardInfo)
            {
                if (show && pointerHover)
                {
                    Game.currentGame.gameMenu.ShowDeckInfo(deckType, position);
                }
                else
                {
                    Game.currentGame.gameMenu.HideDeckInfo(deckType);
                }
            }
        }
    }
}
