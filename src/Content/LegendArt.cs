/*
 * Puts a legendary's own looks on late, the first time the game is about to show one of its
 * models. Wait files an item under its prefab and under the name hash of it and of each extra
 * model. Patches on the game's show methods, such as the chest and legs prefixes below, call
 * Ready, which finds the entry, forgets it and runs Clothe once. Mode picks between now, later and
 * never, and later is chosen only when Hooked finds a LegendArt patch on every one of those
 * methods. _busy stays above zero while a callback runs, which other code reads through Clothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace CysaRa.Content
{
    // How a legendary's own looks are put on. Instead of at startup, an
    // item can wait until the game is first about to show one of its
    // models, and its looks are put on then.
    [HarmonyPatch]
    internal static class LegendArt
    {
        // When an item's own looks should be put on.
        internal const int Now = 0;
        internal const int Later = 1;
        internal const int Never = 2;

        /// <summary>
        /// Null until Hooked first runs; then the answer is kept for the session.
        /// </summary>
        private static bool? _hooked;
        /// <summary>
        /// Null until AtOnce is first read; later changes to the environment or to HookGate are not
        /// seen.
        /// </summary>
        private static bool? _atOnce;
        // Above zero while an item's looks are being put on.
        private static int _busy;

        // A server that draws no picture.
        internal static bool Headless
        {
            get
            {
                return SystemInfo.graphicsDeviceType
                    == GraphicsDeviceType.Null || VaultPack.Headless;
            }
        }

        // Set by the environment, or by the hook gate, to put every
        // legendary on at the start.
        internal static bool AtOnce
        {
            get
            {
                // Only the exact value "1" forces it; any other value leaves the choice to
                // HookGate.LegendsLater.
                if (_atOnce == null)
                    _atOnce = "1" == Environment.GetEnvironmentVariable(
                        "MP_LEGEND_ART_AT_ONCE")
                        || !HookGate.LegendsLater;
                return _atOnce.Value;
            }
        }

        // True while an item's own looks are being put on.
        internal static bool Clothing { get { return _busy > 0; } }

        // How many items still have their own looks waiting for somebody
        // to be about to see them.
        internal static int Count { get { return ByPrefab.Count; } }

        // A headless server never puts the looks on; an item that may
        // wait does so when the hooks are in place; anything else goes
        // on now.
        internal static int Mode(bool waits)
        {
            if (Headless) return Never;
            // For example, Mode(true) on a machine that draws, with the hooks in place and AtOnce
            // false, gives Later; Mode(false) gives Now.
            return waits && !AtOnce && Hooked()
                ? Later : Now;
        }

        // Record an item's own looks so that nothing is put on until the
        // game is about to show it to somebody.
        //
        // `also` is every other model that belongs to the item; each is
        // found by its own name as well.
        internal static void Wait(
            GameObject prefab, Func<string> clothe,
            IEnumerable<GameObject> also)
        {
            // A null prefab or callback files nothing.
            if (prefab == null || clothe == null) return;
            // Called again means put again, with the looks as they are
            // now rather than as they were when it was called before.
            Forget(prefab);
            Waiting one = new Waiting
            {
                Prefab = prefab,
                Name = prefab.name,
                Clothe = clothe
            };
            // Filed under the object itself for Ready(GameObject) and under its name hash for
            // Ready(int).
            ByPrefab[prefab] = one;
            Add(one, prefab.name.GetStableHashCode());
            if (also == null) return;
            foreach (GameObject more in also)
            {
                if (more == null) continue;
                // Kept in Also so Clothe can refresh each extra model after the looks change.
                one.Also.Add(more);
                Add(one, more.name.GetStableHashCode());
            }
        }

        private static void Add(Waiting one, int hash)
        {
            // Hash zero is skipped because Ready(int) ignores it; a name already filed for this
            // item is not added twice.
            if (hash == 0 || one.Hashes.Contains(hash)) return;
            one.Hashes.Add(hash);
            // Overwrites: when two items share a name hash, the later one is the one that is
            // found.
            ByHash[hash] = one;
        }

        // Nothing still waiting once this item has been put on.
        internal static void Forget(GameObject prefab)
        {
            Waiting one;
            if (prefab == null || !ByPrefab.TryGetValue(prefab, out one))
                return;
            ByPrefab.Remove(prefab);
            foreach (int h in one.Hashes)
            {
                Waiting seen;
                // Only entries still pointing at this item are removed, so a hash taken over by
                // another item stays filed for that item.
                if (ByHash.TryGetValue(h, out seen) && seen == one)
                    ByHash.Remove(h);
            }
        }

        // Somebody is about to show this prefab. If it is one of the
        // items being waited on, its own looks go on now.
        internal static void Ready(GameObject prefab)
        {
            // Returns at once when nothing waits, before any lookup.
            if (ByPrefab.Count == 0 || prefab == null) return;
            Waiting one;
            if (ByPrefab.TryGetValue(prefab, out one)) Clothe(one);
        }

        // The same, for a model known only by the hash of its name.
        internal static void Ready(int hash)
        {
            if (ByHash.Count == 0 || hash == 0) return;
            Waiting one;
            if (ByHash.TryGetValue(hash, out one)) Clothe(one);
        }

        private static void Clothe(Waiting one)
        {
            // Forgotten before the callback runs, so a callback that throws is never tried again,
            // and a nested Ready for the same item during it finds nothing.
            Forget(one.Prefab);
            if (one.Prefab == null) return;
            MemoryReport.Snap before = MemoryReport.Take();
            long put = Stopwatch.GetTimestamp();
            string note;
            // Raised before the callback and lowered in finally, so Clothing is true only while it
            // runs, even when it throws.
            _busy++;
            // A null note is treated as empty, since it is added to the log line below.
            try { note = one.Clothe() ?? ""; }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Supporter legendaries: "
                    + one.Name + " could not put on its own looks, so "
                    + "it keeps the look it has. Everything else is "
                    + "unaffected. " + e.Message);
                // A failed item skips the glow refresh, the Dressed list and the timing log; its
                // entry is already gone.
                return;
            }
            finally { _busy--; }
            // Every model of the item, the prefab and each one in Also, goes through
            // GlowTrim.Again once the new looks are on.
            GlowTrim.Again(one.Prefab);
            foreach (GameObject more in one.Also) GlowTrim.Again(more);
            Dressed.Add(one.Name);
            MemoryReport.Snap after = MemoryReport.Take();
            // The change in committed memory across the callback and the glow refresh is handed to
            // MemoryReport.
            MemoryReport.Later("SupporterLegendaries",
                after.Commit - before.Commit);
            // Ticks to milliseconds: 2,500,000 ticks at a frequency of 10,000,000 per second is
            // 250 ms.
            double ms = (Stopwatch.GetTimestamp() - put) * 1000.0
                / Stopwatch.Frequency;
            Plugin.Log.LogInfo("Supporter legendaries: " + one.Name
                + " put on its own looks the first time it was needed, "
                + "in " + Math.Round(ms).ToString(
                    CultureInfo.InvariantCulture) + " ms and "
                + MemoryReport.Mb(after.Commit - before.Commit)
                + " MB of committed memory" + note + ". "
                + ByPrefab.Count.ToString() + " still wait in their "
                + "bundles.");
        }

        private static readonly Dictionary<GameObject, Waiting> ByPrefab =
            new Dictionary<GameObject, Waiting>();
        private static readonly Dictionary<int, Waiting> ByHash =
            new Dictionary<int, Waiting>();
        private static readonly List<string> Dressed = new List<string>();

        // One item's pending look: the model it shares, every other model
        // that belongs to it, and what to put on when somebody is about
        // to see one of them.
        private sealed class Waiting
        {
            internal GameObject Prefab;
            internal string Name;
            internal Func<string> Clothe;
            // The name hashes this item is found by.
            internal readonly List<int> Hashes = new List<int>();
            internal readonly List<GameObject> Also =
                new List<GameObject>();
        }

        // Whether every place where the game shows an item carries one of
        // this class's patches. When not, nothing here can be waited on.
        private static bool Hooked()
        {
            if (_hooked.HasValue) return _hooked.Value;
            // The && chain stops at the first method that is missing or carries no LegendArt
            // patch; a method AccessTools cannot find counts as not hooked.
            _hooked = Ours(AccessTools.Method(typeof(VisEquipment), "AttachItem"))
                && Ours(AccessTools.Method(typeof(VisEquipment), "AttachArmor"))
                && Ours(AccessTools.Method(typeof(VisEquipment), "SetChestEquipped"))
                && Ours(AccessTools.Method(typeof(VisEquipment), "SetLegEquipped"))
                && Ours(AccessTools.Method(typeof(ZNetScene), "CreateObject"))
                && Ours(AccessTools.Method(typeof(ItemDrop), "DropItem"))
                && Ours(AccessTools.Method(typeof(ItemStand), "SetVisualItem"))
                && Ours(AccessTools.Method(typeof(ItemDrop), "Awake"));
            // Written at most once, since the answer is cached above.
            if (_hooked == false)
                Plugin.Log.LogWarning(
                    "Supporter legendaries: the game could not be "
                    + "hooked where items are shown, so every "
                    + "legendary puts on its looks at the start as "
                    + "before. Everything else is unaffected.");
            return _hooked.Value;
        }

        private static bool Ours(MethodBase method)
        {
            // A null method or missing patch info counts as not ours.
            if (method == null) return false;
            HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
            if (info == null) return false;
            // Only prefixes and postfixes whose method is declared in LegendArt count; patches
            // from other classes do not.
            foreach (Patch p in info.Prefixes)
                if (p.PatchMethod != null
                    && p.PatchMethod.DeclaringType
                    == typeof(LegendArt))
                    return true;
            foreach (Patch p in info.Postfixes)
                if (p.PatchMethod != null
                    && p.PatchMethod.DeclaringType
                    == typeof(LegendArt))
                    return true;
            return false;
        }

        // A worn chest or legs piece is about to be shown by its hash.
        [HarmonyPatch(typeof(VisEquipment), "SetChestEquipped")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static void Chest(int __0)
        {
            // The first argument, taken by position as __0, is the hash. Priority.First puts this
            // ahead of other prefixes, so the looks are on before the game goes on with the hash.
            Ready(__0);
        }

        /// <summary>
        /// Works like Chest, for the legs piece.
        /// </summary>
        [HarmonyPatch(typeof(VisEquipment), "SetLegEquipped")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static void Legs(int __0)
        {
            Ready(__0);
        }
    }
}
