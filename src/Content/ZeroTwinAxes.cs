/*
 * Prepares twin fire and ice axes: reskinning the held axes from a donor model, building one throw
 * rule per hand, timing a held attack button for a beam, and cloning the game's ground-fire and
 * falling-ice prefabs. TwinBlades.Look edits an axe prefab in place. It first deletes children
 * named in Strip, then lets Wear swap the grip's mesh for each donor mesh and wrap each result in
 * a halo shell. TwinBeam.Tick is driven each frame while Warm holds a future Time.time. TwinEcho's
 * clones are registered with Jotunn's PrefabManager under names derived from the legend's prefab,
 * so a later request gets the registered copy.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Strip names the child objects to delete. EmberHalo and RimeHalo tint the shells of the axes
    /// named Ember and Rime.
    /// </summary>
    internal sealed class TwinBlades
    {
        internal string Skin;
        internal Color EmberHalo;
        internal Color RimeHalo;
        internal string[] Strip;

        /// <summary>
        /// The returned text starts with ", " so it reads as the tail of a longer line. For
        /// example, two stripped children and two worn axes give ", 2 base effect(s) taken off, 2
        /// axe(s) ...".
        /// </summary>
        internal string Look(GameObject prefab, Legend legend)
        {
            var stripped = 0;
            // Passing true includes inactive children. The array is gathered before the loop, so
            // DestroyImmediate cannot disturb it. Descendants of a deleted child turn null, which
            // the null check skips.
            foreach (var child in prefab.GetComponentsInChildren<Transform>(true))
            {
                if (child != null && child != prefab.transform && Array.IndexOf(Strip, child.name) >= 0)
                {
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                    stripped++;
                }
            }
            var worn = Wear(prefab, legend, out var shells);
            return ", " + stripped + " base effect(s) taken off, " + (worn > 0
                ? worn + " axe(s) in the Berserkir grip with " + shells + " halo shell(s)" : "the Berserkir axes kept in the hands");
        }

        // Grip plus halo; 0 keeps the base axes when either is missing
        // or the axes are already worn
        int Wear(GameObject prefab, Legend legend, out int shells)
        {
            shells = 0;
            // The grip transform whose skinned renderers hold the axe.
            var grip = prefab.transform.Find("attach_skin");
            if (grip == null || string.IsNullOrEmpty(Skin))
            {
                return 0;
            }
            SkinnedMeshRenderer axe = null;
            // The first renderer not prefixed MP_ is taken as the base axe.
            foreach (var renderer in grip.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (renderer != null && !renderer.gameObject.name.StartsWith("MP_", StringComparison.Ordinal))
                {
                    // These names are given by the renaming below, so seeing one means this prefab
                    // was already worn and must not be cloned again.
                    if (renderer.gameObject.name == "Ember" || renderer.gameObject.name == "Rime")
                    {
                        return 0; // already worn
                    }
                    axe = renderer;
                    break;
                }
            }
            var donor = SupporterLegendaries.ModelOf(legend.ModelBundle, Skin);
            // With no donor, needed is empty and the warning path below runs.
            var needed = donor != null ? donor.GetComponentsInChildren<SkinnedMeshRenderer>(true) : new SkinnedMeshRenderer[0];
            if (axe == null || needed.Length == 0)
            {
                Plugin.Log.LogWarning("Supporter legendaries: " + legend.Prefab + " could not find " + Skin + " or the Berserkir grip, so the hands hold the base axes. Everything else is unaffected.");
                return 0;
            }
            // Every clone shares one padded box. For example, a size of (0.4, 1.2, 0.3) has
            // magnitude 1.3, so Expand grows each size component by 0.325.
            var bounds = axe.localBounds;
            bounds.Expand(bounds.size.magnitude * 0.25f);
            // A Lit colour with zero alpha counts as unset and falls back to HaloColour.
            var ember = legend.Lit.a > 0 ? legend.Lit : legend.HaloColour;
            var made = new List<SkinnedMeshRenderer>();
            for (int i = 0; i < needed.Length; i++)
            {
                // The base renderer itself takes the first donor mesh, and each further donor mesh
                // gets a copy beside it under the same parent. Two donor meshes therefore give two
                // axes in the grip.
                var clone = i == 0 ? axe : UnityEngine.Object.Instantiate(axe.gameObject, axe.transform.parent, false).GetComponent<SkinnedMeshRenderer>();
                if (clone == null)
                {
                    continue;
                }
                // Taking the donor's object name is what lets the tint choice and the already-worn
                // check recognise Ember and Rime.
                clone.gameObject.name = needed[i].gameObject.name;
                clone.sharedMesh = needed[i].sharedMesh;
                clone.sharedMaterials = Glowing(needed[i].sharedMaterials, ember);
                clone.localBounds = bounds;
                clone.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                clone.receiveShadows = false;
                made.Add(clone);
            }
            // The grip is switched on while the shells are wrapped, then returned to its earlier
            // state.
            var gripWasActive = grip.gameObject.activeSelf;
            grip.gameObject.SetActive(true);
            var rings = new List<GameObject>();
            foreach (var fitted in made)
            {
                var tint = fitted.gameObject.name == "Rime" ? RimeHalo
                    : fitted.gameObject.name == "Ember" ? EmberHalo
                    : legend.HaloColour;
                RarityShell.Wrap(fitted.gameObject, legend.Step, tint, rings);
            }
            grip.gameObject.SetActive(gripWasActive);
            // Counts every ring RarityShell.Wrap added to the shared list, across all axes.
            shells = rings.Count;
            return made.Count;
        }

        // Copies of the donor's materials, lit in the given colour where
        // they have an emission slot
        static Material[] Glowing(Material[] from, Color ember)
        {
            var lit = new Material[from.Length];
            for (int i = 0; i < from.Length; i++)
            {
                // A null slot stays null, keeping slot positions aligned with the donor's
                // materials.
                if (from[i] == null)
                {
                    continue;
                }
                // The copy constructor leaves the donor's own materials unchanged.
                var copy = new Material(from[i]);
                copy.name = from[i].name + "_Worn";
                if (copy.HasProperty("_EmissionColor"))
                {
                    copy.EnableKeyword("_EMISSION");
                    copy.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                    // Every channel, alpha included, is multiplied by 4, so (1, 0.4, 0.1) becomes
                    // (4, 1.6, 0.4) and is bright enough to glow.
                    copy.SetColor("_EmissionColor", ember * 4f);
                }
                lit[i] = copy;
            }
            return lit;
        }
    }

    internal sealed class TwinThrow
    {
        internal float Range;
        internal float Speed;
        internal float BackSpeed;
        internal float BackShare;
        internal float Radius;
        internal float Stamina;
        internal float Angle;
        internal float Share;
        internal float Spin;
        internal float Meet;
        internal string Carrier;
        internal string EmberLook;
        internal string RimeLook;
        internal Color EmberGlow;
        internal Color RimeGlow;
        internal ThrowRule EmberRule;
        internal ThrowRule RimeRule;
        internal Attack Melee;

        /// <summary>
        /// Copies the shared tuning into a ThrowRule. The hands differ only in glow, LeftHand and
        /// whether hits pass through ZeroTwinAxes.Burn or Chill. Fan is fixed at 1 and Reach comes
        /// from LegendGrowth.Reach of the thrown item.
        /// </summary>
        ThrowRule Rule(Legend legend, Color glow, bool left, bool fire)
        {
            return new ThrowRule
            {
                Range = Range,
                Speed = Speed,
                BackSpeed = BackSpeed,
                BackShare = BackShare,
                Radius = Radius,
                Stamina = Stamina,
                Fan = 1,

                LookOffset = new Vector3(0, -0.45f, -0.05f),
                LookTurn = new Vector3(0, -90, 0),
                Glow = glow,
                LeftHand = left,
                Hold = true,
                Spin = Spin,
                FlyingKey = "legend_zero_twinaxes_flying",
                Shape = fire ? (Action<HitData>)ZeroTwinAxes.Burn : ZeroTwinAxes.Chill,
                Reach = (owner, item) => LegendGrowth.Reach(item),
                Struck = ZeroTwinAxes.Struck
            };
        }
    }

    /// <summary>
    /// Warm is a Time.time deadline, 0 when no beam is on offer. Pressed sums seconds of holding.
    /// Tried blocks a second start until the button is released.
    /// </summary>
    internal sealed class TwinBeam
    {
        internal int Low;
        internal int High;
        internal float Hold;
        internal float Window;
        internal BeamRule Rule;
        internal int Swings;
        internal int Wants;
        internal float Warm;
        internal float Pressed;
        internal bool Tried;

        // While warm, holding the attack button long enough starts the beam
        internal void Tick(Player player, ItemDrop.ItemData item)
        {
            // Idle until Warm is set, and whenever the rule has no prefab.
            if (Warm <= 0 || Rule.Made == null)
            {
                return;
            }
            // Death or a passed deadline clears Warm, ending the offer.
            if (player == null || player.IsDead() || Time.time > Warm)
            {
                Warm = 0;
                return;
            }
            // Menus, the console or chat focus reset the hold count, so a hold begun there does
            // not carry over.
            if (item == null || Ui.Busy() || Console.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus()))
            {
                Pressed = 0;
                return;
            }
            if (!(Keys.Button("Attack") || Keys.Button("JoyAttack")))
            {
                Pressed = 0;
                Tried = false;
                return;
            }
            // One attempt per press, whether or not it worked. With a Hold of 0.5, a refused start
            // needs a release and another 0.5 s hold.
            if (Tried)
            {
                return;
            }
            // At 60 frames a second, a Hold of 0.5 is reached on about the 30th held frame.
            Pressed += Time.deltaTime;
            if (Pressed < Hold)
            {
                return;
            }
            Tried = true;
            if (ChannelBeam.Start(player, item, Rule))
            {
                // A started beam uses up the warm window; a refused start leaves it open.
                Warm = 0;

                player.Message(MessageHud.MessageType.Center, Loc.T("legend_zero_twinaxes_beam"));
                Plugin.Detail("Supporter legendaries: Ember and Rime poured the beam of fire and frost.");
            }
        }
    }

    internal sealed class TwinEcho
    {
        internal string Ground;
        internal string Lance;
        internal float Fire;
        internal float Frost;
        internal float Radius;
        internal int Lances;
        internal float Height;
        internal float Spread;
        internal float Gap;
        internal float Speed;
        internal float Push;
        internal GameObject Made;
        internal GameObject Falling;

        // Clones of the game's own prefabs, made once and registered, or
        // left out when the source is missing
        GameObject Circle(Legend legend)
        {
            // The name comes from the legend, so a clone made earlier is found and returned
            // instead of being cloned twice.
            var name = legend.Prefab + "_Echo";
            var prefab = PrefabManager.Instance.GetPrefab(name);
            if (prefab != null)
            {
                return prefab;
            }
            var source = PrefabManager.Instance.GetPrefab(Ground);
            // A source with no Aoe below it is refused, because the clone's Aoe components are
            // what Tame retunes.
            if (source == null || source.GetComponentInChildren<Aoe>(true) == null)
            {
                Plugin.Log.LogWarning("Supporter legendaries: the game has no " + Ground + " for " + legend.Prefab + "'s ring of fire, so the crossing leaves no burning ground. Everything else is unaffected.");
                return null;
            }
            prefab = PrefabManager.Instance.CreateClonedPrefab(name, source);
            if (prefab == null)
            {
                return null;
            }
            // Every Aoe is tamed with the clone's name before the clone is registered.
            foreach (var aoe in prefab.GetComponentsInChildren<Aoe>(true))
            {
                ZeroTwinAxes.Tame(aoe, name);
            }
            PrefabManager.Instance.AddPrefab(new CustomPrefab(prefab, false));
            return prefab;
        }

        /// <summary>
        /// Same lookup-then-clone path as Circle, but the source needs a Projectile on its root,
        /// and only that one is tamed.
        /// </summary>
        GameObject Spear(Legend legend)
        {
            var name = legend.Prefab + "_IceLance";
            var prefab = PrefabManager.Instance.GetPrefab(name);
            if (prefab != null)
            {
                return prefab;
            }
            var source = PrefabManager.Instance.GetPrefab(Lance);
            if (source == null || source.GetComponent<Projectile>() == null)
            {
                Plugin.Log.LogWarning("Supporter legendaries: the game has no " + Lance + " for " + legend.Prefab + "'s fall of ice, so nothing comes down at the crossing. Everything else is unaffected.");
                return null;
            }
            prefab = PrefabManager.Instance.CreateClonedPrefab(name, source);
            if (prefab == null)
            {
                return null;
            }
            ZeroTwinAxes.Tame(prefab.GetComponent<Projectile>());
            PrefabManager.Instance.AddPrefab(new CustomPrefab(prefab, false));
            return prefab;
        }
    }
}
