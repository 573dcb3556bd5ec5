/*
 * Holds the scene's live objective GameEvents, built from the objective settings config, and
 * exposes static lookups over them. In the main menu they are built at once; in a game, building
 * waits for the late-start callback. Building instantiates each allowed setting's prefab under
 * this object, initializes all of them, then starts a periodic save. Map goals and map
 * requirements keep their data in the local player; the meta types use MetaProgression. Every
 * static member goes through the instance set in Awake.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Configs.Objectives;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using SelviNia.UI;
using UnityEngine;
using static UnityEngine.Rendering.DebugUI;

namespace SelviNia.Objectives
{
    public class GlobalObjectiveManager : MonoBehaviour
    {
        #region Members

        /// <summary>
        /// Set in Awake and read by every static member; a second manager replaces it.
        /// </summary>
        private static GlobalObjectiveManager instance;

        /// <summary>
        /// Filled only by CreateObjective; the lookups below cast every entry to BaseObjective.
        /// </summary>
        List<GameEvent> objectives = new List<GameEvent>();
        /// <summary>
        /// Changed only through AddMapGoalRequirement and RemoveMapGoalRequirement.
        /// </summary>
        List<MapGoalRequirementObjective> mapGoalRequirements = new List<MapGoalRequirementObjective>();
        ObjectiveSettings objectivesDB;

        /// <summary>
        /// Raised by CompleteObjective after the data has been updated and, for map types, stored.
        /// </summary>
        public Action<ObjectiveData> onObjectiveCompleted;

        public static GlobalObjectiveManager Instance => instance;
        /// <summary>
        /// True when a MainMenu object exists at the moment objectives are built.
        /// </summary>
        public static bool IsMainMenu { get; private set; }
        #endregion

        #region Builtin methods 

        /// <summary>
        /// This class needs to run prior GameData Awake so it can be loaded in game.
        /// </summary>
        void Awake()
        {
            instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            OnInitialize();
        }

        private void OnDestroy()
        {
            // Saving on destroy writes meta progress that the timed save loop has not reached yet.
            MetaProgression.Save();
            StopAllCoroutines();
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Fetches all active objectives from the manager. These includes MapGoals, Achievements, Unlocks etc.
        /// </summary>
        public static List<GameEvent> GetAllObjectives()
        {
            // Returns the live list, so callers that change it change the manager's state.
            return instance.objectives;
        }

        /// <summary>
        /// Gets all MapGoal objectives and ignores the rest, also returns those that are not completed.
        /// </summary>
        public static List<BaseObjective> GetAllMapGoals()
        {
            // Incomplete map goals are included; GetAllCompletedMapGoals filters by state as well.
            List<BaseObjective> mapGoals = new List<BaseObjective>();
            for (int i = 0; i < instance.objectives.Count; i++)
            {
                BaseObjective baseObjective = (BaseObjective)instance.objectives[i];
                if (baseObjective.Type == ObjectiveType.MapGoal)
                {
                    mapGoals.Add(baseObjective);
                }
            }
            return mapGoals;
        }

        /// <summary>
        /// Matches the exact runtime type only, so a subclass of T does not count. Example:
        /// IsObjectiveActive&lt;MetaObjective&gt;() is always false, because MetaObjective is
        /// abstract.
        /// </summary>
        public static bool IsObjectiveActive<T>() where T : BaseObjective
        {
            for (int i = 0; i < instance.objectives.Count; i++)
            {
                BaseObjective baseObjective = (BaseObjective)instance.objectives[i];

                if (baseObjective.GetType().Equals(typeof(T)) && baseObjective.GameEventState == GameEventState.Active)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets all MapGoal objectives and ignores the rest.
        /// </summary>
        public static List<BaseObjective> GetAllCompletedMapGoals()
        {
            List<BaseObjective> mapGoals = new List<BaseObjective>();
            for (int i = 0; i < instance.objectives.Count; i++)
            {
                BaseObjective baseObjective = (BaseObjective)instance.objectives[i];
                if (baseObjective.Type == ObjectiveType.MapGoal && baseObjective.GameEventState == GameEventState.Completed)
                {
                    mapGoals.Add(baseObjective);
                }
            }

            return mapGoals;
        }

        /// <summary>
        /// Map goals and map requirements are looked up by uniqueID in the local player's saved
        /// list, giving null if absent. Achievement, GlobalStat, Unlock and Quest go to
        /// MetaProgression. Any other type, such as Descriptive or Highscore, gives null.
        /// </summary>
        public static ObjectiveData GetObjectiveData(string id, ObjectiveType objectiveType)
        {
            if (objectiveType == ObjectiveType.MapGoal || objectiveType == ObjectiveType.MapRequirement)
            {
                // Find saved from GameData that holds all current map specific objectives.
                return Game.currentGame.localPlayer.GetObjectives().Find(x => x.uniqueID == id);
            }
            else
            {
                if (objectiveType == ObjectiveType.Achievement || objectiveType == ObjectiveType.GlobalStat || objectiveType == ObjectiveType.Unlock || objectiveType == ObjectiveType.Quest)
                {
                    {
                        return MetaProgression.GetObjectiveData(id);
                    }
                }
            }

            return null;
        }

        public static bool IsObjectiveCompleted(string id, ObjectiveType objectiveType)
        {
            // The ID must resolve to saved data for that type; a null result makes the state read
            // throw.
            return GetObjectiveData(id, objectiveType).state == GameEventState.Completed;
        }

        public static void CompleteObjective(BaseObjective baseObjective, ObjectiveData objectiveData, GameEvent gameEvent, ObjectiveType objectiveType)
        {
            // The data takes the event's state and progress before it is stored, so
            // onObjectiveCompleted listeners see the completed values.
            objectiveData.Update(gameEvent);
            SetObjectiveData(objectiveData, objectiveType);

            instance.onObjectiveCompleted?.Invoke(objectiveData);

            // This don't work in Menu.
            if (Game.currentGame != null)
            {
                // The quest notification needs a running game's menu, so it is skipped in the main
                // menu.
                if (baseObjective is QuestObjective)
                {
                    Game.currentGame.gameMenu.TriggerQuestCompletedNotification((QuestObjective)baseObjective);
                }
            }
        }

        /// <summary>
        /// Only map goals and map requirements are written here, to the local player; other types
        /// are not written.
        /// </summary>
        public static void SetObjectiveData(ObjectiveData objectiveData, ObjectiveType objectiveType)
        {
            if (objectiveType == ObjectiveType.MapGoal || objectiveType == ObjectiveType.MapRequirement)
            {
                Game.currentGame.localPlayer.SetObjective(objectiveData);
                return;
            }
        }

        /// <summary>
        /// Returns the first entry matching both ID and type, or null; the type argument separates
        /// an ID shared by two types.
        /// </summary>
        public static BaseObjective GetObjective(string id, ObjectiveType objectiveType)
        {
            for (int i = 0; i < instance.objectives.Count; i++)
            {
                BaseObjective baseObjective = (BaseObjective)instance.objectives[i];
                if (baseObjective.ID.Equals(id) && baseObjective.Type == objectiveType)
                {
                    return baseObjective;
                }
            }

            return null;
        }


        public static void TryOpenMapRating()
        {
            if (Game.currentGame != null)
            {
                Game.currentGame.gameMenu.TryUpdateAndOpenMapRatingPanel();
            }
        }

        #endregion

        #region MapGoalRequirements

        public static void AddMapGoalRequirement(MapGoalRequirementObjective mapGoalRequirement)
        {
            instance.mapGoalRequirements.Add(mapGoalRequirement);
        }

        public static void RemoveMapGoalRequirement(MapGoalRequirementObjective mapGoalRequirement)
        {
            instance.mapGoalRequirements.Remove(mapGoalRequirement);
        }

        /// <summary>
        /// True when any registered Win requirement has saved data in the Active state. With no
        /// saved data at all it is false, even if Win requirements are registered.
        /// </summary>
        public static bool HasActiveWinMapRequirementsData()
        {
            List<ObjectiveData> loadedData = Game.currentGame.localPlayer.GetObjectives();

            if (loadedData == null || loadedData.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < instance.mapGoalRequirements.Count; i++)
            {
                if (instance.mapGoalRequirements[i].MapGoalRequirementType == MapGoalRequirementType.Win)
                {
                    ObjectiveData data = loadedData.Find(x => x.uniqueID == instance.mapGoalRequirements[i].ID);
                    if (data != null)
                    {
                        if (data.state == GameEventState.Active)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the live requirement objectives' states rather than saved data.
        /// </summary>
        public static bool HasRequirement(MapGoalRequirementType mapGoalRequirementType, GameEventState gameEventState)
        {
            for (int i = 0; i < instance.mapGoalRequirements.Count; i++)
            {
                if (instance.mapGoalRequirements[i].MapGoalRequirementType == mapGoalRequirementType && instance.mapGoalRequirements[i].GameEventState == gameEventState)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HasActiveWinningRequirement()
        {
            return HasRequirement(MapGoalRequirementType.Win, GameEventState.Active);
        }

        public static bool HasCompletedLoseRequirement()
        {
            return HasRequirement(MapGoalRequirementType.Lose, GameEventState.Failed);
        }

        #endregion

        #region Edit Objectives
        /// <summary>
        /// An ID with no saved entry, or a saved state other than Completed or Failed, may be
        /// created. A finished map goal or requirement is recreated only when the panel keeps such
        /// objectives instead of destroying them. For other types the loop goes on and the result
        /// is true.
        /// </summary>
        public static bool CanCreateMapObjective(string uniqueID, ObjectiveType objectiveType)
        {
            List<ObjectiveData> loadedData = Game.currentGame.localPlayer.GetObjectives();

            if (loadedData == null)
            {
                return true;
            }

            for (int i = 0; i < loadedData.Count; i++)
            {
                if (loadedData[i].uniqueID == uniqueID)
                {
                    if (loadedData[i].state == GameEventState.Completed || loadedData[i].state == GameEventState.Failed)
                    {
                        if (objectiveType == ObjectiveType.MapGoal)
                        {
                            return !Game.currentGame.gameMenu.GetObjectivePanel().IsMapObjectiveDestroyOnCompletion();
                        }
                        else if (objectiveType == ObjectiveType.MapRequirement)
                        {
                            return !Game.currentGame.gameMenu.GetObjectivePanel().IsMapRequirementDestroyOnCompletion();
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The setting's own CanCreate still applies. The event is marked dynamic before
        /// Initialize, which lets MetaObjective initialize at once instead of waiting for game
        /// initialization.
        /// </summary>
        public static void CreateDynamicObjective(string uniqueID)
        {
            GameEventSetting gameEventSetting = instance.objectivesDB.GetSettingByID(uniqueID);
            GameEvent gameEvent = instance.TryCreateObjective(gameEventSetting);
            if(gameEvent != null)
            {
                ((BaseObjective)gameEvent).IsDynamic = true;
                gameEvent.Initialize();
            }
        }
        #endregion
        #region Init

        /// <summary>
        /// Initializes from GameManager level so objectives can be created.
        /// </summary>
        public void OnInitialize()
        {
            // Don't connect in main menu
            if (Game.currentGame == null)
            {
                // With no game to wait on, objectives are built immediately.
                objectivesDB = Configurations._configs.objectives;

                InitializeObjectives();
                return;
            }

            objectivesDB = Configurations._configs.objectives;
            // LateStart unsubscribes itself, so the deferred build runs once.
            Game.currentGame.onLateStartLocalGame += LateStart;
        }

        /// <summary>
        /// Initializes objectives late after everything else has been initialized.
        /// </summary>
        void LateStart()
        {
            Game.currentGame.onLateStartLocalGame -= LateStart;

            InitializeObjectives();
        }

        void InitializeObjectives()
        {
            // Uses Unity's object-to-bool conversion: true when a MainMenu was found.
            IsMainMenu = FindObjectOfType<MainMenu>();

            objectivesDB.GetAllSettings();
            for (int i = 0; i < objectivesDB.GetAllSettings().Count; i++)
            {
                TryCreateObjective(objectivesDB.GetAllSettings()[i]);
            }

            // Every objective is created before any is initialized, so during Initialize the full
            // list is already visible to lookups such as GetAllMapGoals.
            objectives.ForEach(x => x.Initialize());

            // Start timer to save objective data regularly since on quite the game might not save.
            StartCoroutine(SaveRoutine());
        }

        GameEvent TryCreateObjective(GameEventSetting setting)
        {
            // A setting with no prefab, or whose creation conditions fail, yields no objective and
            // returns null.
            if (setting.GetPrefab == null || !setting.CanCreate())
            {
                return null;
            }

            return CreateObjective(setting);
        }

        GameEvent CreateObjective(GameEventSetting setting)
        {
            GameObject obj = Instantiate(setting.GetPrefab);
            obj.name = setting.GetName;
            // Parenting under the manager means the objectives are destroyed along with it.
            obj.transform.parent = transform;

            // The prefab needs a GameEvent component on its root GameObject, or null is added to
            // the list.
            GameEvent gameEvent = obj.GetComponent<GameEvent>();
            objectives.Add(gameEvent);
            return gameEvent;
        }

        /// <summary>
        /// Runs until the manager is destroyed or OnDestroy calls StopAllCoroutines; the interval
        /// is MetaProgression.SaveTime.
        /// </summary>
        IEnumerator SaveRoutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(MetaProgression.SaveTime);
                MetaProgression.Save();
            }
        }
        #endregion
    }

}
