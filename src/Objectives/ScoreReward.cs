/*
 * Reward that adds a fixed number of points to the current game when its objective completes. With
 * the default of 100, it adds 100 points and displays "100" followed by the localized ui_score
 * text.
 */
using UnityEngine;
using TMPro;

using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;

namespace SelviNia.Objectives
{
	public class ScoreReward : ObjectiveReward
	{
		[SerializeField] int amount = 100;
		string scoreLocaID = "ui_score";

		/// <summary>
		/// Positive is set in Start, so it is not set before Start has run.
		/// </summary>
		void Start()
		{
			IsPositive = true;
		}

		protected override string GetRewardDisplay()
		{
			var reward = LocaDB.Get(scoreLocaID, CurrentSettings.currentLanguage);
			return amount.ToString() + " " + reward;
		}

		protected override void OnComplete()
		{
			Game.currentGame.AddPoints(amount);
		}

		protected override string GetAmount()
		{
			return amount.ToString();
		}
	}
}
