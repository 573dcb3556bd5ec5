/*
 * Holds gameplay rules tuned in a ScriptableObject asset: save behaviour, deck and selection
 * rules, recycling multipliers, and effect and multiplayer feedback flags. Each rule is a
 * serialized private field exposed through a read-only property, so code can read it but not
 * change it. InitStaticGameSettings publishes the first instance it is called on through the
 * static gameSettings field. The class also carries static defaults for player preferences, which
 * CurrentSettings imports with using static and uses when a PlayerPrefs key is absent.
 */
using UnityEngine;

namespace SelviNia.Settings {
	[CreateAssetMenu(fileName = "GameSettings", menuName = "SelviNia/Gameplay/GameSettings", order = 1)]
	public class GameSettings : ScriptableObject {

		/// <summary>
		/// Null until InitStaticGameSettings runs, so code that reads it earlier gets null.
		/// </summary>
		public static GameSettings gameSettings;

		
		/// <summary>
		/// The field initializers below only set the values of a newly created asset; once saved,
		/// the asset's serialized values take over, so changing an initializer leaves existing
		/// assets as they are.
		/// </summary>
		[HeaderAttribute("Save")]
		[SerializeField]
		bool _alwaysAutoSave = true;
		public bool alwaysAutoSave {
			get {
				return _alwaysAutoSave;
			}
		}

		[SerializeField]
		float _autoSaveTime = 300f;
		public float autoSaveTime {
			get {
				return _autoSaveTime;
			}
		}

		[SerializeField] bool _createSeparateAutosave;
		public bool createSeparateAutosave
		{
			get { return _createSeparateAutosave; }
		}

		[SerializeField] bool _useCustomSaveSlots;
		public bool useCustomSaveSlots
		{
			get { return _useCustomSaveSlots; }
		}
		
		[SerializeField ]int _maxSaveSlotCount = 99;
		public int maxSaveSlotCount
		{
			get { return _maxSaveSlotCount; }
		}

		
 		[HeaderAttribute("Gameplay")]
		[SerializeField]
		bool _startWithLevel0Decks = true;
		public bool startWithLevel0Decks {
			get {
				return _startWithLevel0Decks;
			}
		}

		[SerializeField]
		bool _keepBuildingsSelected = true;
		public bool keepBuildingsSelected {
			get {
				return _keepBuildingsSelected;
			}
		}

		[SerializeField]
		bool _keepMarkersSelected = true;
		public bool keepMarkersSelected {
			get {
				return _keepMarkersSelected;
			}
		}

		[SerializeField]
		bool _keepPingSelected = true;
		public bool keepPingSelected {
			get {
				return _keepPingSelected;
			}
		}
		
		[SerializeField]
		bool _guaranteeNewUnlocksOnlyOnce = true;
		public bool guaranteeNewUnlocksOnlyOnce {
			get {
				return _guaranteeNewUnlocksOnlyOnce;
			}
		}
		
		[SerializeField]
		bool _useBuildingPointsInsteadOfValueForDeckLeveling = false;
		public bool useBuildingPointsInsteadOfValueForDeckLeveling {
			get {
				return _useBuildingPointsInsteadOfValueForDeckLeveling;
			}
		}

		[SerializeField]
		bool _countBuildingPointsWithRange = false;
		public bool countBuildingPointsWithRange {
			get {
				return _countBuildingPointsWithRange;
			}
		}

		[SerializeField] bool _enableUndoInChallenges = false;
		public bool enableUndoInChallenges
		{
			get { return _enableUndoInChallenges; }
		}

		[SerializeField] bool _enableUndoInFreePlay = false;
		public bool enableUndoInFreePlay
		{
			get { return _enableUndoInFreePlay; }
		}

		[SerializeField]
		bool _addUnlockedExtraSlotsOnlyIfMinOneAvailable = true;
		public bool addUnlockedExtraSlotsOnlyIfMinOneAvailable {
			get {
				return _addUnlockedExtraSlotsOnlyIfMinOneAvailable;
			}
		}

		
		[HeaderAttribute("Recycling")]
		[SerializeField]
		float _keepRecycleMultiplier = 1f;
		public float keepRecycleMultiplier {
			get {
				return _keepRecycleMultiplier;
			}
		}

		[SerializeField]
		float _drawRecycleMultiplier = 1f;
		public float drawRecycleMultiplier {
			get {
				return _drawRecycleMultiplier;
			}
		}

		
		[HeaderAttribute("VFX/SFX")]
		[SerializeField]
		bool _playSpawnFeatureVfx = true;
		public bool playSpawnFeatureVfx {
			get {
				return _playSpawnFeatureVfx;
			}
		}

		[SerializeField] bool _playPlaceMarkerSfx = true;
		public bool playPlaceMarkerSfx
		{
			get { return _playPlaceMarkerSfx; }
		}

		[HeaderAttribute("Multiplayer")]
		[SerializeField] bool _autoEndTurnsInMultiplayer = true;
		public bool autoEndTurnsInMultiplayer
		{
			get { return _autoEndTurnsInMultiplayer; }
		}
		
		[SerializeField] bool _playOthersBuildSfxInMultiplayer = true;
		public bool playOthersBuildSfxInMultiplayer
		{
			get { return _playOthersBuildSfxInMultiplayer; }
		}

		[SerializeField] bool _playOthersBuildVfxInMultiplayer = true;
		public bool playOthersBuildVfxInMultiplayer
		{
			get { return _playOthersBuildVfxInMultiplayer; }
		}

		[SerializeField] bool _playOthersPlaceMarkerSfxInMultiplayer = true;
		public bool playOthersPlaceMarkerSfxInMultiplayer
		{
			get { return _playOthersPlaceMarkerSfxInMultiplayer; }
		}
		
		/// <summary>
		/// Unity does not serialize static fields, so these defaults live only in code and cannot
		/// be edited on the asset. They are also public and mutable, so assigning one at runtime
		/// changes the fallback CurrentSettings uses from then on.
		/// </summary>
		[HeaderAttribute("Default Gameplay Settings are static within this script")]
		#region > Default Settings

		public static bool defaultEdgeScrollingToggled = true;
		public static float defaultEdgeScrollingValue = .5f;
		public static float defaultMapGrabValue = .5f;	
		public static bool defaultCursorLocked = true;
		public static bool defaultAutosaveEnabled = true;
		public static float defaultTooltipDelay = .5f;

		public static bool defaultTargetFpsToggled = false;
		public static int defaultTargetFps = 60;		
		public static bool defaultBackgroundFpsToggled = true;
		public static int defaultBackgroundFps = 15;
		public static bool defaultVSyncToggled = true;

		public static bool defaultCloudsToggled = true;
		public static bool defaultCloudShadowsToggled = true;
		#endregion > Default Settings
		
		/// <summary>
		/// Only the first call takes effect: later calls on other instances leave gameSettings
		/// pointing at the first one, and nothing here resets it.
		/// </summary>
		public void InitStaticGameSettings() {
			if(gameSettings == null) {
				gameSettings = this;
			}
		}
	}
}
