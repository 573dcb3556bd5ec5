/*
 * The visible tooltip panel. It sets a localized title and text, places itself at a screen
 * position, and shows the arrow matching the hint direction. It can also show an optional image,
 * the continue button and the don't-show toggle, and can hide the game menu's in-game panels while
 * open. The three ShowTooltip overloads chain from the most specific to the simplest, each doing
 * its own setup before delegating. HideTooltip undoes the arrows, toggle, content and menu hiding.
 */
using System;
using System.Collections.Generic;
using SelviNia.Loca;
using SelviNia.UI;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable
namespace SelviNia.HintSystem
{
    public class HintTooltipPanel : Panel
    {
        [SerializeField] private RectTransform tooltipRectTransform;
        [SerializeField] private RectTransform positionRectTransform;
        [SerializeField] private RectTransform textRectTransform;
        [SerializeField] private TMPLocalization titleLoca;
        [SerializeField] private TMPLocalization textLoca;
        [SerializeField] private Image optionalImage;
        [SerializeField] private GameObject continueButton;
        [SerializeField] [Range(0,1)] [Tooltip("Distance from mouse")] private float offset_X;
        [SerializeField] [Range(0,1)] [Tooltip("Pivot Alignment: Bottom == 1; Center == 0.5; Top == 0")] private float offset_Y;
        [SerializeField] private Toggle dontShowToggle;
        [SerializeField] private GameMenu gameMenu;

        /// <summary>
        /// Pairs an arrow object with the direction it stands for; filled in from the inspector.
        /// </summary>
        [Serializable]
        private class HintArrowDirection
        {
            public GameObject arrowObject;
            public HintDirection hintDirection;
        }

        [SerializeField] private List<HintArrowDirection> hintArrowDirections = new List<HintArrowDirection>();

        /// <summary>
        /// Falls back to any GameMenu in the scene when none is assigned; menu hiding is skipped
        /// only when none is found.
        /// </summary>
        public override void Start()
        {
            base.Start();

            if (gameMenu == null)
            {
                gameMenu = FindObjectOfType<GameMenu>();
            }
        }

        /// <summary>
        /// Base overload: sets texts and the continue button, moves the tooltip, then activates the
        /// content and rebuilds the layout after the new texts are in place.
        /// </summary>
        public void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, bool buttonState = false)
        {
            titleLoca.SetLoca(titleLocaID);
            textLoca.SetLoca(textLocaID);
            SetButtonState(buttonState);

            tooltipRectTransform.position = position;
            
            // Both anchors and the pivot of the inner rect are set to the same normalized point,
            // so that point of the content sits on the matching point of the tooltip root, plus
            // its anchored position. Example: (0, 0.5) puts the content's left-middle on the
            // root's left-middle.
            positionRectTransform.anchorMin = new Vector2(offset_X, offset_Y);
            positionRectTransform.anchorMax = new Vector2(offset_X, offset_Y);
            positionRectTransform.pivot = new Vector2(offset_X, offset_Y);

            ActivateContent(true, tryUseHook: true);
            RebuildLayout();
        }

        /// <summary>
        /// Only the arrows whose direction matches are turned on; a direction with no entry leaves
        /// every arrow off.
        /// </summary>
        public void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, HintDirection hintDirection, bool buttonState = false, bool hideGameMenuWhileActive = false, bool dontShowToggleState = false)
        {
            for (int i = 0; i < hintArrowDirections.Count; i++)
            {
                hintArrowDirections[i].arrowObject.SetActive(hintArrowDirections[i].hintDirection == hintDirection);
            }
            
            dontShowToggle.gameObject.SetActive(dontShowToggleState);
            // The toggle is reset to on every time a tooltip is shown.
            dontShowToggle.isOn = true;

            // Menu hiding is undone only in HideTooltip, which always shows the in-game panels
            // again.
            if (hideGameMenuWhileActive && gameMenu != null )
            {
                gameMenu.ShowIngamePanels(false);
            }
            
            ShowTooltip(titleLocaID, textLocaID, position, buttonState);
        }

        /// <summary>
        /// A null sprite hides the image rather than keeping the previous one; with no image
        /// assigned, the sprite is ignored.
        /// </summary>
        public void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, HintDirection hintDirection, Sprite sprite, bool buttonState = false, bool hideGameMenuWhileActive = false, bool dontShowToggleState = false)
        {
            if (optionalImage != null)
            {
                if (sprite != null)
                {
                    optionalImage.gameObject.SetActive(true);
                    optionalImage.sprite = sprite;
                }
                else
                {
                    optionalImage.gameObject.SetActive(false);
                }
            }
            
            ShowTooltip(titleLocaID, textLocaID, position, hintDirection, buttonState, hideGameMenuWhileActive, dontShowToggleState);
        }

        private void DisableArrows()
        {
            for (int i = 0; i < hintArrowDirections.Count; i++)
            {
                if(hintArrowDirections[i].arrowObject.activeSelf)
                    hintArrowDirections[i].arrowObject.SetActive(false);
            }
        }

        public void SetButtonState(bool state)
        {
            continueButton.SetActive(state);
        }

        /// <summary>
        /// Content is deactivated only when active, but the toggle and arrows are reset and the
        /// menu panels re-shown every time.
        /// </summary>
        public void HideTooltip()
        {
            dontShowToggle.gameObject.SetActive(false);
            DisableArrows();
            
            if (isActive)
                ActivateContent(false, tryUseHook: true);

            if (gameMenu != null)
            {
                gameMenu.ShowIngamePanels(true);
            }
        }
    }
}
#pragma warning restore
