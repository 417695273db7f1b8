/*
 * Parts of the full mod that the add-on does not run. The settings binders of Plugin store
 * their settings here, the tick table in Plugin.SettingTables names their ticks, and the
 * plug-in's start calls their start-up steps. The add-on's lists name none of them, so their settings are bound detached
 * from the add-on's settings file and their ticks never run; each holds only the members the add-on
 * names, and does nothing.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace CysaRa
{
    // Settings of the full mod's features.
    internal static class ItemTuning
    {
        /// <summary>
        /// Both are strings held as Synced settings. As static reference fields they stay null
        /// until the settings binder assigns them, so reading .Value before binding would throw.
        /// </summary>
        internal static Synced<string> StackByKind, WeightByKind;
    }

    internal static class RecipeTuning
    {
        /// <summary>
        /// The only member here is this one string setting; like every field in this file it is
        /// null until bound.
        /// </summary>
        internal static Synced<string> RecipeChanges;
    }

    internal static class HallBoard
    {
        /// <summary>
        /// A single Synced&lt;bool&gt; switch, left null until the binder sets it.
        /// </summary>
        internal static Synced<bool> Allowed;
    }

    internal static class Bryti
    {
        internal static Synced<bool> Allowed;
        /// <summary>
        /// The wage is an integer setting kept beside the switch; each of the two fields is bound
        /// on its own.
        /// </summary>
        internal static Synced<int> Wage;
    }

    internal static class BuildGuard
    {
        internal static Synced<string> Pieces;
        /// <summary>
        /// Five separate Synced&lt;bool&gt; fields share one declaration. Each gets its own binding
        /// and none depends on another.
        /// </summary>
        internal static Synced<bool> BoatsUnhurt, BoatsWaterproof, CartsUnhurt, CartsWaterproof, FiresOnWood;
    }

    internal static class MaterialSupport
    {
        /// <summary>
        /// Both are held as strings, not numbers, so any parsing of their text is left to whoever
        /// reads them.
        /// </summary>
        internal static Synced<string> Strength, Reach;
    }

    internal static class HearthFloor
    {
        internal static Synced<bool> Enabled;
    }

    internal static class RuneArms
    {
        internal static Synced<bool> Water, Cannon, Buildings;
        /// <summary>
        /// The two shortcuts are plain BepInEx ConfigEntry values, not wrapped in Synced like the
        /// three switches above them.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> SprayKey, ShootKey;
    }

    internal static class RuneDevices
    {
        internal static Synced<bool> Enabled;
        /// <summary>
        /// Three float settings sit beside the switch. The class only holds them and sets no range
        /// or default for them.
        /// </summary>
        internal static Synced<float> LeapHeight, RocketStrength, TopSpeed;
        /// <summary>
        /// Two keyboard shortcuts, held as ConfigEntry like the other key settings in this file.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> LeapKey, BurstKey;
    }

    internal static class DeviceBattery
    {
        internal static Synced<bool> Enabled;
    }

    internal static class RuneLights
    {
        internal static Synced<bool> Enabled;
    }

    internal static class RuneStakes
    {
        internal static Synced<bool> Enabled;
    }

    internal static class RuneFan
    {
        internal static Synced<bool> Enabled;
        internal static ConfigEntry<KeyboardShortcut> Key;
    }

    internal static class RuneGust
    {
        internal static Synced<bool> Enabled;
    }

    internal static class Contraptions
    {
        internal static Synced<bool> Enabled;
    }

    internal static class RuneMove
    {
        internal static Synced<bool> Enabled;
    }

    internal static class RuneFeel
    {
        /// <summary>
        /// Two independent switches, each bound on its own.
        /// </summary>
        internal static Synced<bool> Lively, Parts;
    }

    internal static class RuneRest
    {
        internal static Synced<bool> Heads;
    }

    internal static class WildDragonRide
    {
        /// <summary>
        /// Two separate switches; nothing in this class links NoQueen to Enabled.
        /// </summary>
        internal static Synced<bool> Enabled, NoQueen;
    }

    internal static class DragonRaise
    {
        internal static Synced<bool> Enabled;
        /// <summary>
        /// Speed is a float setting; nothing here limits its range.
        /// </summary>
        internal static Synced<float> Speed;
    }

    internal static class DragonMight
    {
        internal static Synced<bool> Enabled;
    }

    internal static class DragonBreath
    {
        internal static Synced<bool> Enabled;
    }

    internal static class WhelpsAway
    {
        internal static Synced<bool> Enabled;
    }

    internal static class DragonIncubator
    {
        internal static Synced<bool> Enabled;
    }

    internal static class CampTents
    {
        internal static Synced<bool> Enabled;
    }

    internal static class DragonNest
    {
        internal static Synced<bool> Enabled;
    }

    internal static class CraftStations
    {
        /// <summary>
        /// One Synced&lt;bool&gt; for each of the two stations, bound separately.
        /// </summary>
        internal static Synced<bool> ChartEnabled, BenchEnabled;
    }

    internal static class RuneAir
    {
        internal static Synced<bool> LiftEnabled, BombEnabled;
        /// <summary>
        /// LiftKey is the only shortcut here; BombEnabled has no key of its own.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> LiftKey;
    }

    internal static class Ultrahand
    {
        internal static Synced<bool> Enabled;
        /// <summary>
        /// Weight and Stamina are floats; this class holds them but reads neither.
        /// </summary>
        internal static Synced<float> Weight, Stamina;
        /// <summary>
        /// Seven shortcut entries in one declaration; each is a separate ConfigEntry and null until
        /// bound.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> TurnLeftKey, TurnRightKey, SnapKey, FreeKey, RecallKey, AscendKey, FuseKey;
    }

    internal static class HomeStack
    {
        /// <summary>
        /// A PlayerOption rather than a Synced value, the same wrapper CraftPullRules uses for
        /// SayPulls.
        /// </summary>
        internal static PlayerOption<bool> Enabled;
    }

    internal static class ChestRecycle
    {
        /// <summary>
        /// A single shortcut entry; the class has no switch to go with it.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> Key;
    }

    internal static class TraitPool
    {
        /// <summary>
        /// Sixteen trait switches declared together; each is its own field, so binding one leaves
        /// the rest null.
        /// </summary>
        internal static Synced<bool> Swift, Regenerating, Burning, Venomous, Vampiric, Thorned, Frostbound, Ironhide, Draining, Warder, Berserk, Plaguebearer, Summoner, Splitting, Blinking, Mirrored;
    }

    internal static class Affixes
    {
        internal static Synced<bool> FollowStars, FollowBosses;
        /// <summary>
        /// An integer cap held next to the two boolean switches; this class puts no bounds on it.
        /// </summary>
        internal static Synced<int> MostTraits;
    }

    internal static class BossAffixes
    {
        internal static Synced<bool> Enabled;
    }

    // Ticks of the full mod's features.
    internal static class PortalPicker
    {
        /// <summary>
        /// The body is empty, so a call returns at once and changes no state; every Tick below has
        /// the same empty form.
        /// </summary>
        internal static void Tick() { }
    }

    internal static class MapIcons
    {
        internal static void Tick() { }
    }

    internal static class OrePins
    {
        internal static void Tick() { }
    }

    internal static class BuildCamera
    {
        internal static void Tick() { }
    }

    internal static class Plans
    {
        internal static void Tick() { }
    }

    internal static class PlanHands
    {
        internal static void Tick() { }
    }

    internal static class SharedChests
    {
        internal static void Tick() { }
    }

    internal static class CartHitch
    {
        internal static void Tick() { }
    }

    internal static class DeathCounter
    {
        internal static void Tick() { }
    }

    internal static class ServerListing
    {
        internal static void Tick() { }
    }

    internal static class Leaderboard
    {
        internal static void Tick() { }
    }

    internal static class DiscordFeed
    {
        internal static void Tick() { }
    }

    internal static class AreaSize
    {
        internal static void Tick() { }
    }

    internal static class RadialMenu
    {
        internal static void Tick() { }
    }

    internal static class GroundTools
    {
        internal static void Tick() { }
    }

    internal static class Excavation
    {
        internal static void Tick() { }
    }

    internal static class MistControl
    {
        internal static void Tick() { }
    }

    internal static class MapMarkers
    {
        internal static void Tick() { }
    }

    internal static class TrashAndRecycle
    {
        internal static void Tick() { }
    }

    internal static class ZoneBorders
    {
        internal static void Tick() { }
    }

    internal static class DoorAssist
    {
        internal static void Tick() { }
    }

    internal static class OreSupport
    {
        internal static void Tick() { }
    }

    internal static class ServerLimits
    {
        internal static void Tick() { }
    }

    internal static class AnimalLabels
    {
        internal static void Tick() { }
    }

    internal static class WishboneFinder
    {
        internal static void Tick() { }
    }

    internal static class AmmoReadout
    {
        internal static void Tick() { }
    }

    internal static class ClockHud
    {
        internal static void Tick() { }
    }

    internal static class BeehiveRange
    {
        internal static void Tick() { }
    }

    internal static class LowSpec
    {
        internal static void Tick() { }
    }

    // Start-up steps of the full mod's features: stepping aside for other mods, the settings lock,
    // server only mode, server logs, tuning and the rest. The add-on binds none of their settings.
    internal static class Tuning
    {
        /// <summary>
        /// Init returns at once with no work and no state set; the Init methods after it are empty
        /// in the same way.
        /// </summary>
        internal static void Init() { }
    }

    internal static class OneFurnace
    {
        internal static void Init() { }
    }

    internal static class StationCapacity
    {
        internal static void Init() { }
    }

    internal static class ClearSails
    {
        internal static void Init() { }
    }

    /// <summary>
    /// Named Run rather than Init, but just as empty; it returns at once.
    /// </summary>
    internal static class SkipIntro
    {
        internal static void Run() { }
    }

    internal static class TerrainTools
    {
        internal static void Init() { }
    }

    internal static class ServerLogs
    {
        /// <summary>
        /// Start takes no arguments and does nothing, so calling it more than once is harmless.
        /// </summary>
        internal static void Start() { }
    }

    internal static class ConfigScope
    {
        /// <summary>
        /// Apply receives the config file and leaves it as it is.
        /// </summary>
        internal static void Apply(ConfigFile config) { }
    }

    internal static class SettingsLock
    {
        /// <summary>
        /// ApplyOnLoad reads neither the file nor the onDisk set, and changes neither.
        /// </summary>
        internal static void ApplyOnLoad(ConfigFile config, HashSet<string> onDisk) { }
        /// <summary>
        /// Follow takes the same config file and also returns without touching it.
        /// </summary>
        internal static void Follow(ConfigFile config) { }
    }

    /// <summary>Gives how many settings it rescued from stray copies of the file: none here.</summary>
    internal static class SettingsRescue
    {
        /// <summary>
        /// Returns 0 whatever the arguments. The warn callback is never called, so nothing is
        /// logged from here and a caller that adds up rescued settings adds nothing.
        /// </summary>
        internal static int Run(ConfigFile config, string pluginPath, string[] folders, Action<string> warn) { return 0; }
    }

    internal static class ServerOnlyMode
    {
        /// <summary>
        /// The config is passed in but neither read nor changed.
        /// </summary>
        internal static void Init(ConfigFile config) { }
    }

    /// <summary>Nothing steps aside for another mod here, so every setting answers false.</summary>
    internal static class StepAside
    {
        /// <summary>
        /// Prepare and Check both do nothing, so the order in which they are called relative to
        /// IsAside does not matter.
        /// </summary>
        internal static void Prepare() { }
        internal static void Check() { }
        /// <summary>
        /// The key is never read, so null or empty keys give false as well.
        /// </summary>
        internal static bool IsAside(string settingKey) { return false; }
    }
}
