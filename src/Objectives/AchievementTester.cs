/*
 * Debug component that runs Steam achievement and stats calls from the Inspector. Choosing an
 * Operation value makes OnValidate run that call once and set the field back to None, so the
 * dropdown acts like a one-shot button. Each call first checks that the build is a Steam project
 * and that SteamManager has initialized, and returns silently if not. Results are written to the
 * Unity console. The static AddMessage lets other code put text into this component's field once
 * Start has registered the instance.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SelviNia.Gameplay;
using SelviNia.Configs;
using SelviNia.Utilities;
using Steamworks;
using Selvinia.Steamworks;


namespace SelviNia.Objectives
{
	public class AchievementTester : MonoBehaviour
	{
		[SerializeField] Operation operation;
		[SerializeField] string achievementID = string.Empty;
		[SerializeField] TextMeshProUGUI textfield;
		/// <summary>
		/// Set in Start, so AddMessage has no effect before then. With several testers in a scene,
		/// the last one started receives the messages.
		/// </summary>
		private static AchievementTester instance;

		public enum Operation
		{
			None,
			GetAchievement,
			SetAchievement,
			ClearAchievement,
			StoreStats,
			ResetAllStats
		}

		/// <summary>
		/// Replaces the field's text rather than appending to it.
		/// </summary>
		public static void AddMessage(string text)
		{
			if(instance != null)
			{
				instance.textfield.text = text;
			}
		}

		void Start()
		{
			instance = this;
		}

		/// <summary>
		/// Unity calls this when an Inspector value changes, which is what triggers the chosen
		/// operation.
		/// </summary>
		void OnValidate()
		{
			if(operation == Operation.GetAchievement)
				GetAchievement();
			else if(operation == Operation.SetAchievement)
				SetAchievement();
			else if(operation == Operation.ClearAchievement)
				ClearAchievement();
			else if(operation == Operation.StoreStats)
				StoreStats();
			else if(operation == Operation.ResetAllStats)
				ResetAllStats();

			// Resetting to None stops the same operation from running again on the next
			// validation.
			if(operation != Operation.None)
				operation = Operation.None;
		}

		void GetAchievement()
		{
			if(SteamManager.IsSteamProject == false)
				return;

			if(SteamManager.Initialized == false)
				return;

			// A false return means the ID could not be read, for example because it is unknown, so
			// nothing is logged.
			if(SteamUserStats.GetAchievement(achievementID, out bool status) == false)
				return;

			Debug.LogFormat("Steam Achievement Found | {0},{1}", achievementID, status);
		}

		void SetAchievement()
		{
			if(SteamManager.IsSteamProject == false)
				return;

			if(SteamManager.Initialized == false)
				return;

			// The unlock only runs when the read succeeds and the achievement is still locked. A
			// failed read also falls through to the "already completed" log.
			if(SteamUserStats.GetAchievement(achievementID, out bool status) == true && status == false)
			{
				Debug.LogFormat("Set Steam Achievement | {0}", achievementID);
				if(SteamUserStats.SetAchievement(achievementID) == true)
				{
					Debug.Log("Set Achievement: " + achievementID);
				}

				// StoreStats sends the change to Steam; SetAchievement alone only changes local
				// state.
				if(SteamUserStats.StoreStats() == true)
				{
					Debug.Log("Store Steam Stats");
				}
			}
			else
			{
				Debug.LogFormat("Steam Achievement Already Completed | {0}", achievementID);
			}
		}

		void ClearAchievement()
		{
			if(SteamManager.IsSteamProject == false)
				return;

			if(SteamManager.Initialized == false)
				return;

			// This read is used only as an existence check. The status it returns is ignored, so
			// an achievement is cleared whether or not it is unlocked.
			if(SteamUserStats.GetAchievement(achievementID, out bool status) == false)
				return;

			if(SteamUserStats.ClearAchievement(achievementID) == true)
			{
				Debug.LogFormat("Clear Steam Achievement | {0}", achievementID);
			}

			if(SteamUserStats.StoreStats() == true)
			{
				Debug.Log("Store Steam Stats");
			}
		}

		void StoreStats()
		{
			if(SteamManager.IsSteamProject == false)
				return;

			if(SteamManager.Initialized == false)
				return;

			if(SteamUserStats.StoreStats() == true)
			{
				Debug.Log("Store Steam Stats");
			}
		}

		void ResetAllStats()
		{
			if(SteamManager.IsSteamProject == false)
				return;

			if(SteamManager.Initialized == false)
				return;

			// The true argument makes Steamworks reset achievements as well as stats.
			if(SteamUserStats.ResetAllStats(true) == true)
			{
				Debug.Log("Reset All Steam Stats & Achievements");
			}

			if(SteamUserStats.StoreStats() == true)
			{
				Debug.Log("Store Steam Stats");
			}
		}
	}
}
