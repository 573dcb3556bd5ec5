/*
 * Three ambient layers ordered Close, Medium, Far, valued 0 to 2.
 */
namespace SelviNia.Audio
{
    public enum AmbientLayerType
    {
        Close,
        Medium,
        Far
    }
}
