/*
 * Wraps HintTooltipPanel with pause handling and the tutorial opt-out. Every show is hidden again
 * at once while the game is paused. SetPanelState remembers whether the panel was visible, so
 * unpausing restores only a tooltip that had been showing. The continue button and the don't-show
 * toggle meet in OnContinue, which either advances the hint queue or turns tutorial hints off.
 */
using SelviNia.Settings;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable
namespace SelviNia.HintSystem
{
    public class HintTooltipPanelHelper : MonoBehaviour
    {
        [SerializeField] private HintTooltipPanel tooltipPanel;
        /// <summary>
        /// Set from the toggle through SetTutorialToggleState; false means tutorial hints should be
        /// switched off at the next continue. HideTooltip resets it to true.
        /// </summary>
        private bool showTutorialHints = true;
        /// <summary>
        /// True when the panel was visible at the moment SetPanelState(false) hid it.
        /// </summary>
        private bool tempActiveState;

        public void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, bool buttonState = false)
        {
            tooltipPanel.ShowTooltip(titleLocaID, textLocaID, position, buttonState);

            if (CurrentSettings.isPaused)
            {
                SetPanelState(false);
            }
        }

        public void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, HintDirection hintDirection, bool buttonState = false, bool hideGameMenuWhileActive = false, bool dontShowToggleState = false)
        {
            tooltipPanel.ShowTooltip(titleLocaID, textLocaID, position, hintDirection, buttonState, hideGameMenuWhileActive, dontShowToggleState);
            
            if (CurrentSettings.isPaused)
            {
                SetPanelState(false);
            }
        }

        public void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, HintDirection hintDirection, Sprite sprite, bool buttonState = false, bool hideGameMenuWhileActive = false, bool dontShowToggleState = false)
        {
            tooltipPanel.ShowTooltip(titleLocaID, textLocaID, position, hintDirection, sprite, buttonState, hideGameMenuWhileActive, dontShowToggleState);
            
            if (CurrentSettings.isPaused)
            {
                SetPanelState(false);
            }
        }

        public void HideTooltip()
        {
            tempActiveState = false;
            showTutorialHints = true;
            tooltipPanel.HideTooltip();
        }

        /// <summary>
        /// With the toggle off, continuing disables the Tutorial type and clears every hint instead
        /// of advancing the queue.
        /// </summary>
        public void OnContinue()
        {
            if(!showTutorialHints)
            {
                SetTutorialState(false);
                return;
            }
            
            GlobalHintManager.OnContinue();
        }

        /// <summary>
        /// Clear also wipes the recorded hints, destroys all hint objects and hides the tooltip.
        /// </summary>
        public void SetTutorialState(bool state)
        {
            GlobalHintManager.SetHintTypeState(HintType.Tutorial, state);
            GlobalHintManager.Clear();
            showTutorialHints = false;
        }

        public void SetTutorialToggleState(bool state)
        {
            showTutorialHints = state;
        }

        /// <summary>
        /// Example: paused with a tooltip up, false sets tempActiveState and hides the panel, and a
        /// later true shows it again. If nothing was visible, tempActiveState stays false and true
        /// keeps the panel hidden. Only HideTooltip clears tempActiveState.
        /// </summary>
        public void SetPanelState(bool state)
        {
            if (state)
            {
                tooltipPanel.ActivateContent(state && tempActiveState, tryUseHook: true);
                return;
            }
            
            if (tooltipPanel.isActive)
            {
                tempActiveState = true;
            }
            
            tooltipPanel.ActivateContent(state, tryUseHook: true);
        }
    }
}
#pragma warning restore
