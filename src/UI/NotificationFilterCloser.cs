using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Closes the filter list of the notification history (its hide key and click-outside area
    /// call Hide).
    /// </summary>
    public class NotificationFilterCloser : MonoBehaviour
    {
        [SerializeField] private GameObject filterContainer;

        public void Hide()
        {
            if (filterContainer != null && filterContainer.activeSelf)
            {
                filterContainer.SetActive(false);
            }
        }
    }
}
