/*
 * Deck-specific bar that draws its fill through an Image's fillAmount. It keeps the band set by
 * SetPoints for its progress math and score callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace SelviNia.UI
{
	public class DeckProgressBar : ProgressBar
	{
		[SerializeField] private Image deckProgressFillImage;

		private int currentDeckPoints;
		private int targetDeckPoints;
		private int prevTargetDeckPoints;

 		public void SetPoints(int currentDeckPoints, int targetDeckPoints, int previousTargetDeckPoints)
		{
			this.currentDeckPoints = currentDeckPoints;
			this.targetDeckPoints = targetDeckPoints;
			this.prevTargetDeckPoints = previousTargetDeckPoints;
		}

		public override void SetFillValue(float progress)
		{
			// Out-of-range values are clamped to 0..1 before being shown.
			progress = Mathf.Clamp(progress, 0, 1);
			deckProgressFillImage.fillAmount = progress;
        }

		public override float GetFillValue()
		{
			return deckProgressFillImage.fillAmount;
		}
		
		protected override void OnScoreChanged(int points, Action<int, int, int> callback)
		{
			// Passes the inherited counting value and the stored target, so the subscriber sees a
			// target that changed mid-count.
			callback?.Invoke(points, countingPoints, targetDeckPoints); // if target has changed we need to notify subscriber again :/	
		}

		public override float GetTargetProgressFromPoints(int points)
		{
			int newPoints = points - prevTargetDeckPoints;
			int pointsToTarget = targetDeckPoints - prevTargetDeckPoints;
			// Min caps the result at a full bar: previous 100, target 250 and points 300 give
			// min(200,150)/150 = 1.
			return (float)Mathf.Min(newPoints, pointsToTarget) / (float)pointsToTarget;
		}
	}
}
