/*
 * Map goal objective that registers itself with GlobalObjectiveManager as a requirement. On
 * completion it either marks itself CompleteNew or, for a Win requirement, asks the manager to
 * open the map rating once no winning requirement remains active.
 */
using SelviNia.GameEvents;

namespace SelviNia.Objectives
{
    public class MapGoalRequirementObjective : MapGoalObjective
    {
        public MapGoalRequirementType MapGoalRequirementType => mapGoalRequirementType;

        [UnityEngine.SerializeField] private MapGoalRequirementType mapGoalRequirementType;

        public override void Initialize()
        {
            DisplayObjective = true;

            base.Initialize();

            // Registration follows base.Initialize, which only subscribes for the delayed setup.
            GlobalObjectiveManager.AddMapGoalRequirement(this);
        }

        public override void OnComplete()
        {
            base.OnComplete();

            if (MapGoalRequirementType != MapGoalRequirementType.Win)
            {
                // Do not push into complete new when winning
                GameEventState = GameEventState.CompleteNew;
                return;
            }

            if (MapGoalRequirementType == MapGoalRequirementType.Win && GlobalObjectiveManager.HasActiveWinningRequirement() == false)
            {
                GlobalObjectiveManager.TryOpenMapRating();
            }
        }
    }
}
