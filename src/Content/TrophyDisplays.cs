/*
 * Supports trophy display pieces: TrophyFit holds the rack measures and hover box, TrophyPlate
 * draws a name plate on a stand, and TrophyDisplays makes the pieces, reaches into ItemStand and
 * maps trophy items to creature names. A plate builds a world-space TextMeshPro canvas on Start.
 * Then, every two seconds while near, it reads the stand's synced item name plus the ByKey name
 * and DayKey day, and asks CreatureOf for the label. CreatureOf fills its trophy-to-creature table
 * from the scene's prefabs the first time it is asked after the scene exists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>Measures for mounted trophies and the rack.</summary>
    internal static class TrophyFit
    {
        internal const float KeepsakeSink = 0.06f;

        internal const float RackGrow = 1.5f;
        internal const float RackHeight = 0.5f;
        internal const float RackBack = 0.13f;
        /// <summary>
        /// RackHeight, RackBack and RackFore bound the hover box that RackHover builds around each
        /// seat.
        /// </summary>
        internal const float RackFore = 0.17f;
        internal const float RackGap = 0.9f;
        internal static readonly Quaternion HangTurn = new Quaternion(0f, 0.70710677f, 0.70710677f, 0f);
        private static readonly List<Renderer> Seen = new List<Renderer>();

        /// <summary>The hover box over a rack seat.</summary>
        internal static Bounds RackHover(Vector3 seat, float spacing)
        {
            // The box spans just under the seat spacing across. Vertically it runs from 0.12 below
            // the seat to RackHeight above; front to back, from a little behind RackBack to a
            // little past RackFore. Example: seat (0, 1, 0) with spacing 0.5 gives center (0,
            // 1.19, 0.025) and size (0.48, 0.62, 0.35).
            float width = spacing * 0.96f;
            float low = seat.y - 0.12f;
            float top = seat.y + RackHeight;
            float back = seat.z - RackBack - 0.02f;
            float fore = seat.z + RackFore + 0.03f;
            return new Bounds(new Vector3(seat.x, (low + top) * 0.5f, (back + fore) * 0.5f), new Vector3(width, top - low, fore - back));
        }
    }

    /// <summary>A name plate on a displayed trophy.</summary>
    internal sealed class TrophyPlate : MonoBehaviour
    {
        private ItemStand _stand;
        private TMPro.TextMeshProUGUI _text;
        private GameObject _canvas;
        /// <summary>
        /// Last text set, so the widget is only touched when the label changes.
        /// </summary>
        private string _shown;
        public float Width = 0.26f;
        public float Height = 0.065f;
        /// <summary>
        /// Local position of the plate text, kept even before the canvas exists so Build can apply
        /// it.
        /// </summary>
        public UnityEngine.Vector3 Plate;
        /// <summary>
        /// Yaw in degrees that the plate faces; the text itself is turned 180 from it.
        /// </summary>
        public float Front;

        /// <summary>Only the name, on one line.</summary>
        public bool OneLine;

        private void Start()
        {
            _stand = GetComponentInChildren<ItemStand>();
            // When VetrLooks.Headless is true, or the network view is missing or invalid, no
            // canvas is built; _text then stays null and Refresh does nothing.
            if (VetrLooks.Headless())
            {
                return;
            }
            ZNetView view = GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
            {
                return;
            }
            Build();
            // A random first delay spreads many plates' updates apart before the fixed two-second
            // repeat.
            InvokeRepeating("Tick", UnityEngine.Random.Range(0.3f, 1.2f), 2f);
        }

        private void Build()
        {
            _canvas = new GameObject("mp_trophy_plate", new Type[] { typeof(RectTransform) });
            _canvas.layer = gameObject.layer;
            _canvas.transform.SetParent(transform, false);
            Canvas canvas = _canvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            RectTransform rect = _canvas.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // The canvas is laid out in thousandths and scaled by 0.001, so Width 0.26 becomes 260
            // canvas units yet still measures 0.26 in local space.
            rect.sizeDelta = new Vector2(Width * 1000f, Height * 1000f);
            _canvas.transform.localScale = UnityEngine.Vector3.one * 0.001f;
            GameObject textObject = new GameObject("text", new Type[] { typeof(RectTransform) });
            // Kept inactive while the text component is set up and styled, then switched on at the
            // end.
            textObject.SetActive(false);
            textObject.layer = gameObject.layer;
            textObject.transform.SetParent(_canvas.transform, false);
            RectTransform textRect = textObject.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = new Vector2(6f, 2f);
            textRect.offsetMax = new Vector2(-6f, -2f);
            _text = textObject.AddComponent<TMPro.TextMeshProUGUI>();
            // Borrows the vanilla sign's font and material when the prefab and its Sign are found;
            // otherwise TextMeshPro's defaults stay.
            GameObject signPrefab = PrefabManager.Instance.GetPrefab("sign");
            TMPro.TextMeshProUGUI source = signPrefab != null && signPrefab.GetComponent<Sign>() != null ? signPrefab.GetComponent<Sign>().m_textWidget : null;
            if (source != null)
            {
                _text.font = source.font;
                _text.fontSharedMaterial = source.fontSharedMaterial;
            }
            _text.enableAutoSizing = true;
            _text.fontSizeMin = 6f;
            // Auto-size upper bound taken from the plate height: with 0.065 that is 52 for one
            // line and 27.3 for two.
            _text.fontSizeMax = Height * 1000f * (OneLine ? 0.8f : 0.42f);
            _text.textWrappingMode = OneLine ? TMPro.TextWrappingModes.NoWrap : TMPro.TextWrappingModes.Normal;
            _text.alignment = TMPro.TextAlignmentOptions.Center;
            _text.color = new Color(0.96f, 0.88f, 0.66f, 1f);
            _text.raycastTarget = false;
            _text.text = "";
            textObject.SetActive(true);
            // Applies any plate position that was set before the canvas existed.
            Move(Plate);
        }

        /// <summary>Places the text at the plate, facing out.</summary>
        internal void Move(UnityEngine.Vector3 plate)
        {
            // The position is stored first, so a call made before Build still takes effect when
            // Build runs.
            Plate = plate;
            if (_canvas == null)
            {
                return;
            }
            _canvas.transform.localRotation = Quaternion.Euler(0f, Front + 180f, 0f);
            // Pushed 0.004 along the facing direction so the text sits just in front of the plate
            // surface.
            _canvas.transform.localPosition = plate + Quaternion.Euler(0f, Front, 0f) * new UnityEngine.Vector3(0f, 0f, 0.004f);
        }

        private void Tick()
        {
            // Updates only when VetrLooks.Near reports the plate within 30; far plates keep their
            // last text.
            if (!VetrLooks.Near(transform.position, 30f))
            {
                return;
            }
            Refresh();
        }

        internal void Refresh()
        {
            if (_text == null || _stand == null)
            {
                return;
            }
            // Goes through the stand's own network view, read from its m_nview field when that
            // accessor is available.
            ZNetView view = TrophyDisplays.View(_stand);
            if (view == null || !view.IsValid())
            {
                return;
            }
            ZDO zdo = view.GetZDO();
            // The stand keeps its item's prefab name.
            string held = zdo.GetString(ZDOVars.s_item, "");
            int hash = held.Length == 0 ? 0 : held.GetStableHashCode();
            string shown = "";
            // Hash 0 means an empty stand and clears the plate.
            if (hash != 0)
            {
                string itemName;
                string creature = TrophyDisplays.CreatureOf(hash, out itemName);
                // The creature's name is preferred. When the item is not a known trophy, the
                // item's own name is shown; an unknown hash leaves the plate empty.
                string text = !string.IsNullOrEmpty(creature) ? creature : itemName ?? "";
                text = Localization.instance != null ? Localization.instance.Localize(text) : text;
                string by = zdo.GetString(TrophyDisplays.ByKey, "");
                int day = zdo.GetInt(TrophyDisplays.DayKey, 0);
                shown = "<b>" + text + "</b>";
                // The smaller second line built from ByKey and DayKey appears only on two-line
                // plates, and only when ByKey is set.
                if (!OneLine && !string.IsNullOrEmpty(by))
                {
                    shown += "\n<size=70%>" + Loc.T("trophydisplay_plate_by", by, day) + "</size>";
                }
            }
            if (shown != _shown)
            {
                _shown = shown;
                _text.text = shown;
            }
        }
    }

    /// <summary>Trophy display pieces and what they show.</summary>
    [HarmonyPatch]
    internal static class TrophyDisplays
    {
        internal const string BundleName = "cysara_trophies.bundle";
        internal const string Plaque = "MP_TrophyPlaque";
        internal const string Pedestal = "MP_TrophyPedestal";
        internal const string Rack = "MP_TrophyRack";
        internal const string SlotName = "MP_TrophyRackSlot";
        /// <summary>
        /// ByKey and DayKey are the ZDO entries the plate reads for its second line.
        /// </summary>
        internal const string ByKey = "MP_TrophyBy";
        internal const string DayKey = "MP_TrophyDay";
        internal const string SlotKey = "MP_TrophySlot";
        internal const string RackKey = "MP_TrophyRack";
        internal const string MadeKey = "MP_TrophySlots";

        /// <summary>The vanilla piece a wall display is built from.</summary>
        private const string WallBase = "itemstand";

        /// <summary>The vanilla piece a floor display is built from.</summary>
        private const string FloorBase = "itemstandh";

        internal static Synced<bool> Enabled;
        internal static float RackFront;
        private static bool _learned;
        private static bool _hooked;
        private static bool _registered;
        internal static bool On
        {
            get { return Enabled != null && Enabled.Value; }
        }

        /// <summary>
        /// Read through SafeAccess; View falls back to GetComponent when the m_nview accessor is
        /// missing.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemStand, ZNetView> StandView = SafeAccess.FieldRef<ItemStand, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<ItemStand, GameObject> StandVisual = SafeAccess.FieldRef<ItemStand, GameObject>("m_visualItem");

        /// <summary>Where a head sits on each of the rack's four seats.</summary>
        internal static readonly Vector3[] RackAttach = new Vector3[4];
        internal static readonly Vector3[] RackPlate = new Vector3[4];
        /// <summary>
        /// Sets the hover box width in Hover; 0.5 gives 0.48.
        /// </summary>
        internal static float RackSpacing = 0.5f;

        internal static Quaternion RackAttachTurn = Quaternion.identity;
        internal static readonly MethodInfo DropItem = AccessTools.Method(typeof(ItemStand), "DropItem", null, null);
        internal static ZNetView View(ItemStand stand)
        {
            return stand == null ? null : (StandView == null ? stand.GetComponent<ZNetView>() : StandView(stand));
        }

        /// <summary>
        /// A stand counts as a display when a TrophyPlate sits on its own object or on any parent.
        /// </summary>
        internal static bool IsDisplay(ItemStand stand)
        {
            return stand != null && stand.GetComponentInParent<TrophyPlate>() != null;
        }

        /// <summary>The mount a stand belongs to — the plaque's own, or the one of its slot.</summary>
        internal static Piece PieceOf(ItemStand stand)
        {
            if (stand == null)
            {
                return null;
            }
            // A piece in the parents wins; only a stand without one is traced through its
            // TrophySlot.
            Piece mounted = stand.GetComponentInParent<Piece>();
            if (mounted != null)
            {
                return mounted;
            }
            TrophySlot slot = stand.GetComponent<TrophySlot>();
            return slot != null ? slot.RackPiece() : null;
        }

        internal static void Hover(GameObject root, int index)
        {
            // Reuses an existing hover child, so repeated calls reshape one collider instead of
            // stacking new ones.
            Transform existing = root.transform.Find("mp_trophy_hover");
            GameObject hover = existing != null ? existing.gameObject : new GameObject("mp_trophy_hover");
            // Placed on the item layer and reset to identity so the box is measured in the root's
            // local space.
            hover.layer = LayerMask.NameToLayer("item");
            hover.transform.SetParent(root.transform, false);
            hover.transform.localPosition = Vector3.zero;
            hover.transform.localRotation = Quaternion.identity;
            hover.transform.localScale = Vector3.one;
            BoxCollider box = hover.GetComponent<BoxCollider>() ?? hover.AddComponent<BoxCollider>();
            // The seat index is clamped, so 7 uses seat 3 and -1 uses seat 0.
            Bounds bounds = TrophyFit.RackHover(RackAttach[Mathf.Clamp(index, 0, 3)], RackSpacing);
            box.center = bounds.center;
            box.size = bounds.size;
        }

        internal static string CreatureOf(int itemHash, out string itemName)
        {
            itemName = null;
            GameObject item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemHash) : null;
            if (item == null)
            {
                return null;
            }
            ItemDrop drop = item.GetComponent<ItemDrop>();
            // Uses the item's shared name when it has an ItemDrop, and the prefab name otherwise.
            itemName = drop != null ? drop.m_itemData.m_shared.m_name : item.name;
            // The table is filled once, lazily. A call before the scene exists finds the table
            // empty, returns null and leaves _learned false, so a later call fills it.
            if (!_learned && ZNetScene.instance != null)
            {
                _learned = true;
                Learn();
            }
            string creature;
            return Creatures.TryGetValue(item.name, out creature) ? creature : null;
        }

        private static void Learn()
        {
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null)
                {
                    continue;
                }
                // Only prefabs that have both a named Character and a CharacterDrop list
                // contribute.
                Character character = prefab.GetComponent<Character>();
                CharacterDrop drops = prefab.GetComponent<CharacterDrop>();
                if (character == null || drops == null || drops.m_drops == null || string.IsNullOrEmpty(character.m_name))
                {
                    continue;
                }
                foreach (CharacterDrop.Drop drop in drops.m_drops)
                {
                    ItemDrop item = drop != null && drop.m_prefab != null ? drop.m_prefab.GetComponent<ItemDrop>() : null;
                    if (item == null || item.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy)
                    {
                        continue;
                    }
                    string key = drop.m_prefab.name;
                    // The first creature seen keeps a trophy, unless the trophy is named Trophy
                    // plus the creature's prefab name (ignoring case), which takes it over.
                    // Example: TrophyX listed by A and then by X ends with X's name; listed by X
                    // and then by A, it stays with X's name.
                    if (!Creatures.ContainsKey(key) || string.Equals(key, "Trophy" + prefab.name, StringComparison.OrdinalIgnoreCase))
                    {
                        Creatures[key] = character.m_name;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the displays from the start: their pieces are made once the game's prefabs are
        /// there while the setting is on, or when it is switched on in play, and each change (the
        /// server's values too) offers them or not and sorts the build menu again.
        /// </summary>
        internal static void Init()
        {
            if (Enabled == null)
            {
                return;
            }
            Enabled.Entry.SettingChanged += (_, __) => Follow();
            ConfigSync.ServerValuesChanged += Follow;
            Follow();
        }

        private static void Follow()
        {
            if (On && !_registered)
            {
                if (PrefabManager.Instance.GetPrefab(WallBase) != null)
                {
                    Register();
                }
                else if (!_hooked)
                {
                    _hooked = true;
                    PrefabManager.OnVanillaPrefabsAvailable += Register;
                }
            }
            // Off, the hammer does not offer the displays; built ones keep working.
            foreach (Piece piece in Pieces)
            {
                piece.m_enabled = On;
            }
            if (Player.m_localPlayer != null && HiddenPieces.Refresh != null)
            {
                HiddenPieces.Refresh(Player.m_localPlayer);
            }
        }

        /// <summary>
        /// Makes the plaque from the wall stand, the pedestal from the floor stand and the rack with
        /// its seat, once. Without the bundle, or a model of the piece's name in it, each keeps the
        /// look of the stand it is made from.
        /// </summary>
        private static void Register()
        {
            if (_registered || !On)
            {
                return;
            }
            _registered = true;
            AssetBundle bundle = Bundles.Present(BundleName) ? Bundles.Open(BundleName) : null;
            // The seats sit side by side along the shelf, RackSpacing apart; each plate just below
            // and in front of its seat.
            for (int i = 0; i < RackAttach.Length; i++)
            {
                RackAttach[i] = new Vector3((i - 1.5f) * RackSpacing, 0f, 0f);
                RackPlate[i] = RackAttach[i] + new Vector3(0f, -0.09f, TrophyFit.RackFore);
            }
            Display(Make(bundle, Plaque, WallBase, "Trophy plaque", "A trophy for a wall, with its name plate.",
                Cost("Wood", 6), Cost("BronzeNails", 2)));
            Display(Make(bundle, Pedestal, FloorBase, "Trophy pedestal", "A trophy on stone with a glowing rune band, with its name plate.",
                Cost("Stone", 12), Cost("IronNails", 4), Cost("SurtlingCore", 1)));
            GameObject rack = Make(bundle, Rack, WallBase, "Trophy rack", "A long wall shelf that holds four trophies, each with its name plate.",
                Cost("FineWood", 10), Cost("BronzeNails", 4));
            GameObject seat = rack != null ? PrefabManager.Instance.CreateClonedPrefab(SlotName, WallBase) : null;
            if (seat != null)
            {
                // The rack is the shelf; its seats are stands of their own, looked at through their
                // hover boxes, and no pieces.
                UnityEngine.Object.DestroyImmediate(rack.GetComponent<ItemStand>());
                UnityEngine.Object.DestroyImmediate(seat.GetComponent<Piece>());
                UnityEngine.Object.DestroyImmediate(seat.GetComponent<WearNTear>());
                foreach (Collider collider in seat.GetComponentsInChildren<Collider>(true))
                {
                    UnityEngine.Object.DestroyImmediate(collider);
                }
                seat.AddComponent<TrophySlot>();
                Display(seat);
                PrefabManager.Instance.AddPrefab(seat);
            }
            Plugin.Log.LogInfo("Trophy displays: " + Pieces.Count + " pieces in the hammer" + (bundle == null ? ", with the item stands' look, as " + BundleName + " is not there." : "."));
        }

        private static RequirementConfig Cost(string item, int amount)
        {
            return new RequirementConfig { Item = item, Amount = amount, Recover = true };
        }

        private static GameObject Make(AssetBundle bundle, string name, string from, string label, string about, params RequirementConfig[] cost)
        {
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(name, from);
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece == null || prefab.GetComponent<ItemStand>() == null)
            {
                Plugin.Log.LogWarning(label + ": this game has no " + from + " to build it from.");
                return null;
            }
            GameObject look = bundle != null ? bundle.LoadAsset<GameObject>(name) : null;
            if (look != null)
            {
                UnityEngine.Object.Instantiate(look, prefab.transform, false);
            }
            var config = new PieceConfig
            {
                Name = label,
                Description = about,
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Furniture,
                CraftingStation = CraftingStations.Workbench,
                Requirements = cost,
            };
            if (!PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, config)))
            {
                return null;
            }
            Pieces.Add(piece);
            return prefab;
        }

        /// <summary>A stand made a display: it takes trophies only and wears a name plate.</summary>
        private static void Display(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }
            prefab.GetComponent<ItemStand>().m_supportedTypes = new List<ItemDrop.ItemData.ItemType> { ItemDrop.ItemData.ItemType.Trophy };
            prefab.AddComponent<TrophyPlate>();
        }

        /// <summary>
        /// A rack in the world gets its four seats once, from its owner, and the seats beside it are
        /// joined to it.
        /// </summary>
        private static void Seat(Piece rack)
        {
            ZNetView view = rack.GetComponent<ZNetView>();
            GameObject seat = PrefabManager.Instance.GetPrefab(SlotName);
            if (view == null || !view.IsValid() || seat == null)
            {
                return;
            }
            ZDO zdo = view.GetZDO();
            if (view.IsOwner() && !zdo.GetBool(MadeKey, false))
            {
                zdo.Set(MadeKey, true);
                zdo.Set(RackKey, UnityEngine.Random.Range(1, int.MaxValue));
                for (int i = 0; i < RackAttach.Length; i++)
                {
                    ZDO made = UnityEngine.Object.Instantiate(seat, rack.transform.position, rack.transform.rotation).GetComponent<ZNetView>().GetZDO();
                    made.Set(SlotKey, i);
                    made.Set(RackKey, zdo.GetInt(RackKey, 0));
                }
            }
            foreach (TrophySlot slot in UnityEngine.Object.FindObjectsOfType<TrophySlot>())
            {
                if (slot.Rack == null)
                {
                    Fit(slot.GetComponent<ItemStand>());
                }
            }
        }

        /// <summary>
        /// Puts a seat's trophy, hover box and plate at its place on the rack, and finds the rack
        /// standing where it does with the same RackKey.
        /// </summary>
        private static void Fit(ItemStand stand)
        {
            ZNetView view = View(stand);
            TrophySlot slot = stand.GetComponent<TrophySlot>();
            if (view == null || !view.IsValid())
            {
                return;
            }
            ZDO zdo = view.GetZDO();
            int index = Mathf.Clamp(zdo.GetInt(SlotKey, 0), 0, RackAttach.Length - 1);
            if (stand.m_attachOther != null)
            {
                stand.m_attachOther.localPosition = RackAttach[index];
                stand.m_attachOther.localRotation = RackAttachTurn;
            }
            Hover(stand.gameObject, index);
            stand.GetComponent<TrophyPlate>().Move(RackPlate[index]);
            List<Piece> near = new List<Piece>();
            Piece.GetAllPiecesInRadius(stand.transform.position, 0.5f, near);
            foreach (Piece piece in near)
            {
                ZNetView rackView = piece.GetComponent<ZNetView>();
                if (Utils.GetPrefabName(piece.gameObject) == Rack && rackView != null && rackView.IsValid() && rackView.GetZDO().GetInt(RackKey, 0) == zdo.GetInt(RackKey, 0))
                {
                    slot.Rack = piece;
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Piece), "Awake")]
        private static void Placed(Piece __instance)
        {
            if (Utils.GetPrefabName(__instance.gameObject) == Rack)
            {
                Seat(__instance);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemStand), "Awake")]
        private static void Woke(ItemStand __instance)
        {
            if (__instance.GetComponent<TrophySlot>() != null)
            {
                Fit(__instance);
            }
        }

        // A trophy put up on a display records who put it up and on which day, for its plate.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemStand), "UseItem")]
        private static void PutUp(ItemStand __instance, Humanoid user, ItemDrop.ItemData item, bool __result)
        {
            Player player = user as Player;
            ZNetView view = View(__instance);
            if (!__result || player == null || item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy
                || !IsDisplay(__instance) || view == null || !view.IsValid())
            {
                return;
            }
            view.GetZDO().Set(ByKey, player.GetPlayerName());
            view.GetZDO().Set(DayKey, EnvMan.instance != null ? EnvMan.instance.GetDay() : 0);
            __instance.GetComponentInParent<TrophyPlate>().Refresh();
        }

        // A rack taken down drops what its seats hold, and its seats go with it.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(WearNTear), "Destroy")]
        private static void Down(WearNTear __instance)
        {
            Piece rack = __instance.GetComponent<Piece>();
            if (rack == null || Utils.GetPrefabName(rack.gameObject) != Rack)
            {
                return;
            }
            foreach (TrophySlot slot in UnityEngine.Object.FindObjectsOfType<TrophySlot>())
            {
                if (slot.RackPiece() != rack)
                {
                    continue;
                }
                DropItem?.Invoke(slot.GetComponent<ItemStand>(), null);
                ZNetScene.instance.Destroy(slot.gameObject);
            }
        }

        private static readonly List<Piece> Pieces = new List<Piece>();
        /// <summary>
        /// Maps trophy prefab names to creature name tokens, compared ordinally.
        /// </summary>
        private static readonly Dictionary<string, string> Creatures = new Dictionary<string, string>(StringComparer.Ordinal);
    }
}
