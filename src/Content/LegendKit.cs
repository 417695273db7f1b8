/*
 * Small things every legendary power does: tells whether the wielder is free to call on a power,
 * speaks to the wielder, warns in the log when a power fails, and rolls a power's damage from the
 * item's might.
 */
using System;

namespace CysaRa.Content
{
    internal static class LegendKit
    {
        // In no state to call on a power: dead, away at a menu, the console or the chat, asleep,
        // sitting on something, or building.
        internal static bool Busy(Player player)
        {
            return player == null || player.IsDead() || player.IsSleeping() || player.IsAttached() || player.InPlaceMode()
                || player.IsTeleporting() || Ui.Busy() || Console.IsVisible()
                || (Chat.instance != null && Chat.instance.HasFocus());
        }

        // A line in the corner for the wielder.
        internal static void Say(Player player, string key, params object[] args)
        {
            if (player != null) player.Message(MessageHud.MessageType.TopLeft, Loc.T(key, args));
        }

        // A line in the middle of the wielder's view.
        internal static void Shout(Player player, string key, params object[] args)
        {
            if (player != null) player.Message(MessageHud.MessageType.Center, Loc.T(key, args));
        }

        internal static void Warn(string what, Exception e)
        {
            Plugin.Log.LogWarning("Supporter legendaries: " + what + ", so the power did nothing this time. "
                + "Everything else is unaffected. " + e.Message);
        }

        // A power's damage: the item's might times the power's share, in whole points.
        internal static float Roll(Player player, ItemDrop.ItemData item, float share)
        {
            if (player == null || item == null) return 0f;
            return UnityEngine.Mathf.Round(StormwingPowers.Might(item) * share);
        }
    }
}
