/*
 * Reads the Windows swapped-mouse-button setting through GetSystemMetrics. It then either mirrors
 * that setting in the Unity input bindings or only records it in a flag. Initialize picks the
 * path: with unityInvert, Restore first clears any left/right button overrides, and then Swap
 * crosses the buttons if the system reports a swap. Without unityInvert, only
 * PlayerInput.MouseButtonSwapped is set. Restore must come before Swap because Swap skips bindings
 * that already have overrides. Both methods work on the PlayerInput component on the same
 * GameObject.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelviNia.Gameplay
{
    public class MouseButtonSwap : MonoBehaviour
    {
        [DllImport("User32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int index);

        // Constants from https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getsystemmetrics
        // 23: swapped
        private static string LMBPath = "<Mouse>/leftButton";
        private static string RMBPath = "<Mouse>/rightButton";

        [SerializeField, Tooltip("Inverts the unity inputs. If false only sets if buttons are swapped.")] private bool unityInvert;

        /// <summary>
        /// Cases: unityInvert true with a metric of 1 runs Restore then Swap. unityInvert true with
        /// any other value runs only Restore, which undoes an earlier swap. unityInvert false
        /// leaves the bindings alone and sets the flag only when the metric is 1; nothing here sets
        /// it back to false.
        /// </summary>
        public void Initialize()
        {
            if (unityInvert && GetSystemMetrics(23) == 1)
            {
                Restore();
                Swap();
            }
            else if (unityInvert)
            {
                Restore();
            }
            else if (GetSystemMetrics(23) == 1)
            {
                PlayerInput.MouseButtonSwapped = true;
            }
        }

        public void Restore()
        {
            Debug.LogFormat("INPUT MOUSE BUTTONS: Restore");

            var playerInput = GetComponent<UnityEngine.InputSystem.PlayerInput>();
            foreach (var map in playerInput.actions.actionMaps)
            {
                for (var i = 0; i < map.bindings.Count; i++)
                {
                    // Only overrides whose path is exactly the left or right button path are
                    // removed, so rebinds to other controls stay in place.
                    if (!map.bindings[i].hasOverrides)
                        continue;
                    if (map.bindings[i].overridePath != LMBPath && map.bindings[i].overridePath != RMBPath)
                        continue;

                    RemoveBinding(map, map.bindings[i]);
                }
            }
        }

        public void Swap()
        {
            Debug.LogFormat("INPUT MOUSE BUTTONS: Swap mouse buttons");

            var playerInput = GetComponent<UnityEngine.InputSystem.PlayerInput>();
            foreach (var map in playerInput.actions.actionMaps)
            {
                for (var i = 0; i < map.bindings.Count; i++)
                {
                    // A binding whose default is the left button gets a right-button override, and
                    // the reverse. Because the loop skips bindings that have overrides, each
                    // binding is changed at most once per call.
                    if(map.bindings[i].effectivePath == LMBPath && !map.bindings[i].hasOverrides)
                    {
                        map.ApplyBindingOverride(i, new InputBinding() { overridePath = RMBPath });
                    }
                    else if(map.bindings[i].effectivePath == RMBPath && !map.bindings[i].hasOverrides)
                    {
                        map.ApplyBindingOverride(i, new InputBinding() { overridePath = LMBPath });
                    }
                }
            }
        }

        private void RemoveBinding(InputActionMap map, InputBinding inputBinding)
        {
            // Fix for the UI action map, cannot remove only single Bindings, need to reset the whole action.
            if (map.name == "UI")
            {
                map.FindAction(inputBinding.action).RemoveAllBindingOverrides();
            }
            else
            {
                // Outside the UI map, only the override that matches this binding is removed, and
                // the action's other overrides are kept.
                map.FindAction(inputBinding.action).RemoveBindingOverride(inputBinding);
            }
        }
    }
}
