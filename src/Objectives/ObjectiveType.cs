/*
 * Objective categories, with None first as value 0 and the default.
 */
namespace SelviNia.Objectives
{
    public enum ObjectiveType
    {
        None,
        MapGoal,
        Quest,
        Achievement,
        Unlock,
        MapRequirement,
        Descriptive,
        Highscore,
        GlobalStat,
    }
}
