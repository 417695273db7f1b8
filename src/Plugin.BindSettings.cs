/*
 * Binds every setting at the start: the add-on's own settings about its settings file, its log
 * and multiplayer first, then each group's binder in the Plugin files, Plugin.Panels and
 * Plugin.Survival included. Which of them land in the real settings file is up to QolConfig and the
 * settings list.
 */
using BepInEx;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        void BindSettings()
        {
            BindCore();
            BindWorldPack();
            BindPackDoors();
            BindPackWorld();
            BindPackMap();
            BindPackWards();
            BindQolChests();
            BindPackCollectors();
            BindPackSkills();
            BindPackHearth();
            BindPackAccess();
            BindPackHall();
            BindPackBuildGuard();
            BindPackRuneWater();
            BindPackRunes();
            BindPackIncubator();
            BindPackRuneAir();
            BindPackHallow();
            BindPackRuneEmit();
            BindPackAutobuild();
            BindPackWorldTools();
            BindPackStability();
            BindPackAudulfr();
            BindPackItemSafe();
            BindPackUltrahand();
            BindPackOrphans();
            BindPackTraits();
            BindQolPanels();
            BindQolSurvival();
            BindQolTree();
        }

        /// <summary>
        /// The settings about the settings themselves: the log, how updates add settings, and what a
        /// server decides for its players.
        /// </summary>
        void BindCore()
        {
            DetailedLog = Cfg.Bind(SecQoL, "Detailed log", false,
                "Writes every detail line to the log, where otherwise each is written once, and notes any part of " +
                "CysaRa QoL that takes long on a frame. Turn it on to look into a problem, and off again after. " +
                "Only for you.");
            NewSettingsStartOff = Bind(SecQoL, "Settings added by updates start off", false,
                "When an update brings new server settings, they are written into the settings file at the game's " +
                "own value instead of their defaults, so an update never changes how your world plays until you " +
                "switch something on. Off, new settings start at their defaults. This is a server setting.");
            ServerControlsPlayerOptions = Bind(SecQoL, "Server controls player options", false,
                "While players are connected, the server's values are used for their player options too, the " +
                "settings that are otherwise each player's own, except the ones named in Players choose for " +
                "themselves. Off, every player keeps their own. This is a server setting.");
            PlayersChooseTheirOwn = Bind(SecQoL, "Players choose for themselves", "",
                "The player options each player keeps their own values for while Server controls player options " +
                "is on, by name, split with commas, like Say what crafting took from chests, Skip the Valkyrie " +
                "ride. All names every one a player may choose, except the brightness, glow and ore marking ones, " +
                "which have to be named one by one. Empty: the server decides them all. This is a server setting.");
        }
    }
}
