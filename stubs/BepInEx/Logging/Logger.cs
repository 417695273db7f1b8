// Stand-in for BepInEx.Logging: where every log line ends up. A line is printed to the console as
// "[Level  :    Source] text", as BepInEx does, and written to LogOutput.log in Paths.BepInExRootPath
// once that folder is known.
using System;
using System.IO;
using System.Text;

namespace BepInEx.Logging
{
    public static class Logger
    {
        private static readonly object Gate = new object();
        private static StreamWriter _file;
        private static string _filePath;

        /// <summary>The loader's own log.</summary>
        internal static readonly ManualLogSource Own = new ManualLogSource("BepInEx");

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }

        internal static void Write(LogLevel level, string source, object data)
        {
            string line = string.Format("[{0,-7}:{1,10}] {2}", Name(level), source, data);
            lock (Gate)
            {
                Console.WriteLine(line);
                string path = LogPath();
                if (path == null) return;
                if (_file == null || _filePath != path) Open(path, FileMode.Append);
                _file.WriteLine(line);
            }
        }

        /// <summary>Starts LogOutput.log afresh, as each start of the game does.</summary>
        internal static void NewFile()
        {
            lock (Gate)
            {
                string path = LogPath();
                if (path != null) Open(path, FileMode.Create);
            }
        }

        private static string LogPath()
        {
            return Paths.BepInExRootPath == null ? null : Path.Combine(Paths.BepInExRootPath, "LogOutput.log");
        }

        private static void Open(string path, FileMode mode)
        {
            _file?.Dispose();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _file = new StreamWriter(new FileStream(path, mode, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false)) { AutoFlush = true };
            _filePath = path;
        }

        private static string Name(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Fatal: return "Fatal";
                case LogLevel.Error: return "Error";
                case LogLevel.Warning: return "Warning";
                case LogLevel.Message: return "Message";
                case LogLevel.Info: return "Info";
                case LogLevel.Debug: return "Debug";
                default: return level.ToString();
            }
        }
    }
}
