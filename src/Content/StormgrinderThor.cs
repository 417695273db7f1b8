/*
 * Turns a held attack button into either a storm call or, when a wrath exists and the charge bar
 * is ready, a charged wrath release. Tick runs once per frame: it reads the local player's weapon,
 * looks up its legend's storm_call and thunder_wrath states, and adds up hold time in _pressed.
 * _tried latches after one attempt so each hold fires at most once, and it clears whenever the
 * button is up.
 */
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Holding attack calls the storm down on Thor's hammer.
    /// </summary>
    internal static class StormgrinderThor
    {
        private static float _pressed;
        private static bool _told;

        internal const string ThunderTail = "_Thunder";

        internal static void Tick()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            Legend legend = weapon == null ? null : SupporterLegendaries.Of(weapon);
            StormCall call = LegendLibrary.StateOf<StormCall>(legend, "storm_call");
            ThunderWrath wrath = LegendLibrary.StateOf<ThunderWrath>(legend, "thunder_wrath");

            bool attacking = Keys.Button("Attack") || Keys.Button("JoyAttack");
            // Any blocking condition resets the timer, and _tried copies the button, so a hold
            // that began while blocked must be released before it can count.
            if (call == null || LegendKit.Busy(player) || ThunderWrath.Raging
                || ReturningThrow.IsOut(weapon))
            {
                _pressed = 0f;
                _tried = attacking;
                _told = false;
                return;
            }
            if (!attacking)
            {
                _pressed = 0f;
                _tried = false;
                _told = false;
                return;
            }
            if (_tried) return;
            WorthRule worthy = WorthyLift.RuleOf(weapon);
            // While a worth rule is not lifted the timer does not grow, so the hold counts only
            // from the moment it is lifted.
            if (worthy != null && !WorthyLift.Lifted(worthy, weapon)) return;

            _pressed += Time.deltaTime;
            // The wrath wins whenever the charge is ready, and its own hold replaces the call's;
            // with wrath.Hold 1.5 and call.Hold 0.8, a full bar needs 1.5 s of holding.
            bool loosing = wrath != null && LegendCharge.Ready;
            float hold = loosing ? wrath.Hold : call.Hold;
            if (_pressed < hold) return;

            // Latched before acting, so a throw inside Loose or Call still uses up this hold.
            _tried = true;
            try
            {
                if (loosing)
                {
                    // The charge is spent only when Loose reports success, and a failed release
                    // does not fall back to a storm call.
                    if (wrath.Loose(player, weapon, call))
                    {
                        LegendCharge.Spend();
                        LegendHold.Loosed(weapon.m_dropPrefab != null
                            ? weapon.m_dropPrefab.name : "Stormgrinder", true);
                    }
                    return;
                }
                call.Call(player, weapon);
            }
            catch (System.Exception ex)
            {
                LegendKit.Warn("the storm would not come", ex);
            }
        }

        /// <summary>
        /// Starts true, so a button already held when ticking begins is ignored until it is
        /// released.
        /// </summary>
        private static bool _tried = true;
    }
}
