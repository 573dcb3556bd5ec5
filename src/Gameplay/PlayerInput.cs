/*
 * Reads the Unity Input System through a PlayerInput component on the same GameObject and turns it
 * into map picking, camera pan, zoom and rotation, game commands, and press-and-drag mouse state
 * for the main menu and challenge editor scenes. Awake resolves the component and the action
 * references, then enables the General, Player and UI maps and attaches callbacks to named
 * actions; OnDestroy detaches the same set. Each frame, when an EventSystem exists, Update records
 * whether the pointer is over UI, then tracks cursor and drag state in menu scenes, then raycasts
 * the cursor onto terrain or water to pick the current cell and drives the shared map camera.
 * Button callbacks check the current game, settings flags and open panels before forwarding to the
 * game or its menu, and the cell picked in the latest frame is the one Build, Deselect and Cancel
 * pass on. The control scheme, rebinding flags and mouse button events are static, so every
 * instance and any other code share them.
 */
using System;
using MyBox;
using UnityEngine;
using UnityEngine.InputSystem;
using SelviNia.Challenges.Editor;
using SelviNia.Save;
using SelviNia.Settings;
using SelviNia.UI;
using SelviNia.Utilities;

namespace SelviNia.Gameplay
{
    public class PlayerInput : MonoBehaviour
    {
        /// <summary>
        /// These names are compared with PlayerInput.currentControlScheme, so they must match the
        /// scheme names in the actions asset exactly; a mismatch leaves IsGamepad and IsKeyboard
        /// both false.
        /// </summary>
        public static readonly string KeyboardMouseScheme = "Keyboard&Mouse";
        public static readonly string GamepadScheme = "Gamepad";

        /// <summary>
        /// When set, most callbacks and the camera movement code write Debug.LogFormat lines;
        /// OnControlsChanged logs whether or not this is set.
        /// </summary>
        [SerializeField] private bool debugLogs;
        /// <summary>
        /// Copied into the static PreventRebindDuplicates in InitializeInputActions, so with
        /// several instances the last one to wake decides the shared value.
        /// </summary>
        [SerializeField] private bool preventRebindDuplicates;
        /// <summary>
        /// Lets the gamepad's virtual mouse scroll at screen edges and drag the map in MoveCamera;
        /// CurrentMouse and GamepadCursor.Instance must then be set.
        /// </summary>
        [SerializeField] private bool gamepadEdgeScrolling;

        /// <summary>
        /// The inspector value is overwritten in Initialize with the reference returned by
        /// InputActionReferencehelper, so every read after Awake uses the helper's action.
        /// </summary>
        [Space(5), Header("Referenced Actions"), SerializeField]
        private InputActionReference mousePositionReference;

        private InputActionReference mouseMovement;
        private InputActionReference mouseScrollWheel;
        private InputActionReference cameraMove;
        private InputActionReference cameraZoom;
        private InputActionReference cameraRotate;
        private InputActionReference cameraClickRotate;
        private InputActionReference cameraClickMove;
        /// <summary>
        /// Refreshed by GlobalUpdate at the start of every frame that passes CanUpdate, before
        /// GameUpdate reads it; action callbacks see the value from the latest such frame.
        /// </summary>
        private bool isPointerOverGameObject;
        /// <summary>
        /// True from the started to the canceled phase of CameraClickMove, i.e. while the drag
        /// button is held, even before the cursor moves; it suppresses edge scrolling.
        /// </summary>
        private bool clickMovementActivated;
        /// <summary>
        /// Becomes true only once the cursor has moved more than 0.1 pixels during a held drag, and
        /// stays true until the button is released; Input_Deselect is ignored while it is set.
        /// </summary>
        private bool clickMovementActive;

        [Space(10), Header("Input"), SerializeField, Range(0.1f, 1f)]
        private float moveMapSpeed = 0.8f;

        /// <summary>
        /// Used as the smoothTime argument of Vector2.SmoothDamp in MoveCamera.
        /// </summary>
        [SerializeField, Range(0.01f, 0.1f)] private float smoothCamSpeed = 0.1f;
        /// <summary>
        /// Per-pixel factor for dragging the map, further multiplied by the map grab value from
        /// settings in CalculateClickMovement.
        /// </summary>
        [SerializeField, Range(0.001f, 0.1f)] private float mouseMoveMapSpeed = 0.01f;
        /// <summary>
        /// Keeps last frame's final movement (damped input times moveMapSpeed plus edge and drag
        /// parts); that value is the starting point of the next frame's SmoothDamp.
        /// </summary>
        private Vector2 smoothedCamMovement;
        [SerializeField] private float moveGamepadMul = 0.5f;
        /// <summary>
        /// Folded into edgeScrollingSpeed by UpdateCursorBehaviour, so a change here takes effect
        /// only on the next settings change or Awake.
        /// </summary>
        [SerializeField] private float edgeScrollingMultiplier = 0.5f;
        /// <summary>
        /// Border width in pixels that triggers edge scrolling under keyboard and mouse; the
        /// gamepad path uses GamepadCursor.Instance.EdgeScrollPadding instead.
        /// </summary>
        [SerializeField] private float edgeSize = 10f;
        /// <summary>
        /// Multiplies the zoom action's y value under keyboard and mouse; every other scheme uses
        /// gamepadZoomSpeed.
        /// </summary>
        [SerializeField, Range(0.0001f, 0.01f)] private float mouseZoomSpeed = 0.001f;
        [SerializeField, Range(0.1f, 1f)] private float cameraRotationSpeed = 0.8f;
        /// <summary>
        /// Base factor for drag rotation and tilt in CameraClickRotation; schemes other than
        /// keyboard and mouse use ten times this value.
        /// </summary>
        [SerializeField, Range(0.01f, 1f)] private float cameraRotationClickSpeed = 0.1f;
        /// <summary>
        /// Set when a drag starts and moved to the current cursor after each applied step, so
        /// during a drag it holds the previous frame's position.
        /// </summary>
        private Vector2 clickMovementStartPosition;

        [SerializeField, Header("Gamepad")] private float gamepadZoomSpeed = 1;

        /// <summary>
        /// Offset added per touched screen edge each frame; recomputed from settings by
        /// UpdateCursorBehaviour, so the 0.5 start value is replaced during Awake.
        /// </summary>
        private float edgeScrollingSpeed = 0.5f;

        /// <summary>
        /// Cell under the cursor from the latest HandleInput; null after a raycast miss, and left
        /// unchanged on frames where HandleInput returns early, such as when the pointer is over
        /// UI.
        /// </summary>
        private SelviNia.Map.HexCell currentHexCell;
        /// <summary>
        /// Replaced in Initialize by the terrain and water mask; the start value only covers layer
        /// 10.
        /// </summary>
        private int layerMask = 1 << 10;

        /// <summary>
        /// Reads the static instance on each access, so the null checks follow whatever instance
        /// that field holds at the moment.
        /// </summary>
        private SelviNia.Map.HexMapCamera HexMapcamera
        {
            get => SelviNia.Map.HexMapCamera._hexMapCamera;
        }

        /// <summary>
        /// Camera.main is looked up on every access, including the ScreenPointToRay call each frame
        /// in HandleInput.
        /// </summary>
        private Camera Camera
        {
            get { return Camera.main; }
        }

        /// <summary>
        /// Taken from the same GameObject in Initialize; every action and map lookup and every
        /// subscription goes through its actions asset, so Awake needs this component present.
        /// </summary>
        private UnityEngine.InputSystem.PlayerInput playerInput;

        /// <summary>
        /// Static and shared by all instances; seeded in InitializeInputActions and replaced on
        /// every controls change.
        /// </summary>
        public static string CurrentControlScheme { get; set; }

        /// <summary>
        /// IsGamepad and IsKeyboard are both false when the scheme is null or has any other name,
        /// so code that tests one and falls into an else branch treats unknown schemes like the
        /// other one.
        /// </summary>
        public static bool IsGamepad
        {
            get => CurrentControlScheme == GamepadScheme;
        }

        public static bool IsKeyboard
        {
            get => CurrentControlScheme == KeyboardMouseScheme;
        }

        #region Keybind Helpters

        /// <summary>
        /// Read by Input_Cancel, which ignores Cancel while this is set.
        /// </summary>
        public static bool IsRebinding { get; set; }

        public static bool PreventRebindDuplicates { get; set; }
        /// <summary>
        /// Static, so saved binding overrides are loaded by the first instance that wakes, and
        /// later instances skip loading while this stays true.
        /// </summary>
        public static bool InitialzedBindingOverrides { get; set; }

        #endregion

        public static Mouse CurrentMouse { get; set; }

        /// <summary>
        /// In menu or editor scenes, true only after a press followed by a cursor move of more than
        /// 0.1 pixels from MouseDownPosition; cleared on release of either mouse button.
        /// </summary>
        public bool IsMouseDown { get; private set; }
        /// <summary>
        /// Set by a press and cleared by a release, both only in menu or editor scenes;
        /// MainMenuUpdate uses it to detect a drag.
        /// </summary>
        private bool mouseDownPressed;

        /// <summary>
        /// Updated only by MainMenuUpdate in menu or editor scenes; in a game scene it keeps its
        /// last value.
        /// </summary>
        public Vector2 MousePosition { get; private set; }

        public Vector2 MouseDownPosition { get; set; }

        /// <summary>
        /// Written only in menu or editor scenes: the scroll action's value under keyboard and
        /// mouse, zero under gamepad when CurrentMouse is set.
        /// </summary>
        public Vector2 MouseScrollWheelValue { get; private set; }

        public static bool MouseButtonSwapped { get; set; }

        /// <summary>
        /// Set in OnSceneStart by looking for a MainMenu object; false until that handler first
        /// runs.
        /// </summary>
        public bool IsMainMenu { get; private set; }

        /// <summary>
        /// Set in OnSceneStart by looking for a ChallengeMapEditor object; false until that handler
        /// first runs.
        /// </summary>
        public bool IsEditorScene { get; private set; }

        /// <summary>
        /// False when no game is running, so GameUpdate and the UI callbacks treat the console as
        /// closed.
        /// </summary>
        public bool IsConsoleActive => Game.currentGame == null ? false : Game.currentGame.gameMenu.isConsoleActive;

        public bool IsSaveLoadPanelActive => SaveLoadManager.Instance != null && SaveLoadManager.Instance.IsSaveOrLoadPanelActive;

        /// <summary>
        /// With a game running this reads EscMenuPanel.Instance directly, so that instance must
        /// exist whenever Game.currentGame is set.
        /// </summary>
        public bool IsEscapeMenuActive => Game.currentGame == null ? false : EscMenuPanel.Instance.isAnyContentActive;

        /// <summary>
        /// Caches the notification history panel the first time it is read with a game running and
        /// keeps that reference afterwards.
        /// </summary>
        public bool IsLogInUse
        {
            get
            {
                if (Game.currentGame == null)
                {
                    return false;
                }

                if (notificationHistoryPanel == null)
                {
                    notificationHistoryPanel = Game.currentGame.gameMenu.GetNotificationHistoryPanel();
                }

                // Any state other than NONE or Disabled counts as in use and blocks map picking
                // and building.
                if (notificationHistoryPanel.GetState == NotificationHistoryPanel.State.NONE ||
                    notificationHistoryPanel.GetState == NotificationHistoryPanel.State.Disabled)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Initialize must run first because it assigns playerInput, which every lookup in
        /// InitializeInputActions uses.
        /// </summary>
        private void Awake()
        {
            Initialize();
            InitializeInputActions();
        }

        /// <summary>
        /// Undoes both Awake steps; RemoveInputActions returns early if playerInput was never
        /// assigned.
        /// </summary>
        private void OnDestroy()
        {
            GameManager.onPersistentInitializationComplete -= OnSceneStart;
            RemoveInputActions();
        }

        /// <summary>
        /// GlobalUpdate must run before GameUpdate, which reads the pointer-over-UI flag it sets;
        /// MainMenuUpdate and GameUpdate each check their own conditions, so both can act in the
        /// same frame.
        /// </summary>
        private void Update()
        {
             if (CanUpdate())
            {
                GlobalUpdate();
                MainMenuUpdate();
                GameUpdate();
            }
        }

        /// <summary>
        /// GlobalUpdate calls into EventSystem.current without a null check, so the whole frame is
        /// skipped when no EventSystem exists.
        /// </summary>
        private bool CanUpdate()
        {
            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                // Player input requires EventSystem component
                return false;
            }

            return true;
        }

        private void GlobalUpdate()
        {
            isPointerOverGameObject = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        }

        /// <summary>
        /// Returns without picking or moving the camera when there is no map camera, the window
        /// lacks focus, the game is paused, or the console or save/load panel is open; otherwise
        /// picks a cell and then moves the camera.
        /// </summary>
        private void GameUpdate()
        {
            if (HexMapcamera == null)
            {
                return;
            }

            if (!UnityEngine.Application.isFocused)
            {
                return;
            }
            
            if (CurrentSettings.isPaused)
            {
                return;
            }

            if (IsConsoleActive)
            {
                return;
            }
            
            if(IsSaveLoadPanelActive)
            {
                return;
            }

            Vector2 mousePosition = mousePositionReference.action.ReadValue<Vector2>();

            HandleInput(mousePosition);

            // The && binds tighter than ||, so keyboard and mouse always drive the camera, a
            // gamepad does so only when the pointer is not over UI, and any other scheme never
            // reaches HandleCamera.
            if (IsKeyboard || IsGamepad && !isPointerOverGameObject)
            {
                HandleCamera(mousePosition);
            }
        }

        /// <summary>
        /// Runs only in menu or editor scenes with window focus; exposes cursor, scroll and drag
        /// state through the public properties rather than acting on them.
        /// </summary>
        private void MainMenuUpdate()
        {
            if (IsMainMenu || IsEditorScene)
            {
                if (UnityEngine.Application.isFocused)
                {
                    MousePosition = mousePositionReference.action.ReadValue<Vector2>();

                    // Under gamepad the virtual mouse position replaces the action's value and
                    // scroll is zeroed; if CurrentMouse is null the action's position is kept and
                    // scroll keeps its last value.
                    if (CurrentControlScheme == KeyboardMouseScheme)
                    {
                        MouseScrollWheelValue = mouseScrollWheel.action.ReadValue<Vector2>();
                    }
                    else if (IsGamepad)
                    {
                        if (CurrentMouse != null)
                        {
                            MouseScrollWheelValue = Vector3.zero;
                            MousePosition = CurrentMouse.position.ReadValue();
                        }
                    }

                    // Example: pressed at (100, 100); a cursor at (100, 100.05) keeps IsMouseDown
                    // false, while (100, 100.2) is 0.2 away and sets it true until release.
                    if (mouseDownPressed && Vector3.Distance(MouseDownPosition, MousePosition) > 0.1f)
                    {
                        IsMouseDown = true;
                    }
                }
            }
        }

        #region Initialze

        /// <summary>
        /// Resolves the component, its UI module and camera, the action references and the picking
        /// mask; OnSceneStart is subscribed here and removed in OnDestroy.
        /// </summary>
        private void Initialize()
        {
            GameManager.onPersistentInitializationComplete += OnSceneStart;
            playerInput = GetComponent<UnityEngine.InputSystem.PlayerInput>();
            // Hands the scene's InputSystemUIInputModule to PlayerInput; FindObjectOfType returns
            // null when the scene has none.
            playerInput.uiInputModule = FindObjectOfType<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();

            // OnSceneStart assigns this again, so PlayerInput follows whatever Camera.main is at
            // that point.
            playerInput.camera = Camera;

            mousePositionReference = InputActionReferencehelper.GetmMousePositionReferenceAction();
            mouseMovement = InputActionReferencehelper.GetMouseMovementAction();
            cameraMove = InputActionReferencehelper.GetCameraMoveAction();
            cameraZoom = InputActionReferencehelper.GetCameraZoomAction();
            cameraRotate = InputActionReferencehelper.GetCameraRotate();
            cameraClickRotate = InputActionReferencehelper.GetCameraClickRotate();
            cameraClickMove = InputActionReferencehelper.GetCameraClickMove();
            mouseScrollWheel = InputActionReferencehelper.GetMouseScrollWheelAction();

            // The picking raycast only hits colliders on the terrain and water layers, so other
            // colliders between camera and ground do not block it.
            layerMask = LayerMask.GetMask(LayerSettings.terrainLayerName, LayerSettings.waterLayerName);
            // Applies saved edge scrolling and cursor lock now; later settings changes arrive
            // through cursorBehaviourChangeEvent, subscribed in InitializeInputActions.
            UpdateCursorBehaviour();
        }

        /// <summary>
        /// Runs on GameManager.onPersistentInitializationComplete: calls the map camera's adjust
        /// methods with zero amounts, re-targets PlayerInput to the current main camera, and
        /// detects the scene type.
        /// </summary>
        private void OnSceneStart()
        {
            if (HexMapcamera != null)
            {
                HexMapcamera.AdjustPosition(0f, 0f);
                HexMapcamera.AdjustRotation(0f);
                HexMapcamera.AdjustZoom(0f, false);
            }

            playerInput.camera = Camera;
            // Both flags stay false when neither object exists; MainMenuUpdate and the two generic
            // mouse button handlers then do nothing.
            IsMainMenu = FindObjectOfType<MainMenu>() != null;
            IsEditorScene = FindObjectOfType<ChallengeMapEditor>() != null;
        }

        #endregion

        #region Control

        /// <summary>
        /// A public static field rather than an event, so any code can assign or invoke it; it
        /// receives the new scheme name.
        /// </summary>
        public static Action<string> onControlsChanged;

        /// <summary>
        /// The static scheme is updated before listeners are invoked, so a listener that reads
        /// IsGamepad or IsKeyboard sees the new value.
        /// </summary>
        private void OnControlsChanged(UnityEngine.InputSystem.PlayerInput playerInput)
        {
            Debug.Log("INPUT DEVICE CHANGED: " + playerInput.currentControlScheme);
            CurrentControlScheme = playerInput.currentControlScheme;
            onControlsChanged?.Invoke(CurrentControlScheme);
        }

        /// <summary>
        /// Looks the action up by name in the asset; a name with no match returns null and the
        /// subscription that follows throws.
        /// </summary>
        private InputAction GetInputAction(string name)
        {
            return playerInput.actions.FindAction(name);
        }

        private InputActionMap GetInputActionMap(string name)
        {
            return playerInput.actions.FindActionMap(name);
        }

        #endregion

        #region InputActions

        #region Actions

        /// <summary>
        /// Member names are the lookup keys through ToString(), so each must equal an action name
        /// in the asset; renaming one breaks its subscription, while the numeric values, including
        /// the jump to 4 at Navigate, are not used for lookup here.
        /// </summary>
        public enum InputActionHelper
        {
            LeftMouseButton,
            RightMouseButton,
            MiddleMouseButton,
            Navigate = 4,
            Submit,
            Cancel,
            Point,
            Click,
            ScrollWheel,
            MiddleClick,
            RightClick,
            HideNotification,
            Build,
            Deselect,
            PreviewRotate,
            CameraMove,
            CameraMoveHorizontal,
            CameraMoveVertical,
            CameraClickMove,
            CameraRotate,
            CameraClickRotate,
            CameraZoom,
            Console,
            MousePosition,
            MouseMovement,
            UpgradeKeep,
            ToggleDeckSelection,
            UseOption1,
            UseOption2,
            UseOption3,
            UseOption4,
            Log,
            Glossary,
            HideUI,
            ResetCamera,
            UseOption5,
            UseOption6,
            UseOption7,
            UseOption8,
            UseOption9,
            UseOption10,
            ToggleGrid,
            ToggleCellState,
            ToggleResources,
            Recycle,
            PreviewCycleVariant
        }

        /// <summary>
        /// Names of the three action maps, looked up by ToString() and enabled in
        /// InitializeInputActions; each must match a map in the asset.
        /// </summary>
        public enum InputActionMapHelper
        {
            General,
            Player,
            UI
        }

        #endregion

        /// <summary>
        /// These static button events are raised with no arguments by the General map's left and
        /// right button callbacks on performed and canceled, whatever the scene.
        /// </summary>
        public static event Action onLeftMouseButtonDown;

        public static event Action onRightMouseButtonDown;

        public static event Action onLeftMouseButtonUp;

        public static event Action onRightMouseButtonUp;

        public static event Action onScroll;

        /// <summary>
        /// Filled on first use by IsLogInUse.
        /// </summary>
        private NotificationHistoryPanel notificationHistoryPanel;

        /// <summary>
        /// Guarded by the static flag, so this runs once; an empty or null saved string leaves the
        /// asset's default bindings.
        /// </summary>
        private void InitializeKeybindOverrides()
        {
            if (!InitialzedBindingOverrides)
            {
                string s = CurrentSettings.ReadCurrentRebinds();

                if (!string.IsNullOrEmpty(s))
                {
                    playerInput.actions.LoadBindingOverridesFromJson(s);
                }

                // Runs after the saved overrides have been loaded into the asset; the component is
                // optional and skipped when absent.
                MouseButtonSwap mouseButtonSwap = GetComponent<MouseButtonSwap>();
                if (mouseButtonSwap != null)
                {
                    mouseButtonSwap.Initialize();
                }

                InitialzedBindingOverrides = true;
            }
        }

        /// <summary>
        /// Enables the General, Player and UI maps and attaches handlers; each subscription has a
        /// matching removal in RemoveInputActions, so adding or changing one means changing both.
        /// </summary>
        private void InitializeInputActions()
        {
            #region General

            playerInput.onControlsChanged += OnControlsChanged;
            // Seeds the shared scheme from the component; later switches arrive through
            // OnControlsChanged.
            CurrentControlScheme = playerInput.currentControlScheme;

            PreventRebindDuplicates = preventRebindDuplicates;
            InitializeKeybindOverrides();

            CurrentSettings.cursorBehaviourChangeEvent += UpdateCursorBehaviour;

            GetInputActionMap(InputActionMapHelper.General.ToString()).Enable();

            // LeftMouseButton and RightMouseButton also get Input_MouseButtonDown and
            // Input_MouseButtonUp in the Player section, so one press runs both handlers.
            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).performed += Input_LeftMouseButtonDown;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).performed += Input_RightMouseButtonDown;

            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).canceled += Input_LeftMouseButtonUp;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).canceled += Input_RightMouseButtonUp;

            #endregion

            #region Player

            GetInputActionMap(InputActionMapHelper.Player.ToString()).Enable();

            // Build and Deselect react on canceled, i.e. when the button is released, not when it
            // is pressed.
            GetInputAction(InputActionHelper.Build.ToString()).canceled += Input_Build;
            GetInputAction(InputActionHelper.Deselect.ToString()).canceled += Input_Deselect;
            GetInputAction(InputActionHelper.PreviewRotate.ToString()).performed += Input_PreviewRotate;
            GetInputAction(InputActionHelper.PreviewCycleVariant.ToString()).performed += Input_PreviewCycleVariant;
            GetInputAction(InputActionHelper.Console.ToString()).performed += Input_Console;

            // started records where the drag begins as soon as the button goes down; canceled ends
            // both drag flags.
            GetInputAction(InputActionHelper.CameraClickMove.ToString()).started += Input_CameraClickMoveStarted;
            GetInputAction(InputActionHelper.CameraClickMove.ToString()).canceled += Input_CameraClickMoveCanceled;
            GetInputAction(InputActionHelper.UpgradeKeep.ToString()).performed += Input_UpgradeKeep;
            GetInputAction(InputActionHelper.ToggleDeckSelection.ToString()).performed += Input_ToggleDeckSelection;
            GetInputAction(InputActionHelper.Recycle.ToString()).performed += Input_ToggleRecycling;

            GetInputAction(InputActionHelper.UseOption1.ToString()).performed += Input_UseOption1;
            GetInputAction(InputActionHelper.UseOption2.ToString()).performed += Input_UseOption2;
            GetInputAction(InputActionHelper.UseOption3.ToString()).performed += Input_UseOption3;
            GetInputAction(InputActionHelper.UseOption4.ToString()).performed += Input_UseOption4;
            GetInputAction(InputActionHelper.UseOption5.ToString()).performed += Input_UseOption5;
            GetInputAction(InputActionHelper.UseOption6.ToString()).performed += Input_UseOption6;
            GetInputAction(InputActionHelper.UseOption7.ToString()).performed += Input_UseOption7;
            GetInputAction(InputActionHelper.UseOption8.ToString()).performed += Input_UseOption8;
            GetInputAction(InputActionHelper.UseOption9.ToString()).performed += Input_UseOption9;
            GetInputAction(InputActionHelper.UseOption10.ToString()).performed += Input_UseOption10;

            GetInputAction(InputActionHelper.Log.ToString()).performed += Input_ToggleLog;
            GetInputAction(InputActionHelper.ResetCamera.ToString()).performed += Input_ResetCamera;
            GetInputAction(InputActionHelper.ToggleGrid.ToString()).performed += Input_ToggleGrid;

            // Each overlay action toggles its overlay on performed and again on canceled, so
            // releasing it flips the overlay back.
            GetInputAction(InputActionHelper.ToggleCellState.ToString()).performed += Input_ToggleCellStateHold;
            GetInputAction(InputActionHelper.ToggleCellState.ToString()).canceled += Input_ToggleCellStateCancel;
            GetInputAction(InputActionHelper.ToggleResources.ToString()).performed += Input_ToggleResourcesHold;
            GetInputAction(InputActionHelper.ToggleResources.ToString()).canceled += Input_ToggleResourcesCancel;

            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).performed += Input_MouseButtonDown;
            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).canceled += Input_MouseButtonUp;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).performed += Input_MouseButtonDown;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).canceled += Input_MouseButtonUp;

            #endregion

            #region UI

            GetInputActionMap(InputActionMapHelper.UI.ToString()).Enable();
            GetInputAction(InputActionHelper.Click.ToString()).performed += Input_Click;
            GetInputAction(InputActionHelper.Cancel.ToString()).performed += Input_Cancel;
            GetInputAction(InputActionHelper.Submit.ToString()).performed += Input_Submit;
            GetInputAction(InputActionHelper.Navigate.ToString()).performed += Input_Navigate;
            GetInputAction(InputActionHelper.HideNotification.ToString()).performed += Input_HideNotification;
            // Both handlers run on each performed of HideNotification, in the order they were
            // added.
            GetInputAction(InputActionHelper.HideNotification.ToString()).performed += Input_HideNotificationFilters;

            GetInputAction(InputActionHelper.HideUI.ToString()).performed += Input_HideUI;

            #endregion
        }

        /// <summary>
        /// Removes exactly the handlers added in InitializeInputActions and the settings and
        /// controls subscriptions; the action maps are left enabled.
        /// </summary>
        private void RemoveInputActions()
        {
            if (playerInput == null)
            {
                return;
            }

            CurrentSettings.cursorBehaviourChangeEvent -= UpdateCursorBehaviour;
            playerInput.onControlsChanged -= OnControlsChanged;

            #region General

            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).performed -= Input_LeftMouseButtonDown;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).performed -= Input_RightMouseButtonDown;

            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).canceled -= Input_LeftMouseButtonUp;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).canceled -= Input_RightMouseButtonUp;

            #endregion

            #region Player

            GetInputAction(InputActionHelper.Build.ToString()).canceled -= Input_Build;
            GetInputAction(InputActionHelper.Deselect.ToString()).canceled -= Input_Deselect;
            GetInputAction(InputActionHelper.PreviewRotate.ToString()).performed -= Input_PreviewRotate;
            GetInputAction(InputActionHelper.PreviewCycleVariant.ToString()).performed -= Input_PreviewCycleVariant;
            GetInputAction(InputActionHelper.Console.ToString()).performed -= Input_Console;

            GetInputAction(InputActionHelper.CameraClickMove.ToString()).started -= Input_CameraClickMoveStarted;
            GetInputAction(InputActionHelper.CameraClickMove.ToString()).canceled -= Input_CameraClickMoveCanceled;
            GetInputAction(InputActionHelper.UpgradeKeep.ToString()).performed -= Input_UpgradeKeep;
            GetInputAction(InputActionHelper.ToggleDeckSelection.ToString()).performed -= Input_ToggleDeckSelection;
            GetInputAction(InputActionHelper.Recycle.ToString()).performed -= Input_ToggleRecycling;

            GetInputAction(InputActionHelper.UseOption1.ToString()).performed -= Input_UseOption1;
            GetInputAction(InputActionHelper.UseOption2.ToString()).performed -= Input_UseOption2;
            GetInputAction(InputActionHelper.UseOption3.ToString()).performed -= Input_UseOption3;
            GetInputAction(InputActionHelper.UseOption4.ToString()).performed -= Input_UseOption4;
            GetInputAction(InputActionHelper.UseOption5.ToString()).performed -= Input_UseOption5;
            GetInputAction(InputActionHelper.UseOption6.ToString()).performed -= Input_UseOption6;
            GetInputAction(InputActionHelper.UseOption7.ToString()).performed -= Input_UseOption7;
            GetInputAction(InputActionHelper.UseOption8.ToString()).performed -= Input_UseOption8;
            GetInputAction(InputActionHelper.UseOption9.ToString()).performed -= Input_UseOption9;
            GetInputAction(InputActionHelper.UseOption10.ToString()).performed -= Input_UseOption10;

            GetInputAction(InputActionHelper.Log.ToString()).performed -= Input_ToggleLog;
            GetInputAction(InputActionHelper.ResetCamera.ToString()).performed -= Input_ResetCamera;
            GetInputAction(InputActionHelper.ToggleGrid.ToString()).performed -= Input_ToggleGrid;

            GetInputAction(InputActionHelper.ToggleCellState.ToString()).performed -= Input_ToggleCellStateHold;
            GetInputAction(InputActionHelper.ToggleCellState.ToString()).canceled -= Input_ToggleCellStateCancel;
            GetInputAction(InputActionHelper.ToggleResources.ToString()).performed -= Input_ToggleResourcesHold;
            GetInputAction(InputActionHelper.ToggleResources.ToString()).canceled -= Input_ToggleResourcesCancel;

            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).performed -= Input_MouseButtonDown;
            GetInputAction(InputActionHelper.LeftMouseButton.ToString()).canceled -= Input_MouseButtonUp;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).performed -= Input_MouseButtonDown;
            GetInputAction(InputActionHelper.RightMouseButton.ToString()).canceled -= Input_MouseButtonUp;

            #endregion

            #region UI

            GetInputAction(InputActionHelper.Click.ToString()).performed -= Input_Click;
            GetInputAction(InputActionHelper.Cancel.ToString()).performed -= Input_Cancel;
            GetInputAction(InputActionHelper.Submit.ToString()).performed -= Input_Submit;
            GetInputAction(InputActionHelper.Navigate.ToString()).performed -= Input_Navigate;
            GetInputAction(InputActionHelper.HideNotification.ToString()).performed -= Input_HideNotification;
            GetInputAction(InputActionHelper.HideNotification.ToString()).performed -= Input_HideNotificationFilters;

            GetInputAction(InputActionHelper.HideUI.ToString()).performed -= Input_HideUI;

            #endregion
        }

        #endregion

        #region Handle Inputs

        /// <summary>
        /// Example: edge scrolling toggled on (1), saved speed 1.0 and multiplier 0.5 give 0.5 per
        /// frame per edge; toggled off (0) gives 0, which turns edge scrolling off without a
        /// separate check.
        /// </summary>
        private void UpdateCursorBehaviour()
        {
            int edgeScrolling = CurrentSettings.ReadCurrentEdgeScrollingToggled();
            float speed = CurrentSettings.ReadCurrentEdgeScrollingValue();
            edgeScrollingSpeed = edgeScrolling * speed * edgeScrollingMultiplier;

            // Confined keeps the cursor inside the game window; otherwise the cursor moves freely.
            Cursor.lockState = CurrentSettings.ReadCurrentCursorLockedAsBoolean()
                ? CursorLockMode.Confined
                : CursorLockMode.None;
        }

        /// <summary>
        /// Picks the cell under the cursor and shows or hides the building preview for it; needs a
        /// running game.
        /// </summary>
        private void HandleInput(Vector2 mousePosition)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            // With UI under the pointer or the log in use, the preview is hidden with true and
            // currentHexCell keeps its previous value.
            if (isPointerOverGameObject || IsLogInUse)
            {
                Game.currentGame.HidePreview(true);
                return;
            }

            // When CurrentMouse is set its position replaces the mouse action's value passed in.
            if (CurrentMouse != null)
            {
                mousePosition = CurrentMouse.position.ReadValue();
            }

            Ray inputRay = Camera.ScreenPointToRay(mousePosition);

            // Cleared before the raycast so a miss leaves no cell; on a miss the preview is not
            // touched.
            currentHexCell = null;
            if (Physics.Raycast(inputRay, out RaycastHit hit, float.PositiveInfinity, layerMask))
            {
                // GetCell's result is used without a null check, so it must return a cell for
                // every terrain or water hit point.
                currentHexCell = Game.currentGame.hexGrid.GetCell(hit.point);

                if (!currentHexCell.IsGhostCell)
                {
                    Game.currentGame.ShowOrHideCurrentPreview(currentHexCell);
                }
                else
                {
                    // Ghost cells hide the preview with false, unlike the UI case above, which
                    // passes true.
                    Game.currentGame.HidePreview(false);
                }
            }
        }

        /// <summary>
        /// IsMoving is cleared every frame before MoveCamera; zoom, rotation and drag rotation are
        /// skipped while the camera is resetting, but panning still runs.
        /// </summary>
        private void HandleCamera(Vector2 mousePosition)
        {
            HexMapcamera.IsMoving = false;
            MoveCamera(mousePosition);

            if (!HexMapcamera.IsResetting)
            {
                ZoomCamera();
                RotateCamera();
                CameraClickRotation();
            }
        }

        /// <summary>
        /// Combines damped keyboard or stick movement with edge scrolling and map dragging and
        /// applies it to the map camera; the returned direction is the normalized raw input.
        /// </summary>
        private Vector2 MoveCamera(Vector2 mousePosition)
        {
            // While a gamepad holds click-rotate the stick tilts the camera in
            // CameraClickRotation, so panning stops and smoothedCamMovement keeps last frame's
            // value.
            if (GamepadIsCameraTilting())
            {
                return Vector2.zero;
            }

            Vector2 inputMoviment = cameraMove.action.ReadValue<Vector2>();
            // Normalizing keeps diagonals from moving faster: (1, 1) becomes about (0.707, 0.707);
            // a zero input stays zero.
            Vector2 keyboardMovement = inputMoviment.normalized;

            if (debugLogs && !keyboardMovement.Equals(Vector2.zero))
            {
                Debug.LogFormat("INPUT: Cam Movement {0}", keyboardMovement);
            }

            // A fresh zero velocity is passed on every call, so no velocity carries between
            // frames; only smoothedCamMovement does.
            Vector2 velocity = Vector2.zero;
            smoothedCamMovement = Vector2.SmoothDamp(smoothedCamMovement, keyboardMovement, ref velocity, smoothCamSpeed);

            smoothedCamMovement *= moveMapSpeed;

            // Keyboard and mouse use the real cursor and edgeSize; the gamepad path reads the
            // virtual mouse and GamepadCursor's padding, both of which must exist when
            // gamepadEdgeScrolling is on.
            if (CurrentControlScheme == KeyboardMouseScheme)
            {
                smoothedCamMovement += CalculateEdgeScrolling(mousePosition, edgeSize) +
                                       CalculateClickMovement(mousePosition);
            }
            else if (CurrentControlScheme == GamepadScheme && gamepadEdgeScrolling)
            {
                mousePosition = CurrentMouse.position.ReadValue();
                smoothedCamMovement +=
                    CalculateEdgeScrolling(mousePosition, GamepadCursor.Instance.EdgeScrollPadding) +
                    CalculateClickMovement(mousePosition);
            }

            // Only the two known schemes apply the movement; a scheme matching neither leaves the
            // camera where it is.
            if (CurrentControlScheme == KeyboardMouseScheme ||
                CurrentControlScheme == GamepadScheme && cameraClickRotate.action.ReadValue<float>() != 1)
            {
                HexMapcamera.AdjustPosition(smoothedCamMovement);
            }

            return keyboardMovement;
        }

        /// <summary>
        /// Example: a zoom y of 120 with mouseZoomSpeed 0.001 adjusts zoom by 0.12; under a gamepad
        /// a y of 1 with gamepadZoomSpeed 1 adjusts by 1.
        /// </summary>
        private bool ZoomCamera()
        {
            Vector2 zoom = cameraZoom.action.ReadValue<Vector2>();

            if (CurrentControlScheme == KeyboardMouseScheme)
            {
                HexMapcamera.AdjustZoom(zoom.y * mouseZoomSpeed, true);
            }
            else
            {
                HexMapcamera.AdjustZoom(zoom.y * gamepadZoomSpeed, true);
            }

            return zoom.y != 0;
        }


        /// <summary>
        /// Keyboard and mouse always rotate; a gamepad rotates only when no game is running or the
        /// game has no building preview.
        /// </summary>
        private bool RotateCamera()
        {
            float rotate = cameraRotate.action.ReadValue<float>();

            if (CurrentControlScheme == KeyboardMouseScheme)
            {
                HexMapcamera.AdjustRotation(rotate * cameraRotationSpeed);
            }
            else if (CurrentControlScheme == GamepadScheme && (Game.currentGame == null || !Game.currentGame.HasBuildingPreview))
            {
                HexMapcamera.AdjustRotation(rotate * cameraRotationSpeed);
            }

            return rotate != 0;
        }

        /// <summary>
        /// Acts only while click-rotate reads exactly 1: x of the movement turns the camera and y
        /// changes its angle.
        /// </summary>
        private bool CameraClickRotation()
        {
            float clickRotate = cameraClickRotate.action.ReadValue<float>();

            if (clickRotate == 1)
            {
                Vector2 movement = Vector2.zero;
                // On gamepad the stick feeds rotation, which is why MoveCamera stops panning in
                // this state; with mouse the per-frame mouse delta is used.
                if (IsGamepad)
                {
                    movement = cameraMove.action.ReadValue<Vector2>();
                }
                else
                {
                    movement = mouseMovement.action.ReadValue<Vector2>();
                }

                // Example: with the default 0.1, keyboard and mouse use 0.1 per unit of mouse
                // delta, any other scheme 1.0 per unit of stick.
                var speed = CurrentControlScheme == KeyboardMouseScheme
                    ? cameraRotationClickSpeed
                    : cameraRotationClickSpeed * 10;

                HexMapcamera.AdjustRotation(movement.x * speed);
                HexMapcamera.AdjustAngle(movement.y * speed);
            }

            return clickRotate == 1;
        }

        /// <summary>
        /// True only for a gamepad with click-rotate reading exactly 1; partial trigger values
        /// count as not tilting.
        /// </summary>
        private bool GamepadIsCameraTilting()
        {
            if (cameraClickRotate.action.ReadValue<float>() == 1 && IsGamepad)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns zero while the drag button is held; otherwise each axis adds at most one edge.
        /// Example: width 1920 and padding 10, x at 1915 gives +edgeScrollingSpeed, x at 5 gives
        /// minus it, x at 960 gives 0; a corner moves on both axes.
        /// </summary>
        private Vector2 CalculateEdgeScrolling(Vector2 mousePosition, float padding)
        {
            Vector2 movement = new Vector2();

            if (!clickMovementActivated)
            {
                if (mousePosition.x > Screen.width - padding)
                {
                    movement.x += edgeScrollingSpeed;
                }
                else if (mousePosition.x < padding)
                {
                    movement.x -= edgeScrollingSpeed;
                }

                if (mousePosition.y > Screen.height - padding)
                {
                    movement.y += edgeScrollingSpeed;
                }
                else if (mousePosition.y < padding)
                {
                    movement.y -= edgeScrollingSpeed;
                }
            }

            return movement;
        }

        /// <summary>
        /// Returns the drag step for this frame, only while the drag button is held and reads
        /// exactly 1.
        /// </summary>
        private Vector2 CalculateClickMovement(Vector2 mousePosition)
        {
            Vector2 movement = new Vector2();

            float clickMoveActive = cameraClickMove.action.ReadValue<float>();

            if (clickMovementActivated && clickMoveActive == 1)
            {
                // A grab value of zero is treated as not loaded and refreshed from saved settings
                // before it is used.
                if (CurrentSettings.currentMapGrabValue == 0)
                {
                    CurrentSettings.SetMapGrabValue(CurrentSettings
                        .ReadCurrentMapGrabValue());
                }

                // The 0.1-pixel threshold keeps a click without movement from counting as a drag,
                // which would also block Deselect.
                if (Vector3.Distance(clickMovementStartPosition, mousePosition) > 0.1f)
                {
                    clickMovementActive = true;
                }

                if (clickMovementActive)
                {
                    // Delta mouse position
                    movement.x = (clickMovementStartPosition.x - mousePosition.x) *
                                 mouseMoveMapSpeed *
                                 CurrentSettings.currentMapGrabValue;
                    movement.y = (clickMovementStartPosition.y - mousePosition.y) *
                                 mouseMoveMapSpeed *
                                 CurrentSettings.currentMapGrabValue;
                    // Moving the start to the cursor makes the next frame measure only new
                    // movement instead of the total since the press.
                    clickMovementStartPosition = mousePosition;

                    if (debugLogs)
                    {
                        Debug.LogFormat("INPUT: CalculateClickMovement {0}  - {1} = {2}", mousePosition, mousePosition,
                            movement);
                    }
                }
            }

            return movement;
        }

        #endregion

        #region Callbacks / Events

        /// <summary>
        /// Each mouse button callback only logs and forwards to its static event, with no game or
        /// UI checks.
        /// </summary>
        private void Input_LeftMouseButtonDown(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: LeftMouseButtonDown\n{0}", context);
            }

            onLeftMouseButtonDown?.Invoke();
        }

        private void Input_RightMouseButtonDown(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: RightMouseButtonDown\n{0}", context);
            }

            onRightMouseButtonDown?.Invoke();
        }

        private void Input_LeftMouseButtonUp(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: LeftMouseButtonUp\n{0}", context);
            }

            onLeftMouseButtonUp?.Invoke();
        }

        private void Input_RightMouseButtonUp(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: RightMouseButtonUp\n{0}", context);
            }

            onRightMouseButtonUp?.Invoke();
        }

        /// <summary>
        /// Needs a running game, keyboard actions enabled, no UI under the pointer and the log not
        /// in use.
        /// </summary>
        private void Input_Build(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Build\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            if (isPointerOverGameObject || IsLogInUse)
            {
                return;
            }

            // currentHexCell can be null here when the latest raycast missed.
            Game.currentGame.TryBuild(currentHexCell);
        }

        private void Input_Deselect(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Deselect\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            // Ignored after the map has been dragged more than 0.1 pixels and before
            // CameraClickMove is canceled.
            if (clickMovementActive)
            {
                return;
            }

            Game.currentGame.DeselectPreview(currentHexCell);
        }

        private void Input_PreviewRotate(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: PreviewRotate\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            if (Game.currentGame.HasBuildingPreview)
            {
                // The cast truncates toward zero: 1.0 gives 1, -1.0 gives -1, and 0.9 gives 0.
                int input = (int) context.ReadValue<float>();
                Game.currentGame.RotatePreview(input);
            }
        }

        private void Input_PreviewCycleVariant(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: PreviewCycleVariant\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            if (Game.currentGame.HasBuildingPreview)
            {
                Game.currentGame.CycleVariantInPreview();
            }
        }

        private void Input_Console(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Console\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            // Only needs a running game; keyboard actions being disabled does not block the
            // console toggle.
            Game.currentGame.gameMenu.ToggleNextConsoleView();
        }

        private void Input_CameraClickMoveStarted(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: CameraClickMove - started\n{0}", context);
            }

            clickMovementActivated = true;
            // Takes the start from the mouse position action, whatever the scheme.
            clickMovementStartPosition = mousePositionReference.action.ReadValue<Vector2>();
        }

        private void Input_CameraClickMoveCanceled(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: CameraClickMove - canceled\n{0}", context);
            }

            // Clears both flags at once, so the next press starts a new drag that again has to
            // pass the 0.1-pixel threshold.
            clickMovementActivated = clickMovementActive = false;
        }

        private void Input_UpgradeKeep(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UpgradeKeep - performed\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            // The keep upgrade is ignored unless the menu reports its keep button as active.
            if (!Game.currentGame.gameMenu.IsKeepButtonActive())
            {
                return;
            }

            Game.currentGame.TriggerNewDeckChoice();
        }

        private void Input_ToggleRecycling(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_ToggleRecycling - performed\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            Game.currentGame.TryRecycleCurrent();
        }

        private void Input_ToggleDeckSelection(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_ToggleDeckSelection - performed\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            Game.currentGame.gameMenu.DeckButtonPanelSelect();
        }

        /// <summary>
        /// UseOption1 to UseOption10 pass indices 0 to 9 to OptionSelection.
        /// </summary>
        private void Input_UseOption1(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption1 - performed\n{0}", context);
            }

            OptionSelection(0);
        }

        private void Input_UseOption2(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption2 - performed\n{0}", context);
            }

            OptionSelection(1);
        }

        private void Input_UseOption3(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption3 - performed\n{0}", context);
            }

            OptionSelection(2);
        }

        private void Input_UseOption4(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption4 - performed\n{0}", context);
            }

            OptionSelection(3);
        }

        private void Input_UseOption5(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption5 - performed\n{0}", context);
            }

            OptionSelection(4);
        }

        private void Input_UseOption6(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption6 - performed\n{0}", context);
            }

            OptionSelection(5);
        }

        private void Input_UseOption7(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption7 - performed\n{0}", context);
            }

            OptionSelection(6);
        }

        private void Input_UseOption8(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption8 - performed\n{0}", context);
            }

            OptionSelection(7);
        }

        private void Input_UseOption9(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption9 - performed\n{0}", context);
            }

            OptionSelection(8);
        }

        private void Input_UseOption10(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_UseOption10 - performed\n{0}", context);
            }

            OptionSelection(9);
        }

        /// <summary>
        /// Picks the deck at this index while deck selection is open; otherwise selects the
        /// building card at this sorted index if one exists, doing nothing when the game is over or
        /// keyboard actions are disabled.
        /// </summary>
        private void OptionSelection(int index)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.isOver)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            // Deck selection takes priority: while it is open the same key chooses a deck and no
            // card is selected.
            if (Game.currentGame.gameMenu.IsDeckSelectionActive())
            {
                Game.currentGame.gameMenu.SelectDeck(index);
                return;
            }

            CardButton cardButton = Game.currentGame.gameMenu.GetBuildingCardButtonBySortedIndex(index);
            if (cardButton != null)
            {
                // Tooltips are hidden before the card is selected.
                TooltipPanel.Instance.HideTooltip(null);
                Game.currentGame.gameMenu.HideWorldTooltip();
                cardButton.SelectCard();
            }
        }

        /// <summary>
        /// Needs a running game and keyboard actions enabled before toggling the notification
        /// panel.
        /// </summary>
        private void Input_ToggleLog(InputAction.CallbackContext context)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Input_ToggleLog - performed\n{0}", context);
            }

            Game.currentGame.gameMenu.ToggleNotificationPanel();
        }

        /// <summary>
        /// Only in menu or editor scenes; under gamepad the virtual mouse position replaces the
        /// action's value, so CurrentMouse must be set.
        /// </summary>
        private void Input_MouseButtonDown(InputAction.CallbackContext context)
        {
            if (IsMainMenu || IsEditorScene)
            {
                mouseDownPressed = true;

                MouseDownPosition = mousePositionReference.action.ReadValue<Vector2>();

                if (IsGamepad)
                {
                    MouseDownPosition = CurrentMouse.position.ReadValue();
                }
            }
        }

        /// <summary>
        /// Clears both the press and the drag flag, so the next press must again move past 0.1
        /// pixels to count as a drag.
        /// </summary>
        private void Input_MouseButtonUp(InputAction.CallbackContext context)
        {
            if (IsMainMenu || IsEditorScene)
            {
                mouseDownPressed = IsMouseDown = false;
            }
        }

        /// <summary>
        /// Flips the building spots overlay on performed; the canceled handler below flips it
        /// again.
        /// </summary>
        private void Input_ToggleCellStateHold(InputAction.CallbackContext context)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            MapOverlayManager.ToggleOverlay(MapOverlayManager.OverlayType.BuildingSpots);
        }

        private void Input_ToggleCellStateCancel(InputAction.CallbackContext context)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            MapOverlayManager.ToggleOverlay(MapOverlayManager.OverlayType.BuildingSpots);
        }

        /// <summary>
        /// Flips the resources overlay on performed; the canceled handler below flips it again.
        /// </summary>
        private void Input_ToggleResourcesHold(InputAction.CallbackContext context)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            MapOverlayManager.ToggleOverlay(MapOverlayManager.OverlayType.Resources);
        }

        private void Input_ToggleResourcesCancel(InputAction.CallbackContext context)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            MapOverlayManager.ToggleOverlay(MapOverlayManager.OverlayType.Resources);
        }

        /// <summary>
        /// Unlike the two hold overlays, the grid toggles only on performed and stays as set after
        /// release.
        /// </summary>
        private void Input_ToggleGrid(InputAction.CallbackContext context)
        {
            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            MapOverlayManager.ToggleOverlay(MapOverlayManager.OverlayType.Grid);
        }

        /// <summary>
        /// Forwards every UI click to the game menu while a game is running.
        /// </summary>
        private void Input_Click(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Click\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            Game.currentGame.gameMenu.OnClick();
        }

        /// <summary>
        /// Ignored while rebinding; otherwise the preview is deselected first and then the menu
        /// handles escape.
        /// </summary>
        private void Input_Cancel(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Cancel\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (IsRebinding)
            {
                return;
            }

            Game.currentGame.DeselectPreview(currentHexCell);
            Game.currentGame.gameMenu.OnEsc();
        }

        /// <summary>
        /// Submit only does something while the console is open, where it processes the typed
        /// input.
        /// </summary>
        private void Input_Submit(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Submit\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (IsConsoleActive)
            {
                Game.currentGame.gameMenu.ProcessConsoleInput();
            }
        }

        /// <summary>
        /// Matches exact unit vectors only, so diagonal or partial stick values fall through every
        /// branch; up and down step through console history, left and right only log.
        /// </summary>
        private void Input_Navigate(InputAction.CallbackContext context)
        {
            Vector2 value = context.ReadValue<Vector2>();

            if (value == Vector2.up)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - up\n{0}", context);
                }

                if (Game.currentGame == null)
                {
                    return;
                }

                if (IsConsoleActive)
                {
                    Game.currentGame.gameMenu.NavigateTroughConsoleHistory(ConsoleHistoryNavigation.prev);
                }
            }
            else if (value == Vector2.down)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - down\n{0}", context);
                }

                if (Game.currentGame == null)
                {
                    return;
                }

                if (IsConsoleActive)
                {
                    Game.currentGame.gameMenu.NavigateTroughConsoleHistory(ConsoleHistoryNavigation.next);
                }
            }
            else if (value == Vector2.left)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - left\n{0}", context);
                }
            }
            else if (value == Vector2.right)
            {
                if (debugLogs)
                {
                    Debug.LogFormat("INPUT: Navigate - right\n{0}", context);
                }
            }
        }

        /// <summary>
        /// Needs a running game and keyboard actions enabled.
        /// </summary>
        private void Input_HideNotification(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Hide Notification\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            Game.currentGame.gameMenu.OnHideNotification();
        }

        private void Input_HideNotificationFilters(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Hide Notification Filters\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            Game.currentGame.gameMenu.OnHideNotificationFilters();
        }

        /// <summary>
        /// Blocked by disabled keyboard actions, the console, the save/load panel or the escape
        /// menu, so the UI cannot be hidden while one of these is open.
        /// </summary>
        private void Input_HideUI(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Hide UI\n{0}", context);
            }

            if (Game.currentGame == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            if (IsConsoleActive)
            {
                return;
            }

            if (IsSaveLoadPanelActive)
            {
                return;
            }

            if (IsEscapeMenuActive)
            {
                return;
            }

            Game.currentGame.gameMenu.ToggleShowAllUIElements();
        }

        /// <summary>
        /// Needs only a map camera, not a running game, so it also works in scenes without
        /// Game.currentGame; the same panel checks as HideUI apply.
        /// </summary>
        private void Input_ResetCamera(InputAction.CallbackContext context)
        {
            if (debugLogs)
            {
                Debug.LogFormat("INPUT: Reset Camera \n{0}", context);
            }

            if (SelviNia.Map.HexMapCamera._hexMapCamera == null)
            {
                return;
            }

            if (CurrentSettings.keyboardActionsDisabled)
            {
                return;
            }

            if (IsConsoleActive)
            {
                return;
            }

            if (IsSaveLoadPanelActive)
            {
                return;
            }

            if (IsEscapeMenuActive)
            {
                return;
            }

            SelviNia.Map.HexMapCamera._hexMapCamera.ResetCamera();
        }

        #endregion
    }
}
