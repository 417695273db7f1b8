// Stand-in for BepInEx.Configuration: turns setting values into the text of the .cfg file and back.
// Numbers are written and read in the invariant culture; text has its backslashes, line breaks and
// tabs escaped so that it stays on one line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Looks up a writer or reader by the setting's exact type; enums are handled apart, written by
    /// name with ToString and read back with case ignored.
    /// </summary>
    public static class TomlTypeConverter
    {
        /// <summary>
        /// Covers fewer types than BepInEx, which also converts byte, short, uint, ulong, decimal
        /// and others. Here those types make CanConvert false, and ConvertToString and
        /// ConvertToValue throw InvalidOperationException for them.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, string>> Writers = new Dictionary<Type, Func<object, string>>
        {
            { typeof(string), o => Escape((string)o) },
            { typeof(bool), o => ((bool)o).ToString().ToLowerInvariant() },
            { typeof(int), o => ((int)o).ToString(CultureInfo.InvariantCulture) },
            { typeof(long), o => ((long)o).ToString(CultureInfo.InvariantCulture) },
            { typeof(float), o => ((float)o).ToString(CultureInfo.InvariantCulture) },
            { typeof(double), o => ((double)o).ToString(CultureInfo.InvariantCulture) },
            { typeof(KeyboardShortcut), o => ((KeyboardShortcut)o).Serialize() }
        };

        private static readonly Dictionary<Type, Func<string, object>> Readers = new Dictionary<Type, Func<string, object>>
        {
            { typeof(string), s => Unescape(s) },
            { typeof(bool), s => bool.Parse(s) },
            { typeof(int), s => int.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(long), s => long.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(float), s => float.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(double), s => double.Parse(s, CultureInfo.InvariantCulture) },
            { typeof(KeyboardShortcut), s => KeyboardShortcut.Deserialize(s) }
        };

        public static bool CanConvert(Type type)
        {
            return type.IsEnum || Writers.ContainsKey(type);
        }

        public static IEnumerable<Type> GetSupportedTypes()
        {
            return Writers.Keys;
        }

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType.IsEnum) return value.ToString();
            Func<object, string> writer;
            if (!Writers.TryGetValue(valueType, out writer))
                throw new InvalidOperationException("Cannot convert from type " + valueType);
            return writer(value);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            Func<string, object> reader;
            if (!Readers.TryGetValue(valueType, out reader))
                throw new InvalidOperationException("Cannot convert to type " + valueType.Name);
            return reader(value);
        }

        public static T ConvertToValue<T>(string value)
        {
            return (T)ConvertToValue(value, typeof(T));
        }

        public static string ConvertToString<T>(T value)
        {
            return ConvertToString(value, typeof(T));
        }

        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var sb = new StringBuilder(text.Length + 2);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\\"); break;
                    case '\n': sb.Append(@"\n"); break;
                    case '\r': sb.Append(@"\r"); break;
                    case '\t': sb.Append(@"\t"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i == text.Length - 1)
                {
                    sb.Append(c);
                    continue;
                }
                char next = text[++i];
                switch (next)
                {
                    case '\\': sb.Append('\\'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    // Not an escape: the backslash stays, as in a Windows path typed by hand.
                    default: sb.Append('\\').Append(next); break;
                }
            }
            return sb.ToString();
        }
    }
}
