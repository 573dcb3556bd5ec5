/*
 * Asks for a map name and passes it to the onSave callback with a completion callback, asking for
 * confirmation first when a file of that name already exists. Initialize must run before use: it
 * stores the dialog panel and onSave and hooks the input field so the save button is enabled only
 * for a non-empty name. Every save attempt ends in an Ok dialog reporting success or failure, and
 * closing that dialog closes the panel either way.
 */
using System;
using SelviNia.Gameplay;
using SelviNia.UI;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Map.Editor
{
    public class SaveMapPanel : Panel
    {
        [SerializeField] private TMP_InputField nameInput = null;
        [SerializeField] private Button saveButton = null;

        [SerializeField] private string saveDialogHeadingLoca = "ui_save";
        [SerializeField] private string saveSuccessDialogTextLoca = "ui_save_success";
        [SerializeField] private string saveFailDialogTextLoca = "ui_save_fail";
        [SerializeField] private string saveInvalidDialogTextLoca = "ui_save_invalid";
        [SerializeField] private string saveOverrideDialogTextLoca = "ui_save_override";
        private DialogPanel dialogPanel = null;
        public Action<string, Action<bool>> onSave;

        protected string directoryPath = MapData.projectDirectoryPath;
        protected string saveAppendix = MapData.saveAppendix;

        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate);
            // The name is cleared both on opening and on closing; keyboard actions are disabled
            // for as long as the panel is open.
            nameInput.text = "";
            Settings.CurrentSettings.keyboardActionsDisabled = activate;
        }


        public void Initialize(DialogPanel dialogPanel, Action<string, Action<bool>> onSave = null)
        {
            this.onSave = onSave;
            this.dialogPanel = dialogPanel;
            nameInput.onValueChanged.AddListener(CheckInputField);
        }

        private void CheckInputField(string input)
        {
            // Switches the Button component's enabled flag, not its interactable flag.
            saveButton.enabled = !string.IsNullOrEmpty(input);
        }

        public void SelectSave()
        {
            string fileName = nameInput.text;
            // An empty name shows the invalid-name dialog and saves nothing.
            if (!string.IsNullOrEmpty(fileName))
            {
                // Existence is checked for the path built from directoryPath, the name and
                // saveAppendix, while onSave receives only the bare name.
                if (!(directoryPath.FilenameToPath(fileName, saveAppendix)).FileExists())
                {
                    // Save:
                    onSave?.Invoke(fileName, (success) =>
                    {
                        dialogPanel.ShowDialog(DialogType.Ok, saveDialogHeadingLoca,
                            success ? saveSuccessDialogTextLoca : saveFailDialogTextLoca,
                            new Action<DialogOption, string>((option, inputValue) =>
                            {
                                ActivateContent(false);
                            }
                            ), true);
                    });
                }
                else
                {
                    // Override:
                    dialogPanel.ShowDialog(DialogType.YesNo, saveDialogHeadingLoca, saveOverrideDialogTextLoca,
                        new Action<DialogOption, string>((option, inputValue) =>
                        {
                            // Declining the overwrite leaves the panel open with the typed name
                            // kept.
                            if (option == DialogOption.Positive)
                            {
                                onSave?.Invoke(fileName, (success) =>
                                {
                                    dialogPanel.ShowDialog(DialogType.Ok, saveDialogHeadingLoca,
                                        success
                                            ? saveSuccessDialogTextLoca
                                            : saveFailDialogTextLoca, new Action<DialogOption, string>((a, b) =>
                                        {
                                            ActivateContent(false);
                                        }
                                        ), true);
                                });
                            }
                        }), true);
                }
            }
            else
            {
                // Invalid:
                dialogPanel.ShowDialog(DialogType.Ok, saveDialogHeadingLoca, saveInvalidDialogTextLoca, null, true);
            }
        }
    }
}
