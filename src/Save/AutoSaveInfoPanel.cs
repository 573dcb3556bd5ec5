/*
 * Shows a short notice and hides it again by itself. Each activation starts a coroutine that waits
 * showSeconds of scaled game time and then deactivates the content.
 */
using System.Collections;
using System.Collections.Generic;
using SelviNia.UI;
using UnityEngine;

namespace SelviNia.Save
{
    public class AutoSaveInfoPanel : Panel
    {
        [SerializeField] private float showSeconds = 3.0f;

        public override void ActivateContent(bool activate = true, System.Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);

            if(activate)
            {
                StartCoroutine(HideDelayed(showSeconds));
            }
        }

        IEnumerator HideDelayed(float delaySec)
        {
            yield return new WaitForSeconds(delaySec);
            // Passing false here skips the activate branch, so hiding does not start another
            // timer.
            ActivateContent(false);
        }
    }
}
