/*
 * Gives the standard Toggle the same extras that ExtendedButton gives a Button: extra graphics
 * with their own tint, sprite or animation transitions, and GameObject lists switched by selection
 * state. DoStateTransition runs the Toggle's base transition and then walks the extra entries. For
 * each entry it picks the colour, sprite and trigger for the new state and applies the one the
 * entry's mode asks for. Finally it sets each listed GameObject active when the state matches,
 * flipped by its invert flag. Toggle itself handles the isOn checkmark graphic, and nothing here
 * touches it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class ExtendedToggle : Toggle
    {
        /// <summary>
        /// Settings for each entry: a target graphic, its transition mode, and colour, sprite and
        /// trigger values for each selection state.
        /// </summary>
        [System.Serializable]
        private struct AdditionalButtonTransition
        {
            public Graphic graphic;
            public Transition transition;
            public ColorBlock colors;
            public SpriteState spriteState;
            public AnimationTriggers animationTriggers;
        }
        
        [Header("EXTENSIONS")]
        [SerializeField] bool doAdditionalStateTransions = true;
        [SerializeField] List<AdditionalButtonTransition> additionalButtonTransitions = new();
        [SerializeField] List<GameObject> activateOnStateNormal = new List<GameObject>();
        [SerializeField] List<GameObject> activateOnStateHighlighted = new List<GameObject>();
        [SerializeField] List<GameObject> activateOnStatePressed = new List<GameObject>();
        [SerializeField] List<GameObject> activateOnStateSelected = new List<GameObject>();
        [SerializeField] List<GameObject> activateOnStateDisabled = new List<GameObject>();
        [SerializeField] bool invertOnStateNormal;
        [SerializeField] bool invertOnStateHighlighted;
        [SerializeField] bool invertOnStatePressed;
        [SerializeField] bool invertOnStateSelected;
        [SerializeField] bool invertOnStateDisabled;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // The Toggle's own transition is applied before any extra entry.
            base.DoStateTransition(state, instant);
            
            if (doAdditionalStateTransions)
            {
                foreach (var transition in additionalButtonTransitions)
                {
                    // This is tested for each entry. While the toggle is inactive in the hierarchy
                    // the entries are skipped, but the activate lists below still run.
                    if (gameObject.activeInHierarchy)
                    {
                        Color tintColor;
                        Sprite transitionSprite;
                        string triggerName;

                        switch (state)
                        {
                            case SelectionState.Normal:
                                tintColor = transition.colors.normalColor;
                                // Normal has no sprite, so the override is cleared and the Image
                                // falls back to its assigned sprite.
                                transitionSprite = null;
                                triggerName = transition.animationTriggers.normalTrigger;
                                break;
                            case SelectionState.Highlighted:
                                tintColor = transition.colors.highlightedColor;
                                transitionSprite = transition.spriteState.highlightedSprite;
                                triggerName = transition.animationTriggers.highlightedTrigger;
                                break;
                            case SelectionState.Pressed:
                                tintColor = transition.colors.pressedColor;
                                transitionSprite = transition.spriteState.pressedSprite;
                                triggerName = transition.animationTriggers.pressedTrigger;
                                break;
                            case SelectionState.Selected:
                                tintColor = transition.colors.selectedColor;
                                transitionSprite = transition.spriteState.selectedSprite;
                                triggerName = transition.animationTriggers.selectedTrigger;
                                break;
                            case SelectionState.Disabled:
                                tintColor = transition.colors.disabledColor;
                                transitionSprite = transition.spriteState.disabledSprite;
                                triggerName = transition.animationTriggers.disabledTrigger;
                                break;
                            // Any other state yields black, a null sprite and an empty trigger
                            // name, which TriggerAnimation ignores.
                            default:
                                tintColor = Color.black;
                                transitionSprite = null;
                                triggerName = string.Empty;
                                break;
                        }

                        // An entry whose mode is None falls through every case and changes
                        // nothing.
                        switch (transition.transition)
                        {
                            case Transition.ColorTint:
                                // The multiplier scales all four channels; for example,
                                // pressedColor (0.4, 0.4, 0.4, 1) × 2.5 = (1, 1, 1, 2.5).
                                StartColorTween(transition.graphic, tintColor * transition.colors.colorMultiplier, instant);
                                break;
                            case Transition.SpriteSwap:
                                DoSpriteSwap(transition.graphic, transitionSprite);
                                break;
                            case Transition.Animation:
                                TriggerAnimation(transition.graphic, triggerName);
                                break;
                        }
                    }
                }
            }

            // Reached every time, even with doAdditionalStateTransions off.
            ActivateGameObjects(state);
        }

        void StartColorTween(Graphic graphic, Color targetColor, bool instant)
        {
            if (graphic == null)
            {
                return;
            }

            // Every entry uses the toggle's own fadeDuration, or 0 when the transition is instant.
            // Time scale is ignored and alpha is included in the fade.
            graphic.CrossFadeColor(targetColor, instant ? 0.0f : colors.fadeDuration, true, true);
        }

        void DoSpriteSwap(Graphic graphic, Sprite newSprite)
        {
            if (graphic != null)
            {
                
                (graphic as Image).overrideSprite = newSprite;
            }
        }

        void TriggerAnimation(Graphic graphic, string triggername)
        {
            var animator = graphic != null ? graphic.GetComponent<Animator>() : null;
            
            // Does nothing unless the graphic has an active, enabled Animator with bound playables
            // and the trigger name is not empty.
            if (animator != null && animator.isActiveAndEnabled && animator.hasBoundPlayables && !string.IsNullOrEmpty(triggername))
            {
                // The names reset here come from the toggle's own animationTriggers, not from the
                // entry's; the entry's trigger is set afterwards.
                animator.ResetTrigger(animationTriggers.normalTrigger);
                animator.ResetTrigger(animationTriggers.highlightedTrigger);
                animator.ResetTrigger(animationTriggers.pressedTrigger);
                animator.ResetTrigger(animationTriggers.selectedTrigger);
                animator.ResetTrigger(animationTriggers.disabledTrigger);
                animator.SetTrigger(triggername);
            }
        }

        /// <summary>
        /// The lists are processed in the order Normal, Highlighted, Pressed, Selected, Disabled,
        /// so an object in more than one list keeps the value from the later list. Example: an
        /// object in activateOnStateSelected with invertOnStateSelected set is active in Normal and
        /// Highlighted and inactive in Selected.
        /// </summary>
        void ActivateGameObjects(SelectionState state)
        {
            foreach (var go in activateOnStateNormal)
            {
                var value = state == SelectionState.Normal;
                value = invertOnStateNormal ? !value : value;
                go.SetActive(value);
            }
            
            foreach (var go in activateOnStateHighlighted)
            {
                var value = state == SelectionState.Highlighted;
                value = invertOnStateHighlighted ? !value : value;
                go.SetActive(value);
            }
            
            foreach (var go in activateOnStatePressed)
            {
                var value = state == SelectionState.Pressed;
                value = invertOnStatePressed ? !value : value;
                go.SetActive(value);
            }
            
            foreach (var go in activateOnStateSelected)
            {
                var value = state == SelectionState.Selected;
                value = invertOnStateSelected ? !value : value;
                go.SetActive(value);
            }
            
            foreach (var go in activateOnStateDisabled)
            {
                var value = state == SelectionState.Disabled;
                value = invertOnStateDisabled ? !value : value;
                go.SetActive(value);
            }
        }
    }
}
