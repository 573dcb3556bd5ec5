/*
 * Keeps a newest-first history of entered command strings, capped at 100, and stores it as JSON
 * under Application.persistentDataPath through Helper. The static loadedCommands instance is the
 * shared copy: Save always writes it, and Load makes its own instance the shared one once a file
 * has been read. Every accepted AddToCommandHistory call saves immediately.
 */
#region

using System;
using System.Collections.Generic;
using SelviNia.Utilities;
using UnityEngine;

#endregion

namespace SelviNia.Gameplay
{
    [Serializable]
        public class PlayerCommandData
        {
            [SerializeField, HideInInspector]
            private List<string> commandHistoy = new List<string>();

            /// <summary>
            /// Cap on stored entries, applied both when adding and when loading.
            /// </summary>
            static int commandCount = 100;

            public static PlayerCommandData loadedCommands =
                new PlayerCommandData();

            /// <summary>
            /// Helper.FilenameToPath combines this with saveAppendix and the persistent data path
            /// to name the save file.
            /// </summary>
            public static string saveName    = "playercommands";
            public static string saveAppendix = ".save";

            public List<string> GetCommandHistory() => commandHistoy;

            public void AddToCommandHistory(string command)
            {
                // Accepts the command unless it equals the newest entry: with ["build", "save"],
                // adding "build" changes nothing, while adding "move" gives ["move", "build",
                // "save"].
                if (commandHistoy.Count > 0 &&
                    !commandHistoy[0].Equals(command) ||
                    commandHistoy.Count == 0)
                {
                    commandHistoy.Insert(0, command);
                    
                    // A 101st entry is cut off by keeping the first 100, which drops the oldest.
                    if (commandHistoy.Count > commandCount)
                    {
                        commandHistoy =
                            commandHistoy.GetRange(0, commandCount);
                    }

                    Save();
                }
            }

            public void Save(Action<bool> callback = null)
            {
                // Serializes the static loadedCommands, whichever instance this is called on.
                Helper.SaveAsJson<PlayerCommandData>(loadedCommands,
                    Helper.FilenameToPath(
                        Application.persistentDataPath, saveName,
                        saveAppendix), false, callback);
            }

            public PlayerCommandData Load(
                Action<PlayerCommandData> callbackSuccess = null,
                Action                    callbackFailure = null)
            {
                Helper.ReadFromJson<PlayerCommandData>(
                    Helper.FilenameToPath(
                        Application.persistentDataPath, saveName,
                        saveAppendix), commandData =>
                    {
                        // Only non-null data replaces this instance's history; either way,
                        // callbackSuccess receives the current loadedCommands.
                        if (commandData != null)
                        {
                            // A longer saved list is cut to its first 100 entries, which are the
                            // newest given the newest-first order.
                            if (commandData.commandHistoy.Count >
                                commandCount)
                            {
                                commandHistoy =
                                    new List<string>(
                                        commandData.commandHistoy
                                            .GetRange(0, commandCount));
                            }
                            else
                            {
                                commandHistoy =
                                    new List<string>(
                                        commandData.commandHistoy);
                            }

                            loadedCommands = this;
                        }

                        callbackSuccess?.Invoke(loadedCommands);
                    }, callbackFailure);

                // The history is filled by the read callback, not by this return.
                return this;
            }

        }
}
