using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.GameEvents;
using SelviNia.Objectives;
using SelviNia.PlayerProfile;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Root of the meta save (MetaData.save): objective records, the player profile and the
    /// periodic challenge scores. Objective records are shared by reference with the objectives
    /// that use them, so a save writes their current state.
    /// </summary>
    [Serializable]
    public class MetaProgressionData
    {
        public string version = string.Empty;
        [SerializeField] private List<ObjectiveData> objectives = new List<ObjectiveData>();
        [SerializeField] private MetaPlayerData playerProfile = new MetaPlayerData();
        [SerializeField] private MetaPeriodicChallengeData periodicChallengeData = new MetaPeriodicChallengeData();

        [NonSerialized] private Dictionary<string, ObjectiveData> objectiveCache;
        [NonSerialized] private MetaExtraCardsData extraCardsData;

        public MetaPlayerData PlayerProfile => playerProfile;
        public MetaPeriodicChallengeData PeriodicChallengeData => periodicChallengeData;
        public MetaExtraCardsData ExtraCardsData => extraCardsData ?? (extraCardsData = new MetaExtraCardsData());

        /// <summary>
        /// Builds the id lookup after loading; parts missing from an older save start empty.
        /// </summary>
        public void InitializeCache()
        {
            if (objectives == null) objectives = new List<ObjectiveData>();
            if (playerProfile == null) playerProfile = new MetaPlayerData();
            if (periodicChallengeData == null) periodicChallengeData = new MetaPeriodicChallengeData();

            objectiveCache = new Dictionary<string, ObjectiveData>();
            for (int i = 0; i < objectives.Count; i++)
            {
                if (objectives[i] != null && !string.IsNullOrEmpty(objectives[i].uniqueID) && !objectiveCache.ContainsKey(objectives[i].uniqueID))
                {
                    objectiveCache.Add(objectives[i].uniqueID, objectives[i]);
                }
            }
        }

        /// <summary>
        /// The stored record of an objective. An unknown id gets a new Inactive record that is
        /// stored at once, since objectives keep and update the returned reference; create only
        /// matters for an empty id, which gets an unstored record instead of null.
        /// </summary>
        public ObjectiveData GetObjectiveDataFast(string uniqueID, bool create = false)
        {
            if (string.IsNullOrEmpty(uniqueID))
            {
                return create ? new ObjectiveData(string.Empty) : null;
            }

            if (objectiveCache == null)
            {
                InitializeCache();
            }

            if (!objectiveCache.TryGetValue(uniqueID, out ObjectiveData data))
            {
                data = new ObjectiveData(uniqueID);
                objectives.Add(data);
                objectiveCache.Add(uniqueID, data);
            }
            return data;
        }

        public int GetObjectiveAmountByType(ObjectiveType objectiveType)
        {
            return GetAllObjectivesByType(objectiveType).Count;
        }

        public int GetCompletedObjectiveAmountByType(ObjectiveType objectiveType)
        {
            return GetCompletedObjectivesByType(objectiveType).Count;
        }

        public List<ObjectiveData> GetCompletedObjectivesByType(ObjectiveType objectiveType)
        {
            return GetAllObjectivesByType(objectiveType).FindAll(x => x.state == GameEventState.Completed);
        }

        public List<ObjectiveData> GetAllObjectivesByType(ObjectiveType objectiveType)
        {
            List<ObjectiveData> result = new List<ObjectiveData>();
            for (int i = 0; i < objectives.Count; i++)
            {
                if (GetObjectiveType(objectives[i]) == objectiveType)
                {
                    result.Add(objectives[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// The type is not part of the saved record; a record not yet typed this session takes
        /// the type of its objective in the config.
        /// </summary>
        private ObjectiveType GetObjectiveType(ObjectiveData data)
        {
            if (data.ObjectiveType == ObjectiveType.None && Configurations._configs != null && Configurations._configs.objectives != null)
            {
                ObjectiveSetting setting = Configurations._configs.objectives.GetSettingByID(data.uniqueID);
                GameObject prefab = setting == null ? null : setting.GetPrefab;
                BaseObjective objective = prefab == null ? null : prefab.GetComponent<BaseObjective>();
                if (objective != null)
                {
                    data.ObjectiveType = objective.Type;
                }
            }
            return data.ObjectiveType;
        }
    }
}
