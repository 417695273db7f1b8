/*
 * When and how the legends' effects show. Blind holds everything back where no picture is drawn;
 * Soft keeps the lasting lights off while a scene plays. Wearing is the legendary the local player
 * has on. Show puts an effect prefab down for a while, pushed out of the camera's face when asked,
 * and Big picks a size by the chosen size of the effects.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class LegendFx
    {
        // Nearer than this to the camera an effect is pushed out.
        private const float Nearest = 2f;

        // No picture is drawn, so no effect is made.
        internal static bool Blind { get { return LegendArt.Headless; } }

        // The legends' lasting lights stay off: nothing is drawn, or the local player is in a
        // scene of the game's own.
        internal static bool Soft
        {
            get
            {
                Player player = Player.m_localPlayer;
                return Blind || (player != null && (player.InIntro() || player.InCutscene()));
            }
        }

        // The legendary the local player has on: the weapon in hand first, then any other
        // equipped item that is one.
        internal static ItemDrop.ItemData Wearing
        {
            get
            {
                Player player = Player.m_localPlayer;
                if (player == null) return null;
                ItemDrop.ItemData weapon = player.GetCurrentWeapon();
                if (weapon != null && SupporterLegendaries.Of(weapon) != null) return weapon;
                foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                    if (item.m_equipped && SupporterLegendaries.Of(item) != null) return item;
                return null;
            }
        }

        // The plain size, or the big one once the effects are set to Big or Epic.
        internal static float Big(float plain, float big)
        {
            return PowerVfx.Step >= 3 ? big : plain;
        }

        // The prefab made at a point, scaled, and gone after life seconds; null when nothing is
        // drawn.
        internal static GameObject Show(GameObject prefab, Vector3 at, Quaternion rotation, float scale, float life,
            FxNear near)
        {
            if (prefab == null || Blind) return null;
            if (near == FxNear.Push) at = Away(at);
            GameObject made = Object.Instantiate(prefab, at, rotation);
            made.transform.localScale = prefab.transform.localScale * scale;
            if (life > 0f) Object.Destroy(made, life);
            return made;
        }

        // A point too near the camera is moved out along the camera's line to it.
        private static Vector3 Away(Vector3 at)
        {
            Camera cam = Camera.main;
            if (cam == null) return at;
            Vector3 eye = cam.transform.position;
            Vector3 to = at - eye;
            if (to.sqrMagnitude >= Nearest * Nearest) return at;
            Vector3 dir = to.sqrMagnitude > 0.0001f ? to.normalized : cam.transform.forward;
            return eye + dir * Nearest;
        }
    }
}
