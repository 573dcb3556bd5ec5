/*
 * Direction to step through console history: next (0) or prev (1).
 */
namespace SelviNia.UI
{
    public enum ConsoleHistoryNavigation
    {
        next,
        prev
    }
}
