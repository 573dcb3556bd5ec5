// Stand-in for the Input System package: the PlayerInput component and the UI input module. Not the real package.
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace UnityEngine.InputSystem
{
    // Holds the action asset of a player. Without an assigned asset it uses the project's asset
    // Resources.Load<InputActionAsset>("InputActions") (Resources/InputActions.json, .inputactions
    // format; the same object for every PlayerInput, as a scene would reference the one asset). On enable the default action map (if named) is enabled. The control
    // scheme is the default one, else the asset's first; SwitchCurrentControlScheme changes it and
    // raises onControlsChanged.
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private string m_DefaultControlScheme;
        [SerializeField] private string m_DefaultActionMap;
        [SerializeField] private InputSystemUIInputModule m_UIInputModule;
        [SerializeField] private Camera m_Camera;
        private string m_CurrentControlScheme;

        public InputActionAsset actions
        {
            get
            {
                // An empty asset (one made for the field, not loaded) counts as none.
                if (m_Actions == null || m_Actions.actionMaps.Count == 0)
                {
                    m_Actions = Resources.Load<InputActionAsset>("InputActions");
                    if (m_Actions == null)
                        Debug.LogError("No input action asset: Resources/InputActions.json is missing");
                }
                return m_Actions;
            }
            set => m_Actions = value;
        }

        public InputSystemUIInputModule uiInputModule
        {
            get => m_UIInputModule;
            set
            {
                m_UIInputModule = value;
                if (value != null)
                    value.actionsAsset = actions;
            }
        }

        public Camera camera
        {
            get => m_Camera;
            set => m_Camera = value;
        }

        public string currentControlScheme
        {
            get
            {
                if (!string.IsNullOrEmpty(m_CurrentControlScheme))
                    return m_CurrentControlScheme;
                if (!string.IsNullOrEmpty(m_DefaultControlScheme))
                    return m_DefaultControlScheme;
                return actions != null ? actions.controlSchemeNames.FirstOrDefault() : null;
            }
        }

        public event Action<PlayerInput> onControlsChanged;

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (controlScheme == currentControlScheme)
                return true;
            m_CurrentControlScheme = controlScheme;
            onControlsChanged?.Invoke(this);
            return true;
        }

        protected virtual void OnEnable()
        {
            if (!string.IsNullOrEmpty(m_DefaultActionMap))
                actions?.FindActionMap(m_DefaultActionMap)?.Enable();
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    // The UI input module of the Input System. Nothing is pointed at; it only holds its asset.
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField] private InputActionAsset m_ActionsAsset;

        public InputActionAsset actionsAsset
        {
            get => m_ActionsAsset;
            set => m_ActionsAsset = value;
        }
    }
}
