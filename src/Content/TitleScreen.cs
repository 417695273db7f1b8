/*
 * The title screen's dressing for the day: in the Yule weeks, with Yule title screen on, the Yule
 * pieces stand on the menu. ForcedDate makes it act on another day than today; Rebuild takes the
 * old dressing off the menu and puts on what the day calls for.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CysaRa.Content
{
    internal static class TitleScreen
    {
        private const string Dressing = "MP_TitleDressing";

        /// <summary>
        /// The day the title screen acts on instead of today; null for today.
        /// </summary>
        internal static DateTime? ForcedDate;

        /// <summary>
        /// Whether the title screen shows Yule: the setting on, and the day from 15 December to 6
        /// January.
        /// </summary>
        internal static bool YuleNow
        {
            get
            {
                var day = ForcedDate ?? DateTime.Now;
                var season = (day.Month == 12 && day.Day >= 15) || (day.Month == 1 && day.Day <= 6);
                return season && Plugin.YuleTitleScreen != null && Plugin.YuleTitleScreen.Value;
            }
        }

        /// <summary>
        /// Takes the earlier dressing off the menu and dresses it for the day.
        /// </summary>
        internal static void Rebuild(FejdStartup menu)
        {
            if (menu == null)
            {
                return;
            }
            var old = menu.transform.Find(Dressing);
            if (old != null)
            {
                Object.Destroy(old.gameObject);
            }
            YuleBoard.Found = "not found";
            if (!YuleNow)
            {
                return;
            }
            var dressing = new GameObject(Dressing);
            dressing.transform.SetParent(menu.transform, false);
            YuleBoard.Dress(dressing.transform);
        }
    }
}
