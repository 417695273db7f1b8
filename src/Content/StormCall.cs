/*
 * The storm call of a thunder hammer: held for Hold seconds, it brings lightning down on every foe
 * within Radius (grown with the item) of the wielder, each struck for the hammer's might times
 * Share and pushed away.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class StormCall
    {
        internal float Hold = 0.8f;
        internal float Share = 0.5f;
        internal float Radius = 6f;
        internal float Push = 30f;
        internal string Look = "fx_lightning_strike";

        internal void Call(Player player, ItemDrop.ItemData weapon)
        {
            if (player == null || weapon == null) return;
            Vector3 at = player.transform.position;
            OdinsTwinBlades.Show(Look, at, 1f);
            var foes = new List<Character>();
            OdinsTwinBlades.Around(player, at, Radius * LegendGrowth.Reach(weapon), foes);
            HitData.DamageTypes bite = JarlPowers.Of(HitData.DamageType.Lightning,
                Mathf.Round(StormwingPowers.Might(weapon) * Share));
            foreach (Character foe in foes)
                OdinsTwinBlades.Strike(player, weapon, foe, bite, Push, foe.transform.position - at);
            Plugin.Detail("Supporter legendaries: the storm came down on " + foes.Count + " foe(s).");
        }
    }
}
