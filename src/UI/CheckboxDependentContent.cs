using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SelviNia.UI
{
    /// <summary>
    /// Drives the dependent content from the Toggle on this same GameObject.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class CheckboxDependentContent : InputDependentContent
    {
        Toggle checkbox;

        protected override void Awake()
        {
            base.Awake();

            checkbox = GetComponent<Toggle>();
        }

        protected override void Start()
        {
            base.Start();

            // The listener is added in Start, after base.Awake has stored the original colours, so
            // the first tint cannot be captured as an original.
            checkbox.onValueChanged.AddListener(ShowAndEnableContent);

            // Applies the toggle's current state once, because AddListener does not fire for the
            // existing value.
            ShowAndEnableContent(checkbox.isOn);
        }

        private void OnDestroy()
        {
            checkbox.onValueChanged.RemoveListener(ShowAndEnableContent);
        }

        protected override void ShowAndEnableContent(bool show = true)
        {
            base.ShowAndEnableContent(show);
        }
    }
}
