/*
 * Shows and hides the element through CanvasGroup alpha 0 or 1, so its GameObject stays active.
 * isActive holds the lasting visibility, SetTempState changes only the alpha, and RestoreState
 * reapplies the alpha from isActive.
 */
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class UIOverlayCanvasGroupElement : UIOverlayCellElement
    {
        [SerializeField] private CanvasGroup canvasGroup;

        public override void Show(bool state)
        {
            isActive = state;
            canvasGroup.alpha = state ? 1 : 0;
        }

        /// <summary>
        /// Exact comparison with 1, so any partial alpha set elsewhere counts as not visible.
        /// </summary>
        public override bool IsIconVisible() => canvasGroup.alpha == 1;

        public override void SetTempState(bool state)
        {
            canvasGroup.alpha = state ? 1 : 0;
        }

        public override void RestoreState()
        {
            canvasGroup.alpha = isActive ? 1 : 0;
        }
    }
}
