/*
 * Hint categories: NONE at 0 and Tutorial at 1.
 */
namespace SelviNia.HintSystem
{
    public enum HintType
    {
        NONE,
        Tutorial,
    }
}
