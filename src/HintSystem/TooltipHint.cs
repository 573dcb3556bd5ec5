/*
 * Hint shown in the shared tooltip, placed at the UI anchor registered for its element type, with
 * that anchor highlighted while the hint is up. Completion removes the highlight and hides the
 * tooltip before the base class records the hint and moves the queue on.
 */
using UnityEngine;

namespace SelviNia.HintSystem
{
    public class TooltipHint : Hint
    {
        [SerializeField] private string titleLocaID = string.Empty;
        [SerializeField] private string textLocaID = string.Empty;
        [Header("Tooltip Event")]
        [SerializeField] [Tooltip("This type defines the position from the overlay where the tooltip will appear.")] private UIReferenceHelper.UiElementType uiElementType;
        [SerializeField] private Sprite optionalSprite;
        [SerializeField] private bool showDontShowToggle;

        public bool ButtonState { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            // With no condition of its own to complete it, the hint is completed by its continue
            // button.
            ButtonState = gameEventTriggers.Length == 0;
            
            this.onTrigger += TriggerAction;

            onInitializationComplete?.Invoke();
        }

        /// <summary>
        /// If the type is not registered, both lookups fall back to the DefaultCenter anchor.
        /// </summary>
        private void TriggerAction()
        {
            GlobalHintManager.ShowTooltip(titleLocaID, textLocaID, GlobalHintManager.GetUIReferenceHelperByType(uiElementType).GetRectTransform.position, hintDirection, optionalSprite, ButtonState, hideGameMenuWhileActive, showDontShowToggle);
            GlobalHintManager.GetUIReferenceHelperByType(uiElementType).CreateHighlight();
        }

        /// <summary>
        /// Cleanup runs before the base call, because the base triggers the next hint; hiding
        /// afterwards could hide a tooltip the next hint had just shown.
        /// </summary>
        protected override void OnCompleteHint()
        {
            GlobalHintManager.GetUIReferenceHelperByType(uiElementType).RemoveHighlight();
            GlobalHintManager.HideTooltip();
            
            base.OnCompleteHint();
        }
    }
}
