using SelviNia.Configs.PlayerConfig;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// A banner drawn with UI images, one per category: the element's image tinted with its
    /// colour. Shows given banner data, or the local player's banner after Initialize.
    /// </summary>
    public class PlayerBanner2D : MonoBehaviour
    {
        [SerializeField] protected Image backgroundImage;
        [SerializeField] protected Image patternImage;
        [SerializeField] protected Image emblemImage;

        public void Initialize()
        {
            SetBannerData(MetaProgression.GetPlayerProfileData().BannerData);
        }

        /// <summary>
        /// Categories without a chosen element or config keep their current look.
        /// </summary>
        public void SetBannerData(MetaBannerData bannerData)
        {
            if (bannerData == null)
            {
                return;
            }

            foreach (MetaBannerElementData element in bannerData.GetMetaBannerElementDatas())
            {
                Image image = GetImage(element.Type);
                if (image == null)
                {
                    continue;
                }

                PlayerBannerConfig config = MetaProgression.GetPlayerProfileData().GetPlayerBannerConfig(element.ID, element.Type);
                if (config != null)
                {
                    image.sprite = config.Image;
                }
                image.color = element.Color;
            }
        }

        private Image GetImage(PlayerBannerCategoryType type)
        {
            switch (type)
            {
                case PlayerBannerCategoryType.Background:
                    return backgroundImage;
                case PlayerBannerCategoryType.Pattern:
                    return patternImage;
                case PlayerBannerCategoryType.Emblem:
                    return emblemImage;
            }
            return null;
        }
    }
}
