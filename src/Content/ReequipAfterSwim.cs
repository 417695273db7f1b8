/*
 * Gives the local player back the tools the water put away once they are out of the water and
 * settled. A Harmony prefix on the swimming update notes the right and left hand items, and the
 * time, on every deep-water frame. A postfix on the player's update then checks each frame whether
 * it is a good moment to put those items back. The two patches share only the static fields below:
 * the noted items and the last deep-water time. Each patch catches its own exceptions and logs the
 * first one only, so a failure never stops the game's own update.
 */
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    // Dive off the longship and when you climb back in your hands are empty.
    //
    // Swimming puts away what you hold and nothing takes it out again, so the axe sits
    // in your bag after the swim. What you had is noted while you are in deep water and
    // put back once you are out and settled.
    [HarmonyPatch]
    internal static class ReequipAfterSwim
    {
        /// <summary>
        /// How long, in seconds, after the last deep-water moment your tools wait before
        /// they go back. <see cref="Character.IsSwimming"/> and
        /// <see cref="Character.IsOnGround"/> do not settle on the very frame you climb
        /// out, and without this the axe flickers out and back.
        /// </summary>
        private const float Settle = 0.5f;

        /// <summary>
        /// Null until the setting is bound; On reads null as off.
        /// </summary>
        internal static Synced<bool> Enabled;

        // What you had when the water took it. Null when there was nothing.
        private static ItemDrop.ItemData _right;

        /// <summary>
        /// The left-hand counterpart of _right, cleared the same way.
        /// </summary>
        private static ItemDrop.ItemData _left;

        /// <summary>
        /// Time.time of the most recent frame spent swimming off the ground. It starts at 0, so the
        /// settle wait has long passed before the first swim.
        /// </summary>
        private static float _lastDeep;

        /// <summary>
        /// Each patch has its own flag, so a failure in one still gets logged even after the other
        /// has failed.
        /// </summary>
        private static bool _rememberFailed;
        private static bool _restoreFailed;

        internal static bool On => Enabled?.Value == true;

        /// <summary>
        /// Clears only the noted items; _lastDeep is left as it is, because the next deep-water
        /// frame overwrites it anyway.
        /// </summary>
        private static void Forget()
        {
            _right = null;
            _left = null;
        }

        /// <summary>
        /// A prefix, so it runs before the game's own swimming step on the same frame and can see
        /// what is still in the hands.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Character), "UpdateSwimming")]
        private static void WaterTakesThem(Character __instance)
        {
            try
            {
                // Other characters run this update too; only the local player's hands are tracked.
                if (__instance == null || __instance != Player.m_localPlayer)
                {
                    return;
                }

                // Deep water means swimming with no ground underfoot; wading with ground contact
                // is not counted and does not delay the return.
                if (!(__instance is Player player) || !player.IsSwimming() || player.IsOnGround())
                {
                    return;
                }

                _lastDeep = Time.time;

                // The time is noted even when the setting is off; the hands only when
                // it is on.
                if (!On || player.IsDead())
                {
                    return;
                }

                // Only a held item overwrites what was noted. Once swimming has emptied the hands,
                // later frames leave the earlier note alone: the axe noted on frame 1 is still
                // noted on frame 2, when the hands are already empty.
                if (player.RightItem != null)
                {
                    _right = player.RightItem;
                }

                if (player.LeftItem != null)
                {
                    _left = player.LeftItem;
                }
            }
            catch (System.Exception e)
            {
                if (!_rememberFailed)
                {
                    _rememberFailed = true;
                    Plugin.Log.LogError("Re-equip after swimming could not note what the water took. The game carries on, and this is only logged once. " + e);
                }
            }
        }

        /// <summary>
        /// Registered once, when the class is first used; each frame's time is added to it.
        /// </summary>
        private static readonly int HandsBackTiming = Timing.Part("Re-equip after swimming after Player.Update");

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void HandsBackOnShore(Player __instance)
        {
            // Taken before the try, so the finally block can add the elapsed time even when
            // Restore throws.
            long started = Timing.Begin();
            try
            {
                Restore(__instance);
            }
            catch (System.Exception e)
            {
                if (!_restoreFailed)
                {
                    _restoreFailed = true;
                    Plugin.Log.LogError("Re-equip after swimming could not give your hands back. The game carries on, and this is only logged once. " + e);
                }
            }
            finally
            {
                Timing.Add(HandsBackTiming, started);
            }
        }

        /// <summary>
        /// A run of early returns. The ones that call Forget give up for good; the rest keep the
        /// note, and the same check runs again on the next frame.
        /// </summary>
        private static void Restore(Player player)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            if (!On)
            {
                // Do not remember for next time. Switching the setting off mid swim and
                // on again before you climb out would bring the axe back to a character
                // that has not asked.
                Forget();
                return;
            }

            // Nothing is noted, which is the usual case, so every later check is skipped.
            if (_right == null && _left == null)
            {
                return;
            }

            // Dead or teleporting: what was noted belongs to a swim that is over.
            if (player.IsDead() || player.IsTeleporting())
            {
                Forget();
                return;
            }

            // Something else changed your hands while you were under, and that stands.
            if (player.RightItem != null)
            {
                _right = null;
            }

            if (player.LeftItem != null)
            {
                _left = null;
            }

            if (_right == null && _left == null)
            {
                return;
            }

            // Still in deep water: the note is kept, and the prefix keeps refreshing _lastDeep.
            if (player.IsSwimming() && !player.IsOnGround())
            {
                return;
            }

            // Still settling, or the very frame you climbed out.
            if (Time.time - _lastDeep < Settle)
            {
                return;
            }

            // Put them back only when nothing is under way that it would disturb.
            if (player.InAttack() || player.InDodge() || player.IsAttached() || player.InBed() || player.InPlaceMode())
            {
                return;
            }

            // Not while at a crafting station.
            if (player.GetCurrentCraftingStation() != null)
            {
                return;
            }

            Inventory inventory = player.GetInventory();
            if (inventory == null)
            {
                Forget();
                return;
            }

            // PutBack returns null when the hand is done or can no longer be restored, and returns
            // the item when it should be tried again, so each field keeps only what is still owed.
            _right = PutBack(player, inventory, _right);
            _left = PutBack(player, inventory, _left);
        }

        /// <summary>
        /// Returns null to stop trying and the item itself to retry on a later frame.
        /// </summary>
        private static ItemDrop.ItemData PutBack(Player player, Inventory inventory, ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null || !item.IsEquipable())
            {
                return null;
            }

            // Only from this bag.
            if (!inventory.ContainsItem(item))
            {
                return null;
            }

            // Already equipped, for instance because the other hand's call put it on, so there is
            // nothing left to do.
            if (player.IsItemEquiped(item))
            {
                return null;
            }

            // Broken while you were under.
            if (item.m_shared.m_useDurability && item.m_durability <= 0f)
            {
                return null;
            }

            // EquipItem says whether it went on; what did not stays remembered and is
            // tried again.
            return player.EquipItem(item, true) ? null : item;
        }
    }
}
