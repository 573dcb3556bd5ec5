/*
 * Reward that unlocks an extra card type. The card config entry supplies the image and the name
 * ID, and the extra-card config supplies a shared unlock tooltip. Unlike SpecialCardReward, it has
 * no amount and does not override OnComplete.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SelviNia;
using SelviNia.Loca;
using SelviNia.Gameplay;
using SelviNia.Configs;
using SelviNia.Utilities;
using SelviNia.Settings;
using MyBox;

namespace SelviNia.Objectives
{
	public class UnlockSpecialCardReward : ObjectiveReward
	{
		[SerializeField] ExtraCardType extraCardType;

		public ExtraCardType ExtraCardType { get => extraCardType; set => extraCardType = value; }

		protected override Sprite GetSprite()
		{
			// Looks up the config entry on each call and does not check for a missing entry.
			return Configurations._configs.extraCards.GetExtraByType(extraCardType).Image;
		}

		protected override string GetRewardDisplay()
		{
			// Built from GetTextLocaID, so the display is the card's localized name.
			return LocaDB.Get(GetTextLocaID(), CurrentSettings.currentLanguage);
		}

		protected override string GetTextLocaID()
		{
			return Configurations._configs.extraCards.GetExtraByType(extraCardType).CardLoca;
		}

		protected override string GetTooltipLocaID()
		{
			return Configurations._configs.extraCards.UnlockCardTooltipLocaID;
		}
	}
}
