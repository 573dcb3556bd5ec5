/*
 * Stores input action references set in the inspector on one scene component and hands them out
 * through static getters, so other code can reach them without holding a reference to the
 * component. Every getter reads the single static instance that Awake assigns. Calls therefore
 * only work once this component's Awake has run.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelviNia.Gameplay
{
    public class InputActionReferencehelper : MonoBehaviour
    {

        [SerializeField] private InputActionReference mousePositionReference;
        [SerializeField] private InputActionReference mouseMovement;
        [SerializeField] private InputActionReference scroll;

        [SerializeField] private InputActionReference cameraMove;
        [SerializeField] private InputActionReference cameraZoom;
        [SerializeField] private InputActionReference cameraRotate;
        [SerializeField] private InputActionReference cameraClickRotate;
        [SerializeField] private InputActionReference cameraClickMove;

        /// <summary>
        /// Every static getter reads this field, and only Awake sets it, so if several components
        /// exist, the last one to wake replaces the earlier ones.
        /// </summary>
        static InputActionReferencehelper instance;
        void Awake()
        {
            instance = this;
        }

        public static InputActionReference GetScrollAction()
        {
            return instance.scroll;
        }

        public static InputActionReference GetmMousePositionReferenceAction()
        {
            return instance.mousePositionReference;
        }

        public static InputActionReference GetMouseMovementAction()
        {
            return instance.mouseMovement;
        }

        /// <summary>
        /// Returns the same scroll field as GetScrollAction. There is no separate field for the
        /// scroll wheel.
        /// </summary>
        public static InputActionReference GetMouseScrollWheelAction()
        {
            return instance.scroll;
        }

        public static InputActionReference GetCameraMoveAction()
        {
            return instance.cameraMove;
        }
        public static InputActionReference GetCameraZoomAction()
        {
            return instance.cameraZoom;
        }

        public static InputActionReference GetCameraRotate()
        {
            return instance.cameraRotate;
        }

        public static InputActionReference GetCameraClickRotate()
        {
            return instance.cameraClickRotate;
        }

        public static InputActionReference GetCameraClickMove()
        {
            return instance.cameraClickMove;
        }
    }
}
