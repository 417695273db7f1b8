// Stand-in for Jotunn.Managers: the status effects a mod adds. Each goes into the game's ObjectDB,
// at once when it exists and again for each new one.
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class ItemManager
    {
        private static ItemManager _instance;
        public static ItemManager Instance { get { return _instance ?? (_instance = new ItemManager()); } }

        internal readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();

        /// <summary>False when the effect is missing or one of that name is already added.</summary>
        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect == null || customStatusEffect.StatusEffect == null)
            {
                PrefabManager.Log.LogWarning("Tried to add a status effect that is not there");
                return false;
            }
            string name = customStatusEffect.StatusEffect.name;
            if (StatusEffects.Exists(x => x.StatusEffect != null && x.StatusEffect.name == name))
            {
                PrefabManager.Log.LogWarning("Status effect " + name + " already exists");
                return false;
            }
            StatusEffects.Add(customStatusEffect);
            if (ObjectDB.instance != null) Register(ObjectDB.instance, customStatusEffect);
            return true;
        }

        /// <summary>Puts every added status effect into the game's ObjectDB.</summary>
        internal void RegisterAll()
        {
            if (ObjectDB.instance == null) return;
            foreach (CustomStatusEffect custom in StatusEffects) Register(ObjectDB.instance, custom);
        }

        private static void Register(ObjectDB db, CustomStatusEffect custom)
        {
            if (custom.StatusEffect != null && !db.m_StatusEffects.Contains(custom.StatusEffect))
                db.m_StatusEffects.Add(custom.StatusEffect);
        }
    }
}
