using System;
using System.Collections;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Configs;
using UnityEngine;
using NotificationType = SelviNia.Gameplay.NotificationType;

namespace SelviNia.UI
{
    /// <summary>
    /// Pop-up telling that the keep can be upgraded. It stays until the player dismisses it
    /// (HideNotification); the callback given with the data then runs.
    /// </summary>
    public class UpgradeKeepNotification : Panel
    {
        [SerializeField] private TMPLocalization headingText;
        [SerializeField, Tooltip("Seconds after showing before the player can dismiss it")] private float hideableDelay = 0.5f;
        [SerializeField] private string notificationLocaId = "ui_notification_keep_upgrade";
        [SerializeField] private string keepUpgradedLocaId = "ui_notification_keep_upgraded";

        public string NotificationLocaId => notificationLocaId;

        /// <summary>
        /// The highest level already announced, so a step is announced once.
        /// </summary>
        public int KeepUpgradeNotificationLevel { get; set; }

        public bool isHideable { get; private set; }

        private Action onHidden;

        public void ShowUpgradeKeepNotification(UpgradeKeepNotificationData data, Action callback)
        {
            headingText.SetLoca(notificationLocaId, data.GetLocaTags());

            onHidden = callback;
            isHideable = false;
            ActivateContent(true);
            RebuildLayout();
            if (gameObject.activeInHierarchy)
                StartCoroutine(MakeHideableAfterDelay());
            else
                isHideable = true;
        }

        /// <summary>
        /// Writes the history entry for a keep upgrade that has been carried out.
        /// </summary>
        public void KeepHasBeenUpgradedNotificationEntry(int level)
        {
            LocaTag[] locaTags = { new LocaTagStyle(level.ToString(), LocaTagType.Number, Color.white) };
            Game.currentGame.gameMenu.AddNotificationEntry(NotificationType.UpgradeKeep, keepUpgradedLocaId, locaTags);
        }

        /// <summary>
        /// Closes the pop-up and runs its callback once. Does nothing while no pop-up is shown.
        /// </summary>
        public void HideNotification()
        {
            StopAllCoroutines();
            isHideable = false;
            if (!isActive)
                return;

            Action callback = onHidden;
            onHidden = null;
            ActivateContent(false, callback);
        }

        private IEnumerator MakeHideableAfterDelay()
        {
            yield return new WaitForSeconds(hideableDelay);
            isHideable = true;
        }
    }
}
