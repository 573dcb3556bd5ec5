/*
 * Quest objective linked into a chain by previous and follow-up quest IDs. CanCreateEvent allows a
 * quest once its predecessor is completed and every ICanCreateGameEvent component on the same
 * object agrees; completed quests reappear only in the main menu. Completing a quest copies its
 * progress into the follow-up's saved data, creates the follow-up and removes its own UI element.
 * Chain lookups load each linked quest from its prefab in the objectives config.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.GameEvents;
using SelviNia.Loca;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Objectives
{
    public class QuestObjective : MetaObjective
    {
        [Header("Quest Config")]
        [SerializeField] private Sprite icon;

        [SerializeField] private int orderNumber;

        [SerializeField, Tooltip("Used for checking if the previous quest is completed.")]
        private string previousQuestID = string.Empty;

        [SerializeField, Tooltip("When completing this quest it will dynamically create the follow up quest and set the current progress.")]
        private string followUpQuestID = string.Empty;

        public Sprite Icon => icon;
        /// <summary>
        /// Archived quests report 100, so they sort after quests with smaller order numbers.
        /// </summary>
        public int OrderNumber => GameEventState == GameEventState.Archived ? 100 : orderNumber;
        public string PreviousQuestID => previousQuestID;
        public string FollowUpQuestId => followUpQuestID;

        public override void Initialize()
        {
            DisplayObjective = true;
            GetIcon = icon;

            base.Initialize();
        }

        public override void OnComplete()
        {
            base.OnComplete();

            if (followUpQuestID != string.Empty)
            {
                // The follow-up's saved data must already exist in the manager, because its
                // progress is set before the follow-up quest is created.
                GlobalObjectiveManager.GetObjectiveData(followUpQuestID, objectiveType).progress = GetProgress;
                GlobalObjectiveManager.CreateDynamicObjective(followUpQuestID);
            }

            if (uiObjective != null)
            {
                uiObjective.Destroy();
            }
        }

        public override bool CanCreateEvent()
        {
            // A completed quest is created only in the main menu; during a game it is never
            // created again.
            if (GlobalObjectiveManager.IsObjectiveCompleted(ID, objectiveType))
            {
                if (GlobalObjectiveManager.IsMainMenu)
                {
                    return true;
                }
                return false;
            }

            return (previousQuestID == string.Empty || GlobalObjectiveManager.IsObjectiveCompleted(previousQuestID, objectiveType)) && CheckQuestConditions();
        }

        private bool CheckQuestConditions()
        {
            ICanCreateGameEvent[] components = GetComponents<ICanCreateGameEvent>();

            for (int i = 0; i < components.Length; i++)
            {
                // In the main menu, components that subclass ObjectiveCounter are skipped, so only
                // the remaining conditions decide.
                if (GlobalObjectiveManager.IsMainMenu && components[i].GetType().IsSubclassOf(typeof(ObjectiveCounter)))
                    continue;

                if (components[i].CanCreate() == false)
                {
                    return false;
                }
            }

            return true;
        }

        public List<QuestObjective> GetQuestChain()
        {
            List<QuestObjective> questObjectives = new List<QuestObjective>();

            QuestObjective objective = GetFirstQuestObjectiveInChain();
            questObjectives.Add(objective);

            string id = objective.followUpQuestID;

            while (id != string.Empty || id != "")
            {
                objective = GetQuestFromDB(id);
                id = objective.followUpQuestID;

                questObjectives.Add(objective);
            }

            return questObjectives;
        }

        private QuestObjective GetFirstQuestObjectiveInChain()
        {
            string prevId = previousQuestID;
            QuestObjective objective = this;

            while (prevId != string.Empty || prevId != "")
            {
                objective = GetQuestFromDB(prevId);
                prevId = objective.previousQuestID;
            }

            return objective;
        }

        private QuestObjective GetQuestFromDB(string id)
        {
            // Casts the prefab's BaseObjective to QuestObjective, so every linked ID must name a
            // quest prefab.
            return (QuestObjective)Configurations._configs.objectives.GetSettingByID(id).GetPrefab.GetComponent<BaseObjective>();
        }
    }
}
