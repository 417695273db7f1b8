/*
 * Whether a legendary's powers answer yet. RuleOf gives the legend's worth rule (its "worthy"
 * power), or null when it has none; Lifted holds once the world key the rule names is set.
 */
namespace CysaRa.Content
{
    internal static class WorthyLift
    {
        internal static WorthRule RuleOf(ItemDrop.ItemData weapon)
        {
            return LegendLibrary.StateOf<WorthRule>(SupporterLegendaries.Of(weapon), "worthy");
        }

        internal static bool Lifted(WorthRule rule, ItemDrop.ItemData weapon)
        {
            if (rule == null || string.IsNullOrEmpty(rule.Key)) return true;
            return weapon != null && ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(rule.Key);
        }
    }
}
