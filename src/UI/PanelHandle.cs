/*
 * Relays PlayerInput's global left mouse button down and up events to UnityEvents assigned in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SelviNia.UI
{
    public class PanelHandle : PanelHover
    {
        [SerializeField] private UnityEvent onMouseDown;
        [SerializeField] private UnityEvent onMouseUp;

        /// <summary>
        /// The relay subscribes in Start and unsubscribes in OnDestroy. It fires for clicks
        /// anywhere on screen while this object exists, so receivers must check hover themselves.
        /// </summary>
        private void Start()
        {
            Gameplay.PlayerInput.onLeftMouseButtonDown += TriggerOnMouseDown;
            Gameplay.PlayerInput.onLeftMouseButtonUp   += TriggerOnMouseUp;
        }

        private void OnDestroy()
        {
            Gameplay.PlayerInput.onLeftMouseButtonDown -= TriggerOnMouseDown;
            Gameplay.PlayerInput.onLeftMouseButtonUp   -= TriggerOnMouseUp;
        }

        private void TriggerOnMouseDown()
        {
            onMouseDown?.Invoke();
        }
        
        private void TriggerOnMouseUp()
        {
            onMouseUp?.Invoke();
        }
    }
}
