/*
 * Reward that gives a number of extra cards of one type to the current game. The extra-card config
 * entry for that type supplies the tooltip, sprite and localized name. For example, an amount of 3
 * shows "(3x name)" in GetRewardDisplay and "3 x name" in GetAmount.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SelviNia;
using SelviNia.Gameplay;
using SelviNia.Configs;
using SelviNia.Utilities;

namespace SelviNia.Objectives
{
	public class SpecialCardReward : ObjectiveReward
	{
		[SerializeField] ExtraCardType extraCardType;
		[SerializeField] int amount = 1;

		void Start()
		{
			IsPositive = true;
			// The tooltip ID comes from the card config and is set in Start.
			var extraCard = Configurations._configs.extraCards.GetExtraByType(extraCardType);
			GetTooltipID = extraCard.CardLoca;
		}

		protected override string GetRewardDisplay()
		{
			var extraCard = Configurations._configs.extraCards.GetExtraByType(extraCardType);
			return "(" + amount.ToString() + "x " + Loca.LocaDB.Get(extraCard.CardLoca, Settings.CurrentSettings.currentLanguage) + ")";
		}

		protected override Sprite GetSprite()
		{
			var extraCard = Configurations._configs.extraCards.GetExtraByType(extraCardType);
			return extraCard.Image;
		}

		protected override string GetAmount()
		{
			var extraCard = Configurations._configs.extraCards.GetExtraByType(extraCardType);
			return amount.ToString() + " x " + Loca.LocaDB.Get(extraCard.CardLoca, Settings.CurrentSettings.currentLanguage);
		}

		protected override void OnComplete()
		{
			// Passes the serialized type directly and does not use the config entry.
			Game.currentGame.AddExtra(extraCardType, amount);
		}

	}
}
