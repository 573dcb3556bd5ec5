/*
 * Allows an event to be created only once MetaProgression records the objective with the
 * serialized ID as completed, so this objective follows that one.
 */
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelviNia.Objectives
{
    public class MergeBuildingFirstTimeCondition : MonoBehaviour, ICanCreateGameEvent
    {
        [Tooltip("First time merged are covered by glossary or achievements use that to check if it already happened."), SerializeField] string objectiveID = string.Empty;

        public bool CanCreate()
        {
            return MetaProgression.IsObjectiveCompleted(objectiveID);
        }
    }
}
