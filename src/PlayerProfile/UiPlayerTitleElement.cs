/*
 * Shows one selectable title and keeps its selected marker in step with the panel. Initialize
 * wires the click to Select and subscribes Deselect to the panel's event. OnDestroy unsubscribes,
 * so the panel never calls back into a destroyed entry.
 */
using SelviNia.Configs.PlayerConfig;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// One entry of the title list: shows the title and chooses it on click. Choosing any title
    /// deselects all entries through the panel's onTitleDeselect before this one is marked.
    /// </summary>
    public class UiPlayerTitleElement : MonoBehaviour
    {
        [SerializeField] private TMPLocalization titleLoca;
        [SerializeField] private Button button;
        [SerializeField] private GameObject selectedMarker;

        private PlayerProfilePanel panel;
        private PlayerTitleConfig config;

        public void Initialize(PlayerProfilePanel panel, PlayerTitleConfig config, bool selected)
        {
            this.panel = panel;
            this.config = config;

            if (titleLoca != null)
            {
                titleLoca.SetLoca(config.LocaID);
            }
            if (button != null)
            {
                button.onClick.AddListener(Select);
            }

            // Each call adds another handler, so Initialize is meant to run once per entry;
            // OnDestroy removes one.
            panel.onTitleDeselect += Deselect;
            SetSelected(selected);
        }

        public void Select()
        {
            // Passes both the id and the loca id, so the panel can store the choice and show its
            // text.
            panel.SetTitle(config.ID, config.LocaID);
            SetSelected(true);
        }

        private void Deselect()
        {
            SetSelected(false);
        }

        private void SetSelected(bool selected)
        {
            if (selectedMarker != null)
            {
                selectedMarker.SetActive(selected);
            }
        }

        private void OnDestroy()
        {
            if (panel != null)
            {
                // Without this the panel's event would keep a reference to the destroyed entry and
                // call its Deselect.
                panel.onTitleDeselect -= Deselect;
            }
        }
    }
}
