/*
 * Whether a map goal requires winning or losing: Win 0, Lose 1.
 */
namespace SelviNia.Objectives
{
    public enum MapGoalRequirementType
    {
        Win,
        Lose
    }
}
