/*
 * The tree console command: it opens the skill tree map, or closes it, as the skill tree key does,
 * and says how far the build stands.
 */
using Jotunn.Entities;

namespace CysaRa.Content
{
    /// <summary>tree: opens or closes the skill tree map.</summary>
    internal sealed class TreeCommand : ConsoleCommand
    {
        public override string Name { get { return "tree"; } }
        public override string Help { get { return "opens the skill tree map, or closes it, as the Skill tree key does"; } }
        public override bool IsCheat { get { return false; } }

        public override void Run(string[] args)
        {
            GreatTree.Toggle();
            if (GreatTreeMap.IsOpen && global::Console.instance != null)
            {
                global::Console.instance.Print(Loc.T("tree_open", GreatTree.Def.Nodes.Count, GreatTree.Level, GreatTree.Held.Count, GreatTree.Available));
            }
        }
    }
}
