/*
 * Builds one shield status effect per legend whose absorb amount is not taken from the game's
 * tables but passed in as the skill level. LegendAegisBubble overrides SetLevel and writes
 * skillLevel straight into the shield's private total through a field reference. LegendAegis.Setup
 * reads the radius and linger time from the source blast, makes the bubble only once with all
 * absorb settings zeroed, dresses it in the game's shield status, and registers it with Jotunn.
 */
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class LegendAegisBubble : SE_Shield
    {
        private static readonly AccessTools.FieldRef<SE_Shield, float> Total =
            SafeAccess.FieldRef<SE_Shield, float>("m_totalAbsorbDamage");

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Runs after the base so it overwrites the total the base computed; a missing field or
            // a level of zero or below keeps the base value. SetLevel(1, 240) leaves the shield
            // absorbing 240.
            if (Total != null && skillLevel > 0f) Total.Invoke(this) = skillLevel;
        }
    }

    internal sealed class LegendAegis
    {

        internal const string Name = "pack_aegis";
        internal const string Tail = "_Aegis";
        internal readonly string Source;
        internal readonly string Status;
        internal readonly float Share;
        internal readonly float PerSkill;
        internal readonly float Cooldown;
        internal readonly float Life;
        internal float Radius;
        internal float Linger;
        internal StatusEffect Made;
        internal float ReadyAt;

        internal bool Setup(Legend legend)
        {
            GameObject source = Jotunn.Managers.PrefabManager.Instance.GetPrefab(Source);
            Aoe blast = source != null ? source.GetComponent<Aoe>() : null;
            // Radius and Linger follow the source blast each time Setup runs, even when the bubble
            // already exists.
            if (blast != null)
            {
                Radius = blast.m_radius;
                Linger = blast.m_ttl;
            }
            string effect = legend.Prefab + Tail;
            // Once a bubble is made, later calls only refresh Radius and Linger above.
            if (Made != null) return true;
            LegendAegisBubble bubble = ScriptableObject.CreateInstance<LegendAegisBubble>();
            bubble.name = effect;
            bubble.m_name = Loc.Token("legend_" + legend.Id + "_aegis_name");
            bubble.m_tooltip = Loc.Token("legend_" + legend.Id + "_aegis_tooltip");
            bubble.m_ttl = Life;
            bubble.m_ttlPerItemLevel = 0;
            // All absorb terms are zero, so the shield's size comes only from the value written in
            // SetLevel.
            bubble.m_absorbDamage = 0f;
            bubble.m_absorbDamageWorldLevel = 0f;
            bubble.m_absorbDamagePerSkillLevel = 0f;
            bubble.m_levelUpSkillOnBreak = Skills.SkillType.None;
            SE_Shield look = Jotunn.Managers.PrefabManager.Cache.GetPrefab<StatusEffect>(Status)
                as SE_Shield;
            Dress(bubble, look);
            // On failure Made stays null, so the next Setup tries again with a new bubble.
            if (!Jotunn.Managers.ItemManager.Instance.AddStatusEffect(
                    new Jotunn.Entities.CustomStatusEffect(bubble, false)))
            {
                Plugin.Log.LogWarning("Supporter legendaries: " + effect + " could not be added,"
                    + " so the thunderclap wraps no one. Everything else is unaffected.");
                return false;
            }
            Made = bubble;
            // The bubble is kept even without a look; Dress then did nothing and the bubble has no
            // icon or effects of its own.
            if (look == null)
            {
                Plugin.Log.LogWarning("Supporter legendaries: the game's " + Status + " was not"
                    + " found yet, so the Aegis borrows its look when first raised.");
            }
            return true;
        }

        private static void Dress(SE_Shield bubble, SE_Shield look)
        {
            if (bubble == null || look == null) return;
            // A per-name icon variant is preferred, and the source icon is used when none comes
            // back.
            bubble.m_icon = IconVariants.For(bubble.name, look.m_icon) ?? look.m_icon;
            bubble.m_startEffects = look.m_startEffects;
            bubble.m_stopEffects = look.m_stopEffects;
            bubble.m_breakEffects = look.m_breakEffects;
            bubble.m_hitEffects = look.m_hitEffects;
            bubble.m_startMessageType = look.m_startMessageType;
            bubble.m_stopMessageType = look.m_stopMessageType;
        }
    }
}
