/*
 * Reward that unlocks a Steam achievement when its objective completes, or when
 * TryUnlockAchievement is called directly. The unlock runs only in a Steam project with
 * SteamManager initialized, and only if the achievement ID can be read and is still locked. It
 * then stores stats so the change reaches Steam.
 */
using UnityEngine;
using TMPro;
using MyBox;
using SelviNia.Loca;
using SelviNia.Gameplay;
using SelviNia.Configs;
using SelviNia.PlayerProfile;
using SelviNia.Utilities;
using Selvinia.Steamworks;
using Steamworks;

namespace SelviNia.Objectives
{
	public class UnlockAchievementReward : ObjectiveReward
	{
		[SerializeField] string achievementID = string.Empty;

		protected override void OnComplete()
		{
			Debug.LogFormat("Trying to Unlock Achievement | {0}", achievementID);

			UnlockSteamAchievement();
		}

		/// <summary>
		/// Lets other code unlock the achievement without completing the objective, and skips the
		/// log line.
		/// </summary>
		public void TryUnlockAchievement()
		{
			UnlockSteamAchievement();
		}

		void UnlockSteamAchievement()
		{
			if(SteamManager.IsSteamProject == false)
				return;

			if(SteamManager.Initialized == false)
				return;

			if(SteamUserStats.GetAchievement(achievementID, out bool status) == false)
				return;

			// An achievement that is already unlocked is left alone, so calling this again sends
			// nothing to Steam.
			if(status == true)
				return;

			Debug.LogFormat("Unlocking Steam Achievement | {0}", achievementID);

			if(SteamUserStats.SetAchievement(achievementID) == true)
			{
				Debug.Log("Set Achievement: " + achievementID);
			}

			if(SteamUserStats.StoreStats() == true)
			{
				Debug.Log("Store Steam Stats");
			}
		}
	}
}
