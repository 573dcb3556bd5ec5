/*
 * Drives one settings row that shows and rebinds a single binding of an Input System action,
 * picked by an action reference plus a binding ID. UpdateBindingDisplay builds the shown text,
 * using localized names from LocaDB keyed by the lowercased binding path and falling back to the
 * Input System display string. Property setters, overrides, resets and rebind callbacks all end by
 * calling it. StartInteractiveRebind runs one RebindingOperation, or a chain of them through a
 * composite's parts, and the static PlayerInput.IsRebinding flag blocks a second rebind. Enabled
 * rows register in a static list so one shared onActionChange handler can redraw every affected
 * row.
 */
using System;
using System.Collections.Generic;
using SelviNia.Audio;
using SelviNia.Loca;
using SelviNia.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    public class RebindActionUI : MonoBehaviour
    {
        /// <summary>
        /// Setting the reference refreshes both the action name label and the binding text.
        /// </summary>
        public InputActionReference ActionReference
        {
            get => actionReference;
            set
            {
                actionReference = value;
                UpdateActionLabel();
                UpdateBindingDisplay();
            }
        }

        /// <summary>
        /// The ID is the binding's GUID as text; setting it redraws the binding text.
        /// </summary>
        public string BindingId
        {
            get => bindingId;
            set
            {
                bindingId = value;
                UpdateBindingDisplay();
            }
        }

        public InputBinding.DisplayStringOptions DisplayStringOptions
        {
            get => displayStringOptions;
            set
            {
                displayStringOptions = value;
                UpdateBindingDisplay();
            }
        }

        public TextMeshProUGUI ActionLabel
        {
            get => actionLabel;
            set
            {
                actionLabel = value;
                UpdateActionLabel();
            }
        }
        public TextMeshProUGUI BindingText
        {
            get => bindingText;
            set
            {
                bindingText = value;
                UpdateBindingDisplay();
            }
        }
        /// <summary>
        /// The prompt and overlay setters refresh nothing; these fields are read only when a rebind
        /// starts.
        /// </summary>
        public TextMeshProUGUI RebindPrompt
        {
            get => rebindText;
            set => rebindText = value;
        }

        public GameObject RebindOverlay
        {
            get => rebindOverlay;
            set => rebindOverlay = value;
        }

        /// <summary>
        /// Created on first access so listeners can be added even when none was serialized;
        /// UpdateBindingDisplay invokes the field directly and so skips it while it is still null.
        /// </summary>
        public UpdateBindingUIEvent GetUpdateBindingUIEvent
        {
            get
            {
                if (updateBindingUIEvent == null)
                    updateBindingUIEvent = new UpdateBindingUIEvent();
                return updateBindingUIEvent;
            }
        }

        /// <summary>
        /// Event that is triggered when an interactive rebind is being initiated. This can be
        /// used, for example, to implement custom UI behavior while a rebind is in progress.
        /// It can also be used to further customize the rebind.
        /// </summary>
        public InteractiveRebindEvent GetStartRebindEvent
        {
            get
            {
                if (rebindStartEvent == null)
                    rebindStartEvent = new InteractiveRebindEvent();
                return rebindStartEvent;
            }
        }

        /// <summary>
        /// Event that is triggered when an interactive rebind is complete or has been aborted.
        /// </summary>
        public InteractiveRebindEvent GetStopRebindEvent
        {
            get
            {
                if (rebindStopEvent == null)
                    rebindStopEvent = new InteractiveRebindEvent();
                return rebindStopEvent;
            }
        }

        /// <summary>
        /// Null while no rebind runs; CleanUp and OnDisable reset it.
        /// </summary>
        public InputActionRebindingExtensions.RebindingOperation GetOngoingRebind => rebindOperation;
        public Image GetActionImage => icon;

        /// <summary>
        /// Add BindingOverride to action
        /// </summary>
        /// <param name="bindingPath">Path of the current binding</param>
        public void AddBindingOverride(string bindingPath)
        {
            // When the action or binding cannot be resolved, no override is applied, but the
            // display is still refreshed.
            if (ResolveActionAndBinding(out var action, out var bindingIndex))
            {
                action.ApplyBindingOverride(bindingIndex, bindingPath);
            }

            UpdateBindingDisplay();
        }

        public int GetBindingIndex()
        {
            // new Guid throws on an empty or malformed ID. The result is -1 when no binding has
            // this ID, and the two methods below index the bindings with it directly, so the ID
            // must match a binding.
            var bindingId = new Guid(this.bindingId);
            return actionReference.action.bindings.IndexOf(x => x.id == bindingId);
        }

        public string GetBindingPath()
        {
            // effectivePath is the override path when one is set, otherwise the default path.
            return actionReference.action.bindings[GetBindingIndex()].effectivePath;
        }

        /// <summary>
        /// Only this binding's own entry is checked, not the parts that follow a composite.
        /// </summary>
        public bool HasOverride()
        {
            if (actionReference.action.bindings[GetBindingIndex()].hasOverrides)
                return true;
            else
                return false;
        }

        public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
        {
            // bindingIndex stays -1 on every failing path.
            bindingIndex = -1;

            action = actionReference?.action;
            if (action == null)
                return false;

            // An empty ID fails silently; an ID that is not found in the action is logged as an
            // error.
            if (string.IsNullOrEmpty(this.bindingId))
                return false;

            // Look up binding.
            var bindingId = new Guid(this.bindingId);
            bindingIndex = action.bindings.IndexOf(x => x.id == bindingId);
            if (bindingIndex == -1)
            {
                Debug.LogError($"Cannot find binding with ID '{bindingId}' on '{action}'", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refresh the displayed binding
        /// </summary>
        public void UpdateBindingDisplay()
        {
            // deviceLayoutName and controlPath stay null unless the Input System display string is
            // used, and they reach listeners as they are.
            var displayString = string.Empty;
            var deviceLayoutName = default(string);
            var controlPath = default(string);

            // Get display string from action.
            var action = actionReference?.action;
            if (action != null)
            {
                // This compares strings, not parsed GUIDs, so bindingId matches only in the Guid
                // default form: lowercase with hyphens.
                var bindingIndex = action.bindings.IndexOf(x => x.id.ToString() == bindingId);
                if (bindingIndex != -1)
                {
                    // A plain binding shows its localized name when LocaDB has one, otherwise the
                    // Input System string.
                    if (!action.bindings[bindingIndex].isComposite)
                    {
                        if (!GetKeyLoca(action.bindings[bindingIndex], out displayString))
                        {
                            displayString = action.GetBindingDisplayString(
                            bindingIndex, out deviceLayoutName, out controlPath, displayStringOptions);
                        }
                    }
                    else
                    {
                        // Composite parts directly follow the composite entry, so the scan walks
                        // forward until the first binding that is not a part. Example: four parts
                        // with localized names W, A, S and D give "W/ A/ S/ D".
                        var tempIndex = bindingIndex + 1;

                        while (tempIndex < action.bindings.Count)
                        {
                            if (!action.bindings[tempIndex].isPartOfComposite)
                                break;

                            if (!string.IsNullOrEmpty(displayString))
                                displayString += $"/ ";

                            if (GetKeyLoca(action.bindings[tempIndex], out var locaDBKey))
                            {
                                displayString += $"{locaDBKey}";
                            }
                            else
                            {
                                // If any part has no localized name, the parts gathered so far are
                                // discarded. The Input System string for the whole composite is
                                // used instead, with the unassigned key replaced by its localized
                                // text.
                                displayString = action.GetBindingDisplayString(
                                bindingIndex, out deviceLayoutName, out controlPath, displayStringOptions);
                                displayString = displayString.Replace(keybindUnassigned, LocaDB.Get(keybindUnassigned, CurrentSettings.currentLanguage));
                                break;
                            }
                            tempIndex++;
                        }
                    }
                }
            }

            // Set on label (if any).
            if (bindingText != null)
            {
                bindingText.text = displayString;
            }

            // Give listeners a chance to configure UI in response.
            updateBindingUIEvent?.Invoke(this, displayString, deviceLayoutName, controlPath);
            // Shows the gamepad cursor again; PerformInteractiveRebind hides it when it swaps the
            // icon for the text.
            GamepadCursor.ShowCursor(true);
        }

        /// <summary>
        /// Returns true with the localized name when LocaDB has an entry for the binding's
        /// lowercased path; a result equal to the key counts as no entry. An empty path is looked
        /// up as the unassigned key. Example: an override of "&lt;Keyboard&gt;/Space" is looked up
        /// as "&lt;keyboard&gt;/space".
        /// </summary>
        bool GetKeyLoca(InputBinding binding, out string value)
        {
            string locaKey = string.Empty;

            // With mouse buttons swapped, the other button's path is looked up, so a left-button
            // binding is shown under the right-button name.
            if (!InvertMouseKeybind(binding, out locaKey))
            {
                if (binding.hasOverrides)
                {
                    locaKey = binding.overridePath;

                }
                else
                {
                    locaKey = binding.effectivePath;
                }
            }

            locaKey = locaKey.ToLower();

            if (locaKey == "" || string.IsNullOrEmpty(locaKey))
            {
                locaKey = keybindUnassigned;
            }

            value = LocaDB.Get(locaKey, CurrentSettings.currentLanguage);
            if (value == locaKey)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives the opposite mouse button's path only when PlayerInput.MouseButtonSwapped is set
        /// and the binding's effective or override path is one of the two buttons; otherwise value
        /// stays empty and the result is false.
        /// </summary>
        private bool InvertMouseKeybind(InputBinding binding, out string value)
        {
            value = string.Empty;
            if (PlayerInput.MouseButtonSwapped)
            {
                if (binding.effectivePath == LMBPath || binding.overridePath == LMBPath)
                {
                    value = RMBPath;
                    return true;
                }
                else if (binding.effectivePath == RMBPath || binding.overridePath == RMBPath)
                {
                    value = LMBPath;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reset action binding to default
        /// </summary>
        public void ResetToDefault()
        {
            // Nothing happens when the binding cannot be resolved.
            if (!ResolveActionAndBinding(out var action, out var bindingIndex))
                return;

            // If it's a composite, we need to remove overrides from part bindings
            if (action.bindings[bindingIndex].isComposite)
            {
                // Composite parts carry the actual paths, so each following part loses its
                // override; the loop stops at the first binding that is not a part.
                for (var i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; ++i)
                    action.RemoveBindingOverride(i);
            }
            else
            {
                action.RemoveBindingOverride(bindingIndex);
            }

            UpdateBindingDisplay();
        }

        /// <summary>
        /// Start interactive rebinding operation
        /// </summary>
        public void StartInteractiveRebind()
        {
            // The flag is static and shared by every row, so only one rebind runs at a time across
            // all rows.
            if (PlayerInput.IsRebinding) return;

            if (!ResolveActionAndBinding(out var action, out var bindingIndex))
                return;

            // If the binding is a composite, we need to rebind each part in turn.
            if (action.bindings[bindingIndex].isComposite)
            {
                // A composite with no parts after it starts no rebind.
                var firstPartIndex = bindingIndex + 1;
                if (firstPartIndex < action.bindings.Count && action.bindings[firstPartIndex].isPartOfComposite)
                    PerformInteractiveRebind(action, firstPartIndex, true);
            }
            else
            {
                PerformInteractiveRebind(action, bindingIndex);
            }
        }

        /// <summary>
        /// allCompositeParts marks a chain through a composite: each completed part starts the
        /// rebind of the next index, until the next binding is not a part.
        /// </summary>
        private void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts = false)
        {
            rebindOperation?.Cancel(); // Will null out m_RebindOperation.

            // Start rebind.
            action.Disable();

            // The action is disabled just above, as interactive rebinding requires. OnCancel and
            // OnComplete enable it again, and CleanUp clears this flag.
            PlayerInput.IsRebinding = true;

            rebindOperation = action.PerformInteractiveRebinding(bindingIndex)
                .WithCancelingThrough("does not work properly....")
                .OnPotentialMatch((InputActionRebindingExtensions.RebindingOperation operation) =>
                {
                    // Escape aborts instead of being bound; this runs the OnCancel handler below.
                    // With this callback set the operation does not complete by itself, so any
                    // other control completes it here.
                    if (operation.selectedControl.path == "/Keyboard/escape")
                    {
                        operation.Cancel();
                    }
                    else
                    {
                        operation.Complete();
                    }

                })

                .OnCancel(
                    operation =>
                    {
                        // Cancelling leaves the binding unchanged; this only restores the action,
                        // hides the overlay, redraws and releases the operation.
                        action.Enable();
                        rebindStopEvent?.Invoke(this, operation);
                        if (rebindOverlay != null)
                            rebindOverlay?.SetActive(false);
                        UpdateBindingDisplay();
                        CleanUp();
                    })
                .OnComplete(
                    operation =>
                    {
                        // On completion the order is: re-enable the action, hide the overlay,
                        // raise the stop event, retry on duplicates, handle Delete, redraw, then
                        // chain to the next composite part.
                        action.Enable();
                        if (rebindOverlay != null)
                            rebindOverlay?.SetActive(false);
                        rebindStopEvent?.Invoke(this, operation);

                        // If the new path is already used by another action in the map, or by an
                        // earlier part of this composite, the override is removed and the same
                        // index is rebound again. The player must then pick another control.
                        // CleanUp runs first, so the new operation starts with the field empty and
                        // the flag cleared.
                        if (PlayerInput.PreventRebindDuplicates)
                        {
                            if (CheckDuplicateBindings(action, bindingIndex, action.bindings[bindingIndex].isPartOfComposite))
                            {
                                action.RemoveBindingOverride(bindingIndex);
                                CleanUp();
                                PerformInteractiveRebind(action, bindingIndex, allCompositeParts);
                                return;
                            }
                        }
                        // Delete on a plain binding makes it unassigned: the override to Delete is
                        // removed and the unassigned key is applied as the path.
                        // AddBindingOverride resolves the row's own binding, which for a plain
                        // binding is this same index.
                        if (!allCompositeParts && operation.selectedControl.path == "/Keyboard/delete")
                        {
                            action.RemoveBindingOverride(bindingIndex);
                            AddBindingOverride(keybindUnassigned);
                        }

                        // Read before CleanUp, which disposes the operation.
                        string selectedPath = operation.selectedControl.path;
                        UpdateBindingDisplay();
                        CleanUp();

                        // If there's more composite parts we should bind, initiate a rebind
                        // for the next part.
                        if (allCompositeParts)
                        {
                            // In a composite, Delete is only recorded here; the part stays bound
                            // to Delete until the last part completes.
                            if (selectedPath == "/Keyboard/delete")
                            {
                                tempKeybinds.Add(new TempKeybind { bindingIndex = bindingIndex, path = keybindUnassigned });
                            }

                            var nextBindingIndex = bindingIndex + 1;
                            if (nextBindingIndex < action.bindings.Count && action.bindings[nextBindingIndex].isPartOfComposite)
                                PerformInteractiveRebind(action, nextBindingIndex, true);
                            else
                            {
                                // After the last part, each recorded part is set to the unassigned
                                // path, and the list is emptied for the next chain.
                                foreach (var binding in tempKeybinds)
                                {
                                    action.RemoveBindingOverride(binding.bindingIndex);
                                    action.ApplyBindingOverride(binding.bindingIndex, binding.path);
                                }
                                tempKeybinds.Clear();
                                UpdateBindingDisplay();

                            }
                        }
                    });
            // Exclude the configured controls from the rebind.
            foreach (var bindings in excludedButtons)
            {
                // Each entry is a control path pattern like those in the tooltip; matching
                // controls are ignored while listening.
                rebindOperation.WithControlsExcluding(bindings);
            }

            // Show overlay.
            if (rebindOverlay != null)
                rebindOverlay?.SetActive(true);

            // Show prompt
            if (rebindText != null)
            {
                // The prompt is the localized wait text, a space, then the binding's current
                // display string.
                var text = LocaDB.Get(waitForInputLocaID, CurrentSettings.currentLanguage) + " " + action.bindings[bindingIndex].ToDisplayString();
                rebindText.text = text;
            }
            // With no overlay and no prompt label, the wait prompt goes into the binding text
            // itself; UpdateBindingDisplay replaces it when the rebind ends.
            if (rebindOverlay == null && rebindText == null && bindingText.text != null)
            {
                bindingText.text = LocaDB.Get(waitForInputLocaID, CurrentSettings.currentLanguage) + " " + action.bindings[bindingIndex].ToDisplayString();
            }

            // A disabled binding text means the row shows an icon instead. If there is an icon, it
            // and the gamepad cursor are hidden, and the text is enabled for the rebind.
            if (!bindingText.enabled)
            {
                if (icon != null)
                {
                    icon.gameObject.SetActive(false);
                    GamepadCursor.ShowCursor(false);
                }
                bindingText.enabled = true;

            }
            // Give listeners a chance to act on the rebind starting.
            rebindStartEvent?.Invoke(this, rebindOperation);

            // Started after the start event, so listeners can still configure the operation.
            rebindOperation.Start();

            // Shared by the cancel, duplicate-retry and complete paths: it disposes and forgets
            // the operation and clears the global rebind flag.
            void CleanUp()
            {
                rebindOperation?.Dispose();
                rebindOperation = null;
                PlayerInput.IsRebinding = false;
            }
        }

        /// <summary>
        /// Returns true when a binding of another action in the same map has the same effective
        /// path. For a composite part, it also checks this action's bindings from index 1 up to the
        /// one before bindingIndex. Example: rebinding the part at index 3 checks indices 1 and 2.
        /// </summary>
        private bool CheckDuplicateBindings(InputAction action, int bindingIndex, bool allCompositeParts = false)
        {
            InputBinding newBinding = action.bindings[bindingIndex];
            foreach (InputBinding binding in action.actionMap.bindings)
            {
                // InputBinding.action holds the action name, so every binding of the action being
                // rebound is skipped in this loop.
                if (binding.action == newBinding.action)
                    continue;

                if (binding.effectivePath == newBinding.effectivePath)
                {
                    Debug.Log("Duplicate binding found: " + newBinding.effectivePath);
                    return true;
                }
            }

            if (allCompositeParts)
            {
                for (int i = 1; i < bindingIndex; i++)
                {
                    if (action.bindings[i].effectivePath == newBinding.effectivePath)
                    {
                        Debug.Log("Duplicate binding found: " + newBinding.effectivePath);
                        return true;
                    }
                }
            }

            return false;
        }

        protected void OnEnable()
        {
            // The static list holds every enabled row. Only the first one subscribes the shared
            // handler, so it runs once per change however many rows exist.
            if (rebindActionUIs == null)
            {
                rebindActionUIs = new List<RebindActionUI>();
            }
            rebindActionUIs.Add(this);
            if (rebindActionUIs.Count == 1)
            {
                InputSystem.onActionChange += OnActionChange;
            }
            UpdateActionLabel();
            UpdateBindingDisplay();
        }

        protected void OnDisable()
        {
            // A rebind still running is cancelled: OnCancel re-enables the action and clears IsRebinding.
            rebindOperation?.Cancel();
            rebindOperation?.Dispose();
            rebindOperation = null;
            rebindActionUIs.Remove(this);
            // The last row to disable unsubscribes and drops the list; the next OnEnable creates
            // it again.
            if (rebindActionUIs.Count == 0)
            {
                rebindActionUIs = null;
                InputSystem.onActionChange -= OnActionChange;
            }
        }

        /// <summary>
        /// The notifying object can be an action, a map or an asset, and the lines below derive the
        /// map and asset from whichever it is. Each registered row whose action is that action, or
        /// lies in that map or that asset, is redrawn.
        /// </summary>
        private static void OnActionChange(object obj, InputActionChange change)
        {
            // Only changes to bound controls, such as applied or removed overrides, cause a
            // redraw.
            if (change != InputActionChange.BoundControlsChanged)
                return;

            var action = obj as InputAction;
            var actionMap = action?.actionMap ?? obj as InputActionMap;
            var actionAsset = actionMap?.asset ?? obj as InputActionAsset;

            for (var i = 0; i < rebindActionUIs.Count; ++i)
            {
                var component = rebindActionUIs[i];
                var referencedAction = component.actionReference?.action;
                if (referencedAction == null)
                    continue;

                if (referencedAction == action ||
                    referencedAction.actionMap == actionMap ||
                    referencedAction.actionMap?.asset == actionAsset)
                    component.UpdateBindingDisplay();
            }
        }

        private void UpdateActionLabel()
        {
            if (actionLabel != null)
            {
                var action = actionReference?.action;
                // Shows the action's name, or clears the label when there is no action.
                actionLabel.text = action != null ? action.name : string.Empty;
            }
        }

        /// <summary>
        /// A composite part the player cleared with Delete, waiting to be set to unassigned once
        /// all parts are bound.
        /// </summary>
        public struct TempKeybind
        {
            public int bindingIndex;
            public string path;
        }

        /// <summary>
        /// Listeners receive the row, the display text, the device layout name and the control
        /// path.
        /// </summary>
        [System.Serializable]
        public class UpdateBindingUIEvent : UnityEvent<RebindActionUI, string, string, string>
        {
        }

        [System.Serializable]
        public class InteractiveRebindEvent : UnityEvent<RebindActionUI, InputActionRebindingExtensions.RebindingOperation>
        {
        }

        /// <summary>
        /// LocaDB key of the text shown while waiting for input.
        /// </summary>
        [SerializeField] private string waitForInputLocaID = "rebind_wait_for_input";
        /// <summary>
        /// Used both as a LocaDB key and as the override path written for an unassigned binding.
        /// </summary>
        private string keybindUnassigned = "keybind_unassigned";
        [Tooltip("Pattern: <Mouse>/leftButton; <Keyboard>/escape")]
        [SerializeField] private List<string> excludedButtons;
        [Tooltip("Reference to action that is to be rebound from the UI.")]
        [SerializeField] [FormerlySerializedAs("m_Action")] private InputActionReference actionReference;
        [SerializeField] [FormerlySerializedAs("m_BindingId")] private string bindingId;
        [SerializeField] [FormerlySerializedAs("m_DisplayStringOptions")] private InputBinding.DisplayStringOptions displayStringOptions;
        [Tooltip("Text label that will receive the name of the action. Optional. Set to None to have the " +
            "rebind UI not show a label for the action.")]
        [SerializeField] [FormerlySerializedAs("m_ActionLabel")] private TextMeshProUGUI actionLabel;
        [Tooltip("Text label that will receive the current, formatted binding string.")]
        [SerializeField] [FormerlySerializedAs("m_BindingText")] private TextMeshProUGUI bindingText;
        [Tooltip("Optional UI that will be shown while a rebind is in progress.")]
        [SerializeField] [FormerlySerializedAs("m_RebindOverlay")] private GameObject rebindOverlay;
        [Tooltip("Optional text label that will be updated with prompt for user input.")]
        [SerializeField] [FormerlySerializedAs("m_RebindText")] private TextMeshProUGUI rebindText;
        [Tooltip("Event that is triggered when the way the binding is display should be updated. This allows displaying " +
            "bindings in custom ways, e.g. using images instead of text.")]
        [SerializeField] [FormerlySerializedAs("m_UpdateBindingUIEvent")] private UpdateBindingUIEvent updateBindingUIEvent;
        [Tooltip("Event that is triggered when an interactive rebind is being initiated. This can be used, for example, " +
            "to implement custom UI behavior while a rebind is in progress. It can also be used to further customize the rebind.")]
        [SerializeField] [FormerlySerializedAs("m_RebindStartEvent")] private InteractiveRebindEvent rebindStartEvent;
        [Tooltip("Event that is triggered when an interactive rebind is complete or has been aborted.")]
        [SerializeField] [FormerlySerializedAs("m_RebindStopEvent")] private InteractiveRebindEvent rebindStopEvent;
        /// <summary>
        /// Optional image that a rebind hides when it enables the binding text.
        /// </summary>
        [SerializeField] private Image icon;
        private InputActionRebindingExtensions.RebindingOperation rebindOperation;
        /// <summary>
        /// Shared across all rows; null while no row is enabled.
        /// </summary>
        private static List<RebindActionUI> rebindActionUIs;
        /// <summary>
        /// Filled only during a composite rebind chain and cleared at its end.
        /// </summary>
        private List<TempKeybind> tempKeybinds = new();
        /// <summary>
        /// Paths compared by InvertMouseKeybind with a binding's effective and override paths.
        /// </summary>
        private const string LMBPath = "<Mouse>/leftButton";
        private const string RMBPath = "<Mouse>/rightButton";
    }
}
