/*
 * Keep-specific button panel. It shows the keep upgrade count against the highest keep level of
 * the current map. It drives a KeepProgressBar whose reaching full makes the button active, and
 * turns a button selection into a new deck choice in the game.
 */
using UnityEngine;
using SelviNia.Gameplay;
using DG.Tweening;
using System;

namespace SelviNia.UI
{
    public class KeepButtonPanel: ButtonPanel
    {
        [SerializeField] KeepProgressBar progressBar;
        [SerializeField] RectTransform counterContainer;
        [SerializeField] RectTransform focusContainer;
        [SerializeField] UnityEngine.Events.UnityEvent onButtonBecomeNonInteractible;

        public RectTransform keepLevelTransform {  get { return counterText.GetComponent<RectTransform>(); } }

        public override void InitializeValues(int count, int progress, int preview, int current, int target)
        {
            SetCount(count);
            SetProgressBarValue(progress);
            SetProgressBarPreviewValue(preview);
            SetCurrentAndTargetPointsText(current, target);
        }

        public override void SelectButton()
        {
            base.SelectButton();
            // The new deck choice is triggered after the base selection handling.
            Game.currentGame.TriggerNewDeckChoice();
        }

        public void SetKeepButtonActive(bool interactible)
        {
            base.SetActive(interactible);
            if (!interactible)
            {
                // Only the change to non-interactable is announced through the inspector event.
                onButtonBecomeNonInteractible?.Invoke();
            }
        }

        public bool HasUpgrade()
        {
            // An upgrade counts as available while the button's own GameObject is active,
            // regardless of its parents.
            return button.gameObject.activeSelf;
        }

        public void SelectFocus()
        {
            Game.currentGame.FocusKeep();
        }

        public override void SetCount(int count)
        {
            // In Challenge mode the counter is blanked on every call.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                counterText.text = "";
            }
            else if (this.count != count)
            {
                base.SetCount(count);
                 counterText.text = this.count.ToString() + "|" + Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().keepLevel.ToString();
            }

            // The focus button follows whether the local player has a keep, even when the count is
            // unchanged.
            focusContainer.gameObject.SetActive(Game.currentGame.localPlayer.HasKeep());
        }

        public void SetFocusButton(bool enabled)
        {
            focusContainer.gameObject.SetActive(enabled);
        }

        public void SetProgressBarValue(float value)
        {
            // Read before the new value is applied, so a drop from full can be detected.
            float lastValue = progressBar.GetFillValue();
            progressBar.SetValue(value);
            // The button is active exactly while the bar is full.
            SetActive(value >= 1);
            // A full bar (1 or more) fires the filled event. Emptied fires at exactly 0 or when a
            // full bar drops below 1, so 1 to 0.4 fires emptied and 0.4 to 0.6 fires neither.
            if (value >= 1)
            {
                onProgressbarFilledCompletelyEvent?.Invoke();
            }
            else if (value == 0 || (value < 1 && lastValue >= 1))
            {
                onProgressbarEmptiedEvent?.Invoke();
            }
        }

        public void SetProgresBar(int points)
        {
            // The progress bar converts the point total into a fill fraction before it is applied.
            float targetProgress = progressBar.GetTargetProgressFromPoints(points);
            SetProgressBarValue(targetProgress);
        }

        public override void SetProgressBarPreviewValue(float value)
        {
            progressBar.SetPreviewValue(value);
        }

        public void UpdateProgressBar(float progress, int countingPoints, int targetPoints, Action<int> onProgressbarFilledCompletely = null, Action<int> onProgressbarEmptied = null, Action<int> onProgressBarUpdateFinished = null, Action<int, int, int> onScoreChanged = null)
        {
            progressBar.UpdateProgressBar(progress, countingPoints, targetPoints, onProgressbarFilledCompletely, onProgressbarEmptied, onProgressBarUpdateFinished, onScoreChanged);
        }
    }
}
