/*
 * Defines an abstract game event whose completion is decided by an ObjectiveCounter component on
 * the same object, with ObjectiveReward components attached alongside it. Initialize marks the
 * event running, hooks the counter's progress callback so it is forwarded through
 * onProgressChanged, hands every reward this objective, and finally calls the LoadState hook.
 * OnComplete raises both the progress and state callbacks. Creation is allowed only if every
 * ICanCreateGameEvent component on the object agrees.
 */
using System;
using MyBox;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    [Serializable]
    public abstract class BaseObjective : GameEvent
    {
        [SerializeField, ReadOnly]
        protected ObjectiveType objectiveType;
        [SerializeField, HideInInspector]
        private bool manualMode = false;

        protected ObjectiveCounter objectiveCounter = null;
        protected ObjectiveReward[] objectiveRewards = null;

        public ObjectiveType Type { get => objectiveType; set => objectiveType = value; }
        public int GetProgress => objectiveCounter == null ? 0 : objectiveCounter.Progress;
        public int GetRequiredAmount => objectiveCounter == null ? 0 : objectiveCounter.RequiredAmount;
        /// <summary>
        /// Before Initialize has cached them, the rewards are fetched from the components on every
        /// access.
        /// </summary>
        public ObjectiveReward[] GetObjectiveRewards => objectiveRewards == null ? GetComponents<ObjectiveReward>() : objectiveRewards;

        public bool IsDynamic { get; set; } = false;
        public bool ManualMode { get => manualMode; set => manualMode = value; }

        public Action onProgressChanged = null;
        public Action onStateChanged = null;

        public override void Initialize()
        {
            base.Initialize();

            // Initialize always switches manual mode on, whatever value was serialized.
            manualMode = true;
            GameEventState = GameEventState.Running;

            objectiveCounter = GetComponent<ObjectiveCounter>();
            if (objectiveCounter != null)
            {
                objectiveCounter.Initialize();
                objectiveCounter.onProgressChanged += OnProgressChanged;
            }

            objectiveRewards = GetComponents<ObjectiveReward>();
            var rewards = objectiveRewards;
            rewards?.ForEach(x => x.Initialize(this));

            // LoadState runs last, so overrides that restore saved state can rely on the counter
            // and rewards already being set up.
            LoadState();
        }

        protected virtual void OnProgressChanged()
        {
            onProgressChanged?.Invoke();
        }

        public override bool TryComplete()
        {
            // Requires Initialize to have found an ObjectiveCounter, since the counter's result is
            // returned directly.
            return objectiveCounter.ReachedCounter();
        }

        protected virtual void LoadState()
        {

        }

        public override void OnComplete()
        {
            base.OnComplete();
            onProgressChanged?.Invoke();
            onStateChanged?.Invoke();
        }

        public override bool CanCreateEvent()
        {
            // With no such components the loop never runs and creation is allowed.
            ICanCreateGameEvent[] creates = GetComponents<ICanCreateGameEvent>();
            foreach (ICanCreateGameEvent create in creates)
            {
                if (!create.CanCreate())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
