/*
 * Forwards hover changes from the Hoverable base to a callback given through Initialize. It also
 * raises the alpha hit-test threshold on its images, so clicks only land on sufficiently opaque
 * pixels.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class NotificationHover : Hoverable<RectTransform>
    {
        [Header("Images MUST me read/write enabled !!")]
        [SerializeField] private Image[]    raycastImages;
        [SerializeField] private float      alphaHitTestThreshhold = 1f;
        private Action<bool> onHover;

        private void Start()
        {
            // An empty array falls back to all child Images. A threshold of 1 limits hits to fully
            // opaque pixels.
            if (raycastImages.Length == 0)
            {
                raycastImages = GetComponentsInChildren<Image>();
            }

            for (int i = 0; i < raycastImages.Length; i++)
            {
                raycastImages[i].alphaHitTestMinimumThreshold = alphaHitTestThreshhold;
            }
        }
        
        /// <summary>
        /// The callback is cleared when disabled, so Initialize must be called again after
        /// re-enabling.
        /// </summary>
        private void OnDisable()
        {
            onHover = null;
        }
        
        public void Initialize(Action<bool> onHover)
        {
            this.onHover = onHover;
        }

        protected override void OnHover(bool hover, PointerEventData eventData)
        {
            onHover?.Invoke(hover);
        }
    }
}
