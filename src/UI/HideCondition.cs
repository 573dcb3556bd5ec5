/*
 * Hide rules: after a time, after interaction, or by both combined.
 */
namespace SelviNia.UI
{
    public enum HideCondition
    {
        TimeBased,
        InteractionBased,
        TimeAndInteractionBased,
    }
}
