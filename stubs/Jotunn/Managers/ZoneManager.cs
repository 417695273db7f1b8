// Stand-in for Jotunn.Managers: the locations a mod adds, kept by name.
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class ZoneManager
    {
        private static ZoneManager _instance;
        public static ZoneManager Instance { get { return _instance ?? (_instance = new ZoneManager()); } }

        internal readonly Dictionary<string, CustomLocation> Locations = new Dictionary<string, CustomLocation>();

        /// <summary>False when the location is missing or one of that name is already added.</summary>
        public bool AddCustomLocation(CustomLocation customLocation)
        {
            if (customLocation == null || customLocation.Prefab == null)
            {
                PrefabManager.Log.LogWarning("Tried to add a location that is not there");
                return false;
            }
            if (Locations.ContainsKey(customLocation.Name))
            {
                PrefabManager.Log.LogWarning("Location " + customLocation.Name + " already exists");
                return false;
            }
            Locations.Add(customLocation.Name, customLocation);
            return true;
        }
    }
}
