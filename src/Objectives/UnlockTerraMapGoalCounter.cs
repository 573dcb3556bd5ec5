/*
 * Tracks how many listed terra goal objectives are completed. Initialize counts the goals already
 * done in meta progression and then subscribes to completion events from GlobalObjectiveManager.
 * Each newly completed unlock objective in the list then adds one, and OnDestroy removes the
 * handler again.
 */
using System.Collections.Generic;
using SelviNia.Gameplay;

namespace SelviNia.Objectives
{
    public class UnlockTerraMapGoalCounter : ObjectiveCounter
    {
        [UnityEngine.SerializeField]
        List<string> terraGoalsID = new List<string>();

        [UnityEngine.SerializeField] TerraCounterParamter terraCounterParameter;

        /// <summary>
        /// Directly set object ids
        /// </summary>
        public List<string> TerraGoalIds { get => terraGoalsID; set => terraGoalsID = value; }

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            return terraCounterParameter.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            int alreadyUnlockedObjectives = 0;

            for(int i = 0; i < terraGoalsID.Count; i++)
            {
                if(MetaProgression.IsObjectiveCompleted(terraGoalsID[i]))
                {
                    alreadyUnlockedObjectives++;
                }
            }

            // Initialize sets Progress directly and returns itself without running base
            // initialization.
            Progress = alreadyUnlockedObjectives;

            // Each Initialize call adds one more handler, and OnDestroy removes one.
            GlobalObjectiveManager.Instance.onObjectiveCompleted += OnObjectiveCompleted;
            return this;
        }

        void OnObjectiveCompleted(ObjectiveData objectiveData)
        {
            if(objectiveData.ObjectiveType == ObjectiveType.Unlock)
            {
                // Only Unlock-type objectives count, and every event for a listed ID raises
                // Progress by one.
                if(terraGoalsID.Contains(objectiveData.uniqueID))
                {
                    Progress++;
                }
            }
        }

        private void OnDestroy()
        {
            GlobalObjectiveManager.Instance.onObjectiveCompleted -= OnObjectiveCompleted;
        }

        public override bool ReachedCounter()
        {
            // Progress, set by Initialize and the event handler, is compared with requiredAmount
            // directly.
            return Progress >= requiredAmount;
        }
    }
}
