using SelviNia.Configs.PlayerConfig;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// One banner element of a category: shows its image and chooses it, in the selected colour,
    /// on click. Choosing another element of the category deselects this one. An element whose
    /// unlock objective is not completed is shown locked (not interactable) and can't be chosen.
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
                button.interactable = IsUnlocked;
            }

            panel.AddOnDeselect(type, Deselect);
            SetSelected(selected);
        }

        private bool IsUnlocked => string.IsNullOrEmpty(config.UnlockID) || MetaProgression.IsObjectiveCompleted(config.UnlockID);

        public void Select()
        {
            if (!IsUnlocked)
            {
                return;
            }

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
