/*
 * Reward that adds player experience to one theme in the meta-progression profile when the
 * objective completes. It is displayed as the number followed by the profile's localized
 * experience label.
 */
using UnityEngine;
using MyBox;
using SelviNia.Loca;
using SelviNia.PlayerProfile;
using SelviNia.Gameplay;
using SelviNia.Settings;

namespace SelviNia.Objectives
{
	public class PlayerExperienceReward : ObjectiveReward
	{
		[SerializeField] int experience = 1;
		[SerializeField] ThemeType theme;

		public override void Initialize(BaseObjective baseObjective)
		{
			// Adds nothing beyond the base initialization.
			base.Initialize(baseObjective);
		}

		protected override string GetRewardDisplay()
		{
			return experience.ToString() + " " + LocaDB.Get(MetaProgression.GetPlayerProfileData().GetExperienceLocaID(), CurrentSettings.currentLanguage);
		}

		protected override void OnComplete()
		{
			MetaProgression.GetPlayerProfileData().AddThemeExperience(experience, theme);
		}

		protected override string GetAmount()
		{
			// Returns only the number, without the label that GetRewardDisplay appends.
			return experience.ToString();
		}

	}
}
