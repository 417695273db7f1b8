// Stand-in for BepInEx: the folders the loader works in. Chainloader.Start sets them.
namespace BepInEx
{
    public static class Paths
    {
        /// <summary>The game's folder, the one that holds the game program.</summary>
        public static string GameRootPath { get; set; }

        /// <summary>The game program's own file.</summary>
        public static string ExecutablePath { get; set; }

        /// <summary>GameRootPath/BepInEx: LogOutput.log is written here.</summary>
        public static string BepInExRootPath { get; set; }

        /// <summary>BepInEx/config: every plug-in's .cfg file.</summary>
        public static string ConfigPath { get; set; }

        /// <summary>BepInEx/plugins: the plug-in dlls the loader starts.</summary>
        public static string PluginPath { get; set; }
    }
}
