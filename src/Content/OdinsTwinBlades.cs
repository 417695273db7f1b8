/*
 * The strikes the legendary powers deal, shared by them: an effect shown at a point, the foes
 * around a point, one hit on a foe as the wielder's own, and a status laid on a foe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class OdinsTwinBlades
    {
        // The game's effect of that name at a point, for a few seconds.
        internal static GameObject Show(string name, Vector3 at, float scale)
        {
            GameObject prefab = string.IsNullOrEmpty(name) ? null : Jotunn.Managers.PrefabManager.Instance.GetPrefab(name);
            return LegendFx.Show(prefab, at, Quaternion.identity, scale, Linger, FxNear.Push);
        }

        // Adds to foes every foe of the player within radius of the point.
        internal static void Around(Player player, Vector3 at, float radius, List<Character> foes)
        {
            foreach (Character who in Character.GetAllCharacters())
            {
                if (!LegendPowers.Foe(player, who)) continue;
                if ((who.transform.position - at).sqrMagnitude <= radius * radius) foes.Add(who);
            }
        }

        // One hit on the foe, as the player's own with the item, pushed along away.
        internal static void Strike(Player player, ItemDrop.ItemData item, Character who, HitData.DamageTypes bite,
            float push, Vector3 away)
        {
            if (who == null || who.IsDead()) return;
            var hit = new HitData
            {
                m_damage = bite,
                m_pushForce = push,
                m_point = who.GetCenterPoint(),
                m_dir = away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.forward,
                m_dodgeable = true,
                m_blockable = true
            };
            if (item != null) hit.m_skill = item.m_shared.m_skillType;
            hit.SetAttacker(player);
            who.Damage(hit);
        }

        // The named status on the foe, started afresh.
        internal static void Ail(Character who, string effect)
        {
            if (who == null || string.IsNullOrEmpty(effect) || who.GetSEMan() == null) return;
            who.GetSEMan().AddStatusEffect(effect.GetStableHashCode(), true);
        }

        // How long a shown effect stays.
        private const float Linger = 4f;
    }
}
