/*
 * Negative reward that takes points off the current game's score on completion and triggers a
 * GameEvent on the same object. The display is the amount followed by the localized text for the
 * ui_score ID.
 */
using UnityEngine;
using TMPro;

using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;
using SelviNia.GameEvents;

namespace SelviNia.Objectives
{
	public class ScorePenalty : ObjectiveReward
	{
		[SerializeField] int amount = 100;
		string scoreLocaID = "ui_score";

		void Start()
		{
			// False marks this as a penalty so it is not treated as a benefit.
			IsPositive = false;
		}

		protected override string GetRewardDisplay()
		{
			var reward = LocaDB.Get(scoreLocaID, CurrentSettings.currentLanguage);
			return amount.ToString() + " " + reward;
		}

		protected override string GetAmount()
		{
			return amount.ToString();
		}

		protected override void OnComplete()
		{
			// A penalty: the amount is taken off the score.
			Game.currentGame.AddPoints(-amount);
			// Expects a GameEvent component on the same GameObject; the GetComponent lookup is not
			// checked for null.
			this.GetComponent<GameEvent>().GameEventState = GameEventState.Activate;
		}
	}
}
