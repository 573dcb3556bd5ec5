/*
 * Counts a number up from zero on a pooled screen label and can hold the count open while range
 * points are still arriving. After the count it runs a one-shot callback, waits, and sends the
 * label back to the pool. StartCounting resets the state and starts the single Count coroutine,
 * stopping any count already running. While that coroutine runs, AddAnimationRangePoints raises
 * the target and FinishCountingAnimationPoints lifts the hold. Hide stops the coroutine and clears
 * all state, so a reused label starts fresh.
 */
using System;
using System.Collections;
using SelviNia.Map;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Counts up the points a placement earned on the built cell. With range points the count
    /// waits for the range wave (AddAnimationRangePoints, FinishCountingAnimationPoints); without
    /// it finishes by itself. onCounted runs once the count is done, then the label frees itself.
    /// </summary>
    public class PointsLabelAnimated : PooledUiElement
    {
        [SerializeField] private TextMeshProUGUI pointsText;
        [SerializeField] private float countDuration = 0.5f;
        [SerializeField] private float showDuration = 1f;

        private int shownPoints;
        private int targetPoints;
        private bool waitForRange;
        private Action onCounted;
        /// <summary>
        /// Each label runs at most one count; StartCounting stops the previous one before starting
        /// another.
        /// </summary>
        private Coroutine countRoutine;

        public PointsLabelBuildingType BuildingType { get; set; }

        public override HexCell GetHexCell()
        {
            return _hexCell;
        }

        public override void SetHexCell(HexCell hexCell)
        {
            _hexCell = hexCell;
        }

        public void SetTotalSpecialPoints(int points, Action onCounted)
        {
            StartCounting(points, false, onCounted);
        }

        /// <summary>
        /// The range points are left out of the first count; they come with the range wave.
        /// </summary>
        public void SetTotalPoints(int totalPoints, int range, int biomePoints, int basePoints, int qualityPoints, Action onCounted)
        {
            // biomePoints, basePoints and qualityPoints are not used here; only totalPoints and
            // whether range is above zero matter.
            StartCounting(totalPoints, range > 0, onCounted);
        }

        public void AddAnimationRangePoints(int rangePoints)
        {
            // Count recomputes the shown value from zero every frame, so a raised target moves the
            // number without restarting it. For example, with target 10 at progress 0.5 the label
            // shows 5; after adding 6 it shows 8 on the next frame.
            targetPoints += rangePoints;
        }

        public void FinishCountingAnimationPoints()
        {
            waitForRange = false;
        }

        private void StartCounting(int points, bool waitForRange, Action onCounted)
        {
            shownPoints = 0;
            targetPoints = points;
            this.waitForRange = waitForRange;
            this.onCounted = onCounted;
            // The object is activated before StartCoroutine because a coroutine cannot be started
            // on an inactive object.
            gameObject.SetActive(true);
            if (countRoutine != null)
            {
                StopCoroutine(countRoutine);
            }
            countRoutine = StartCoroutine(Count());
        }

        private IEnumerator Count()
        {
            float time = 0f;
            while (time < countDuration || waitForRange || shownPoints != targetPoints)
            {
                time += Time.deltaTime;
                // A countDuration of zero or less sets progress to 1 at once, so the first frame
                // shows the full target.
                float progress = countDuration > 0f ? Mathf.Clamp01(time / countDuration) : 1f;
                shownPoints = Mathf.RoundToInt(Mathf.Lerp(0f, targetPoints, progress));
                ShowText(shownPoints);
                // The count ends only when the time is up and no range points are awaited. While
                // it waits, progress stays at 1 and each frame shows the current target, including
                // any points just added.
                if (progress >= 1f && !waitForRange)
                {
                    shownPoints = targetPoints;
                    ShowText(shownPoints);
                    break;
                }
                yield return null;
            }
            countRoutine = null;

            // The callback is taken and the field cleared before invoking, so it runs at most once
            // per count even if it calls back into this label.
            Action callback = onCounted;
            onCounted = null;
            callback?.Invoke();

            // The final number stays visible for showDuration before the label returns to the
            // pool.
            yield return new WaitForSeconds(showDuration);
            HidePooledObject();
        }

        private void ShowText(int points)
        {
            if (pointsText != null)
            {
                pointsText.text = points > 0 ? "+" + points : points.ToString();
            }
        }

        protected override void Hide()
        {
            if (countRoutine != null)
            {
                StopCoroutine(countRoutine);
                countRoutine = null;
            }
            shownPoints = targetPoints = 0;
            waitForRange = false;
            onCounted = null;
            ShowText(0);
        }
    }
}
