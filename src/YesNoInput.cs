/*
 * Yes or no input, with invalid first so default(YesNoInput) is invalid.
 */
namespace SelviNia
{
    public enum YesNoInput
    {
        invalid,
        yes,
        no
    }
}
