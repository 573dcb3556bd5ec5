using SelviNia.Configs.PlayerConfig;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// The banners on a keep: tinted with the background colour of the owning player's banner.
    /// </summary>
    public class KeepBanners : MonoBehaviour
    {
        [SerializeField] private Renderer[] bannerRenderers = new Renderer[0];

        /// <summary>
        /// Uses the banner of the network player with that id, else the local profile's banner.
        /// </summary>
        public void Initialize(string playerId)
        {
            MetaBannerData bannerData = null;
            foreach (Networking.NetworkPlayer player in FindObjectsOfType<Networking.NetworkPlayer>())
            {
                if (player.GetPlayerId() == playerId)
                {
                    bannerData = player.GetMetaBannerData();
                    break;
                }
            }

            if (bannerData == null)
            {
                bannerData = MetaProgression.GetPlayerProfileData().BannerData;
            }

            MetaBannerElementData background = bannerData.GetElement(PlayerBannerCategoryType.Background);
            if (background == null)
            {
                return;
            }

            for (int i = 0; i < bannerRenderers.Length; i++)
            {
                if (bannerRenderers[i] != null)
                {
                    bannerRenderers[i].material.color = background.Color;
                }
            }
        }
    }
}
