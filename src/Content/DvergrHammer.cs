/*
 * Lets the local player's remove action take down listed Dvergr pieces that the game would
 * otherwise refuse. The prefix on Player.RemovePiece casts a ray with the player's remove mask
 * through Aimed. It then checks the hit object with Qualifies, checks private areas with
 * MayRemoveAt and removes the object with Remove. When the object doesn't qualify, the game's own
 * method runs untouched. Private fields are read through reflected accessors, and Aimed returns
 * nothing if any of them failed to resolve.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using CysaRa.Patches;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// A hammer for the Dvergr places: removing a piece takes down the Dvergr
    /// build pieces one at a time.
    ///
    /// Only the listed pieces (<see cref="Pieces"/>) qualify, and only inside a
    /// Dvergr location (<see cref="InDvergrPlace"/>). A piece a player built stays
    /// with the game's rules, and so do creatures, containers, doors, guard stones,
    /// crafting stations and portals. A private area that doesn't permit the
    /// player gets the same refusal the game gives.
    /// </summary>
    [HarmonyPatch]
    internal static class DvergrHammer
    {
        internal static Synced<bool> Enabled;

        internal static bool On
        {
            get { return Enabled != null && Enabled.Value; }
        }

        /// <summary>The Dvergr pieces the hammer may take down.</summary>
        internal static readonly HashSet<string> Pieces = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "jute_carpet",
            "jute_carpet_blue",
            "dvergrprops_wood_floor",
            "dvergrprops_wood_stair",
            "piece_dvergr_wood_wall",
            "piece_dvergr_pole",
            "piece_dvergr_stake_wall",
            "piece_dvergr_sharpstakes",
            "piece_dvergr_spiralstair",
            "piece_dvergr_spiralstair_right",
            "piece_dvergr_lantern",
            "piece_dvergr_lantern_pole",
            "piece_dvergr_metal_wall_2x2",
            "dvergrprops_banner",
            "dvergrprops_curtain",
            "dvergrprops_wood_wall",
            "dvergrprops_wood_beam",
            "dvergrprops_wood_pole",
            "dvergrprops_wood_stake",
            "dvergrprops_wood_stakewall",
            "dvergrprops_lantern",
            "dvergrprops_lantern_standing",
            "dvergrprops_hooknchain",
            "dvergrprops_stool",
            "dvergrprops_table",
            "dvergrprops_shelf",
            "dvergrtown_wood_wall01",
            "dvergrtown_wood_wall02",
            "dvergrtown_wood_wall03",
            "dvergrtown_wood_beam",
            "dvergrtown_wood_pole",
            "dvergrtown_wood_support",
            "dvergrtown_wood_crane",
            "dvergrtown_wood_stake",
            "dvergrtown_wood_stakewall",
            "dvergrtown_stair_corner_wood_left",
            "dvergrtown_arch",
        };

        internal static bool Qualifies(GameObject thing)
        {
            // Cheapest check first: the name lookup, then the components, and the location search
            // last.
            if (thing == null || !Pieces.Contains(Utils.GetPrefabName(thing)))
            {
                return false;
            }
            Piece piece = thing.GetComponent<Piece>();
            // A player-built piece is left to the game's own removal rules.
            if (piece != null && piece.IsPlacedByPlayer())
            {
                return false;
            }
            // Containers are searched in the children too, inactive ones included, so a container
            // nested inside a prop keeps the whole prop in place.
            if (thing.GetComponent<Character>() != null || thing.GetComponentInChildren<Container>(true) != null
                || thing.GetComponent<Door>() != null || thing.GetComponent<PrivateArea>() != null
                || thing.GetComponent<CraftingStation>() != null || thing.GetComponent<TeleportWorld>() != null)
            {
                return false;
            }
            return InDvergrPlace(thing.transform.position);
        }

        /// <summary>
        /// Whether the point lies in a location whose prefab is a Mistlands or Dvergr one.
        /// </summary>
        internal static bool InDvergrPlace(Vector3 point)
        {
            Location at = Location.GetLocation(point, true);
            const StringComparison Ignore = StringComparison.OrdinalIgnoreCase;
            if (at == null)
            {
                return false;
            }
            string prefab = Utils.GetPrefabName(at.gameObject);
            // Both spellings are checked because Dverger does not contain Dvergr; the letters
            // after the g differ.
            return prefab.StartsWith("Mistlands_", Ignore)
                || prefab.IndexOf("Dvergr", Ignore) >= 0
                || prefab.IndexOf("Dverger", Ignore) >= 0;
        }

        internal static GameObject Aimed(Player player, out Vector3 at)
        {
            at = Vector3.zero;
            if (player == null || GameCamera.instance == null || RayMask == null || MaxDistance == null || Eye == null)
            {
                return null;
            }
            Transform camera = GameCamera.instance.transform;
            RaycastHit hit;
            // The ray reaches 50 units from the camera, but the hit must also lie closer to the
            // player's eye than m_maxPlaceDistance. A far camera view therefore can't extend the
            // reach.
            if (!Physics.Raycast(camera.position, camera.forward, out hit, 50f, RayMask(player))
                || Vector3.Distance(hit.point, Eye(player).position) >= MaxDistance(player))
            {
                return null;
            }
            // Walks up from the collider to the nearest ZNetView, so a hit on a child mesh still
            // yields the networked object.
            ZNetView view = hit.collider.GetComponentInParent<ZNetView>();
            if (view == null)
            {
                return null;
            }
            at = hit.point;
            return view.gameObject;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), "RemovePiece")]
        private static bool TakeDown(Player __instance, ref bool __result)
        {
            // Only the local player is handled; returning true lets the game's RemovePiece run as
            // usual.
            if (!On || __instance == null || __instance != Player.m_localPlayer)
            {
                return true;
            }
            Vector3 point;
            GameObject thing = Aimed(__instance, out point);
            if (!Qualifies(thing))
            {
                return true;
            }
            if (!MayRemoveAt(__instance, thing.transform.position))
            {
                // The game's message for a private area.
                __instance.Message(MessageHud.MessageType.Center, "$msg_privatezone");
                __result = false;
                // Returning false skips the game's method, so __result is what the caller sees.
                return false;
            }
            __result = Remove(__instance, thing);
            return false;
        }

        private static readonly Func<PrivateArea, bool> AreaEnabled =
            SafeAccess.Call<Func<PrivateArea, bool>>(typeof(PrivateArea), "IsEnabled", Type.EmptyTypes);
        private static readonly Func<PrivateArea, long, bool> AreaPermits =
            SafeAccess.Call<Func<PrivateArea, long, bool>>(typeof(PrivateArea), "IsPermitted", new[] { typeof(long) });

        private static readonly System.Reflection.FieldInfo AreasField =
            AccessTools.Field(typeof(PrivateArea), "m_allAreas");

        /// <summary>
        /// Every enabled area the point is in has to permit the player. Falls back to
        /// <c>PrivateArea.CheckAccess</c> when the areas can't be read.
        /// </summary>
        internal static bool MayRemoveAt(Player player, Vector3 point)
        {
            List<PrivateArea> areas;
            if (AreaEnabled == null || AreaPermits == null
                || (areas = AreasField == null ? null : AreasField.GetValue(null) as List<PrivateArea>) == null)
            {
                // Falls back to the game's own access check for the point.
                return PrivateArea.CheckAccess(point, 0f, true, false);
            }
            long who = player.GetPlayerID();
            for (int i = 0; i < areas.Count; i++)
            {
                PrivateArea area = areas[i];
                // Distance is measured on the ground plane only, so height within an area's radius
                // doesn't matter. Disabled areas never block.
                if (area == null || !AreaEnabled(area) || Utils.DistanceXZ(area.transform.position, point) >= area.m_radius)
                {
                    continue;
                }
                // The Dvergr's own guard stones don't keep the hammer out.
                if (Utils.GetPrefabName(area.gameObject).StartsWith("dverger_guardstone", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // One enabled covering area that doesn't permit the player is enough to refuse.
                // With no area covering the point, removal is allowed.
                if (!AreaPermits(area, who))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes down one piece, the way the game removes a piece.
        /// </summary>
        internal static bool Remove(Player player, GameObject thing)
        {
            ZNetView view = thing.GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
            {
                return false;
            }
            // Ownership is claimed first because only the owner of a networked object may change
            // or destroy it. If ownership doesn't pass at once, the removal fails and returns
            // false.
            view.ClaimOwnership();
            if (!view.IsOwner())
            {
                return false;
            }
            Piece piece = thing.GetComponent<Piece>();
            WearNTear wear = thing.GetComponent<WearNTear>();
            Destructible destructible = thing.GetComponent<Destructible>();
            if (wear != null)
            {
                // The creator id is set to 1 for the removal and put back in finally, so the piece
                // keeps its original creator even if Remove throws.
                long creator = 0L;
                bool adopt = piece != null && Creator != null;
                if (adopt)
                {
                    creator = Creator(piece);
                    Creator(piece) = 1L;
                }
                try
                {
                    wear.Remove(false);
                }
                finally
                {
                    if (adopt && piece != null)
                    {
                        Creator(piece) = creator;
                    }
                }
            }
            else if (destructible != null)
            {
                destructible.DestroyNow();
            }
            else
            {
                ZNetScene.instance.Destroy(thing);
            }

            // Play the held tool's swing so the removal shows.
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            if (weapon != null && Anim != null)
            {
                // Turns the player to the aim direction before triggering the weapon's attack
                // animation on the synced animator.
                player.FaceLookDirection();
                Anim(player).SetTrigger(weapon.m_shared.m_attack.m_attackAnimation);
            }
            return true;
        }

        private static readonly AccessTools.FieldRef<Player, int> RayMask =
            SafeAccess.FieldRef<Player, int>("m_removeRayMask");
        private static readonly AccessTools.FieldRef<Player, float> MaxDistance =
            SafeAccess.FieldRef<Player, float>("m_maxPlaceDistance");
        private static readonly AccessTools.FieldRef<Player, Transform> Eye =
            SafeAccess.FieldRef<Player, Transform>("m_eye");
        private static readonly AccessTools.FieldRef<Player, ZSyncAnimation> Anim =
            SafeAccess.FieldRef<Player, ZSyncAnimation>("m_zanim");
        private static readonly AccessTools.FieldRef<Piece, long> Creator =
            SafeAccess.FieldRef<Piece, long>("m_creator");
    }
}
