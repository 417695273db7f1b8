/*
 * Holds tuning values for a lane attack: reach, time, lane width, share and push, plus eight
 * shards with their own share and speed. Shard, Look and Sound hold asset names.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class GlitterStorm
    {
        internal float Reach = 7f;
        internal float Time = 0.3f;
        internal float Lane = 1.4f;
        internal float Share = 0.6f;
        internal float Push = 60f;
        internal int Shards = 8;
        internal float ShardShare = 0.15f;
        internal float ShardSpeed = 20f;
        internal string Shard = "projectile_splitner_lightning";
        internal float Cooldown = 6f;
        internal string Look = "vfx_HitSparks";
        internal string Sound = "sfx_weapons_lightning_impact";
    }
}
