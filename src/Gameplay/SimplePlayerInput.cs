/*
 * Tracks pointer state for gameplay once GameManager signals that initialization is complete.
 * OnInit finds the scene's PlayerInput and attaches the UI module, then publishes the control
 * scheme and the duplicate setting to the static PlayerInput class. It loads saved overrides while
 * a static flag is unset and hooks both mouse button actions. A press records the start position,
 * and Update sets isMouseDown once the pointer has moved more than 0.1 from it, so IsMouseDown
 * means a drag. A release clears both flags. Under the gamepad scheme, positions come from
 * PlayerInput.CurrentMouse.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using SelviNia.Settings;
using UnityEngine.EventSystems;

namespace SelviNia.Gameplay
{
    public class SimplePlayerInput : MonoBehaviour
    {
        [SerializeField]
        private bool preventRebindDuplicates;

        private UnityEngine.InputSystem.PlayerInput playerInput;

        public bool IsMouseDown { get => isMouseDown; }

        /// <summary>
        /// Update does nothing until OnInit has run.
        /// </summary>
        private bool initialized;

        private InputActionReference mousePositionReference;
        private InputActionReference mouseScrollWheel;
        private InputActionReference cameraMoveStick;

        public Vector2 mousePosition;
        public Vector2 mouseDownPosition;
        public Vector2 mouseScrollWheelValue;

        bool mouseDownPressed;
        bool isMouseDown;

        private void Awake()
        {
            // Nothing is looked up here; all setup waits for GameManager to raise this event.
            GameManager.onInitializationComplete += OnInit;
        }

        private void OnInit(GameManager gameManager)
        {
            playerInput = FindObjectOfType<UnityEngine.InputSystem.PlayerInput>();
            playerInput.uiInputModule = FindObjectOfType<InputSystemUIInputModule>();
            playerInput.onControlsChanged += OnControlsChanged;

            PlayerInput.CurrentControlScheme = playerInput.currentControlScheme;
            PlayerInput.PreventRebindDuplicates = preventRebindDuplicates;

            // The static flag stays set after the first load, so later initializations skip
            // reloading.
            if (!PlayerInput.InitialzedBindingOverrides)
            {
                var rebinds = CurrentSettings.ReadCurrentRebinds();
                if (!string.IsNullOrEmpty(rebinds))
                {
                    playerInput.actions.LoadBindingOverridesFromJson(rebinds);
                }
                PlayerInput.InitialzedBindingOverrides = true;
            }
            InitializeInputActions();
            initialized = true;
        }

        private void OnDestroy()
        {
            GameManager.onInitializationComplete -= OnInit;
            // RemoveInputActions returns early when OnInit never ran.
            RemoveInputActions();
        }

        private void OnControlsChanged(UnityEngine.InputSystem.PlayerInput playerInput)
        {
            Debug.Log("INPUT DEVICE CHANGED: " + playerInput.currentControlScheme);
            PlayerInput.CurrentControlScheme = playerInput.currentControlScheme;
            PlayerInput.onControlsChanged?.Invoke(PlayerInput.CurrentControlScheme);
        }

        InputAction GetInputAction(string name)
        {
            return playerInput.actions.FindAction(name);
        }

        InputActionMap GetInputActionMap(string name)
        {
            return playerInput.actions.FindActionMap(name);
        }

        private void InitializeInputActions()
        {
            mousePositionReference = InputActionReferencehelper.GetmMousePositionReferenceAction();
            mouseScrollWheel = InputActionReferencehelper.GetMouseScrollWheelAction();
            cameraMoveStick = InputActionReferencehelper.GetCameraMoveAction();

            // The General map is enabled so the mouse button actions can fire. Both buttons feed
            // the same handlers, so either one starts drag tracking.
            GetInputActionMap(PlayerInput.InputActionMapHelper.General.ToString()).Enable();
            GetInputAction(PlayerInput.InputActionHelper.LeftMouseButton.ToString()).performed += Input_MouseButtonDown;
            GetInputAction(PlayerInput.InputActionHelper.LeftMouseButton.ToString()).canceled += Input_MouseButtonUp;

            GetInputAction(PlayerInput.InputActionHelper.RightMouseButton.ToString()).performed += Input_MouseButtonDown;
            GetInputAction(PlayerInput.InputActionHelper.RightMouseButton.ToString()).canceled += Input_MouseButtonUp;
        }

        private void RemoveInputActions()
        {
            if (playerInput == null)
            {
                return;
            }
            GetInputAction(PlayerInput.InputActionHelper.LeftMouseButton.ToString()).performed -= Input_MouseButtonDown;
            GetInputAction(PlayerInput.InputActionHelper.LeftMouseButton.ToString()).canceled -= Input_MouseButtonUp;

            GetInputAction(PlayerInput.InputActionHelper.RightMouseButton.ToString()).performed -= Input_MouseButtonDown;
            GetInputAction(PlayerInput.InputActionHelper.RightMouseButton.ToString()).canceled -= Input_MouseButtonUp;
        }

        private void Input_MouseButtonDown(InputAction.CallbackContext context)
        {
            mouseDownPressed = true;
            mouseDownPosition = mousePositionReference.action.ReadValue<Vector2>();
            // With a gamepad, the virtual mouse position replaces the action's value.
            if (PlayerInput.CurrentControlScheme == PlayerInput.GamepadScheme)
            {
                mouseDownPosition = PlayerInput.CurrentMouse.position.ReadValue();

            }
        }

        private void Input_MouseButtonUp(InputAction.CallbackContext context)
        {
            // Both flags are cleared, so the next drag needs a new press.
            mouseDownPressed = isMouseDown = false;
        }

        private void Update()
        {
            if (!initialized)
            {
                return;
            }
            if (Application.isFocused)
            {
                // With a gamepad over a UI element, the whole update is skipped, so position and
                // flags keep their last values.
                if (PlayerInput.IsGamepad)
                {
                    //turn of clickling if pressing ui element with gamepad
                    if (EventSystem.current.IsPointerOverGameObject())
                    {
                        return;
                    }
                }

                mousePosition = mousePositionReference.action.ReadValue<Vector2>();

                if (PlayerInput.CurrentControlScheme == PlayerInput.KeyboardMouseScheme)
                {
                    mouseScrollWheelValue = mouseScrollWheel.action.ReadValue<Vector2>();
                }
                else
                {
                    // Scroll is zero outside the keyboard and mouse scheme.
                    mouseScrollWheelValue = Vector3.zero;
                    if (PlayerInput.CurrentControlScheme == PlayerInput.GamepadScheme && PlayerInput.CurrentMouse != null)
                    {
                        mousePosition = PlayerInput.CurrentMouse.position.ReadValue();

                    }
                }

                // Example: press at (100, 100); the pointer at (100.05, 100) is 0.05 away and does
                // not count, while at (100.2, 100) it is 0.2 away and sets isMouseDown until
                // release.
                if (mouseDownPressed && Vector3.Distance(mouseDownPosition, mousePosition) > 0.1f)
                {
                    isMouseDown = true;
                }

            }
        }
    }
}
