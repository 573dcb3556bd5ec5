/*
 * Specializes CardButton for extra cards. SetExtraCard looks up the extra config and passes its
 * image, names, tooltip, stack count and recycle points to SetData. Selecting and recycling are
 * forwarded to the current Game with the card type, and ShowInfo opens or closes the extra-card
 * info panel.
 */
using Mirror;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.UI
{
	public class ExtraCardButton : CardButton
	{
		[SerializeField] private bool showName = true;

		private ExtraCard extra;

		public void Intialize(CardStack cardStack, RectTransform buildingsContainer)
        {
			SetExtraCard(cardStack);
		}

		public void SetExtraCard(CardStack cardStack)
        {
            extra = Configurations._configs.extraCards.GetExtraByType(cardStack.cardType);
			if (extra != null)
			{
				// The name label is left empty only when the card has an image and showName is
				// off.
				var locaId = extra.Image == null || showName ? extra.CardLoca : "";
				var recycleValue = Mathf.Max(extra.RecyclePoints, 0).ToString();
				SetData(extra.Image, extra.CardName, locaId, extra.CardTooltip,
					cardStack.count, recycleValue, infinite: cardStack.infinite);
			}
		}

		public override void SelectCard()
		{
			Game.currentGame.OnExtraCardSelected(extra.CardType);
		}

		public void Recyle()
		{
			Recyle(1);
		}

		/// <summary>
		/// Nothing happens when no copies remain. Otherwise the count is clamped to at least 0
		/// before the game is asked to recycle.
		/// </summary>
		public override void Recyle(int count = 1)
		{
			if (this.count > 0)
			{
				base.Recyle();
				count = Mathf.Max(count, 0);
				var recyclePoints = extra.RecyclePoints;

				Game.currentGame.RecycleExtra(extra.CardType, count, recyclePoints);
			}
		}

		public override void ShowInfo(bool show, Vector3 position)
		{
			if (showCardInfo)
			{
				if (show && cardInfoPointerHover)
				{
					Game.currentGame.gameMenu.ShowExtraCardInfo(extra.CardType, position);
				}
				else if (!showTooltipWhileSelected || !isSelected)
				{
					Game.currentGame.gameMenu.HideExtraCardInfo(extra.CardType);
				}
			}
		}
	}
}
