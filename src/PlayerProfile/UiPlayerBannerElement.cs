using SelviNia.Configs.PlayerConfig;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// One banner element of a category: shows its image and chooses it, in the selected colour,
    /// on click. Choosing another element of the category deselects this one.
    /// </summary>
    public class UiPlayerBannerElement : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Button button;
        [SerializeField] private GameObject selectedMarker;

        private PlayerProfilePanel panel;
        private PlayerBannerCategoryType type;
        private PlayerBannerConfig config;

        public void Initialize(PlayerProfilePanel panel, PlayerBannerCategoryType type, PlayerBannerConfig config, bool selected)
        {
            this.panel = panel;
            this.type = type;
            this.config = config;

            if (image != null)
            {
                image.sprite = config.Image;
            }
            if (button != null)
            {
                button.onClick.AddListener(Select);
            }

            panel.AddOnDeselect(type, Deselect);
            SetSelected(selected);
        }

        public void Select()
        {
            panel.SetBannerElement(config.ID, panel.SelectedBannerColor, type);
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
                panel.RemoveOnDeselect(type, Deselect);
            }
        }
    }
}
