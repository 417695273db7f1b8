/*
 * Drives the seventh quick slot's key in-process. Settings are bound to a temp file of the class's
 * own, a key is held down for one engine frame while QuickBar.Tick runs, and the slotted item's
 * equipped flag shows whether the press was taken. A second test runs the game program instead, to
 * see the cultivator's build menu follow Plant every tree as the server sends it.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using CysaRa.Content;
using UnityEngine;
using Xunit;

namespace CysaRa.Tests
{
    /// The extra quick slots' keys, in-process through the add-on's own tick on the stand-in world:
    /// the game program takes no key presses.
    public class SettingsInPlayTests : IDisposable
    {
        /// <summary>
        /// One file, named with a fresh GUID, is shared by every test in the class because the
        /// field is static.
        /// </summary>
        static readonly ConfigFile File = new ConfigFile(Path.Combine(Path.GetTempPath(), "cysara-inplay-" + Guid.NewGuid().ToString("N") + ".cfg"), false);
        readonly GameObject _me = new GameObject("Player");

        public SettingsInPlayTests()
        {
            if (Plugin.Log == null) Plugin.Log = new ManualLogSource("tests");
            // A ZDOMan is made only when none exists yet, so repeated construction leaves the
            // first one in place.
            if (ZDOMan.instance == null) new ZDOMan(1L);
        }

        public void Dispose()
        {
            // G is released here as well, so a test that fails between press and release leaves no
            // key held for the next test.
            EngineLoop.SetKey(KeyCode.G, false);
            UnityEngine.Object.DestroyImmediate(_me);
            Player.m_localPlayer = null;
        }

        static ConfigEntry<T> Mine<T>(string key, T value)
        {
            // Bind hands back the entry already bound under this key on the shared file, ignoring
            // the default passed, so the next line sets the value explicitly.
            var entry = File.Bind("tests", key, value, "");
            entry.Value = value;
            return entry;
        }

        // The key goes down for a frame and the tick runs; it is let go before the next frame.
        static void Press(KeyCode key)
        {
            // The key is down only for the frame in which Tick runs. A second Press therefore
            // starts from a released key.
            EngineLoop.SetKey(key, true);
            EngineLoop.Frame(0.02f);
            QuickBar.Tick();
            EngineLoop.SetKey(key, false);
        }

        [Fact]
        public void QuickSlot7KeyUsesItsItemButNotWhileTheConsoleIsOpen()
        {
            var player = _me.AddComponent<Player>();
            player.SetPlayerID(4711, "Tove");
            player.SetLocalPlayer();
            // Every setting the slots depend on is in place before the 0.3-second frame and
            // InventoryRows.Tick run.
            Plugin.EquipmentAndQuickSlotsAllowed = ConfigSync.Register(Mine("panel allowed", true), true);
            Plugin.EquipmentAndQuickSlots = ConfigSync.RegisterOption(Mine("panel", true), true);
            EquipmentSlots.QuickSlots = ConfigSync.RegisterOption(Mine("quick", 6), 6);
            QolSlots.TwoMore = Mine("two more", true);
            QolSlots.SlotApi = Mine("api", true);
            EquipmentSlots.Quick7Key = Mine("quick 7 key", new KeyboardShortcut(KeyCode.G));
            EngineLoop.Frame(0.3f);
            InventoryRows.Tick();

            var club = new ItemDrop.ItemData { m_dropPrefab = new GameObject("Club") };
            club.m_shared.m_name = "$item_club";
            club.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            player.GetInventory().AddItem(club);
            // PutItem must take the club, or the key presses below would have nothing to use.
            Assert.True(SlotsApi.PutItem("quick7", club));

            // While the console is open, G is typed there and leaves the slot alone.
            var console = _me.AddComponent<global::Console>();
            // m_visible is private, so reflection opens and closes the console without any typing.
            var shown = typeof(global::Console).GetField("m_visible", BindingFlags.NonPublic | BindingFlags.Instance);
            shown.SetValue(console, true);
            Press(KeyCode.G);
            Assert.False(club.m_equipped);
            shown.SetValue(console, false);
            // This press differs from the one above only in m_visible being false, and only this
            // one equips the club.
            Press(KeyCode.G);
            Assert.True(club.m_equipped);
        }

        [Fact]
        public void TheHeldCultivatorsMenuFollowsPlantEveryTreeFromTheServer()
        {
            string set = "fromserver CysaRaQoL_Settings ", name = "5 - Production/Plant every tree";
            // The local file holds false. The server then sends true and later false, with
            // "pieces" after each, so two build menu lines are printed.
            var run = GameRun.Start("[5 - Production]\nPlant every tree = false\n", "spawn Cultivator 1 1 e", "join",
                set + StartTests.ServerPackage(name, "true"), "pieces", set + StartTests.ServerPackage(name, "false"), "pieces");
            var menus = Array.FindAll(run.Output.Split('\n'), line => line.StartsWith("Build menu:"));
            // The first menu must list QolSapling_FrostFir and the second must not.
            Assert.Equal(new[] { true, false }, Array.ConvertAll(menus, menu => menu.Contains("QolSapling_FrostFir")));
        }
    }
}
