/*
 * Panel that raises onDeactivateImmediate on every ActivateContent call, activating or not, before
 * the base logic runs. After a deactivation it also invokes the single stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SelviNia.UI
{
    public class TabPanel : Panel
    {
        private Action deactivateCallback;
        [SerializeField] public UnityEvent onDeactivateImmediate;

        public void AddDeactivateCallback(Action callback)
        {
            // Replaces any earlier callback instead of adding to it.
            deactivateCallback = callback;
        }

        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            onDeactivateImmediate?.Invoke();
            base.ActivateContent(activate, callback, tryUseHook);
            if(!activate) deactivateCallback?.Invoke();
        }
    }
}
