/*
 * Reward that unlocks a player banner by ID and category. The banner config comes from the player
 * profile and supplies the localized name, image and tooltip. On completion it runs the base
 * completion and then records the banner as newly unlocked in the profile. The isHidden flag is
 * what GetIsHidden reports, and it can be changed at runtime with SetIsHidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SelviNia.Gameplay;
using SelviNia.Configs;
using SelviNia.Loca;
using MyBox;
using SelviNia.Settings;
using SelviNia.PlayerProfile;

using PlayerBannerCategoryType = SelviNia.Configs.PlayerConfig.PlayerBannerCategoryType;
using PlayerBannerConfig = SelviNia.Configs.PlayerConfig.PlayerBannerConfig;

namespace SelviNia.Objectives
{
	public class UnlockPlayerBannerReward : ObjectiveReward
	{
		/// <summary>
		/// Used with categoryType as the key into the profile's banner configs.
		/// </summary>
		[SerializeField] string bannerID = string.Empty;
		[SerializeField] PlayerBannerCategoryType categoryType;

		/// <summary>
		/// Protected, so subclasses can read or change the flag directly.
		/// </summary>
		[SerializeField] protected bool isHidden = false;

		public string BannerID { get => bannerID; set => bannerID = value; }
		public PlayerBannerCategoryType CategoryType { get => categoryType; set => categoryType = value; }

		protected override void OnComplete()
		{
			base.OnComplete();
			// Runs after the base completion so the base behaviour happens first.
			MetaProgression.GetPlayerProfileData().SetNewlyUnlockedBannerID(BannerID);
		}

		/// <summary>
		/// Unlike GetSprite, this does not check for an empty ID or a missing config.
		/// </summary>
		protected override string GetTooltipLocaID()
		{
			return MetaProgression.GetPlayerProfileData().GetPlayerBannerConfig(BannerID, CategoryType).LocaID;
		}

		protected override string GetRewardDisplay()
		{
			var bannerConfig = MetaProgression.GetPlayerProfileData().GetPlayerBannerConfig(BannerID, CategoryType);

			// A missing config gives empty text rather than a failed lookup.
			if(bannerConfig == null)
				return string.Empty;

			return LocaDB.Get(bannerConfig.LocaID, CurrentSettings.currentLanguage);
		}

		protected override Sprite GetSprite()
		{
			// An empty ID returns no sprite without searching the configs.
			if(string.IsNullOrEmpty(BannerID))
				return null;

			var bannerConfig = MetaProgression.GetPlayerProfileData().GetPlayerBannerConfig(BannerID, CategoryType);

			if(bannerConfig == null)
				return null;

			return bannerConfig.Image;
		}

		protected override bool GetIsHidden()
		{
			return isHidden;
		}

		public void SetIsHidden(bool state)
		{
			// Only changes what GetIsHidden reports; nothing else is refreshed here.
			this.isHidden = state;
		}

	}

}
