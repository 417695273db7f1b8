/*
 * Parts of the full mod that the add-on does not run. The settings binders of Plugin store
 * their settings here, the tick table in Plugin.SettingTables names their ticks, and the
 * plug-in's start calls their start-up steps. The add-on's lists name none of them, so their settings are bound detached
 * from the add-on's settings file and their ticks never run; each holds only the members the add-on
 * names, and does nothing.
 */
using BepInEx.Configuration;

namespace CysaRa.Content
{
    /// <summary>
    /// Static holder with no constructor and no methods. Its fields start out null and hold only
    /// what a binder assigns, so reading Value before that assignment throws a
    /// NullReferenceException.
    /// </summary>
    internal static class TraderLedger
    {
        internal static Synced<string> ExtraGoods, BossLocks;
        /// <summary>
        /// Two int settings share this declaration. Changing the type of either means every
        /// assignment to it must change to match, or the build fails.
        /// </summary>
        internal static Synced<int> BuybackMinutes, RepairCoins;
    }

    internal static class VendorUnlocks
    {
        /// <summary>
        /// Three separate static bool fields, each with its own null default, even though they are
        /// declared together.
        /// </summary>
        internal static Synced<bool> Spices, Loom, Hoops;
    }

    internal static class TameDung
    {
        internal static Synced<bool> Enabled, Vials;
    }

    internal static class RainWreck
    {
        internal static Synced<bool> Enabled, NoImmunity;
    }

    /// <summary>
    /// This class's four fields each have a different value type: int, string, bool and float.
    /// </summary>
    internal static class StarLevels
    {
        internal static Synced<int> MostStars;
        internal static Synced<string> MostStarsByBiome;
        internal static Synced<bool> FollowBosses;
        internal static Synced<float> SizePerStar;
    }

    internal static class SkillCaps
    {
        /// <summary>
        /// The only member here is one string setting; nothing in this class parses or checks the
        /// string.
        /// </summary>
        internal static Synced<string> CapsByBoss;
    }

    internal static class LootMultipliers
    {
        /// <summary>
        /// Four float settings in one declaration, none of them given a default value here.
        /// </summary>
        internal static Synced<float> AnimalLoot, BossLoot, ChestLoot, OreYield;
    }

    internal static class Daylight
    {
        internal static Synced<int> NightPercent;
        internal static Synced<bool> SeasonsChangeDaylight, FollowsYear;
    }

    internal static class PackDoors
    {
        internal static Synced<bool> Plates, PlateStrangers, Lifts;
    }

    internal static class LeviathanReturn
    {
        internal static Synced<bool> Enabled;
    }

    internal static class DroppedItems
    {
        internal static Synced<int> VanishMinutes;
        internal static Synced<bool> SafePlaces, IntoChests;
    }

    internal static class FloatRules
    {
        internal static Synced<string> Floats, Sinks;
    }

    internal static class MapShare
    {
        internal static Synced<string> Mode;
        internal static Synced<bool> Markers;
        /// <summary>
        /// This field is a plain BepInEx ConfigEntry, unlike the two Synced fields above it, so
        /// whatever assigns it must hand over a ConfigEntry&lt;bool&gt;.
        /// </summary>
        internal static ConfigEntry<bool> KeepMine;
    }

    internal static class MultiplayerTweaks
    {
        /// <summary>
        /// PlayerOption is a third kind of field, separate from both Synced and ConfigEntry, and
        /// the Synced strings on the next line are assigned apart from it.
        /// </summary>
        internal static PlayerOption<bool> SkipValkyrie, TutorialsRead;
        internal static Synced<string> Arrival, PlacePins, Pvp, Pings;
    }

    internal static class UnlockPopups
    {
        /// <summary>
        /// The one member is a PlayerOption of string rather than a Synced one.
        /// </summary>
        internal static PlayerOption<string> Mode;
    }

    internal static class GuildWards
    {
        internal static Synced<bool> Enabled;
    }

    internal static class WardGuard
    {
        internal static Synced<bool> Portals, Stations, Crops, Rides;
        internal static Synced<float> MonsterDamage;
    }

    internal static class BedRest
    {
        internal static Synced<bool> SleepWithoutSpawn, UnclaimedOnly;
    }

    internal static class RestBench
    {
        internal static Synced<string> Mode;
        internal static Synced<float> AmbushChance, FoodCost;
        /// <summary>
        /// KeyboardShortcut is BepInEx's key-combination type, so this entry's value is a main key
        /// plus any modifier keys, not a single KeyCode.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> VoteKey;
    }

    internal static class TombLock
    {
        internal static Synced<string> Who;
        internal static Synced<int> Minutes;
        internal static Synced<bool> OnlyGive;
    }

    internal static class TrainingYard
    {
        internal static Synced<int> SkillCap;
        internal static Synced<float> XpMultiplier;
    }

    internal static class Fishing
    {
        internal static Synced<bool> Enabled, Rewards, Recipes;
        internal static Synced<string> Difficulty;
        internal static ConfigEntry<KeyboardShortcut> JournalKey;
        internal static Synced<int> DerbyEvery;
        /// <summary>
        /// Unlike the Synced members above, these two are ConfigEntry&lt;bool&gt;. This class mixes
        /// Synced, ConfigEntry&lt;KeyboardShortcut&gt; and ConfigEntry&lt;bool&gt; fields.
        /// </summary>
        internal static ConfigEntry<bool> TapToReel, SteerAssist;
    }

    internal static class Spearfishing
    {
        internal static Synced<bool> Enabled;
    }

    internal static class GroundEffects
    {
        internal static Synced<float> Strength;
    }

    internal static class HearthSave
    {
        internal static Synced<bool> Smooth;
    }

    internal static class HearthFires
    {
        internal static Synced<bool> AnyWood, NeedLighting, RefillCandles;
    }

    internal static class HearthSnow
    {
        /// <summary>
        /// The class's only member is a string ConfigEntry, with no Synced field beside it.
        /// </summary>
        internal static ConfigEntry<string> Snow;
    }

    internal static class HearthStands
    {
        internal static Synced<bool> Swap;
        /// <summary>
        /// Swap is Synced while SwapKey is a ConfigEntry of a key combination, so the two are
        /// assigned as different kinds.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> SwapKey;
    }

    internal static class PieceAccess
    {
        internal static Synced<bool> Enabled, ApplyExisting, CartsAndShips;
        internal static Synced<string> DefaultMode;
        internal static ConfigEntry<KeyboardShortcut> Key;
    }

    internal static class MapPrivacy
    {
        internal static Synced<bool> Enabled;
    }

    internal static class HallowSettings
    {
        internal static Synced<bool> Enabled, KingStages, KingRoots, KingMinions;
        /// <summary>
        /// Four float settings sit between the bool and string groups. Each one stays null until
        /// assigned.
        /// </summary>
        internal static Synced<float> KingHealth, KingDamage, KingSize, PumpkinChance;
        internal static Synced<string> KingWeakTo, KingResists;
        internal static Synced<int> KingSecondStage, KingThirdStage, KingMinionLimit;
    }

    internal static class HallowNight
    {
        internal static Synced<bool> Enabled, Always;
    }

    internal static class RuneEmit
    {
        internal static Synced<bool> Enabled, Burns;
    }

    internal static class Autobuild
    {
        internal static Synced<bool> Enabled;
        /// <summary>
        /// PartLimitSetting and RunningCap are both int settings declared together.
        /// </summary>
        internal static Synced<int> PartLimitSetting, RunningCap;
        internal static ConfigEntry<KeyboardShortcut> Key;
    }

    internal static class StabilityFixes
    {
        /// <summary>
        /// Twelve bool fields in one declaration. Each is independent, so adding another changes
        /// nothing until some code assigns and reads it.
        /// </summary>
        internal static Synced<bool> HourlyCleanup, LeavePause, PortalPairing, PlayerChanges, SpawnerLinks, DoubledObjects, TeleportGhosts, TerrainEdits, JoinCode, StationItems, RunawayItems, LogSpam;
    }

    internal static class Audulfr
    {
        internal static Synced<bool> Enabled;
        internal static Synced<float> Health, Damage, Size, Arrive;
        internal static Synced<string> WeakTo, Resists;
        /// <summary>
        /// Four int settings follow the float and string groups of this class.
        /// </summary>
        internal static Synced<int> Toll, Interest, SceptreChance, SwordChance;
    }

    internal static class AudulfrPowers
    {
        internal static Synced<bool> Stages, Hail, Pack, Charge;
        /// <summary>
        /// Three int settings are paired here with the four bool settings above.
        /// </summary>
        internal static Synced<int> SecondPhase, ThirdPhase, PackSize;
    }

    internal static class ItemSafe
    {
        /// <summary>
        /// Keep is a plain ConfigEntry&lt;bool&gt;, while EmptyIntoChest below is
        /// Synced&lt;bool&gt;.
        /// </summary>
        internal static ConfigEntry<bool> Keep;
        internal static Synced<bool> EmptyIntoChest;
    }
}
