/*
 * Turns a raw point total into progress within the current deck level band, and mirrors a separate
 * preview value onto its own slider. The target fill for a point total comes from
 * GameHelper.CalculateHighestDeckProgress.
 */
using System;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
	public class DeckPointsProgressBar : ProgressBar
	{
		[SerializeField] private Slider previewSlider;

		public void SetPreviewValue(float progress) => SetPreviewFillValue(progress);

		public void SetPreviewFillValue(float progress)
		{
			previewSlider.value = progress;
		}

		protected override void OnScoreChanged(int points, Action<int, int, int> callback)
		{
			int currentDeckLevel = GameHelper.GetLevelFromPoints_WrongCalc(points);
			int targetDeckPoints = GameHelper.GetDeckThreshholdForLevel(currentDeckLevel);
			int prevDeckPointsThreshold = GameHelper.GetDeckThreshholdForLevel(currentDeckLevel - 1);
			// Both values are relative to the band, e.g. thresholds 100 and 250 with 160 points
			// report 60 of 150.
			int deckProgress = points - prevDeckPointsThreshold;
			int deckPointsForNextLevel = targetDeckPoints - prevDeckPointsThreshold;
			
			callback?.Invoke(points, deckProgress, deckPointsForNextLevel);
		}
		
		public override float GetTargetProgressFromPoints(int points) => GameHelper.CalculateHighestDeckProgress(points);
	}
}
