/*
 * What the legendary powers share: an item's might (the damage one blow of it deals, measured by the
 * Power Strength slider), the game's effects by name, the colours and lights of the made shots, a
 * runner for timed bursts, and the firing of a made shot or area from a player. The power classes
 * beside it in StormwingPowers.cs read it.
 */
using System.Collections;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class StormwingPowers
    {
        // The colour of a storm-lit skin.
        internal static readonly Color StormSkin = new Color(0.55f, 0.75f, 1f, 1f);

        // What one blow of the item deals in all, at its quality, times the Power Strength factor.
        internal static float Might(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return 0f;
            return LegendPowerStrength.Amount(item.GetDamage().GetTotalDamage());
        }

        // The game's effects by name, in one list. A name the game does not have is left out.
        internal static EffectList Effects(string[] names)
        {
            var found = new List<EffectList.EffectData>();
            if (names != null)
            {
                foreach (string name in names)
                {
                    GameObject prefab = string.IsNullOrEmpty(name) ? null : PrefabManager.Instance.GetPrefab(name);
                    if (prefab != null) found.Add(new EffectList.EffectData { m_prefab = prefab });
                }
            }
            return new EffectList { m_effectPrefabs = found.ToArray() };
        }

        // The light a skin throws: its hue, at full strength.
        internal static Color Lamp(Color skin)
        {
            float most = Mathf.Max(skin.r, Mathf.Max(skin.g, skin.b));
            return most > 0f ? new Color(skin.r / most, skin.g / most, skin.b / most, 1f) : Color.white;
        }

        internal static void Tint(GameObject made, Color skin, Color core)
        {
            Tint(made, skin, core, Lamp(skin));
        }

        // Recolours a made prefab: its materials (copies, so the game's own stay as they are) take
        // the skin and glow with the core, its particles start in the skin and its lights shine in
        // the lamp colour.
        internal static void Tint(GameObject made, Color skin, Color core, Color lamp)
        {
            if (made == null) return;
            foreach (Renderer renderer in made.GetComponentsInChildren<Renderer>(true))
            {
                Material[] from = renderer.sharedMaterials;
                for (int i = 0; i < from.Length; i++)
                {
                    if (from[i] == null) continue;
                    var copy = new Material(from[i]) { name = from[i].name + "_Tint" };
                    copy.color = skin;
                    if (copy.HasProperty("_EmissionColor"))
                    {
                        copy.EnableKeyword("_EMISSION");
                        copy.SetColor("_EmissionColor", core);
                    }
                    from[i] = copy;
                }
                renderer.sharedMaterials = from;
            }
            foreach (ParticleSystem particles in made.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = particles.main;
                main.startColor = skin;
            }
            foreach (Light light in made.GetComponentsInChildren<Light>(true)) light.color = lamp;
        }

        // Runs a timed burst on the add-on's own runner, which outlives any one scene object.
        internal static Coroutine Run(IEnumerator routine)
        {
            if (routine == null) return null;
            if (_runner == null)
            {
                var host = new GameObject("MP_LegendRunner");
                Object.DontDestroyOnLoad(host);
                _runner = host.AddComponent<Runner>();
            }
            return _runner.StartCoroutine(routine);
        }

        // Where a player looks out from.
        internal static Vector3 EyeOf(Player player)
        {
            return player.m_eye != null ? player.m_eye.position : player.transform.position + Vector3.up * 1.6f;
        }

        // Fires a made shot from a point along a heading, carrying the bite and push, as the
        // player's own with the item.
        internal static GameObject Shoot(GameObject prefab, Player player, ItemDrop.ItemData item, Vector3 from,
            Vector3 heading, float speed, HitData.DamageTypes bite, float push)
        {
            if (prefab == null || player == null) return null;
            Vector3 dir = heading.sqrMagnitude > 0.0001f ? heading.normalized : player.transform.forward;
            GameObject shot = Object.Instantiate(prefab, from, Quaternion.LookRotation(dir));
            Projectile projectile = shot.GetComponent<Projectile>();
            if (projectile != null)
            {
                projectile.m_attackForce = push;
                projectile.Setup(player, dir * speed, -1f, Hit(player, item, bite, push), item, null);
            }
            return shot;
        }

        // Puts a made area down at a point for life seconds, dealing the bite as the player's own.
        internal static GameObject Area(GameObject prefab, Player player, ItemDrop.ItemData item, Vector3 at,
            HitData.DamageTypes bite, float life)
        {
            if (prefab == null || player == null) return null;
            GameObject made = Object.Instantiate(prefab, at, Quaternion.identity);
            foreach (Aoe area in made.GetComponentsInChildren<Aoe>(true))
            {
                area.Setup(player, Vector3.zero, -1f, Hit(player, item, bite, area.m_attackForce), item, null);
                area.m_damage = bite;
                area.m_ttl = life;
            }
            return made;
        }

        private static HitData Hit(Player player, ItemDrop.ItemData item, HitData.DamageTypes bite, float push)
        {
            var hit = new HitData { m_damage = bite, m_pushForce = push, m_dodgeable = true, m_blockable = true };
            if (item != null) hit.m_skill = item.m_shared.m_skillType;
            hit.SetAttacker(player);
            return hit;
        }

        private static Runner _runner;

        // The object the timed bursts run on.
        private sealed class Runner : MonoBehaviour
        {
        }
    }
}
