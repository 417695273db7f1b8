/*
 * Binds the skill tree's settings, which no other binder holds: the server's switch for the tree
 * and each player's own key for its map; then the tree adds its console command.
 */
using BepInEx.Configuration;
using CysaRa.Content;
using UnityEngine;

namespace CysaRa
{
    public partial class Plugin
    {
        private void BindQolTree()
        {
            GreatTree.Enabled = Bind(SecPlayer, "Skill tree", false,
                "The Great Tree: points from your tree level, which grows with your skills, and from the bosses " +
                "beaten buy towns on a map of districts, each joined to your start by roads. Open the map with " +
                "the Skill tree key or the tree console command. The server keeps every character's tree with " +
                "the world. Off, the map stays closed. This is a server setting.");
            UpgradeTreeKey = Cfg.Bind(SecPlayer, "Skill tree key", new KeyboardShortcut(KeyCode.U),
                "The key that opens the skill tree map, and closes it again. Only for you.");
            GreatTree.Ready();
        }
    }
}
