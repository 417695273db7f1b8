/*
 * Attaches a light, and at higher tiers drifting puffs and a foot glow, to the local player's hand
 * while a non-gear legend is held. A postfix on Player.Update calls Tick, which checks twice a
 * second and rebuilds the effect only when the legend or its tier changes, always dropping the old
 * object first. Spawn separately places a prefab effect at a point.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// A held legend earns a quiet light at the grip and, from the higher
    /// tiers, drifting puffs and a glow that follows the wielder's feet.
    /// Only the local player's own hand carries it.
    /// </summary>
    [HarmonyLib.HarmonyPatch]
    internal static class LegendPresence
    {
        internal static ConfigEntry<bool> Wanted;

        private static GameObject _aura;
        private static Legend _auraFor;
        private static float _nextCheck;
        private static float _nextHit;
        private static float _nextNova;
        private const float NovaRest = 1.5f;
        internal const float PresenceBright = 0.6f;
        internal const float PresenceReach = 1.5f;

        /// <summary>
        /// A missing config entry counts as enabled; LegendFx.Soft turns the effect off either way.
        /// </summary>
        private static bool On => (Wanted == null || Wanted.Value) && !LegendFx.Soft;

        /// <summary>
        /// Prefers the second tint, falls back to the first, then to a warm default when the legend
        /// or its tints are missing.
        /// </summary>
        internal static Color ColourOf(Legend legend)
        {
            if (legend?.Tints != null && legend.Tints.Length > 1) return legend.Tints[1];
            if (legend?.Tints != null && legend.Tints.Length > 0) return legend.Tints[0];
            return new Color(1f, 0.75f, 0.35f, 1f);
        }

        internal static void Spawn(string name, Vector3 at, float scale)
        {
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (prefab == null) return;
            // The distance passed to Calm grows with scale: at scale 1 it is 1.5 + 1.5 = 3.
            FxBurst.Calm(LegendFx.Show(prefab, at, Quaternion.identity, scale, 4f, FxNear.Push),
                PresenceReach + 1.5f * scale, PresenceBright, 1f);
        }

        private static readonly HarmonyLib.AccessTools.FieldRef<Player, VisEquipment> Vis =
            HarmonyLib.AccessTools.FieldRefAccess<Player, VisEquipment>("m_visEquipment");

        private static void Drop()
        {
            if (_aura != null) UnityEngine.Object.Destroy(_aura);
            _aura = null;
            _auraFor = null;
            _auraTier = -1;
        }

        private static int _auraTier = -1;

        internal static void Tick()
        {
            // Throttles the check to once every 0.5 seconds of game time.
            if (Time.time < _nextCheck) return;
            _nextCheck = Time.time + 0.5f;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData weapon = player != null && !player.IsDead() ? player.GetCurrentWeapon() : null;
            Legend held = weapon != null && On ? SupporterLegendaries.Of(weapon.m_shared) : null;
            if (held == null || held.Gear)
            {
                Drop();
                return;
            }

            int tier = LegendHeirloom.Tier(weapon);
            if (held == _auraFor && tier == _auraTier && _aura != null) return;
            Drop();
            // Tiers 0 and 1 get no effect, so the old one is dropped and nothing replaces it.
            if (tier < 2) return;

            VisEquipment equip = Vis(player);
            Transform hand = equip != null && equip.m_rightHand != null ? equip.m_rightHand : player.transform;
            // Blends the legend colour 40% toward light grey to soften it.
            Color c = Color.Lerp(ColourOf(held), new Color(0.8f, 0.8f, 0.8f), 0.4f);

            _aura = new GameObject("MP_LegendPresence");
            _aura.transform.SetParent(hand, false);
            _auraFor = held;
            _auraTier = tier;
            // t runs from 0.25 at tier 2 to 1 at tier 5; at tier 3 it is 0.5, giving lamp values
            // 1.6 and 0.175 and 4 + 2 × 3 = 10 puffs.
            float t = (tier - 1) / 4f;
            LanternLooks.Lamp(_aura.transform, Vector3.zero, c, 1.2f + 0.8f * t, 0.1f + 0.15f * t, true);
            if (tier >= 3) LanternLooks.Puffs(_aura.transform, new Vector3(0f, 0f, 0.4f), c, 0.9f, 0.015f + 0.008f * t,
                0.08f, 0.12f, 0.12f + 0.05f * t, 4 + 2 * tier, 2f + 3f * t, true);
            if (tier >= 5)
            {
                GameObject ground = new GameObject("MP_LegendPresenceGround");
                ground.transform.SetParent(_aura.transform, false);
                // The glow is set in world space at the feet and built while it hangs under the
                // player. It then returns under the aura so Drop destroys it too, while FollowFeet
                // keeps it at the feet.
                ground.transform.position = player.transform.position + Vector3.up * 0.1f;
                ground.transform.SetParent(player.transform, true);
                LanternLooks.Puffs(ground.transform, Vector3.zero, c, 1.6f, 0.020f, 0.05f, 0.15f, 0.7f, 12, 4f, true);
                LanternLooks.Lamp(ground.transform, Vector3.up * 0.5f, c, 2.5f, 0.15f, true);
                ground.transform.SetParent(_aura.transform, true);
                ground.AddComponent<FollowFeet>().Player = player;
            }
        }

        [HarmonyLib.HarmonyPostfix, HarmonyLib.HarmonyPatch(typeof(Player), "Update")]
        private static void Update(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            // A failure is logged at debug level and the aura dropped, so a half-built effect is
            // not left on the hand.
            try { Tick(); }
            catch (Exception e) { Plugin.Log.LogDebug($"Legend presence: {e.Message}"); Drop(); }
        }
    }

    internal sealed class FollowFeet : MonoBehaviour
    {
        internal Player Player;

        private void LateUpdate()
        {
            if (Player != null)
            {
                // Runs after movement each frame and resets rotation, so the glow stays upright
                // just above the ground whatever the hand does.
                transform.position = Player.transform.position + Vector3.up * 0.1f;
                transform.rotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// Data holder with no behaviour of its own here.
    /// </summary>
    internal sealed class LegendHome
    {
        internal string Id = "";
        internal Vector3 At;
        internal string Prefab = "";
        internal float Reach;
        internal bool Chest;
        internal Heightmap.Biome Land;
        internal int Quarter;
        internal int Band;
        internal string Source = "";
        internal int Stars;
    }
}
