using SelviNia.Gameplay;

namespace SelviNia.PlayerProfile
{
    /// <summary>
    /// The local player's banner in the profile; redrawn from the profile data after every edit.
    /// </summary>
    public class PlayerBanner : PlayerBanner2D
    {
        public void ApplyBannerData()
        {
            SetBannerData(MetaProgression.GetPlayerProfileData().BannerData);
        }
    }
}
