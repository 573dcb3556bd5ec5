/*
 * Counts the map-goal objectives that the global manager holds in the completed state, against a
 * target equal to the total number of map goals it holds. It can be created only while a game is
 * running and the serialized parameter agrees. Initialize fixes the target before the base records
 * the starting value.
 */
using System.Collections.Generic;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class AllMapGoalsCompletedCounter : ObjectiveCounter
    {
        [SerializeField] TerraCounterParamter terraCounterParamter;

        public override bool CanCreate()
        {
            if(Game.currentGame == null)
            {
                return false;
            }

            return terraCounterParamter.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            // The target is read once here, so map goals the manager adds later do not raise it.
            // The base call then records the current completed count as LastValue.
            requiredAmount = GlobalObjectiveManager.GetAllMapGoals().Count;
            return base.Initialize();
        }

        protected override int GetCurrentValue()
        {
            List<GameEvent> allGameEvents = GlobalObjectiveManager.GetAllObjectives();
            int count = 0;

            for (int i = 0; i < allGameEvents.Count; i++)
            {
                // Every entry in the manager's list is cast to BaseObjective, so the list must
                // hold only that type.
                BaseObjective baseGameEvent = (BaseObjective)allGameEvents[i];
                if (baseGameEvent.Type == ObjectiveType.MapGoal)
                {
                    if (baseGameEvent.GameEventState == GameEventState.Completed)
                    {
                        count++;
                    }
                }
            }

            return count;
        }
    }
}
