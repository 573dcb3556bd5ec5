/*
 * Animates a slider from one point count to another, one point at a time, and reports progress
 * through callbacks. UpdateProgressBar stores the current and target points and the callbacks in
 * fields, then starts UpdateProgressBarTask unless one is already running. A running task reads
 * those same fields on every pass, so a later call retargets it instead of starting a second
 * animation. For each point the task gets a fill fraction from GetTargetProgressFromPoints and
 * steps the slider toward it with a short delay between steps. It then fires the score callback
 * and, at certain fill values, the filled or emptied callback. Derived classes can override the
 * fill accessors and the point-to-fraction mapping.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using SelviNia.Utilities;
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    public class ProgressBar : MonoBehaviour
    {
        public float Progress { get { return progressBarValue; } }

        /// <summary>
        /// When true, counting upward from a bar at exactly 1 first resets it to 0, so the bar
        /// wraps instead of staying full.
        /// </summary>
        [SerializeField]
        bool set1To0;

        /// <summary>
        /// Fraction added or removed per animation step; with 0.02, going from 0 to 1 takes about
        /// 50 steps.
        /// </summary>
        [SerializeField]
        private float progressBarFillStep = 0.02f;
        [SerializeField]
        private float progressBarFillStepDelay = 0.001f;

        [SerializeField]
        protected Slider progressSlider = null;
        /// <summary>
        /// countingPoints is the point value currently shown and targetPoints is the value the task
        /// walks toward; each UpdateProgressBar call overwrites both, even mid-animation.
        /// </summary>
        protected int countingPoints = 0;
        protected int targetPoints = 0;
        public bool isProgressBarUpdating { get; private set; }

        private Action<int> onProgressbarFilledCompletely;
        private Action<int> onProgressbarEmptied;
        private Action<int> onProgressBarUpdateFinished;
        private Action<int, int, int> onScoreChanged;

        private float progressBarValue = 0f;

        public void SetValue(float progress)
        {
            progress = Mathf.Clamp(progress, 0f, 1f);
            progressBarValue = progress;
            SetFillValue(progress);
        }

        public virtual void SetFillValue(float progress)
        {
            progress = Mathf.Clamp(progress, 0f, 1f);
            progressBarValue = progress;
            progressSlider.value = progress;
        }

        public virtual float GetFillValue()
        {
            return progressSlider.value;
        }

        public void SetProgress(int points)
        {
            SetFillValue(GetTargetProgressFromPoints(points));
        }

        /// <summary>
        /// The progress argument is only used as the fill value if starting the task throws.
        /// </summary>
        public virtual void UpdateProgressBar(float progress, int countingPoints, int targetPoints,
            Action<int> onProgressbarFilledCompletely = null, Action<int> onProgressbarEmptied = null,
            Action<int> onProgressBarUpdateFinished = null, Action<int, int, int> onScoreChanged = null)
        {
            this.countingPoints = countingPoints;
            this.targetPoints = targetPoints;
            // Each field is cleared before the new callback is added, so callbacks from an earlier
            // call are dropped; a null argument leaves the field null.
            this.onProgressbarFilledCompletely = null;
            this.onProgressbarFilledCompletely += onProgressbarFilledCompletely;
            this.onProgressbarEmptied = null;
            this.onProgressbarEmptied += onProgressbarEmptied;
            this.onProgressBarUpdateFinished = null;
            this.onProgressBarUpdateFinished += onProgressBarUpdateFinished;
            this.onScoreChanged = null;
            this.onScoreChanged += onScoreChanged;
            // If a task is already animating, it picks up the fields set above on its next loop
            // check.
            if (isProgressBarUpdating == false)
            {
                try
                {
                    // The task is not awaited; it is passed to TaskHelper.LogExceptions and the
                    // result is discarded.
                    _ = TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(UpdateProgressBarTask()));
                }
                catch (Exception)
                {
                    // If starting the animation throws synchronously, the bar jumps straight to
                    // the given progress and Game.currentGame.CheckDeckSelectionsChange is called.
                    SetFillValue(progress);
                    Game.currentGame.CheckDeckSelectionsChange();
                }
            }
        }

        private async Task UpdateProgressBarTask()
        {
            isProgressBarUpdating = true;
            float tempProgress = GetFillValue();
            // One point is handled per pass; the condition is checked again after every pass
            // because targetPoints can change during the awaits.
            while (countingPoints != targetPoints)
            {
                if (countingPoints < targetPoints)
                {
                    if (set1To0 && progressBarValue == 1)
                    {
                        tempProgress = progressBarValue = 0f;
                        SetFillValue(tempProgress);
                    }

                    float targetProgress;
                    countingPoints += 1;
                    targetProgress = GetTargetProgressFromPoints(countingPoints);
                    // Stepping stops within one step of the target so that the final assignment
                    // lands exactly on it; e.g. from 0.1 toward 0.15 with step 0.02 it shows 0.1
                    // and 0.12, then jumps to 0.15.
                    while (tempProgress < targetProgress - progressBarFillStep)
                    {
                        progressBarValue = tempProgress;
                        SetFillValue(progressBarValue);
                        tempProgress += progressBarFillStep;
                        await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(progressBarFillStepDelay));
                    }

                    progressBarValue = targetProgress;

                    // The fill is read before the final set, so it tells whether the bar was full
                    // just before this point; the emptied check uses it to catch a drop from full.
                    float fillValue = GetFillValue();
                    SetFillValue(progressBarValue);
                    OnScoreChanged(countingPoints, onScoreChanged);
                    if (progressBarValue >= 1f)
                    {
                        onProgressbarFilledCompletely?.Invoke(countingPoints);
                    }
                    else if (progressBarValue == 0f || (progressBarValue < 1f && fillValue >= 1f))
                    {
                        onProgressbarEmptied?.Invoke(countingPoints);
                    }
                }
                else if (countingPoints > targetPoints)
                {
                    // When counting down from an empty bar with a non-negative target, the bar
                    // first jumps to full so it can drain toward the lower point's fraction.
                    if (progressBarValue == 0f && targetPoints >= 0)
                    {
                        tempProgress = progressBarValue = 1f;
                        SetFillValue(tempProgress);
                    }

                    float targetProgress;
                    countingPoints -= 1;
                    targetProgress = GetTargetProgressFromPoints(countingPoints);
                    while (tempProgress > targetProgress + progressBarFillStep)
                    {
                        progressBarValue = tempProgress;
                        SetFillValue(progressBarValue);
                        tempProgress -= progressBarFillStep;
                        await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(progressBarFillStepDelay));
                    }

                    progressBarValue = targetProgress;
                    float fillValue = GetFillValue();
                    SetFillValue(progressBarValue);
                    OnScoreChanged(countingPoints, onScoreChanged);
                    // In this downward branch, a fraction of 0 or a drop from full fires
                    // onProgressbarFilledCompletely, and a fraction of 1 or more fires
                    // onProgressbarEmptied.
                    if (progressBarValue == 0f || (progressBarValue < 1f && fillValue >= 1f))
                    {
                        onProgressbarFilledCompletely?.Invoke(countingPoints);
                    }
                    else if (progressBarValue >= 1f)
                    {
                        onProgressbarEmptied?.Invoke(countingPoints);
                    }
                }
            }

            // The flag is cleared before the finished callback runs, and that callback gets the
            // final point count; the callback field is cleared after it returns.
            isProgressBarUpdating = false;
            onProgressBarUpdateFinished?.Invoke(countingPoints);
            onProgressBarUpdateFinished = null;
        }

        /// <summary>
        /// Inside the task, points equals countingPoints, so the first two callback arguments are
        /// the same there.
        /// </summary>
        protected virtual void OnScoreChanged(int points, Action<int, int, int> callback)
        {
            callback?.Invoke(points, countingPoints, targetPoints);
        }

        /// <summary>
        /// The base mapping returns 0 for every point count; a derived class has to override it for
        /// the bar to move.
        /// </summary>
        public virtual float GetTargetProgressFromPoints(int points)
        {
            return 0f;
        }
    }
}
