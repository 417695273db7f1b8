// Stand-in for Jotunn.Configs: the names of the game's piece tables.
namespace Jotunn.Configs
{
    public static class PieceTables
    {
        public const string Hammer = "_HammerPieceTable";
        public const string Cultivator = "_CultivatorPieceTable";
    }
}
