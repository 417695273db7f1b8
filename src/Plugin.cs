/*
 * Registers a BepInEx plugin under a fixed identity and declares every mod-wide setting as a
 * static holder, alongside instance fields that note when the settings file changes and when a
 * rebuild is due. The attributes make Jotunn a hard requirement and list two soft dependencies
 * that only affect load order when present. They also limit loading to the game client and
 * dedicated server executables, and have Jotunn refuse a connection unless every peer runs this
 * mod with the same major and minor version. Each setting uses one of three holder kinds (a plain
 * BepInEx ConfigEntry, Synced or PlayerOption), typed by the value it carries, and is grouped
 * under shared constant section names.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using HarmonyLib;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using CysaRa;

namespace CysaRa
{
    [BepInPlugin(Guid, DisplayName, Version)]
    [BepInDependency("cysara", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("thema.forsakenascension", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Holds exactly the same text as SecQoL, so entries bound under either name land in one
        /// config section; changing only one of the two splits that group into two sections, and
        /// values saved under the old name no longer match the new definition.
        /// </summary>
        private const string AdminSection = "1 - Quality of Life";
        /// <summary>
        /// Same text as SecCombat; the pair has to change together for the same reason as the
        /// quality-of-life pair above.
        /// </summary>
        private const string CombatSection = "4 - Combat";
        /// <summary>
        /// Same text as SecWorld; the extra spaces before the equals sign are layout only and do
        /// not enter the string.
        /// </summary>
        private const string WorldSection  = "6 - World";
        /// <summary>
        /// Attribute arguments must be compile-time constants, which is why the identity values are
        /// const. BepInEx keys the plugin on this GUID, and other plugins name it in their own
        /// dependency attributes, so changing it makes this a different plugin to them. Public
        /// const values are copied into referencing assemblies when those compile, so they must be
        /// rebuilt to see a new value.
        /// </summary>
        public const string Guid = "cysara.qol";
        public const string DisplayName = "CysaRa QoL";
        /// <summary>
        /// Jotunn checks this under VersionStrictness.Minor: a peer on 1.0.4 matches 1.0.0 because
        /// only the patch differs, while 1.1.0 is refused. It has to stay a dotted numeric string,
        /// since BepInEx parses the attribute's version text as a System.Version.
        /// </summary>
        public const string Version = "1.0.0";
        public const string DevBuildKey = "CysaRaDevBuild";
        /// <summary>
        /// Static, so code without a plugin instance can log through it; as a reference it stays
        /// null until assigned, and calls made on it before then throw NullReferenceException.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        private static bool _detailToldQuiet;
        /// <summary>
        /// Static ConfigFile reference; like Log it is null until something assigns it.
        /// </summary>
        internal static ConfigFile Settings;
        private Harmony _harmony;
        /// <summary>
        /// Kept as dotted text. Parsed with System.Version it becomes 2, 30, 0, whereas plain
        /// string ordering would rank it below 2.4.0, because the character 3 sorts before 4.
        /// </summary>
        private const string MinimumJotunn = "2.30.0";
        /// <summary>
        /// Both strings stay null until something assigns them, so null here means there is nothing
        /// to report.
        /// </summary>
        internal static string DependencyWarning;
        internal static string DependencyFound;
        /// <summary>
        /// The leading digit orders the sections because BepInEx writes the file grouped and sorted
        /// by section name, comparing text: a section named "10 - ..." would sort ahead of "2 -
        /// Player" rather than after "9 - Discord". BepInEx rejects section and key names
        /// containing =, newline, tab, backslash, quote marks or square brackets, so new names must
        /// avoid those characters.
        /// </summary>
        private const string SecQoL = "1 - Quality of Life";
        private const string SecPlayer = "2 - Player";
        private const string SecBuild = "3 - Building";
        private const string SecCombat = "4 - Combat";
        private const string SecCraft = "5 - Production";
        private const string SecWorld = "6 - World";
        private const string SecContent = "7 - Companions";
        private const string SecChests = "8 - Containers";
        /// <summary>
        /// First of the shared tuning values. Every holder is static, so there is one per process
        /// rather than one per plugin instance, and the type argument fixes what a setting can
        /// store: a float multiplier like this one can hold 1.5, where an int one cannot.
        /// </summary>
        public static Synced<float> StackSizeMultiplier;
        public static Synced<float> ItemWeightMultiplier;
        public static Synced<float> AutoPickupRangeMultiplier;
        public static Synced<bool> PortalsCarryEverything;
        public static Synced<float> SkillLossOnDeathMultiplier;
        public static Synced<float> CarryWeightBonus;
        public static Synced<float> CarryWeightScale;
        public static Synced<bool> CarryWeightScaleBaseOnly;
        public static Synced<float> StaminaRegenMultiplier;
        public static Synced<float> HealthRegenMultiplier;
        public static Synced<bool> SmoothHealthRegen;
        public static Synced<float> EitrRegenMultiplier;
        public static Synced<float> BaseHealthBonus;
        public static Synced<float> BaseStaminaBonus;
        public static Synced<float> BaseEitrBonus;
        public static Synced<float> ComfortRangeMultiplier;
        public static Synced<int> ComfortLevelBonus;
        public static Synced<float> RestedDurationMultiplier;
        public static Synced<bool> WakeFullyRestored;
        public static Synced<string> WakeRestores;
        public static Synced<float> WorkbenchExtensionRangeMultiplier;
        public static Synced<bool> DoubleTapDodge;

        // Diving.
        public static Synced<bool> UnderwaterDiving;
        public static Synced<float> DivingBreathSeconds;
        /// <summary>
        /// A BepInEx KeyboardShortcut pairs a main key with optional modifier keys; its IsDown
        /// check is true only on the frame the main key goes down while every listed modifier is
        /// held, and KeyboardShortcut.Empty never fires.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> DiveKey;
        public static ConfigEntry<KeyboardShortcut> DodgeKey;
        /// <summary>
        /// The building case is a PlayerOption while the blanket opt-out on the next line is a
        /// plain ConfigEntry, so the two are read through different holders and neither value
        /// implies the other.
        /// </summary>
        public static PlayerOption<bool> NoDoubleTapDodgeWhileBuilding;
        public static ConfigEntry<bool> NoDoubleTapDodgeForMe;
        public static ConfigEntry<bool> PlainCraftingWindow;
        public static Synced<bool> UseItemsInWater;
        public static Synced<bool> WeaponsInWater;
        public static Synced<float> StaminaCostMultiplier;
        public static Synced<float> RunSpeedMultiplier;
        public static Synced<float> PathSpeedMultiplier;
        public static Synced<bool> FreeBuilding;
        public static Synced<bool> RemoveWithoutStation;
        public static Synced<bool> IgnoreStability;
        public static Synced<bool> BuildInDungeons;
        public static Synced<float> BuildRangeMultiplier;
        public static Synced<float> EnemyHealthMultiplier;
        public static Synced<float> EnemyDamageMultiplier;
        public static Synced<float> PlayerDamageMultiplier;
        public static Synced<float> SmelterSpeedMultiplier;
        public static Synced<float> FermenterSpeedMultiplier;
        public static Synced<float> BeehiveSpeedMultiplier;
        /// <summary>
        /// Held as an int, so honey can only be scaled by whole steps: 2 doubles it, and a
        /// fractional setting such as 1.5 cannot be stored.
        /// </summary>
        public static Synced<int> BeehiveHoneyMultiplier;
        public static Synced<int> BeehiveCapacity;
        public static Synced<float> FireplaceFuelMultiplier;
        public static Synced<bool> InfiniteFireplaceFuel;
        public static Synced<int> DayLengthSeconds;
        public static Synced<int> WorldSaveIntervalMinutes;
        public static Synced<int> CompanionLimit;
        public static Synced<int> CompanionLimitPerKind;
        public static Synced<bool> HornCallsThemOver;
        public static Synced<bool> HornLeavesStayers;
        public static Synced<bool> DismissOneCompanion;
        public static Synced<float> CompanionHealthMultiplier;
        public static Synced<int> CompanionLevel;
        public static Synced<string> CompanionGear;
        public static Synced<float> CompanionRecallDistance;
        public static Synced<bool> CompanionScaleToSkill;
        public static Synced<bool> CompanionBowsFollowSkill;
        public static Synced<float> CompanionMinimumStrength;
        public static Synced<float> GathererReach;
        public static Synced<float> GathererChestRange;
        public static Synced<bool> GathererStacksOntoMatchingChests;
        public static Synced<float> GathererCombatStrength;
        public static Synced<float> BuilderWorkRange;
        public static Synced<bool> CraftFromNearbyChests;
        public static Synced<float> ChestSearchRange;
        public static Synced<bool> StationsUseNearbyChests;
        public static Synced<string> StationChestTypes;
        public static Synced<bool> QuickFillStations;
        public static ConfigEntry<KeyboardShortcut> QuickFillKey;
        public static PlayerOption<bool> WorldGridOnGround;

        // Ore deposit support.
        public static PlayerOption<bool> ShowOreSupport;
        public static ConfigEntry<KeyboardShortcut> OreSupportKey;
        public static Synced<bool> NoFloatingOre;
        public static Synced<bool> FlametalNeverSinks;
        public static Synced<int> ServerLogsToKeep;
        public static Synced<float> MistlandsMist;
        public static Synced<bool> CropsNeedRoom;
        public static Synced<bool> TreeReplanting;
        public static Synced<int> TreeReplantChance;
        public static Synced<string> TreeReplantTrigger;
        public static Synced<int> TreeReplantDelayMinutes;

        // Maps.
        public static Synced<bool> MapShipsAndPortals;
        public static Synced<bool> MapOnlyAtTables;
        public static Synced<bool> CarriedMaps;
        public static Synced<bool> CarriedMapRoads;
        public static Synced<bool> HideOwnMapMarker;
        public static Synced<bool> HammerRemovesShipsAndCarts;
        public static Synced<bool> HammerRepairsShipsAnywhere;
        public static Synced<bool> BoatRepairNeedsWorkbench;
        public static Synced<bool> CultivatorClearsWild;
        public static ConfigEntry<KeyboardShortcut> PaintRoadKey;
        public static Synced<bool> VehiclesComeApartWithCargo;
        public static Synced<bool> EverythingFloats;
        /// <summary>
        /// Container and vessel sizes are carried as text rather than as numbers; the string holder
        /// itself places no limit on what text is stored.
        /// </summary>
        public static Synced<string> WoodChestSize;
        public static Synced<string> PersonalChestSize;
        public static Synced<string> ReinforcedChestSize;
        public static Synced<string> BlackMetalChestSize;
        public static Synced<string> BarrelSize;
        public static Synced<string> CartSize;
        public static Synced<string> KarveSize;
        public static Synced<string> LongshipSize;
        public static Synced<string> DrakkarSize;
        public static Synced<string> TailwindWhenSailing;
        public static Synced<float> ShipSpeedMultiplier;
        public static Synced<float> RaftSpeedMultiplier;
        public static Synced<float> RaftTurningMultiplier;
        public static Synced<float> KarveSpeedMultiplier;
        public static Synced<float> KarveTurningMultiplier;
        public static Synced<float> LongshipSpeedMultiplier;
        public static Synced<float> LongshipTurningMultiplier;
        public static Synced<float> DrakkarSpeedMultiplier;
        public static Synced<float> DrakkarTurningMultiplier;
        public static Synced<float> SkiffSpeedMultiplier;
        public static Synced<float> SkiffTurningMultiplier;

        // Sea serpents.
        public static Synced<bool> SeaSerpentAlertAllowed;
        public static Synced<float> SeaSerpentAlertRange;
        /// <summary>
        /// The per-player alert sits beside a Synced allowed flag and range, each in its own
        /// holder, so changing one leaves the stored values of the others as they were. The same
        /// split recurs with HuntingGlowAllowed and HuntingGlow, and with
        /// EquipmentAndQuickSlotsAllowed and EquipmentAndQuickSlots.
        /// </summary>
        public static PlayerOption<bool> SeaSerpentAlert;
        public static PlayerOption<bool> HrodvitnirDrawsBlood;
        public static Synced<bool> SailingSkillEnabled;
        public static Synced<float> ExploreRadiusSea;
        public static Synced<float> ExploreRadiusLand;

        // The wishbone.
        public static Synced<string> WishboneFindTargets;
        public static Synced<float> WishboneReach;
        public static ConfigEntry<KeyboardShortcut> WishboneTargetKey;
        public static Synced<bool> PlacedPickablesNotFarmable;

        // Optional features.
        public static Synced<bool> CompanionsEnabled;
        public static Synced<bool> ReinforcedChestEnabled;
        public static Synced<bool> ExtraRecipesEnabled;
        public static Synced<bool> TieredPortalsEnabled;
        public static Synced<bool> SilverPortalFollowsItsTier;
        public static PlayerOption<float> TieredPortalGlow;
        public static PlayerOption<float> NightBrightness;
        public static PlayerOption<float> FogDensity;
        public static PlayerOption<float> SeeThroughSails;
        public static Synced<string> WetEffect;
        public static Synced<bool> ArmourNeverSlowsYou;
        /// <summary>
        /// One brightness value per biome, nine in all, and each is a float PlayerOption; a further
        /// biome needs its own field here.
        /// </summary>
        public static PlayerOption<float> MeadowsBrightness;
        public static PlayerOption<float> BlackForestBrightness;
        public static PlayerOption<float> SwampBrightness;
        public static PlayerOption<float> MountainBrightness;
        public static PlayerOption<float> PlainsBrightness;
        public static PlayerOption<float> MistlandsBrightness;
        public static PlayerOption<float> AshlandsBrightness;
        public static PlayerOption<float> DeepNorthBrightness;
        public static PlayerOption<float> OceanBrightness;
        public static PlayerOption<bool> HideSkyTree;
        public static PlayerOption<bool> GlowOnGamePortals;
        public static Synced<bool> GlassAndRoundPiecesEnabled;
        public static Synced<bool> DvergrAndMarblePiecesEnabled;
        public static Synced<bool> FlowingWaterEnabled;
        public static Synced<float> WaterFlowSeconds;
        public static Synced<int> WaterCellsPerSource;
        public static Synced<int> WaterSpreadDistance;
        public static Synced<int> WaterCellsInWorld;
        public static Synced<int> WaterSourcesPerPlayer;
        public static Synced<bool> WaterfallsEnabled;
        public static Synced<float> WaterfallMaxDrop;
        public static Synced<bool> DualWieldEnabled;
        public static Synced<bool> FlashbangsEnabled;
        /// <summary>
        /// A plain ConfigEntry, unlike FlashbangDaze and FlashbangDazeBosses beside it, so the
        /// strength and the daze settings live in different kinds of holder.
        /// </summary>
        public static ConfigEntry<float> FlashbangStrength;
        public static Synced<float> FlashbangDaze;
        public static Synced<bool> FlashbangDazeBosses;
        public static Synced<bool> DualWieldTwoHanded;
        public static Synced<bool> DualWieldPickaxes;
        public static Synced<float> DualWieldDamageMultiplier;
        public static Synced<float> DualWieldStaminaMultiplier;
        public static Synced<bool> ShieldFollowsWeapon;
        public static Synced<bool> AxeCombosOnTrees;
        public static Synced<bool> KeepCrossbowsLoaded;
        public static Synced<bool> SlopeCombatHelp;
        public static ConfigEntry<KeyboardShortcut> OffHandKey;
        public static PlayerOption<bool> WeaponReadoutEnabled;
        public static PlayerOption<string> WeaponReadoutPosition;
        /// <summary>
        /// Two plain float entries for the readout's placement, while whether it shows and its
        /// named position are PlayerOptions; the four together place one element.
        /// </summary>
        public static ConfigEntry<float> WeaponReadoutAcross;
        public static ConfigEntry<float> WeaponReadoutUp;
        public static ConfigEntry<KeyboardShortcut> AmmoSwitchKey;
        public static Synced<bool> PortalDestinationPicker;
        public static Synced<string> RecipeDiscovery;
        public static Synced<float> SkillXpMultiplier;
        public static Synced<float> ResourceYieldMultiplier;
        public static Synced<float> PickupYieldMultiplier;
        public static Synced<float> CreatureLootMultiplier;
        public static Synced<bool> LootingSkillEnabled;
        public static Synced<int> LootingBonusAt100;
        public static Synced<float> LootingOnTamed;
        public static Synced<float> LootingOnWild;
        public static Synced<float> LootingOnHumanoids;
        public static Synced<int> LootingKnifeBonus;
        public static Synced<bool> HuntingSkillEnabled;
        public static Synced<bool> HuntingGlowAllowed;
        public static Synced<float> HuntingGlowRange;
        public static PlayerOption<bool> RarityGlow;
        public static PlayerOption<bool> HuntingGlow;
        public static PlayerOption<float> HuntingGlowStrength;
        public static Synced<float> CreatureStarChanceMultiplier;
        public static Synced<bool> TamesFollowThroughPortals;
        public static Synced<string> TamesThroughPortals;
        public static Synced<float> PortalTravelRadius;
        public static Synced<int> PortalCreatureLimit;
        public static Synced<bool> PortalsTakeWolves;
        public static Synced<bool> PortalsTakeBoars;
        public static Synced<bool> PortalsTakeLox;
        public static Synced<string> CreaturesLeftAtPortals;
        public static Synced<int> PortalToll;
        public static Synced<string> PortalTollFreeItems;
        public static Synced<string> ItemsPortalsNeverCarry;
        public static Synced<bool> CartsThroughPortals;
        public static Synced<string> EnemiesAtPortals;
        public static Synced<bool> PortalPerksFollowTiers;
        public static Synced<string> FasterPortalTravel;
        public static Synced<string> PortalStations;
        public static Synced<int> TravelStoneCooldown;
        public static Synced<bool> AllTamesCanFollow;
        public static Synced<int> MultiCraftAmount;
        public static Synced<bool> RepairEverythingAtOnce;
        public static Synced<float> ItemDurabilityLossMultiplier;
        public static Synced<float> ArmourDurabilityLossMultiplier;
        public static Synced<bool> GearBreaksAtZero;
        public static Synced<int> BrokenGearMaterialReturn;
        public static Synced<float> RepairCost;
        public static Synced<bool> ForgeKeepsGear;
        public static Synced<int> ForgeSureIdols;
        public static Synced<float> ForgeChanceMultiplier;
        public static Synced<float> AreaRepairRadius;
        public static Synced<int> CraftingQueueAmount;
        public static Synced<bool> ToolsNeverWearOut;
        public static Synced<bool> ToolsCostNoStamina;
        public static Synced<int> ExtraUpgradeLevels;
        public static Synced<bool> RepairOnOpeningAStation;
        public static Synced<float> BreedingLimitMultiplier;
        public static Synced<float> QuickStackRange;
        public static Synced<bool> BuildCameraAllowed;
        public static Synced<bool> BuildCameraPlacement;
        public static Synced<float> BuildCameraReach;
        public static Synced<bool> GroundCollectEnabled;
        public static Synced<float> GroundCollectRange;
        public static Synced<bool> GroundCollectOnlyHeld;
        public static Synced<float> GroundCollectDelay;
        public static Synced<bool> NewSkillsEnabled;
        public static Synced<float> NewSkillStrength;
        public static Synced<float> BuildCameraDistance;
        public static Synced<float> BuildCameraSpeed;
        public static PlayerOption<bool> BuildCameraWheelTurns;
        public static Synced<float> HoeRadiusMultiplier;
        public static Synced<bool> CartHitchEnabled;
        public static Synced<float> CartHitchRange;
        public static ConfigEntry<KeyboardShortcut> CartHitchKey;
        public static Synced<bool> MountsEnabled;
        public static Synced<bool> TamingRopesEnabled;
        public static ConfigEntry<KeyboardShortcut> MountWhistleKey;
        public static PlayerOption<float> SaddleSeatHeight;
        public static ConfigEntry<bool> SkipIntroEnabled;
        public static ConfigEntry<bool> ThemedTitleScreen;
        public static ConfigEntry<bool> YuleTitleScreen;
        public static ConfigEntry<bool> KeepAchievements;
        public static ConfigEntry<bool> DetailedLog;
        public static PlayerOption<bool> DeathCounterEnabled;
        public static PlayerOption<bool> ClockHudEnabled;
        public static ConfigEntry<string> LighterGraphics;
        public static ConfigEntry<string> LighterShadows;
        public static ConfigEntry<string> LighterGrass;
        public static ConfigEntry<string> LighterDetail;
        public static ConfigEntry<string> LighterEffects;
        public static Synced<bool> WorldGridEnabled;
        public static ConfigEntry<float> WorldGridSize;
        public static ConfigEntry<float> CropGridSize;
        public static ConfigEntry<KeyboardShortcut> WorldGridKey;
        public static ConfigEntry<KeyboardShortcut> WorldGridSizeKey;
        public static Synced<bool> ZoneBordersEnabled;
        public static ConfigEntry<KeyboardShortcut> ZoneBordersKey;
        public static Synced<bool> SquareGroundTools;
        public static Synced<bool> ResetGroundEnabled;
        public static ConfigEntry<KeyboardShortcut> GroundHigherKey;
        public static ConfigEntry<KeyboardShortcut> GroundLowerKey;
        public static ConfigEntry<float> GroundHeightStep;
        public static Synced<bool> ExcavationEnabled;
        public static Synced<float> ExcavationMaxSize;
        public static Synced<float> ExcavationMaxDepth;
        public static Synced<float> TerrainHeightLimit;
        public static Synced<float> SeaLevelOffset;
        public static Synced<float> ShoreWaveTaper;
        public static Synced<float> WaveRiseLimit;
        public static Synced<float> WaveFallLimit;
        public static ConfigEntry<KeyboardShortcut> ExcavationKey;
        public static ConfigEntry<KeyboardShortcut> ExcavationRotateLeftKey;
        public static ConfigEntry<KeyboardShortcut> ExcavationRotateRightKey;
        public static PlayerOption<string> ExtraSnapPointsMode;
        public static Synced<bool> SignSnapPointsEnabled;
        public static Synced<bool> TargetSnapPointsEnabled;
        public static ConfigEntry<KeyboardShortcut> TargetSnapPointKey;
        public static Synced<bool> FreeRotationEnabled;
        public static Synced<float> RotationStep;
        public static ConfigEntry<KeyboardShortcut> TiltForwardKey;
        public static ConfigEntry<KeyboardShortcut> TiltBackKey;
        public static ConfigEntry<KeyboardShortcut> RollLeftKey;
        public static ConfigEntry<KeyboardShortcut> RollRightKey;
        public static ConfigEntry<KeyboardShortcut> ResetRotationKey;
        public static ConfigEntry<KeyboardShortcut> TurnLeftKey;
        public static ConfigEntry<KeyboardShortcut> TurnRightKey;
        public static Synced<bool> ArrowsPassThroughCages;
        public static Synced<bool> SmallerCrouchBody;
        public static Synced<float> CrouchHeight;
        public static ConfigEntry<KeyboardShortcut> AreaWiderKey;
        public static ConfigEntry<KeyboardShortcut> AreaNarrowerKey;
        public static ConfigEntry<KeyboardShortcut> AreaLongerKey;
        public static ConfigEntry<KeyboardShortcut> AreaShorterKey;
        public static ConfigEntry<KeyboardShortcut> AreaSideKey;
        public static PlayerOption<bool> ShowAreaSize;
        public static ConfigEntry<bool> ServerListEnabled;
        public static ConfigEntry<string> ServerListName;
        public static ConfigEntry<string> ServerListAddress;
        public static ConfigEntry<string> ServerListDescription;
        public static Synced<bool> SagaStonesEnabled;
        public static Synced<float> WorkbenchRangeMultiplier;
        public static Synced<bool> StationsAnywhere;
        public static Synced<bool> BuildingsDecayInRain;
        public static Synced<float> RainWearMultiplier;
        public static Synced<bool> WaterproofEnabled;
        public static Synced<bool> HealerCompanion;
        public static Synced<float> HealerHealAmount;
        public static Synced<float> HealerHealSeconds;
        public static Synced<float> HealerHealRange;
        public static Synced<bool> HealerHealsToFull;
        public static Synced<float> HealerHealExtraSeconds;
        public static Synced<string> WaterWorkedOutBy;
        public static Synced<bool> WaterproofHolds;
        public static Synced<int> WaterproofCost;
        public static ConfigEntry<KeyboardShortcut> WaterproofKey;
        public static Synced<bool> AutoDoorOpen;
        public static Synced<float> AutoDoorRange;
        public static Synced<bool> AutoDoorClose;
        public static Synced<float> AutoDoorCloseDelay;
        public static Synced<bool> DoubleDoors;
        public static Synced<float> WardRangeMultiplier;
        public static Synced<float> FallDamageMultiplier;
        public static Synced<int> FallDamageCap;
        public static Synced<float> FoodDurationMultiplier;
        public static Synced<float> FoodStatsMultiplier;
        public static Synced<bool> SmeltersFillChests;
        public static Synced<float> SmelterChestRange;
        public static Synced<string> CompanionBody;
        public static PlayerOption<bool> CompanionCombatLog;
        public static Synced<bool> BuilderPlansEnabled;
        public static Synced<bool> SupporterNames;
        public static Synced<bool> WorldFindsEnabled;
        public static Synced<bool> NewSettingsStartOff;
        public static Synced<bool> ServerControlsPlayerOptions;
        public static Synced<string> PlayersChooseTheirOwn;
        public static Synced<bool> LockSettings;
        public static Synced<int> PlantingRowLength;
        /// <summary>
        /// Grow, regrow, growing-up, taming and breeding times are each a single Synced string
        /// rather than a number, unlike TamingTimeMultiplier further down, which is a float; the
        /// two taming fields are separate holders and neither one sets the other.
        /// </summary>
        public static Synced<string> CropGrowTimes;
        public static Synced<string> BushRegrowTimes;
        public static Synced<string> AnimalGrowUpTimes;
        public static Synced<string> TamingTimes;
        public static Synced<string> BreedingTimes;
        public static Synced<int> PlantingRowWidth;
        public static Synced<int> BuildAreaWidth;
        public static Synced<int> BuildAreaLength;
        public static Synced<int> TerrainAreaWidth;
        public static Synced<int> TerrainAreaLength;
        public static Synced<int> ExtraInventoryRows;
        public static Synced<int> BagRowsBeyondNine;
        public static Synced<bool> SharedChestsEnabled;
        public static Synced<bool> LootChestsPerPlayer;
        public static Synced<bool> PlantAnythingEnabled;

        // Bronze and smelters.
        public static Synced<int> SmelterOutput;

        public static Synced<int> BronzePerCraft;

        // The speed and weather options.
        public static Synced<float> PlantGrowTimeMultiplier;

        public static Synced<float> RainCropBoost;
        public static Synced<float> BeehiveCropBoost;

        public static Synced<float> BeehivePollinationRange;
        public static PlayerOption<bool> ShowBeehivePollinationRange;

        public static Synced<float> FireNeedsOpenSpace;
        public static Synced<float> SmokeSize;

        public static Synced<bool> SmokePassesOpenPieces;

        // Loot and taming pace.
        public static Synced<bool> InstantEnemyLoot;

        public static Synced<float> TamingTimeMultiplier;

        public static Synced<string> GathererIgnoreList;
        public static Synced<bool> GathererLeavesAnimalFood;
        public static Synced<bool> CompanionsLeaveTrays;

        public static Synced<float> StructuralSupportMultiplier;

        public static Synced<bool> ChestSnapPointsEnabled;
        public static ConfigEntry<KeyboardShortcut> PlanModeKey;
        public static PlayerOption<string> CompanionTalk;
        public static PlayerOption<bool> ShowMeadLine;
        public static PlayerOption<bool> ShowGuideHint;

        public static PlayerOption<bool> ShowFeatureHints;
        public static PlayerOption<bool> NorseMeanings;
        public static PlayerOption<bool> ShowGrowTimers;

        public static PlayerOption<bool> ShowTamingProgress;
        public static PlayerOption<bool> ShowBreedingStatus;
        public static PlayerOption<bool> ShowTameInfo;
        public static PlayerOption<bool> TameLabelsFromAfar;
        public static Synced<float> AnimalFoodAttractionRange;

        public static Synced<bool> TamesEatFromChests;

        public static Synced<float> TamePantryRange;
        public static PlayerOption<float> SailingZoomOut;
        public static PlayerOption<bool> HideDustClouds;
        public static PlayerOption<bool> HolsterWeaponPositions;
        public static PlayerOption<string> HolsterOffsetOneHanded;
        public static PlayerOption<string> HolsterOffsetTwoHanded;
        public static PlayerOption<string> HolsterOffsetBow;
        public static PlayerOption<string> HolsterOffsetShield;
        public static PlayerOption<string> HolsterOffsetTool;
        public static PlayerOption<string> HolsterOffsetAtgeir;
        public static PlayerOption<bool> CarriedWeaponsOnBody;

        public static PlayerOption<bool> CraftingSearch;
        public static PlayerOption<bool> CraftSortButton;
        public static PlayerOption<bool> CraftCategoryTabs;
        public static PlayerOption<bool> FermenterTimer;
        public static PlayerOption<string> FermenterTimerStyle;
        public static PlayerOption<bool> HoverStats;
        public static PlayerOption<bool> HoverStatsItems;
        public static PlayerOption<bool> HoverStatsPickables;
        public static PlayerOption<bool> HoverStatsContainers;
        public static PlayerOption<int> HoverStatsTopItems;
        public static PlayerOption<bool> HoverStatsStations;
        public static PlayerOption<bool> HoverStatsCreatures;
        public static PlayerOption<bool> HoverStatsPieces;
        public static Synced<bool> ShowBugSmashers;

        // The in-game admin screen.
        public static ConfigEntry<KeyboardShortcut> AdminPanelKey;
        /// <summary>
        /// A single Synced string carries the whole set of account IDs, so adding one means editing
        /// this text rather than adding an entry; the string holder does not check its format.
        /// </summary>
        public static Synced<string> AdminPanelSteamIds;
        public static Synced<string> AdminPanelRemoteMods;

        // Admin controls for the rest of the mod: who can use the console commands, and the record of
        // setting changes.
        public static Synced<bool> AdminChangeLog;
        public static Synced<bool> AdminDevcommands;
        public static Synced<bool> LetStaffHelp;
        public static Synced<bool> AdminConsoleCommands;
        public static Synced<string> AdminCommandsOff;
        /// <summary>
        /// A plain entry, unlike the Synced admin switches just above it.
        /// </summary>
        public static ConfigEntry<string> AdminCommandsOnJoin;

        public static PlayerOption<bool> MapCursorCoordinates;
        public static Synced<bool> MapCoordinatesForPlayers;
        public static ConfigEntry<KeyboardShortcut> MapTeleportKey;
        public static ConfigEntry<KeyboardShortcut> CommandPaletteKey;

        // Small additions, gathered together.
        public static PlayerOption<bool> GodModeExtras;
        public static PlayerOption<bool> ShowEverySkill;
        public static PlayerOption<bool> StepAsideForOtherMods;
        public static PlayerOption<string> NeverStepAsideFor;
        public static PlayerOption<bool> CompanionMapIcons;
        public static PlayerOption<bool> PortalPickerOnUse;
        public static Synced<bool> CropsGrowAnywhere;
        public static Synced<string> ExtraCropBiomes;
        public static Synced<bool> BuildersLoadKilns;
        public static Synced<float> GuardRadius;
        public static Synced<float> GuardLeash;
        public static Synced<float> FeederRange;
        public static Synced<string> FeederLook;
        public static Synced<bool> CompanionUnstuck;
        public static Synced<float> CompanionRetreatHealth;
        public static Synced<bool> CompanionSmartFight;
        public static Synced<float> CompanionFoodDurationMultiplier;
        public static Synced<bool> CompanionLevelsEnabled;
        public static Synced<float> CompanionXpMultiplier;
        public static Synced<int> CompanionMaxLevel;
        public static Synced<bool> CompanionGearByLevel;
        public static Synced<bool> CompanionKeepLevels;
        public static Synced<bool> CompanionKeepGear;
        public static Synced<bool> CompanionNameFilter;
        public static Synced<int> CompanionDeathXpLoss;
        public static Synced<bool> CompanionJobs;
        public static Synced<int> CookStockTarget;
        public static Synced<bool> CookOrders;
        public static Synced<bool> AlchemistJob;
        public static Synced<bool> GuardPatrols;
        public static Synced<int> GuardWatchSeconds;
        public static Synced<bool> GathererCarts;
        public static Synced<bool> CompanionCrew;
        /// <summary>
        /// The build camera's key is declared here, well away from BuildCameraAllowed and its other
        /// settings further up; where a field is declared has no effect on how it behaves.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> BuildCameraKey;
        public static ConfigEntry<KeyboardShortcut> QuickStackKey;
        public static PlayerOption<bool> QuickStackOnlyWhenOpen;
        public static PlayerOption<bool> QuickStackHotbar;
        public static ConfigEntry<KeyboardShortcut> SortKey;
        public static Synced<bool> FavouriteItems;
        public static ConfigEntry<KeyboardShortcut> FavouriteItemKey;
        public static ConfigEntry<KeyboardShortcut> EnchantRerollKey;
        public static ConfigEntry<KeyboardShortcut> EnchantRaiseKey;
        public static ConfigEntry<KeyboardShortcut> EnchantCleanseKey;
        public static ConfigEntry<KeyboardShortcut> EnchantFocusKey;

        public static Synced<bool> Transmog;
        public static ConfigEntry<KeyboardShortcut> TransmogKey;
        public static Synced<bool> TransmogOnlyForAllies;
        public static Synced<bool> WeaponTransmog;
        /// <summary>
        /// Same allowed-flag and per-player-choice pairing as the sea serpent alert, with the slot
        /// options after it also stored per player.
        /// </summary>
        public static Synced<bool> EquipmentAndQuickSlotsAllowed;
        public static PlayerOption<bool> EquipmentAndQuickSlots;
        public static PlayerOption<int> FoodSlots;
        public static PlayerOption<bool> AmmoSlot;
        public static PlayerOption<bool> QuickSlotsAnyItem;
        public static ConfigEntry<KeyboardShortcut> QuickFood1Key;
        public static ConfigEntry<KeyboardShortcut> QuickFood2Key;
        public static ConfigEntry<KeyboardShortcut> QuickFood3Key;

        public static Synced<bool> CopyMapTableMarkers;
        public static PlayerOption<bool> TakeOthersMapTableMarkers;

        // Inventory features.
        public static Synced<bool> TrashItems;
        public static ConfigEntry<KeyboardShortcut> TrashItemKey;
        public static ConfigEntry<KeyboardShortcut> RecycleItemKey;
        public static Synced<bool> RecyclingEnabled;
        public static Synced<float> RecycleReturn;
        public static ConfigEntry<KeyboardShortcut> StoreAllKey;
        public static ConfigEntry<KeyboardShortcut> RestockKey;
        public static PlayerOption<int> RestockAmmoTo;
        public static PlayerOption<int> RestockFoodTo;
        public static PlayerOption<bool> RestockOnlyFavourites;
        public static PlayerOption<string> SortBy;
        public static PlayerOption<bool> StorageButtons;
        public static Synced<bool> TrashRecycles;
        public static Synced<bool> HouseChests;
        public static ConfigEntry<KeyboardShortcut> TidyHouseKey;
        public static Synced<bool> ChestsPassToNeighbours;
        /// <summary>
        /// An int, unlike most multipliers here, so only whole multiples can be stored: 3 triples
        /// the yield, and a value such as 1.5 cannot be held.
        /// </summary>
        public static Synced<int> ObliteratorYieldMultiplier;
        public static Synced<string> ObliteratorPassiveMode;
        public static Synced<string> ObliteratorPassiveItems;
        public static Synced<float> ObliteratorShrineRange;
        public static Synced<bool> ServerLeaderboard;
        public static ConfigEntry<KeyboardShortcut> LeaderboardKey;
        public static ConfigEntry<bool> HudLayoutEnabled;
        public static ConfigEntry<KeyboardShortcut> HudLayoutKey;
        public static ConfigEntry<bool> HudLayoutSnap;
        public static ConfigEntry<KeyboardShortcut> UpgradeTreeKey;
        public static ConfigEntry<KeyboardShortcut> DiplomacyKey;
        public static PlayerOption<bool> RadialMenuPage;
        public static ConfigEntry<float> PanelScaleSetting;
        public static ConfigEntry<float> HudBarLongest;
        public static ConfigEntry<string> RadialMenuExtras;
        public static Synced<string> RadialMenuAllowedMethods;
        /// <summary>
        /// Stored as a plain ConfigEntry&lt;string&gt; in the local settings file, not as a Synced
        /// value.
        /// </summary>
        public static ConfigEntry<string> DiscordWebhookUrl;
        public static ConfigEntry<bool> DiscordJoins;
        public static ConfigEntry<bool> DiscordBosses;
        public static ConfigEntry<bool> DiscordDeaths;
        public static ConfigEntry<bool> DiscordMilestones;
        public static ConfigEntry<int> DiscordOnlineMinutes;
        public static ConfigEntry<string> DiscordServerName;
        /// <summary>
        /// Internal, unlike the other section names, so code anywhere in the assembly can build the
        /// same section and key pair; the leading 9 places this section after "8 - Containers" in
        /// the sorted file.
        /// </summary>
        internal const string SecDiscord = "9 - Discord";
        /// <summary>
        /// Together with SecDiscord this key forms the BepInEx definition of the webhook entry;
        /// renaming either leaves a value saved under the old pair orphaned, and the new pair
        /// starts from its default.
        /// </summary>
        internal const string WebhookKey = "Discord webhook URL";
        /// <summary>
        /// FileSystemWatcher raises its events on thread-pool threads rather than on the Unity main
        /// thread, and a single save of a file can raise several Changed events.
        /// </summary>
        private FileSystemWatcher _configWatcher;
        /// <summary>
        /// volatile makes each read see the latest write from another thread, but a test followed
        /// by a clear is two separate steps, so a write that lands between them can be lost.
        /// </summary>
        private volatile bool _configDirty;
        /// <summary>
        /// Not volatile, unlike _configDirty, so the language gives no promise that a write made on
        /// another thread is seen here promptly.
        /// </summary>
        private bool _settingsDirty;
        private bool _rememberOwnSave;
        private bool _unsavedDirty;
        private float _unsavedDue;
        // The unsaved-settings notice is only worth saying once.
        private bool _toldUnsaved;
        private bool _lockDirty;
        /// <summary>
        /// Stored as a float, which keeps about seven significant digits: at 100000 its smallest
        /// step is about 0.008, which still resolves the one-unit LockQuiet span without rounding
        /// it away.
        /// </summary>
        private float _lockDue;
        private const float LockQuiet = 1.0f;
        /// <summary>
        /// C# does not allow volatile on a long, and on 32-bit runtimes reads and writes of a
        /// 64-bit value are not guaranteed to be atomic.
        /// </summary>
        private long _configChangedTicks;
        /// <summary>
        /// A DateTime that was never assigned is DateTime.MinValue, so any real file write time
        /// compares as later than it on the first check.
        /// </summary>
        private DateTime _configSeenWrite;
        /// <summary>
        /// Starts at 0, so any non-negative time compared against it already counts as reached.
        /// </summary>
        private float _nextConfigPoll;

        // True between starting a rebuild and surfacing its results.
        private bool _reloading;

        // Differences noted during a rebuild.
        private int _reloadChanges;

        private QolConfig _qolConfig;
        /// <summary>
        /// Static, unlike the instance field _harmony, so it outlives any single plugin object and
        /// is shared by all of them.
        /// </summary>
        private static Harmony _lateHarmony;
        private int _polling;
        /// <summary>
        /// A string reference is written in one atomic step and a string cannot change after it is
        /// created, so a reader sees either the old message or the whole new one, and volatile
        /// makes the new one visible promptly.
        /// </summary>
        private volatile string _pollTrouble;
        private static bool _timed;
        private static string[] _tickNames;
        /// <summary>
        /// This name and the time on the next line describe one tick together; updating one without
        /// the other leaves them describing different ticks.
        /// </summary>
        private static string _slowestTick;
        /// <summary>
        /// A double keeps the fractional part of a measurement that an integer field would drop.
        /// </summary>
        private static double _slowestMs;
        /// <summary>
        /// Plugin derives from MonoBehaviour through BaseUnityPlugin, so after Unity destroys the
        /// instance this static field still holds the object, yet Unity's == operator reports it
        /// equal to null. Because the field is static, it also keeps the managed object reachable
        /// until it is cleared.
        /// </summary>
        private static Plugin _watching;
    }
}
