/*
 * Counts how many objectives from a configured list the meta progression marks completed, and
 * offers the child objectives' prefabs and texts for display. Initialize looks up one
 * ObjectiveData per ID, in list order, and keeps those references. GetCurrentValue and
 * ReachedCounter then count the Completed ones each time they run, so the state is read live from
 * those objects. The three display helpers resolve each ID through the objective configs to its
 * prefab's DisplayedObjective and do not depend on Initialize.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class CompletedObjectivesCounter : ObjectiveCounter
    {
        #region VARIABLES
        [SerializeField] private TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] private ChallengeMapCounterParameter optionalChallengeMapCounterParameter;
        /// <summary>
        /// IDs of the tracked objectives; their order here is the order of the children and
        /// descriptions returned below.
        /// </summary>
        [SerializeField] private List<string> objectiveIDs = new List<string>();

        private ObjectiveData[] objectiveDatas;
        #endregion
        #region CALCULATION
        /// <summary>
        /// An active terra parameter takes precedence over an active challenge map parameter, and
        /// each needs a running game. With neither active, base.CanCreate decides, and no running
        /// game is required here.
        /// </summary>
        public override bool CanCreate()
        {
            if (optionalTerraCounterParameter.Active)
            {
                if (Game.currentGame == null)
                {
                    return false;
                }
                return optionalTerraCounterParameter.CanCreate();
            }

            if (optionalChallengeMapCounterParameter.Active)
            {
                if (Game.currentGame == null)
                {
                    return false;
                }
                return optionalChallengeMapCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            objectiveDatas = new ObjectiveData[objectiveIDs.Count];
            for (int i = 0; i < objectiveIDs.Count; i++)
            {
                objectiveDatas[i] = MetaProgression.GetObjectiveData(objectiveIDs[i], false);
            }
            return base.Initialize();
        }

        protected override int GetCurrentValue()
        {
            int count = 0;
            for (int i = 0; i < objectiveDatas.Length; i++)
            {
                var data = objectiveDatas[i];
                // Entries that the meta progression returned as null are skipped rather than
                // counted. Example: IDs A, B and C, where A is Completed, B is null and C is not
                // completed, give 1.
                if (data != null && data.state == GameEventState.Completed)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Progress is refreshed before the comparison, so it reflects the live count even without
        /// an event.
        /// </summary>
        public override bool ReachedCounter()
        {
            Progress = GetCurrentValue();
            return Progress >= requiredAmount;
        }
        #endregion

        public List<DisplayedObjective> GetChildrenObjectives()
        {
            List<DisplayedObjective> childObjectives = new List<DisplayedObjective>();

            for (int i = 0; i < objectiveIDs.Count; i++)
            {
                ObjectiveSetting objectiveSetting = Configurations._configs.objectives.GetSettingByID(objectiveIDs[i]);

                GameObject prefab = objectiveSetting.GetPrefab;
                childObjectives.Add(prefab.GetComponent<DisplayedObjective>());
            }

            return childObjectives;
        }

        /// <summary>
        /// Each child adds its description, a space, its progress display and a newline, so the
        /// result also ends with a newline. An empty ID list gives an empty string.
        /// </summary>
        public string GetConcatenatedChildDescriptions()
        {
            string objectiveString = string.Empty;

            for (int i = 0; i < objectiveIDs.Count; i++)
            {
                ObjectiveSetting objectiveSetting = Configurations._configs.objectives.GetSettingByID(objectiveIDs[i]);

                GameObject prefab = objectiveSetting.GetPrefab;
                DisplayedObjective objective = prefab.GetComponent<DisplayedObjective>();
                objectiveString += objective.GetDesciption + " " + objective.GetProgressDisplay + "\n";
            }

            return objectiveString;
        }

        /// <summary>
        /// Same text as the concatenated form but without newlines, with one array slot per ID at
        /// the same index.
        /// </summary>
        public string[] GetChildDescriptions()
        {
            string[] childDescriptions = new string[objectiveIDs.Count];

            for (int i = 0; i < objectiveIDs.Count; i++)
            {
                ObjectiveSetting objectiveSetting = Configurations._configs.objectives.GetSettingByID(objectiveIDs[i]);

                GameObject prefab = objectiveSetting.GetPrefab;
                DisplayedObjective objective = prefab.GetComponent<DisplayedObjective>();
                childDescriptions[i] = (objective.GetDesciption + " " + objective.GetProgressDisplay);
            }

            return childDescriptions;
        }
    }
}
