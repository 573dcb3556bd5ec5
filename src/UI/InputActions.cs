using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's action set wrapper, as the Input System generates it, in its plainest form: its own
/// copy of the project asset (Resources/InputActions) with the map that code names.
/// </summary>
public class InputActions
{
    public InputActionAsset asset { get; }

    public UIActions UI { get; }

    public InputActions()
    {
        asset = InputActionAsset.FromJson(Resources.Load<TextAsset>("InputActions").text);
        UI = new UIActions(asset.FindActionMap("UI", true));
    }

    public class UIActions
    {
        private readonly InputActionMap map;

        public UIActions(InputActionMap map)
        {
            this.map = map;
        }

        public InputAction Cancel => map.FindAction("Cancel", true);

        public void Enable()
        {
            map.Enable();
        }
    }
}
