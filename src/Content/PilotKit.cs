/*
 * What the check suites do to the game: switch a setting by section and key and read it back, find
 * the pilot (the local player), its bag and the ground ahead of it, give or make items, spawn and
 * remove objects, and wait in game time or in frames. Plain turns a game text into what a player
 * reads, F writes a number short, and Tooltip asks the game for an item's tooltip.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CysaRa.Content
{
    internal static class PilotKit
    {
        private static readonly Regex Tags = new Regex("<[^>]*>");

        /// <summary>
        /// The pilot: the local player, null before it has spawned.
        /// </summary>
        internal static Player Me => Player.m_localPlayer;

        /// <summary>
        /// The pilot's inventory.
        /// </summary>
        internal static Inventory Bag => Me.GetInventory();

        /// <summary>
        /// The setting under that section and key, null when there is none (or no section).
        /// </summary>
        private static ConfigEntryBase Entry(string section, string key)
        {
            if (section == null || key == null || Plugin.Settings == null)
            {
                return null;
            }
            var d = new ConfigDefinition(section, key);
            return Plugin.Settings.ContainsKey(d) ? Plugin.Settings[d] : null;
        }

        /// <summary>
        /// Sets a setting as a player would in play, the value turned into the setting's own type
        /// (250f into an int setting is 250). A setting that is not there is logged and left.
        /// </summary>
        internal static void Cfg(string section, string key, object value)
        {
            var e = Entry(section, key);
            if (e == null)
            {
                Plugin.Log.LogWarning("Pilot: there is no setting " + section + "/" + key + " to set.");
                return;
            }
            var type = e.SettingType;
            if (value != null && value.GetType() != type)
            {
                value = type.IsEnum
                    ? Enum.Parse(type, Convert.ToString(value, CultureInfo.InvariantCulture), true)
                    : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            e.BoxedValue = value;
        }

        /// <summary>
        /// A setting's value, null when there is no such setting.
        /// </summary>
        internal static object CfgGet(string section, string key)
        {
            return Entry(section, key)?.BoxedValue;
        }

        /// <summary>
        /// The spot forward metres in front of the pilot and side metres to its right.
        /// </summary>
        internal static Vector3 Ahead(float forward, float side)
        {
            var t = Me.transform;
            return t.position + t.forward * forward + t.right * side;
        }

        /// <summary>
        /// Takes off what the pilot wears and empties its bag.
        /// </summary>
        internal static void ClearBag()
        {
            var p = Me;
            if (p == null)
            {
                return;
            }
            foreach (var item in p.GetInventory().GetAllItems().ToArray())
            {
                if (item.m_equipped)
                {
                    p.UnequipItem(item, false);
                }
            }
            p.GetInventory().RemoveAll();
        }

        /// <summary>
        /// Puts amount of the named item, of that quality, in the pilot's bag; the item, or null
        /// when there is no such item or no room.
        /// </summary>
        internal static ItemDrop.ItemData Give(string name, int amount, int quality)
        {
            var p = Me;
            return p == null ? null
                : p.GetInventory().AddItem(name, amount, quality, 0, p.GetPlayerID(), p.GetPlayerName());
        }

        /// <summary>
        /// A new item that is in no bag, from the game's item list; null when there is no such item.
        /// </summary>
        internal static ItemDrop.ItemData Make(string name, int amount)
        {
            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                return null;
            }
            var item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = amount;
            item.m_durability = item.GetMaxDurability();
            return item;
        }

        /// <summary>
        /// A network prefab or item by name, null when the game has neither.
        /// </summary>
        internal static GameObject Prefab(string name)
        {
            var pr = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (pr == null && ObjectDB.instance != null)
            {
                pr = ObjectDB.instance.GetItemPrefab(name);
            }
            return pr;
        }

        /// <summary>
        /// A copy of the named prefab at that spot; a creature gets that level. Null when there is
        /// no such prefab.
        /// </summary>
        internal static GameObject Spawn(string name, Vector3 at, int level)
        {
            var pr = Prefab(name);
            if (pr == null)
            {
                return null;
            }
            var made = Object.Instantiate(pr, at, Quaternion.identity);
            var ch = made.GetComponent<Character>();
            if (ch != null && level > 1)
            {
                ch.SetLevel(level);
            }
            return made;
        }

        /// <summary>
        /// Takes a spawned object out of the world; null is left alone.
        /// </summary>
        internal static void Remove(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            if (go.GetComponent<ZNetView>() != null && ZNetScene.instance != null)
            {
                ZNetScene.instance.Destroy(go);
            }
            else
            {
                Object.Destroy(go);
            }
        }

        /// <summary>
        /// The text as a player reads it: its $ words translated and its rich text marks taken out.
        /// </summary>
        internal static string Plain(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            if (Localization.instance != null)
            {
                text = Localization.instance.Localize(text);
            }
            return Tags.Replace(text, "");
        }

        /// <summary>
        /// Waits that many seconds of game time.
        /// </summary>
        internal static WaitForSeconds Seconds(float seconds)
        {
            return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Waits that many frames.
        /// </summary>
        internal static IEnumerator Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// A number with at most two decimals, the same in every language.
        /// </summary>
        internal static string F(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The tooltip the game shows for the item.
        /// </summary>
        internal static string Tooltip(ItemDrop.ItemData item)
        {
            return Plain(ItemDrop.ItemData.GetTooltip(item, item.m_quality, false, item.m_worldLevel));
        }
    }
}
