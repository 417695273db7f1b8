// Stand-in for Jotunn.Entities: a prefab a mod adds to the game.
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPrefab
    {
        public GameObject Prefab { get; }
        /// <summary>Asks for the prefab's stand-in references to be swapped for the game's own.</summary>
        public bool FixReference { get; set; }

        public CustomPrefab(GameObject prefab, bool fixReference)
        {
            Prefab = prefab;
            FixReference = fixReference;
        }
    }
}
