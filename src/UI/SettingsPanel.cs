/*
 * Drives the settings menu by filling the gameplay, graphics and audio controls from
 * CurrentSettings and keeping a snapshot of their last accepted values. On Apply it writes the
 * controls back through CurrentSettings and GraphicSettings, and on Cancel it restores the
 * snapshot. Intitialize must run before Apply, since Apply maps dropdown indices through option
 * arrays that InitDropdowns builds. Opening the tab through ActivateContent takes the snapshot and
 * closing it runs Cancel, so the snapshot decides what survives a close. Volume sliders reach the
 * mixer unsaved through OnVolumeChanged and are only saved by Apply or by Cancel restoring the
 * snapshot.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SelviNia.Configs;
using UnityEngine.Audio;
using System.Collections.Generic;
using MyBox;
using TMPro;
using UnityEngine.Rendering;
using SelviNia.Settings;
using SelviNia.Loca;
using SelviNia.Utilities;
using SelviNia.EntitySystem;
using SelviNia.HintSystem;
using UnityEngine.Rendering.HighDefinition;

/* =================
 * --- SettingsPanel ---
 *->variables for all relevant pieces of user interface
 *->this class is attached to the Settings-object and holds all the relevant UI elements for the settings
• all methodes that are activated from the settings UI events are put together in the region “UI Functions”
 *	-> this is the class that manages the settings-menu, connects the GraphicsManager and the PlayerSettingsmanager with the UI-elements
 *
 * */
namespace SelviNia.UI
{
    public class SettingsPanel : TabPanel
    {
        [Header("Gameplay")]
        [SerializeField]
        LocalizedDropdown languagesDropdown = default;
        [SerializeField]
        Toggle edgeScrollingToggle = default;
        [SerializeField]
        Slider edgeScrollingSlider = default;
        [SerializeField]
        Slider mapGrabSlider = default;
        [SerializeField]
        Toggle lockCursorToggle = default;
        [SerializeField]
        Toggle enableAutosaveToggle = default;
        [SerializeField]
        Toggle showTutorialsToggle = default;

        [Header("Graphics")]
        [SerializeField]
        GraphicQualities graphicQualitySettings = default;
        [SerializeField]
        TMP_Dropdown resolutionsDropdown = default;
        [SerializeField]
        LocalizedDropdown qualityDropdown = default;
        [SerializeField]
        LocalizedDropdown windowDropdown = default;
        [SerializeField]
        LocalizedDropdown antialiasingDropdown = default;
        [SerializeField]
        Toggle targetFpsToggle = default;
        [SerializeField]
        TMP_InputField targetFpsInput = default;
        [SerializeField]
        Toggle backgroundFpsToggle = default;
        [SerializeField]
        TMP_InputField backgroundFpsInput = default;
        [SerializeField]
        Toggle vSyncToggle = default;
        [SerializeField]
        Toggle cloudsToggle = default;
        [SerializeField]
        Toggle cloudShadowsToggle = default;
        [SerializeField]
        Entities entitiesSettings = default;
        [SerializeField]
        LocalizedDropdown entitiesDropdown = default;

        [Header("Audio")]
        [SerializeField]
        public AudioMixer audioMixer;
        [SerializeField]
        Slider masterVolumeSlider = default;
        [SerializeField]
        Slider musicVolumeSlider = default;
        [SerializeField]
        Slider sfxVolumeSlider = default;
        [SerializeField]
        Slider uiVolumeSlider = default;


        /// <summary>
        /// Option lists whose order matches the dropdown entries, so Apply turns a dropdown index
        /// back into a value through them. Each stays null until InitDropdowns runs, and Apply
        /// skips a setting whose list is null or empty.
        /// </summary>
        Array languages = null;
        Resolution[] resolutions = null;
        List<FullScreenMode> windowModes = null;
        Array aaModes = null;

        /// <summary>
        /// Snapshot of the last accepted control values, written by InitPlayerPrefValues,
        /// SaveValues and Apply and read back by Cancel. The slider and volume fields use -1 to
        /// mean no snapshot: Cancel skips restoring a field at -1 and sets them all back to -1 when
        /// it finishes.
        /// </summary>
        private bool prevEdgeScrollingToggled = true;
        private float prevEdgeScrollingValue = -1;
        private float prevMapGrabValue = -1;
        private bool prevCursorLocked = true;
        private bool prevAutosaveEnabled = true;
        private bool prevTargetFpsToggled = false;
        private int prevTargetFps = -1;
        private bool prevBackgroundFpsToggled = false;
        private int prevBackgroundFps = -1;
        private bool prevVSyncToggled = false;
        private bool prevShowTutorials = false;
        private bool prevCloudsToggled = false;
        private bool prevCloudShadowsToggled = false;
        private float prevMasterVolume = -1;
        private float prevMusicVolume = -1;
        private float prevSfxVolume = -1;
        private float prevUiVolume = -1;

        /// <summary>
        /// Set by ResetTutorial so that ApplyHints resets hints even when the tutorial toggle was
        /// already on; SaveValues and Cancel clear it.
        /// </summary>
        private bool hasResetTutorial = false;

        #region API

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The base call runs first, then opening snapshots the current controls. Closing calls
        /// Cancel, which reverts every control change not applied since that snapshot, so a plain
        /// close discards unapplied edits.
        /// </summary>
        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);

            if (activate)
            {
                SaveValues();
            }
            else
            {
                Cancel();
            }
        }

        /// <summary>
        /// The stored quality and antialiasing mode are applied before the dropdowns are built,
        /// because the quality preselection reads QualitySettings.GetQualityLevel().
        /// InitPlayerPrefValues then fills the remaining controls and their snapshot.
        /// </summary>
        public void Intitialize()
        {
            RestoreQualitySettings();
            InitAntialiasingSettings();
            InitDropdowns();
            InitPlayerPrefValues();

            RestoreQualitySettings();
        }

        private void InitDropdowns()
        {
            #region languagesDropdown
            // Entries follow the enum's value order, so an entry's index is also the index into
            // languages that Apply reads with GetValue. If no value equals the current language,
            // langValue stays -1 and is passed to Init as is.
            languages = System.Enum.GetValues(typeof(LocaLanguage));
            List<string> languageNames = new List<string>();

            int langValue = -1;

            int i_l = 0;
            foreach (LocaLanguage language in languages)
            {
                if(language == CurrentSettings.currentLanguage)
                {
                    langValue = i_l;
                }

                languageNames.Add(Helper.ToLocaId(language));

                i_l++;
            }

            languagesDropdown.Init(languageNames, langValue);
            #endregion

            #region resolutionsDropdown - get resolutions and add those with the current refresh rate
            // Only resolutions at least the configured minimum size are kept, and each is given
            // the current screen refresh rate. For example, 1920x1080 listed at 60 Hz and at 144
            // Hz becomes one 1920x1080 entry at the current rate, because Contains compares the
            // struct fields and drops the second copy.
            Resolution[] resolutions_temp = Screen.resolutions;
            List<Resolution> rs = new List<Resolution>();

            for (int i = 0; i < resolutions_temp.Length; i++)
            {
                if (resolutions_temp[i].width >= GraphicSettings.minResolutionWith && resolutions_temp[i].height >= GraphicSettings.minResolutionHeight)
                {
                    Resolution r = new Resolution();
                    r.width = resolutions_temp[i].width;
                    r.height = resolutions_temp[i].height;
                    r.refreshRate = Screen.currentResolution.refreshRate;
                    if (!rs.Contains(r))
                    {
                        rs.Add(r);
                    }
               
                }
            }
            resolutions = rs.ToArray();
            
            // on mac, only really small resolutions (<640x480) where the refreshrate equals the current refreshrate were found in MacBook Pro, so we keep all values for mac
            // in case we do not get any resolutions, we take all 
            if (resolutions == null || resolutions.Length == 0)
            {
                resolutions = resolutions_temp;
            }

            resolutionsDropdown.ClearOptions();

            int r_value = -1;

            // Every resolution becomes an entry with the same index. The preselected entry must
            // equal the current screen resolution in width, height and refresh rate. In the
            // fallback list, entries at other refresh rates can never be preselected. With no
            // match, the dropdown value is left as it was.
            for (int i = 0; i < resolutions.Length; i++)
            {
                if(resolutions[i].refreshRate == Screen.currentResolution.refreshRate)
                {
                    if(resolutions[i].width == Screen.currentResolution.width)
                    {
                        if(resolutions[i].height == Screen.currentResolution.height)
                        {
                            r_value = i;
                        }
                    }
                }

                resolutionsDropdown.options.Add(new TMP_Dropdown.OptionData() { text = string.Format("{0} x {1}", resolutions[i].width, resolutions[i].height) });
            }

            if (r_value > -1 && r_value < resolutions.Length)
            {
                resolutionsDropdown.value = r_value;
            }

            // Updates the caption, because options were replaced directly rather than through the
            // dropdown's add methods.
            resolutionsDropdown.RefreshShownValue();
            #endregion

            #region qualityDropdown
            // Entry i names graphicQualitySettings.qualities[i], and Apply uses the same index.
            // The preselected entry is the last quality whose qualityLevel equals the active Unity
            // quality level, or -1 if none matches.
            List<string> qualityNames = new List<string>();

            int q_value = -1;
            for (int i = 0; i < graphicQualitySettings.qualities.Count; i++)
            {
                GraphicQuality quality = graphicQualitySettings.qualities[i];

                if(quality.qualityLevel == QualitySettings.GetQualityLevel())
                {
                    q_value = i;
                }

                qualityNames.Add(quality.qualityLoca);
            }

            qualityDropdown.Init(qualityNames, q_value);
            #endregion
            #region windowDropdown
            List<string> windowNames = new List<string>();

            // Three fixed modes, plus the current mode appended when it is none of them, so the
            // current mode always has an entry to preselect. Apply indexes windowModes with the
            // dropdown value.
            windowModes = new List<FullScreenMode>();
            windowModes.Add(UnityEngine.FullScreenMode.FullScreenWindow);
            windowModes.Add(UnityEngine.FullScreenMode.Windowed);
            windowModes.Add(UnityEngine.FullScreenMode.ExclusiveFullScreen);

            if (!windowModes.Contains(Screen.fullScreenMode))
            {
                windowModes.Add(Screen.fullScreenMode);
            }

            int w_value = -1;

            for (int i = 0; i < windowModes.Count; i++)
            {
                if(windowModes[i] == Screen.fullScreenMode)
                {
                    w_value = i;
                }

                windowNames.Add(Helper.ToLocaId(windowModes[i]));
            }

            windowDropdown.Init(windowNames, w_value);
            #endregion
            #region AntialisasingModesDropdown
            InitAntialiasingDropDown();
            #endregion
            #region EntityAmountDropdown
            InitEntityDropdown();
            #endregion
        }

        private void InitAntialiasingDropDown()
        {
            // Unlike the other dropdowns, the preselected value here is the matching mode's
            // integer value, not its loop position. SetAntialiasingMode later passes the dropdown
            // value on unchanged as the mode number.
            aaModes = System.Enum.GetValues(typeof(HDAdditionalCameraData.AntialiasingMode));
            List<string> antialiasingNames = new List<string>();

            int aa_value = -1;
            foreach (HDAdditionalCameraData.AntialiasingMode mode in aaModes)
            {
                if ((int)mode == CurrentSettings.currentAntialiasingMode)
                {
                    aa_value = (int)mode;
                }

                antialiasingNames.Add(Helper.ToLocaId(mode));
            }

            antialiasingDropdown.Init(antialiasingNames, aa_value);
        }

        private void InitEntityDropdown()
        {
            // Entry i names settings[i]; the preselected entry is the last setting whose
            // IsQualityLevel accepts the stored entity quality level, or -1 if none does.
            Entities.AmountSetting[] settings = entitiesSettings.GetAmountQualitySettings();
            List<string> entityAmountNames = new List<string>();

            int entityValue = -1;

            for (int i = 0; i < settings.Length; i++)
            {
                if (settings[i].IsQualityLevel(CurrentSettings.ReadCurrentEntityQualityLevel()))
                {
                    entityValue = i;
                }

                entityAmountNames.Add(settings[i].LocaID);
            }


            entitiesDropdown.Init(entityAmountNames, entityValue);
        }

        private void InitPlayerPrefValues()
        {
            // Each chained assignment sets a control and its snapshot from the same stored value,
            // so a Cancel straight after initialization restores what is stored.
            prevEdgeScrollingToggled = edgeScrollingToggle.isOn = CurrentSettings.ReadCurrentEdgeScrollingToggledAsBoolean();
            prevEdgeScrollingValue = edgeScrollingSlider.value = CurrentSettings.ReadCurrentEdgeScrollingValue();
            prevCursorLocked = lockCursorToggle.isOn = CurrentSettings.ReadCurrentCursorLockedAsBoolean();
            prevMapGrabValue = mapGrabSlider.value = CurrentSettings.ReadCurrentMapGrabValue();
            prevAutosaveEnabled = enableAutosaveToggle.isOn = CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean();

            prevTargetFpsToggled = targetFpsToggle.isOn = CurrentSettings.ReadCurrentTargetFpsToggledAsBoolean(); 
            // Stored as text in the input field. SaveValues reads it back with int.Parse, which
            // throws if the text is not an integer.
            prevTargetFps = CurrentSettings.ReadCurrentTargetFpsValue();
            targetFpsInput.text = prevTargetFps.ToString();

            prevBackgroundFpsToggled = backgroundFpsToggle.isOn = CurrentSettings.ReadCurrentBackgroundFpsToggledAsBoolean();
            prevBackgroundFps = CurrentSettings.ReadCurrentBackgroundFpsValue();
            backgroundFpsInput.text = prevBackgroundFps.ToString();

            prevVSyncToggled = vSyncToggle.isOn = CurrentSettings.ReadVSyncToggledAsBoolean();
            prevCloudsToggled = cloudsToggle.isOn = CurrentSettings.ReadCloudsToggledAsBoolean();
            prevCloudShadowsToggled = cloudShadowsToggle.isOn = CurrentSettings.ReadCloudShadowsToggledAsBoolean();

            prevMasterVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_masterVolume);
            masterVolumeSlider.value = prevMasterVolume;

            prevMusicVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_musicVolume);
            musicVolumeSlider.value = prevMusicVolume;

            prevSfxVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_sfxVolume);
            sfxVolumeSlider.value = prevSfxVolume;

            prevUiVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_uiVolume);
            uiVolumeSlider.value = prevUiVolume;
        }

        // sets a new language for the game
        private void ChangeLanguage(LocaLanguage language)
        {
            // Saves only when the choice differs from the current language.
            if(!CurrentSettings.currentLanguage.Equals(language))
                CurrentSettings.SetLanguage(language);
        }

        // shanges the resolution of the game
        private void ChangeResolution(Resolution resolution)
        {
            // The comparison includes the refresh rate, so a dropdown entry built with a refresh
            // rate different from the current screen's is always passed on.
            if (!Screen.currentResolution.Equals(resolution))
                GraphicSettings.ChangeResolutionStatic(resolution);
        }

        #endregion

        #region UI Functions

        public void RestoreQualitySettings()
        {
            // we set the default or user defined quality for this device
            // this change is already applied and saved on PlayerPrefs

            GraphicSettings.SetCurrentQualityStatic(CurrentSettings.ReadCurrentGraphicQuality());
        }

        //the following methodes communicate the UI changes to the Graphics- and Playermanager
        public void SetQuality(GraphicQuality quality)
        {
            GraphicSettings.SetCurrentQualityStatic(quality);
        }

        public void SetWindowMode(FullScreenMode fullScreenMode)
        {
            GraphicSettings.SetCurrentWindowModeStatic(fullScreenMode);
        }
        
        //the following methodes communicate the UI changes to the PlayerprefManager
        public void OnVolumeChanged(string name)
        {
            // The name picks which slider is read. A name matching none of the four volume keys
            // sends 1.0 to the mixer.
            float value = 1.0f;

            if(name == CurrentSettings.playerPrefString_masterVolume)
            {
                value = masterVolumeSlider.value;
            }
            else if(name == CurrentSettings.playerPrefString_musicVolume)
            {
                value = musicVolumeSlider.value;
            }
            else if (name == CurrentSettings.playerPrefString_sfxVolume)
            {
                value = sfxVolumeSlider.value;
            }
            else if (name == CurrentSettings.playerPrefString_uiVolume)
            {
                value = uiVolumeSlider.value;
            }

            // here, we only set the value to the AudioMixer (did not save it in player prefs!)
            CurrentSettings.SetVolumeWithoutSaving(audioMixer, name, value);
        }

        private void SetVolume(string name, float value)
        {
            // here, we set and save the value
            CurrentSettings.SetVolume(this.audioMixer, name, value);
        }

        public void SetAntialiasingMode(int value)
        {
            // aaModes holds every enum value, so this only rejects values at or beyond the mode
            // count, and it needs InitDropdowns to have run. An accepted value is passed on as the
            // mode number.
            if(value < aaModes.Length)
            {
                CurrentSettings.SetAntialiasing(value);
            }
        }

        public void SetEntityQualityLevel(int value)
        {
            // The dropdown index is used directly as the entity quality level. Nothing is stored
            // or sent to EntityManager when it equals the stored level.
            if (value != CurrentSettings.ReadCurrentEntityQualityLevel())
            {
                CurrentSettings.SetEntityQualityLevel(value);

                EntityManager.UpdateEntityQuality(value);
            }

        }

        private void InitAntialiasingSettings()
        {
            // Applies the stored antialiasing mode before the antialiasing dropdown is built.
            CurrentSettings.SetAntialiasing(CurrentSettings.ReadCurrentAntialiasingMode());
        }

        /// <summary>
        /// Runs when the panel opens and records the current controls as the point Cancel returns
        /// to. Both fps fields must hold integer text at this point.
        /// </summary>
        public void SaveValues()
        {
            #region UI !
            prevEdgeScrollingValue = edgeScrollingSlider.value;
            prevMapGrabValue = mapGrabSlider.value;

            prevEdgeScrollingToggled = edgeScrollingToggle.isOn;
            prevCursorLocked = lockCursorToggle.isOn;
            prevAutosaveEnabled = enableAutosaveToggle.isOn;

            // The tutorial toggle is taken from GlobalHintManager rather than from the control, so
            // the panel opens showing the live hint state and any pending reset is dropped.
            prevShowTutorials = GlobalHintManager.GetHintTypeState(HintType.Tutorial);
            showTutorialsToggle.isOn = prevShowTutorials;
            hasResetTutorial = false;

            prevTargetFpsToggled = targetFpsToggle.isOn;
            prevTargetFps = int.Parse(targetFpsInput.text);
            prevBackgroundFpsToggled = backgroundFpsToggle.isOn;
            prevBackgroundFps = int.Parse(backgroundFpsInput.text);
            prevVSyncToggled = vSyncToggle.isOn;
            prevCloudsToggled = cloudsToggle.isOn;
            prevCloudShadowsToggled = cloudShadowsToggle.isOn;

            prevMasterVolume = masterVolumeSlider.value;
            prevMusicVolume = musicVolumeSlider.value;
            prevSfxVolume = sfxVolumeSlider.value;
            prevUiVolume = uiVolumeSlider.value;
            #endregion
        }

        /// <summary>
        /// Hide runs Cancel, but Apply has already made the snapshot equal to the controls, so that
        /// revert keeps the applied values.
        /// </summary>
        public void ApplyAndClose()
        {
            Apply();

            Hide();
        }

        /// <summary>
        /// Each dropdown index is checked against its option list before use, so an index past the
        /// end or an unbuilt list leaves that setting unchanged. Each toggle, slider and fps value
        /// is copied into the snapshot first and then saved from it, so the snapshot matches what
        /// was stored.
        /// </summary>
        public void Apply()
        {
            #region INTERNAL !
            // set and save the language
            if (languages != null && languages.Length > 0)
            {
                if (languagesDropdown.value < languages.Length)
                {
                    ChangeLanguage((LocaLanguage)languages.GetValue(languagesDropdown.value));
                }
            }

            // set and save the resolution
            if (resolutions != null && resolutions.Length > 0)
            {
                if (resolutionsDropdown.value < resolutions.Length)
                {
                    ChangeResolution(resolutions[resolutionsDropdown.value]);
                }
            }

            // set and save the quality
            if (graphicQualitySettings != null && graphicQualitySettings.qualities.Count > 0)
            {
                if (qualityDropdown.value < graphicQualitySettings.qualities.Count)
                {
                    SetQuality(graphicQualitySettings.qualities[qualityDropdown.value]);
                }
            }

            // set and save the window mode
            if (windowModes != null && windowModes.Count > 0)
            {
                if (windowDropdown.value < windowModes.Count)
                {
                    SetWindowMode(windowModes[windowDropdown.value]);
                }
            }

            SetAntialiasingMode(antialiasingDropdown.value);

            SetEntityQualityLevel(entitiesDropdown.value);

            // send description settings to Player settings
            prevEdgeScrollingToggled = edgeScrollingToggle.isOn;
            CurrentSettings.SetEdgeScrollingToggled(prevEdgeScrollingToggled);

            prevEdgeScrollingValue = edgeScrollingSlider.value;
            CurrentSettings.SetEdgeScrollingValue(prevEdgeScrollingValue);

            prevMapGrabValue = mapGrabSlider.value;
            CurrentSettings.SetMapGrabValue(prevMapGrabValue);
            
            prevCursorLocked = lockCursorToggle.isOn;
            CurrentSettings.SetCursorLocked(prevCursorLocked);
            
            prevAutosaveEnabled = enableAutosaveToggle.isOn;
            CurrentSettings.SetAutosaveEnabled(prevAutosaveEnabled);

            // Runs before the snapshot of the tutorial state changes, because ApplyHints compares
            // the toggle with the old snapshot.
            ApplyHints();

            prevTargetFpsToggled = targetFpsToggle.isOn;
            CurrentSettings.SetTargetFpsToggled(prevTargetFpsToggled);
            
            // An invalid fps entry keeps the previous value.
            if (int.TryParse(targetFpsInput.text, out int targetFps))
                prevTargetFps = targetFps;
            CurrentSettings.SetTargetFpsValue(prevTargetFps);

            prevBackgroundFpsToggled = backgroundFpsToggle.isOn;
            CurrentSettings.SetBackgroundFpsToggled(prevBackgroundFpsToggled);
            
            if (int.TryParse(backgroundFpsInput.text, out int backgroundFps))
                prevBackgroundFps = backgroundFps;
            CurrentSettings.SetBackgroundFpsValue(prevBackgroundFps);


            prevVSyncToggled = vSyncToggle.isOn;
            CurrentSettings.SetVSyncToggled(prevVSyncToggled);

            prevCloudsToggled = cloudsToggle.isOn;
            CurrentSettings.SetCloudsToggled(prevCloudsToggled);

            prevCloudShadowsToggled = cloudShadowsToggle.isOn;
            CurrentSettings.SetCloudShadowsToggled(prevCloudShadowsToggled);


            // The snapshot is updated before saving, so the Cancel that Hide triggers after
            // ApplyAndClose writes these same volumes again.
            prevMasterVolume = masterVolumeSlider.value;
            prevMusicVolume = musicVolumeSlider.value;
            prevSfxVolume = sfxVolumeSlider.value;
            prevUiVolume = uiVolumeSlider.value;

            SetVolume(CurrentSettings.playerPrefString_masterVolume, masterVolumeSlider.value);
            SetVolume(CurrentSettings.playerPrefString_musicVolume, musicVolumeSlider.value);
            SetVolume(CurrentSettings.playerPrefString_sfxVolume, sfxVolumeSlider.value);
            SetVolume(CurrentSettings.playerPrefString_uiVolume, uiVolumeSlider.value);
            #endregion
        }

        /// <summary>
        /// Turning tutorials off clears the current hints and disables the tutorial type. Turning
        /// them on does the same with the type enabled and then resets hints, so off to on runs
        /// both blocks. With the toggle unchanged, only a pending ResetTutorial resets hints. The
        /// snapshot is updated last because both tests read its old value.
        /// </summary>
        void ApplyHints()
        {
            if (prevShowTutorials != showTutorialsToggle.isOn)
            {
                GlobalHintManager.Clear();
                GlobalHintManager.SetHintTypeState(HintType.Tutorial, showTutorialsToggle.isOn);
            }

            if ((!prevShowTutorials && showTutorialsToggle.isOn) || hasResetTutorial)
            {
                GlobalHintManager.ResetHints();
            }

            prevShowTutorials = showTutorialsToggle.isOn;
        }

        public void Cancel()
        {
            #region UI !            
            // Puts every control back to the snapshot. The language, resolution, quality and
            // window dropdowns are not restored here.
            edgeScrollingToggle.isOn = prevEdgeScrollingToggled;
            lockCursorToggle.isOn = prevCursorLocked;
            enableAutosaveToggle.isOn = prevAutosaveEnabled;
            
            hasResetTutorial = false;

            targetFpsToggle.isOn = prevTargetFpsToggled;
            targetFpsInput.text = prevTargetFps.ToString();

            backgroundFpsToggle.isOn = prevBackgroundFpsToggled;
            backgroundFpsInput.text = prevBackgroundFps.ToString();

            showTutorialsToggle.isOn = prevShowTutorials;
            vSyncToggle.isOn = prevVSyncToggled;
            cloudsToggle.isOn = prevCloudsToggled;
            cloudShadowsToggle.isOn = prevCloudShadowsToggled;

            // Sliders and volumes are also written through CurrentSettings, which undoes the
            // unsaved mixer values set by OnVolumeChanged. A field at -1 has no snapshot and is
            // left alone.
            if (prevEdgeScrollingValue != -1)
            {
                CurrentSettings.SetEdgeScrollingValue(prevEdgeScrollingValue);
                edgeScrollingSlider.value = prevEdgeScrollingValue;
            }
            if (prevMapGrabValue != -1)
            {
                CurrentSettings.SetMapGrabValue(prevMapGrabValue);
                mapGrabSlider.value = prevMapGrabValue;
            }
            if (prevMasterVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_masterVolume, prevMasterVolume);
                masterVolumeSlider.value = prevMasterVolume;
            }
            if (prevMusicVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_musicVolume, prevMusicVolume);
                musicVolumeSlider.value = prevMusicVolume;
            }
            if (prevSfxVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_sfxVolume, prevSfxVolume);
                sfxVolumeSlider.value = prevSfxVolume;
            }
            if (prevUiVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_uiVolume, prevUiVolume);
                uiVolumeSlider.value = prevUiVolume;
            }

            // These two dropdowns have no snapshot. They are set from the stored values, and the
            // stored numbers are used directly as dropdown indices.
            antialiasingDropdown.value = CurrentSettings.ReadCurrentAntialiasingMode();

            entitiesDropdown.value = CurrentSettings.ReadCurrentEntityQualityLevel();

            // CancelAndClose cancels once and Hide cancels again. This reset makes the second pass
            // skip sliders and volumes until SaveValues runs on the next opening.
            prevEdgeScrollingValue = prevMapGrabValue = prevMasterVolume = prevMusicVolume = prevSfxVolume = prevUiVolume = -1;
            #endregion
        }

        public void CancelAndClose()
        {
            Cancel();

            Hide();
        }

        /// <summary>
        /// Goes through ActivateContent, so hiding always runs Cancel as well.
        /// </summary>
        public void Hide()
        {
            ActivateContent(false, null, true);
        }

        /// <summary>
        /// Only marks the request. The hints are reset by ApplyHints on the next Apply, and Cancel
        /// or a new opening drops the request.
        /// </summary>
        public void ResetTutorial()
        {
            showTutorialsToggle.isOn = true;
            hasResetTutorial = true;
        }

        #endregion
    }
}
