/*
 * Notification kinds; NONE is pinned at 999, apart from the implicit 0-4 values.
 */
namespace SelviNia.Gameplay
{
    public enum NotificationType
    {
        UnlockDeck,
        UpgradeKeep,
        UnlockBuilding,
        General,
        Achievement,
        NONE = 999
    }
}
