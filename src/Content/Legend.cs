/*
 * One legendary as the code reads it: its id, the item prefab it is, the element it casts, its
 * colours, whether it is worn rather than held, the bundle its models come from, and its powers by
 * name. LegendLibrary holds every one of them; LegendLibrary.StateOf reads a power.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class Legend
    {
        internal string Id = "";
        // The item prefab this legend is.
        internal string Prefab = "";
        // What it is made to cast.
        internal HitData.DamageType Element = HitData.DamageType.Physical;
        // Its colours: the first its own, the second, when there is one, its glow.
        internal Color[] Tints = new Color[0];
        // Worn gear rather than a weapon in the hand.
        internal bool Gear;
        // The asset bundle its models are taken from.
        internal string ModelBundle = "";
        // The glow of its lit parts; a zero alpha leaves HaloColour to stand for it.
        internal Color Lit;
        internal Color HaloColour = Color.white;
        // Its rarity step, which sets how strong its halo shell is drawn.
        internal int Step;
        // Each power's state, under the power's name.
        internal readonly Dictionary<string, object> Powers = new Dictionary<string, object>(StringComparer.Ordinal);
    }
}
