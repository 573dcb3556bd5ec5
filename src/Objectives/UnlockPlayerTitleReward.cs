/*
 * Reward that unlocks a player title by ID. The title's loca ID comes from the player profile, and
 * completion runs the base behaviour before adding the title to the profile's newly unlocked list.
 */
using UnityEngine;
using TMPro;
using MyBox;
using SelviNia.Loca;
using SelviNia.Gameplay;
using SelviNia.Configs;
using SelviNia.PlayerProfile;
using SelviNia.Settings;

namespace SelviNia.Objectives
{
	public class UnlockPlayerTitleReward : ObjectiveReward
	{
		/// <summary>
		/// Hidden in the Inspector, so it is set through the TitleID property.
		/// </summary>
		[SerializeField, HideInInspector] string titleID = string.Empty;

		public string TitleID { get => titleID; set => titleID = value; }

		public override void Initialize(BaseObjective baseObjective)
		{
			// Adds nothing beyond the base initialization.
			base.Initialize(baseObjective);
		}

		protected override string GetRewardDisplay()
		{
			// Built from GetTextLocaID, so the display follows the profile's loca ID for this
			// title.
			return LocaDB.Get(GetTextLocaID(), CurrentSettings.currentLanguage);
		}

		protected override void OnComplete()
		{
			base.OnComplete();
			MetaProgression.GetPlayerProfileData().AddNewlyUnlockedTitle(TitleID);
		}
		
		protected override string GetTextLocaID()
		{
			return MetaProgression.GetPlayerProfileData().GetTitleLocaID(TitleID);
		}
	}
}
