/*
 * Switches a legendary bow between its plain arrow attack and its power attack by rewriting the
 * shared item data. Keep must run before the power attack is put on, to copy the ammo and a clone
 * of the plain attack; Settle runs after, storing the power attack. Refresh then puts one or the
 * other on, as WantsPower says. Entries are keyed by the SharedData object, so every copy of that
 * item switches together.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    // A legendary bow keeps its plain arrow attack beside its power
    // attack, and swaps between the two as the power is wanted.
    [HarmonyPatch]
    internal static class LegendBowAmmo
    {
        internal static Synced<bool> Needed;
        internal static bool On
        {
            // False until Needed has been given a value.
            get { return Needed != null && Needed.Value; }
        }

        // Remembers a bow's ammo and plain attack the first time it is
        // seen.
        internal static void Keep(ItemDrop.ItemData.SharedData shared)
        {
            // Only the first sighting counts; a bow with no attack, or one IsBow rejects, is not
            // kept.
            if (shared == null || shared.m_attack == null
                || Bows.ContainsKey(shared) || !LegendEnergy.IsBow(shared))
                return;
            Bows[shared] = new Kept
            {
                Ammo = string.IsNullOrEmpty(shared.m_ammoType)
                    ? "arrow" : shared.m_ammoType,
                Plain = shared.m_attack.Clone()
            };
        }

        // Once the power attack is in place it is remembered too; a bow
        // that still takes ammo is not one of these.
        internal static void Settle(ItemDrop.ItemData.SharedData shared)
        {
            Kept kept;
            if (shared == null || !Bows.TryGetValue(shared, out kept))
                return;
            // A bow still taking ammo after the power attack is in place stops being tracked.
            if (!string.IsNullOrEmpty(shared.m_ammoType))
            {
                Bows.Remove(shared);
                return;
            }
            kept.Power = shared.m_attack;
            // Using matches the power attack now on the bow; Refresh may switch it back straight
            // away.
            kept.Using = true;
            Refresh(shared);
        }

        internal static Attack PowerOf(ItemDrop.ItemData.SharedData shared)
        {
            Kept kept;
            if (shared == null || !Bows.TryGetValue(shared, out kept))
                return null;
            return kept.Power;
        }

        internal static bool WantsPower(ItemDrop.ItemData.SharedData shared)
        {
            // With the setting off, power is always wanted, so Refresh keeps the power attack and
            // no ammo.
            return !On || LegendPowers.BeamNext(shared);
        }

        // Puts the power attack or the plain arrow attack on the bow,
        // whichever is wanted now.
        internal static void Refresh(ItemDrop.ItemData.SharedData shared)
        {
            Kept kept;
            if (shared == null || !Bows.TryGetValue(shared, out kept)
                || kept.Power == null)
                return;
            // A bow now set to some other ammo is left alone.
            if (!string.IsNullOrEmpty(shared.m_ammoType)
                && shared.m_ammoType != kept.Ammo)
                return;
            bool power = WantsPower(shared);
            if (power == kept.Using)
            {
                // Nothing is written only when both fields already match the wanted attack;
                // otherwise they are restated even if Using already agrees.
                if (power && string.IsNullOrEmpty(shared.m_ammoType)
                    || !power && shared.m_ammoType == kept.Ammo)
                    return;
            }
            kept.Using = power;
            // The power attack goes with an empty ammo type, the plain one with the kept ammo.
            shared.m_ammoType = power ? "" : kept.Ammo;
            shared.m_attack = power ? kept.Power : kept.Plain;
        }

        // Whether a shot is a real arrow fired from one of these bows.
        internal static bool RealArrow(Projectile shot)
        {
            // A null accessor for either field gives false.
            if (!On || shot == null || ShotAmmo == null || ShotWeapon == null)
                return false;
            ItemDrop.ItemData weapon = ShotWeapon(shot);
            // Real means the shot carries ammo and its weapon's shared data is one of the kept
            // bows.
            return ShotAmmo(shot) != null && weapon != null
                && Bows.ContainsKey(weapon.m_shared);
        }

        private static readonly Dictionary<ItemDrop.ItemData.SharedData, Kept> Bows =
            new Dictionary<ItemDrop.ItemData.SharedData, Kept>();
        private static readonly AccessTools.FieldRef<Projectile, ItemDrop.ItemData>
            ShotWeapon = SafeAccess.FieldRef<Projectile, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<Projectile, ItemDrop.ItemData>
            ShotAmmo = SafeAccess.FieldRef<Projectile, ItemDrop.ItemData>("m_ammo");

        private sealed class Kept
        {
            internal string Ammo;
            internal Attack Plain;
            internal Attack Power;
            internal bool Using;
        }
    }
}
