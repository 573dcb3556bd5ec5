using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine;
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    /// <summary>
    /// In-game command console with input history and a mode that takes the next input as a yes/no
    /// answer.
    /// </summary>
    public class Console : MonoBehaviour
    {
        // Input Fields
        [SerializeField]
        private GameObject inputPanel = null;
        [SerializeField]
        private TMP_InputField input = null;

        // Output Fields
        [SerializeField]
        private GameObject outputPanel = null;
        [SerializeField]
        private TextMeshProUGUI output = null;

        /// <summary>
        /// Limit on output length; older text is cut from the front.
        /// </summary>
        private static int maxConsoleOutputChars = 100000;

        private string currentCommand = "";
        /// <summary>
        /// -1 means the field holds the user's own text and no history entry.
        /// </summary>
        private int currentHistoryIndex = -1;

        private bool processYNInput = false;
        private Action currentCallbackYes = null;
        private Action currentCallbackNo = null;

        CommandInterpreter commandInterpreter;

        // Init
        void Start()
        {
            // Initialize command interpreter
            commandInterpreter = new CommandInterpreter();
        }

        //Console Toggle Methods
        public void ToggleView(ConsoleView view)
        {
            switch (view)
            {
                case ConsoleView.singleLine:
                    inputPanel.SetActive(true);
                    outputPanel.SetActive(false);
                    break;
                case ConsoleView.full:
                    inputPanel.SetActive(true);
                    outputPanel.SetActive(true);
                    break;
                case ConsoleView.inactive:
                    inputPanel.SetActive(false);
                    outputPanel.SetActive(false);
                    // Closing the console drops any pending yes/no question and its callbacks.
                    processYNInput = false;
                    currentCallbackYes = null;
                    currentCallbackNo = null;
                    break;
            }
        }

        //Input functions
        public void setFocus()
        {
            input.ActivateInputField();
            input.Select();
        }
        public void resetText()
        {
            input.text = "";
        }
        public void ProcessInput(bool commandHistoryEnabled)
        {
            string rawInput = input.text; // just to make sure that the input is not changed in the middle of the command execution

            // Only run command if there is valid console input
            if (rawInput != "")
            {
                // If no special console input request is being processed, treat input as command
                if (processYNInput == false)
                {
                    // Add command to history and save
                    if (commandHistoryEnabled)
                        PlayerCommandData.loadedCommands.AddToCommandHistory(rawInput);

                    // Output command to console
                    string output = $"> {rawInput}\n";
                    AppendToConsoleOutput(output);

                    // Process input as a command and get output
                    CommandOutput commandOutput = commandInterpreter.InterpretCommand(rawInput);

                    // Output command output to console
                    if (commandOutput.output != null && commandOutput.output != "")
                    {
                        output = $"{commandOutput.output}\n";
                        AppendToConsoleOutput(output);
                    }

                    // Show console output panel if nessesary
                    if (commandOutput.showOutput)
                        ToggleView(ConsoleView.full);
                }
                // In case console input is requested, process input as answer and try calling callback function
                else
                {
                    // While waiting for an answer, input goes to the yes/no interpreter and is
                    // never added to history.
                    YesNoOutput commandOutput = commandInterpreter.InterpretYeyNoInput(rawInput, currentCallbackYes, currentCallbackNo);

                    // Output command output to console
                    if (commandOutput.output != null && commandOutput.output != "")
                    {
                        string output = $"\n{commandOutput.output}\n";
                        AppendToConsoleOutput(output);
                    }

                    // If input was valid, reset processing state
                    if (commandOutput.input != YesNoInput.invalid)
                    {
                        processYNInput = false;
                        currentCallbackYes = null;
                        currentCallbackNo = null;
                    }
                }

                // Reset input field
                currentHistoryIndex = -1;
                resetText();
                setFocus();
            }
        }

        /// <summary>
        /// Prev walks to higher indices and next to lower ones; leaving index 0 with next brings
        /// back the text typed before browsing.
        /// </summary>
        public void NavigateTroughHistory(ConsoleHistoryNavigation direction)
        {
            // Get command history
            List<string> commandHistory = PlayerCommandData.loadedCommands.GetCommandHistory();

            if (commandHistory.Count > 0)
            {
                string newCommand = input.text;

                if (direction == ConsoleHistoryNavigation.next)
                {
                    if (currentHistoryIndex > -1)
                    {
                        if (currentHistoryIndex == 0)
                        {
                            currentHistoryIndex--;
                            newCommand = currentCommand;
                        }
                        else if (currentHistoryIndex > 0)
                        {
                            currentHistoryIndex--;
                            newCommand = commandHistory[currentHistoryIndex];
                        }
                    }
                }
                else if (direction == ConsoleHistoryNavigation.prev)
                {
                    // The first step back saves the typed text so that it can be restored later.
                    if (currentHistoryIndex == -1)
                    {
                        currentCommand = input.text;
                        currentHistoryIndex = 0;
                        newCommand = commandHistory[currentHistoryIndex];
                    }
                    else if (currentHistoryIndex < commandHistory.Count - 1)
                    {
                        currentHistoryIndex++;
                        newCommand = commandHistory[currentHistoryIndex];
                    }
                }

                input.text = newCommand;
                // Puts the caret at the end so typing continues after the recalled command.
                input.caretPosition = newCommand.Length;
            }
        }

        //Various Output

        /// <summary>
        /// Appends given text to output field
        /// </summary>
        public void AppendToConsoleOutput(string text)
        {
            SetToConsoleOutput(output.text + text);
        }

        /// <summary>
        /// Sets given text as output field
        /// </summary>
        public void SetToConsoleOutput(string text)
        {
            // Ensure the text does not overflow the unity text component
            if (text.Length > maxConsoleOutputChars)
                text = text.Substring(text.Length - maxConsoleOutputChars);

            output.text = text;
        }

        /// <summary>
        /// Tells the console to wait for a Y/N input before processing the next command
        /// </summary>
        public void WaitForYNInput(string text, Action callbackYes = null, Action callbackNo = null)
        {
            AppendToConsoleOutput(text);
            // The next submitted input answers this question instead of running as a command.
            processYNInput = true;
            currentCallbackYes = callbackYes;
            currentCallbackNo = callbackNo;

            ToggleView(ConsoleView.full);
        }

        /// <summary>
        /// Clears the console output.
        /// </summary>
        public void ClearConsole()
        {
            SetToConsoleOutput("");
        }
    }
}
