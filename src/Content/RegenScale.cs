/*
 * Multiplies the game's health, stamina and eitr regeneration by a factor taken from the size of
 * the player's pool. The factor is the maximum pool divided by a configurable reference pool,
 * clamped to a fixed range. Harmony postfixes on the status-effect manager's three regen
 * modifiers, and on the gear eitr modifier, multiply the game's result by that factor. The
 * manager's owning character is read through a field reference, and anything that is not a Player
 * keeps a factor of 1.
 */
using HarmonyLib;

namespace CysaRa.Content
{
    // Regeneration takes its pace from how big your pool is, because a recovery
    // the game times by seconds is a smaller share of a bigger pool than it was of the
    // small one it was tuned against.
    //
    // The delays keep their length; what changes is how much a bigger pool regains in
    // that time.
    [HarmonyPatch]
    internal static class RegenScale
    {
        /// <summary>
        /// Null until bound; On reads null as off, and every factor is then 1.
        /// </summary>
        internal static Synced<bool> Enabled;

        /// <summary>
        /// The pool at which regeneration keeps the game's own pace: 1.0 everywhere at it.
        /// </summary>
        internal static Synced<float> Reference;

        /// <summary>
        /// Used when Reference has not been bound yet.
        /// </summary>
        internal const float DefaultReference = 100f;

        /// <summary>
        /// The limits the factor is held between.
        /// </summary>
        private const float Least = 0.1f;
        /// <summary>
        /// For example, a pool of 5 against 100 gives 0.05 and is raised to 0.1, and a pool of 5000
        /// gives 50 and is lowered to 40.
        /// </summary>
        private const float Most = 40f;

        internal static bool On => Enabled?.Value == true;

        /// <summary>The reference pool, kept inside what the panel lets anyone set.</summary>
        internal static float ReferencePool
        {
            get
            {
                // The reference clamps to 25..1000, so a stored 10 acts as 25 and a stored 5000 as
                // 1000.
                float value = Reference != null ? Reference.Value : DefaultReference;

                // A hand-edited value out of range is clamped as well.
                return UnityEngine.Mathf.Clamp(value, 25f, 1000f);
            }
        }

        /// <summary>
        /// How much faster or slower regeneration runs: the pool against the reference
        /// (200 against 100 is twice), held between <see cref="Least"/> and
        /// <see cref="Most"/>.
        /// </summary>
        internal static float Factor(float pool, float reference)
        {
            // A pool or reference that is zero or negative gives 1, which keeps the pace unchanged
            // and avoids dividing by zero or turning regeneration negative.
            if (reference <= 0f || pool <= 0f)
            {
                return 1f;
            }

            // For example, a max health of 250 against the default 100 gives 2.5, so that pool
            // regains two and a half times as much in the same delay.
            return UnityEngine.Mathf.Clamp(pool / reference, Least, Most);
        }

        internal static float HealthFactor(Player player)
        {
            // A factor of 1 makes the multiplication in the postfixes leave the value as it is.
            if (!On || player == null)
            {
                return 1f;
            }

            return Factor(player.GetMaxHealth(), ReferencePool);
        }

        internal static float StaminaFactor(Player player)
        {
            if (!On || player == null)
            {
                return 1f;
            }

            return Factor(player.GetMaxStamina(), ReferencePool);
        }

        internal static float EitrFactor(Player player)
        {
            if (!On || player == null)
            {
                return 1f;
            }

            return Factor(player.GetMaxEitr(), ReferencePool);
        }

        // Only players are scaled; any other character keeps the game's own pace.
        private static Player Owner(SEMan seman)
        {
            // A field reference that could not be resolved is null, and then nothing is scaled.
            if (!On || seman == null || OwnerOf == null)
            {
                return null;
            }

            // The cast yields null for creatures and other non-players, and a null owner gives a
            // factor of 1.
            return OwnerOf(seman) as Player;
        }

        // Run last, so what the other changes to the multiplier produce is scaled as a
        // whole.
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyHealthRegen))]
        private static void Health(SEMan __instance, ref float regenMultiplier)
        {
            // Multiplies the multiplier the game and earlier postfixes have built, so the pool
            // factor is applied once, on top of everything else.
            regenMultiplier *= HealthFactor(Owner(__instance));
        }

        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyStaminaRegen))]
        private static void Stamina(SEMan __instance, ref float staminaMultiplier)
        {
            staminaMultiplier *= StaminaFactor(Owner(__instance));
        }

        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyEitrRegen))]
        private static void Eitr(SEMan __instance, ref float eitrMultiplier)
        {
            eitrMultiplier *= EitrFactor(Owner(__instance));
        }

        /// <summary>
        /// The gear's own eitr regeneration; the one above is the effects'.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentEitrRegenModifier))]
        private static void GearEitr(Player __instance, ref float __result)
        {
            // Scaled on its own, apart from the effects' multiplier, because the gear modifier
            // comes back through this separate method.
            __result *= EitrFactor(__instance);
        }

        /// <summary>
        /// Reads the manager's private owning character; only dereferenced inside Owner, after the
        /// null check.
        /// </summary>
        private static readonly AccessTools.FieldRef<SEMan, Character> OwnerOf
            = SafeAccess.FieldRef<SEMan, Character>("m_character");
    }
}
