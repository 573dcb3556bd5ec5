/*
 * Hover component that asks the TooltipPanel singleton to show its tooltip at the pointer plus
 * hoverOffset after the enter delay, and to hide it on exit, disable or destroy. Hover reaches
 * TryShowTooltip through Hoverable.OnHover, which also records isHovered. EnableTooltip and the
 * Override methods change what a later show displays, and ShowTooltip does nothing while the
 * trigger is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using SelviNia.Settings;
using SelviNia.Loca;

namespace SelviNia.UI
{
    /// <summary>
    /// UnityEngine.UI.Selectable is written out because this namespace declares its own Selectable
    /// class.
    /// </summary>
    public class TooltipTrigger : Hoverable<UnityEngine.UI.Selectable>
    {
        [Header("Hover delays (WaitForXYZ) will be overidden by Game Settings")]
        [SerializeField] private string tooltipLocaId = "";
        [SerializeField] private bool autoEnable = true;
        [SerializeField] private LocaTag[] locaParams = null;
        [SerializeField] private Vector2 hoverOffset = new Vector2(0,0);
        [SerializeField] private int points = 0;
        [SerializeField] private bool useCustomWaitForSecondsOnEnter = false;

        private bool tooltipEnabled = true;
        public bool isHovered { get; private set; }

        void Start()
        {
            tooltipEnabled = autoEnable;

            if (!useCustomWaitForSecondsOnEnter)
            {
                // Unless the custom flag is set, the enter delay comes from the game settings and
                // both exit delays are zeroed, replacing the Inspector values.
                waitForSecondsOnEnter = GameSettings.defaultTooltipDelay;
                waitForSecondsOnExit = 0;
                waitForSecondsOnHoverExit = 0;
            }
        }

        private void OnDestroy()
        {
            HideTooltip();
        }

        private void OnDisable()
        {
            HideTooltip();
        }

        protected override void OnHover(bool hover, PointerEventData eventData)
        {
            isHovered = hover;

            TryShowTooltip(hover, eventData.position);
        }

        public void EnableTooltip(bool enable = true, string locaId = null, int points = 0)
        {
            tooltipEnabled = enable;

            // With no id, only the enabled flag changes; with an id, points are replaced too, so
            // EnableTooltip(true, id) resets them to 0.
            if (!string.IsNullOrEmpty(locaId))
            {
                OverrideLocaId(locaId);
                OverridePoints(points);
            }
        }

        public void OverrideLocaId(string locaId)
        {
            tooltipLocaId = locaId;
        }

        public void OverrideLocaParams(LocaTag[] locaParams)
        {
            this.locaParams = locaParams;
        }

        public void OverridePoints(int points)
        {
            this.points = points;
        }

        public void TryShowTooltip(bool show, Vector2 position)
        {
            // Requiring pointerHover turns a late enter callback into a hide: if the pointer left
            // before the delay ended, pointerHover is false and the panel is asked to hide
            // instead.
            bool showTooltip = show && isHovered && pointerHover;
            ShowTooltip(showTooltip, tooltipLocaId, position, this.locaParams, this.points);
        }

        public void ShowTooltip(bool show, Vector2 position)
        {
            ShowTooltip(show, tooltipLocaId, position, this.locaParams, this.points);
        }

        public void ShowTooltip(bool show, string locaId, Vector2 position, LocaTag[] locaParams = null, int points = 0)
        {
            if (tooltipEnabled)
            {
                // The passed id replaces tooltipLocaId even when hiding, so this hide request and
                // later ones use this id.
                OverrideLocaId(locaId);

                if (show)
                {
                    position += hoverOffset;
                    TooltipPanel.Instance.ShowTooltip(locaId, position, locaParams, points);
                }
                else
                {
                    HideTooltip();
                }
            }
        }

        private void HideTooltip()
        {
            if (TooltipPanel.Instance)
                TooltipPanel.Instance.HideTooltip(tooltipLocaId);
        }
    }
}
