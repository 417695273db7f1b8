/*
 * The world tools the add-on holds: the cysara world command and the runaway objects watch. Run
 * takes the words after cysara world. count, find, remove, reset and places look at or change the
 * world around the admin; a change is shown first and carried out by confirm, right after Backup,
 * the point every backup goes through (QolAdminBackup's prefix on it saves the world and makes
 * the stamped copy). undo puts back what the last remove or fix took, as it was. Player builds,
 * tames, graves, items players own and ground edits are kept unless the words hold builds. The
 * watch (Tick) counts what is in the zones around each player every 10 seconds and tells admins
 * when one thing gains more than the limit in a zone within a minute; fix then takes the new
 * copies away.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class WorldTools
    {
        internal static Synced<bool> Enabled;
        internal static Synced<bool> Watch;
        internal static Synced<int> Limit;

        /// <summary>
        /// count and remove look this far around the player when no radius or zone is given.
        /// </summary>
        private const float DefaultRadius = 32f;
        private const float MostRadius = 1000f;
        /// <summary>
        /// find lists this many places, nearest first, and counts the rest.
        /// </summary>
        private const int MostListed = 20;
        /// <summary>
        /// The watch counts every LookEvery seconds, compares with the counts of the last Window
        /// seconds, and leaves a zone alone for Grace seconds after it first sees it or resets it.
        /// </summary>
        private const float LookEvery = 10f;
        private const float Window = 60f;
        private const float Grace = 120f;

        /// <summary>
        /// A change shown to the admin and waiting for confirm: the objects to take away (remove,
        /// reset, fix), the zone (reset, places) and the runaway a fix answers.
        /// </summary>
        private sealed class Change
        {
            internal string Verb;
            internal Vector2s Zone;
            internal List<ZDO> Objects = new List<ZDO>();
            internal Runaway Alert;
        }

        /// <summary>
        /// One thing that gained too fast in one zone: from Before to Now within Seconds.
        /// </summary>
        internal sealed class Runaway
        {
            internal Vector2s Zone;
            internal int Prefab;
            internal int Before;
            internal int Now;
            internal float Seconds;
        }

        private sealed class Sample
        {
            internal float Time;
            internal Dictionary<int, int> Counts;
        }

        /// <summary>
        /// A zone the watch counts: when it first saw it, and its counts of the last minute.
        /// </summary>
        private sealed class Watched
        {
            internal float Seen;
            internal readonly List<Sample> Samples = new List<Sample>();
        }

        private static Change _pending;
        /// <summary>
        /// What the last remove or fix took, kept for undo: each thing's ZDO as saved, with all it held.
        /// </summary>
        private static readonly List<byte[]> LastTaken = new List<byte[]>();
        /// <summary>
        /// The game's own way to make an object for a ZDO, which undo uses to bring each thing back.
        /// </summary>
        private static readonly Func<ZNetScene, ZDO, GameObject> CreateObject = SafeAccess.Call<Func<ZNetScene, ZDO, GameObject>>(typeof(ZNetScene), "CreateObject");
        private static readonly Dictionary<Vector2s, Watched> Zones = new Dictionary<Vector2s, Watched>();
        /// <summary>
        /// Runaways told and not fixed yet; each is told once.
        /// </summary>
        internal static readonly List<Runaway> Alerts = new List<Runaway>();
        private static float _nextLook;
        /// <summary>
        /// QolAdminBackup.Copies as the last Backup saw it.
        /// </summary>
        private static int _copiesSeen;

        /// <summary>
        /// The backup right before a change. Its hooks save the world and copy it; this answers
        /// with the line shown to the admin, which says whether a copy was made.
        /// </summary>
        internal static string Backup()
        {
            if (ZNet.instance == null || ZNet.World == null || !ZNet.instance.IsServer()) return Loc.T("world_backup_none");
            // The hooks count each copy they make, so a count that moved since the last backup
            // means this one made a copy.
            bool made = QolAdminBackup.Copies != _copiesSeen;
            _copiesSeen = QolAdminBackup.Copies;
            return made ? Loc.T("world_backup_done", ZNet.World.m_worldName, QolAdminBackup.LastCopy)
                : Loc.T("world_backup_failed", ZNet.World.m_worldName);
        }

        /// <summary>
        /// The words after cysara world. Only admins get through, and only with World tools on,
        /// except fix, confirm and undo while the runaway watch is on.
        /// </summary>
        internal static string Run(string[] words)
        {
            if (!QolAdmin.IsAdmin()) return Loc.T("qoladmin_admin_only");
            if (words == null) words = new string[0];
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            bool watchVerb = verb == "fix" || verb == "confirm" || verb == "undo";
            if (!QolAdmin.On(Enabled) && !(watchVerb && QolAdmin.On(Watch))) return Loc.T("qoladmin_off", "World tools");
            if (!ZNet.instance.IsServer() || ZDOMan.instance == null || ZNetScene.instance == null || ZoneSystem.instance == null)
                return Loc.T("world_server_only");
            switch (verb)
            {
                case "count": return Count(words);
                case "find": return Find(words);
                case "remove": return Remove(words);
                case "reset": return Reset(words);
                case "places": return Places();
                case "confirm": return Confirm(words);
                case "undo": return Undo();
                case "fix": return Fix();
                default: return Loc.T("world_usage");
            }
        }

        // --- the tools ---

        /// <summary>
        /// Where count, remove, reset and fix look: a radius around a point, or one zone.
        /// </summary>
        private struct Area
        {
            internal Vector3 At;
            internal float Radius;
            internal bool Zone;
            internal Vector2s Id;
        }

        private static bool Here(out Vector3 at)
        {
            at = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero;
            return Player.m_localPlayer != null;
        }

        /// <summary>
        /// The words from index from on: a number is the radius (1 to 1000 m), zone means the
        /// player's zone; without either, DefaultRadius.
        /// </summary>
        private static Area AreaOf(string[] words, int from, Vector3 at)
        {
            Area area = new Area { At = at, Radius = DefaultRadius, Id = ZoneSystem.GetZone(at) };
            for (int i = from; i < words.Length; i++)
            {
                float radius;
                if (string.Equals(words[i], "zone", StringComparison.OrdinalIgnoreCase)) area.Zone = true;
                else if (float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out radius)) area.Radius = Mathf.Clamp(radius, 1f, MostRadius);
            }
            return area;
        }

        private static string Name(Area area)
        {
            return area.Zone ? Loc.T("world_in_zone", area.Id) : Loc.T("world_in_radius", area.Radius.ToString("0.#", CultureInfo.InvariantCulture));
        }

        private static bool Has(string[] words, string word)
        {
            return Array.Exists(words, w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase));
        }

        private static GameObject PrefabOf(ZDO zdo) { return ZNetScene.instance.GetPrefab(zdo.GetPrefab()); }

        private static string PrefabName(int hash)
        {
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(hash) : null;
            return prefab != null ? prefab.name : hash.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A prefab by its name, in any case.
        /// </summary>
        private static GameObject Resolve(string name)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(name);
            if (prefab != null) return prefab;
            foreach (string known in ZNetScene.instance.GetPrefabNames())
                if (string.Equals(known, name, StringComparison.OrdinalIgnoreCase)) return ZNetScene.instance.GetPrefab(known);
            return null;
        }

        /// <summary>
        /// Every object in the area whose prefab the game knows.
        /// </summary>
        private static List<ZDO> In(Area area)
        {
            Vector3 reach = new Vector3(area.Radius, 0f, area.Radius);
            Vector2s low = area.Zone ? area.Id : ZoneSystem.GetZone(area.At - reach);
            Vector2s high = area.Zone ? area.Id : ZoneSystem.GetZone(area.At + reach);
            List<ZDO> found = new List<ZDO>();
            List<ZDO> zone = new List<ZDO>();
            for (int y = low.y; y <= high.y; y++)
                for (int x = low.x; x <= high.x; x++)
                {
                    zone.Clear();
                    ZDOMan.instance.FindObjects(new Vector2s(x, y), zone);
                    foreach (ZDO zdo in zone)
                        if (PrefabOf(zdo) != null && (area.Zone || Utils.DistanceXZ(zdo.GetPosition(), area.At) <= area.Radius)) found.Add(zdo);
                }
            return found;
        }

        /// <summary>
        /// Players always stay. Player builds (a creator), tames, graves (an owner), items players
        /// own (a crafter) and ground edits (a zone's terrain compiler) stay unless builds was given.
        /// </summary>
        internal static bool Kept(ZDO zdo, bool builds)
        {
            GameObject prefab = PrefabOf(zdo);
            if (prefab != null && prefab.GetComponent<Player>() != null) return true;
            if (builds) return false;
            return zdo.GetLong(ZDOVars.s_creator) != 0L || zdo.GetBool(ZDOVars.s_tamed) || zdo.GetLong(ZDOVars.s_owner) != 0L
                || zdo.GetLong(ZDOVars.s_crafterID) != 0L || (prefab != null && prefab.GetComponent<TerrainComp>() != null);
        }

        private static string Count(string[] words)
        {
            Vector3 at;
            if (!Here(out at)) return Loc.T("qoladmin_no_player");
            Area area = AreaOf(words, 1, at);
            List<ZDO> found = In(area);
            if (found.Count == 0) return Loc.T("world_nothing", Name(area));
            List<string> lines = new List<string> { Loc.T("world_count_head", Name(area), found.Count) };
            foreach (var group in found.GroupBy(z => PrefabOf(z).name).OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal))
                lines.Add(Loc.T("world_count_line", group.Key, group.Count()));
            return string.Join("\n", lines.ToArray());
        }

        private static string Find(string[] words)
        {
            Vector3 at;
            if (!Here(out at)) return Loc.T("qoladmin_no_player");
            if (words.Length < 2) return Loc.T("world_need_name", "find");
            GameObject prefab = Resolve(words[1]);
            if (prefab == null) return Loc.T("world_unknown", words[1]);
            List<ZDO> all = new List<ZDO>();
            int index = 0;
            while (!ZDOMan.instance.GetAllZDOsWithPrefabIterative(prefab.name, all, ref index)) { }
            if (all.Count == 0) return Loc.T("world_find_none", prefab.name);
            all.Sort((a, b) => Utils.DistanceXZ(a.GetPosition(), at).CompareTo(Utils.DistanceXZ(b.GetPosition(), at)));
            List<string> lines = new List<string> { Loc.T("world_find_head", all.Count, prefab.name) };
            for (int i = 0; i < all.Count && i < MostListed; i++)
            {
                Vector3 p = all[i].GetPosition();
                lines.Add(Loc.T("world_find_line", p.x.ToString("0"), p.z.ToString("0"), all[i].GetSector(), Utils.DistanceXZ(p, at).ToString("0")));
            }
            if (all.Count > MostListed) lines.Add(Loc.T("world_find_more", all.Count - MostListed));
            return string.Join("\n", lines.ToArray());
        }

        private static string Remove(string[] words)
        {
            _pending = null;
            Vector3 at;
            if (!Here(out at)) return Loc.T("qoladmin_no_player");
            if (words.Length < 2) return Loc.T("world_need_name", "remove");
            GameObject prefab = Resolve(words[1]);
            if (prefab == null) return Loc.T("world_unknown", words[1]);
            Area area = AreaOf(words, 2, at);
            int hash = prefab.name.GetStableHashCode();
            Change change = new Change { Verb = "remove" };
            int kept = Sort(In(area).FindAll(z => z.GetPrefab() == hash), Has(words, "builds"), change.Objects);
            string note = kept > 0 ? " " + Loc.T("world_kept", kept) : "";
            if (change.Objects.Count == 0) return Loc.T("world_remove_none", prefab.name, Name(area)) + note;
            _pending = change;
            return Loc.T("world_remove_preview", change.Objects.Count, prefab.name, Name(area)) + note + "\n" + Loc.T("world_confirm_hint");
        }

        /// <summary>
        /// Puts the objects that may go into taken and answers how many players' own ones stay
        /// (the players themselves are not told of).
        /// </summary>
        private static int Sort(List<ZDO> objects, bool builds, List<ZDO> taken)
        {
            int kept = 0;
            foreach (ZDO zdo in objects)
            {
                if (Kept(zdo, true)) continue;
                if (Kept(zdo, builds)) kept++;
                else taken.Add(zdo);
            }
            return kept;
        }

        private static string Reset(string[] words)
        {
            _pending = null;
            Vector3 at;
            if (!Here(out at)) return Loc.T("qoladmin_no_player");
            Area area = new Area { At = at, Zone = true, Id = ZoneSystem.GetZone(at) };
            Change change = new Change { Verb = "reset", Zone = area.Id };
            int kept = Sort(In(area), Has(words, "builds"), change.Objects);
            _pending = change;
            return Loc.T("world_reset_preview", change.Objects.Count, area.Id) + (kept > 0 ? " " + Loc.T("world_kept", kept) : "")
                + "\n" + Loc.T("world_confirm_hint");
        }

        private static string Places()
        {
            _pending = null;
            Vector3 at;
            if (!Here(out at)) return Loc.T("qoladmin_no_player");
            Vector2s zone = ZoneSystem.GetZone(at);
            ZoneSystem.LocationInstance location;
            if (!ZoneSystem.instance.m_locationInstances.TryGetValue(zone, out location) || location.m_location == null)
                return Loc.T("world_places_none", zone);
            _pending = new Change { Verb = "places", Zone = zone };
            return Loc.T("world_places_preview", location.m_location.m_prefabName, zone) + "\n" + Loc.T("world_confirm_hint");
        }

        /// <summary>
        /// Carries out the change waiting, right after the backup.
        /// </summary>
        private static string Confirm(string[] words)
        {
            Change change = _pending;
            if (change == null) return Loc.T("world_confirm_none");
            _pending = null;
            // nobackup would skip the copy, but QolAdminBackup drops that word before Run gets it.
            string backup = Has(words, "nobackup") ? "" : Backup() + "\n";
            switch (change.Verb)
            {
                case "reset":
                {
                    int taken = Take(change.Objects, null);
                    TakeLocations(change.Zone);
                    ZoneSystem.instance.ResetZone(change.Zone);
                    // The watch leaves it alone for a while again, as a zone just made.
                    Zones.Remove(change.Zone);
                    Alerts.RemoveAll(a => a.Zone == change.Zone);
                    return backup + Loc.T("world_reset_done", change.Zone, taken);
                }
                case "places":
                {
                    ZoneSystem.LocationInstance location = ZoneSystem.instance.m_locationInstances[change.Zone];
                    TakeLocations(change.Zone);
                    ZoneSystem.instance.RegisterLocation(location.m_location, location.m_position, false);
                    ZoneSystem.instance.PlaceLocation(change.Zone);
                    return backup + Loc.T("world_places_done", location.m_location.m_prefabName, change.Zone);
                }
                default:
                {
                    LastTaken.Clear();
                    int taken = Take(change.Objects, LastTaken);
                    if (change.Alert != null) Alerts.Remove(change.Alert);
                    return backup + Loc.T("world_removed", taken);
                }
            }
        }

        /// <summary>
        /// Takes the objects still there away, without drops, noting each in record when given.
        /// </summary>
        private static int Take(List<ZDO> objects, List<byte[]> record)
        {
            int taken = 0;
            foreach (ZDO zdo in objects)
            {
                if (!zdo.IsValid()) continue;
                if (record != null) { ZPackage saved = new ZPackage(); zdo.Save(saved); record.Add(saved.GetArray()); }
                ZNetView view = ZNetScene.instance.FindInstance(zdo);
                if (view != null)
                {
                    view.ClaimOwnership();
                    ZNetScene.instance.Destroy(view.gameObject);
                }
                else
                {
                    zdo.SetOwner(ZDOMan.GetSessionID());
                    ZDOMan.instance.DestroyZDO(zdo);
                }
                taken++;
            }
            return taken;
        }

        /// <summary>
        /// Takes away the dungeons and camps standing in a zone, before they are set down again.
        /// </summary>
        private static void TakeLocations(Vector2s zone)
        {
            foreach (Location location in UnityEngine.Object.FindObjectsOfType<Location>())
                if (ZoneSystem.GetZone(location.transform.position) == zone) UnityEngine.Object.Destroy(location.gameObject);
        }

        private static string Undo()
        {
            if (LastTaken.Count == 0) return Loc.T("world_undo_none");
            int back = 0;
            foreach (byte[] gone in LastTaken)
            {
                ZDO zdo = ZDOMan.instance.CreateNewZDO(Vector3.zero, 0);
                zdo.Load(new ZPackage(gone));
                if (CreateObject?.Invoke(ZNetScene.instance, zdo) != null) back++;
                else ZDOMan.instance.DestroyZDO(zdo);
            }
            LastTaken.Clear();
            return Loc.T("world_undone", back);
        }

        /// <summary>
        /// Shows the fix of the last runaway told: the newest copies beyond what the zone held
        /// before, players' own ones kept.
        /// </summary>
        private static string Fix()
        {
            _pending = null;
            if (Alerts.Count == 0) return Loc.T("world_fix_none");
            Runaway alert = Alerts[Alerts.Count - 1];
            string name = PrefabName(alert.Prefab);
            int now = 0;
            List<ZDO> copies = new List<ZDO>();
            foreach (ZDO zdo in In(new Area { Zone = true, Id = alert.Zone }))
            {
                if (zdo.GetPrefab() != alert.Prefab || !Counted(zdo)) continue;
                now++;
                if (!Kept(zdo, false)) copies.Add(zdo);
            }
            int extra = Mathf.Min(now - alert.Before, copies.Count);
            if (extra <= 0)
            {
                Alerts.Remove(alert);
                return Loc.T("world_fix_nothing", name, alert.Zone, alert.Before);
            }
            copies.Sort((a, b) => b.m_uid.ID.CompareTo(a.m_uid.ID));
            _pending = new Change { Verb = "fix", Zone = alert.Zone, Alert = alert, Objects = copies.GetRange(0, extra) };
            return Loc.T("world_fix_preview", extra, name, alert.Zone, alert.Before) + "\n" + Loc.T("world_confirm_hint");
        }

        // --- the runaway watch ---

        /// <summary>
        /// Player builds never count.
        /// </summary>
        private static bool Counted(ZDO zdo) { return zdo.GetLong(ZDOVars.s_creator) == 0L; }

        /// <summary>
        /// On the server with the watch on, every LookEvery seconds: counts the zones around each
        /// player and tells admins of each new runaway.
        /// </summary>
        internal static void Tick()
        {
            if (!QolAdmin.On(Watch) || ZNet.instance == null || !ZNet.instance.IsServer() || ZDOMan.instance == null
                || ZNetScene.instance == null || ZoneSystem.instance == null) return;
            if (Time.time < _nextLook) return;
            _nextLook = Time.time + LookEvery;
            int limit = Limit != null ? Limit.Value : 300;
            foreach (Vector2s zone in AroundPlayers())
                foreach (Runaway runaway in Look(zone, Time.time, CountZone(zone), limit))
                    Tell(runaway);
        }

        private static HashSet<Vector2s> AroundPlayers()
        {
            List<Vector3> spots = new List<Vector3>();
            foreach (Player player in Player.GetAllPlayers()) spots.Add(player.transform.position);
            foreach (ZNetPeer peer in ZNet.instance.GetPeers()) spots.Add(peer.m_refPos);
            int area = ZoneSystem.instance.m_activeArea;
            HashSet<Vector2s> zones = new HashSet<Vector2s>();
            foreach (Vector3 spot in spots)
            {
                Vector2s center = ZoneSystem.GetZone(spot);
                for (int y = center.y - area; y <= center.y + area; y++)
                    for (int x = center.x - area; x <= center.x + area; x++) zones.Add(new Vector2s(x, y));
            }
            return zones;
        }

        private static Dictionary<int, int> CountZone(Vector2s zone)
        {
            List<ZDO> objects = new List<ZDO>();
            ZDOMan.instance.FindObjects(zone, objects);
            Dictionary<int, int> counts = new Dictionary<int, int>();
            foreach (ZDO zdo in objects)
            {
                if (!Counted(zdo)) continue;
                int count;
                counts.TryGetValue(zdo.GetPrefab(), out count);
                counts[zdo.GetPrefab()] = count + 1;
            }
            return counts;
        }

        /// <summary>
        /// The watch's rule for one zone at one look. A thing whose count now is more than limit
        /// above its lowest count of the last minute is a runaway, told once until fixed; a zone
        /// first seen (just made, or just reset) less than two minutes ago is left alone.
        /// </summary>
        internal static List<Runaway> Look(Vector2s zone, float now, Dictionary<int, int> counts, int limit)
        {
            List<Runaway> found = new List<Runaway>();
            Watched watched;
            if (!Zones.TryGetValue(zone, out watched)) Zones[zone] = watched = new Watched { Seen = now };
            watched.Samples.RemoveAll(s => now - s.Time > Window);
            if (now - watched.Seen >= Grace)
                foreach (KeyValuePair<int, int> count in counts)
                {
                    // The latest of the lowest counts, so the time tells how fast it grew since.
                    Sample low = null;
                    int lowest = count.Value;
                    foreach (Sample sample in watched.Samples)
                    {
                        int was;
                        sample.Counts.TryGetValue(count.Key, out was);
                        if (was <= lowest) { lowest = was; low = sample; }
                    }
                    if (low == null || count.Value - lowest <= limit || Alerts.Exists(a => a.Zone == zone && a.Prefab == count.Key)) continue;
                    Runaway runaway = new Runaway { Zone = zone, Prefab = count.Key, Before = lowest, Now = count.Value, Seconds = now - low.Time };
                    Alerts.Add(runaway);
                    found.Add(runaway);
                }
            watched.Samples.Add(new Sample { Time = now, Counts = counts });
            return found;
        }

        private static void Tell(Runaway runaway)
        {
            int perMinute = Mathf.RoundToInt((runaway.Now - runaway.Before) * 60f / Mathf.Max(runaway.Seconds, LookEvery));
            string text = Loc.T("world_runaway", PrefabName(runaway.Prefab), runaway.Zone, runaway.Before, runaway.Now,
                runaway.Seconds.ToString("0", CultureInfo.InvariantCulture), perMinute);
            Plugin.Log.LogWarning(text);
            if (QolAdmin.IsAdmin()) QolAdmin.Say(text);
        }
    }

    /// <summary>
    /// Console command cysara; its world words go to WorldTools.Run, whose answer is shown.
    /// </summary>
    internal sealed class QolWorldCommand : ConsoleCommand
    {
        public override string Name { get { return "cysara"; } }
        public override string Help { get { return Loc.T("world_usage"); } }
        public override bool IsCheat { get { return false; } }

        public override void Run(string[] args)
        {
            if (args == null || args.Length == 0 || !string.Equals(args[0], "world", StringComparison.OrdinalIgnoreCase)) { QolAdmin.Say(Loc.T("world_usage")); return; }
            string[] words = new string[args.Length - 1];
            Array.Copy(args, 1, words, 0, words.Length);
            QolAdmin.Say(WorldTools.Run(words));
        }

        public override List<string> CommandOptionList() { return new List<string> { "world" }; }
    }
}
