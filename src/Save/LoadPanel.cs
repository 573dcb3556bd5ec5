/*
 * Fills a list with one slot per save file, and turns a click on a slot into an autosave followed
 * by loading that file. Activating the panel rebuilds the list in a coroutine. It destroys the old
 * slots, waits a frame, adds the optional autosave slot and then every regular save, and waits
 * another frame before rebuilding the layout. Selecting and deleting go through SaveLoadManager,
 * whose delete confirmation calls back here to list the saves again.
 */
using System.Collections;
using System.Collections.Generic;
using SelviNia.Gameplay;
using SelviNia.Settings;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Button = UnityEngine.UI.Button;
using Slider = UnityEngine.UI.Slider;

namespace SelviNia.Save
{
    public class LoadPanel : Panel
    {
        [SerializeField] private bool showAutoSave = false;
        [SerializeField] private string loadTextLoca = "ui_load";
        [SerializeField] private string loadDescriptionLoca = "ui_load_game_text";
        [SerializeField] private string selectButtonLoca = "ui_load";
        [SerializeField] private SaveSlot saveSlotPrefab;
        [SerializeField] private RectTransform saveSlotsContainer;
        [SerializeField] private bool showDialogOnLoad = false;
        [SerializeField] private UnityEvent onLoad;

        /// <summary>
        /// Slots created by the last listing; each ListSaves destroys them before filling the list
        /// again.
        /// </summary>
        private List<SaveSlot> saveSlots = new List<SaveSlot>();


        public void Show(bool activate)
        {
            ActivateContent(activate);
        }

        public override void ActivateContent(bool activate = true, System.Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);

            if (activate)
            {
                ListSaves();
            }

            // This runs after the base activation so the flag reflects the panel's new state.
            // Keyboard actions stay off while either the save or the load panel is open.
            CurrentSettings.keyboardActionsDisabled = SaveLoadManager.Instance.IsSaveOrLoadPanelActive;
        }

        public void ListSaves()
        {
            StartCoroutine(ListSaveSlots());
        }

        IEnumerator ListSaveSlots()
        {
            foreach (SaveSlot slot in saveSlots)
            {
                Destroy(slot.gameObject);
            }
            saveSlots.Clear();

            // Destroy takes effect at the end of the frame, so waiting one frame lets the old
            // slots leave the container before new ones are added.
            yield return 0;

            if (showAutoSave)
            {
                string autoSavePath = SaveLoadManager.Instance.GetAutoSaveGame();
                if (!string.IsNullOrEmpty(autoSavePath))
                {
                    // Replace strips the save extension, so the slot shows only the bare file
                    // name.
                    string filename = Helper.PathToFilename(autoSavePath).Replace(GameData.saveAppendix, "");

                    SaveSlot savSlot = Instantiate(saveSlotPrefab, saveSlotsContainer);

                    // The autosave slot gets no delete callback, so it cannot be removed from this
                    // list.
                    savSlot.Initialize(autoSavePath, filename, selectButtonLoca, OnSelect, null, true, true);

                    saveSlots.Add(savSlot);
                }
            }


            // The default arguments sort newest first by write time and leave out the autosave,
            // which is added above only when showAutoSave is set.
            List<string> savePaths = SaveLoadManager.Instance.GetAllSaveGames();
            foreach (string savePath in savePaths)
            {
                string filename = Helper.PathToFilename(savePath).Replace(GameData.saveAppendix, "");

                SaveSlot savSlot = Instantiate(saveSlotPrefab, saveSlotsContainer);

                savSlot.Initialize(savePath, filename, selectButtonLoca, OnSelect, OnDelete, false, true);

                saveSlots.Add(savSlot);
            }

            // wait a frame for saveSlot Awake and OnEnable
            yield return 0;

            RebuildLayout();
        }

        void OnSelect(string path)
        {
            // The confirmation appears only when showDialogOnLoad is set and autosave is off in
            // the settings; answering no leaves the current game untouched.
            if (showDialogOnLoad && !CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean())
            {
                DialogPanel.Instance.ShowDialog(DialogType.YesNo, loadTextLoca, loadDescriptionLoca, (option, input) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        // The current game is offered to the autosave first, and loading starts
                        // only from its callback, whatever the save result.
                        SaveLoadManager.Instance.AutoSaveGame((success) =>
                        {
                            onLoad?.Invoke();
                            CurrentSettings.keyboardActionsDisabled = false;
                            SaveLoadManager.Instance.LoadFromAndStart(path);
                        });
                    }
                });
            }
            else
            {
                SaveLoadManager.Instance.AutoSaveGame((success) =>
                {
                    onLoad?.Invoke();
                    CurrentSettings.keyboardActionsDisabled = false;
                    SaveLoadManager.Instance.LoadFromAndStart(path);
                });
            }
        }

        void OnDelete(string path)
        {
            // Delete asks for confirmation, and the list is rebuilt only after the file was
            // removed.
            SaveLoadManager.Instance.Delete(path, () =>
            {
                ListSaves();
            });
        }
    }
}
