/*
 * Parts of the full mod that the add-on does not run. The settings binders of Plugin store
 * their settings here, the tick table in Plugin.SettingTables names their ticks, and the
 * plug-in's start calls their start-up steps. The add-on's lists name none of them, so their settings are bound detached
 * from the add-on's settings file and their ticks never run; each holds only the members the add-on
 * names, and does nothing.
 */
using BepInEx.Configuration;

namespace CysaRa.Patches
{
    internal static class NetworkPacing
    {
        internal static ConfigEntry<int> QueueKilobytes, UpdateRatePercent;
    }

    internal static class PlayerCap
    {
        internal static ConfigEntry<int> MostPlayers;
    }

    internal static class AreaRepairPatches
    {
        internal static Synced<bool> RepairJoined;
    }

    // Start-up steps of the full mod's world, station, durability and vitals patches.
    internal static class WorldPatches
    {
        internal static void Init() { }
    }

    internal static class StationPatches
    {
        internal static void Init() { }
    }

    internal static class DurabilityPatches
    {
        /// <summary>
        /// The durability rate the world itself gives, before the full mod scales
        /// Game.m_durabilityRate; the game's own 1 while nothing has scaled it.
        /// </summary>
        internal static float WorldRate = 1f;

        internal static void Init() { }
    }

    internal static class VitalsPatches
    {
        internal static void Init() { }
    }
}
