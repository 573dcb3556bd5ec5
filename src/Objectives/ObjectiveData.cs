/*
 * Serializable record of one objective's ID, state and progress, used by the manager for both
 * per-map and meta storage. Update copies the live state and progress from an event and returns
 * the same instance, so the call can be passed straight into a save.
 */
using MyBox;
using SelviNia.GameEvents;
using UnityEngine;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class ObjectiveData
    {
        /// <summary>
        /// As an auto-property, this is not stored by Unity's serializer; MetaObjective sets it
        /// from the live objective when loading.
        /// </summary>
        public ObjectiveType ObjectiveType { get; set; }
        public string uniqueID = string.Empty;
        public GameEventState state;
        public int progress;

        public ObjectiveData()
        {
        }

        public ObjectiveData(string uniqueID)
        {
            this.uniqueID = uniqueID;
        }

        public ObjectiveData(string uniqueID, GameEventState state)
        {
            this.uniqueID = uniqueID;
            this.state = state;
        }

        public ObjectiveData(string uniqueID, GameEventState state, int progress)
        {
            this.uniqueID = uniqueID;
            this.state = state;
            this.progress = progress;
        }


        public ObjectiveData Update(GameEvent gameEvent)
        {
            state = gameEvent.GameEventState;
            // The event must be a BaseObjective, or this cast throws.
            progress = ((BaseObjective)gameEvent).GetProgress;
            return this;
        }

        public override string ToString()
        {
            return "Objective: " + uniqueID + " " + this.ObjectiveType.ToString() + " " + state.ToString() + " " + progress.ToString();
        }
    }
}
