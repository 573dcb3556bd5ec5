/*
 * Central save and load controller. It keeps a scene-wide instance, moves older save files into
 * the current folders on startup, and autosaves Free games on a timer and on quit. It routes save,
 * load and delete requests to GameData.loadedData and to the save, load and notice panels. Saving
 * builds a file name from the map or game name and reports back through callbacks, and Free saves
 * also write the highscores. Loading fades the overlay in when one exists, reads the file and then
 * opens the gameplay scene; a failed read brings up a dialog.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Save
{
    public class SaveLoadManager : TabPanel
    {
        /// <summary>
        /// True while either the save or the load panel shows its content; LoadPanel reads it to
        /// switch keyboard actions off.
        /// </summary>
        [SerializeField] public bool IsSaveOrLoadPanelActive => savePanel.isActive || loadPanel.isActive;

        [SerializeField] private SavePanel savePanel;
        [SerializeField] private LoadPanel loadPanel;
        [SerializeField] private AutoSaveInfoPanel autosavePanel;
        /// <summary>
        /// Seconds of play counted since the last timed autosave; set back to zero each time a
        /// timed save fires.
        /// </summary>
        private float autoSaveTimer;

        [Header("Autosave")]
        [SerializeField] public string autosaveNameLoca = "ui_autosave";

        [Header("Sandbox")]
        [SerializeField] public string sanboxPrefixLoca = "ui_creative_mode";

        [Header("Dialog")]
        [SerializeField] private string saveHeadingLoca = "ui_save_game_heading";
        [SerializeField] private string saveSuccessLoca = "ui_save_game_success";
        [SerializeField] private string saveFailLoca = "ui_save_game_fail";
        [SerializeField] private string loadHeadingLoca = "ui_load";
        [SerializeField] private string loadFailLoca = "ui_load_fail";
        [SerializeField] private string deleteDialogHeadingLoca = "ui_delete";
        [SerializeField] private string deleteDialogTextLoca = "ui_delete_question";

        private static SaveLoadManager instance;
        /// <summary>
        /// Returns the instance set in Awake, or searches the scene when none is set yet, for
        /// example when another object asks before this Awake has run. It is still null if the
        /// scene has no such object.
        /// </summary>
        public static SaveLoadManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<SaveLoadManager>();
                }

                return instance;
            }
        }


        public void Awake()
        {
            instance = this;
            // The save folder is created here at startup, before any listing calls
            // Directory.GetFiles on it.
            TryMoveOldSavegames();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the field makes the next Instance call search the scene again instead of
            // returning the destroyed object.
            instance = null;
        }

        private void OnApplicationQuit()
        {
            // Free and sandbox games are saved on quit. The save may be asynchronous, so it could
            // still be running when the application closes.
            AutoSaveGame();
        }

        private void Update()
        {
            AutoSaveTimer();
        }

        /// <summary>
        /// Moves savegames from the previous save directory into the current one.
        /// </summary>
        public void TryMoveOldSavegames()
        {
            string dir = Helper.PathToDirectory(GameData.saveDirectoryPath);
            // Creates the folder that holds the save files if it is missing; a null directory from
            // the path helper skips this step.
            if (dir != null && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            string oldSavePath = Helper.FilenameToPath(GameData.prevSaveDirectoryPath, GameData.prevSaveName, GameData.saveAppendix);
            string newSavePath = Helper.FilenameToPath(GameData.saveDirectoryPath, GameData.prevSaveName, GameData.saveAppendix);
            // A file is moved only if it exists in the old place and the target is free. An
            // existing save is therefore never overwritten, and running this again after the move
            // does nothing.
            if (File.Exists(oldSavePath) && !File.Exists(newSavePath))
            {
                File.Move(oldSavePath, newSavePath);
            }

            string oldAutoSavePath = Helper.FilenameToPath(GameData.prevSaveDirectoryPath, GameData.prevAutosaveName, GameData.saveAppendix);
            // The old autosave goes to the autosave folder under the current autosave name, so it
            // can be renamed as well as moved.
            string newAutoSavePath = Helper.FilenameToPath(GameData.autosaveDirectoryPath, GameData.autosaveName, GameData.saveAppendix);
            if (File.Exists(oldAutoSavePath) && !File.Exists(newAutoSavePath))
            {
                File.Move(oldAutoSavePath, newAutoSavePath);
            }
        }

        public void ShowSaveContent(bool show = true)
        {
            savePanel.ActivateContent(show);
        }

        public void ShowLoadContent(bool show = true)
        {
            loadPanel.ActivateContent(show);
        }

        public void HideAllContent()
        {
            ShowSaveContent(false);
            ShowLoadContent(false);
        }

        public void SaveCurrentGameWithDialog(System.Action<bool> callback = null)
        {
            // Any game mode other than Free or Sandbox returns without invoking the callback.
            string prefill = "";
            // In Free mode the localized map name is suggested as the save name.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                prefill = LocaDB.Get(Game.currentGame.currentMapInfo.Loca, CurrentSettings.currentLanguage);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                // In Sandbox mode the loaded game's name is reused, or "sandbox prefix - map name"
                // is built when that name is empty.
                string defaultSaveName = string.Format("{0} - {1}", LocaDB.Get(sanboxPrefixLoca, CurrentSettings.currentLanguage), LocaDB.Get(Game.currentGame.currentMapInfo.Loca, CurrentSettings.currentLanguage));
                prefill = !string.IsNullOrEmpty(GameData.loadedData.name) ? GameData.loadedData.name : defaultSaveName;
            }
            else
            {
                return;
            }

            // The caller's callback fires only after the player dismisses the result dialog, and
            // it passes the success value from the save.
            savePanel.SaveOrPopup(prefill, (success) =>
            {
                if (success)
                {
                    DialogPanel.Instance.ShowDialog(DialogType.Ok, saveHeadingLoca, saveSuccessLoca, (option, inputValue) =>
                    {
                        callback?.Invoke(success);
                    });
                }
                else
                {
                    DialogPanel.Instance.ShowDialog(DialogType.Ok, saveHeadingLoca, saveFailLoca, (option, inputValue) =>
                    {
                        callback?.Invoke(success);
                    });
                }
            });
        }

        public void SaveCurrentGame(System.Action<bool> callback = null)
        {
            string prefill = "";
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                prefill = LocaDB.Get(Game.currentGame.currentMapInfo.Loca, CurrentSettings.currentLanguage);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                string defaultSaveName = string.Format("{0} - {1}", LocaDB.Get(sanboxPrefixLoca, CurrentSettings.currentLanguage), LocaDB.Get(Game.currentGame.currentMapInfo.Loca, CurrentSettings.currentLanguage));
                prefill = !string.IsNullOrEmpty(GameData.loadedData.name) ? GameData.loadedData.name : defaultSaveName;
            }
            else
            {
                return;
            }
            // Unlike the dialog variant, the suggested name is used directly as the file name in
            // the save folder, so the same map or sandbox name always yields the same path.
            string path = Helper.FilenameToPath(GameData.saveDirectoryPath, prefill, GameData.saveAppendix);
            SaveAs(path, (success) =>
            {
                // The success branch also needs autosavePanel; when it is unassigned the callback
                // receives false even after a successful write.
                if (success && autosavePanel != null)
                {
                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                    {
                        // Free games also write the highscores, and the caller hears back only
                        // once that finishes.
                        GameManager.highscores.Save((highscroresSuccess) =>
                        {
                            callback?.Invoke(success);
                        });
                    }
                    else
                    {
                        callback?.Invoke(success);
                    }
                    // The notice is shown right after the callback work starts and does not wait
                    // for the highscore save.
                    autosavePanel.ActivateContent(true);
                }
                else
                {
                    callback?.Invoke(false);
                }
            });
        }

        public void AutoSaveCurrentGame(System.Action<bool> onSaved = null)
        {
            // Only a running Free game is autosaved here; every other case reports false at once.
            if (Game.currentGame != null
                    && GameData.loadedData != null
                    && GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean()
                    || (GameSettings.gameSettings != null && GameSettings.gameSettings.alwaysAutoSave))
                {
                    // The autosave goes to the named save file built by SaveCurrentGame, not to
                    // the separate autosave file.
                    SaveCurrentGame(onSaved);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    // With autosave off the highscores are still saved, and the caller is told
                    // that nothing was saved.
                    GameManager.highscores.Save((highscroresSuccess) =>
                    {
                        onSaved?.Invoke(false);
                    });
                }
            }
            else
            {
                onSaved?.Invoke(false);
            }
        }

        private void AutoSaveTimer()
        {
            if (Game.currentGame != null
                    && GameData.loadedData != null
                    && GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean()
                    || (GameSettings.gameSettings != null && GameSettings.gameSettings.alwaysAutoSave))
                {
                    // Time accumulates only while a Free game runs with autosave on. Leaving that
                    // state pauses the count without resetting it.
                    autoSaveTimer += Time.deltaTime;
                    // Example: with autoSaveTime 300, the save fires on the first frame where the
                    // sum reaches 300 seconds, and the reset to zero drops any overshoot. Without
                    // game settings the count keeps growing but never fires.
                    if (GameSettings.gameSettings != null && autoSaveTimer >= GameSettings.gameSettings.autoSaveTime)
                    {
                        autoSaveTimer = 0;
                        AutoSaveGame();
                    }
                }
            }
        }

        /// <summary>
        /// Shared entry for the timer and the quit path; it forwards to the Free-only variant.
        /// </summary>
        public void AutoSaveGame(System.Action<bool> onSaved = null)
        {
            AutoSaveCurrentGame(onSaved);
        }

        public void AutoSave(System.Action<bool> onSaved = null)
        {
            // Unlike AutoSaveCurrentGame, this also allows Sandbox.
            if ((Game.currentGame != null
                && GameData.loadedData != null
                && GameData.loadedData.GetCurrentGameMode() == GameMode.Free) || GameData.loadedData?.GetCurrentGameMode() == GameMode.Sandbox)
            {
                if (CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean()
                        || (GameSettings.gameSettings != null && GameSettings.gameSettings.alwaysAutoSave))
                {
                    // The second argument passed to Save is true only when the game settings ask
                    // for a separate autosave.
                    Instance.Save((success) =>
                    {
                        if (success)
                        {
                            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                            {
                                GameManager.highscores.Save((highscroresSuccess) =>
                                {
                                    onSaved?.Invoke(success);
                                });
                            }
                            else
                            {
                                onSaved?.Invoke(success);
                            }

                            // The notice panel appears only after a successful save.
                            autosavePanel.ActivateContent(true);
                        }
                        else
                        {
                            onSaved?.Invoke(success);
                        }
                    }, GameSettings.gameSettings != null && GameSettings.gameSettings.createSeparateAutosave);
                }
                else
                {
                    // With autosave off the highscores are still saved, in either allowed mode,
                    // and the caller receives false.
                    GameManager.highscores.Save((highscroresSuccess) =>
                    {
                        onSaved?.Invoke(false);
                    });
                }
            }
            else
            {
                onSaved?.Invoke(false);
            }
        }


        public List<string> GetAllSaveGames(bool orderedByDate = true, bool withAutosave = false)
        {
            // When requested, the autosave path comes first, ahead of the regular saves.
            List<string> paths = new List<string>();

            if (withAutosave)
            {
                string autosavePath = GetAutoSaveGame();

                if (!string.IsNullOrEmpty(autosavePath))
                {
                    paths.Add(autosavePath);
                }
            }

            // Throws if the save directory does not exist; TryMoveOldSavegames (run in Awake) creates it.
            string[] savegames = Directory.GetFiles(GameData.saveDirectoryPath);
            if (orderedByDate)
            {
                // Newest first by last write time; the filter below keeps this order.
                savegames = savegames.OrderByDescending(f => new System.IO.FileInfo(f).LastWriteTime).ToArray();
            }
            foreach (string sg in savegames)
            {
                // Only files with the save extension count; any other file in the folder is
                // skipped.
                if (sg.EndsWith(GameData.saveAppendix))
                {
                    paths.Add(sg);
                }
            }

            return paths;
        }

        public string GetAutoSaveGame()
        {
            // single autosave file
            string autosavePath = Helper.FilenameToPath(GameData.autosaveDirectoryPath, GameData.autosaveName, GameData.saveAppendix);

            // Returns the path of the single autosave file only when it exists on disk, otherwise
            // null.
            if (File.Exists(autosavePath))
                return autosavePath;

            // no autosave
            return null;
        }


        public void GetBasicInfosFrom(string savePath, System.Action<BasicGameDataInfos?> callback)
        {
            GameData.loadedData.GetBasicInfosFrom(savePath, callback);
        }


        public void Save(System.Action<bool> callback = null, bool autosave = false)
        {
            if (GameData.loadedData != null)
            {
                // With no loaded game data nothing is written and the callback reports false.
                GameData.loadedData.Save(callback, autosave);
            }
            else
            {
                callback?.Invoke(false);
            }

            // Runs right after the save request, whether or not game data was present, and does
            // not wait for the save callback.
            GameManager.AddCurrentHighscoreAndSave();
        }

        public void SaveAs(string path, System.Action<bool> callback = null)
        {
            if (GameData.loadedData != null)
            {
                GameData.loadedData.SaveAs(path, callback);
            }
            else
            {
                callback?.Invoke(false);
            }

            // As in Save, this runs right after the request and does not wait for the write to
            // finish.
            GameManager.AddCurrentHighscoreAndSave();
        }

        public void Load(System.Action<GameData> callbackSuccess = null, System.Action callbackFailure = null, bool autosave = false)
        {
            GameData.loadedData.Load(callbackSuccess, callbackFailure, autosave);
        }

        public void LoadFrom(string savePath, System.Action<GameData> callbackSuccess = null, System.Action callbackFailure = null)
        {
            GameData.loadedData.LoadFrom(savePath, callbackSuccess, callbackFailure);
        }

        public void LoadFromAndStart(string savePath)
        {
            // Wrapped in an action so it can run either after the overlay fade-in or at once.
            System.Action ExecuteLoad = () =>
            {
                GameManager.TryShowLoadingScreen();
                SaveLoadManager.Instance.LoadFrom(savePath, gameData =>
                {
                    // On a successful read the gameplay scene is opened.
                    SceneLoader.LoadAddressableSceneStatic(SceneLoader.Scene.GameplayScene);
                }, () =>
                {
                    // The save could not be read: the loading screen and the overlay are hidden
                    // again and the player is told.
                    LoadingScreen.DestroyScreen();
                    if (OverlayPanel.Instance != null)
                        OverlayPanel.Instance.Show(false);
                    DialogPanel.Instance.ShowDialog(DialogType.Ok, loadHeadingLoca, loadFailLoca);
                });
            };

            if (OverlayPanel.Instance != null)
            {
                // The fade-in finishes before the file is read, so the screen is already covered
                // when loading starts.
                OverlayPanel.Instance.StartFadeIn(ExecuteLoad);
            }
            else
            {
                ExecuteLoad();
            }
        }

        public void Delete(string path, System.Action callback = null)
        {
            DialogPanel.Instance.ShowDialog(DialogType.YesNo, deleteDialogHeadingLoca, deleteDialogTextLoca, (dialogOption, inputValue) =>
            {
                // The file is deleted only on a positive answer, and the callback runs only then;
                // declining leaves both untouched.
                if (dialogOption == DialogOption.Positive)
                {
                    File.Delete(path);
                    callback?.Invoke();
                }
            });
        }
    }
}
