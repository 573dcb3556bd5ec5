/*
 * Connects an in-game Console to the game. It switches the console between its views, blocks
 * keyboard actions while the console is open, passes input, history navigation and yes/no prompts
 * on to the console, and echoes Unity log messages into its output. The consoleLogType setting
 * picks which log messages are echoed and whether stack traces are included.
 */
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    public class ConsolePanel : Panel
    {
        /// <summary>
        /// Filters for echoing Unity log messages; see AppendLogToConsoleOutput.
        /// </summary>
        public enum ConsoleLogType
        {
            none,
            errors,
            errorsWithStack,
            warnings,
            logsAndErrorsWithStack,
            logs,
            logsWithStack

        }



        [SerializeField] private bool commandHistoryEnabled = true;
        [SerializeField] private Console console;
        [SerializeField] private bool closeOnReturn;
        [SerializeField] private bool resetTextOnClose = true;
        [Tooltip("This setting is used to print console logs/warnings/errors/ to this console"), SerializeField] private ConsoleLogType consoleLogType;

        private ConsoleView currentConsoleView;
        /// <summary>
        /// The panel counts as active in any view except inactive.
        /// </summary>
        public override bool isActive => currentConsoleView != ConsoleView.inactive;

        public override void Start()
        {
            base.Start();
            // Player commands are loaded before Application.logMessageReceived is hooked, so log
            // echoing starts once Start has run.
            PlayerCommandData.loadedCommands.Load();
            Application.logMessageReceived += AppendLogToConsoleOutput;
        }

        public void ToggleNextView()
        {

            // The next view is the current value plus one, modulo the number of ConsoleView
            // members, so the last view wraps back to value 0.
            int length = System.Enum.GetValues(typeof(ConsoleView)).Length;
            ConsoleView view = (ConsoleView)(((int)currentConsoleView + 1) % length);
            ToggleView(view);
        }

        public void ToggleView(ConsoleView view)
        {
            // The console gets the view first, then the stored view and activation follow.
            console.ToggleView(view);
            currentConsoleView = view;
            switch (view)
            {
                case ConsoleView.inactive:
                    console.gameObject.SetActive(false);
                    // Closing the console gives keyboard actions back to the game. Both open views
                    // disable them so typed keys do not also trigger game actions.
                    CurrentSettings.keyboardActionsDisabled = false;
                    if (resetTextOnClose)
                    {
                        console.resetText();
                    }
                    break;
                case ConsoleView.singleLine:
                    console.gameObject.SetActive(true);
                    console.setFocus();
                    CurrentSettings.keyboardActionsDisabled = true;
                    break;
                case ConsoleView.full:
                    console.gameObject.SetActive(true);
                    console.setFocus();
                    CurrentSettings.keyboardActionsDisabled = true;
                    break;
                default:
                    break;
            }
        }

        public void ProcessConsoleInput()
        {
            console.ProcessInput(commandHistoryEnabled);
            if (closeOnReturn)
            {
                // Closing goes through the game menu rather than ToggleView directly.
                Game.currentGame.gameMenu.ToggleConsoleView(ConsoleView.inactive);
            }
        }

        public void AppendToConsoleOutput(string text)
        {
            console.AppendToConsoleOutput(text);
        }

        /// <summary>
        /// Handler for Unity log messages. The filter decides the text, and nothing is appended
        /// when it leaves the text empty. With errors or errorsWithStack only errors and exceptions
        /// pass. With warnings, warnings pass too. With logsAndErrorsWithStack everything passes,
        /// with stack traces only on errors and exceptions. With logs and logsWithStack everything
        /// passes, with stack traces added by the second.
        /// </summary>
        public void AppendLogToConsoleOutput(string logString, string stackTrace, LogType type)
        {
            string output = "";
            switch (consoleLogType)
            {
                case ConsoleLogType.none:
                    break;
                case ConsoleLogType.errors:
                case ConsoleLogType.errorsWithStack:
                    if (type == LogType.Error || type == LogType.Exception)
                    {
                        output = logString;
                        if (consoleLogType == ConsoleLogType.errorsWithStack)
                        {
                            output += "\n" + stackTrace;
                        }
                    }
                    break;
                case ConsoleLogType.warnings:
                    switch (type)
                    {
                        case LogType.Error:
                        case LogType.Exception:
                        case LogType.Warning:
                            output = logString;
                            break;
                        default:
                            break;
                    }
                    break;
                case ConsoleLogType.logsAndErrorsWithStack:
                    if (type == LogType.Error || type == LogType.Exception)
                    {
                        output = logString;
                        if (consoleLogType == ConsoleLogType.logsAndErrorsWithStack)
                        {
                            output += "\n" + stackTrace;
                        }
                    }
                    else
                    {
                        output = logString;
                    }
                    break;
                case ConsoleLogType.logs:
                    output = logString;
                    break;
                case ConsoleLogType.logsWithStack:
                    output = logString + "\n" + stackTrace;
                    break;
            }
            if (!string.IsNullOrEmpty(output))
            {
                // Long messages are cut to bound the console text. For example, a 6000 character
                // message is cut to its first 4000, while one of 4500 is kept whole.
                if (output.Length > 5000)
                {
                    output = output.Substring(0, 4000);
                }

                // The "## " prefix sets echoed log lines apart from command output.
                console.AppendToConsoleOutput("## " + output + "\n");
            }
        }

        public void WaitForYNInput(string text, System.Action callbackYes = null, System.Action callbackNo = null)
        {
            console.WaitForYNInput(text, callbackYes, callbackNo);
        }
        public void ClearConsole()
        {
            console.ClearConsole();
        }

        public void NavigateTroughHistory(ConsoleHistoryNavigation direction)
        {
            console.NavigateTroughHistory(direction);
        }
    }

}
