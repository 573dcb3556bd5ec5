/*
 * Parses a console line by trimming it and splitting it on spaces, then looks the first word up in
 * a case-insensitive table and passes the remaining words to that handler as a string array; the
 * handler's returned text becomes the CommandOutput. Handlers reach the running game through
 * RequireGame, which throws when there is none, and InterpretCommand turns any exception from a
 * handler into a failure message rather than letting it escape. The constructor registers each
 * command together with its help line through Add. Yes/no answers to pending questions are read
 * separately by InterpretYeyNoInput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Map;
using SelviNia.Objectives;

namespace SelviNia.UI
{
    /// <summary>
    /// The reply of a console command and whether the full console view opens for it.
    /// </summary>
    public struct CommandOutput
    {
        public string output;
        /// <summary>
        /// False only for a blank input line here; every handler reply, even an empty one, is
        /// shown.
        /// </summary>
        public bool showOutput;

        public CommandOutput(string output, bool showOutput = true)
        {
            this.output = output;
            this.showOutput = showOutput;
        }
    }

    /// <summary>
    /// The reply to a yes/no answer and how the answer was read (invalid keeps the question open).
    /// </summary>
    public struct YesNoOutput
    {
        public string output;
        public YesNoInput input;

        public YesNoOutput(string output, YesNoInput input)
        {
            this.output = output;
            this.input = input;
        }
    }

    /// <summary>
    /// Runs the debug console's commands: the first word names the command, the rest are its
    /// arguments. Each command is a CommandHandler over a function the game already has.
    /// </summary>
    public class CommandInterpreter
    {
        /// <summary>
        /// Keys ignore case, so "HELP" and "help" find the same handler.
        /// </summary>
        private readonly Dictionary<string, CommandHandler> commands;
        private readonly Dictionary<string, string> descriptions = new Dictionary<string, string>();

        public CommandInterpreter()
        {
            commands = new Dictionary<string, CommandHandler>(StringComparer.OrdinalIgnoreCase);
            Add("help", "help - lists the commands", Help);
            Add("clear", "clear - clears the console", Clear);
            Add("stats", "stats - logs the global stats", Stats);
            Add("buildings", "buildings - lists the buildings built on the map", Buildings);
            Add("extras", "extras - lists the extra cards played on the map", Extras);
            Add("cell", "cell <x> <z> - describes the cell at these coordinates", Cell);
            Add("addbuilding", "addbuilding <BuildingType> [count] - adds building cards", AddBuilding);
            Add("addextra", "addextra <ExtraCardType> [count] - adds extra cards", AddExtra);
            Add("addpoints", "addpoints <points> - adds points", AddPoints);
            Add("recycleall", "recycleall - recycles every card and finishes the game (asks first)", RecycleAll);
        }

        public CommandOutput InterpretCommand(string input)
        {
            // Null counts as empty, and empty entries are dropped, so "cell  3   4" gives exactly
            // three parts.
            string[] parts = (input ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                // A blank line yields empty text and does not open the full console view.
                return new CommandOutput("", false);
            }

            if (!commands.TryGetValue(parts[0], out CommandHandler handler))
            {
                return new CommandOutput($"Unknown command '{parts[0]}'. Type 'help' for the list of commands.");
            }

            try
            {
                // The handler gets only the arguments, without the command word.
                return new CommandOutput(handler(parts.Skip(1).ToArray()));
            }
            catch (Exception e)
            {
                // With no game running, for example, "buildings" yields "Command 'buildings'
                // failed: no game is running".
                return new CommandOutput($"Command '{parts[0]}' failed: {e.Message}");
            }
        }

        /// <summary>
        /// y/yes runs callbackYes, n/no runs callbackNo; anything else asks again.
        /// </summary>
        public YesNoOutput InterpretYeyNoInput(string input, Action callbackYes, Action callbackNo)
        {
            // The answer is trimmed and lowercased, so " YES " counts as yes.
            string answer = (input ?? "").Trim().ToLowerInvariant();
            if (answer == "y" || answer == "yes")
            {
                callbackYes?.Invoke();
                return new YesNoOutput("yes", YesNoInput.yes);
            }
            if (answer == "n" || answer == "no")
            {
                callbackNo?.Invoke();
                return new YesNoOutput("no", YesNoInput.no);
            }
            // An invalid answer runs neither callback.
            return new YesNoOutput("Please answer y or n.", YesNoInput.invalid);
        }

        private void Add(string name, string description, CommandHandler handler)
        {
            // The indexer replaces any handler already registered under the same name.
            commands[name] = handler;
            descriptions[name] = description;
        }

        private string Help(string[] args)
        {
            return string.Join("\n", descriptions.Values);
        }

        private string Clear(string[] args)
        {
            RequireGame().gameMenu.ClearConsole();
            return "";
        }

        /// <summary>
        /// The stats go to the log, which the console shows.
        /// </summary>
        private string Stats(string[] args)
        {
            // Returns empty text because the stats appear through the log.
            GlobalStatsTracker.PrintStatsToConsole();
            return "";
        }

        private string Buildings(string[] args)
        {
            List<BuiltBuilding> builtBuildings = RequireGame().localPlayer.GetBuiltBuildings();
            if (builtBuildings.Count == 0)
                return "No buildings built.";
            return string.Join("\n", builtBuildings.Select(b => b.ToConsoleString()));
        }

        private string Extras(string[] args)
        {
            List<BuiltExtra> builtExtras = RequireGame().localPlayer.GetBuiltExtras();
            if (builtExtras.Count == 0)
                return "No extra cards played.";
            return string.Join("\n", builtExtras.Select(e => e.ToConsoleString()));
        }

        private string Cell(string[] args)
        {
            // Both coordinates must parse as integers, so "cell 3" or "cell a 4" gives the usage
            // text.
            if (args.Length < 2 || !int.TryParse(args[0], out int x) || !int.TryParse(args[1], out int z))
                return "Usage: cell <x> <z>";
            HexCell cell = RequireGame().hexGrid.GetCell(new HexCoordinates(x, z));
            return cell != null ? cell.ToConsoleString() : $"No cell at {x} {z}.";
        }

        private string AddBuilding(string[] args)
        {
            // The type name ignores case; None is refused, and the usage text lists every name of
            // the enum.
            if (args.Length < 1 || !Enum.TryParse(args[0], true, out BuildingType type) || type == BuildingType.None)
                return "Usage: addbuilding <BuildingType> [count]; types: " + string.Join(", ", Enum.GetNames(typeof(BuildingType)));
            int count = ReadCount(args);
            RequireGame().AddBuilding(type, count, true);
            return $"Added {count} x {type}.";
        }

        private string AddExtra(string[] args)
        {
            if (args.Length < 1 || !Enum.TryParse(args[0], true, out ExtraCardType type) || type == ExtraCardType.None)
                return "Usage: addextra <ExtraCardType> [count]; types: " + string.Join(", ", Enum.GetNames(typeof(ExtraCardType)));
            int count = ReadCount(args);
            RequireGame().AddExtra(type, count, true);
            return $"Added {count} x {type}.";
        }

        private string AddPoints(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int points))
                return "Usage: addpoints <points>";
            RequireGame().AddPoints(points);
            return $"Added {points} points.";
        }

        private string RecycleAll(string[] args)
        {
            Game game = RequireGame();
            // The command returns at once; recycling runs only on a yes answer, and a no does
            // nothing because its callback is null.
            game.gameMenu.WaitForYNInput("Recycle all cards and finish the game? (y/n)", () => game.RecycleAll(), null);
            return "";
        }

        private static int ReadCount(string[] args)
        {
            // Arguments "T 5" give 5, while a missing, zero, negative or unreadable second
            // argument gives 1.
            return args.Length > 1 && int.TryParse(args[1], out int count) && count > 0 ? count : 1;
        }

        private static Game RequireGame()
        {
            // The exception is caught by InterpretCommand, which reports its message as the
            // command's failure.
            if (Game.currentGame == null)
                throw new InvalidOperationException("no game is running");
            return Game.currentGame;
        }
    }
}
