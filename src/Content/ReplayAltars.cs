/*
 * Lists the world's boss replay altar locations and can pin them on the map. It also holds helpers
 * that copy meshes, embers and lights from the game's prefabs and register altar locations. The
 * console command checks for a world and admin rights. On the server it reads the zone system's
 * location instances directly; a client sends an empty routed RPC to the server instead, and shows
 * and pins the list the server sends back. Collect
 * keeps only instances whose prefab name is in AltarNames. Show sorts them by flat distance and
 * prints them grouped per altar type in AltarNames order, adding a saved boss pin for each one
 * unless a matching pin is already close by. PointTo asks the game to discover the nearest
 * location of a given name and mark it.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    // Altars where the bosses can be faced again, placed in the world as
    // locations of their own. The console command below lists every one the world
    // holds, nearest first, and with "pin" marks them on the map.
    [HarmonyPatch]
    internal static class ReplayAltars
    {
        internal const string MosskinPrefab = "MP_MosskinAltar";
        internal const string GravejarlPrefab = "MP_GravejarlAltar";
        internal const string MosskinLabel = "MP_Altar_Mosskin";
        internal const string GravejarlLabel = "MP_Altar_Gravejarl";
        internal const string VordrPrefab = "MP_VordrAltar";
        internal const string VordrLabel = "MP_Altar_Vordr";

        private const float BossAltarClearance = 300f;

        private const float SmallestSize = 0.01f;

        private const float FelledReach = 100f;

        internal const string ListRpc = "CysaRa_AltarList";
        internal const string ListResultRpc = "CysaRa_AltarListResult";
        private const int MaxListed = 300;

        private const string HearthSource = "hearth";
        private const string HearthWorn = "worn/high";
        private const string HearthAshes = "_enabled_high/ashbed";
        private const string HearthStoneMaterial = "HearthBroken_mat";
        private const string HearthStoneMesh = "NewHearthDestruction";
        private const string BrazierSource = "piece_brazierfloor01";
        private const string BrazierBody = "new";
        private const string BrazierEmbers = "_enabled";
        private const string ReedSource = "swampplant2";
        private const string ReedMesh = "default";
        private const string SpareReedSource = "Pickable_Flax_Wild";
        private const string SpareReedMesh = "ripe";

        internal const string HraevengrPrefab = "MP_HraevengrAltar";
        internal const string HraevengrLabel = "MP_Altar_Hraevengr";
        internal const float HighSeatLevelRadius = 12.5f;
        internal const string KrakenPrefab = "MP_KrakenAltar";
        internal const string KrakenPin = "krakenaltar_pin";
        internal const string UlfarrPrefab = "MP_UlfarrAltar";
        internal const string UlfarrLabel = "MP_Altar_Ulfarr";
        private const string UlfarrFire = "fire_pit";

        private static readonly Queue<IEnumerator> Waiting = new Queue<IEnumerator>();
        private static readonly HashSet<string> Running = new HashSet<string>();
        private static readonly Dictionary<string, bool> WasOn = new Dictionary<string, bool>();
        private static bool _driving;
        private static bool _registered;

        // Whether the answer the server sends back should be pinned on the map.
        private static bool _pinAnswer;

        private static readonly string[] Bosses =
        {
            "MP_Mosskin", "MP_Vordr", "MP_Gravejarl", "MP_RedOne", "MP_Ulfarr", "MP_Bokr", "MP_Thogn", "MP_Hraevengr",
        };

        // Every altar, and beside it the name its pin carries, in the same order.
        private static readonly string[] AltarNames =
        {
            MosskinPrefab, GravejarlPrefab, VordrPrefab, UlfarrPrefab, "MP_BokrAltar", "MP_ThognAltar", HraevengrPrefab, KrakenPrefab,
        };

        /// <summary>
        /// Paired by index with AltarNames, so both arrays must keep the same length and order.
        /// </summary>
        private static readonly string[] AltarPins =
        {
            "mosskin_altar_pin", "gravejarl_altar_pin", "vordr_altar_pin", "ulfarr_altar_pin",
            "bokr_altar_pin", "thogn_altar_pin", "hraevengr_altar_pin", KrakenPin,
        };

        /// <summary>
        /// Both settings must be on; a SeaAltar setting that is still null counts as off.
        /// </summary>
        internal static bool KrakenAltarsOn => LivingWater.On && SeaAltar.Enabled != null && SeaAltar.Enabled.Value;

        internal static List<string> Command(string[] args)
        {
            List<string> lines = new List<string>();
            // Only the second argument is read, and any casing of "pin" turns pinning on.
            bool pin = args != null && args.Length > 1
                && string.Equals(args[1], "pin", System.StringComparison.OrdinalIgnoreCase);
            if (ZNet.instance == null || ZoneSystem.instance == null || ZRoutedRpc.instance == null)
            {
                lines.Add(Loc.T("altars_no_world"));
                return lines;
            }

            if (!AdminPanel.LocalAdmin())
            {
                lines.Add(Loc.T("altars_not_admin"));
                return lines;
            }

            // A server, including one hosted by the local player, has the full location table, so
            // it answers at once.
            if (ZNet.instance.IsServer())
            {
                lines.AddRange(Show(Collect(ZoneSystem.instance), pin));
                return lines;
            }

            ZNetPeer server = ZNet.instance.GetServerPeer();
            if (server == null)
            {
                lines.Add(Loc.T("altars_no_world"));
                return lines;
            }

            // A client asks the server; its answer comes back by RPC.
            _pinAnswer = pin;
            ZRoutedRpc.instance.InvokeRoutedRPC(server.m_uid, ListRpc, new ZPackage());
            lines.Add(Loc.T("altars_asked"));
            return lines;
        }

        private static List<string> Show(List<Spot> spots, bool pin)
        {
            List<string> lines = new List<string>();
            Player player = Player.m_localPlayer;

            // Measured from the player when there is one, and from the world's centre
            // when there is not.
            Vector3 from = player != null ? player.transform.position : Vector3.zero;
            lines.Add(Loc.T(player != null ? "altars_head" : "altars_head_centre"));

            // Sorted by distance on the ground plane, ignoring height, so an altar 100 m away at a
            // different altitude still counts as 100 m.
            spots.Sort((a, b) => Utils.DistanceXZ(a.Position, from)
                .CompareTo(Utils.DistanceXZ(b.Position, from)));

            int pinned = 0;
            for (int i = 0; i < AltarNames.Length; i++)
            {
                string label = Loc.T(AltarPins[i]);
                // FindAll keeps the sorted order, so within a type the nearest comes first, while
                // the types themselves follow AltarNames.
                List<Spot> group = spots.FindAll(s => s.Name == AltarNames[i]);
                if (group.Count == 0)
                {
                    lines.Add(Loc.T("altars_none", new object[] { label, AltarNames[i] }));
                    continue;
                }

                lines.Add(Loc.T("altars_type", new object[]
                {
                    label, AltarNames[i], group.Count, group.FindAll(s => s.Built).Count,
                }));

                foreach (Spot spot in group)
                {
                    lines.Add(Loc.T("altars_spot", new object[]
                    {
                        Mathf.RoundToInt(spot.Position.x), Mathf.RoundToInt(spot.Position.z),
                        Mathf.RoundToInt(Utils.DistanceXZ(spot.Position, from)),
                        Loc.T(spot.Built ? "altars_built" : "altars_waiting"),
                    }));

                    // Only newly added pins are counted; one already on the map does not raise the
                    // total.
                    if (pin && Pinned(spot.Position, Loc.Token(AltarPins[i])))
                    {
                        pinned++;
                    }
                }
            }

            if (pin)
            {
                // With no map or player, Pinned adds nothing, so the line reports that there is no
                // map instead of a count of zero.
                lines.Add(Minimap.instance != null && player != null
                    ? Loc.T("altars_pinned", new object[] { pinned })
                    : Loc.T("altars_no_map"));
            }
            else if (spots.Count > 0 && player != null)
            {
                lines.Add(Loc.T("altars_pin_hint"));
            }

            return lines;
        }

        // A pin with the same name already saved within 10 m counts as there.
        private static bool Pinned(Vector3 position, string label)
        {
            if (Minimap.instance == null || Player.m_localPlayer == null)
            {
                return false;
            }

            List<Minimap.PinData> pins = Pins == null ? null : Pins(Minimap.instance);
            if (pins != null)
            {
                foreach (Minimap.PinData pin in pins)
                {
                    if (pin != null && pin.m_save && pin.m_name == label && Utils.DistanceXZ(pin.m_pos, position) < 10f)
                    {
                        return false;
                    }
                }
            }

            // A saved boss-type pin named with the label's localization token, so a later check by
            // that name and distance finds it again.
            Minimap.instance.AddPin(position, Minimap.PinType.Boss, label, true, false, 0L, default(Splatform.PlatformUserID));
            return true;
        }

        internal static void Found(Vector3 at)
        {
            // Uses the same distance check, so finding the same sea altar twice leaves a single
            // pin.
            Pinned(at, Loc.Token(KrakenPin));
        }

        // The list request and its answer join each network session's routed calls once; a session
        // that ends takes them along, so the next one registers them again.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ZNet), "Update")]
        private static void AfterNetUpdate()
        {
            if (_registered || ZRoutedRpc.instance == null)
            {
                return;
            }

            ZRoutedRpc.instance.Register<ZPackage>(ListRpc, Listed);
            ZRoutedRpc.instance.Register<ZPackage>(ListResultRpc, Answered);
            _registered = true;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ZNet), "OnDestroy")]
        private static void AfterNetGone()
        {
            _registered = false;
        }

        // On the server: the altars it knows, at most MaxListed, sent back to the player who asked.
        private static void Listed(long sender, ZPackage request)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer() || ZoneSystem.instance == null)
            {
                return;
            }

            List<Spot> spots = Collect(ZoneSystem.instance);
            int count = Mathf.Min(spots.Count, MaxListed);
            ZPackage answer = new ZPackage();
            answer.Write(count);
            for (int i = 0; i < count; i++)
            {
                answer.Write(spots[i].Name);
                answer.Write(spots[i].Position);
                answer.Write(spots[i].Built);
            }

            ZRoutedRpc.instance.InvokeRoutedRPC(sender, ListResultRpc, answer);
        }

        // On the client: the server's list, shown as the command shows its own, and pinned when the
        // command asked for it.
        private static void Answered(long sender, ZPackage answer)
        {
            List<Spot> spots = new List<Spot>();
            int count = answer.ReadInt();
            for (int i = 0; i < count; i++)
            {
                spots.Add(new Spot { Name = answer.ReadString(), Position = answer.ReadVector3(), Built = answer.ReadBool() });
            }

            foreach (string line in Show(spots, _pinAnswer))
            {
                QolAdmin.Say(line);
            }
        }

        private static List<Spot> Collect(ZoneSystem zones)
        {
            List<Spot> spots = new List<Spot>();
            // Walks every location instance the zone system knows, placed or not, so altars in
            // unexplored zones are listed too.
            foreach (ZoneSystem.LocationInstance instance in zones.m_locationInstances.Values)
            {
                string name = instance.m_location?.m_prefabName ?? "";
                if (System.Array.IndexOf(AltarNames, name) < 0)
                {
                    continue;
                }

                // Placed says whether the location has been built in the world yet;
                // those still waiting are listed too.
                spots.Add(new Spot { Name = name, Position = instance.m_position, Built = instance.m_placed });
            }

            return spots;
        }

        /// <summary>
        /// Registers an altar location, without the game's random damage.
        /// </summary>
        private static bool Add(GameObject container, LocationConfig config)
        {
            CustomLocation location = new CustomLocation(container, false, config);
            if (location.Location != null)
            {
                location.Location.m_applyRandomDamage = false;
            }

            return ZoneManager.Instance.AddCustomLocation(location);
        }

        /// <summary>
        /// A mesh with its materials and layer, copied out of a game prefab, plus the name of the
        /// prefab it came from.
        /// </summary>
        private sealed class Look
        {
            public Mesh Mesh;
            public Material[] Materials;
            public int Layer;
            public string From;
        }

        private static readonly string[] BossAltars =
        {
            "Eikthyrnir", "GDKing", "Bonemass", "Dragonqueen", "GoblinKing", "Mistlands_DvergrBossEntrance1", "FaderLocation",
        };

        private static readonly string[] RockSources = { "RockDolmen_1", "MountainGraveStone01" };

        private const string RockMesh = "Rock_3_Untitled";

        private const string SpareRockSource = "fire_pit";
        private const string SpareRockMesh = "Rock_4_Untitled_31";

        // Every distinct mesh of a prefab whose name and first material match, at least
        // half a metre wide.
        private static List<Look> Pieces(string source, string material, string meshStart)
        {
            List<Look> looks = new List<Look>();
            GameObject prefab = PrefabManager.Instance.GetPrefab(source);
            if (prefab == null)
            {
                return looks;
            }

            MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>(true);
            HashSet<Mesh> taken = new HashSet<Mesh>();
            foreach (MeshFilter filter in filters)
            {
                Mesh mesh = filter?.sharedMesh;
                MeshRenderer renderer = filter?.GetComponent<MeshRenderer>();
                if (mesh == null || renderer == null || renderer.sharedMaterials == null
                    || renderer.sharedMaterials.Length == 0 || renderer.sharedMaterials[0] == null
                    || !mesh.name.StartsWith(meshStart, System.StringComparison.Ordinal)
                    || !renderer.sharedMaterials[0].name.StartsWith(material, System.StringComparison.Ordinal))
                {
                    continue;
                }

                if (mesh.bounds.size.x >= 0.5f && taken.Add(mesh))
                {
                    looks.Add(new Look
                    {
                        Mesh = mesh,
                        Materials = renderer.sharedMaterials,
                        Layer = filter.gameObject.layer,
                        From = source,
                    });
                }
            }

            return looks;
        }

        /// <summary>
        /// The scale that turns a size of have into want, with have held at least at SmallestSize so
        /// a flat mesh cannot divide by zero. For example, want 2 and have 0.5 gives 4, while have
        /// 0 gives 2 / 0.01 = 200.
        /// </summary>
        private static float Fit(float want, float have) => want / Mathf.Max(SmallestSize, have);

        /// <summary>
        /// Copies every mesh under the prefab's glow child into part, keeping each mesh's offset
        /// from the prefab's body. That way the copied embers sit on part as they sat on the source
        /// body. It does nothing if the prefab, body or glow cannot be found.
        /// </summary>
        private static void Glow(GameObject part, string source, string bodyPath, string glowPath)
        {
            if (part == null)
            {
                return;
            }

            GameObject prefab = PrefabManager.Instance.GetPrefab(source);
            Transform body = prefab != null ? prefab.transform.Find(bodyPath) : null;
            Transform glow = prefab != null ? prefab.transform.Find(glowPath) : null;
            if (body == null || glow == null)
            {
                return;
            }

            Matrix4x4 worldToBody = body.worldToLocalMatrix;
            foreach (MeshFilter filter in glow.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer renderer = filter?.GetComponent<MeshRenderer>();
                if (filter == null || filter.sharedMesh == null || renderer == null
                    || renderer.sharedMaterials == null || renderer.sharedMaterials.Length == 0)
                {
                    continue;
                }

                // The glow mesh's transform expressed in the body's space; its translation,
                // rotation and scale become the new child's local transform.
                Matrix4x4 local = worldToBody * filter.transform.localToWorldMatrix;
                GameObject added = new GameObject("Embers");
                added.transform.SetParent(part.transform, false);
                // Takes part's layer rather than the source's, so the embers render and collide
                // like the rest of the piece.
                added.layer = part.layer;
                added.transform.localPosition = local.GetColumn(3);
                added.transform.localRotation = local.rotation;
                added.transform.localScale = local.lossyScale;
                added.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                added.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
            }
        }

        private static void Ember(GameObject bowl, Look brazier)
        {
            GameObject light = new GameObject("EmberLight");
            light.transform.SetParent(bowl.transform, false);
            Bounds bounds = brazier.Mesh.bounds;
            // Centred over the mesh, 0.2 m above its top, in the bowl's own space. This assumes
            // the bowl uses that mesh at unit scale.
            light.transform.localPosition = new Vector3(bounds.center.x, bounds.max.y + 0.2f, bounds.center.z);
            Light lamp = light.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = new Color(1f, 0.42f, 0.14f, 1f);
            lamp.range = 7f;
            lamp.intensity = 1.2f;
            // Shadows are off, so the added point light does not add shadow rendering cost.
            lamp.shadows = LightShadows.None;
        }

        private static void Stone(GameObject part, string name, string text, string label)
        {
            // Name, topic and text are stored as localization tokens; label is stored as it is
            // given.
            RuneStone stone = part.AddComponent<RuneStone>();
            stone.m_name = Loc.Token(name);
            stone.m_topic = Loc.Token(name);
            stone.m_label = label;
            stone.m_text = Loc.Token(text);
            stone.m_locationName = "";
            // An empty list, so only the fixed text is shown.
            stone.m_randomTexts = new List<RuneStone.RandomRuneText>();
        }

        // The largest visible mesh of a prefab, optionally by mesh and child name.
        private static Look Take(string source, string meshName, string childName)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(source);
            if (prefab == null)
            {
                return null;
            }

            MeshFilter best = null;
            float bestSize = 0f;
            // Only active children and enabled renderers count, unlike Pieces, which also reads
            // inactive ones.
            foreach (MeshFilter filter in prefab.GetComponentsInChildren<MeshFilter>(false))
            {
                Mesh mesh = filter?.sharedMesh;
                MeshRenderer renderer = filter?.GetComponent<MeshRenderer>();
                if (mesh == null || renderer == null || !renderer.enabled || renderer.sharedMaterials == null
                    || renderer.sharedMaterials.Length == 0)
                {
                    continue;
                }

                // A null mesh or child name means no filter on that part.
                if ((meshName != null && mesh.name != meshName) || (childName != null && filter.gameObject.name != childName))
                {
                    continue;
                }

                Vector3 size = mesh.bounds.size;
                float volume = size.x * size.y * size.z;
                // Compares bounding-box volumes. The comparison is strict, so of two equal meshes
                // the first found is kept.
                if (best == null || volume > bestSize)
                {
                    best = filter;
                    bestSize = volume;
                }
            }

            if (best == null)
            {
                return null;
            }

            return new Look
            {
                Mesh = best.sharedMesh,
                Materials = best.GetComponent<MeshRenderer>().sharedMaterials,
                Layer = best.gameObject.layer,
                From = source,
            };
        }

        // Asks the server to mark the nearest such location, unless a pin with that
        // name is already on the map.
        internal static void PointTo(Player player, string location, string pinToken)
        {
            if (player == null || Game.instance == null || Minimap.instance == null || ZRoutedRpc.instance == null)
            {
                return;
            }

            string token = Loc.Token(pinToken);
            // Any pin with that name stops the request, wherever it is on the map, unlike Pinned,
            // which only looks within 10 m.
            List<Minimap.PinData> pins = Pins == null ? null : Pins(Minimap.instance);
            if (pins != null)
            {
                foreach (Minimap.PinData pin in pins)
                {
                    if (pin != null && pin.m_name == token)
                    {
                        return;
                    }
                }
            }

            Game.instance.DiscoverClosestLocation(location, player.transform.position, token, 9, false, false);
            Plugin.Log.LogInfo("Hugin asked the server for the nearest " + location + " to mark on this character's map.");
        }

        /// <summary>
        /// Null when the private field cannot be resolved; every caller checks for that and then
        /// treats the map as having no pins.
        /// </summary>
        private static readonly AccessTools.FieldRef<Minimap, List<Minimap.PinData>> Pins =
            SafeAccess.FieldRef<Minimap, List<Minimap.PinData>>("m_pins");

        /// <summary>
        /// The number of location instances with that prefab name, placed or not.
        /// </summary>
        private static int Count(ZoneSystem zones, string name)
        {
            int count = 0;
            foreach (ZoneSystem.LocationInstance instance in zones.m_locationInstances.Values)
            {
                if (instance.m_location != null && instance.m_location.m_prefabName == name)
                {
                    count++;
                }
            }

            return count;
        }

        private static readonly System.Func<ZoneSystem, ZoneSystem.ZoneLocation, System.Diagnostics.Stopwatch, ZPackage, IEnumerator> Generate =
            SafeAccess.Call<System.Func<ZoneSystem, ZoneSystem.ZoneLocation, System.Diagnostics.Stopwatch, ZPackage, IEnumerator>>(
                typeof(ZoneSystem), "GenerateLocationsTimeSliced",
                new[] { typeof(ZoneSystem.ZoneLocation), typeof(System.Diagnostics.Stopwatch), typeof(ZPackage) });

        private static readonly System.Func<ZoneSystem, Vector2s, bool> ZoneMade =
            SafeAccess.Call<System.Func<ZoneSystem, Vector2s, bool>>(
                typeof(ZoneSystem), "IsZoneGenerated", new[] { typeof(Vector2s) });

        private static readonly AccessTools.FieldRef<ZoneSystem, float> Budget =
            SafeAccess.FieldRef<ZoneSystem, float>("m_timeSlicedGenerationTimeBudget");

        /// <summary>
        /// One altar location from the zone table: its prefab name, its world position, and whether
        /// it has been placed in the world yet.
        /// </summary>
        private sealed class Spot
        {
            public string Name;
            public Vector3 Position;
            public bool Built;
        }
    }
}
