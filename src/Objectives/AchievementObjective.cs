/*
 * Ties a meta objective to an achievement unlock. When the objective is found already completed,
 * or its counter has reached validation, it asks the UnlockAchievementReward on the same
 * GameObject to unlock again. The validateAchievement flag turns this re-check on; on creation,
 * the global MetaProgression setting can also turn it on. The objective type is assigned before
 * base initialization so it is already set when that runs.
 */
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class AchievementObjective : MetaObjective
    {
        [SerializeField]
        [Tooltip("Will check the completion state and try to trigger the achievement (e.g. Steam) even when already done in meta.")]
        bool validateAchievement;

        public override void Initialize()
        {
            objectiveType = ObjectiveType.Achievement;

            base.Initialize();
        }

        protected override void OnCreateIsCompleted()
        {
            // Either flag alone is enough to retry the unlock for an objective that was already
            // completed.
            if(validateAchievement || MetaProgression.validateAchievementsOnInit)
            {
                GetComponent<UnlockAchievementReward>().TryUnlockAchievement();
            }
        }

        public override bool CanCreateEvent()
        {   
            if(validateAchievement)
            {
                ObjectiveCounter objectiveCounter = GetComponent<ObjectiveCounter>();

                if(objectiveCounter != null && objectiveCounter.ReachedValidation())
                {
                    GetComponent<UnlockAchievementReward>().TryUnlockAchievement();
                    // Returning false after the unlock attempt stops a new event from being
                    // created for an objective whose counter has already passed validation.
                    return false;
                }
            }

            return base.CanCreateEvent();
        }
    }
}
