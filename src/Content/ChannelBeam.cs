/*
 * Pours a beam from the wielder along the aim. Start makes the rule's look at the wielder's eye and
 * then, every Every seconds for Lasts seconds, strikes each foe within Width of the line out to
 * Range, for the item's might times Share, half in each of the rule's two elements. One beam pours
 * at a time; it stops early when the wielder dies.
 */
using System.Collections;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class ChannelBeam
    {
        private static GameObject _pouring;

        // False when nothing can pour: no player, item or made look, or a beam already pouring.
        internal static bool Start(Player player, ItemDrop.ItemData item, BeamRule rule)
        {
            if (player == null || item == null || rule == null || rule.Made == null || _pouring != null) return false;
            Vector3 eye = StormwingPowers.EyeOf(player);
            _pouring = Object.Instantiate(rule.Made, eye, Quaternion.LookRotation(Aim(player, eye)));
            _pouring.transform.SetParent(player.transform, true);
            StormwingPowers.Run(Pour(player, item, rule, _pouring));
            return true;
        }

        private static Vector3 Aim(Player player, Vector3 from)
        {
            Vector3 aim = player.GetAimDir(from);
            return aim.sqrMagnitude > 0.01f ? aim.normalized : player.transform.forward;
        }

        private static IEnumerator Pour(Player player, ItemDrop.ItemData item, BeamRule rule, GameObject look)
        {
            float half = Mathf.Round(StormwingPowers.Might(item) * rule.Share * 0.5f);
            HitData.DamageTypes bite = JarlPowers.Of(rule.Element, half);
            bite.Add(JarlPowers.Of(rule.Second, half));
            float end = Time.time + rule.Lasts;
            while (Time.time < end && player != null && !player.IsDead() && look != null)
            {
                Vector3 from = StormwingPowers.EyeOf(player);
                Vector3 dir = Aim(player, from);
                look.transform.SetPositionAndRotation(from, Quaternion.LookRotation(dir));
                foreach (Character who in Character.GetAllCharacters().ToArray())
                {
                    if (!LegendPowers.Foe(player, who)) continue;
                    Vector3 to = who.GetCenterPoint() - from;
                    float along = Vector3.Dot(to, dir);
                    if (along < 0f || along > rule.Range || (to - dir * along).magnitude > rule.Width) continue;
                    OdinsTwinBlades.Strike(player, item, who, bite, rule.Push, dir);
                }
                yield return new WaitForSeconds(rule.Every);
            }
            if (look != null) Object.Destroy(look);
            _pouring = null;
        }
    }
}
