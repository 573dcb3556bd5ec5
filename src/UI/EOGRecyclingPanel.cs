using System.Collections;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// End-of-game recycling summary: the total and its parts (cards, keep upgrades, deck draws)
    /// count up while the game recycles, and the finishing animations play once the points have
    /// stopped changing for countingFinishedDelay seconds.
    /// </summary>
    public class EOGRecyclingPanel : Panel
    {
        [SerializeField] private EOGRecyclingCategory allPointsCategory;
        [SerializeField] private EOGRecyclingCategory cardPointsCategory;
        [SerializeField] private EOGRecyclingCategory keepPointsCategory;
        [SerializeField] private EOGRecyclingCategory drawPointsCategory;
        [SerializeField] private float countingFinishedDelay = 1f;

        private Coroutine countingFinishedRoutine;

        public void InitRecyclePointsAnimation()
        {
            ActivateContent(true);
            SetRecyclePoints(0, 0, 0, 0);
        }

        public void SetRecyclePoints(int allPoints, int cardPoints, int keepPoints, int drawPoints)
        {
            allPointsCategory.SetPoints(allPoints);
            cardPointsCategory.SetPoints(cardPoints);
            keepPointsCategory.SetPoints(keepPoints);
            drawPointsCategory.SetPoints(drawPoints);

            // Each change restarts the wait, so the finishing animations play after the last one.
            if (countingFinishedRoutine != null)
                StopCoroutine(countingFinishedRoutine);
            countingFinishedRoutine = gameObject.activeInHierarchy ? StartCoroutine(PlayCountingFinishedAfterDelay()) : null;
        }

        private IEnumerator PlayCountingFinishedAfterDelay()
        {
            yield return new WaitForSeconds(countingFinishedDelay);
            countingFinishedRoutine = null;
            allPointsCategory.PlayCountingFinishedAnimations();
            cardPointsCategory.PlayCountingFinishedAnimations();
            keepPointsCategory.PlayCountingFinishedAnimations();
            drawPointsCategory.PlayCountingFinishedAnimations();
        }
    }
}
