/*
 * Declares a handler that takes string arguments and returns a string result.
 */
namespace SelviNia
{
    public delegate string CommandHandler(string[] args);
}
