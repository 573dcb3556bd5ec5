/*
 * Abstract trigger condition attached to a hint's GameEvent. Its HintTrigger mode decides what
 * firing means: a Manual condition triggers the event, and any other mode completes it. Subclasses
 * that set waitCondition before Initialize are polled on the Tick_0_2 tick until ConditionCheck
 * returns true, then fire once and stop polling. requiredCompletedCondition chains conditions, so
 * this one cannot complete until the other has fired.
 */
using System.Collections.Generic;
using SelviNia.GameEvents;
using SelviNia.TickSystem;
using UnityEngine;
#pragma warning disable
namespace SelviNia.HintSystem
{
    public abstract class HintCondition : MonoBehaviour, IGameEventTrigger
    {
        [SerializeField] protected HintTrigger hintTrigger;
        [SerializeField] protected HintCondition requiredCompletedCondition;
        protected bool waitCondition;
        private TickType tickType = TickType.Tick_0_2;
        protected GameEvent gameEvent;
        
        public HintTrigger GetHintTrigger => hintTrigger;
        
        public bool IsTriggered { get; protected set; }
        
        /// <summary>
        /// Non-Manual conditions never hold back triggering; a Manual one allows it only after it
        /// has fired.
        /// </summary>
        public virtual bool CanTrigger()
        {
            if (hintTrigger != HintTrigger.Manual)
                return true;
            
            if (IsTriggered)
                return true;
            
            return false;
        }

        /// <summary>
        /// Order matters: a required condition that has not fired blocks completion in every mode.
        /// After that, Disappears completes only while the event is active, Manual always can, and
        /// any other mode returns false unless overridden.
        /// </summary>
        public virtual bool CanComplete()
        {
            if (requiredCompletedCondition != null && !requiredCompletedCondition.IsTriggered)
                return false;
            
            if(hintTrigger == HintTrigger.Disappears && gameEvent.IsActive)
                return true;
            
            if (hintTrigger == HintTrigger.Manual)
                return true;
            
            return false;
        }

        public virtual void OnTrigger()
        {
            IsTriggered = true;
            
            if (hintTrigger == HintTrigger.Manual)
            {
                gameEvent.TryTrigger();
            }
            else
            {
                gameEvent.TryComplete();
            }
        }
        
        /// <summary>
        /// waitCondition is read only here, so a subclass must set it before calling this.
        /// </summary>
        public virtual void Initialize(GameEvent gameEvent)
        {
            this.gameEvent = gameEvent;
            if(waitCondition)
                TimeTickSystem.Instance.Add(tickType, WaitForCondition);
        }
        
        /// <summary>
        /// The base never fires by polling; subclasses override this to test their condition.
        /// </summary>
        public virtual bool ConditionCheck()
        {
            return false;
        }

        protected void WaitForCondition()
        {
            if (ConditionCheck())
            {
                OnTrigger();
                TimeTickSystem.Instance.Remove(tickType, WaitForCondition);
            }
        }

        /// <summary>
        /// Unregisters polling when destroyed, but only while the tick system still exists, so a
        /// condition destroyed before firing leaves no callback behind.
        /// </summary>
        private void OnDestroy()
        {
            if(TimeTickSystem.Instance)
                TimeTickSystem.Instance.Remove(tickType, WaitForCondition);
        }
    }
}
#pragma warning restore
