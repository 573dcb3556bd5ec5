/*
 * Tab header that raises events when it is clicked and when its tab panel closes. On request it
 * marks itself selected and shows or hides its tab panel, an optional additional panel and extra
 * transforms. Selection stays visible because the Button's normal color or highlighted sprite is
 * rewritten from originals captured the first time they are needed. A click only raises
 * onclickEvent; selecting and showing happen when SelectAndShow is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviNia.UI
{
    [RequireComponent(typeof(Button))]
    public class TabButton : MonoBehaviour
    {
        [SerializeField] private TabPanel tabPanel;
        [SerializeField] private Panel additionalPanel;

        [SerializeField] private bool keepSelected = true;
        [SerializeField] private List<RectTransform> additionalTransforms = new();

        /// <summary>
        /// Set once the original colors and sprites are captured, so values later written by Select
        /// are never read back as originals.
        /// </summary>
        private bool colorsSaved;
        private Color normalColor;
        private Color selectedColor;
        private Sprite normalSprite;
        private Sprite selectedSprite;

        /// <summary>
        /// Looked up on every access.
        /// </summary>
        public Button button => GetComponent<Button>();
        public event Action<TabButton> onclickEvent;
        public event Action<TabButton> onPanelDisabled;
        public bool isSelected { get; private set; }

        public void Start()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);

            if(tabPanel != null)
            {
                // TabPanel stores only one deactivate callback, so a later registration replaces
                // this one.
                tabPanel.AddDeactivateCallback(OnPanelDisabled);
            }

            SaveColors();
        }

        private void SaveColors()
        {
            // Select can run before Start, so both call this method; the guard keeps the first
            // snapshot.
            if (!colorsSaved)
            {
                var colors = button.colors;
                normalColor = colors.normalColor;
                selectedColor = colors.selectedColor;
                var sprites = button.spriteState;
                // The highlighted sprite is used as the tab's normal look, because Select writes
                // the chosen sprite into highlightedSprite.
                normalSprite = sprites.highlightedSprite;
                selectedSprite = sprites.selectedSprite;
                colorsSaved = true;
            }
        }

        private void OnDestroy()
        {
            // Clearing both events drops all listener references when the button is destroyed.
            onclickEvent = null;
            onPanelDisabled = null;
            GetComponent<Button>().onClick.RemoveListener(OnClick);
        }

        public void SelectAndShow(bool select = true, bool isToggled = false, Action onContentDeactivated = null)
        {
            Select(select);
            ShowContent(select, isToggled, onContentDeactivated);
        }

        public void Select(bool select = true)
        {
            isSelected = select;
            SaveColors();
            if (keepSelected)
            {
                var b = button;
                var interactable = b.interactable;
                switch (b.transition)
                {
                    case UnityEngine.UI.Selectable.Transition.ColorTint:
                        Color color = select ? selectedColor : normalColor;
                        ColorBlock colorBlock = b.colors;
                        colorBlock.normalColor = color;
                        b.colors = colorBlock;
                        // Toggling enabled makes the Button apply the new normal color
                        // immediately.
                        b.enabled = false;
                        b.enabled = true;
                        break;

                    case UnityEngine.UI.Selectable.Transition.SpriteSwap:
                        Sprite sprite = select ? selectedSprite : normalSprite;
                        var spriteState = b.spriteState;
                        spriteState.highlightedSprite = sprite;
                        b.spriteState = spriteState;
                        // The chosen sprite is written to both overrideSprite and sprite as well
                        // as to the highlighted state.
                        b.image.overrideSprite = sprite;
                        b.image.sprite = sprite;
                        break;
                }
                // Switching interactable off and back leaves its original value in place while
                // forcing the Selectable to refresh its look.
                b.interactable = false;
                b.interactable = interactable;
            }
        }

        public void ShowContent(bool select = true, bool isToggled = false, Action onContentDeactivated = null)
        {
            // Order matters only when hiding with an interactable additional panel. When toggled,
            // the tab panel and extra transforms are hidden in the callback after the additional
            // panel finishes; otherwise they are hidden right after it starts.
            if (!select && additionalPanel != null && additionalPanel.IsPanelInteractable())
            {
                if (isToggled)
                {
                    additionalPanel.ActivateContent(select, () =>
                    {
                        // The isActive check skips calls for a tab panel already in the requested
                        // state, since each call also raises its deactivate events.
                        if (tabPanel != null && tabPanel.isActive != select) tabPanel.ActivateContent(select, onContentDeactivated);
                        foreach (var item in additionalTransforms) item.gameObject.SetActive(select);
                    }, true);
                }
                else
                {
                    additionalPanel.ActivateContent(select, null, true);
                    if (tabPanel != null && tabPanel.isActive != select) tabPanel.ActivateContent(select, onContentDeactivated);
                    foreach (var item in additionalTransforms) item.gameObject.SetActive(select);
                }
            }
            else
            {
                // When showing, or when the additional panel is missing or not interactable, every
                // part switches at once.
                if (additionalPanel != null) additionalPanel.ActivateContent(select, null, true);
                if (tabPanel != null && tabPanel.isActive != select) tabPanel.ActivateContent(select, onContentDeactivated);
                foreach (var item in additionalTransforms) item.gameObject.SetActive(select);
            }
        }

        private void OnClick()
        {
            onclickEvent?.Invoke(this);
        }

        private void OnPanelDisabled()
        {
            onPanelDisabled?.Invoke(this);
        }
    }
}
