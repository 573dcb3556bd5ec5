/*
 * Holds the state that every map overlay shares: whether it is on, hidden or updating, which
 * update kinds it answers to, and whether it starts on. Subclasses extend the virtual enable,
 * disable, update and hide hooks, and ToggleOverlay picks between enable and disable by reading
 * IsActive.
 */
using System.Collections.Generic;
using SelviNia.Map;
using SelviNia.UI;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Base of the map overlays that MapOverlayManager keeps on its object. CreateOverlay stores
    /// the parent for the overlay's canvases and adds the overlay's toggle button.
    /// </summary>
    public abstract class MapOverlay : MonoBehaviour
    {
        [SerializeField] private string overlayName;
        [SerializeField] private MapOverlayManager.OverlayType overlayType;
        [SerializeField] private List<MapOverlayManager.UpdateType> updateTypes = new List<MapOverlayManager.UpdateType>();
        [SerializeField] private bool activeByDefault;
        [SerializeField] private UIOverlayToggle togglePrefab;

        /// <summary>
        /// Falls back to the concrete class name when no name is set in the inspector.
        /// </summary>
        public string GetOverlayName => string.IsNullOrEmpty(overlayName) ? GetType().Name : overlayName;
        public MapOverlayManager.OverlayType GetOverlayType => overlayType;

        public bool IsActive { get; protected set; }
        public bool IsHidden { get; private set; }
        public bool IsUpdating { get; set; }
        public Transform Parent { get; private set; }

        public bool HasUpdateType(MapOverlayManager.UpdateType updateType)
        {
            return updateTypes.Contains(updateType);
        }

        public virtual void CreateOverlay(Transform parent, RectTransform buttonContainer)
        {
            Parent = parent;
            // The toggle button is made only when both a prefab and a container exist; Parent is
            // stored either way.
            if (togglePrefab != null && buttonContainer != null)
            {
                UIOverlayToggle toggle = Instantiate(togglePrefab, buttonContainer);
                toggle.Initialize(this);
            }
        }

        /// <summary>
        /// Overlays call this at the end of their creation.
        /// </summary>
        protected void TryActivateByDefault()
        {
            // The IsActive check stops a second call from running OnOverlayEnable on an overlay
            // that is already on.
            if (activeByDefault && !IsActive)
            {
                OnOverlayEnable();
            }
        }

        public virtual void OnOverlayEnable()
        {
            IsActive = true;
        }

        public virtual void OnOverlayDisable()
        {
            IsActive = false;
        }

        public virtual void OnOverlayUpdate(HexCell hexCell)
        {
        }

        public virtual void Hide(bool state)
        {
            IsHidden = state;
        }

        /// <summary>
        /// An override of the enable or disable hook that skips the base call leaves IsActive
        /// unchanged, so every toggle would take the same branch.
        /// </summary>
        public virtual void ToggleOverlay()
        {
            if (IsActive)
            {
                OnOverlayDisable();
            }
            else
            {
                OnOverlayEnable();
            }
        }
    }
}
