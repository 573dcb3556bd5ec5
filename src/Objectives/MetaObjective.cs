/*
 * Objective whose state and progress persist through the global manager's saved data.
 * Initialization waits until the game reports initialization complete, except in the main menu or
 * for dynamic objectives. Unfinished objectives then register a frequent tick that tries
 * completion and unregisters once they are completed or failed. Completion and each progress
 * change write the data back through the manager.
 */
using System;
using System.Collections.Generic;
using SelviNia.GameEvents;
using SelviNia.Gameplay;
using SelviNia.TickSystem;
using UnityEngine;

namespace SelviNia.Objectives
{
    public abstract class MetaObjective : DisplayedObjective
    {
        #region Members
        TickType tickType = TickType.Frequent;
        protected ObjectiveData objectiveData;
        #endregion

        public override void Initialize()
        {
            if (Game.currentGame == null || IsDynamic)
            {
                LateInitialize();
                return;
            }

            Game.currentGame.onGameInitializationComplete += LateInitialize;
        }

        protected virtual void LateInitialize()
        {
            base.Initialize();

            // Objectives restored as completed skip the tick entirely.
            if (GameEventState != GameEventState.Completed)
            {
                TimeTickSystem.Instance.Add(tickType, UpdateComponents);
            }
        }

        void UpdateComponents()
        {
            // Unregistering inside the tick callback stops polling for objectives that were failed
            // or completed elsewhere.
            if (IsCompleted || IsFailed)
            {
                TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
                return;
            }

            if (TryComplete())
            {
                OnComplete();
            }
        }

        public override void OnComplete()
        {
            base.OnComplete();

            GlobalObjectiveManager.CompleteObjective(this, objectiveData, this, objectiveType);
            TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
        }

        protected override void OnProgressChanged()
        {
            base.OnProgressChanged();

            GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
        }

        protected override void LoadState()
        {
            objectiveData = GlobalObjectiveManager.GetObjectiveData(ID, objectiveType);

            // A saved Inactive state keeps the objective's own starting state instead of
            // overwriting it.
            if (objectiveData.state != GameEventState.Inactive)
            {
                GameEventState = objectiveData.state;
            }

            if (objectiveCounter != null)
            {
                objectiveData.ObjectiveType = Type;
                // Setting Progress to a different saved value raises the counter's
                // onProgressChanged.
                objectiveCounter.Progress = objectiveData.progress;
            }
        }

        protected virtual void OnCreateIsCompleted()
        {
        }

        /// <summary>
        /// A saved objective that is already completed is never created again; OnCreateIsCompleted
        /// lets subclasses react to that case.
        /// </summary>
        public override bool CanCreateEvent()
        {
            if (GlobalObjectiveManager.GetObjectiveData(ID, objectiveType).state == GameEventState.Completed)
            {
                OnCreateIsCompleted();
                return false;
            }
            else
            {
                return base.CanCreateEvent();
            }
        }
    }
}
