using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
    /// <summary>
    /// Reports the pointer entering (true) and leaving (false) this element, e.g. to
    /// NotificationHistoryPanel.OnPanel or OnHandle.
    /// </summary>
    public class PanelHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private UnityEvent<bool> onHover = new UnityEvent<bool>();

        public void OnPointerEnter(PointerEventData eventData)
        {
            onHover?.Invoke(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onHover?.Invoke(false);
        }
    }
}
