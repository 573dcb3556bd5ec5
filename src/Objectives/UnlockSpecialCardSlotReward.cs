/*
 * Reward for unlocking an extra card slot. The icon, title ID and tooltip ID come from the
 * extra-card config, so they are the same for every instance regardless of its ID.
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
	public class UnlockSpecialCardSlotReward : ObjectiveReward
	{
		[SerializeField] string id = string.Empty;

		/// <summary>
		/// Public setter so code can assign the ID after creation.
		/// </summary>
		public string ID { get => id; set => id = value; }

		protected override Sprite GetSprite()
		{
			return Configurations._configs.extraCards.UnlockCardSlotIcon;
		}

		protected override string GetTextLocaID()
		{
			return Configurations._configs.extraCards.UnlockSlotTitleLocaID;
		}

		protected override string GetTooltipLocaID()
		{
			return Configurations._configs.extraCards.UnlockSlotTooltipLocaID;
		}

		protected override string GetRewardDisplay()
		{
			// The localized title is passed through ReplaceDynamicTags, so any dynamic tags in the
			// text are replaced before it is shown.
			var result = LocaTags.ReplaceDynamicTags(LocaDB.Get(GetTextLocaID(), CurrentSettings.currentLanguage));
			return result;
		}
	}
}
