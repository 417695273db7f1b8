// Stand-in for the game's ItemDrop: an item lying in the world, and ItemData, the item itself
// (stack, durability, quality, custom data) with SharedData, what every copy of that item shares.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None = 0,
            Material = 1,
            Consumable = 2,
            OneHandedWeapon = 3,
            Bow = 4,
            Shield = 5,
            Helmet = 6,
            Chest = 7,
            Ammo = 9,
            Customization = 10,
            Legs = 11,
            Hands = 12,
            Trophy = 13,
            TwoHandedWeapon = 14,
            Torch = 15,
            Misc = 16,
            Shoulder = 17,
            Utility = 18,
            Tool = 19,
            Attach_Atgeir = 20,
            Fish = 21,
            TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23,
            Trinket = 24
        }

        public enum AnimationState
        {
            Unarmed,
            OneHanded,
            TwoHandedClub,
            Bow,
            Shield,
            Torch,
            LeftTorch,
            Atgeir,
            TwoHandedAxe,
            FishingRod,
            Crossbow,
            Knives,
            Staves,
            Greatsword,
            MagicItem,
            DualAxes,
            Scythe
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public PieceTable m_buildPieces;
            public float m_armor;
            public float m_armorPerLevel = 1f;
            public float m_eitrRegenModifier;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_consumeStatusEffect;
            public float m_blockPower = 10f;
            public AnimationState m_animationState = AnimationState.OneHanded;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_toolTier;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public HitData.DamageModifiers m_damageModifiers;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public bool m_dodgeable;
            public bool m_blockable;
            public string m_ammoType = "";
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public bool m_useDurability;
            public bool m_destroyBroken = true;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_useDurabilityDrain = 1f;
            public float m_durabilityDrain;
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_blockEffect = new EffectList();
            public EffectList m_equipEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos = Vector2i.zero;
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public bool m_pickedUp;
        public SharedData m_shared = new SharedData();
        [NonSerialized]
        public GameObject m_dropPrefab;

        // A copy: own stack, durability and custom data; the same shared data.
        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.Tool:
                case ItemType.OneHandedWeapon:
                case ItemType.TwoHandedWeapon:
                case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow:
                case ItemType.Shield:
                case ItemType.Helmet:
                case ItemType.Chest:
                case ItemType.Legs:
                case ItemType.Shoulder:
                case ItemType.Ammo:
                case ItemType.Torch:
                case ItemType.Utility:
                case ItemType.Trinket:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsWeapon()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.Bow || t == ItemType.TwoHandedWeapon
                || t == ItemType.TwoHandedWeaponLeft || t == ItemType.Torch;
        }

        public bool IsTwoHanded()
        {
            return m_shared.m_itemType == ItemType.TwoHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft
                || m_shared.m_itemType == ItemType.Bow;
        }

        public float GetMaxDurability()
        {
            return GetMaxDurability(m_quality);
        }

        public float GetMaxDurability(int quality)
        {
            return m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
        }

        public float GetWeight()
        {
            return m_shared.m_weight * m_stack;
        }

        public float GetArmor()
        {
            return m_shared.m_armor + Mathf.Max(0, m_quality - 1) * m_shared.m_armorPerLevel;
        }

        public HitData.DamageTypes GetDamage()
        {
            HitData.DamageTypes damage = m_shared.m_damages.Clone();
            if (m_quality > 1) damage.Add(m_shared.m_damagesPerLevel, m_quality - 1);
            return damage;
        }

        public Sprite GetIcon()
        {
            if (m_shared.m_icons == null || m_shared.m_icons.Length == 0) return null;
            // In this stub an empty or missing icon list gives null and the variant is clamped
            // into range; the game indexes the icon array by the variant directly.
            return m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];
        }

        // The item's tooltip: its description, then its weight, durability and armour, as text.
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1)
        {
            // Only the description, weight, quality, durability and armour are written here, and
            // crafting, worldLevel and stackOverride are ignored; the game's tooltip uses those
            // arguments and also lists stats such as damage, blocking and food values.
            string text = item.m_shared.m_description + "\n$item_weight: " + item.GetWeight() +
                "\n$item_quality: " + qualityLevel + "\n$item_durability: " + item.GetMaxDurability(qualityLevel);
            if (item.m_shared.m_armor > 0f) text += "\n$item_armor: " + item.GetArmor();
            return text;
        }
    }

    private static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    private ZNetView m_nview;

    private void Awake()
    {
        s_instances.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_itemData.m_dropPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(GetPrefabName(gameObject.name)) : null;
        if (m_itemData.m_dropPrefab == null) m_itemData.m_dropPrefab = gameObject;
        // every copy of an item shares its prefab's shared data, as in the game
        ItemDrop template = m_itemData.m_dropPrefab.GetComponent<ItemDrop>();
        if (template != null && template != this) m_itemData.m_shared = template.m_itemData.m_shared;
        Load();
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public static List<ItemDrop> GetInstances()
    {
        return s_instances;
    }

    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }

    // The stack, durability and quality live in the object's ZDO, as the game keeps them.
    public void Save()
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        if (zdo == null) return;
        SaveToZDO(m_itemData, zdo);
    }

    public void Load()
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        if (zdo == null) return;
        LoadFromZDO(m_itemData, zdo);
    }

    public static void SaveToZDO(ItemData itemData, ZDO zdo)
    {
        zdo.Set("durability", itemData.m_durability);
        zdo.Set("stack", itemData.m_stack);
        zdo.Set("quality", itemData.m_quality);
        zdo.Set("variant", itemData.m_variant);
        zdo.Set("crafterID", itemData.m_crafterID);
        zdo.Set("crafterName", itemData.m_crafterName);
        zdo.Set("dataCount", itemData.m_customData.Count);
        int i = 0;
        foreach (KeyValuePair<string, string> pair in itemData.m_customData)
        {
            zdo.Set("data_" + i, pair.Key);
            zdo.Set("data__" + i, pair.Value);
            i++;
        }
    }

    public static void LoadFromZDO(ItemData itemData, ZDO zdo)
    {
        itemData.m_durability = zdo.GetFloat("durability", itemData.m_durability);
        itemData.m_stack = zdo.GetInt("stack", itemData.m_stack);
        itemData.m_quality = zdo.GetInt("quality", itemData.m_quality);
        itemData.m_variant = zdo.GetInt("variant", itemData.m_variant);
        itemData.m_crafterID = zdo.GetLong("crafterID", itemData.m_crafterID);
        itemData.m_crafterName = zdo.GetString("crafterName", itemData.m_crafterName);
        int count = zdo.GetInt("dataCount", 0);
        if (count > 0) itemData.m_customData.Clear();
        for (int i = 0; i < count; i++)
            itemData.m_customData[zdo.GetString("data_" + i, "")] = zdo.GetString("data__" + i, "");
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Mathf.Clamp(stack, 1, Mathf.Max(1, m_itemData.m_shared.m_maxStackSize));
        Save();
    }

    // Puts a copy of the item (with the given amount) into the world as a new drop.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = item.m_dropPrefab;
        if (prefab == null && ObjectDB.instance != null)
        {
            foreach (GameObject candidate in ObjectDB.instance.m_items)
            {
                ItemDrop d = candidate != null ? candidate.GetComponent<ItemDrop>() : null;
                if (d != null && d.m_itemData.m_shared.m_name == item.m_shared.m_name)
                {
                    prefab = candidate;
                    break;
                }
            }
        }
        if (prefab == null) return null;
        GameObject go = Instantiate(prefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null) return null;
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_equipped = false;
        drop.m_itemData.m_dropPrefab = prefab;
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.Save();
        return drop;
    }
}
