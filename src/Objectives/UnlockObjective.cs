/*
 * Meta objective that only sets its type to Unlock before the shared base initialization.
 */
namespace SelviNia.Objectives
{
    public class UnlockObjective : MetaObjective
    {
        public override void Initialize()
        {
            objectiveType = ObjectiveType.Unlock;

            base.Initialize();
        }
    }
}
