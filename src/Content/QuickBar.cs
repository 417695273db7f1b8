/*
 * The keys of the panel's extra quick slots: Quick slot 7 key and Quick slot 8 key use what lies in
 * quick slots 7 and 8, while the panel and Two more quick slots are on.
 */
using BepInEx.Configuration;

namespace CysaRa.Content
{
    internal static class QuickBar
    {
        internal static void Tick()
        {
            Player player = Player.m_localPlayer;
            if (player == null || !EquipmentSlots.PanelOn) return;
            for (int index = 6; index < EquipmentSlots.QuickCount; index++)
            {
                ConfigEntry<KeyboardShortcut> key = EquipmentSlots.KeyFor(EquipmentSlots.Kind.Quick, index);
                if (key != null && Shortcuts.Down(key.Value)) EquipmentSlots.Use(player, EquipmentSlots.Kind.Quick, index);
            }
        }
    }
}
