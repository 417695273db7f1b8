// Stand-in for Jotunn.Configs: how a mod describes a build piece to the PieceManager.
namespace Jotunn.Configs
{
    public class PieceConfig
    {
        /// <summary>The name token shown for the piece.</summary>
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>The piece table (or tool) it is built with, such as PieceTables.Cultivator.</summary>
        public string PieceTable { get; set; }
        /// <summary>The build menu tab it is in, such as PieceCategories.Furniture.</summary>
        public string Category { get; set; }
        /// <summary>The station it is built at, such as CraftingStations.Workbench; none when empty.</summary>
        public string CraftingStation { get; set; }
        /// <summary>What building it costs.</summary>
        public RequirementConfig[] Requirements { get; set; }
    }
}
