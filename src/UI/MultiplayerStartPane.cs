/*
 * Drives the multiplayer setup pane: it shows the chosen map and holds the lobby options (public
 * flag, name, seed, goal, VS or co-op mode), and it reports edits through callbacks passed to
 * Intitialize. Start wires the language event, the lobby-name check and the two mode toggles, and
 * OnDestroy removes them again. Intitialize attaches the seed, goal and goal-dropdown listeners
 * and stores the mode callback, so edits made before it runs are not reported. UpdateGameData
 * pushes map and game data into the controls and sets currentMapConfig. The goal dropdown reads
 * currentMapConfig whenever it is rebuilt or changed, so that value must be set before the
 * dropdown is used.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using TMPro;
using Selvinia.Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI //MENU NS
{
    public class MultiplayerStartPane : MonoBehaviour
    {
        [SerializeField] private TMPLocalization mapLoca;
        [SerializeField] private TMPLocalization mapDescription;
        [SerializeField] private Image mapIcon;
        [SerializeField] private Toggle publicLobbyToggle;
        public string CustomLobbyName => customLobbyNameInput.text;
        public bool IsPublicLobby => publicLobbyToggle.isOn; 
        [SerializeField] public TMP_InputField customGoalInput;
        [SerializeField] public GameObject customGoalDropdownContainer;
        [SerializeField] public TMP_Dropdown customGoalDropdown;
        [SerializeField] public TMP_InputField customSeedInput;
        [SerializeField] public TMP_InputField customLobbyNameInput;

        /// <summary>
        /// Backed by currentGameMode, which changes through ChangeMultiplayerMode and Reset;
        /// UpdateGameData only sets the toggles, which reach it through their listeners when their
        /// state actually flips.
        /// </summary>
        public GameMode MultiplayerGameMode => currentGameMode;
        [SerializeField] public Toggle mpModeVSToggle;
        [SerializeField] public Toggle mpModeCoopToggle;
        [SerializeField] public GameObject mpModeVSObject;
        [SerializeField] public GameObject mpModeCoopObject;

        /// <summary>
        /// Helper.ForceRebuildLayouts is run on these after the goal dropdown container is shown or
        /// hidden.
        /// </summary>
        [SerializeField] private List<RectTransform> forceRedrawRects = new List<RectTransform>();
        [SerializeField] private Button hostOnlineButton;
        [SerializeField] private bool defaultPublicLobby = true;

        [SerializeField] private GameMode defaultGameMode = GameMode.MultiplayerVS;

        private GameMode currentGameMode = GameMode.MultiplayerVS;
        /// <summary>
        /// This is both the dropdown index and the MultiplayerTargetScoreType value;
        /// UpdateCustomGoalDropdownValues reapplies it after rebuilding the options.
        /// </summary>
        private int currentCustomGoalDropdownValue = 1;
        Configs.Map currentMapConfig;
        /// <summary>
        /// Set by Intitialize and null until then, so mode switches made before that change
        /// currentGameMode but are not reported.
        /// </summary>
        private Action<GameMode> onGameModeChanged;
        private void Start()
        {
            // Rebuilding on a language change re-reads the localized type name inside each
            // dropdown option.
            Settings.CurrentSettings.languageChangeEvent += UpdateCustomGoalDropdownValues;
            // Only edits to the lobby name re-check whether the host button can be pressed.
            customLobbyNameInput.onValueChanged.AddListener(ValidateStartButtonActive);
            // Each toggle reports its own mode; ChangeMultiplayerMode ignores the off event, so a
            // switch acts once, on the toggle that turned on.
            mpModeVSToggle.onValueChanged.AddListener(toggled => ChangeMultiplayerMode(toggled, GameMode.MultiplayerVS));
            mpModeCoopToggle.onValueChanged.AddListener(toggled => ChangeMultiplayerMode(toggled, GameMode.MultiplayerCoop));
            // Runs after the listener is added, so assigning the default name (when it differs)
            // also runs ValidateStartButtonActive.
            customLobbyNameInput.text = SteamLobby.defaultLobbyName;

        }
        private void OnDestroy()
        {
            Settings.CurrentSettings.languageChangeEvent -= UpdateCustomGoalDropdownValues;
            customLobbyNameInput.onValueChanged.RemoveListener(ValidateStartButtonActive);
            // The toggle lambdas from Start are not stored, so they can't be removed one by one;
            // every listener on these toggles is dropped.
            mpModeVSToggle.onValueChanged.RemoveAllListeners();
            mpModeCoopToggle.onValueChanged.RemoveAllListeners();
        }
        public void Reset() 
        {
            publicLobbyToggle.isOn = defaultPublicLobby;
            customSeedInput.text = "";
            currentGameMode = defaultGameMode;
            // Assigning isOn raises the toggle listener when the value changes, so
            // ChangeMultiplayerMode can also report the default mode through onGameModeChanged.
            mpModeVSToggle.isOn = defaultGameMode == GameMode.MultiplayerVS;
            mpModeCoopToggle.isOn = defaultGameMode == GameMode.MultiplayerCoop;
            customLobbyNameInput.text = SteamLobby.defaultLobbyName;
        }
        public void Intitialize(Action<TMP_InputField> onSaveSeed, Action<int> onSaveGoal, Action<int, MultiplayerTargetScoreType> onSaveTargetScoreTypeAndGoal, Action<Configs.Map> onMapPresetSelected, Action<GameMode> onGameModeChanged)
        {
            // The whole field is passed, not the edited text, so the receiver reads it itself.
            customSeedInput.onEndEdit.AddListener(text => onSaveSeed?.Invoke(customSeedInput));
            customGoalInput.onEndEdit.AddListener(text =>
            {
                int goal = 0;
                // TryParse leaves 0 for unparsable text and negatives are clamped: "-5" saves 0
                // and the field shows "0", while "abc" also saves 0 but the field keeps "abc".
                int.TryParse(text, out goal);
                if(goal < 0)
                {
                    goal = 0;
                    customGoalInput.text = goal.ToString();
                }
                onSaveGoal?.Invoke(goal);
            });
            customGoalDropdown.onValueChanged.AddListener(dropdownValue =>
            {
                // The dropdown index is cast straight to MultiplayerTargetScoreType, matching how
                // UpdateCustomGoalDropdownValues builds the options by index; the score comes from
                // the current map.
                int saveTargetScore = currentMapConfig.GetMultiplayerTargetScoreByType((MultiplayerTargetScoreType)dropdownValue);
                onSaveTargetScoreTypeAndGoal?.Invoke(saveTargetScore, (MultiplayerTargetScoreType)dropdownValue);
            });
            this.onGameModeChanged = onGameModeChanged;
        }
        public void UpdateGameData(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed, int customMultiplayerMapGoal, MultiplayerTargetScoreType targetScoreType, GameMode mpMode)
        {
            // The map is found by size and shape alone; the other arguments only fill the
            // controls.
            Configs.Map mapConfig = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapSize, mapShape);
            this.currentMapConfig = mapConfig;

            mapLoca.SetLoca(mapConfig.Loca);
            mapDescription.SetLoca(mapConfig.DescriptionLoca);
            mapIcon.sprite = mapConfig.MapIcon;

            customSeedInput.text = seed;
            customGoalInput.text = customMultiplayerMapGoal.ToString();

            mpModeVSToggle.isOn = mpMode == GameMode.MultiplayerVS;
            mpModeCoopToggle.isOn = mpMode == GameMode.MultiplayerCoop;
            // The mode objects may be unassigned and are then skipped.
            if (mpModeVSObject != null) 
            {
                mpModeVSObject.SetActive(mpMode == GameMode.MultiplayerVS);
            }
            if (mpModeCoopObject != null) 
            {
                mpModeCoopObject.SetActive(mpMode == GameMode.MultiplayerCoop);
            }
            // The enum value doubles as the dropdown index applied by the rebuild that follows.
            currentCustomGoalDropdownValue = (int)targetScoreType;
            UpdateCustomGoalDropdownValues();
            customGoalDropdownContainer.SetActive(mpMode == GameMode.MultiplayerVS);
            Helper.ForceRebuildLayouts(forceRedrawRects);
        }
        /// <summary>
        /// Map-only update: seed, goal and mode stay as they are, and the goal choice resets to
        /// index 1.
        /// </summary>
        public void UpdateGameData(Configs.Map mapConfig)
        {
            this.currentMapConfig = mapConfig;
            mapLoca.SetLoca(mapConfig.Loca);
            mapDescription.SetLoca(mapConfig.DescriptionLoca);
            mapIcon.sprite = mapConfig.MapIcon;
            currentCustomGoalDropdownValue = 1;
            UpdateCustomGoalDropdownValues();
        }
        private void UpdateCustomGoalDropdownValues()
        {
            customGoalDropdown.ClearOptions();
            // One option per entry in MultiplayerTargetScoreTypes, with index i used as the type;
            // a score of 500 gives "500 (<localized type name>)".
            for (int i = 0; i < currentMapConfig.MultiplayerTargetScoreTypes.Length; i++)
            {
                string typeString = Loca.LocaDB.Get(Helper.ToLocaId((MultiplayerTargetScoreType)i), Settings.CurrentSettings.currentLanguage);
                string score = currentMapConfig.GetMultiplayerTargetScoreByType((MultiplayerTargetScoreType)i).ToString();
                customGoalDropdown.options.Add(new TMP_Dropdown.OptionData()
                {
                    text = $"{score} ({typeString})"
                });
            }
            // Assigning a different index raises onValueChanged, which sends the map's score for
            // that type through the save callback.
            customGoalDropdown.value = currentCustomGoalDropdownValue;
            customGoalDropdown.RefreshShownValue();
        }
        private void ChangeMultiplayerMode(bool active, GameMode gameMode) 
        {
            if (active)
            {
                currentGameMode = gameMode;
                onGameModeChanged?.Invoke(gameMode);
                customGoalDropdownContainer.SetActive(gameMode == GameMode.MultiplayerVS);
                Helper.ForceRebuildLayouts(forceRedrawRects);
            }
        }
        private void ValidateStartButtonActive(string input)
        {
            // Hosting requires Steam: the button is disabled when lobbies are turned off, Steam is
            // not initialized, or this is not a Steam project, and otherwise it is enabled only
            // for a non-empty name.
            bool disableLobby = SteamLobby.DisableSteamLobby || (!SteamManager.Initialized || !SteamManager.IsSteamProject);
            hostOnlineButton.interactable = !disableLobby && !string.IsNullOrEmpty(input);
        }

        private void OnCustomLobbyNameEdited(string input) 
        {
            SteamLobby.SetCustomLobbyName(input);
        }
    }
}
