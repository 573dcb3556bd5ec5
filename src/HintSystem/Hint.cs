/*
 * Base class for a hint: a GameEvent that, once initialized, queues itself with GlobalHintManager
 * when it can trigger. On completion it records tutorial hints as done and hands the queue on to
 * the next hint. Its creation check refuses hints already recorded in HintData.
 */
using System.Collections.Generic;
using SelviNia.GameEvents;
using UnityEngine;
#pragma warning disable
namespace SelviNia.HintSystem
{
    public class Hint : GameEvent
    {
        [Header("Hint")]
        [SerializeField] protected HintType hintType = HintType.Tutorial;
        [SerializeField] protected HintDirection hintDirection;
        [SerializeField] protected bool hideGameMenuWhileActive;

        public HintType GetHintType => hintType;
        public HintDirection GetHintDirection => hintDirection;
        public bool HideGameMenuWhileActive => hideGameMenuWhileActive;

        public override void Initialize()
        {
            base.Initialize();
            
            // Triggering goes through the manager's queue rather than happening immediately, which
            // keeps hints from showing at the same time.
            this.onCanTrigger += OnCanTrigger;
            this.onComplete += OnCompleteHint;
        }

        public void OnCanTrigger(GameEvent gameEvent)
        {
            GlobalHintManager.AddToHintQueueAndTryTrigger(gameEvent);
        }

        protected virtual void OnCompleteHint()
        {
            // Unsubscribes itself first, so a repeated completion does not record or dequeue the
            // hint again.
            onComplete -= OnCompleteHint;

            // Only tutorial hints are persisted, so only they are kept from being created on later
            // runs.
            if (hintType == HintType.Tutorial)
            {
                GlobalHintManager.AddHintData(this);
            }
            
            GlobalHintManager.RemoveHintFromQueueAndTriggerNext(this);
        }

        /// <summary>
        /// Every ICanCreateGameEvent component on the same object must agree; with none attached,
        /// an unrecorded hint is always creatable.
        /// </summary>
        public override bool CanCreateEvent()
        {
            if (GlobalHintManager.HasHintBeenCompletedById(ID))
                return false;

            IEnumerable<ICanCreateGameEvent> gameEventConditions = GetComponents<ICanCreateGameEvent>();

            foreach (var gameEventCreationCondition in gameEventConditions)
            {
                if(!gameEventCreationCondition.CanCreate())
                    return false;
            }

            return true;
        }
    }
}
#pragma warning restore
