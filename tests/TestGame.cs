using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selvinia.Tests
{
    /// <summary>
    /// Starts the game the way a player does: the start program (player/) in its own process, with
    /// typed commands and its own data folder, and returns everything it printed.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "selvinia-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>Further settings for the started process (e.g. SELVINIA_TIME_HOST, SELVINIA_USER).</summary>
        public System.Collections.Generic.Dictionary<string, string> Environment { get; } = new System.Collections.Generic.Dictionary<string, string>();

        public TestGame()
        {
            Directory.CreateDirectory(DataFolder);
        }

        /// <summary>
        /// Runs one start of the game with these commands and returns its output.
        /// </summary>
        public string Run(params string[] commands)
        {
            string script = Path.Combine(DataFolder, "commands-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(script, commands);
            string player = Path.Combine(AppContext.BaseDirectory, "Selvinia.Player.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            start.ArgumentList.Add(player);
            start.ArgumentList.Add(script);
            start.Environment["SELVINIA_DATA"] = DataFolder;
            foreach (var setting in Environment) start.Environment[setting.Key] = setting.Value;
            using Process process = Process.Start(start);
            System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + error.Result;
        }

        /// <summary>
        /// What the commands of a run showed (print, call results and errors), in order.
        /// </summary>
        public static System.Collections.Generic.List<string> Shown(string output)
        {
            System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
            foreach (string line in output.Split('\n'))
            {
                if (line.StartsWith("= ")) shown.Add(line.Substring(2).TrimEnd('\r'));
            }
            return shown;
        }

        public void Dispose()
        {
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
