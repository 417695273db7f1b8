/*
 * How a legendary is thrown and comes back: how far and fast it flies out and back, the share of the
 * blow on the way back, the hit radius, its stamina cost, how many fly at once, how it sits and
 * glows in flight, which hand throws it, whether the throw is held, its spin, the line shown while
 * it flies, and what shapes its hits, how its reach grows and what follows a strike.
 */
using System;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class ThrowRule
    {
        internal float Range;
        internal float Speed;
        internal float BackSpeed;
        internal float BackShare;
        internal float Radius;
        internal float Stamina;
        internal int Fan;
        internal Vector3 LookOffset;
        internal Vector3 LookTurn;
        internal Color Glow;
        internal bool LeftHand;
        internal bool Hold;
        internal float Spin;
        internal string FlyingKey;
        internal Action<HitData> Shape;
        internal Func<Player, ItemDrop.ItemData, float> Reach;
        internal Action<Player, ItemDrop.ItemData, Character> Struck;
    }
}
