/*
 * Removes every binding override from the assigned action asset and deletes the stored rebinds, so
 * controls return to their defaults.
 */
using SelviNia.Settings;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelviNia.Gameplay
{
    public class ResetAllBindings : MonoBehaviour
    {
        [SerializeField] private InputActionAsset inputActions;
        public void RemoveAllBindingOverrides()
        {
            inputActions.RemoveAllBindingOverrides();
            CurrentSettings.DeleteRebinds();
        }
    }
}
