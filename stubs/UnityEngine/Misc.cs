// Stand-in for UnityEngine: Debug (console log), Application, SystemInfo, GUIUtility, ColorUtility, LayerMask and attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored here, while Unity uses it to highlight that object when
        /// the console entry is selected in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Application.Dispatch(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
            Console.Out.WriteLine("[Exception] " + exception);
            Console.Out.Flush();
        }

        // Writes the message to the console with its level in front, and tells Application's log listeners.
        static void Write(LogType type, object message)
        {
            string msg = message == null ? "Null" : message.ToString();
            Application.Dispatch(msg, CallerStack(), type);
            Console.Out.WriteLine((type == LogType.Warning ? "[Warning] " : type == LogType.Error ? "[Error] " : "[Log] ") + msg);
            Console.Out.Flush();
        }

        // The managed stack of the code that logged, without the engine's own frames (as Unity gives it).
        static string CallerStack()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var f in new System.Diagnostics.StackTrace(2, false).GetFrames() ?? new System.Diagnostics.StackFrame[0])
            {
                var m = f.GetMethod();
                if (m == null || m.DeclaringType == null || m.DeclaringType.Assembly == typeof(Debug).Assembly) continue;
                sb.Append(m.DeclaringType.FullName).Append(':').Append(m.Name).Append("()\n");
            }
            return sb.ToString();
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Dispatch(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        // Beside the game program.
        public static string persistentDataPath { get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "persistent"); } }

        // As in Unity: true when the program was started with -batchmode.
        public static bool isBatchMode { get { return Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0; } }
    }

    public static class SystemInfo
    {
        // As in Unity, a player started with -nographics has no graphics device.
        public static Rendering.GraphicsDeviceType graphicsDeviceType
        {
            get
            {
                // Any run without -nographics reports OpenGLCore here, while Unity reports the
                // graphics API actually in use.
                return Array.IndexOf(Environment.GetCommandLineArgs(), "-nographics") >= 0
                    ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.OpenGLCore;
            }
        }
    }

    /// <summary>
    /// Text set here never reaches the system clipboard, unlike Unity, whose systemCopyBuffer reads
    /// and writes the operating system's clipboard.
    /// </summary>
    public static class GUIUtility
    {
        // The clipboard, kept in memory.
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, Color> named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", Color.red }, { "cyan", Color.cyan }, { "blue", Color.blue }, { "darkblue", new Color(0f, 0f, 0.627f) },
            { "lightblue", new Color(0.678f, 0.847f, 0.902f) }, { "purple", new Color(0.502f, 0f, 0.502f) }, { "yellow", new Color(1f, 1f, 0f) },
            { "lime", new Color(0f, 1f, 0f) }, { "fuchsia", Color.magenta }, { "magenta", Color.magenta }, { "white", Color.white },
            { "silver", new Color(0.753f, 0.753f, 0.753f) }, { "grey", new Color(0.502f, 0.502f, 0.502f) }, { "gray", new Color(0.502f, 0.502f, 0.502f) },
            { "black", Color.black }, { "orange", new Color(1f, 0.647f, 0f) }, { "brown", new Color(0.647f, 0.165f, 0.165f) },
            { "maroon", new Color(0.502f, 0f, 0f) }, { "green", new Color(0f, 0.502f, 0f) }, { "olive", new Color(0.502f, 0.502f, 0f) },
            { "navy", new Color(0f, 0f, 0.502f) }, { "teal", new Color(0f, 0.502f, 0.502f) }, { "aqua", Color.cyan }
        };

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.white;
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') return named.TryGetValue(htmlString, out color);
            string h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char ch in h) sb.Append(ch).Append(ch);
                h = sb.ToString();
            }
            if (h.Length != 6 && h.Length != 8) return false;
            uint v;
            if (!uint.TryParse(h, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out v)) return false;
            if (h.Length == 6) v = v << 8 | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        static readonly string[] names = new string[32];

        static LayerMask()
        {
            // The game's layer table.
            string[] table =
            {
                "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character",
                "piece", "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost",
                "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker", "pathblocker", "viewblock",
                "character_net", "character_noenv", "vehicle", "", "", "smoke"
            };
            // Layer names are fixed by this table, while Unity reads them from the project's tag
            // and layer settings.
            for (int i = 0; i < 32; i++) names[i] = table[i];
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
                if (names[i].Length > 0 && names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    // ---- attributes ----

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.SceneManagement
{
    // One scene, the one the game runs in (src only names the namespace).
    public struct Scene
    {
        /// <summary>
        /// This is always "main" here, whereas Unity gives the name of the scene that is actually
        /// loaded.
        /// </summary>
        public string name { get { return "main"; } }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(); }
    }
}
