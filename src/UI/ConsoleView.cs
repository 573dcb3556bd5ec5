/*
 * Console display states: inactive, a single line, or full view.
 */
namespace SelviNia.UI
{
    public enum ConsoleView
    {
        inactive,
        singleLine,
        full,
    }
}
