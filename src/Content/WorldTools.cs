/*
 * The part of the world tools the add-on holds: the three settings the binder assigns, Backup,
 * the point every backup goes through, and Run, the words of a world command, which back up first
 * unless they hold nobackup. The saving and the stamped copy are done by QolAdminBackup's prefix
 * on Backup. While World tools is on, a postfix on the last step of the game's world save calls
 * Backup as well, so every save leaves a stamped copy.
 */
using System;
using HarmonyLib;

namespace CysaRa.Content
{
    [HarmonyPatch]
    internal static class WorldTools
    {
        internal static Synced<bool> Enabled;
        internal static Synced<bool> Watch;
        internal static Synced<int> Limit;

        /// <summary>
        /// Up while the save hook runs Backup, so a save made inside it does not come back into
        /// the hook.
        /// </summary>
        private static bool _busy;

        /// <summary>
        /// The backup right before a change. Its hooks save the world and copy it; this answers
        /// with the line shown to the admin.
        /// </summary>
        internal static string Backup()
        {
            if (ZNet.instance == null || ZNet.World == null || !ZNet.instance.IsServer()) return Loc.T("world_backup_none");
            return Loc.T("world_backup_done", ZNet.World.m_worldName);
        }

        /// <summary>
        /// The words after the world command. Only admins with World tools on get through; the
        /// backup comes first unless the words hold nobackup. The world-changing verbs themselves
        /// belong to the full mod.
        /// </summary>
        internal static string Run(string[] words)
        {
            if (!QolAdmin.IsAdmin()) return Loc.T("qoladmin_admin_only");
            if (!QolAdmin.On(Enabled)) return Loc.T("qoladmin_off", "World tools");
            if (words != null && Array.IndexOf(words, "nobackup") >= 0) return "";
            return Backup();
        }

        // Every world save goes through Backup while World tools is on. The meta file is the last
        // thing a save writes, and the save is still running then, so Backup copies it without
        // saving again.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(World), "SaveWorldMetaData")]
        private static void AfterSave()
        {
            if (_busy || !QolAdmin.On(Enabled)) return;
            _busy = true;
            try { Backup(); }
            finally { _busy = false; }
        }
    }
}
