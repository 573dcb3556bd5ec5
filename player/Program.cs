using System;
using System.IO;

namespace Selvinia.Player
{
    /// <summary>
    /// Starts the game and reads typed commands, one a line, from standard input or from the file
    /// given as the first argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            GameStart.Start();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                string output = GameStart.Execute(line);
                // What a command shows is marked, so that it stands apart from the game's log.
                if (!string.IsNullOrEmpty(output)) Console.WriteLine("= " + output);
            }
            GameStart.Quit();
            return 0;
        }
    }
}
