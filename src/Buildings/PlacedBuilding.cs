/*
 * Gives feedback when a building, merged building, extra card, map marker or ping is placed on a
 * hex cell. It plays sounds and effects taken from the shared configuration, and some of these
 * depend on game settings when another player made the change. After that it fires serialized
 * UnityEvents so that scene objects can react. OnBuilt sends the call to a handler chosen by the
 * cell's type fields, and most handlers end in DoCallbacks, which fires either the local or the
 * other-player built event. OnPlaced switches on the placed objects and starts the working
 * animation after a random delay. The SFX methods control an optional ambient animation audio
 * trigger through its active and stopping flags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelviNia.Animations;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Map;
using SelviNia.Settings;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace SelviNia.Buildings
{
    /// <summary> Main Class for handling placed building.
    /// /// Events are used to enable, disable specific behaviors or objects while batting.
    /// </summary>
    public class PlacedBuilding : MonoBehaviour
    {
        /// <summary>
        /// Every sound in this class is played through this component, and the handlers call it
        /// without a null check, so it has to be assigned.
        /// </summary>
        [SerializeField] BuildingAudio buildingAudio;
        /// <summary>
        /// OnPlaced switches these objects on, and SetPlacedElementsState can switch them on or off
        /// later.
        /// </summary>
        [Header("Placed")]
        [SerializeField] List<GameObject> activateWhenPlaced = new List<GameObject>();

        [Header("Working")]
        [SerializeField] Animator animator;
        /// <summary>
        /// Name of the animator bool that InitialWaitTime sets. It is also passed to the trigger
        /// manager as the animation id.
        /// </summary>
        [SerializeField] private string animationId = "isWorking";
        [Tooltip("Animator Manager which can handle randomization.")]
        [SerializeField] AnimatorTriggerManager animatorTriggerManager;
        [Tooltip("If you want animations to play sound by the managed system. Means when the player is actually viewing them.")]
        [SerializeField] TriggerAmbientAnimationAudio animationAudioTrigger;
        /// <summary>
        /// Each PlayWorkingAnimation call sets these objects active or inactive to match its play
        /// flag.
        /// </summary>
        [SerializeField] List<GameObject> activateWhileWorking = new List<GameObject>();

        #region Building Events
        /// <summary>
        /// DoCallbacks fires onBuilt for local actions and onBuiltByOtherPlayer for remote ones.
        /// OnPlaced fires onPlaced, and OnUpgraded fires the two upgrade events.
        /// </summary>
        [SerializeField] UnityEvent onPlaced;
        [SerializeField] UnityEvent onBuilt;
        [SerializeField] UnityEvent onBuiltByOtherPlayer;
        [SerializeField] UnityEvent onUpgraded;
        [SerializeField] UnityEvent onUpgradedByOtherPlayer;
        #endregion Building Events

        /// <summary>
        /// Handles both the individual and merged the built event.
        /// </summary>
        public void OnBuilt(HexCell cell, bool byOtherPlayer = false)
        {
            // Cell contents are checked in a fixed order: building, then merged building, then
            // extra card, then marker. For example, a cell that has both a BuildingType and an
            // ExtraType gets only the building feedback.
            if (cell.BuildingType != BuildingType.None)
            {
                OnBuiltBuilding(cell.BuildingType, byOtherPlayer);
                return;
            }

            if (cell.MergedBuildingType != MergedBuildingType.None)
            {
                OnBuiltMergedBuilding(cell.MergedBuildingType, byOtherPlayer);
                return;
            }

            if (cell.ExtraType != ExtraCardType.None)
            {
                OnBuiltExtra(cell.ExtraType, byOtherPlayer);
                return;
            }

            // A marker of type Ping is left to fall through to the ping path below.
            if (cell.MapMarkerType != MapMarkerType.None && cell.MapMarkerType != MapMarkerType.Ping)
            {
                OnPlacedMarker(byOtherPlayer);
                return;
            }

            // This line is reached when every type field is None or the marker is a Ping, so a
            // cell with nothing in it still plays the ping sound.
            OnPlacedPing(byOtherPlayer);
        }

        public void OnBuiltBuilding(BuildingType buildingType, bool byOtherPlayer = false)
        {
            // A local build always plays the build sound. For another player's build, the sound
            // and the VFX each need their own setting.
            if(byOtherPlayer)
            {
                if (GameSettings.gameSettings.playOthersBuildSfxInMultiplayer)
                {
                    buildingAudio.PlayOneShotSfx(Configurations._configs.buildings.BuildSfx, Configurations._configs.buildings.BuildSfxVolumeScale);
                }
                if(GameSettings.gameSettings.playOthersBuildVfxInMultiplayer)
                {
                    // The VFX is parented to this building's transform, so it moves with the
                    // building and is destroyed along with it.
                    Instantiate(Configurations._configs.buildings.OtherPlayerBuildVfx, transform);
                }

            }
            else
            {
                buildingAudio.PlayOneShotSfx(Configurations._configs.buildings.BuildSfx, Configurations._configs.buildings.BuildSfxVolumeScale);
            }
            

            // The callbacks fire whether or not any sound or effect played.
            DoCallbacks(byOtherPlayer);
        }

        /// <summary>
        /// Plays the merge sound for a merged building of a specific type.
        /// </summary>
        public void OnBuiltMergedBuilding(MergedBuildingType mergedBuildingType, bool byOtherPlayer = false)
        {
            // Uses the same gating as regular buildings but plays the per-type merge clip, and
            // there is no VFX for another player.
            if (byOtherPlayer)
            {
                if (GameSettings.gameSettings.playOthersBuildSfxInMultiplayer)
                {
                    PlayMergeSfx(mergedBuildingType);
                }
            }
            else
            {
                PlayMergeSfx(mergedBuildingType);
            }

            DoCallbacks(byOtherPlayer);
        }

        /// <summary>
        /// Handles the event when a marker object is successfully placed.
        /// </summary>
        public void OnPlacedMarker(bool byOtherPlayer = false)
        {
            // Marker sounds have a separate setting for each side. Unlike building sounds, a local
            // placement can also be muted, through playPlaceMarkerSfx.
            if (byOtherPlayer)
            {

                if (GameSettings.gameSettings.playOthersPlaceMarkerSfxInMultiplayer)
                {
                    buildingAudio.PlayOneShotSfx(Configurations._configs.markers.PlaceSfx, Configurations._configs.markers.PlaceSfxVolumeScale);
                }
            }
            else
            {
                if (GameSettings.gameSettings.playPlaceMarkerSfx)
                {
                    buildingAudio.PlayOneShotSfx(Configurations._configs.markers.PlaceSfx, Configurations._configs.markers.PlaceSfxVolumeScale);
                }
            }

            DoCallbacks(byOtherPlayer);
        }

        /// <summary>
        /// Handles the event when a map ping is successfully placed.
        /// </summary>
        public void OnPlacedPing(bool byOtherPlayer = false)
        {
            // No setting is checked, so the ping sound plays for both local and remote pings.
            // byOtherPlayer only decides which event fires.
            buildingAudio.PlayOneShotSfx(Configurations._configs.markers.MapPing.PingSfx, Configurations._configs.markers.MapPing.PlaceSfxVolumeScale);

            DoCallbacks(byOtherPlayer);
        }

        /// <summary>
        /// Plays the merge sound effect for the specified <paramref name="mergedBuildingType"/>.
        /// </summary>
        private void PlayMergeSfx(MergedBuildingType mergedBuildingType)
        {
            // The clip comes from the config entry for the given merged type, and the volume scale
            // is shared by all merged types. A type with no clip assigned stays silent because of
            // the null check below.
            AudioClip clip = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType).MergeClip;
            float volume = Configurations._configs.mergedBuildings.MergeSfxVolumeScale;

            if (clip != null)
            {
                buildingAudio.PlayOneShotSfx(clip, volume);
            }
        }

        public void OnBuiltExtra(ExtraCardType extraType, bool byOtherPlayer = false)
        {
            // The sound and volume come from this extra card's own config, not from the shared
            // building config.
            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(extraType);
            if (byOtherPlayer)
            {
                if (GameSettings.gameSettings.playOthersBuildSfxInMultiplayer)
                {
                    buildingAudio.PlayOneShotSfx(extraCard.BuildSfx, extraCard.BuildSfxVolumeScale);
                }
            }
            else
            {
                buildingAudio.PlayOneShotSfx(extraCard.BuildSfx, extraCard.BuildSfxVolumeScale);
            }

            DoCallbacks(byOtherPlayer);
        }

        public void DoCallbacks(bool byOtherPlayer =false)
        {
            // Exactly one of the two built events fires for each call. The null-conditional skips
            // events that were never assigned.
            if (byOtherPlayer)
            {
                onBuiltByOtherPlayer?.Invoke();
            }
            else
            {
                onBuilt?.Invoke();
            }
        }

        /// <summary>
        /// Fires onPlaced, turns on the placed objects, and then starts the working animation with
        /// play set to true.
        /// </summary>
        public void OnPlaced()
        {
            onPlaced?.Invoke();

            foreach (GameObject gameObject in activateWhenPlaced)
            {
                gameObject.SetActive(true);
            }

            PlayWorkingAnimation();
        }

        public void SetPlacedElementsState(bool state)
        {
            for (int i = 0; i < activateWhenPlaced.Count; i++)
            {
                // SetActive is only called on objects whose current active state differs from the
                // one requested.
                if (activateWhenPlaced[i].activeSelf != state)
                {
                    activateWhenPlaced[i].SetActive(state);
                }
            }
        }

        #region Upgrade
        /// <summary>
        /// Only regular buildings react here; a cell that holds only a merged building, extra card
        /// or marker gets nothing. For a remote upgrade the event fires even when the setting mutes
        /// the sound.
        /// </summary>
        public void OnUpgraded(HexCell cell, bool byOtherPlayer = false)
        {
            if (cell.BuildingType != BuildingType.None)
            {
                if (byOtherPlayer)
                {
                    onUpgradedByOtherPlayer?.Invoke();

                    if (GameSettings.gameSettings.playOthersBuildSfxInMultiplayer)
                    {
                        buildingAudio.PlayOneShotSfx(Configurations._configs.buildings.UpgradeSfx, Configurations._configs.buildings.UpgradeSfxVolumeScale);
                    }
                }
                else
                {
                    onUpgraded?.Invoke();
                    buildingAudio.PlayOneShotSfx(Configurations._configs.buildings.UpgradeSfx, Configurations._configs.buildings.UpgradeSfxVolumeScale);
                }
            }
        }
        #endregion Upgrade

        #region SFX
        public void SetAnimationSfxState(bool state, float stopDelay = 0f)
        {
            if (animationAudioTrigger == null)
            {
                return;
            }

            // Enabling marks the trigger active and clears its stopping flag, and disabling does
            // the opposite. Audio that is playing is only stopped when disabling: at once if
            // stopDelay is 0, otherwise after stopDelay seconds. For example, (false, 1.5f) lets
            // the current clip run for 1.5 more seconds.
            animationAudioTrigger.IsActive = state;
            animationAudioTrigger.IsStoping = !state;

            if(animationAudioTrigger.IsPlaying && !state)
            {
                if(stopDelay == 0)
                {
                    animationAudioTrigger.StopSFX();
                }
                else
                {
                    animationAudioTrigger.StopSFXDelayed(stopDelay);
                }
            }
        }

        /// <summary>
        /// Stops the animation sound only if it is already inactive or about to stop; a running animation is left alone.
        /// </summary>
        public void StopAnimationSfxWhenBeforeStopped()
        {
            // Because && binds tighter than ||, this returns when the trigger is missing or when
            // it is active and not stopping. It therefore only acts after PrepareAnimationSfxStop
            // has run or after the trigger was disabled.
            if (animationAudioTrigger == null || animationAudioTrigger.IsActive && !animationAudioTrigger.IsStoping)
            {
                return;
            }
            animationAudioTrigger.IsActive = false;
            
            if (animationAudioTrigger.IsPlaying)
            {
                animationAudioTrigger.StopSFX();
            }
        }

        /// <summary>
        /// Notes the animation to stop.
        /// </summary>
        public void PrepareAnimationSfxStop()
        {
            if (animationAudioTrigger == null || animationAudioTrigger.IsStoping)
            {
                return;
            }
            // Only sets the flag. No audio stops until StopAnimationSfxWhenBeforeStopped or
            // SetAnimationSfxState runs.
            animationAudioTrigger.IsStoping = true;
        }
        #endregion SFX

        public void PlayWorkingAnimation(bool play = true)
        {
            if (animator != null)
            {
                // AnimationStartDelay holds a min and a max. For example, (0.5, 2) gives this call
                // a start delay drawn from between 0.5 and 2 seconds.
                Vector2 startDelayConfig = Configurations._configs.buildings.AnimationStartDelay;
                float initialWaitTime = Helper.RandomRange(startDelayConfig.x, startDelayConfig.y);

                if (animatorTriggerManager)
                {
                    // The play flag is not passed on here, so with a trigger manager only the
                    // working objects below follow it.
                    animatorTriggerManager.StartAnimator(animationId, initialWaitTime);
                }
                else
                {
                    InitialWaitTime(initialWaitTime, play);
                }
            }

            // This runs even when there is no animator, so the working objects still follow the
            // play flag.
            foreach(GameObject gameObject in activateWhileWorking)
            {
                gameObject.SetActive(play);
            }
        }

        /// <summary>
        /// Called without being awaited, so PlayWorkingAnimation returns before the delay has
        /// passed. The bool is set only after TaskHelper's wait completes.
        /// </summary>
        private async Task InitialWaitTime(float delay, bool play)
        {
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(delay));
            animator.SetBool(animationId, play);
        }

        #region Audio
        /// <summary>
        /// Lets other scripts play UI and SFX sounds through this building's audio component.
        /// </summary>
        public void PlayOneShotUi(AudioClip clip, float volumeScale =1f,float pitch = 1f)
        {
            buildingAudio.PlayOneShotUi(clip,volumeScale,pitch);
        }
        public void PlayOneShotSfx(AudioClip clip, float volumeScale = 1f)
        {
            buildingAudio.PlayOneShotSfx(clip, volumeScale);
        }
        #endregion Audio

        #region Other Scripts
        /// <summary>
        /// Adds runtime listeners to the serialized events. There is no matching remove method
        /// here.
        /// </summary>
        public void AddPlacedCallback(UnityAction action)
        {
            onPlaced.AddListener(action);
        }
        public void AddOnBuiltCallback(UnityAction action)
        {
            onBuilt.AddListener(action);
        }
        public void AddOnBuiltByOtherPlayerCallback(UnityAction action)
        {
            onBuiltByOtherPlayer.AddListener(action);
        }
        #endregion Other Scripts
    }
}
