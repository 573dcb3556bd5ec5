/*
 * Displayed map objective whose state persists through GlobalObjectiveManager and whose completion
 * is polled by the tick system. Initialize only subscribes to the game's initialization-complete
 * event. Base initialization and tick registration happen in InitializeMapGoal once that event
 * fires. Each tick checks TryComplete; on success the objective completes, reports to the manager
 * and unregisters. Progress changes are written back as ObjectiveData.
 */
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Audio;
using SelviNia.Gameplay;
using SelviNia.UI;
using SelviNia.TickSystem;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class MapGoalObjective : DisplayedObjective
    {
        /// <summary>
        /// Saved record for this objective, loaded or created in LoadState and updated on every
        /// progress change.
        /// </summary>
        protected ObjectiveData objectiveData;

        /// <summary>
        /// Polled once per Seconds tick. The same tick type must be used to add and to remove the
        /// callback.
        /// </summary>
        private TickType tickType = TickType.Seconds;

        public override void Initialize()
        {
            DisplayObjective = true;

            SelviNia.Gameplay.Game.currentGame.onGameInitializationComplete += InitializeMapGoal;
        }

        private void InitializeMapGoal()
        {
            base.Initialize();

            TimeTickSystem.Instance.Add(tickType, UpdateComponents);
        }

        private void UpdateComponents()
        {
            // An objective that is already finished or failed unregisters on its next tick instead
            // of polling forever.
            if (IsCompleted || IsFailed)
            {
                TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
                return;
            }

            if (TryComplete())
            {
                OnComplete();
                GlobalObjectiveManager.CompleteObjective(this, objectiveData, this, objectiveType);
                TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
            }
        }

        protected override void OnProgressChanged()
        {
            base.OnProgressChanged();

            GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
        }

        protected override void LoadState()
        {
            // Existing data restores the state and progress. Otherwise a new record with the
            // current state and progress 0 is saved right away, so later updates find it.
            objectiveData = GlobalObjectiveManager.GetObjectiveData(ID, objectiveType);
            if (objectiveData != null)
            {
                GameEventState = objectiveData.state;

                if (objectiveCounter != null)
                    objectiveCounter.Progress = objectiveData.progress;
            }
            else
            {
                objectiveData = new ObjectiveData(ID, GameEventState, 0);
                GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), objectiveType);
            }
        }

        public override bool CanCreateEvent()
        {
            // The manager can refuse a map objective by ID and type even when the base allows
            // creation.
            if (base.CanCreateEvent() && GlobalObjectiveManager.CanCreateMapObjective(ID, objectiveType))
            {
                return true;
            }

            return false;
        }

        public override void OnComplete()
        {
            base.OnComplete();

            PlayCompletedAudio();
        }

        private void PlayCompletedAudio()
        {
            AudioClip clip = Configurations._configs.objectives.GetCompletedAudioClip();
            if (clip != null)
            {
                AudioSystem.Spawn2DSourceOneShot(
                    clip,
                    Configurations._configs.objectives.GetCompletedVolume(),
                    AudioChannel.System,
                    true
                );
            }
        }

        #region UnityEvents
        private void OnDestroy()
        {
            // Unregisters on destroy so the tick system stops calling into a destroyed objective.
            TimeTickSystem.Instance.Remove(tickType, UpdateComponents);
        }

        #endregion
    }
}
