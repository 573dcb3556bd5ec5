using SelviNia.Gameplay;
using SelviNia.Loca;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// One row of the notification history. The rows are pooled by NotificationHistoryPanel: a
    /// row starts hidden and shows its message once set and activated.
    /// </summary>
    public class NotificationEntry : MonoBehaviour
    {
        [SerializeField] private TMPLocalization messageText;

        private NotificationEntryData notificationEntryData = new NotificationEntryData();
        private bool isSet;

        public NotificationEntryData NotificationEntryData => notificationEntryData;

        /// <summary>
        /// An unused row hides itself; a row first woken by Activate keeps showing.
        /// </summary>
        private void Awake()
        {
            if (!isSet)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// A new data object each time, because the game keeps the data of the row's earlier
        /// message.
        /// </summary>
        public void Set(NotificationType notificationType, string locaId, LocaTag[] locaParams)
        {
            NotificationEntryData data = new NotificationEntryData();
            data.Update(notificationType, locaId, locaParams);
            Set(data);
        }

        /// <summary>
        /// The newest row goes to the top of the list.
        /// </summary>
        public void Set(NotificationEntryData notificationEntryData)
        {
            this.notificationEntryData = notificationEntryData;
            isSet = true;
            messageText.SetLoca(notificationEntryData.messageLocaID, notificationEntryData.locaParams ?? new LocaTag[0]);
            transform.SetSiblingIndex(0);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }
    }
}
