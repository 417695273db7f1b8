// Stand-in for Jotunn.Configs: one item a piece costs.
namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        /// <summary>The item's prefab name.</summary>
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        /// <summary>Given back when the piece is taken down.</summary>
        public bool Recover { get; set; }
    }
}
