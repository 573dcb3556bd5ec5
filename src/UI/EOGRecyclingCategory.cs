/*
 * Shows a counted points value as "+N" text. It restarts one set of DOTween animations on each
 * change and another when counting finishes.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
	public class EOGRecyclingCategory : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI pointsText;
		[SerializeField] private DOTweenAnimation[] countChangedAnimations;
		[SerializeField] private DOTweenAnimation[] countingFinishedAnimations;

		private int points;

		public void SetPoints(int points)
		{
			// Repeated values are ignored. Because points starts at 0, an initial SetPoints(0)
			// leaves the text as authored.
			if(points !=  this.points)
			{
				this.points = points;
				
				pointsText.text = string.Format("+{0}", this.points);

				for(int i = 0; i < countChangedAnimations.Length; i++)
				{
					countChangedAnimations[i].DORestart();
				}
			}
		}

		public void PlayCountingFinishedAnimations()
		{
			for(int i = 0; i < countingFinishedAnimations.Length; i++)
			{
				countingFinishedAnimations[i].DORestart();
			}
		}
	}
}
