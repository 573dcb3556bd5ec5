/*
 * Keeps at most one TabButton of a list current. Clicks and panel-disabled notifications from each
 * button are routed back into SelectTabButton and DeselectTabButton, which show the chosen tab,
 * hide the others and raise onCurrentTabButtonChanged. With togglePanels, clicking the current tab
 * closes it. With waitForContentDeactivationAnimation, the new tab's content appears only after
 * the old one finishes hiding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.UI
{
    public class TabBar : MonoBehaviour
    {
        [SerializeField] private bool waitForContentDeactivationAnimation = false;
        [SerializeField] private List<TabButton> tabButtons = null;
        [SerializeField] bool autoActivateFirst = true;
        [SerializeField] bool togglePanels = false;

        TabButton currentTabButton;

        TabButton defaultTabButton => tabButtons != null && tabButtons.Count > 0 ? tabButtons[0] : null;
        public event Action<TabButton> onCurrentTabButtonChanged;

        void Start()
        {
            // Removing before adding keeps each handler subscribed once, even when a button is
            // also added through AddTabButton.
            foreach (var b in tabButtons)
            {
                b.onclickEvent -= SelectTabButton;
                b.onclickEvent += SelectTabButton;
                b.onPanelDisabled -= DeselectTabButton;
                b.onPanelDisabled += DeselectTabButton;
            }

            if (this.autoActivateFirst && defaultTabButton != null)
            {
                SelectTabButton(defaultTabButton);
            }
        }

        public void AddTabButton(TabButton tabButton)
        {
            this.tabButtons.Add(tabButton);

            tabButton.onclickEvent -= this.SelectTabButton;
            tabButton.onclickEvent += this.SelectTabButton;
            tabButton.onPanelDisabled -= this.DeselectTabButton;
            tabButton.onPanelDisabled += this.DeselectTabButton;
        }

        public void SelectTabButton(GameObject buttonObject)
        {
            var tabButton = buttonObject.GetComponent<TabButton>();
            if (tabButton != null)
            {
                SelectTabButton(tabButton);
            }
        }

        public void SelectTabButton(TabButton tabButton)
        {
            bool deactivated = false;
            // The same tab clicked again becomes a close: the target turns null and deactivated
            // marks the hide as a toggle-off.
            if (togglePanels && currentTabButton == tabButton)
            {
                tabButton = null;
                deactivated = true;
            }

            if (currentTabButton != tabButton)
            {
                // The old tab hides first and shows the new one in its completion callback. The
                // new tab is marked selected at once, so currentTabButton and the event change
                // before its content is visible.
                if (waitForContentDeactivationAnimation && currentTabButton != null)
                {
                    currentTabButton.SelectAndShow(false, deactivated, () =>
                    {
                        if (tabButton != null)
                        {
                            tabButton.SelectAndShow(true);
                        }
                    });

                    if (tabButton != null)
                    {
                        tabButton.Select(true);
                    }

                    currentTabButton = tabButton;
                    onCurrentTabButtonChanged?.Invoke(currentTabButton);
                    return;
                }


                currentTabButton = tabButton;

                foreach (var b in tabButtons)
                {
                    b.SelectAndShow(b == tabButton, deactivated);
                }

                onCurrentTabButtonChanged?.Invoke(currentTabButton);
            }
        }

        public void DeselectTabButton(TabButton tabButton)
        {
            if (currentTabButton == tabButton)
            {
                currentTabButton = null;
            }

            tabButton.SelectAndShow(false);
            // Raises the event with the deselected button, not with the new null current button.
            onCurrentTabButtonChanged?.Invoke(tabButton);
        }

        public void DeselectAllTabButtons()
        {
            foreach (var b in tabButtons)
            {
                // Only the previously current button gets true as the second argument, the flag
                // SelectTabButton passes when a tab is toggled off.
                b.SelectAndShow(false, currentTabButton == b);
            }

            currentTabButton = null;
            onCurrentTabButtonChanged?.Invoke(null);
        }
    }
}
