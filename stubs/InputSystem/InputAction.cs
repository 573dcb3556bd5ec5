// Stand-in for the Input System package: actions, their phases and callback contexts. Not the real package.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    /// <summary>
    /// Only BoundControlsChanged exists here. The package's enum also has enable, disable, phase
    /// and BoundControlsAboutToChange changes.
    /// </summary>
    public enum InputActionChange
    {
        BoundControlsChanged
    }

    // An action of a map. It is driven by InputSystem.PerformAction / SetControlValue /
    // SimulateControlPress (there is no real device): a non-zero value starts and performs it, a
    // zero value cancels it; ReadValue gives the value held now.
    public sealed class InputAction
    {
        /// <summary>
        /// Offers only action, phase, ReadValue and ReadValueAsButton. The package's context also
        /// exposes the control, time, interaction and the started, performed and canceled flags.
        /// </summary>
        public struct CallbackContext
        {
            private readonly InputAction m_Action;
            private readonly InputActionPhase m_Phase;
            private readonly object m_Value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                m_Action = action;
                m_Phase = phase;
                m_Value = value;
            }

            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;

            /// <summary>
            /// This stub converts across types and gives default when it cannot. For example, a
            /// Vector2 read as float gives its magnitude, and "1,2" read as Vector2 parses to (1,
            /// 2). The package throws InvalidOperationException when TValue does not match the
            /// control's value type. The same holds for InputAction.ReadValue.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => InputValues.Convert<TValue>(m_Value);
            /// <summary>
            /// Any value above 0.0001 counts as pressed here, so a float 0.3 gives true. The
            /// package compares the value with the button press point, which defaults to 0.5.
            /// </summary>
            public bool ReadValueAsButton() => InputValues.IsActuated(m_Value);
        }

        private string m_Name;
        private string m_Id;
        private InputActionType m_Type;
        private string m_ExpectedControlType;
        internal InputActionMap m_ActionMap;
        private object m_Value;

        internal InputAction(string name, InputActionType type, string expectedControlType, string id)
        {
            m_Name = name;
            m_Type = type;
            m_ExpectedControlType = expectedControlType;
            m_Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
        }

        public string name => m_Name;
        internal string idString => m_Id;
        internal InputActionType type => m_Type;
        internal string expectedControlType => m_ExpectedControlType;
        public InputActionMap actionMap => m_ActionMap;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public ReadOnlyArray<InputBinding> bindings =>
            m_ActionMap == null ? new ReadOnlyArray<InputBinding>(new InputBinding[0]) : m_ActionMap.GetBindingsOf(this);

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            phase = InputActionPhase.Waiting;
        }

        // An action disabled while in progress is canceled first.
        public void Disable()
        {
            if (!enabled)
                return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                Cancel();
            enabled = false;
            phase = InputActionPhase.Disabled;
            m_Value = null;
        }

        public TValue ReadValue<TValue>() where TValue : struct => InputValues.Convert<TValue>(m_Value);

        public override string ToString()
        {
            return m_ActionMap != null ? m_ActionMap.name + "/" + m_Name : m_Name;
        }

        // --- Binding overrides (in the real package these are extension methods of
        // InputActionRebindingExtensions; the calls look the same).

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            m_ActionMap.SetOverride(ToMapIndex(bindingIndex), path);
            InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        public void RemoveBindingOverride(int bindingIndex)
        {
            ApplyBindingOverride(bindingIndex, (string)null);
        }

        // Removes the override of every binding of this action that the mask names (by id, else by path).
        public void RemoveBindingOverride(InputBinding bindingMask)
        {
            var list = bindings;
            var changed = false;
            for (var i = 0; i < list.Count; ++i)
            {
                var binding = list[i];
                var matches = bindingMask.id != Guid.Empty
                    ? binding.id == bindingMask.id
                    : bindingMask.path != null && binding.path == bindingMask.path;
                if (matches && binding.hasOverrides)
                {
                    m_ActionMap.SetOverride(ToMapIndex(i), null);
                    changed = true;
                }
            }
            if (changed)
                InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        public void RemoveAllBindingOverrides()
        {
            var list = bindings;
            for (var i = 0; i < list.Count; ++i)
                m_ActionMap.SetOverride(ToMapIndex(i), null);
            InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        // For a composite the parts are joined with "/"; deviceLayoutName and controlPath are
        // those of the binding itself (or of the first part of a composite).
        public string GetBindingDisplayString(int bindingIndex, out string deviceLayoutName, out string controlPath,
            InputBinding.DisplayStringOptions options = default)
        {
            var list = bindings;
            var binding = list[bindingIndex];
            if (binding.isComposite)
            {
                var parts = new List<string>();
                deviceLayoutName = null;
                controlPath = null;
                for (var i = bindingIndex + 1; i < list.Count && list[i].isPartOfComposite; ++i)
                {
                    if (deviceLayoutName == null)
                        ControlPaths.Split(list[i].effectivePath, out deviceLayoutName, out controlPath);
                    parts.Add(list[i].ToDisplayString(options));
                }
                return string.Join("/", parts);
            }
            var path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? binding.path : binding.effectivePath;
            ControlPaths.Split(path, out deviceLayoutName, out controlPath);
            return binding.ToDisplayString(options);
        }

        public InputActionRebindingExtensions.RebindingOperation PerformInteractiveRebinding(int bindingIndex = -1)
        {
            return new InputActionRebindingExtensions.RebindingOperation()
                .WithAction(this)
                .WithTargetBinding(bindingIndex)
                .WithCancelingThrough("<Keyboard>/escape");
        }

        internal int ToMapIndex(int bindingIndex)
        {
            return m_ActionMap.ToMapBindingIndex(this, bindingIndex);
        }

        // --- Driving.

        internal bool BindsName(string actionName)
        {
            if (string.Equals(actionName, m_Name, StringComparison.OrdinalIgnoreCase))
                return true;
            return m_ActionMap != null && string.Equals(actionName, m_ActionMap.name + "/" + m_Name, StringComparison.OrdinalIgnoreCase);
        }

        internal object ConvertInput(object value)
        {
            if (value is string text)
            {
                if (m_ExpectedControlType == "Vector2" || m_ExpectedControlType == "Stick" || m_ExpectedControlType == "Dpad")
                    return InputValues.Convert<Vector2>(text);
                if (bool.TryParse(text, out var flag))
                    return flag ? 1f : 0f;
                return InputValues.Convert<float>(text);
            }
            if (value is bool b)
                return b ? 1f : 0f;
            if (value is int || value is double || value is long)
                return Convert.ToSingle(value, CultureInfo.InvariantCulture);
            return value;
        }

        // Value null: press and release (started, performed, canceled) with the value 1.
        // Other value: a non-zero value starts (if waiting) and performs the action and is held;
        // a zero value cancels an action in progress. A pass-through action performs on every value.
        internal void Drive(object value)
        {
            if (!enabled)
                return;
            if (value == null)
            {
                Drive(1f);
                Drive(0f);
                return;
            }
            value = ConvertInput(value);
            var actuated = InputValues.IsActuated(value);
            if (m_Type == InputActionType.PassThrough)
            {
                m_Value = value;
                phase = InputActionPhase.Performed;
                performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed, value));
                return;
            }
            if (actuated)
            {
                m_Value = value;
                if (phase == InputActionPhase.Waiting)
                {
                    phase = InputActionPhase.Started;
                    started?.Invoke(new CallbackContext(this, InputActionPhase.Started, value));
                }
                if (!enabled)
                    return;
                phase = InputActionPhase.Performed;
                performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed, value));
            }
            else if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                m_Value = value;
                Cancel();
            }
            else
            {
                m_Value = null;
            }
        }

        private void Cancel()
        {
            var value = m_Value;
            m_Value = null;
            phase = InputActionPhase.Waiting;
            canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled, value));
        }
    }

    internal static class InputValues
    {
        public static bool IsActuated(object value)
        {
            switch (value)
            {
                case null: return false;
                case bool b: return b;
                case float f: return Math.Abs(f) > 0.0001f;
                case Vector2 v: return v.x != 0f || v.y != 0f;
                case Vector3 v3: return v3.x != 0f || v3.y != 0f || v3.z != 0f;
                case IConvertible c: return Math.Abs(c.ToDouble(CultureInfo.InvariantCulture)) > 0.0001;
                default: return true;
            }
        }

        public static TValue Convert<TValue>(object value) where TValue : struct
        {
            if (value == null)
                return default;
            if (value is TValue direct)
                return direct;
            object result = null;
            var target = typeof(TValue);
            if (target == typeof(Vector2))
            {
                if (value is string text)
                {
                    var parts = text.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    var x = parts.Length > 0 ? float.Parse(parts[0], CultureInfo.InvariantCulture) : 0f;
                    var y = parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 0f;
                    result = new Vector2(x, y);
                }
                else if (value is Vector3 v3)
                    result = new Vector2(v3.x, v3.y);
            }
            else if (target == typeof(bool))
            {
                result = value is string text ? (bool.TryParse(text, out var b) ? b : IsActuated(float.Parse(text, CultureInfo.InvariantCulture))) : IsActuated(value);
            }
            else if (value is bool flag && (target == typeof(float) || target == typeof(int) || target == typeof(double)))
            {
                result = System.Convert.ChangeType(flag ? 1 : 0, target, CultureInfo.InvariantCulture);
            }
            else if (value is Vector2 v && target == typeof(float))
            {
                result = v.magnitude;
            }
            else if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
            {
                result = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            return result is TValue typed ? typed : default;
        }
    }
}
