// Stand-in for the Input System package: the InputSystem entry point, controls and the mouse. Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    // There is no hardware. Input comes from these calls (the start and tests use them):
    //   PerformAction(name, value)     performs the enabled actions of that name ("Map/Action" also works)
    //   SetControlValue(path, value)   sets a control ("<Mouse>/position") and drives the actions bound to it
    //   SimulateControlPress(path)     a key press: completes a pending rebinding, else press+release of the bound actions
    public static class InputSystem
    {
        private static readonly List<WeakReference<InputActionMap>> s_Maps = new List<WeakReference<InputActionMap>>();
        private static readonly Dictionary<string, object> s_ControlValues = new Dictionary<string, object>();

        public static event Action<object, InputActionChange> onActionChange;

        // Control values are input state: EngineLoop.Reset forgets them.
        static InputSystem()
        {
            EngineLoop.OnReset += () => s_ControlValues.Clear();
        }

        internal static void NotifyActionChange(object actionOrMapOrAsset, InputActionChange change)
        {
            onActionChange?.Invoke(actionOrMapOrAsset, change);
        }

        internal static void RegisterMap(InputActionMap map)
        {
            s_Maps.Add(new WeakReference<InputActionMap>(map));
        }

        // Maps of destroyed assets are dropped.
        internal static List<InputActionMap> LiveMaps()
        {
            var result = new List<InputActionMap>();
            for (var i = s_Maps.Count - 1; i >= 0; --i)
            {
                if (!s_Maps[i].TryGetTarget(out var map) || (!ReferenceEquals(map.m_Asset, null) && map.m_Asset == null))
                {
                    s_Maps.RemoveAt(i);
                    continue;
                }
                result.Add(map);
            }
            result.Reverse();
            return result;
        }

        // Drives every enabled action of that name in every live map. value null = press and release;
        // a non-zero value starts/performs and holds the action; a zero value ("0", "0,0", false) cancels it.
        // Strings are read as the action's control type ("1.5", "3,4", "true"). Returns the number of actions driven.
        public static int PerformAction(string actionName, object value = null)
        {
            var actions = LiveMaps().SelectMany(m => m.actionList).Where(a => a.enabled && a.BindsName(actionName)).ToList();
            foreach (var action in actions)
            {
                action.Drive(value);
                StoreBoundControlValues(action, action.ConvertInput(value));
            }
            return actions.Count;
        }

        // Sets the value of a control and drives the enabled actions that have a binding on it.
        // A part of a composite drives its action with the part's direction (up/down/left/right,
        // positive/negative) while the value is non-zero.
        public static int SetControlValue(string controlPath, object value)
        {
            StoreControlValue(controlPath, value);
            var count = 0;
            foreach (var map in LiveMaps())
            {
                var bindings = map.bindings;
                for (var i = 0; i < bindings.Count; ++i)
                {
                    var binding = bindings[i];
                    if (binding.isComposite || !ControlPaths.Matches(binding.effectivePath, controlPath))
                        continue;
                    var action = map.GetActionOf(binding);
                    if (action == null || !action.enabled)
                        continue;
                    var driven = value ?? 0f;
                    if (binding.isPartOfComposite)
                        driven = InputValues.IsActuated(action.ConvertInput(driven)) ? CompositePartValue(binding.name) : 0f;
                    action.Drive(driven);
                    ++count;
                }
            }
            return count;
        }

        // A key press. A pending rebinding operation takes it first; otherwise the bound actions are
        // pressed and released.
        public static bool SimulateControlPress(string controlPath)
        {
            if (InputActionRebindingExtensions.RebindingOperation.DeliverPress(controlPath))
                return true;
            var count = SetControlValue(controlPath, 1f);
            SetControlValue(controlPath, 0f);
            return count > 0;
        }

        private const string MousePositionKey = "mouse/position";

        internal static object GetControlValue(string controlPath)
        {
            var key = ControlPaths.Canonical(controlPath);
            if (key == MousePositionKey)
                return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            s_ControlValues.TryGetValue(key, out var value);
            return value;
        }

        private static void StoreBoundControlValues(InputAction action, object value)
        {
            if (value == null)
                return;
            foreach (var binding in action.bindings)
                if (!binding.isComposite && !binding.isPartOfComposite && !string.IsNullOrEmpty(binding.effectivePath))
                    StoreControlValue(binding.effectivePath, value);
        }

        // The mouse position is also the engine's Input.mousePosition.
        private static void StoreControlValue(string controlPath, object value)
        {
            var key = ControlPaths.Canonical(controlPath);
            s_ControlValues[key] = value;
            if (key == MousePositionKey && value is Vector2 position)
                Input.SetMousePosition(new Vector3(position.x, position.y, 0f));
        }

        private static object CompositePartValue(string partName)
        {
            switch (partName?.ToLowerInvariant())
            {
                case "up": return new Vector2(0f, 1f);
                case "down": return new Vector2(0f, -1f);
                case "left": return new Vector2(-1f, 0f);
                case "right": return new Vector2(1f, 0f);
                case "negative": return -1f;
                default: return 1f;
            }
        }
    }

    public class InputControl
    {
        internal InputControl(string path)
        {
            ControlPaths.Split(path, out var device, out var control);
            this.path = "/" + device + "/" + control;
        }

        // "/Keyboard/escape"
        public string path { get; }
        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string path) : base(path) { }

        public TValue ReadValue() => InputValues.Convert<TValue>(InputSystem.GetControlValue(path));
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string path) : base(path) { }
    }

    public abstract class InputDevice
    {
    }

    // The one mouse. Its position is the control "<Mouse>/position", kept as the engine's
    // Input.mousePosition (set by Input.SetMousePosition, SetControlValue or an action bound to it).
    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control("<Mouse>/position");
    }
}
