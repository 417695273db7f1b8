// Stand-in for Jotunn.Configs: the names of the game's build menu tabs.
namespace Jotunn.Configs
{
    public static class PieceCategories
    {
        public const string Furniture = "Furniture";
    }
}
