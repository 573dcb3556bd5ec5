/*
 * Loads saved binding overrides from settings into the action asset when enabled, skipping an
 * empty saved string, and writes every current override back as JSON when disabled.
 */
using SelviNia.Settings;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelviNia.Gameplay
{
    public class RebindSaveLoad : MonoBehaviour
    {
        public InputActionAsset actions;

        public void OnEnable()
        {
            var rebinds = CurrentSettings.ReadCurrentRebinds();
            if (!string.IsNullOrEmpty(rebinds))
            {
                actions.LoadBindingOverridesFromJson(rebinds);
            }
        }

        public void OnDisable()
        {
            CurrentSettings.SetCurrentRebinds(actions.SaveBindingOverridesAsJson());
        }
    }
}
