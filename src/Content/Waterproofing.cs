/*
 * Waterproofing and rain wear: the settings its binder assigns, and whether rain wear is held off a
 * piece. Rain wear is held everywhere with Buildings decay in the rain off; with it on, only when
 * there is wear to hold and the piece is one Rain spares these pieces names.
 */
using System;
using System.Linq;
using BepInEx.Configuration;

namespace CysaRa.Content
{
    internal static class Waterproofing
    {
        internal static Synced<string> RainSpares;
        internal static Synced<bool> FiresKeepRainOff;
        internal static Synced<bool> DryDocks;

        /// <summary>
        /// True when the rain must not wear the piece: rain is how wet it is, wear what the rain
        /// would take.
        /// </summary>
        internal static bool HoldRain(WearNTear piece, float rain, float wear)
        {
            if (!RainDecays())
            {
                return true;
            }
            if (rain <= 0f || wear <= 0f || piece == null)
            {
                return false;
            }
            return Spared(piece.gameObject.name);
        }

        /// <summary>
        /// Buildings decay in the rain; the game's own way, on, while the setting is not there.
        /// </summary>
        private static bool RainDecays()
        {
            if (Plugin.Settings == null)
            {
                return true;
            }
            foreach (var d in Plugin.Settings.Keys.ToList())
            {
                if (d.Key == "Buildings decay in the rain" && Plugin.Settings[d] is ConfigEntry<bool> on)
                {
                    return on.Value;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether Rain spares these pieces names the piece, by a material word in its name or by
        /// its prefab name.
        /// </summary>
        private static bool Spared(string name)
        {
            var text = RainSpares != null ? RainSpares.Value : "";
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            var prefab = name.Replace("(Clone)", "").Trim();
            foreach (var part in text.Split(','))
            {
                var word = part.Trim();
                if (word.Length > 0 && prefab.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
