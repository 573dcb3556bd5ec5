/*
 * Dialog kinds: yes/no question, Ok confirmation, or text input.
 */
namespace SelviNia.UI
{
    public enum DialogType
    {
        YesNo,
        Ok,
        Input
    }
}
