/*
 * Keeps one in-memory copy of the meta progression save and loads it from a JSON file under
 * persistentDataPath, either at Unity startup through Initialize or on the first GetData access.
 * Every query method goes through GetData, so any of them loads the data if needed. Save stamps
 * the current version before writing. Load passes the read result through ApplyLoadedData, which
 * keeps the known versions and replaces anything else with fresh data.
 */
using System;
using System.Collections.Generic;
using SelviNia.GameEvents;
using SelviNia.Objectives;
using SelviNia.PlayerProfile;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public static class MetaProgression
    {
        /// <summary>
        /// Set true only when a "v0001" save is loaded; nothing in this class clears it.
        /// </summary>
        public static bool validateAchievementsOnInit { get; private set; }
        
        private static string saveName = "MetaData";
        private static string saveAppendix = ".save";
        /// <summary>
        /// Stamped onto the data on every save, so the next load takes the "v0002" branch of
        /// ApplyLoadedData.
        /// </summary>
        public static string currentMetaProgressionSaveVersion = "v0002";

        private static MetaProgressionData data = null;
        
        /// <summary>
        /// Exposed read-only through SaveTime; not read in this class.
        /// </summary>
        private static float saveTime = 90f;
        public static float SaveTime => saveTime;

        public static MetaProgressionData GetData 
        {
            get
            {
                // The cache is initialized right after each load, including fresh data, before the
                // object is handed to any caller.
                if(data == null)
                {
                    data = Load();
                    data.InitializeCache();
                }

                return data;
            }
        }

        /// <summary>
        /// Unity calls this once at startup; the null check keeps it from reloading if GetData
        /// already ran.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            if (data == null)
            {
                Debug.Log("Loading Meta Data");
                data = Load();
                data.InitializeCache();
            }
        }

        public static ObjectiveData GetObjectiveData(string uniqueID, bool create = false)
        {
            return GetData.GetObjectiveDataFast(uniqueID, create);
        }

        public static int GetObjectiveAmountByType(ObjectiveType objectiveType)
        {
            return GetData.GetObjectiveAmountByType(objectiveType);
        }

        public static int GetCompletedObjectiveAmountByType(ObjectiveType objectiveType)
        {
            return GetData.GetCompletedObjectiveAmountByType(objectiveType);
        }

        public static List<ObjectiveData> GetCompletedObjectivesByType(ObjectiveType objectiveType)
        {
            return GetData.GetCompletedObjectivesByType(objectiveType);
        }

        public static List<ObjectiveData> GetAllObjectivesByType(ObjectiveType objectiveType)
        {
            return GetData.GetAllObjectivesByType(objectiveType);
        }

        public static MetaPlayerData GetPlayerProfileData()
        {
            return GetData.PlayerProfile;
        }

        public static bool IsObjectiveCompleted(string uniqueID)
        {
            ObjectiveData objectiveData = GetObjectiveData(uniqueID);

            // With create left false, an objective that has no record yet counts as not completed.
            if (objectiveData == null || objectiveData.state != GameEventState.Completed)
            {
                return false;
            }

            return true;
        }

        public static void Save(Action<bool> callback = null)
        {
            GetData.version = currentMetaProgressionSaveVersion;

            Helper.SaveAsJson(GetData, Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), false, callback);
        }

        private static MetaProgressionData Load(Action<MetaProgressionData> callbackSuccess = null, Action callbackFailure = null)
        {
            // The callbacks go to ReadFromJson, and whatever it returns passes through
            // ApplyLoadedData.
            return ApplyLoadedData(Helper.ReadFromJson<MetaProgressionData>(Helper.FilenameToPath(Application.persistentDataPath, saveName, saveAppendix), callbackSuccess, callbackFailure));
        }

        private static MetaProgressionData ApplyLoadedData(MetaProgressionData metaProgressionData)
        {
            // A null result or one with no version gives fresh, empty progression.
            if (metaProgressionData != null && !string.IsNullOrEmpty(metaProgressionData.version))
            {
                switch (metaProgressionData.version)
                {
                    // Older saves are kept as they are, but flag that achievements be validated.
                    case "v0001":
                        validateAchievementsOnInit = true;
                        return metaProgressionData;
                    case "v0002":
                        return metaProgressionData;
                    // An unknown version discards the loaded data and progression starts over.
                    default:
                        return new MetaProgressionData();
                }
            }
            else
            {
                return new MetaProgressionData();
            }
        }
    }
}
