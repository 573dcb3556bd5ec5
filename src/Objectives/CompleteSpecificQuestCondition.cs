/*
 * Allows an event to be created only once the quest with the serialized ID is recorded as
 * completed in the saved objective data.
 */
using SelviNia.GameEvents;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class CompleteSpecificQuestCondition : MonoBehaviour, ICanCreateGameEvent
    {
        [SerializeField] string questID = string.Empty;
        public bool CanCreate()
        {
            if (GlobalObjectiveManager.IsObjectiveCompleted(questID, ObjectiveType.Quest))
            {
                return true;
            }

            return false;
        }
    }
}
