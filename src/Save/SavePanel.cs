/*
 * Save-game panel. On activation it proposes a timestamped default name and lists existing saves
 * as instantiated SaveSlot rows. It saves under a typed or chosen name and asks before
 * overwriting. ListSaves runs the ListSaveSlots coroutine, which destroys and rebuilds the rows.
 * Each save path ends in SaveAs, which calls SaveLoadManager, relists, shows a result dialog, then
 * notifies the caller's callback and the panel's UnityEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;
using SelviNia.UI;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Save
{
    public class SavePanel : Panel
    {
        [SerializeField]
        private SaveSlot saveSlotPrefab;
        [SerializeField]
        private RectTransform saveSlotsContainer;
        [SerializeField]
        private TMP_InputField newSaveNameInput;
        [SerializeField]
        private Button newSaveButton;
        /// <summary>
        /// A fixed slot for creating a new save. It is shown or hidden, never instantiated.
        /// </summary>
        [SerializeField]
        private SaveSlot newSaveSlot;

        [Header("Loca")]
        [SerializeField]
        private string saveNewOkLoca = "ui_ok";
        [SerializeField]
        private string saveNewCancelLoca = "ui_cancel";
        [SerializeField]
        private string selectButtonLoca = "ui_override";

        [SerializeField]
        private string saveHeadingLoca = "ui_save_game_heading";
        [SerializeField]
        private string saveTextLoca = "ui_save_game_text";
        [SerializeField]
        private string newSaveTextLoca = "ENTER_NEW_SAVE_NAME";
        [SerializeField]
        private string saveOverrideDialogTextLoca = "ui_save_override";
        [SerializeField]
        private string saveSuccessLoca = "ui_save_game_success";
        [SerializeField]
        private string saveFailLoca = "ui_save_game_fail";
        /// <summary>
        /// By default it shares the heading key. The localized text is followed by a timestamp to
        /// form the suggested name.
        /// </summary>
        [SerializeField]
        private string defaultSaveNameLoca = "ui_save_game_heading";

        [SerializeField]
        private UnityEngine.Events.UnityEvent onSaveSuccess;
        [SerializeField]
        private UnityEngine.Events.UnityEvent onSaveFail;

        /// <summary>
        /// Rows from the last listing, destroyed each time the list is rebuilt.
        /// </summary>
        private List<SaveSlot> saveSlots = new List<SaveSlot>();

        public override void Start()
        {
            base.Start();

            // Keeps the save button disabled whenever the name field is empty.
            newSaveNameInput.onValueChanged.AddListener(UpdateSaveButtonState);
        }

        public void Show(bool activate)
        {
            ActivateContent(activate);
        }

        public override void ActivateContent(bool activate = true, System.Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);

            if (activate)
            {
                ListSaves(true);
            }

            // Runs on both activation and deactivation, so keyboard actions follow whether the
            // manager still reports a save or load panel as active.
            Settings.CurrentSettings.keyboardActionsDisabled = SaveLoadManager.Instance.IsSaveOrLoadPanelActive;
        }

        public void ListSaves(bool showNewSaveSlot = true)
        {
            SetDefaultSaveName();

            // The default name is set even while hidden, but the listing coroutine only starts
            // while the panel is active.
            if (isActive)
            {
                StartCoroutine(ListSaveSlots(showNewSaveSlot));
            }
        }

        private void SetDefaultSaveName()
        {
            string defaultBaseName = LocaDB.Get(defaultSaveNameLoca, Settings.CurrentSettings.currentLanguage);

            newSaveNameInput.text = string.Format("{0} {1}", defaultBaseName, new Timestamp().dateTimeString);
        }

        private IEnumerator ListSaveSlots(bool showNewSaveSlot = true)
        {
            foreach (SaveSlot slot in saveSlots)
            {
                Destroy(slot.gameObject);
            }
            saveSlots.Clear();

            // Waits a frame because Unity destroys objects at the end of the frame, so old rows
            // are gone before new ones are built.
            yield return 0;

            List<string> allSaveGames = SaveLoadManager.Instance.GetAllSaveGames(true, false);

            // Example: with a maximum of 10 and 10 existing saves, the new-save slot stays hidden.
            bool canAddNewSaveSlot = allSaveGames.Count < GameSettings.gameSettings.maxSaveSlotCount;

            newSaveSlot.gameObject.SetActive(showNewSaveSlot && canAddNewSaveSlot);

            foreach (var save in allSaveGames)
            {
                string filename = Helper.PathToFilename(save, "");
                // Removes the save file suffix, so only the bare name is displayed.
                filename = filename.Replace(GameData.saveAppendix, "");

                SaveSlot saveSlot = Instantiate(saveSlotPrefab, saveSlotsContainer);
                // Selecting a row goes through the overwrite confirmation in OnSelect; deleting
                // goes through OnDelete.
                saveSlot.Initialize(save, filename, selectButtonLoca, OnSelect, OnDelete);

                saveSlots.Add(saveSlot);
            }

            // One more frame passes before the layout rebuild, so it runs after the new rows were
            // added.
            yield return 0;

            RebuildLayout();
        }

        public void OnSelectSave()
        {
            string saveName = newSaveNameInput.text;

            // An empty name does nothing, which matches the disabled button state.
            if (!string.IsNullOrEmpty(saveName))
            {
                SaveOrPopup(saveName);
            }
        }

        public void OnSelectNew()
        {
            string inputPlaceholder = "PLACEHOLDER";
            DialogPanel.Instance.ShowInputDialog(saveHeadingLoca, newSaveTextLoca, saveNewCancelLoca, saveNewOkLoca, (option, input) =>
            {
                if (option == DialogOption.Positive)
                {
                    SaveOrPopup(input);
                }
            }, true, inputPlaceholder);
        }

        private void OnSelect(string path)
        {
            DialogPanel.Instance.ShowDialog(DialogType.YesNo, saveHeadingLoca, saveOverrideDialogTextLoca, (DialogOption option, string inputValue) =>
            {
                if (option == DialogOption.Positive)
                {
                    // The path comes from an existing row, so it is saved after confirmation
                    // without another existence check.
                    SaveAs(path);
                }
            }, true, "");
        }

        private void OnDelete(string path)
        {
            // The list is rebuilt only once the manager reports the delete finished.
            SaveLoadManager.Instance.Delete(path, () => ListSaves());
        }

        public void SaveOrPopup(string name, System.Action<bool> callback = null)
        {
            // The full path from directory, name and suffix decides whether an overwrite
            // confirmation is needed.
            string filePath = Helper.FilenameToPath(GameData.saveDirectoryPath, name, GameData.saveAppendix);

            if (Helper.FileExists(filePath))
            {
                DialogPanel.Instance.ShowDialog(DialogType.YesNo, saveHeadingLoca, saveOverrideDialogTextLoca, (DialogOption option, string inputValue) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        // When the user declines, the callback is never invoked.
                        SaveAs(filePath, callback);
                    }
                }, true, "");
            }
            else
            {
                SaveAs(filePath, callback);
            }
        }

        private void SaveAs(string path, System.Action<bool> additionalCallback = null)
        {
            SaveLoadManager.Instance.SaveAs(path, (success) =>
            {
                // After a success the list is rebuilt without the new-save slot; after a failure
                // the slot is offered again.
                ListSaves(!success);

                // Only the success dialog gets a handler: pressing OK or Yes hides all save/load
                // content. The failure dialog just closes.
                Action<SelviNia.UI.DialogOption, string> buttonCallback = success ? (option, input) => {
                    if (option == DialogOption.Ok || option == DialogOption.Positive)
                    {
                        SaveLoadManager.Instance.HideAllContent();
                    }
                } : null;

                // Shown before the caller is told, so a dialog the caller shows (with its own
                // answer) replaces this one instead of being replaced by it.
                DialogPanel.Instance.ShowDialog(DialogType.Ok, saveHeadingLoca, success ? saveSuccessLoca : saveFailLoca, buttonCallback, true, "");

                if (success)
                {
                    additionalCallback?.Invoke(true);
                    onSaveSuccess?.Invoke();
                }
                else
                {
                    additionalCallback?.Invoke(false);
                    onSaveFail?.Invoke();
                }
            });
        }

        private void UpdateSaveButtonState(string value)
        {
            newSaveButton.interactable = !string.IsNullOrEmpty(value);
        }
    }
}
