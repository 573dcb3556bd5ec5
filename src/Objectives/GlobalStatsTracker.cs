using System;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    /// <summary>
    /// Reads the global stats. Each stat is the saved progress of the GlobalStatObjectives of that
    /// type in the objectives config (their counters add to it), so values are available before
    /// any objective is created.
    /// </summary>
    public static class GlobalStatsTracker
    {
        public static int GetValue(GlobalStatType globalStatType)
        {
            if (Configurations._configs == null || Configurations._configs.objectives == null)
            {
                return 0;
            }

            int value = 0;
            foreach (GameEventSetting setting in Configurations._configs.objectives.GetAllSettings())
            {
                GameObject prefab = setting.GetPrefab;
                GlobalStatObjective statObjective = prefab == null ? null : prefab.GetComponent<GlobalStatObjective>();
                if (statObjective != null && statObjective.GlobalStatType == globalStatType)
                {
                    value += MetaProgression.GetObjectiveData(statObjective.ID).progress;
                }
            }
            return value;
        }

        public static void PrintStatsToConsole()
        {
            foreach (GlobalStatType globalStatType in Enum.GetValues(typeof(GlobalStatType)))
            {
                Debug.Log("Global stat " + globalStatType + ": " + GetValue(globalStatType));
            }
        }
    }
}
