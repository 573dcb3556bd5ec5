/*
 * Theme choices; Default is the only value, numbered 0.
 */
namespace SelviNia.PlayerProfile
{
    public enum ThemeType
    {
        Default
    }
}
