// Stand-in for the Input System package: interactive rebinding. Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        // Waits, once started, for a control press (InputSystem.SimulateControlPress). The press
        // is ignored if excluded, cancels if it is the canceling control, else completes: the
        // override is applied to the target binding and OnComplete runs. With an OnPotentialMatch
        // callback the press is only offered to it, and the callback completes or cancels.
        public sealed class RebindingOperation : IDisposable
        {
            private static readonly List<RebindingOperation> s_Pending = new List<RebindingOperation>();

            // EngineLoop.Reset drops running operations (without callbacks).
            static RebindingOperation()
            {
                EngineLoop.OnReset += () => s_Pending.Clear();
            }

            private InputAction m_Action;
            private int m_BindingIndex = -1;
            private string m_CancelPath;
            private readonly List<string> m_Excluded = new List<string>();
            private Action<RebindingOperation> m_OnPotentialMatch;
            private Action<RebindingOperation> m_OnCancel;
            private Action<RebindingOperation> m_OnComplete;

            public InputAction action => m_Action;
            public InputControl selectedControl { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithAction(InputAction action)
            {
                m_Action = action;
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                m_BindingIndex = bindingIndex;
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                m_CancelPath = binding;
                return this;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                if (!string.IsNullOrEmpty(path))
                    m_Excluded.Add(path);
                return this;
            }

            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback)
            {
                m_OnPotentialMatch = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (started && !completed && !canceled)
                    return this;
                if (m_Action == null)
                    throw new InvalidOperationException("Must have an action to rebind");
                if (m_Action.enabled)
                    throw new InvalidOperationException($"Cannot rebind action '{m_Action}' while it is enabled");
                started = true;
                completed = false;
                canceled = false;
                selectedControl = null;
                s_Pending.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled)
                    return;
                canceled = true;
                s_Pending.Remove(this);
                m_OnCancel?.Invoke(this);
            }

            public void Complete()
            {
                if (!started || completed || canceled)
                    return;
                completed = true;
                s_Pending.Remove(this);
                if (selectedControl != null && m_BindingIndex >= 0)
                {
                    ControlPaths.Split(selectedControl.path, out var device, out var control);
                    m_Action.ApplyBindingOverride(m_BindingIndex, "<" + device + ">/" + control);
                }
                m_OnComplete?.Invoke(this);
            }

            public void Dispose()
            {
                s_Pending.Remove(this);
                m_OnPotentialMatch = null;
                m_OnCancel = null;
                m_OnComplete = null;
            }

            // Gives a press to the oldest running operation; false if none is waiting.
            internal static bool DeliverPress(string controlPath)
            {
                // Only the oldest pending operation is offered a press, and later ones wait until
                // it ends. In the real package, each started operation watches device input on its
                // own, so several running operations can all see the same press.
                var operation = s_Pending.FirstOrDefault();
                if (operation == null)
                    return false;
                if (operation.m_Excluded.Any(p => ControlPaths.Matches(p, controlPath)))
                    return true;
                if (ControlPaths.Matches(operation.m_CancelPath, controlPath))
                {
                    operation.Cancel();
                    return true;
                }
                operation.selectedControl = new InputControl(controlPath);
                if (operation.m_OnPotentialMatch != null)
                    operation.m_OnPotentialMatch(operation);
                else
                    operation.Complete();
                return true;
            }
        }
    }
}
