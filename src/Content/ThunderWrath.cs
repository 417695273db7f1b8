/*
 * A thunder hammer's wrath, loosed with a full charge bar: one great strike on every foe within
 * Radius for the hammer's might times Share, then the storm call strikes again every Every seconds
 * while the wrath rages, Lasts seconds in all. While it rages no other storm is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class ThunderWrath
    {
        internal float Hold = 1.5f;
        internal float Share = 1.2f;
        internal float Radius = 10f;
        internal float Push = 80f;
        internal float Lasts = 4f;
        internal float Every = 1f;
        internal string Look = "fx_lightning_strike";

        private static float _until;

        internal static bool Raging { get { return Time.time < _until; } }

        // False, and nothing loosed, without a player or weapon or while a wrath still rages.
        internal bool Loose(Player player, ItemDrop.ItemData weapon, StormCall call)
        {
            if (player == null || weapon == null || Raging) return false;
            _until = Time.time + Lasts;
            Vector3 at = player.transform.position;
            OdinsTwinBlades.Show(Look, at, LegendFx.Big(1.2f, 1.6f));
            var foes = new List<Character>();
            OdinsTwinBlades.Around(player, at, Radius * LegendGrowth.Reach(weapon), foes);
            HitData.DamageTypes bite = JarlPowers.Of(HitData.DamageType.Lightning,
                Mathf.Round(StormwingPowers.Might(weapon) * Share));
            foreach (Character foe in foes)
                OdinsTwinBlades.Strike(player, weapon, foe, bite, Push, foe.transform.position - at);
            if (call != null) StormwingPowers.Run(Rage(player, weapon, call));
            return true;
        }

        private IEnumerator Rage(Player player, ItemDrop.ItemData weapon, StormCall call)
        {
            while (true)
            {
                yield return new WaitForSeconds(Every);
                if (!Raging || player == null || player.IsDead()) yield break;
                call.Call(player, weapon);
            }
        }
    }
}
