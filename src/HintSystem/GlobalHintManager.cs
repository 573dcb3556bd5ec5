/*
 * Owns the hint lifecycle for a scene. It loads the persisted HintData, makes sure one tooltip
 * panel and one UI reference overlay exist, and instantiates a hint from each configured prefab
 * that passes its type and creation checks. It then initializes those hints, first waiting for
 * game initialization or for the game to be unpaused when needed. Hints enqueue themselves when
 * they can trigger, and only the head of hintsQueue is ever triggered. Most of the static API
 * reads the instance field directly, so it needs Awake to have run, and HintData must be set up
 * before any hint is created because creation reads it.
 */
using UnityEngine;
using System.Collections.Generic;
using SelviNia.TickSystem;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using SelviNia.Configs;
using UnityEngine.UI;

#pragma warning disable
namespace SelviNia.HintSystem
{
    public class GlobalHintManager : MonoBehaviour
    {
        [SerializeField] private HintPositionHelper hintPositionHelperPrefab;
        
        /// <summary>
        /// Set by Awake. The static API below reads this field directly, while the Instance
        /// property falls back to a scene search when it is still null.
        /// </summary>
        private static GlobalHintManager instance;
        public static GlobalHintManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<GlobalHintManager>();
                }

                return instance;
            }
        }
        
        /// <summary>
        /// Every hint object created by CreateHint, parented under this manager; Clear destroys
        /// them all by reference.
        /// </summary>
        private List<GameEvent> hints = new List<GameEvent>();
        /// <summary>
        /// Hints waiting to be shown, in the order they became triggerable; index 0 is the one
        /// TryTriggerNextHint triggers.
        /// </summary>
        private List<GameEvent> hintsQueue = new List<GameEvent>();
        private HintData hintData;
        Hints hintsDB;
        HintTooltipPanelHelper tooltip;
        HintPositionHelper hintPositionHelper;
        
        [Header("Debug")]
        [SerializeField] private bool clearHints;
        /// <summary>
        /// True from OnInitialize until hints are initialized, which can take several ticks while
        /// paused; ResetHints does nothing during that window.
        /// </summary>
        private bool isInitializing;
        /// <summary>
        /// Raised after every created hint has had Initialize called.
        /// </summary>
        public System.Action onAfterInitialization;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            OnInitialize(true);
        }

        /// <summary>
        /// Inspector debug hook: ticking clearHints wipes the stored hint data and hint objects,
        /// rebuilds them as a non-start initialization, hides the tooltip, and then unticks itself.
        /// </summary>
        private void OnValidate()
        {
            if(clearHints)
            {
                clearHints = false;
                Clear();
                OnInitialize(false);
                HideTooltip();
            }
        }

        #region API
        /// <summary>
        /// Records the hint in HintData, which saves at once; a record with this ID later makes
        /// Hint.CanCreateEvent refuse to create it again. Ignored silently when no manager exists.
        /// </summary>
        public static void AddHintData(Hint hint)
        {
            if (instance == null)
                return;
            
            instance.hintData.Add(new HintData.HintInstance(hint.ID, hint.IsCompleted));
        }

        /// <summary>
        /// Called when a hint completes: drops it from the queue wherever it sits, then triggers
        /// the new head if one is waiting.
        /// </summary>
        public static void RemoveHintFromQueueAndTriggerNext(GameEvent hintEvent)
        {
            instance.hintsQueue.Remove((Hint)hintEvent);
            TryTriggerNextHint();
        }

        /// <summary>
        /// Removes the hint from the created list before destroying its object, so GetHintByID no
        /// longer finds it.
        /// </summary>
        public static void DestroyHint(GameEvent hintEvent)
        {
            instance.hints.Remove(hintEvent);
            Destroy(hintEvent.gameObject);
        }
        
        /// <summary>
        /// The three overloads match HintTooltipPanelHelper and forward to it unchanged; they need
        /// the tooltip that OnInitialize finds or creates.
        /// </summary>
        public static void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, bool buttonState = false)
        {
            instance.tooltip.ShowTooltip(titleLocaID, textLocaID, position, buttonState);
        }

        public static void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, HintDirection hintDirection, bool buttonState = false, bool hideGameMenuWhileActive = false, bool dontShowToggleState = false)
        {
            instance.tooltip.ShowTooltip(titleLocaID, textLocaID, position, hintDirection, buttonState, hideGameMenuWhileActive, dontShowToggleState);
        }

        public static void ShowTooltip(string titleLocaID, string textLocaID, Vector2 position, HintDirection hintDirection, Sprite sprite, bool buttonState = false, bool hideGameMenuWhileActive = false, bool dontShowToggleState = false)
        {
            instance.tooltip.ShowTooltip(titleLocaID, textLocaID, position, hintDirection, sprite, buttonState, hideGameMenuWhileActive, dontShowToggleState);
        }

        /// <summary>
        /// Null-guarded, unlike most of this API, so Clear, OnValidate and hints can call it
        /// whether or not a manager or tooltip exists.
        /// </summary>
        public static void HideTooltip()
        {
            if (instance != null && instance.tooltip != null)
            {
                instance.tooltip.HideTooltip();
            }
        }

        public static void SetTooltipPanelState(bool state)
        {
            if (instance != null && instance.tooltip != null)
            {
                instance.tooltip.SetPanelState(state);
            }
        }
        
        /// <summary>
        /// Completes the hint at the head of the queue, the one TryTriggerNextHint last triggered;
        /// with an empty queue a continue press does nothing.
        /// </summary>
        public static void OnContinue()
        {
            if (instance.hintsQueue.Count == 0)
                return;
            
            HideTooltip();
            instance.hintsQueue[0].OnComplete();
        }

        /// <summary>
        /// Empties the persisted HintData too, so previously completed hints become creatable again
        /// on the next initialization. It then destroys every created hint object and empties both
        /// lists.
        /// </summary>
        public static void Clear()
        {
            instance.hintData.Clear();

            for (int i = 0; i < instance.hints.Count; i++)
            {
                Destroy(instance.hints[i].gameObject);
            }

            instance.hints.Clear();
            instance.hintsQueue.Clear();
            
            HideTooltip();
        }

        /// <summary>
        /// Rebuilds all hints as a non-start initialization, so creation happens at once instead of
        /// waiting for game initialization. It is skipped while an earlier initialization is still
        /// pending.
        /// </summary>
        public static void ResetHints()
        {
            if (instance.isInitializing)
                return;
            
            Clear();
            instance.OnInitialize(false);
        }
        
        /// <summary>
        /// Hints reach this through onCanTrigger. Adding a hint triggers nothing while another hint
        /// at the head is active.
        /// </summary>
        public static void AddToHintQueueAndTryTrigger(GameEvent hintEvent)
        {
            instance.hintsQueue.Add((Hint)hintEvent);
            TryTriggerNextHint();
        }
        
        /// <summary>
        /// Shows at most one hint at a time: only the head is triggered, and only if it is not
        /// already active. Example: with queue [A active, B] nothing happens; once A completes and
        /// is removed, the queue is [B] and B is triggered.
        /// </summary>
        public static void TryTriggerNextHint()
        {
            if (instance.hintsQueue.Count == 0)
                return;

            if (instance.hintsQueue[0].IsActive)
                return;
            
            instance.hintsQueue[0].OnTrigger();
        }
        
        /// <summary>
        /// Only HintType.Tutorial has a stored flag; other types are handled as described in
        /// HintData.
        /// </summary>
        public static void SetHintTypeState(HintType hintType, bool state)
        {
            instance.hintData.SetHintState(hintType, state);
        }

        public static bool GetHintTypeState(HintType hintType)
        {
            return instance.hintData.GetHintState(hintType);
        }

        /// <summary>
        /// Linear search that returns the first match or null. Hints that were never created,
        /// because their type is off or their creation check failed, are not found.
        /// </summary>
        public static GameEvent GetHintByID(string id)
        {
            for (int i = 0; i < instance.hints.Count; i++)
            {
                if (instance.hints[i].ID == id)
                    return instance.hints[i];
            }

            return null;
        }
        
        /// <summary>
        /// True as soon as any record with this ID exists, whatever its stored state flag says.
        /// </summary>
        public static bool HasHintBeenCompletedById(string id)
        {
            if (instance.hintData.GetHintInstanceByID(id) == null)
                return false;

            return true;
        }

        public static void AddUiReferenceHelper(UIReferenceHelper uIReferenceHelper)
        {
            instance.hintPositionHelper.AddUiReferenceHelper(uIReferenceHelper);
        }

        /// <summary>
        /// Falls back to the DefaultCenter helper when the type is not registered, and returns null
        /// when that is missing as well.
        /// </summary>
        public static UIReferenceHelper GetUIReferenceHelperByType(UIReferenceHelper.UiElementType type)
        {
            return instance.hintPositionHelper.GetUIReferenceHelperByType(type);
        }
        #endregion

        /// <summary>
        /// gameStart is true only from Start; any rerun passes false so hints are created at once.
        /// HintData is recreated and reloaded each time, before any hint is created, because
        /// creation checks its type flags and completed records.
        /// </summary>
        public void OnInitialize(bool gameStart)
        {
            isInitializing = true;
            
            hintsDB = Configurations._configs.hints;
            hintData = new HintData();
            hintData.Initialize();

            GameAndNonGameInit(gameStart);
        }

        private void GameAndNonGameInit(bool gameStart)
        {
            CreatTooltipPanel();
            CreateUiReferenceHelperOverlay();
            
            // On the first start with a running game, creation waits for the game's initialization
            // event. The handlers are added in this order so that hints exist before they are
            // initialized. Without a game, or on a rerun, both steps happen now.
            if (Game.currentGame == null || !gameStart)
            {
                TryCreateHints();
                InitializeHints();
            }
            else
            {
                Game.currentGame.onGameInitializationComplete += TryCreateHints;
                Game.currentGame.onGameInitializationComplete += InitializeHints;
            }
        }

        /// <summary>
        /// One hint per configured setting, in configuration order; settings that fail CreateHint's
        /// checks produce nothing.
        /// </summary>
        private void TryCreateHints()
        {
            for (int i = 0; i < hintsDB.GetAllSettings().Count; i++)
            {
               CreateHint(hintsDB.GetAllSettings()[i]);
            }
        }

        /// <summary>
        /// While paused, initialization is handed to DelayedInitialization, which retries on every
        /// Tick_0 tick; isInitializing stays true until then.
        /// </summary>
        private void InitializeHints()
        {
            if(Settings.CurrentSettings.isPaused)
            {
                TimeTickSystem.Instance.Add(TickType.Tick_0, DelayedInitialization);
                return;
            }
            
            hints.ForEach(x => x.Initialize());
            onAfterInitialization?.Invoke();
            
            isInitializing = false;
        }

        /// <summary>
        /// Keeps returning until the game is unpaused. The first unpaused tick initializes all
        /// hints, raises onAfterInitialization and unregisters itself, so it runs only once.
        /// </summary>
        private void DelayedInitialization()
        {
            if(Settings.CurrentSettings.isPaused)
            {
                return;
            }
            
            isInitializing = false;
            
            hints.ForEach(x => x.Initialize());
            onAfterInitialization?.Invoke();
            
            TimeTickSystem.Instance.Remove(TickType.Tick_0,DelayedInitialization);
        }

        /// <summary>
        /// All checks run against the prefab's own Hint component before anything is instantiated.
        /// Disabled hint types, and hints that are already recorded or whose conditions refuse
        /// creation, never get a scene object.
        /// </summary>
        private void CreateHint(GameEventSetting hintSetting)
        {
            if(hintSetting.GetPrefab == null)
            {
                Debug.LogWarning(hintSetting.GetName + " has no prefab assigned.");
                return;
            }
            
            Hint h = hintSetting.GetPrefab.GetComponent<Hint>();
            
            if(!GetHintTypeState(h.GetHintType))
            {
                return;
            }
            
            if(!h.CanCreateEvent())
            {
                return;
            }
            
            GameObject hint = Instantiate(hintSetting.GetPrefab);
            hint.name = hintSetting.GetName;
            hint.transform.parent = transform;

            GameEvent gameEvent = hint.GetComponent<GameEvent>();
            
            hints.Add(gameEvent);
        }

        /// <summary>
        /// Reuses the helper already held, then any in the scene, and only instantiates the prefab
        /// from the hints configuration when none exists, so repeated initializations do not stack
        /// panels.
        /// </summary>
        private void CreatTooltipPanel()
        {
            if(tooltip != null)
            {
                return;
            }
            
            tooltip = FindObjectOfType<HintTooltipPanelHelper>();

            if (tooltip == null)
            {
                tooltip = Instantiate(hintsDB.GetTooltipPrefab()).GetComponent<HintTooltipPanelHelper>();
            }
        }

        /// <summary>
        /// Same reuse rule for the UI reference overlay, which falls back to the serialized prefab.
        /// </summary>
        private void CreateUiReferenceHelperOverlay()
        {
            if(hintPositionHelper != null)
            {
                return;
            }
            
            hintPositionHelper = FindObjectOfType<HintPositionHelper>();

            if (hintPositionHelper == null)
            {
                hintPositionHelper = Instantiate(hintPositionHelperPrefab);
            }
        }
    }
}
#pragma warning restore
