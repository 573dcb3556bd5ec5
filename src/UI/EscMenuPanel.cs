/*
 * Provides the in-game pause menu and the actions behind its buttons: continue, save, load, retry,
 * settings, back to main menu and quit. Opening the menu through ActivateMenuPanel refreshes which
 * buttons are usable and the seed text for the current game mode. Closing it also hides any open
 * dialog. Actions that end or restart the game first ask for confirmation through the shared
 * DialogPanel and act only on the positive answer. Saving and loading are passed on to
 * SaveLoadManager. Other code reaches the panel through the static Instance.
 */
using UnityEngine;
using Mirror;
using SelviNia.Gameplay;
using TMPro;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class EscMenuPanel : Panel
    {
        [Header("Locas")]
        [SerializeField] private string saveHeadingLoca = "ui_save_game_heading";
        [SerializeField] private string saveTextLoca = "ui_save_game_text";
        [SerializeField] private string saveSuccessLoca = "ui_save_game_success";
        [SerializeField] private string saveFailLoca = "ui_save_game_fail";
        [SerializeField] private string quitHeadingLoca = "ui_quit_game_heading";
        [SerializeField] private string quitTextLoca = "ui_quit_game_text";
        [SerializeField] private string quitTextLongLoca = "ui_quit_game_text_long";
        [SerializeField] private string quitSaveTextLoca = "ui_quit_game_save_text";
        [SerializeField] private string retryHeadingLoca = "ui_retry_game_heading";
        [SerializeField] private string retryTextLoca = "ui_retry_game_text";
        [SerializeField] private string mainMenuHeadingLoca = "ui_back_to_mainmenu_heading";
        [SerializeField] private string mainMenuTextLoca = "ui_back_to_mainmenu_text";
        [SerializeField] private string mainMenuAutosaveTextLoca = "ui_back_to_mainmenu_autosave_text";
        [SerializeField] private string quitMultiplayerHeadingLoca = "ui_multiplayer_leave_session";
        [SerializeField] private string quitMultiplayerServerDescriptionLoca = "ui_multiplayer_action_will_end_session";
        [SerializeField] private string quitMultiplayerClientDescriptiongLoca = "ui_multiplayer_action_cant_rejoin";
        [SerializeField] private string yesLoca = "ui_yes";
        [SerializeField] private string noLoca = "ui_no";
        [SerializeField] private string okLoca = "ui_ok";
        [SerializeField] private string mapInfoSeperatorLoca = "ui_hyphen_seperator";

        [SerializeField] private RectTransform escMenuContent;
        [SerializeField] private SettingsPanel settingsPanel;
        [SerializeField] private TMP_InputField mapInfoText;
        [SerializeField] private Button loadButton;
        [SerializeField] private Button saveButton;
        [SerializeField] private Button saveAndQuitButton;
        [SerializeField] private Button retryButton;
        [SerializeField] private Button DEBUG_saveAsButton;

        public SettingsPanel SettingsPanel
        {
            get { return settingsPanel; }
        }

        public bool isSettingsPanelActive
        {
            get { return settingsPanel.isActive; }
        }

        public bool isDialogActive
        {
            get { return DialogPanel.Instance.isActive; }
        }

        /// <summary>
        /// True while any of the three layers is visible: the settings panel, the shared dialog, or
        /// the menu content itself.
        /// </summary>
        public bool isAnyContentActive
        {
            get { return settingsPanel.isActive || DialogPanel.Instance.isActive || escMenuContent.gameObject.activeSelf; }
        }

        /// <summary>
        /// Cached singleton reference. It is set in Awake and cleared in OnDestroy so that a
        /// destroyed panel is not returned.
        /// </summary>
        private static EscMenuPanel instance;
        public static EscMenuPanel Instance
        {
            // Falls back to a scene search when Instance is read before Awake has run or after the
            // panel was destroyed. The result is null if no panel exists.
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<EscMenuPanel>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        public override void Start()
        {
            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            instance = null;
        }

        /// <summary>
        /// The seed is shown only in Free, MultiplayerVS and MultiplayerCoop. In any other mode,
        /// such as Sandbox, the field is emptied, so a seed from an earlier game does not stay
        /// visible.
        /// </summary>
        public void UpdateSeedText()
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                mapInfoText.text = GameData.loadedData.mapData.seed;
            }
            else
            {
                mapInfoText.text = "";
            }

        }

        /// <summary>
        /// Runs on every menu open, so button states follow the mode of the game currently loaded.
        /// For example, in MultiplayerCoop, save, save-and-quit, load and retry are all disabled.
        /// In Sandbox, all four are enabled.
        /// </summary>
        public void UpdateSaveButton()
        {
            // SAVE: Only allow manual save in singleplayer and sandbox mode
            saveButton.interactable = GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox;

            // NETWORK - NORESTART: Disallow Load and Retry in Multiplayer
            loadButton.interactable = !GameData.loadedData.IsCurrentGameModeMultiplayer();
            retryButton.interactable = !GameData.loadedData.IsCurrentGameModeMultiplayer();

            // SAVE: Only allow save and quit in singleplayer and sandbox mode
            saveAndQuitButton.interactable = GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox;
        }

        // ON CLICK
        public void SelectContinue()
        {
            GameManager.Continue();
        }

        // ON CLICK
        public void SelectSave()
        {
            // Free mode saves straight to the current game through the dialog flow. Sandbox opens
            // the save content so a slot can be picked. Any other mode does nothing here, which
            // matches the disabled button from UpdateSaveButton.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                Save.SaveLoadManager.Instance.SaveCurrentGameWithDialog(null);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                Save.SaveLoadManager.Instance.ShowSaveContent(true);
            }
        }

        // ON CLICK
        public void SelectSaveAs()
        {
            Save.SaveLoadManager.Instance.ShowSaveContent(true);
        }

        // ON CLICK
        public void SelectLoad()
        {
            Save.SaveLoadManager.Instance.ShowLoadContent(true);
        }

        // ON CLICK
        public void SelectRetry()
        {
            // Retry happens only on the positive option. Dismissing the dialog or answering no
            // leaves the game running.
            DialogPanel.Instance.ShowYesNoDialog(retryHeadingLoca, retryTextLoca, noLoca, yesLoca,
                (option, inputValue) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        GameManager.Retry();
                    }
                }, true);
        }

        // ON CLICK
        public void SelectSettings()
        {
            ActivateSettingsPanel();
        }

        // ON CLICK
        public void SelectMainMenu()
        {
            // The default text depends on the autosave setting. In multiplayer it is replaced by
            // the session heading and a description, so the autosave variant is not shown there.
            string mainMenuText = Settings.CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean() ? mainMenuAutosaveTextLoca : mainMenuTextLoca;
            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                string descriptionLoca = quitMultiplayerServerDescriptionLoca;
                // A client that is connected but not the host is warned that it cannot rejoin. A
                // host, or a peer that is not connected, gets the text saying the session will
                // end.
                if (!NetworkClient.activeHost && NetworkClient.isConnected)
                {
                    descriptionLoca = quitMultiplayerClientDescriptiongLoca;
                }
                mainMenuText = $"{quitMultiplayerHeadingLoca} \n {descriptionLoca}";
            }
            DialogPanel.Instance.ShowYesNoDialog(mainMenuHeadingLoca, mainMenuText, noLoca, yesLoca,
                (option, inputValue) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        // Opening the main menu waits for the autosave callback. It ignores the
                        // success flag, so the menu opens even if the autosave reports failure.
                        Save.SaveLoadManager.Instance.AutoSaveGame((success) => {
                            GameManager.OpenMainMenu();
                        });
                    }
                }, true);
        }

        // ON CLICK
        public void SelectSaveQuit()
        {
            // Quits only when the save reports success. On failure the player stays in the game
            // with the menu still available.
            Save.SaveLoadManager.Instance.SaveCurrentGameWithDialog((success) =>
            {
                if (success)
                {
                    GameManager.SaveQuit();
                }
            });
        }

        // ON CLICK
        public void SelectQuit()
        {
            string quitText = quitTextLongLoca;
            if (GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                // Same client-versus-host choice as in SelectMainMenu. Without multiplayer, the
                // long quit text is used.
                string descriptionLoca = quitMultiplayerServerDescriptionLoca;
                if (!NetworkClient.activeHost && NetworkClient.isConnected)
                {
                    descriptionLoca = quitMultiplayerClientDescriptiongLoca;
                }
                quitText = $"{quitMultiplayerHeadingLoca} \n {descriptionLoca}";
            }
            DialogPanel.Instance.ShowYesNoDialog(quitHeadingLoca, quitText, noLoca, yesLoca,
                (option, inputValue) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        GameManager.Quit();
                    }
                }, true);
        }

        // ON CLICK
        public void HideDialog()
        {
            DialogPanel.Instance.ShowDialog(false);
        }

        // ON CLICK
        public void TogglePause()
        {
            GameManager.TogglePause();
        }

        /// <summary>
        /// Showing the menu refreshes the button states and the seed text. Hiding it closes the
        /// dialog as well, so a confirmation cannot outlive the menu that opened it.
        /// </summary>
        public void ActivateMenuPanel(bool activate = true)
        {
            escMenuContent.gameObject.SetActive(activate);
            if (activate)
            {
                UpdateSaveButton();
                UpdateSeedText();
            }
            else
            {
                // If we hide the escMenu we also want to hide the ShowYesNoDialog
                HideDialog();
            }
        }

        public void ActivateSettingsPanel(bool activate = true)
        {
            settingsPanel.ActivateContent(activate, null, true);
        }
    }
}
