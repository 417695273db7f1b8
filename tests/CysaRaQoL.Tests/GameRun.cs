using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CysaRa.Tests
{
    /// Starts the game program (stubs/Valheim/Program) with the plug-in in its BepInEx/plugins folder,
    /// in a fresh copy of its folder, types the given lines into its console and waits for it to quit.
    public sealed class GameRun
    {
        public string Root;
        public string Output = "";
        public int ExitCode;

        public string ConfigPath => Path.Combine(Root, "BepInEx", "config", "cysara.qol.cfg");

        static string GameFolder()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "Valheim", "Program", "bin", "Debug");
        }

        /// A fresh game folder. cfg, when given, is written as the plug-in's settings file first.
        public static GameRun Prepare(string cfg = null)
        {
            var run = new GameRun { Root = Path.Combine(Path.GetTempPath(), "cysara-run-" + Guid.NewGuid().ToString("N")) };
            string from = GameFolder();
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string rel = file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar);
                // No settings, worlds, characters or check results of an earlier run.
                if (rel.StartsWith("BepInEx" + Path.DirectorySeparatorChar + "config") || rel.StartsWith("worlds") || rel.StartsWith("characters")
                    || rel.StartsWith(Path.Combine("BepInEx", "pilot", "results"))) continue;
                string to = Path.Combine(run.Root, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            if (cfg != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(run.ConfigPath));
                File.WriteAllText(run.ConfigPath, cfg);
            }
            return run;
        }

        /// Runs the game with these console lines; "quit" is added at the end.
        public GameRun Play(params string[] lines)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "valheim.exe") + "\"")
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                var err = process.StandardError.ReadToEndAsync();
                var all = process.StandardOutput.ReadToEndAsync();
                foreach (string line in lines.Concat(new[] { "quit" }))
                    process.StandardInput.WriteLine(line);
                process.StandardInput.Close();
                if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException("the game did not quit:\n" + all.Result); }
                Output = all.Result + err.Result;
                ExitCode = process.ExitCode;
            }
            return this;
        }

        /// Starts a fresh game with the given console lines and settings file.
        public static GameRun Start(string cfg, params string[] lines) => Prepare(cfg).Play(lines);

        public string Cfg => File.Exists(ConfigPath) ? File.ReadAllText(ConfigPath) : "";
    }
}
