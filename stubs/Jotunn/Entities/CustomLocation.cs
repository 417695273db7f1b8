// Stand-in for Jotunn.Entities: a location a mod adds to the world generator.
using Jotunn.Configs;
using Jotunn.Extensions;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomLocation
    {
        public GameObject Prefab { get; }
        /// <summary>The game's Location component on the prefab (added when missing).</summary>
        public Location Location { get; }
        public string Name { get; }
        public bool FixReference { get; set; }
        public LocationConfig Config { get; }

        public CustomLocation(GameObject exteriorPrefab, bool fixReference, LocationConfig locationConfig)
        {
            Prefab = exteriorPrefab;
            Name = exteriorPrefab != null ? exteriorPrefab.name : null;
            if (exteriorPrefab != null)
                Location = exteriorPrefab.GetOrAddComponent<Location>();
            FixReference = fixReference;
            Config = locationConfig;
        }
    }
}
