using System;
using UnityEngine;

namespace SelviNia.GameEvents
{
    /// <summary>
    /// Base of objectives and hints: an event object created from its setting, that can be
    /// triggered (shown), completed or failed, raises its events and keeps its state.
    /// Its IGameEventTrigger components decide when it may trigger and complete.
    /// </summary>
    public abstract class GameEvent : MonoBehaviour
    {
        [SerializeField] protected string id = string.Empty;
        [SerializeField] private GameEventState gameEventState = GameEventState.Inactive;

        protected IGameEventTrigger[] gameEventTriggers = new IGameEventTrigger[0];

        public Action onComplete;
        public Action<GameEvent> onCanTrigger;
        public Action onTrigger;
        public Action onInitializationComplete;

        /// <summary>
        /// The id of the setting the event was made from; the object name when none is set.
        /// </summary>
        public string ID { get => string.IsNullOrEmpty(id) ? name : id; set => id = value; }
        public GameEventState GameEventState { get => gameEventState; set => gameEventState = value; }

        public bool IsActive => gameEventState == GameEventState.Active;
        public bool IsFailed => gameEventState == GameEventState.Failed;
        /// <summary>
        /// Every finished-with-success state counts, so a completed event is never completed again
        /// after its state was changed on completion (CompleteNew, WasObjective) or archived.
        /// </summary>
        public bool IsCompleted => gameEventState == GameEventState.Completed || gameEventState == GameEventState.CompleteNew
            || gameEventState == GameEventState.WasObjective || gameEventState == GameEventState.Archived;

        /// <summary>
        /// Prefab templates are kept inactive, so the event object comes alive here. The triggers
        /// are initialized, and once the subclass reports onInitializationComplete the event tries
        /// to trigger.
        /// </summary>
        public virtual void Initialize()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            gameEventTriggers = GetComponents<IGameEventTrigger>();
            for (int i = 0; i < gameEventTriggers.Length; i++)
            {
                gameEventTriggers[i].Initialize(this);
            }

            onInitializationComplete -= TryTrigger;
            onInitializationComplete += TryTrigger;
        }

        /// <summary>
        /// Asks every trigger; when all allow it, listeners are told that the event can be shown
        /// (hints queue it and call OnTrigger when its turn comes).
        /// </summary>
        public virtual void TryTrigger()
        {
            if (IsActive || IsCompleted || IsFailed)
            {
                return;
            }

            for (int i = 0; i < gameEventTriggers.Length; i++)
            {
                if (!gameEventTriggers[i].CanTrigger())
                {
                    return;
                }
            }

            onCanTrigger?.Invoke(this);
        }

        public virtual void OnTrigger()
        {
            gameEventState = GameEventState.Active;
            onTrigger?.Invoke();
        }

        /// <summary>
        /// Completes the event when every trigger allows it. Returns whether it was completed.
        /// </summary>
        public virtual bool TryComplete()
        {
            if (IsCompleted || IsFailed)
            {
                return false;
            }

            for (int i = 0; i < gameEventTriggers.Length; i++)
            {
                if (!gameEventTriggers[i].CanComplete())
                {
                    return false;
                }
            }

            OnComplete();
            return true;
        }

        /// <summary>
        /// The state is set before onComplete is raised, so listeners read the event as completed
        /// (and may change the state further).
        /// </summary>
        public virtual void OnComplete()
        {
            gameEventState = GameEventState.Completed;
            onComplete?.Invoke();
        }

        /// <summary>
        /// Every ICanCreateGameEvent component on the object must agree.
        /// </summary>
        public virtual bool CanCreateEvent()
        {
            ICanCreateGameEvent[] creates = GetComponents<ICanCreateGameEvent>();
            for (int i = 0; i < creates.Length; i++)
            {
                if (!creates[i].CanCreate())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
