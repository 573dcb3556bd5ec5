/*
 * Periodic challenge kinds; Weekly is the only value, numbered 0.
 */
namespace SelviNia.Gameplay
{
    public enum PeriodicChallengeType
    {
        Weekly,
    }
}
