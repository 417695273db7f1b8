/*
 * Holds the state the dual-wield patches share: reflected accessors for the humanoid's hand slots,
 * its animator and three of its private methods, plus flags and saved attacks kept between calls.
 * Everything resolves once when the class loads. On stays false unless every accessor resolved and
 * the setting is enabled, so the feature switches itself off instead of calling into a member that
 * was not found.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using CysaRa.Patches;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Dual wielding: the state shared by the patches that keep a second weapon
    /// in the left hand while the main tool stays in the right.
    /// </summary>
    internal static class DualWield
    {
        /// <summary>
        /// Each accessor comes from SafeAccess and may be null; Ready checks all of them before
        /// anything uses them.
        /// </summary>
        internal static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> LeftItem = SafeAccess.FieldRef<Humanoid, ItemDrop.ItemData>("m_leftItem");
        internal static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> RightItem = SafeAccess.FieldRef<Humanoid, ItemDrop.ItemData>("m_rightItem");
        internal static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenLeftItem = SafeAccess.FieldRef<Humanoid, ItemDrop.ItemData>("m_hiddenLeftItem");
        internal static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenRightItem = SafeAccess.FieldRef<Humanoid, ItemDrop.ItemData>("m_hiddenRightItem");
        private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> Animator = SafeAccess.FieldRef<Character, ZSyncAnimation>("m_zanim");
        private static readonly System.Action<Humanoid> SetupEquipment = SafeAccess.Call<System.Action<Humanoid>>(typeof(Humanoid), "SetupEquipment");
        private static readonly System.Action<Humanoid, ItemDrop.ItemData> TriggerEquipEffect = SafeAccess.Call<System.Action<Humanoid, ItemDrop.ItemData>>(typeof(Humanoid), "TriggerEquipEffect");
        private static readonly System.Action<Humanoid, ItemDrop.ItemData.AnimationState> SetAnimationState = SafeAccess.Call<System.Action<Humanoid, ItemDrop.ItemData.AnimationState>>(typeof(Humanoid), "SetAnimationState");

        internal const string OffHandMark = "MP_OffHand";

        /// <summary>
        /// A set, so an item queued twice is held only once.
        /// </summary>
        internal static readonly HashSet<ItemDrop.ItemData> Queued = new HashSet<ItemDrop.ItemData>();

        internal static bool Loading;

        internal static ItemDrop.ItemData ForcedWeapon;
        internal static Humanoid ForcedFor;

        private static int _swing;

        internal static bool On
        {
            // Read on every access, so toggling the synced setting takes effect at once.
            get { return Ready && Plugin.DualWieldEnabled != null && Plugin.DualWieldEnabled.Value; }
        }

        private static bool Ready
        {
            get
            {
                return LeftItem != null && RightItem != null && HiddenLeftItem != null && HiddenRightItem != null
                    && Animator != null && SetupEquipment != null && TriggerEquipEffect != null && SetAnimationState != null;
            }
        }

        private static ItemDrop.ItemData.SharedData _swapped;
        private static Attack _savedAttack;
        private static Attack _savedSecondary;
        private static bool _swungSecondary;

        internal static bool FromQueue;
        private static float _toldAt = -10f;

        /// <summary>
        /// Asks the mod's own Keys helper first, then Unity input through BepInEx. If that lookup
        /// throws, for example when no input backend is available, the key counts as not held.
        /// </summary>
        private static bool KeyHeld(KeyCode key)
        {
            if (Keys.Held(key))
            {
                return true;
            }
            try
            {
                return BepInEx.UnityInput.Current.GetKey(key);
            }
            catch
            {
                return false;
            }
        }
    }
}
