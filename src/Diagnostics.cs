/*
 * Keeps an eye on the add-on while it runs. Hook counts the errors the game logs from CysaRa code,
 * Tick says so at most once a minute, and the qolstatus console command prints the version, what
 * could not patch or tick, the memory, and, given setting names, the value each one has in force.
 */
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa
{
    internal static class Diagnostics
    {
        private static int _errors;
        private static int _told;
        private static string _lastError;
        private static float _nextSay;

        internal static void Hook()
        {
            Application.logMessageReceived += Seen;
        }

        private static void Seen(string text, string stack, LogType type)
        {
            if ((type != LogType.Exception && type != LogType.Error) || stack == null
                || stack.IndexOf("CysaRa", StringComparison.Ordinal) < 0) return;
            _errors++;
            _lastError = text;
        }

        internal static void Tick()
        {
            if (_errors == _told || Time.realtimeSinceStartup < _nextSay) return;
            _nextSay = Time.realtimeSinceStartup + 60f;
            Plugin.Log.LogWarning("CysaRa QoL ran into " + (_errors - _told) + " error(s), the last: " + _lastError
                + " Type qolstatus in the console for a report to send with a bug report.");
            _told = _errors;
        }

        internal static void RegisterCommand()
        {
            try { CommandManager.Instance.AddConsoleCommand(new StatusCommand()); }
            catch (Exception e) { Plugin.Log.LogWarning("Could not add the qolstatus console command: " + e.Message); }
        }

        internal static List<string> Report(string[] names)
        {
            var lines = new List<string>();
            lines.Add("CysaRa QoL " + Plugin.VersionForReports + ": " + ConfigSync.Count
                + " server setting(s), " + (ConfigSync.RemoteSession ? "on a remote server" : "not on a remote server") + ".");
            if (Plugin.PatchFailures.Count > 0) lines.Add("Could not patch: " + string.Join(", ", Plugin.PatchFailures.ToArray()) + ".");
            string[] broken = Plugin.BrokenTickNames();
            if (broken.Length > 0) lines.Add("Tripped up on its tick: " + string.Join(", ", broken) + ".");
            if (Plugin.DependencyWarning != null) lines.Add(Plugin.DependencyWarning);
            if (_errors > 0) lines.Add(_errors + " error(s) logged, the last: " + _lastError);
            lines.Add(MemoryReport.Line());
            foreach (string name in names) lines.Add(ConfigSync.Describe(name));
            return lines;
        }

        private sealed class StatusCommand : ConsoleCommand
        {
            public override string Name { get { return "qolstatus"; } }
            public override string Help { get { return "CysaRa QoL's status for a bug report; add setting names, split with commas, to see the value each has in force"; } }
            public override void Run(string[] args)
            {
                // Setting names hold spaces, so the words are joined again and names split at commas.
                var names = new List<string>();
                foreach (string name in string.Join(" ", args ?? new string[0]).Split(','))
                    if (name.Trim().Length > 0) names.Add(name.Trim());
                foreach (string line in Report(names.ToArray()))
                {
                    if (Console.instance != null) Console.instance.Print(line);
                    else Plugin.Log.LogInfo(line);
                }
            }
        }
    }
}
