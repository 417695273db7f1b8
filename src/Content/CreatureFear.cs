/*
 * Decides whether a creature should run from something right now, and steers that run. A
 * Player.Update postfix on the local player rolls storm strikes near them while the environment
 * name contains "thunder", and Strike records one spot and an eight-second window in static fields
 * that every creature shares. Look reads that window, or searches for nearby light, and stores a
 * source point and an expiry in a per-brain Scare held in a weak table. Run then calls the game's
 * own Flee away from that point, and re-rolls the target when wildlife would land in water. Each
 * fear passes through Flag, so it also needs the master switch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Creature fear, settled per server. Wildlife panics at thunder strikes nearby, spirits
    /// shy away from light, and a fleeing animal can be kept from running into water.
    /// </summary>
    [HarmonyPatch]
    internal static class CreatureFear
    {
        /// <summary>Master switch plus each individual fear.</summary>
        internal static Synced<bool> Enabled, Braver, Shy, Thunder, DryFeet;

        internal static Synced<int> Gap;

        /// <summary>Comma-separated creature names, matched by prefab or display name.</summary>
        internal static Synced<string> NeverAfraid, LeftOut;

        /// <summary>Clamped to 0-30 metres by <see cref="Space"/>.</summary>
        internal static Synced<float> PersonalSpace;

        internal static Synced<int> WeakerTiers;

        internal static Synced<int> RanchCalm;

        private const float HurtMemory = 20f;
        internal const string TierKey = "MP_FearTier";
        private const float HomeNest = 25f;
        private const float HomeSpawner = 20f;
        private const float HomeLocation = 8f;
        private const float CalmDistance = 35f;
        private const float Recheck = 2f;
        private const float PublishEvery = 3f;
        private const float PackReach = 12f;
        private const float ShyReach = 6f;
        private const float ShyHold = 1.2f;
        /// <summary>
        /// The same 45-metre radius that Look applies to a strike, where it is compared as the
        /// squared distance 45 * 45.
        /// </summary>
        private const float StrikeReach = 45f;
        /// <summary>
        /// Matches the eight seconds that Strike adds to Time.time.
        /// </summary>
        private const float PanicHold = 8f;
        private const float Knees = 0.5f;
        private const string LodgePrefix = "MPL_";

        /// <summary>
        /// Wild matches these as case-sensitive prefixes of the prefab name, so a prefab named
        /// "Deer2" counts as well as "Deer".
        /// </summary>
        private static readonly string[] Wildlife = { "Deer", "Boar", "Neck", "Hare", "Chicken", "Hen", "Rabbit" };
        /// <summary>
        /// Spirit matches these the same way, as ordinal prefixes of the prefab name.
        /// </summary>
        private static readonly string[] Spirits = { "Ghost", "Wraith" };

        /// <summary>
        /// A stable hash gives the same number for the same key on every client.
        /// </summary>
        private static readonly int TierHash = StringExtensionMethods.GetStableHashCode(TierKey);
        private static readonly int BountyHash = StringExtensionMethods.GetStableHashCode("MP_BountyId");

        private static readonly float[] ArmourSteps = { 0f, 16f, 36f, 50f, 62f, 74f, 88f };
        private static readonly float[] WeaponSteps = { 0f, 25f, 45f, 65f, 85f, 105f, 125f };

        /// <summary>
        /// Tier per creature name, from 0 through 6: seven values, one for each of the seven
        /// entries in ArmourSteps and WeaponSteps.
        /// </summary>
        private static readonly KeyValuePair<string, int>[] Tiers =
        {
            new KeyValuePair<string, int>("Boar", 0), new KeyValuePair<string, int>("Neck", 0),
            new KeyValuePair<string, int>("Greyling", 0), new KeyValuePair<string, int>("Eikthyr", 0),
            new KeyValuePair<string, int>("Greydwarf", 1), new KeyValuePair<string, int>("Skeleton", 1),
            new KeyValuePair<string, int>("Ghost", 1), new KeyValuePair<string, int>("Troll", 1),
            new KeyValuePair<string, int>("Bjorn", 1),
            new KeyValuePair<string, int>("Draugr", 2), new KeyValuePair<string, int>("Blob", 2),
            new KeyValuePair<string, int>("Leech", 2), new KeyValuePair<string, int>("Surtling", 2),
            new KeyValuePair<string, int>("Wraith", 2), new KeyValuePair<string, int>("Abomination", 2),
            new KeyValuePair<string, int>("Wolf", 3), new KeyValuePair<string, int>("Hatchling", 3),
            new KeyValuePair<string, int>("Fenring", 3), new KeyValuePair<string, int>("Ulv", 3),
            new KeyValuePair<string, int>("StoneGolem", 3), new KeyValuePair<string, int>("Bat", 3),
            new KeyValuePair<string, int>("Goblin", 4), new KeyValuePair<string, int>("Lox", 4),
            new KeyValuePair<string, int>("Deathsquito", 4), new KeyValuePair<string, int>("BlobTar", 4),
            new KeyValuePair<string, int>("Unbjorn", 4),
            new KeyValuePair<string, int>("Seeker", 5), new KeyValuePair<string, int>("Gjall", 5),
            new KeyValuePair<string, int>("Tick", 5), new KeyValuePair<string, int>("Dverger", 5),
            new KeyValuePair<string, int>("Hare", 5),
            new KeyValuePair<string, int>("Charred", 6), new KeyValuePair<string, int>("Morgen", 6),
            new KeyValuePair<string, int>("Asksvin", 6), new KeyValuePair<string, int>("Volture", 6),
            new KeyValuePair<string, int>("FallenValkyrie", 6), new KeyValuePair<string, int>("BonemawSerpent", 6),
            new KeyValuePair<string, int>("Fader", 6)
        };

        private static readonly string[] FolkParts =
            { "LodgeBody", "LodgeElder", "LodgeRival", "RingWarden", "KeeperBody", "ArenaFoe" };

        private static readonly HashSet<MonoBehaviour> Homes = new HashSet<MonoBehaviour>();
        private static readonly List<MonoBehaviour> Gone = new List<MonoBehaviour>();
        /// <summary>
        /// Unity overloads == for its objects, so a destroyed component compares equal to null
        /// here.
        /// </summary>
        private static readonly Predicate<MonoBehaviour> IsGone = home => home == null;
        private static int _published = -1;
        private static int _pruneAt = 512;
        private static float _nextPublish;
        private static bool _nestsMissed;
        private static readonly ConditionalWeakTable<MonsterAI, Memo> Memos = new ConditionalWeakTable<MonsterAI, Memo>();

        /// <summary>Per-brain memory only, never sent over the network; it goes away with the brain.</summary>
        private static readonly ConditionalWeakTable<BaseAI, Scare> Scares = new ConditionalWeakTable<BaseAI, Scare>();

        /// <summary>The brain's private fleeing state, read once - it is how a scared creature walks.</summary>
        private static readonly AccessTools.FieldRef<BaseAI, Vector3> FleeTargetOf = SafeAccess.FieldRef<BaseAI, Vector3>("m_fleeTarget");
        /// <summary>
        /// Run writes -100 here before calling Flee again, so the stored update time of the flee
        /// target lies far in the past.
        /// </summary>
        private static readonly AccessTools.FieldRef<BaseAI, float> FleeStampOf = SafeAccess.FieldRef<BaseAI, float>("m_fleeTargetUpdateTime");

        /// <summary>Reused lists.</summary>
        private static readonly List<Character> Crowd = new List<Character>();
        /// <summary>
        /// LightNear scans these pieces and drops destroyed entries as it walks the list.
        /// </summary>
        private static readonly List<Piece> Lanterns = new List<Piece>();
        /// <summary>
        /// The raw strings start null, so the first call to Named always parses, even when the
        /// setting is empty.
        /// </summary>
        private static string[] _never = new string[0], _left = new string[0];
        private static string _neverRaw;
        private static string _leftRaw;

        /// <summary>Tiers cached per prefab hash.</summary>
        private static readonly Dictionary<int, int> PrefabTiers = new Dictionary<int, int>();

        /// <summary>
        /// False until the Enabled setting exists, so every fear stays off before the config is
        /// bound.
        /// </summary>
        internal static bool On => Enabled != null && Enabled.Value;

        /// <summary>
        /// A single fear counts only while the master switch is also on, and a null setting reads
        /// as off.
        /// </summary>
        private static bool Flag(Synced<bool> setting) => On && setting != null && setting.Value;
        /// <summary>
        /// Clamps Gap to 1-6 and falls back to 2 while the setting is not bound; a Gap of 9 gives
        /// 6, and 0 gives 1.
        /// </summary>
        private static int Distance => Gap != null ? Mathf.Clamp(Gap.Value, 1, 6) : 2;

        /// <summary>
        /// Per-brain fear state. Until is the time the current run ends and From is the point to
        /// run from. Wild and Spirit cache the type checks as -1 for unknown, 0 for no and 1 for
        /// yes.
        /// </summary>
        private sealed class Scare
        {
            internal float NextLook;
            internal float Until;
            internal Vector3 From;
            internal int Wild = -1, Spirit = -1;
        }

        private sealed class Memo
        {
            internal Character For;
            internal float Until;
            internal bool Afraid, Weaker;
            internal float HurtUntil;
        }

        /// <summary>
        /// A null setting gives 0; a value of 45 becomes 30, and -5 becomes 0.
        /// </summary>
        internal static float Space => PersonalSpace != null ? Mathf.Clamp(PersonalSpace.Value, 0f, 30f) : 0f;

        /// <summary>
        /// Binds a method of the given type as a delegate that is called non-virtually.
        /// Returns null, with a warning, if the method cannot be reached.
        /// </summary>
        private static Func<BaseAI, float, bool> NonVirtual(Type type, string name, Type[] parameters)
        {
            // Any failure leaves the delegate null, so a caller has to check it before use; the
            // warning names the type and the method.
            try
            {
                // The lookup goes by name and parameter list, so only the UpdateAI(float) overload
                // matches. A method that is not found gives null without the warning in the catch
                // block.
                var method = AccessTools.Method(type, name, parameters);
                return method != null ? AccessTools.MethodDelegate<Func<BaseAI, float, bool>>(method, null, false, new[] { typeof(BaseAI), typeof(float) }) : null;
            }
            catch (Exception error)
            {
                Plugin.Log.LogWarning($"Creature fear could not reach {type.Name}.{name}, so creatures fight as they always have: {error.Message}");
                return null;
            }
        }

        /// <summary>The base-class UpdateAI, reached non-virtually.</summary>
        internal static readonly Func<BaseAI, float, bool> BaseUpdate = NonVirtual(typeof(BaseAI), "UpdateAI", new Type[] { typeof(float) });
        internal static readonly AccessTools.FieldRef<BaseAI, Character> BodyOf = SafeAccess.FieldRef<BaseAI, Character>("m_character");
        // Bound once rather than per call.
        internal static readonly AccessTools.FieldRef<MonsterAI, Character> TargetOf = SafeAccess.FieldRef<MonsterAI, Character>("m_targetCreature");
        /// <summary>
        /// Bound once through SafeAccess to the brain's Flee(float, Vector3), the game's own
        /// fleeing step that Run drives.
        /// </summary>
        private static readonly Func<BaseAI, float, Vector3, bool> Flee = SafeAccess.Call<Func<BaseAI, float, Vector3, bool>>(typeof(BaseAI), "Flee", new[] { typeof(float), typeof(Vector3) });
        internal static readonly Action<BaseAI, float> Idle = SafeAccess.Call<Action<BaseAI, float>>(typeof(BaseAI), "IdleMovement", new[] { typeof(float) });
        internal static readonly Action<BaseAI, bool> Alert = SafeAccess.Call<Action<BaseAI, bool>>(typeof(BaseAI), "SetAlerted", new[] { typeof(bool) });

        /// <summary>Whether the creature is named in the LeftOut list, which fear does not touch.</summary>
        internal static bool LeftAlone(Character body)
        {
            // A null body is never left alone. Otherwise the LeftOut setting is checked against
            // both prefab name and display name through Named.
            return body != null && Named(LeftOut, ref _leftRaw, ref _left, body);
        }

        /// <summary>An untamed, non-boss ghost or wraith.</summary>
        private static bool Spirit(Character body)
        {
            // Tamed creatures and bosses never count, even when their prefab begins with a spirit
            // name.
            if (body == null || body.IsTamed() || body.IsBoss()) return false;
            var prefab = Utils.GetPrefabName(body.gameObject);
            foreach (var sp in Spirits)
                if (prefab.StartsWith(sp, StringComparison.Ordinal)) return true;
            return false;
        }
        internal static bool Wild(Character body)
        {
            // Works like Spirit, but players are excluded as well; a prefab named "Boar" and any
            // prefab beginning with "Boar" both pass.
            if (body == null || body.IsTamed() || body.IsBoss() || body.IsPlayer()) return false;
            var prefab = Utils.GetPrefabName(body.gameObject);
            foreach (var w in Wildlife)
                if (prefab.StartsWith(w, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>Split "a, b" into its words, trimmed, empties dropped - read once per config change rather than once per call.</summary>
        private static string[] Split(string list)
        {
            // A null, empty or whitespace-only list gives an empty array, which makes Named return
            // false at once.
            if (string.IsNullOrWhiteSpace(list)) return new string[0];
            var matched = new List<string>();
            foreach (var p in list.Split(','))
            {
                // Example: " Deer , ,Boar" yields ["Deer", "Boar"], with the blank middle entry
                // dropped.
                var name = p.Trim();
                if (name.Length > 0) matched.Add(name);
            }
            return matched.ToArray();
        }

        /// <summary>A name covers a prefab that equals it, or that adds an underscore suffix to it. A display name is matched only exactly.</summary>
        private static bool Covers(string name, string prefab)
        {
            // Example with the name "Deer": "deer" matches by case-insensitive equality, "Deer_x"
            // matches through the underscore rule, and "Deer2" does not, because the character
            // after the name is not '_'.
            if (string.IsNullOrEmpty(prefab)) return false;
            if (string.Equals(name, prefab, StringComparison.OrdinalIgnoreCase)) return true;
            // The length test runs first, so indexing at name.Length never goes past the end of
            // the prefab name.
            return prefab.Length > name.Length && prefab[name.Length] == '_' && prefab.StartsWith(name, StringComparison.OrdinalIgnoreCase);
        }
        private static bool Listed(string[] names, string prefab, string shown)
        {
            // A display name gets no suffix rule, only exact case-insensitive equality.
            foreach (var n in names)
                if (Covers(n, prefab) || (!string.IsNullOrEmpty(shown) && string.Equals(n, shown, StringComparison.OrdinalIgnoreCase))) return true;
            return false;
        }

        /// <summary>Whether a configured list names this creature. The list is re-parsed only when the setting changes.</summary>
        private static bool Named(Synced<string> setting, ref string raw, ref string[] parsed, Character body)
        {
            var now = setting != null ? setting.Value : "";
            // Comparing with the last raw value lets a config change take effect on the next call.
            // The ref parameters let one method serve both lists.
            if (!string.Equals(now, raw, StringComparison.Ordinal)) { raw = now; parsed = Split(now); }
            if (parsed.Length == 0) return false;
            // The creature's m_name is localized into the name players see; before Localization
            // exists, the raw m_name is compared instead.
            var shown = Localization.instance != null ? Localization.instance.Localize(body.m_name) : body.m_name;
            return Listed(parsed, Utils.GetPrefabName(body.gameObject), shown);
        }

        /// <summary>Whether liquid stands more than half a metre above the solid ground here.</summary>
        internal static bool Wet(Vector3 at)
        {
            // While no zone system is loaded, nothing counts as water.
            if (ZoneSystem.instance == null) return false;
            var ground = ZoneSystem.instance.GetSolidHeight(at);
            // Example: solid ground at 10 and a liquid level of 10.8 give a depth of 0.8, so the
            // spot is wet; liquid at 10.4 is only 0.4 deep, so the spot is dry.
            return Floating.GetLiquidLevel(at, 1f, LiquidType.All) - ground > 0.5f;
        }

        /// <summary>A torch in either hand, not merely carried.</summary>
        internal static bool HoldsTorch(Player player)
        {
            if (player == null) return false;
            // Only equipped items are checked, so a torch carried in the bag does not count.
            foreach (var item in player.GetInventory().GetEquippedItems())
                if (item != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch) return true;
            return false;
        }

        /// <summary>Whether any enabled light under the piece is shining.</summary>
        private static bool Lit(Piece piece)
        {
            // Passing false skips inactive children. A light must also be enabled and brighter
            // than an intensity of 0.05.
            foreach (var light in piece.GetComponentsInChildren<Light>(false))
                if (light != null && light.enabled && light.intensity > 0.05f) return true;
            return false;
        }

        /// <summary>
        /// Something bright nearby: a living player holding a torch, a fire area, or a lit
        /// piece within six metres. The position returned is where the light stands.
        /// </summary>
        internal static bool LightNear(Character body, out Vector3 at)
        {
            // Checks run in a fixed order: torch-bearing players, then fire areas, then known lit
            // pieces. The first hit wins and its position is returned.
            var origin = body.transform.position;
            foreach (var player in Player.GetAllPlayers())
            {
                if (player == null || player.IsDead() || !HoldsTorch(player)) continue;
                var delta = player.transform.position - origin;
                // The squared limit of 64.8 lets a torch-bearer scare a spirit from a little over
                // eight metres, farther than the six metres used for fire areas and pieces.
                if (delta.sqrMagnitude <= 64.799995f) { at = player.transform.position; return true; }
            }
            var fire = EffectArea.IsPointInsideArea(origin, EffectArea.Type.Fire, ShyReach);
            if (fire != null) { at = fire.transform.position; return true; }
            // Walking backwards means RemoveAt on a destroyed piece does not skip the next entry.
            for (var i = Lanterns.Count - 1; i >= 0; i--)
            {
                var piece = Lanterns[i];
                if (piece == null) { Lanterns.RemoveAt(i); continue; }
                var delta = piece.transform.position - origin;
                // Distance is checked before Lit, because Lit searches all the children of the
                // piece.
                if (delta.sqrMagnitude > ShyReach * ShyReach || !Lit(piece)) continue;
                at = piece.transform.position;
                return true;
            }
            // When no light is found, the out position is zero and carries no meaning.
            at = Vector3.zero; return false;
        }

        /// <summary>Marks a strike at this spot; wildlife near it panics for the next eight seconds.</summary>
        internal static void Strike(Vector3 at)
        {
            // Only one strike is remembered; a new strike replaces the spot and restarts the
            // eight-second window.
            _panicAt = at;
            _panicUntil = Time.time + PanicHold;
        }

        /// <summary>
        /// Shared storm state: Storm and Strike write it and Look reads it. It is not kept per
        /// creature.
        /// </summary>
        private static float _nextStrike;
        private static float _panicUntil;
        private static Vector3 _panicAt;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void Storm(Player __instance)
        {
            // Runs for the local player only, so each client rolls strikes around its own player.
            // _nextStrike throttles everything after this check.
            if (__instance == null || __instance != Player.m_localPlayer || Time.time < _nextStrike) return;
            if (!Flag(Thunder)) return;
            var env = EnvMan.instance != null ? EnvMan.instance.GetCurrentEnvironment() : null;
            if (env == null || env.m_name.IndexOf("thunder", StringComparison.OrdinalIgnoreCase) < 0)
            {
                // Outside a thunder environment it checks again two seconds later, not every
                // frame.
                _nextStrike = Time.time + 2f;
                return;
            }
            // Example: an angle of 90 turns Vector3.forward to point along +x, and a dist of 30
            // puts the strike 30 metres from the player along +x. That spot is inside Look's
            // 45-metre reach for wildlife standing near the player.
            _nextStrike = Time.time + UnityEngine.Random.Range(6f, 16f);
            var angle = UnityEngine.Random.Range(0f, 360f);
            var dist = UnityEngine.Random.Range(15f, 40f);
            var dir = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
            Strike(__instance.transform.position + dir * dist);
        }

        /// <summary>Cached on the brain.</summary>
        private static bool IsWild(BaseAI ai, Character body)
        {
            // GetOrCreateValue makes a fresh Scare on first use, and its Wild of -1 forces exactly
            // one real check.
            var scare = Scares.GetOrCreateValue(ai);
            if (scare.Wild < 0) scare.Wild = Wild(body) ? 1 : 0;
            return scare.Wild == 1;
        }

        /// <summary>Decides what, if anything, this creature is afraid of now: a light for a spirit, a recent strike for wildlife.</summary>
        private static void Look(BaseAI ai, Character body, Scare scare, float now)
        {
            // A creature on the LeftOut list has any running fear cleared.
            if (LeftAlone(body)) { scare.Until = 0f; return; }
            if (scare.Spirit < 0) scare.Spirit = Spirit(body) ? 1 : 0;
            Vector3 at;
            // Light is tested before thunder and returns early, so a spirit near light never
            // reaches the strike test. The hold is refreshed on every look, so fleeing lasts 1.2
            // seconds after the light is last seen.
            if (Flag(Shy) && scare.Spirit == 1 && LightNear(body, out at)) { scare.From = at; scare.Until = now + ShyHold; return; }
            // Example: a deer 30 metres from the strike gives a squared distance of 900, within
            // 2025, so it flees from the strike spot until the shared panic window ends; at 50
            // metres (2500) it stays calm.
            if (Flag(Thunder) && IsWild(ai, body) && now < _panicUntil && (body.transform.position - _panicAt).sqrMagnitude <= StrikeReach * StrikeReach) { scare.From = _panicAt; scare.Until = _panicUntil; }
        }

        /// <summary>One step of a run. With DryFeet on, wildlife picks a new flee target up to four times while the chosen one is in water.</summary>
        private static void Run(BaseAI ai, float dt, Vector3 from, Character body)
        {
            // Flee always runs once first; the water check only replaces the target it chose.
            Flee(ai, dt, from);
            if (!Flag(DryFeet) || FleeTargetOf == null || FleeStampOf == null || !IsWild(ai, body) || LeftAlone(body)) return;
            // Each retry sets the flee timestamp to -100 before Flee runs again. After four wet
            // picks the last target is kept even if it is wet.
            for (var i = 0; i < 4 && Wet(FleeTargetOf(ai)); i++) { FleeStampOf(ai) = -100f; Flee(ai, dt, from); }
        }

        /// <summary>Each brain update, after BaseAI's own step: while a fear lasts the creature runs, and the subclass's step is skipped.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(BaseAI), "UpdateAI")]
        private static void Fear(BaseAI __instance, float dt, ref bool __result)
        {
            var body = BodyOf != null ? BodyOf(__instance) : null;
            // A false base step (a brain this machine does not own) leaves the creature alone.
            if (!__result || !On || body == null || Flee == null) return;
            var scare = Scares.GetOrCreateValue(__instance);
            var now = Time.time;
            if (now >= scare.Until) Look(__instance, body, scare, now);
            if (now >= scare.Until) return;
            Run(__instance, dt, scare.From, body);
            // A false result stops the subclass's step (hunting, idling) after its base call.
            __result = false;
        }
    }
}
