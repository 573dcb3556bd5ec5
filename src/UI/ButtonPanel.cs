using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// Base of the deck and keep buttons of the points panel: a button with a counter, a progress
    /// bar toward the next use and a "current/target" points text. Subclasses own the bar.
    /// </summary>
    public class ButtonPanel : Panel
    {
        [SerializeField] protected Button button;
        [SerializeField] protected TextMeshProUGUI counterText;
        [SerializeField] protected TextMeshProUGUI pointsText;
        [SerializeField] protected UnityEvent onSelectButton;

        public UnityEvent onProgressbarFilledCompletelyEvent = new UnityEvent();
        public UnityEvent onProgressbarEmptiedEvent = new UnityEvent();

        public Action<int> onProgressbarFilledCompletely;
        public Action<int> onProgressBarUpdateFinished;

        protected int count;

        public virtual void InitializeValues(int count, int progress, int preview, int current, int target)
        {
            SetCount(count);
            SetProgressBarPreviewValue(preview);
            SetCurrentAndTargetPointsText(current, target);
        }

        /// <summary>
        /// The click target of the button; subclasses add what the click does.
        /// </summary>
        public virtual void SelectButton()
        {
            onSelectButton?.Invoke();
        }

        /// <summary>
        /// Shows or hides the button itself; the counter and the bar stay visible.
        /// </summary>
        public void SetActive(bool active)
        {
            button.gameObject.SetActive(active);
            button.interactable = active;
        }

        public virtual void SetCount(int count)
        {
            this.count = count;
            counterText.text = this.count.ToString();
        }

        public virtual void SetProgressBarPreviewValue(float value)
        {
        }

        public void SetCurrentAndTargetPointsText(int current, int target)
        {
            if (pointsText != null)
            {
                pointsText.text = $"{current}/{target}";
            }
        }

        /// <summary>
        /// Drops the code callbacks; the UnityEvents set in the scene stay.
        /// </summary>
        public void RemoveCallbacks()
        {
            onProgressbarFilledCompletely = null;
            onProgressBarUpdateFinished = null;
        }
    }
}
