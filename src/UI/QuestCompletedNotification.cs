using System;
using System.Collections;
using SelviNia.Loca;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// Pop-up for a completed quest: heading, the quest's title and icon. It closes by itself
    /// after showDuration seconds and then runs the callback given with the data.
    /// </summary>
    public class QuestCompletedNotification : Panel
    {
        [SerializeField] private TMPLocalization headingText;
        [SerializeField] private TextMeshProUGUI questTitleText;
        [SerializeField] private Image questIcon;
        [SerializeField] private float showDuration = 3f;
        [SerializeField] private string headingLocaId = "ui_notification_quest_completed";

        private Action onHidden;

        public void Show(QuestCompletedNotificationData data, Action callback)
        {
            onHidden = callback;

            headingText.SetLoca(headingLocaId);
            // GetTitle is already translated, so it goes into the plain text field.
            questTitleText.text = data.questObjective != null ? data.questObjective.GetTitle : "";
            if (questIcon != null && data.questObjective != null)
            {
                questIcon.sprite = data.questObjective.Icon;
            }

            ActivateContent(true);
            RebuildLayout();

            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
                StartCoroutine(HideAfterDelay());
            else
                Hide();
        }

        private IEnumerator HideAfterDelay()
        {
            yield return new WaitForSeconds(showDuration);
            Hide();
        }

        private void Hide()
        {
            Action callback = onHidden;
            onHidden = null;
            ActivateContent(false, callback);
        }
    }
}
