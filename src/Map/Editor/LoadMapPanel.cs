/*
 * Lists the saved map files of the project directory as slots and lets the user load or delete
 * one. Initialize stores the dialog panel and two callbacks: onOpen runs each time the panel
 * opens, right after the list is rebuilt, and onLoad receives the chosen file's full path and a
 * completion callback. A successful load closes the panel; a failed one shows an Ok dialog.
 * Keyboard actions stay disabled while the panel is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelviNia.Gameplay;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Map.Editor
{
    public class LoadMapPanel : Panel
    {
        [SerializeField] private string deleteDialogHeadingLoca = "ui_delete";
        [SerializeField] private string deleteDialogTextLoca = "ui_delete_question";
        [SerializeField] private string loadDialogHeadingLoca = "ui_load";
        [SerializeField] private string loadFailDialogTextLoca = "ui_load_fail";
        [SerializeField] private SaveSlot saveSlotPrefab = null;
        [SerializeField] private RectTransform saveSlotContent = null;
        private List<SaveSlot> saveSlots = new List<SaveSlot>();
        private DialogPanel dialogPanel = null;
        private Action onOpen;
        public Action<string, Action<bool>> onLoad;

        protected string directoryPath = MapData.projectDirectoryPath;
        protected string saveAppendix = MapData.saveAppendix;

        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate);

            if (activate)
            {
                // The slot list is rebuilt from disk on every open, so files added or removed
                // meanwhile are reflected.
                ListSaves();
                onOpen?.Invoke();
            }

            Settings.CurrentSettings.keyboardActionsDisabled = activate;
        }

        public void Initialize(DialogPanel dialogPanel, Action<string, Action<bool>> selectLoad = null,
            Action onOpen = null)
        {
            this.onLoad = selectLoad;
            this.onOpen = onOpen;
            this.dialogPanel = dialogPanel;
        }

        private void ListSaves()
        {
            // Old slots are destroyed first so repeated opens don't duplicate entries.
            foreach (SaveSlot saveSlot in saveSlots)
            {
                Destroy(saveSlot.gameObject);
            }

            saveSlots.Clear();

            foreach (string file in Directory.GetFiles(directoryPath))
            {
                // Only files ending in saveAppendix count as saves; for display, Replace removes
                // every occurrence of the appendix and one leading slash or backslash is dropped.
                if (file.EndsWith(saveAppendix))
                {
                    string path = file.PathToFilename("").Replace(saveAppendix, "");
                    if (path.StartsWith("/") || path.StartsWith("\\"))
                    {
                        path = path.Substring(1);
                    }

                    SaveSlot saveSlot = Instantiate(saveSlotPrefab, saveSlotContent);
                    // The slot gets the full file path for loading and deleting, and the trimmed
                    // name for display.
                    saveSlot.Initialize(file, path, Load, Delete, true);
                    saveSlots.Add(saveSlot);
                }
            }

            RebuildLayoutAtEndOfFrame();
        }

        private void Load(string path)
        {
            // Without an onLoad callback a click does nothing.
            onLoad?.Invoke(path, (success) =>
            {
                if (success)
                {
                    ActivateContent(false);
                }
                else
                {
                    dialogPanel.ShowDialog(DialogType.Ok, loadDialogHeadingLoca, loadFailDialogTextLoca,
                        null, true);
                }
            });
        }

        private void Delete(string path)
        {
            dialogPanel.ShowDialog(DialogType.YesNo, deleteDialogHeadingLoca, deleteDialogTextLoca,
                new Action<DialogOption, string>((dialogOption, inputValue) =>
                {
                    // The file is deleted and the list refreshed only on a positive answer.
                    if (dialogOption == DialogOption.Positive)
                    {
                        File.Delete(path);
                        ListSaves();
                    }
                }), true);
        }
    }
}
