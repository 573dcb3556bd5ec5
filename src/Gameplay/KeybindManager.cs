/*
 * Shows either the keyboard or the gamepad keybind container, following the active control scheme,
 * and saves the binding overrides when the panel is disabled. The handler is subscribed to the
 * static control-change event from Awake until OnDestroy. OnEnable also runs it directly so the
 * panel matches the current scheme each time it opens. OnDisable serializes the asset's overrides
 * as JSON into CurrentSettings.
 */
using SelviNia.Settings;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelviNia.Gameplay
{
    public class KeybindManager : MonoBehaviour
    {
        [SerializeField] private GameObject keyboardContainer;
        [SerializeField] private GameObject gamepadContainer;

        [SerializeField] private InputActionAsset actions;

        private RectTransform keybindContainer;

        private void Awake()
        {
            PlayerInput.onControlsChanged += OnControlsChanged;
            keybindContainer = GetComponent<RectTransform>();
        }

        private void OnDestroy()
        {
            if (PlayerInput.onControlsChanged != null)
                PlayerInput.onControlsChanged -= OnControlsChanged;
        }

        private void OnEnable()
        {
            OnControlsChanged(PlayerInput.CurrentControlScheme);
        }

        public void OnDisable()
        {
            CurrentSettings.SetCurrentRebinds(actions.SaveBindingOverridesAsJson());
        }

        /// <summary>
        /// The scheme argument is ignored and the branch reads the PlayerInput flags instead. If
        /// neither flag is set, both containers stay as they were. The layout rebuild runs in every
        /// case.
        /// </summary>
        private void OnControlsChanged(string scheme)
        {
            if (PlayerInput.IsKeyboard)
            {
                gamepadContainer.SetActive(false);
                keyboardContainer.SetActive(true);
            }
            else if (PlayerInput.IsGamepad)
            {
                keyboardContainer.SetActive(false);
                gamepadContainer.SetActive(true);
            }
            Helper.ForceRebuildLayout(keybindContainer);
        }
    }
}
