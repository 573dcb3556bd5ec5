using System;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Deck selection button: its bar fills toward the next deck draw, the counter shows the draws
    /// left, and a click opens or closes the deck selection.
    /// </summary>
    public class DeckButtonPanel : ButtonPanel
    {
        [SerializeField] private DeckPointsProgressBar progressBar;

        public bool IsProgressBarUpdating => progressBar.isProgressBarUpdating;

        public override void InitializeValues(int count, int progress, int preview, int current, int target)
        {
            SetCount(count);
            SetProgressBarValue(progress);
            SetProgressBarPreviewValue(preview);
            SetCurrentAndTargetPointsText(current, target);
        }

        /// <summary>
        /// Ignored while the button is hidden or the panel is locked (SetInteractable(false) locks
        /// it while the selection closes), so the hotkey cannot open the selection meanwhile.
        /// </summary>
        public override void SelectButton()
        {
            if (!IsPanelInteractable() || !button.gameObject.activeSelf || !button.interactable)
                return;

            base.SelectButton();
            Game.currentGame.ToggleDeckSelection();
        }

        public void SetDeckButtonActive(bool interactable)
        {
            SetActive(interactable);
        }

        public void SetProgressBarValue(float value)
        {
            progressBar.SetValue(value);
        }

        public void SetProgressBar(int points)
        {
            SetProgressBarValue(progressBar.GetTargetProgressFromPoints(points));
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
