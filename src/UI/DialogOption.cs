/*
 * Dialog answers: positive, negative, or plain Ok, numbered 0 to 2.
 */
namespace SelviNia.UI
{
    public enum DialogOption
    {
        Positive,
        Negative,
        Ok
    }
}
