/*
 * Shows one selectable colour and, on click, passes that colour and its category to the profile
 * panel. Initialize must run first, since it sets the panel, colour and category and hooks the
 * button.
 */
using SelviNia.Configs.PlayerConfig;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// A colour swatch of a banner category; a click gives the category's element that colour.
    /// </summary>
    public class UiBannerColorElement : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Button button;

        private PlayerProfilePanel panel;
        private PlayerBannerCategoryType type;
        private Color color;

        public void Initialize(PlayerProfilePanel panel, Color color, PlayerBannerCategoryType type)
        {
            this.panel = panel;
            this.color = color;
            this.type = type;

            if (image != null)
            {
                image.color = color;
            }
            if (button != null)
            {
                // Listeners add up, so calling Initialize twice makes one click run Select twice.
                button.onClick.AddListener(Select);
            }
        }

        public void Select()
        {
            // The panel is null until Initialize, so Select must run after it.
            panel.SetBannerElementColor(color, type);
        }
    }
}
