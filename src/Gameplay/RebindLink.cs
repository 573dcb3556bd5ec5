/*
 * Pairs two rebind rows so the button on this object either swaps their bindings or resets both.
 * When the attached row has no override, each row gets the other's effective path as an override.
 * When it has one, both rows return to their defaults. Awake replaces the button's listeners with
 * OnClick.
 */
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    public class RebindLink : MonoBehaviour
    {
        [SerializeField]
        RebindActionUI linkedRebindActionUI;
        [SerializeField]
        Button button;

        RebindActionUI attachedRebindActionUI;

        private void Awake()
        {
            if(attachedRebindActionUI == null)
            {
                attachedRebindActionUI = GetComponent<RebindActionUI>();
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(OnClick);
            }
        }

        void OnClick()
        {
            if(attachedRebindActionUI.HasOverride())
            {
                attachedRebindActionUI.ResetToDefault();
                linkedRebindActionUI.ResetToDefault();
            }
            else
            {
                var oldpath = linkedRebindActionUI.GetBindingPath();
                var newpath = attachedRebindActionUI.GetBindingPath();

                attachedRebindActionUI.AddBindingOverride(oldpath);
                linkedRebindActionUI.AddBindingOverride(newpath);
            }
        }
    }
}
