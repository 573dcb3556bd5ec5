/*
 * Stores the player's preferences in PlayerPrefs and keeps cached copies of them in static fields.
 * Most settings have a PlayerPrefs key string, a cached current* property, a Read method and a Set
 * method. The Read method loads the stored value and falls back to a static default from
 * GameSettings or to the engine's current state. Most toggle setters reduce any int to 0 or 1 and
 * compare it with the cache. Only when it differs do they write the pref, update the cache and
 * notify listeners through a static event or GraphicSettings. Because the comparison uses the
 * cache, a Read should run before a Set; ApplyAllCurrentSettings does this at startup and also
 * pushes the stored volumes into an AudioMixer.
 */
using System;
using SelviNia.Map;
using SelviNia.UI;

using Steamworks;
using static SelviNia.Settings.GameSettings;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Audio;


namespace SelviNia.Settings {
	/// <summary>
	/// Static, so all state and events here are shared process-wide and there is no instance to
	/// create.
	/// </summary>
	public static class CurrentSettings {

		/// <summary>
		/// Raised by SetLanguage only on an actual change, and by ApplyLanguage every time;
		/// subscribers get no argument and read currentLanguage instead.
		/// </summary>
		public static System.Action languageChangeEvent;
		/// <summary>
		/// Shared by the edge scrolling toggle, edge scrolling value, map grab and cursor lock
		/// setters, so a subscriber cannot tell which of them changed and must re-read what it
		/// needs.
		/// </summary>
		public static System.Action cursorBehaviourChangeEvent;
		/// <summary>
		/// Raised only by SetAutosaveEnabled, and only when the value (reduced to 0 or 1) differs
		/// from the cache.
		/// </summary>
		public static System.Action autosaveEnabledhangeEvent;
		/// <summary>
		/// Shared by the clouds toggle and the cloud-shadows toggle.
		/// </summary>
		public static System.Action cloudsBehaviourChangeEvent;

		/// <summary>
		/// The property only wraps the backing field, so setting it has no side effects and
		/// notifies nobody.
		/// </summary>
		public static bool isPaused {
			get {
				return _isPaused;
			}
			set {
				_isPaused = value;
			}
		}
		private static bool _isPaused = false;

		public static bool isOver = false;
		/// <summary>
		/// Same plain wrapper as isPaused: setting it changes the field and nothing else.
		/// </summary>
		public static bool keyboardActionsDisabled {
			get {
				return _keyboardActionsDisabled;
			}
			set {
				_keyboardActionsDisabled = value;
			}
		}
		private static bool _keyboardActionsDisabled = false;


		// Volume
		private static float mixerMul = 2f;

		// Player Prefs
		public static string playerPrefString_lastPlayedVersion = "lastPlayedVersion";
		/// <summary>
		/// Keys under which each setting is stored in PlayerPrefs. They are mutable statics, and
		/// renaming one leaves values stored under the old name unreachable, so the matching Read
		/// falls back to its default.
		/// </summary>
		public static string playerPrefString_locaLanguage = "locaLanguage";
		public static string playerPrefString_edgeScrollingToggled = "edgeScrollingToggled";
		public static string playerPrefString_edgeScrollingValue = "edgeScrollingValue";
		public static string playerPrefString_mapGrabValue = "mapGrabValue";
		public static string playerPrefString_cursorLocked = "cursorLocked";
		public static string playerPrefString_autosaveEnabled = "autosaveEnabled";
		public static string playerPrefString_graphicQuality = "graphicQuality";
		public static string playerPrefString_windowMode = "windowMode";
		public static string playerPrefString_targetFpsToggled = "targetFpsToggled";
		public static string playerPrefString_targetFps = "targetFps";
		public static string playerPrefString_backgroundFpsToggled = "backgroundFpsToggled";
		public static string playerPrefString_backgroundFps = "backgroundFps";
		public static string playerPrefString_vSyncToggled = "vSyncToggled";
		public static string playerPrefString_antialiasingMode = "antialiasingMode";
		public static string playerPrefString_cloudsToggled = "cloudsToggled";
		public static string playerPrefString_cloudShadowsToggled = "cloudShadowsToggled";
		public static string playerPrefString_entityQualityLevel = "entityQualityLevel";

		/// <summary>
		/// These keys double as AudioMixer exposed parameter names, because SetVolume passes the
		/// same string to audioMixer.SetFloat and to PlayerPrefs; each must match a parameter
		/// exposed on the mixer.
		/// </summary>
		public static string playerPrefString_masterVolume = "masterVolume";
		public static string playerPrefString_musicVolume = "musicVolume";
		public static string playerPrefString_sfxVolume = "sfxVolume";
		public static string playerPrefString_uiVolume = "uiVolume";

		public static string playerPrefString_dontShowMapRating = "dontShowMapRating";
		public static string playerPrefString_notificationFilters = "notificationFilters";
		public static string playerPrefString_rebinds = "rebinds";
		public static string playerPrefString_hints = "hints";
		public static string playerPrefString_disclaimerRead = "disclaimerRead";


		/// <summary>
		/// Cached copies of stored values. Read methods fill them and the setters compare against
		/// them to skip unchanged writes; until a Read runs, each holds its type's default value.
		/// </summary>
		public static string lastPlayedVersion { get; private set; }
		public static LocaLanguage currentLanguage { get; private set; }
		public static int currentEdgeScrollingToggled { get; private set; }
		public static float currentEdgeScrollingValue { get; private set; }
		public static float currentMapGrabValue { get; private set; }
		public static int currentCursorLocked { get; private set; }
		public static int currentAutosaveEnabled { get; private set; }
		public static int currentDisclaimerRead { get; private set; }
		public static int currentTargetFpsToggled { get; private set; }
		public static int currentTargetFps { get; private set; }
		public static int currentBackgroundFpsToggled { get; private set; }
		public static int currentBackgroundFps { get; private set; }
		public static int currentVSyncToggled { get; private set; }
		public static int currentAntialiasingMode { get; private set; }
		public static int currentCloudsToggled { get; private set; }
		public static int currentCloudShadowsToggled { get; private set; }
		public static int currentEntityQualityLevel { get; private set; }


		/// <summary>
		/// Loads each stored setting through its Read method and hands it to the matching setter.
		/// Each Read fills the cache first, so the toggle, float and language setters see no change
		/// and neither write nor raise events. The graphic quality, antialiasing and entity quality
		/// setters write every time, so a missing key gets its default stored here.
		/// </summary>
		public static void ApplyAllCurrentSettings(AudioMixer audioMixer) {
			SetLanguage(ReadCurrentLanguage());
			// Needed because the SetLanguage call above finds the freshly read language already
			// cached and raises nothing; this fires languageChangeEvent so listeners pick up the
			// startup language.
			ApplyLanguage();

			// Only writes the pref back, storing the engine's current level if none was stored;
			// QualitySettings itself is not changed here.
			SetGraphicQuality(ReadCurrentGraphicQuality());
			SetAntialiasing(ReadCurrentAntialiasingMode());
			SetEntityQualityLevel(ReadCurrentEntityQualityLevel());

			SetEdgeScrollingToggled(ReadCurrentEdgeScrollingToggledAsBoolean());
			SetEdgeScrollingValue(ReadCurrentEdgeScrollingValue());
			SetMapGrabValue(ReadCurrentMapGrabValue());
			SetCursorLocked(ReadCurrentCursorLockedAsBoolean());

			// These values were just read from PlayerPrefs, so they are pushed to the mixer
			// without being written back.
			SetVolumeWithoutSaving(audioMixer, playerPrefString_masterVolume, ReadCurrentVolume(playerPrefString_masterVolume));
			SetVolumeWithoutSaving(audioMixer, playerPrefString_musicVolume, ReadCurrentVolume(playerPrefString_musicVolume));
			SetVolumeWithoutSaving(audioMixer, playerPrefString_sfxVolume, ReadCurrentVolume(playerPrefString_sfxVolume));
			SetVolumeWithoutSaving(audioMixer, playerPrefString_uiVolume, ReadCurrentVolume(playerPrefString_uiVolume));
		}
		/// <summary>
		/// Applies the value to the mixer first, then stores the raw linear value, not the decibel
		/// value, under the same name.
		/// </summary>
		public static void SetVolume(AudioMixer audioMixer, string name, float value) {
			SetVolumeWithoutSaving(audioMixer, name, value);
			SetFloatValue(name, value);
		}
		public static void SetVolumeWithoutSaving(AudioMixer audioMixer, string name, float value) {
			// Converts the linear value to decibels after scaling by mixerMul (2): 0.5 gives
			// log10(1)*20 = 0 dB, 1 gives about +6.02 dB and 0.25 about -6.02 dB. Only values
			// above zero give a finite level.
			float db = Mathf.Log10(value * mixerMul) * 20;
			audioMixer.SetFloat(name, db);
		}


		#region new save/load methods

		/// <summary>
		/// Thin PlayerPrefs wrappers used by the setting-specific methods below; nothing here
		/// caches values or raises events.
		/// </summary>
		public static void SetFloatValue(string playerPrefName, float value) {
			PlayerPrefs.SetFloat(playerPrefName, value);
		}
		public static float GetFloatValue(string playerPrefName, float defaultValue = 0) {
			return PlayerPrefs.GetFloat(playerPrefName, defaultValue);
		}
		public static void SetIntValue(string playerPrefName, int value) {
			PlayerPrefs.SetInt(playerPrefName, value);
		}
		public static int GetIntValue(string playerPrefName, int defaultValue = 0) {
			return PlayerPrefs.GetInt(playerPrefName, defaultValue);
		}
		public static void SetBoolValue(string playerPrefName, bool value) {
			int i = value ? 1 : 0;
			PlayerPrefs.SetInt(playerPrefName, i);
		}
		/// <summary>
		/// Booleans are stored as ints, and any stored value below 1, negatives included, reads as
		/// false, so 1, 2 and 7 all read as true.
		/// </summary>
		public static bool GetBoolValue(string playerPrefName, bool defaultValue = false) {
			int i = defaultValue ? 1 : 0;
			int value = PlayerPrefs.GetInt(playerPrefName, i);
			if (value < 1) {
				return false;
			} else {
				return true;
			}
		}

		/// <summary>
		/// Passes null as the fallback, so an absent key can be told apart from any stored version
		/// string; the result also refreshes the cached lastPlayedVersion.
		/// </summary>
		public static string GetLastPlayedVersion() {
			lastPlayedVersion = PlayerPrefs.GetString(playerPrefString_lastPlayedVersion, null);
			return lastPlayedVersion;
		}
		/// <summary>
		/// Records the running build's Application.version as the last played version, both in the
		/// cache and in PlayerPrefs.
		/// </summary>
		public static void SetLastPlayedVersion() {
			lastPlayedVersion = Application.version;
			PlayerPrefs.SetString(playerPrefString_lastPlayedVersion, lastPlayedVersion);
		}
		#endregion


		#region Language 

		/// <summary>
		/// A stored pref always wins. Only when nothing is stored does a default apply, taken from
		/// the Steam language when that is non-null and otherwise from
		/// LanguageSettings.ConvertFromSystemLanguage. The result is cached in currentLanguage.
		/// </summary>
		public static LocaLanguage ReadCurrentLanguage() {
			LocaLanguage currentLanguage;
			var steamLanguage = Steamworks.Functions.SteamLanguage.steamLanguage;
			if(steamLanguage != null) {
				currentLanguage = (LocaLanguage)GetIntValue(playerPrefString_locaLanguage, (int)steamLanguage);
			} else {
				var systemLanguage = LanguageSettings.ConvertFromSystemLanguage();
				currentLanguage = (LocaLanguage)GetIntValue(playerPrefString_locaLanguage, (int)systemLanguage);
			}
			CurrentSettings.currentLanguage = currentLanguage;
			return currentLanguage;
		}

		/// <summary>
		/// Writes and raises languageChangeEvent only when the language differs from the cache, so
		/// it should run after ReadCurrentLanguage has filled the cache.
		/// </summary>
		public static void SetLanguage(LocaLanguage language) {
			if(language != currentLanguage) {
				SetIntValue(playerPrefString_locaLanguage, (int)language);
				currentLanguage = language;
				languageChangeEvent?.Invoke();
			}
			
		}
		public static void ApplyLanguage() {
			languageChangeEvent?.Invoke();
		}


		#endregion Language 


		#region Volume

		/// <summary>
		/// The default of 0.5 maps to 0 dB through SetVolumeWithoutSaving.
		/// </summary>
		public static float ReadCurrentVolume(string volumeChannel) {
			return GetFloatValue(volumeChannel, 0.5f);
		}
		#endregion Volume

		#region Edgescrolling

		/// <summary>
		/// Bool overloads like this one turn the value into 1 or 0 and use the int path.
		/// </summary>
		public static void SetEdgeScrollingToggled(bool toggled) { SetEdgeScrollingToggled(toggled ? 1 : 0); }
		public static void SetEdgeScrollingToggled(int toggled) {
			// Any int is reduced to 0 or 1, so 5 becomes 1 while 0 and -3 become 0, and this
			// setter stores only 0 or 1.
			toggled = (toggled > 0) ? 1 : 0;
			// Comparing with the cache skips redundant writes and events. If the cache has not
			// been read yet it holds 0, so a call that sets 0 at that point is skipped as well.
			if (toggled != currentEdgeScrollingToggled) {
				SetIntValue(playerPrefString_edgeScrollingToggled, toggled);
				currentEdgeScrollingToggled = toggled;
				cursorBehaviourChangeEvent?.Invoke();
			}
		}
		public static int ReadCurrentEdgeScrollingToggled() {
			var defaultValue = defaultEdgeScrollingToggled ? 1 : 0;
			// The cache receives the raw stored int, possibly 2 or -1, while the return value is
			// reduced to 0 or 1; ReadCurrentEdgeScrollingToggledAsBoolean then overwrites the
			// cache with the reduced value.
			currentEdgeScrollingToggled = GetIntValue(playerPrefString_edgeScrollingToggled, defaultValue);
			if (currentEdgeScrollingToggled <= 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public static bool ReadCurrentEdgeScrollingToggledAsBoolean() {
			currentEdgeScrollingToggled = ReadCurrentEdgeScrollingToggled();
			return currentEdgeScrollingToggled > 0;
		}

		public static float ReadCurrentEdgeScrollingValue() {
			currentEdgeScrollingValue = GetFloatValue(playerPrefString_edgeScrollingValue, defaultEdgeScrollingValue);
			return currentEdgeScrollingValue;
		}
		public static void SetEdgeScrollingValue(float edgeScrolling) {
			// The float comparison is exact, so any different value, however small the difference,
			// is written and raises cursorBehaviourChangeEvent.
			if (edgeScrolling != currentEdgeScrollingValue) {
				SetFloatValue(playerPrefString_edgeScrollingValue, edgeScrolling);
				currentEdgeScrollingValue = edgeScrolling;
				cursorBehaviourChangeEvent?.Invoke();
			}
		}

		public static float ReadCurrentMapGrabValue() {
			currentMapGrabValue = GetFloatValue(playerPrefString_mapGrabValue, defaultMapGrabValue);
			return currentMapGrabValue;
		}
		/// <summary>
		/// Uses the same exact change check as SetEdgeScrollingValue and raises the same shared
		/// cursor event.
		/// </summary>
		public static void SetMapGrabValue(float mapGrab) {
			if (mapGrab != currentMapGrabValue) {
				SetFloatValue(playerPrefString_mapGrabValue, mapGrab);
				currentMapGrabValue = mapGrab;
				cursorBehaviourChangeEvent?.Invoke();
			}
		}
		public static void SetCursorLocked(bool locked) { SetCursorLocked(locked ? 1 : 0); }
		public static void SetCursorLocked(int locked) {
			locked = (locked > 0) ? 1 : 0;
			if (locked != currentCursorLocked) {
				SetIntValue(playerPrefString_cursorLocked, locked);
					currentCursorLocked = locked;
				// With subscribers, applying the lock is left to them. With none, the lock state
				// is set here from the value just written: Confined when locked, None otherwise.
				if (cursorBehaviourChangeEvent != null) {
					cursorBehaviourChangeEvent?.Invoke();
				} else {
					Cursor.lockState = ReadCurrentCursorLockedAsBoolean() ? CursorLockMode.Confined : CursorLockMode.None;
				}
			}
		}
		/// <summary>
		/// Like the edge scrolling read, this caches the raw stored int and returns 0 or 1,
		/// defaulting to GameSettings.defaultCursorLocked.
		/// </summary>
		public static int ReadCurrentCursorLocked() {
			var defaultValue = defaultCursorLocked ? 1 : 0;
			currentCursorLocked = GetIntValue(playerPrefString_cursorLocked, defaultValue);
			if (currentCursorLocked <= 0) {
				return 0;
			} else {
				return 1;
			}
		}

		public static bool ReadCurrentCursorLockedAsBoolean() {
			currentCursorLocked = ReadCurrentCursorLocked();
			return currentCursorLocked > 0;
		}

		#endregion Edgescrolling

		#region Autosave

		public static void SetAutosaveEnabled(bool enabled) { SetAutosaveEnabled(enabled ? 1 : 0); }
		public static void SetAutosaveEnabled(int enabled) {
			enabled = (enabled > 0) ? 1 : 0;
			// ReadCurrentAutosaveEnabled does not fill this cache; only
			// ReadCurrentAutosaveEnabledAsBoolean does, so that one should run before this
			// comparison.
			if (enabled != CurrentSettings.currentAutosaveEnabled) {
				SetIntValue(playerPrefString_autosaveEnabled, enabled);
				CurrentSettings.currentAutosaveEnabled = enabled;
				if (autosaveEnabledhangeEvent != null) {
					autosaveEnabledhangeEvent?.Invoke();
				}
			}
		}

		/// <summary>
		/// Returns the stored value reduced to 0 or 1 without touching currentAutosaveEnabled.
		/// </summary>
		public static int ReadCurrentAutosaveEnabled() {
			var defaultValue = defaultAutosaveEnabled ? 1 : 0;
			var currentValue = GetIntValue(playerPrefString_autosaveEnabled, defaultValue);
			if (currentValue <= 0) {
				return 0;
			} else {
				return 1;
			}
		}

		public static bool ReadCurrentAutosaveEnabledAsBoolean() {
			CurrentSettings.currentAutosaveEnabled = ReadCurrentAutosaveEnabled();
			return CurrentSettings.currentAutosaveEnabled > 0;
		}

		#endregion Autosave

		#region Graphics

		/// <summary>
		/// Stores the level only; applying it to QualitySettings is left to the caller.
		/// </summary>
		public static void SetGraphicQuality(int qualityLevel) {
			SetIntValue(playerPrefString_graphicQuality, qualityLevel);
		}

		/// <summary>
		/// Falls back to the engine's active quality level when nothing is stored; the result is
		/// not cached.
		/// </summary>
		public static int ReadCurrentGraphicQuality() {
			return GetIntValue(playerPrefString_graphicQuality, QualitySettings.GetQualityLevel());
		}


		/// <summary>
		/// Caches the mode and applies it to the hex map camera's HDRP camera data when that camera
		/// exists. The pref is written in every case, camera or not.
		/// </summary>
		public static void SetAntialiasing(int mode) {
			currentAntialiasingMode = mode;

			if (HexMapCamera._hexMapCamera != null) {
				var additionalCamData = HexMapCamera._hexMapCamera.camera.GetComponent<HDAdditionalCameraData>();
				// The int is cast directly to HDAdditionalCameraData.AntialiasingMode, so stored
				// values must follow that enum's numbering; the assignment is skipped when the
				// camera already uses that mode.
				if (additionalCamData.antialiasing != (HDAdditionalCameraData.AntialiasingMode)mode) {
					additionalCamData.antialiasing = (HDAdditionalCameraData.AntialiasingMode)mode;
				}
			}

			SetIntValue(playerPrefString_antialiasingMode, mode);
		}

		public static int ReadCurrentAntialiasingMode() {
			var hasKey = PlayerPrefs.HasKey(CurrentSettings.playerPrefString_antialiasingMode);
			if(!hasKey) {
				// With no stored key, 3 is returned without being cached or written;
				// ApplyAllCurrentSettings then stores it through SetAntialiasing.
				return 3;
			}
			currentAntialiasingMode = GetIntValue(CurrentSettings.playerPrefString_antialiasingMode);
			return currentAntialiasingMode;
		}


		/// <summary>
		/// Caches and writes on every call; no event is raised.
		/// </summary>
		public static void SetEntityQualityLevel(int qualityLevel) {
			currentEntityQualityLevel = qualityLevel;
			SetIntValue(playerPrefString_entityQualityLevel, qualityLevel);
		}

		public static int ReadCurrentEntityQualityLevel() {

			var hasKey = PlayerPrefs.HasKey(CurrentSettings.playerPrefString_entityQualityLevel);
			if(!hasKey) {
				// When no key exists the default 2 is returned and the cache is left untouched.
				return 2;
			}
			currentEntityQualityLevel = GetIntValue(CurrentSettings.playerPrefString_entityQualityLevel);
			return currentEntityQualityLevel;
		}

		/// <summary>
		/// Stores the FullScreenMode enum as its int value; the screen itself is not changed here.
		/// </summary>
		public static void SetWindowMode(FullScreenMode fullScreenMode) {
			SetIntValue(playerPrefString_windowMode, (int)fullScreenMode);
		}
		/// <summary>
		/// Defaults to the current Screen.fullScreenMode when nothing is stored.
		/// </summary>
		public static FullScreenMode ReadCurrentWindowMode() {
			return (FullScreenMode)GetIntValue(playerPrefString_windowMode, (int)Screen.fullScreenMode);
		}


		#endregion Graphics

		#region Disclaimer

		public static void SetDisclaimerRead(bool read) { SetDisclaimerRead(read ? 1 : 0); }
		public static void SetDisclaimerRead(int read) {
			read = (read > 0) ? 1 : 0;
			if (read != currentDisclaimerRead) {
				SetIntValue(playerPrefString_disclaimerRead, read);
				currentDisclaimerRead = read;
			}
		}
		public static int ReadCurrentDisclaimerRead() {
			// The default is a fixed 0 rather than a GameSettings value, so a fresh install reads
			// as not read.
			currentDisclaimerRead = GetIntValue(playerPrefString_disclaimerRead, 0);
			if (currentDisclaimerRead <= 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public static bool ReadCurrentDisclaimerReadAsBoolean() {
			currentDisclaimerRead = ReadCurrentDisclaimerRead();
			return currentDisclaimerRead > 0;
		}

		#endregion

		#region Frame rate
		public static void SetTargetFpsToggled(bool toggled) { SetTargetFpsToggled(toggled ? 1 : 0); }
		public static void SetTargetFpsToggled(int toggled) {
			toggled = (toggled > 0) ? 1 : 0;
			if (toggled != currentTargetFpsToggled) {
				SetIntValue(playerPrefString_targetFpsToggled, toggled);
				// Called after the write, so anything the apply step reads from PlayerPrefs
				// already has the new toggle value.
				GraphicSettings.ApplyTargetFpsStatic(false);
			}
		}
		public static int ReadCurrentTargetFpsToggled() {
			currentTargetFpsToggled = GetIntValue(playerPrefString_targetFpsToggled, defaultTargetFpsToggled ? 1 : 0);
			if (currentTargetFpsToggled <= 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public static bool ReadCurrentTargetFpsToggledAsBoolean() {
			currentTargetFpsToggled = ReadCurrentTargetFpsToggled();
			return currentTargetFpsToggled > 0;
		}

		/// <summary>
		/// There is no change check here, so every call writes and re-applies, even with the same
		/// value.
		/// </summary>
		public static void SetTargetFpsValue(int value) {
			SetIntValue(playerPrefString_targetFps, value);
			GraphicSettings.ApplyTargetFpsStatic(false);
		}
		public static int ReadCurrentTargetFpsValue() {
			return GetIntValue(playerPrefString_targetFps, defaultTargetFps);
		}

		public static void SetBackgroundFpsToggled(bool toggled) { SetBackgroundFpsToggled(toggled ? 1 : 0); }
		/// <summary>
		/// Only stores and caches the value; unlike the target fps toggle, no apply call or event
		/// follows.
		/// </summary>
		public static void SetBackgroundFpsToggled(int toggled) {
			toggled = (toggled > 0) ? 1 : 0;
			if (toggled != currentBackgroundFpsToggled) {
				SetIntValue(playerPrefString_backgroundFpsToggled, toggled);
				currentBackgroundFpsToggled = toggled;
			}
		}
		public static int ReadCurrentBackgroundFpsToggled() {
			currentBackgroundFpsToggled = GetIntValue(playerPrefString_backgroundFpsToggled, defaultBackgroundFpsToggled ? 1 : 0);
			if (currentBackgroundFpsToggled <= 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public static bool ReadCurrentBackgroundFpsToggledAsBoolean() {
			currentBackgroundFpsToggled = ReadCurrentBackgroundFpsToggled();
			return currentBackgroundFpsToggled > 0;
		}

		public static void SetBackgroundFpsValue(int value) {
			SetIntValue(playerPrefString_backgroundFps, value);
		}
		/// <summary>
		/// Defaults to GameSettings.defaultBackgroundFps, which is 15.
		/// </summary>
		public static int ReadCurrentBackgroundFpsValue() {
			return GetIntValue(playerPrefString_backgroundFps, defaultBackgroundFps);
		}

		public static void SetVSyncToggled(bool toggled) { SetVSyncToggled(toggled ? 1 : 0); }
		/// <summary>
		/// Re-runs GraphicSettings.ApplyTargetFpsStatic after the write, the same step the target
		/// fps setters use.
		/// </summary>
		public static void SetVSyncToggled(int toggled) {
			toggled = (toggled > 0) ? 1 : 0;
			if (toggled != currentVSyncToggled) {
				SetIntValue(playerPrefString_vSyncToggled, toggled);
				GraphicSettings.ApplyTargetFpsStatic(false);
			}
		}
		public static int ReadVSyncToggled() {
			currentVSyncToggled = GetIntValue(playerPrefString_vSyncToggled, defaultVSyncToggled ? 1 : 0);
			if (currentVSyncToggled <= 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public static bool ReadVSyncToggledAsBoolean() {
			currentVSyncToggled = ReadVSyncToggled();
			return currentVSyncToggled > 0;
		}

		public static void SetCloudsToggled(bool toggled) { SetCloudsToggled(toggled ? 1 : 0); }
		public static void SetCloudsToggled(int toggled) {
			toggled = (toggled > 0) ? 1 : 0;
			if (toggled != currentCloudsToggled) {
				SetIntValue(playerPrefString_cloudsToggled, toggled);
				currentCloudsToggled = toggled;
				cloudsBehaviourChangeEvent?.Invoke();
			}
		}
		public static int ReadCloudsToggled() {
			currentCloudsToggled = GetIntValue(playerPrefString_cloudsToggled, defaultCloudsToggled ? 1 : 0);
			if (currentCloudsToggled <= 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public static bool ReadCloudsToggledAsBoolean() {
			currentCloudsToggled = ReadCloudsToggled();
			return currentCloudsToggled > 0;
		}

		public static void SetCloudShadowsToggled(bool toggled) { SetCloudShadowsToggled(toggled ? 1 : 0); }
		public static void SetCloudShadowsToggled(int toggled) {
			toggled = (toggled > 0) ? 1 : 0;
			if (toggled != currentCloudShadowsToggled) {
				SetIntValue(playerPrefString_cloudShadowsToggled, toggled);
				currentCloudShadowsToggled = toggled;
				cloudsBehaviourChangeEvent?.Invoke();
			}
		}
		public static int ReadCloudShadowsToggled() {
			currentCloudShadowsToggled = GetIntValue(playerPrefString_cloudShadowsToggled, defaultCloudShadowsToggled ? 1 : 0);
			if (currentCloudShadowsToggled <= 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public static bool ReadCloudShadowsToggledAsBoolean() {
			currentCloudShadowsToggled = ReadCloudShadowsToggled();
			return currentCloudShadowsToggled > 0;
		}
		#endregion


		#region Ratings
		/// <summary>
		/// Stored as 1 or 0; the read side returns the raw int with a default of 0.
		/// </summary>
		public static void SetMapRatingDontShowToggle(bool state) {
			var i = state ? 1 : 0;
			SetIntValue(playerPrefString_dontShowMapRating, i);
		}

		public static int ReadCurrentMapRatingDontShowToggle() {
			return GetIntValue(playerPrefString_dontShowMapRating);
		}
		#endregion


		#region Settings
		/// <summary>
		/// Notification filters, rebinds and hints are each kept as a single string in a format
		/// chosen by their callers; these methods only store and fetch those strings.
		/// </summary>
		public static void SetNotificationFiltersValue(string value) {
			PlayerPrefs.SetString(playerPrefString_notificationFilters, value);
		}
		public static string ReadCurrentNotificationFilter() {
			return PlayerPrefs.GetString(playerPrefString_notificationFilters);
		}

		public static void SetCurrentRebinds(string value) {
			PlayerPrefs.SetString(playerPrefString_rebinds, value);
		}
		public static string ReadCurrentRebinds() {
			return PlayerPrefs.GetString(playerPrefString_rebinds);
		}
		/// <summary>
		/// Removes the key, so the next ReadCurrentRebinds gets the PlayerPrefs default again.
		/// </summary>
		public static void DeleteRebinds() {
			PlayerPrefs.DeleteKey(playerPrefString_rebinds);
		}
		#endregion

		#region Hints

		public static string ReadHintData() {
			return PlayerPrefs.GetString(playerPrefString_hints);
		}

		public static void SetCurrentHintData(string value) {
			PlayerPrefs.SetString(playerPrefString_hints, value);
		}

		#endregion

		/// <summary>
		/// Passes straight through to PlayerPrefs.HasKey and works for any key, including the
		/// playerPrefString_ names above.
		/// </summary>
		public static bool HasKey(string key) {
			if (PlayerPrefs.HasKey(key)) {
				return true;
			}
			return false;
		}
	}
}
