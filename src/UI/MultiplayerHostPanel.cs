/*
 * Drives the host side of the multiplayer menu. The player picks a map preset and game settings,
 * then starts a LAN or Steam-backed online host, and the panel switches from its host controls to
 * its lobby view. Initialize wires the lobby manager and start pane, stores the callbacks used
 * later and builds the preset grid. Both host paths leave any Steam lobby and stop the network
 * manager before starting again. SelectCancel together with Reset undoes the view switch and stops
 * networking.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Networking;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class MultiplayerHostPanel : TabPanel
    {
        [SerializeField]
        private string hostLanNameHeadingLoca = "ui_multiplayer_host_lan";
        [SerializeField]
        private string hostLanNameTextLoca = "ui_multiplayer_name";
        [SerializeField]
        private string dialogPositiveLoca = "ui_okay";
        [SerializeField]
        private string dialogNegativeLoca = "ui_cancel";

        [SerializeField]
        private MapPresetPanel presetPanel;
        /// <summary>
        /// Sections shown in the preset grid; defaults to free maps only.
        /// </summary>
        [SerializeField]
        private MapPresetPanel.PresetDisplayMode presetDisplayMode = MapPresetPanel.PresetDisplayMode.Free;

        [SerializeField]
        private List<RectTransform> hostContent;
        [SerializeField]
        private List<RectTransform> lobbyContent;
        [SerializeField]
        private LobbyManager lobbyManager;
        [SerializeField]
        private MultiplayerStartPane multiplayerStartPane;

        /// <summary>
        /// Last preset config reported by the grid.
        /// </summary>
        private Configs.Map currentMapConfig;

        private Action onStartSelected;
        private Action<Configs.Map> onPresetSelected;

        /// <summary>
        /// Gathered in Initialize, including inactive children.
        /// </summary>
        private DOTweenAnimation[] animations;
        private Action<TMP_InputField> onSaveSeed;

        //
        // Steam Offline
        //
        [Header("Steam Oflline")]
        [SerializeField]
        private List<GameObject> showWhenSteamOffline = new List<GameObject>();
        [SerializeField]
        private List<GameObject> hideWhenSteamOffline = new List<GameObject>();
        [SerializeField]
        private List<Button> disableWhenSteamOffline = new List<Button>();

        // 
        // Methods
        //
        public void Initialize(
            Action onStartSelected,
            Action<TMP_InputField> onSaveSeed,
            Action<int> onSaveGoal,
            Action<int, MultiplayerTargetScoreType> onSaveTargetScoreTypeAndGoal,
            Action<Configs.Map> onMapPresetSelected,
            Action<GameMode> onGameModeChanged)
        {
            lobbyManager.Initialize();
            multiplayerStartPane.Intitialize(
                onSaveSeed,
                onSaveGoal,
                onSaveTargetScoreTypeAndGoal,
                onMapPresetSelected,
                onGameModeChanged);
            this.onStartSelected = onStartSelected;
            this.onPresetSelected = onMapPresetSelected;
            this.onSaveSeed = onSaveSeed;

            // Locked presets aren't clickable here because allowSelectLockedPresets is false. The
            // grid reports selections to OnPresetSelected rather than straight to the caller.
            presetPanel.CreatePresets(OnPresetSelected, presetDisplayMode, false);
            animations = GetComponentsInChildren<DOTweenAnimation>(true);
            RebuildLayout();
        }
        /// <summary>
        /// Pairs with the lobbyManager.Initialize call in Initialize.
        /// </summary>
        protected override void OnDestroy()
        {
            lobbyManager.Uninit();
            base.OnDestroy();
        }
        public void RefeshSteamComponents()
        {
            // Counts as offline when the Steam lobby is disabled, Steam isn't initialized, or the
            // build isn't a Steam project; any one of these is enough.
            bool steamOffline = Selvinia.Steamworks.SteamLobby.DisableSteamLobby
                || !Selvinia.Steamworks.SteamManager.Initialized
                || !Selvinia.Steamworks.SteamManager.IsSteamProject;

            foreach (var go in showWhenSteamOffline)
            {
                go.SetActive(steamOffline);
            }
            foreach (var go in hideWhenSteamOffline)
            {
                go.SetActive(!steamOffline);
            }
            foreach (var button in disableWhenSteamOffline)
            {
                button.interactable = !steamOffline;
            }
            RebuildLayout();
        }
        /// <summary>
        /// Records the config, forwards it to the caller's callback if one is set, and refreshes
        /// the start pane with the same map.
        /// </summary>
        private void OnPresetSelected(Configs.Map mapConfig)
        {
            currentMapConfig = mapConfig;
            onPresetSelected?.Invoke(mapConfig);

            multiplayerStartPane.UpdateGameData(mapConfig);
            RebuildLayout();
        }
        //
        // Host
        //
        public void SelectHostServerLAN()
        {
            // Asks for a player name prefilled from player prefs. Only the positive option saves
            // the name and starts hosting; cancelling leaves everything as it was.
            DialogPanel.Instance.ShowInputDialog(
                hostLanNameHeadingLoca,
                hostLanNameTextLoca,
                dialogNegativeLoca,
                dialogPositiveLoca,
                (DialogOption option, string name) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        NetworkPlayer.SetPlayerNameFromPlayerPrefs(name);

                        StartHostLAN();
                    }
                },
                true,
                NetworkPlayer.GetPlayerNameFromPlayerPrefs());
            RebuildLayout();
        }
        /// <summary>
        /// Leaves any Steam lobby and stops a running session before starting a fresh host on the
        /// non-Steam transport. The lobby manager then receives the game mode currently chosen in
        /// the start pane.
        /// </summary>
        private void StartHostLAN()
        {
            Debug.Log("START HOST LAN...");
            foreach (var go in hostContent)
            {
                go.gameObject.SetActive(false);
            }
            foreach (var go in lobbyContent)
            {
                go.gameObject.SetActive(true);
            }
            RebuildLayout();
            if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
            {
                Selvinia.Steamworks.SteamLobby._steamLobby.LeaveLobby();
            }
            NetworkManager._networkManager.Stop();
            NetworkManager._networkManager.UseSteamworksTransport = false;
            NetworkManager._networkManager.StartHost();
            lobbyManager.UpdateData(multiplayerStartPane.MultiplayerGameMode);
            RebuildLayout();
        }

        public void SelectHostServerOnline()
        {
            StartHostOnline();
        }
        /// <summary>
        /// Same view switch and shutdown as the LAN path, but with the Steam transport. The Steam
        /// lobby is created only when Steam is available, and its private flag is the inverse of
        /// the pane's public setting. This method doesn't call StartHost itself.
        /// </summary>
        private void StartHostOnline()
        {
            Debug.Log("START HOST ONLINE...");
            foreach (var go in hostContent)
            {
                go.gameObject.SetActive(false);
            }
            foreach (var go in lobbyContent)
            {
                go.gameObject.SetActive(true);
            }
            RebuildLayout();

            if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
            {
                Selvinia.Steamworks.SteamLobby._steamLobby.LeaveLobby();
            }
            NetworkManager._networkManager.Stop();
            NetworkManager._networkManager.UseSteamworksTransport = true;
            if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
            {
                Selvinia.Steamworks.SteamLobby._steamLobby.HostLobby(!multiplayerStartPane.IsPublicLobby, multiplayerStartPane.CustomLobbyName, multiplayerStartPane.MultiplayerGameMode);
            }
            RebuildLayout();
        }

        public void SelectCreateRandomSeed()
        {
            string seed = Helper.GenerateRandomSeed();
            // The seed goes into the input field first because the save callback receives the
            // field itself.
            multiplayerStartPane.customSeedInput.text = seed;
            onSaveSeed?.Invoke(multiplayerStartPane.customSeedInput);
        }
        public void SelectStartGame()
        {
            onStartSelected?.Invoke();
        }
        public void SelectCancel()
        {
            // Undoes hosting in order: content is deactivated, the Steam lobby is left, the view
            // is reset, and then networking is stopped.
            ActivateContent(false, null, true);
            if (Selvinia.Steamworks.SteamManager.Initialized && Selvinia.Steamworks.SteamManager.IsSteamProject)
            {
                Selvinia.Steamworks.SteamLobby._steamLobby.LeaveLobby();
            }
            Reset();
            NetworkManager._networkManager.Stop();
        }

        /// <summary>
        /// The inverse of the view switch in both host paths: host controls are shown again, lobby
        /// content is hidden, the start pane is reset and any open dialog is hidden.
        /// </summary>
        private void Reset()
        {
            multiplayerStartPane.Reset();
            DialogPanel.Instance.SetContentActive(false);
            foreach (var go in hostContent)
            {
                go.gameObject.SetActive(true);
            }
            foreach (var go in lobbyContent)
            {
                go.gameObject.SetActive(false);
            }
            RebuildLayout();
        }
    }
}
