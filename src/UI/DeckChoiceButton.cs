/*
 * Presents one deck as a choice. ShowDeckChoice looks up the deck config, fills the deck button
 * and description, and instantiates an influence icon for each biome synergy and each map-feature
 * synergy. SelectDeck plays a sound and passes the stored deck type to onSelectedCallback. Hover
 * shows or hides the deck info panel through the current game's menu.
 */
using DG.Tweening;
using System;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviNia.UI
{
	[RequireComponent(typeof(Button))]
	public class DeckChoiceButton : Hoverable<Button>
	{
        [SerializeField] private bool showCardInfo = true;

        [SerializeField] public Toggle toggle;
		[SerializeField] public Button button;
		[SerializeField] private DeckSelectionButton deckButton;

		[SerializeField] private TMPLocalization descriptionText;

		[SerializeField] private RectTransform biomeInfluenceContainer;
		[SerializeField] private RectTransform featureInfluenceContainer;

		[SerializeField] private AudioClip onHoverClip;
		[SerializeField] private float onHoverVolume = 1f;
		[SerializeField] private AudioClip onSelectClip;
		[SerializeField] private float onSelectVolume = 1f;

		[SerializeField] private InfluenceIcon influenceIconPrefab;

		public Toggle Toggle => toggle;

		public Action<DeckType> onSelectedCallback;

		/// <summary>
		/// Set by ShowDeckChoice and read by SelectDeck and ShowInfo, so ShowDeckChoice must run
		/// first.
		/// </summary>
		private DeckType deckType;

		/// <summary>
		/// Icons are added to the containers without clearing them, so each call adds another set
		/// of icons.
		/// </summary>
		public void ShowDeckChoice(DeckType deckType)
		{
			this.deckType = deckType;

			var deck = Configurations._configs.decks.GetDeckByType(deckType);

			deckButton.SetDeck(deckType);
			descriptionText.SetLoca(deck.DeckDescriptionLoca);

			foreach (var biomeInfluence in deck.DeckBiomeSynergies)
			{
				var biome = Configurations._configs.mapBiomes.GetBiomeByType(biomeInfluence);
				var influenceIcon = Instantiate(influenceIconPrefab, biomeInfluenceContainer);
				// The influence value is 0; the icon only carries the biome's image and its loca
				// and tooltip ids.
				InfluenceInfo influenceInfo = new InfluenceInfo(InfluenceType.Biome, biomeInfluence.ToLocaId(), biomeInfluence.ToTooltipLocaId(), biome.Image, 0);
				influenceIcon.ShowInfluence(influenceInfo, true, false, false, false, false, false, true);
			}

			foreach (var featureInfluence in deck.DeckFeaturesSynergies)
			{
				var feature = Configurations._configs.mapFeatures.GetMapFeatureByType(featureInfluence);
				var influenceIcon = Instantiate(influenceIconPrefab, featureInfluenceContainer);
				InfluenceInfo influenceInfo = new InfluenceInfo(InfluenceType.Feature, featureInfluence.ToLocaId(), featureInfluence.ToTooltipLocaId(), feature.Image, 0);
				influenceIcon.ShowInfluence(influenceInfo, true, false, false, false, false, false, true);
			}
		}

		public void SelectDeck()
		{
			AudioSystem.Spawn2DSourceOneShot(onSelectClip, onSelectVolume, AudioChannel.UI);
			onSelectedCallback?.Invoke(deckType);
		}

		/// <summary>
		/// Either control may be absent, and each is disabled only if it is assigned.
		/// </summary>
		public void SetToNotInteractable()
		{
			if (toggle != null)
			{
				toggle.interactable = false;
			}

			if (button != null)
			{
				button.interactable = false;
			}
		}

		/// <summary>
		/// Always passes show = true. ShowInfo then checks the inherited pointerHover flag, so the
		/// info hides once the pointer has left.
		/// </summary>
		protected override void OnHover(bool hover, PointerEventData eventData)
		{
			ShowInfo(true, eventData.position);
		}

		private void ShowInfo(bool show, Vector3 position)
		{
			if (showCardInfo)
			{
				if (show && pointerHover)
				{
					Game.currentGame.gameMenu.ShowDeckInfo(deckType, position, true);
				}
				else
				{
					Game.currentGame.gameMenu.HideDeckInfo(deckType);
				}
			}
		}

		public void OnHoverAudio()
		{
			AudioSystem.Spawn2DSourceOneShot(onHoverClip, onHoverVolume, AudioChannel.UI);
		}
	}
}
