/*
 * The Gear box under the inventory: vanity looks, gear loadouts and the gear stats panel. A look
 * gives the helmet, chest, legs or cape worn the look of another piece the player carries; only
 * the drawn gear changes, and a look whose piece is no longer carried is dropped. A loadout keeps
 * the prefab names of everything worn and held under a name, at most six, in the character's own
 * data; swapping to one wears exactly those pieces from the bag. The stats text sums up armour,
 * block power, resistances, carry weight, food and regeneration. The box is built when the
 * inventory opens with any of the three settings on, and its hooks are these methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CysaRa.Content
{
    internal static class GearTools
    {
        private const string LooksKey = "MPQ_Looks";
        private const string LoadoutsKey = "MPQ_Loadouts";
        private const int MostLoadouts = 6;

        // The four slots a look can cover, by number: helmet, chest, legs, cape.
        private static readonly ItemDrop.ItemData.ItemType[] SlotTypes =
        {
            ItemDrop.ItemData.ItemType.Helmet, ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs, ItemDrop.ItemData.ItemType.Shoulder
        };
        private static readonly string[] SlotWords = { "qolg_helmet", "qolg_chest", "qolg_legs", "qolg_cape" };

        /// <summary>
        /// The box under the bag, null until the inventory first opens with a gear setting on.
        /// </summary>
        internal static RectTransform Box;

        private static InputField _name;

        // ---------- looks ----------

        private static string[] Looks(Player p)
        {
            string text;
            var looks = p.m_customData.TryGetValue(LooksKey, out text) ? text.Split('|') : new string[0];
            Array.Resize(ref looks, SlotTypes.Length);
            return looks.Select(l => l ?? "").ToArray();
        }

        private static void KeepLooks(Player p, string[] looks)
        {
            if (looks.All(l => l.Length == 0))
            {
                p.m_customData.Remove(LooksKey);
            }
            else
            {
                p.m_customData[LooksKey] = string.Join("|", looks);
            }
        }

        private static bool Carries(Player p, string prefab)
        {
            return p.GetInventory().GetAllItems().Any(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab);
        }

        private static ItemDrop.ItemData Worn(Player p, int slot)
        {
            return p.GetInventory().GetAllItems().FirstOrDefault(i =>
                i.m_equipped && i.m_shared.m_itemType == SlotTypes[slot]);
        }

        /// <summary>
        /// The prefab of the look on that slot, empty for none. A look whose piece is no longer
        /// carried goes away here.
        /// </summary>
        internal static string LookOf(Player p, int slot)
        {
            var looks = Looks(p);
            var look = looks[slot];
            if (look.Length > 0 && !Carries(p, look))
            {
                looks[slot] = "";
                KeepLooks(p, looks);
                return "";
            }
            return look;
        }

        /// <summary>
        /// Steps the slot's look to the next carried piece for that slot other than the one worn,
        /// and after the last back to no look; the new look, empty for none.
        /// </summary>
        internal static string CycleLook(Player p, int slot)
        {
            var worn = Worn(p, slot);
            var choices = p.GetInventory().GetAllItems()
                .Where(i => i.m_shared.m_itemType == SlotTypes[slot] && i.m_dropPrefab != null
                            && (worn == null || i.m_dropPrefab.name != worn.m_dropPrefab.name))
                .Select(i => i.m_dropPrefab.name).Distinct().ToList();
            var slotName = Loc.T(SlotWords[slot]);
            if (choices.Count == 0)
            {
                p.Message(MessageHud.MessageType.Center, Loc.T("qolg_look_none_carried", slotName));
                return "";
            }
            var looks = Looks(p);
            var at = choices.IndexOf(LookOf(p, slot));
            var next = at + 1 < choices.Count ? choices[at + 1] : "";
            looks[slot] = next;
            KeepLooks(p, looks);
            Redraw(p);
            p.Message(MessageHud.MessageType.Center, next.Length > 0
                ? Loc.T("qolg_look_set", slotName, PilotKit.Plain(Item(next)))
                : Loc.T("qolg_look_clear", slotName));
            return next;
        }

        // The item's name token, from its prefab.
        private static string Item(string prefab)
        {
            var go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            return go != null ? go.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : prefab;
        }

        private static void Redraw(Player p)
        {
            var vis = p.GetComponent<VisEquipment>();
            if (vis != null)
            {
                p.SetupVisEquipment(vis, false);
            }
        }

        /// <summary>
        /// After the game sets what a player's body shows, a look puts its piece over the one
        /// worn in its slot.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupVisEquipment))]
        private static void ShowLooks(Humanoid __instance, VisEquipment visEq)
        {
            var p = __instance as Player;
            if (p == null || !QolSlots.VanityOn || !p.m_customData.ContainsKey(LooksKey))
            {
                return;
            }
            for (var slot = 0; slot < SlotTypes.Length; slot++)
            {
                var look = LookOf(p, slot);
                if (look.Length == 0 || Worn(p, slot) == null)
                {
                    continue;
                }
                switch (slot)
                {
                    case 0: visEq.SetHelmetItem(look); break;
                    case 1: visEq.SetChestItem(look); break;
                    case 2: visEq.SetLegItem(look); break;
                    default: visEq.SetShoulderItem(look, 0); break;
                }
            }
        }

        // ---------- loadouts ----------

        private static List<KeyValuePair<string, string[]>> Kept(Player p)
        {
            var kept = new List<KeyValuePair<string, string[]>>();
            string text;
            if (!p.m_customData.TryGetValue(LoadoutsKey, out text))
            {
                return kept;
            }
            foreach (var line in text.Split('\n'))
            {
                var tab = line.IndexOf('\t');
                if (tab > 0)
                {
                    kept.Add(new KeyValuePair<string, string[]>(line.Substring(0, tab),
                        line.Substring(tab + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));
                }
            }
            return kept;
        }

        private static void Keep(Player p, List<KeyValuePair<string, string[]>> kept)
        {
            if (kept.Count == 0)
            {
                p.m_customData.Remove(LoadoutsKey);
                return;
            }
            p.m_customData[LoadoutsKey] = string.Join("\n",
                kept.Select(k => k.Key + "\t" + string.Join(",", k.Value)).ToArray());
        }

        /// <summary>
        /// The names of the saved loadouts, oldest first.
        /// </summary>
        internal static List<string> Loadouts(Player p)
        {
            return Kept(p).Select(k => k.Key).ToList();
        }

        /// <summary>
        /// Keeps everything worn and held under the name, replacing a loadout of that name. False
        /// when nothing is worn or six others are kept already.
        /// </summary>
        internal static bool Save(Player p, string name)
        {
            name = (name ?? "").Replace('\t', ' ').Replace('\n', ' ').Trim();
            var worn = p.GetInventory().GetAllItems().Where(i => i.m_equipped && i.m_dropPrefab != null)
                .Select(i => i.m_dropPrefab.name).ToArray();
            if (worn.Length == 0)
            {
                p.Message(MessageHud.MessageType.Center, Loc.T("qolg_nothing"));
                return false;
            }
            var kept = Kept(p);
            var at = kept.FindIndex(k => k.Key == name);
            if (at < 0 && kept.Count >= MostLoadouts)
            {
                p.Message(MessageHud.MessageType.Center, Loc.T("qolg_full"));
                return false;
            }
            var loadout = new KeyValuePair<string, string[]>(name, worn);
            if (at < 0)
            {
                kept.Add(loadout);
            }
            else
            {
                kept[at] = loadout;
            }
            Keep(p, kept);
            p.Message(MessageHud.MessageType.Center, Loc.T("qolg_saved", name));
            return true;
        }

        /// <summary>
        /// Wears the loadout: what it does not hold comes off, its pieces come out of the bag. How
        /// many of its pieces were not in the bag; -1 when there is no such loadout.
        /// </summary>
        internal static int Swap(Player p, string name)
        {
            var kept = Kept(p).FirstOrDefault(k => k.Key == name);
            if (kept.Key == null)
            {
                return -1;
            }
            var wanted = kept.Value.ToList();
            var items = p.GetInventory().GetAllItems().ToList();
            foreach (var item in items.Where(i => i.m_equipped))
            {
                if (item.m_dropPrefab == null || !wanted.Contains(item.m_dropPrefab.name))
                {
                    p.UnequipItem(item, false);
                }
            }
            var missing = 0;
            foreach (var prefab in wanted)
            {
                var named = items.Where(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab).ToList();
                if (named.Count == 0)
                {
                    missing++;
                    continue;
                }
                if (!named.Any(i => i.m_equipped))
                {
                    p.EquipItem(named[0], false);
                }
            }
            p.Message(MessageHud.MessageType.Center, missing > 0
                ? Loc.T("qolg_missing", missing, name)
                : Loc.T("qolg_swapped", name));
            return missing;
        }

        /// <summary>
        /// Forgets the loadout; false when there was none of that name.
        /// </summary>
        internal static bool Delete(Player p, string name)
        {
            var kept = Kept(p);
            if (kept.RemoveAll(k => k.Key == name) == 0)
            {
                return false;
            }
            Keep(p, kept);
            p.Message(MessageHud.MessageType.Center, Loc.T("qolg_deleted", name));
            return true;
        }

        // ---------- stats ----------

        private static string N(float value)
        {
            return value.ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One line each: armour, block power, resistances, carry weight, food and regeneration.
        /// </summary>
        internal static string StatsText(Player p)
        {
            var held = p.GetInventory().GetAllItems().Where(i => i.m_equipped).ToList();
            var blocker = held.FirstOrDefault(i => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                          ?? held.FirstOrDefault(i => i.IsWeapon());
            var mods = p.GetDamageModifiers();
            var resist = new List<string>();
            foreach (HitData.DamageType type in new[]
                     {
                         HitData.DamageType.Blunt, HitData.DamageType.Slash, HitData.DamageType.Pierce,
                         HitData.DamageType.Fire, HitData.DamageType.Frost, HitData.DamageType.Lightning,
                         HitData.DamageType.Poison, HitData.DamageType.Spirit
                     })
            {
                var word = ModWord(mods.GetModifier(type));
                if (word != null)
                {
                    resist.Add(type + " " + Loc.T(word));
                }
            }
            var foods = p.GetFoods();
            var text = new StringBuilder();
            text.Append(Loc.T("qols_armor")).Append(": ").Append(N(p.GetBodyArmor())).Append('\n');
            text.Append(Loc.T("qols_block")).Append(": ").Append(N(blocker != null ? blocker.m_shared.m_blockPower : 0f)).Append('\n');
            text.Append(Loc.T("qols_resist")).Append(": ")
                .Append(resist.Count > 0 ? string.Join(", ", resist.ToArray()) : Loc.T("qolg_none")).Append('\n');
            text.Append(Loc.T("qols_carry")).Append(": ").Append(N(p.GetInventory().GetTotalWeight()))
                .Append(" / ").Append(N(p.GetMaxCarryWeight())).Append('\n');
            text.Append(Loc.T("qols_food")).Append(": ").Append(N(foods.Sum(f => f.m_health))).Append(" / ")
                .Append(N(foods.Sum(f => f.m_stamina))).Append('\n');
            text.Append(Loc.T("qols_regen")).Append(": ").Append(Loc.T("qols_hp_regen")).Append(' ')
                .Append(N(foods.Sum(f => f.m_item != null ? f.m_item.m_shared.m_foodRegen : 0f))).Append(", ")
                .Append(Loc.T("qols_st_regen")).Append(' ').Append(N(p.m_staminaRegen));
            return text.ToString();
        }

        private static string ModWord(HitData.DamageModifier mod)
        {
            switch (mod)
            {
                case HitData.DamageModifier.Resistant: return "qols_mod_resistant";
                case HitData.DamageModifier.VeryResistant: return "qols_mod_veryresistant";
                case HitData.DamageModifier.Weak: return "qols_mod_weak";
                case HitData.DamageModifier.VeryWeak: return "qols_mod_veryweak";
                case HitData.DamageModifier.Immune: return "qols_mod_immune";
                case HitData.DamageModifier.Ignore: return "qols_mod_ignore";
                default: return null;
            }
        }

        // ---------- the box ----------

        /// <summary>
        /// When the inventory opens, the box is built (again) under it if a gear setting is on.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
        private static void Opened(InventoryGui __instance)
        {
            var on = QolSlots.VanityOn || QolSlots.LoadoutsOn || QolSlots.StatsOn;
            if (Box != null)
            {
                Box.gameObject.SetActive(on);
            }
            if (on && Player.m_localPlayer != null)
            {
                Fill(__instance);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
        private static void Closed()
        {
            if (Box != null)
            {
                Box.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the box's rows afresh: the stats, the four look buttons, then the name box, Save
        /// and a button for each loadout.
        /// </summary>
        private static void Fill(InventoryGui gui)
        {
            if (Box == null)
            {
                var go = new GameObject("MP_GearBox", typeof(RectTransform));
                go.transform.SetParent(gui.transform, false);
                Box = (RectTransform)go.transform;
                Box.anchorMin = Box.anchorMax = new Vector2(0.5f, 0f);
                Box.pivot = new Vector2(0.5f, 1f);
                Box.sizeDelta = new Vector2(620f, 170f);
                Box.anchoredPosition = new Vector2(0f, -10f);
                go.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
            }
            foreach (Transform child in Box.Cast<Transform>().ToList())
            {
                Object.Destroy(child.gameObject);
            }
            var p = Player.m_localPlayer;
            var gm = GUIManager.Instance;
            gm.CreateText(Loc.T("qolg_title"), Box, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(60f, -14f),
                gm.AveriaSerifBold, 16, gm.ValheimOrange, true, Color.black, 100f, 24f, false);
            if (QolSlots.StatsOn)
            {
                gm.CreateText(StatsText(p), Box, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-120f, -70f),
                    gm.AveriaSerif, 12, Color.white, true, Color.black, 230f, 130f, false);
            }
            if (QolSlots.VanityOn)
            {
                for (var slot = 0; slot < SlotTypes.Length; slot++)
                {
                    var s = slot;
                    var look = LookOf(p, s);
                    AddButton(Loc.T(SlotWords[s]) + ": " + (look.Length > 0 ? PilotKit.Plain(Item(look)) : Loc.T("qolg_none")),
                        new Vector2(70f + s * 92f, -44f), () =>
                        {
                            CycleLook(p, s);
                            Fill(gui);
                        });
                }
            }
            if (QolSlots.LoadoutsOn)
            {
                _name = gm.CreateInputField(Box, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(70f, -80f),
                    InputField.ContentType.Standard, Loc.T("qolg_name_ask"), 12, 120f, 26f).GetComponent<InputField>();
                AddButton(Loc.T("qolg_save"), new Vector2(162f, -80f), () =>
                {
                    var name = _name.text.Trim();
                    Save(p, name.Length > 0 ? name : Loc.T("qolg_title") + " " + (Loadouts(p).Count + 1));
                    Fill(gui);
                });
                var i = 0;
                foreach (var loadout in Loadouts(p))
                {
                    var n = loadout;
                    AddButton(n, new Vector2(70f + (i % 4) * 92f, -116f - (i / 4) * 32f), () =>
                    {
                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        {
                            Delete(p, n);
                        }
                        else
                        {
                            Swap(p, n);
                        }
                        Fill(gui);
                    });
                    i++;
                }
            }
        }

        private static void AddButton(string label, Vector2 at, Action pressed)
        {
            var go = new GameObject("MP_GearButton", typeof(RectTransform));
            go.transform.SetParent(Box, false);
            var rect = (RectTransform)go.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(88f, 26f);
            rect.anchoredPosition = at;
            var image = go.AddComponent<Image>();
            image.color = new Color(0.3f, 0.25f, 0.2f, 0.9f);
            var button = go.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(() => pressed());
            var gm = GUIManager.Instance;
            gm.CreateText(label, go.transform, Vector2.zero, Vector2.one, Vector2.zero, gm.AveriaSerifBold, 11,
                gm.ValheimBeige, false, Color.black, 0f, 0f, false);
        }
    }
}
