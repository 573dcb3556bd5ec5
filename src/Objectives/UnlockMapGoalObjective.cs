/*
 * Unlock objective whose progress is shared with the map goal record of the same ID. LoadState
 * reads its own unlock data but takes progress from the MapGoal record, creating that record with
 * 0 if it is missing. OnProgressChanged writes progress back to the MapGoal record, and completion
 * plays the configured audio.
 */
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Audio;

namespace SelviNia.Objectives
{
    public class UnlockMapGoalObjective : MetaObjective
    {
        public override void Initialize()
        {
            DisplayObjective = true;
            objectiveType = ObjectiveType.Unlock;

            GetIconType = objectiveIconType;

            base.Initialize();
        }


        protected override void OnProgressChanged()
        {
            base.OnProgressChanged();
            GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), ObjectiveType.MapGoal);
        }

        protected override void LoadState()
        {
            // The unlock record must already exist, because its ObjectiveType is set below without
            // a null check.
            objectiveData = GlobalObjectiveManager.GetObjectiveData(ID, objectiveType);

            ObjectiveData metaObjectiveData = GlobalObjectiveManager.GetObjectiveData(ID, ObjectiveType.MapGoal);

            objectiveData.ObjectiveType = Type;

            if (metaObjectiveData != null)
            {
                objectiveData.progress = metaObjectiveData.progress;

                if (objectiveCounter != null)
                    objectiveCounter.Progress = metaObjectiveData.progress;
            }
            else
            {
                objectiveData.progress = 0;
                GlobalObjectiveManager.SetObjectiveData(objectiveData.Update(this), ObjectiveType.MapGoal);
            }
        }

        public override void OnComplete()
        {
            base.OnComplete();

            PlayCompletedAudio();
        }

        private void PlayCompletedAudio()
        {
            AudioClip clip = Configurations._configs.objectives.GetCompletedAudioClip();
            // With no clip configured, completion stays silent; otherwise the clip plays once as
            // 2D audio on the System channel.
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
    }
}
