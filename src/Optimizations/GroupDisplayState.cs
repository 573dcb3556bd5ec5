/*
 * Display states for an optimization group: none, original, combined or off.
 */
namespace SelviNia.Optimizations
{
    public enum GroupDisplayState
    {
        None,
        Original,
        Combined,
        Off
    }
}
