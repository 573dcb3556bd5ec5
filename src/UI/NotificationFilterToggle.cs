using System;
using UnityEngine;
using UnityEngine.UI;
using NotificationType = SelviNia.Gameplay.NotificationType;

namespace SelviNia.UI
{
    /// <summary>
    /// Filter switch of the notification history for one notification type. Its state is saved
    /// by the history panel as one code per toggle, e.g. "0:1 2:0 ".
    /// </summary>
    public class NotificationFilterToggle : MonoBehaviour
    {
        [SerializeField] private NotificationType notificationType;
        [SerializeField] private Toggle toggle;

        public NotificationType NotificationType => notificationType;

        public bool State => toggle == null || toggle.isOn;

        public string ActiveStateCode => $"{(int)notificationType}:1";
        public string InActiveStateCode => $"{(int)notificationType}:0";

        /// <summary>
        /// Reads this toggle's code from the saved string; without a saved code the toggle keeps
        /// its state. The toggle is set without raising its event, since nothing changed.
        /// </summary>
        public void OnInitialize(string savedStates)
        {
            if (toggle == null || string.IsNullOrEmpty(savedStates))
                return;

            string[] codes = savedStates.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (Array.IndexOf(codes, InActiveStateCode) >= 0)
            {
                toggle.SetIsOnWithoutNotify(false);
            }
            else if (Array.IndexOf(codes, ActiveStateCode) >= 0)
            {
                toggle.SetIsOnWithoutNotify(true);
            }
        }
    }
}
