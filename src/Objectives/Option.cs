/*
 * Selection scope: any, one specific entry, or a specific group.
 */
namespace SelviNia.Objectives
{
    public enum Option
    {
        Any,
        Specific,
        SpecificGroup,
    }
}
