using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SelviNia.UI
{
    /// <summary>
    /// Shows the content while this GameObject is enabled and hides it while it is disabled.
    /// </summary>
    public class GameObjectDependentContent : InputDependentContent
    {
        [SerializeField] private bool invert;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// OnEnable runs before Start on the first activation; the colours are stored in Awake.
        /// </summary>
        private void OnEnable()
        {
            ShowAndEnableContent();
        }

        private void OnDisable()
        {
            ShowAndEnableContent(false);
        }

        protected override void ShowAndEnableContent(bool show = true)
        {
            // This flag combines with the base inverted flag; setting both cancels out.
            base.ShowAndEnableContent(invert ? !show : show);
        }
    }
}
