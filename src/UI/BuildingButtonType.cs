/*
 * Internal button layout choice: text and icon, text only, or icon only.
 */
namespace SelviNia.UI
{
    [System.Serializable]
    internal enum BuildingButtonType
    {
        TextAndIcon,
        Text,
        Icon
    }
}
