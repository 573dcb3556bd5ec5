/*
 * Shows a deck's image, name and tooltip from the deck config. When hidden is set, it shows a
 * placeholder image, an empty name and a disabled tooltip instead. An unknown deck type hides the
 * content.
 */
using SelviNia.Configs;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	public class DeckIcon : MonoBehaviour
	{
        [SerializeField] private RectTransform content;
        [SerializeField] private Image image;
        [SerializeField] private TMPLocalization nameLoca;
        [SerializeField] private TooltipTrigger tooltipTrigger;
		[SerializeField] private Sprite hiddenImage;

		#region UPROPS
		public DeckType DeckType => deckType;
		#endregion

		private DeckType deckType;

		public void Hide() 
			=> content.gameObject.SetActive(false);

		public void SetDeck(DeckType deckType, bool hidden = false)
		{
			this.deckType = deckType;
			var deck = Configurations._configs.decks.GetDeckByType(deckType);

			// Image, name and tooltip are each optional; only the content root is required.
			if (deck != null)
			{
				gameObject.SetActive(true);

				if (image != null)
					image.sprite = hidden ? hiddenImage : deck.Image;
				if (nameLoca != null)
					nameLoca.SetLoca(!hidden ? deck.DeckLoca : "");
				if (tooltipTrigger != null)
				{
					tooltipTrigger.enabled = !hidden;
					tooltipTrigger.OverrideLocaId(!hidden ? deck.TooltipLoca : "");
				}

				content.gameObject.SetActive(true);
			}
			else
			{
				content.gameObject.SetActive(false);
			}
        }
	}
}
