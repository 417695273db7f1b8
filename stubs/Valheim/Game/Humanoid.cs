// Stand-in for the game's Humanoid: a character with an inventory and equipment (hands, armour,
// utility), that equips and unequips, attacks with its weapon, blocks and wears its gear down.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Humanoid : Character
{
    [Serializable]
    public class ItemSet
    {
        public string m_name = "";
        public GameObject[] m_items = new GameObject[0];
    }

    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public GameObject[] m_randomShield = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];
    public ItemDrop m_unarmedWeapon;

    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    protected VisEquipment m_visEquipment;
    protected Attack m_currentAttack;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_chestItem;
    protected ItemDrop.ItemData m_legItem;
    protected ItemDrop.ItemData m_helmetItem;
    protected ItemDrop.ItemData m_shoulderItem;
    protected ItemDrop.ItemData m_utilityItem;
    protected ItemDrop.ItemData m_ammoItem;
    protected ItemDrop.ItemData m_hiddenLeftItem;
    protected ItemDrop.ItemData m_hiddenRightItem;
    protected bool m_blocking;
    protected float m_attackDrawTime;
    protected ItemDrop.ItemData.AnimationState m_animationState;
    private bool m_giveDefaults = true;

    public ItemDrop.ItemData RightItem
    {
        get { return m_rightItem; }
    }

    public ItemDrop.ItemData LeftItem
    {
        get { return m_leftItem; }
    }

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
        m_inventory.m_onChanged = OnInventoryChanged;
    }

    protected virtual void Start()
    {
        if (m_giveDefaults && !IsPlayer()) GiveDefaultItems();
        m_giveDefaults = false;
    }

    // Creatures are handed their default gear (and one of each random list) and wear it.
    private void GiveDefaultItems()
    {
        foreach (GameObject prefab in m_defaultItems) GiveDefaultItem(prefab);
        if (m_randomWeapon != null && m_randomWeapon.Length > 0)
            GiveDefaultItem(m_randomWeapon[UnityEngine.Random.Range(0, m_randomWeapon.Length)]);
        if (m_randomShield != null && m_randomShield.Length > 0)
            GiveDefaultItem(m_randomShield[UnityEngine.Random.Range(0, m_randomShield.Length)]);
        if (m_randomSets != null && m_randomSets.Length > 0)
        {
            ItemSet set = m_randomSets[UnityEngine.Random.Range(0, m_randomSets.Length)];
            foreach (GameObject prefab in set.m_items) GiveDefaultItem(prefab);
        }
    }

    private void GiveDefaultItem(GameObject prefab)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) return;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        if (m_inventory.AddItem(item) && item.IsEquipable()) EquipItem(item, false);
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (IsDead()) return;
        UpdateEquipment(Time.fixedDeltaTime);
    }

    // Swimming takes the hand items away (they wait hidden); a lit torch and worn gear wear down.
    protected void UpdateEquipment(float dt)
    {
        if (IsSwimming() && !IsOnGround()) HideHandItems();
        if (m_rightItem != null && m_rightItem.m_shared.m_useDurability && m_rightItem.m_shared.m_durabilityDrain > 0f)
            DrainEquipedItemDurability(m_rightItem, dt);
        if (m_leftItem != null && m_leftItem.m_shared.m_useDurability && m_leftItem.m_shared.m_durabilityDrain > 0f)
            DrainEquipedItemDurability(m_leftItem, dt);
    }

    public void DrainEquipedItemDurability(ItemDrop.ItemData item, float dt)
    {
        item.m_durability -= item.m_shared.m_durabilityDrain * dt * Game.m_durabilityRate;
        if (item.m_durability > 0f) return;
        item.m_durability = 0f;
        UnequipItem(item, false);
        if (item.m_shared.m_destroyBroken) m_inventory.RemoveItem(item);
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    protected virtual void OnInventoryChanged()
    {
        // anything worn that left the inventory is taken off
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_ammoItem })
        {
            if (item != null && !m_inventory.ContainsItem(item)) UnequipItem(item, false);
        }
    }

    public bool IsItemEquiped(ItemDrop.ItemData item)
    {
        return item != null && (item == m_rightItem || item == m_leftItem || item == m_chestItem || item == m_legItem
            || item == m_helmetItem || item == m_shoulderItem || item == m_utilityItem || item == m_ammoItem);
    }

    // Puts the item where its type goes, taking off what was there (both hands for two-handed).
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || IsItemEquiped(item) || !m_inventory.ContainsItem(item) || !item.IsEquipable()) return false;
        if (item.m_shared.m_useDurability && item.m_durability <= 0f) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Tool:
                if (m_rightItem != null) UnequipItem(m_rightItem, false);
                if (m_leftItem != null && m_leftItem.IsTwoHanded()) UnequipItem(m_leftItem, false);
                m_rightItem = item;
                m_hiddenRightItem = null;
                break;
            case ItemDrop.ItemData.ItemType.Torch:
                if (m_rightItem != null && m_rightItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch && m_leftItem == null)
                {
                    m_leftItem = item;
                    m_hiddenLeftItem = null;
                }
                else
                {
                    if (m_rightItem != null) UnequipItem(m_rightItem, false);
                    if (m_leftItem != null && m_leftItem.IsTwoHanded()) UnequipItem(m_leftItem, false);
                    m_rightItem = item;
                    m_hiddenRightItem = null;
                }
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                if (m_leftItem != null) UnequipItem(m_leftItem, false);
                if (m_rightItem != null && m_rightItem.IsTwoHanded()) UnequipItem(m_rightItem, false);
                m_leftItem = item;
                m_hiddenLeftItem = null;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                if (m_leftItem != null) UnequipItem(m_leftItem, false);
                if (m_rightItem != null) UnequipItem(m_rightItem, false);
                m_leftItem = item;
                m_hiddenLeftItem = null;
                m_hiddenRightItem = null;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                if (m_leftItem != null) UnequipItem(m_leftItem, false);
                if (m_rightItem != null) UnequipItem(m_rightItem, false);
                m_rightItem = item;
                m_hiddenLeftItem = null;
                m_hiddenRightItem = null;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                if (m_chestItem != null) UnequipItem(m_chestItem, false);
                m_chestItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                if (m_legItem != null) UnequipItem(m_legItem, false);
                m_legItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet:
                if (m_helmetItem != null) UnequipItem(m_helmetItem, false);
                m_helmetItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                if (m_shoulderItem != null) UnequipItem(m_shoulderItem, false);
                m_shoulderItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Utility:
                if (m_utilityItem != null) UnequipItem(m_utilityItem, false);
                m_utilityItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Ammo:
                if (m_ammoItem != null) UnequipItem(m_ammoItem, false);
                m_ammoItem = item;
                break;
            default:
                return false;
        }
        item.m_equipped = true;
        SetupEquipment();
        if (triggerEquipEffects) TriggerEquipEffect(item);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
        if (m_hiddenRightItem == item) m_hiddenRightItem = null;
        if (!IsItemEquiped(item)) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
        SetupEquipment();
        if (triggerEquipEffects) TriggerEquipEffect(item);
    }

    // Puts the hand items away (the game keeps them as hidden hand items).
    protected void HideHandItems()
    {
        if (m_leftItem == null && m_rightItem == null) return;
        ItemDrop.ItemData left = m_leftItem;
        ItemDrop.ItemData right = m_rightItem;
        UnequipItem(m_leftItem, false);
        UnequipItem(m_rightItem, false);
        m_hiddenLeftItem = left;
        m_hiddenRightItem = right;
    }

    protected void TriggerEquipEffect(ItemDrop.ItemData item)
    {
        if (item != null) item.m_shared.m_equipEffect.Create(transform.position, Quaternion.identity);
    }

    // What the hands hold decides how the body moves; the visible gear follows.
    protected void SetupEquipment()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        SetAnimationState(weapon != null ? weapon.m_shared.m_animationState : ItemDrop.ItemData.AnimationState.Unarmed);
        if (m_visEquipment != null) SetupVisEquipment(m_visEquipment, false);
    }

    public virtual void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        visEq.SetLeftItem(m_leftItem != null ? m_leftItem.m_dropPrefab.name : "", m_leftItem != null ? m_leftItem.m_variant : 0);
        visEq.SetRightItem(m_rightItem != null ? m_rightItem.m_dropPrefab.name : "");
        visEq.SetChestItem(m_chestItem != null ? m_chestItem.m_dropPrefab.name : "");
        visEq.SetLegItem(m_legItem != null ? m_legItem.m_dropPrefab.name : "");
        visEq.SetHelmetItem(m_helmetItem != null ? m_helmetItem.m_dropPrefab.name : "");
        visEq.SetShoulderItem(m_shoulderItem != null ? m_shoulderItem.m_dropPrefab.name : "", m_shoulderItem != null ? m_shoulderItem.m_variant : 0);
        visEq.SetUtilityItem(m_utilityItem != null ? m_utilityItem.m_dropPrefab.name : "");
    }

    protected void SetAnimationState(ItemDrop.ItemData.AnimationState state)
    {
        m_animationState = state;
        if (m_zanim != null) m_zanim.SetInt("statef", (int)state);
    }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return m_leftItem;
        if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool) return m_rightItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    protected ItemDrop.ItemData GetCurrentBlocker()
    {
        if (m_leftItem != null) return m_leftItem;
        return GetCurrentWeapon();
    }

    // How far the bow is drawn, 0 to 1 (the draw time against the attack's full draw time).
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || !weapon.m_shared.m_attack.m_bowDraw || m_attackDrawTime <= 0f) return 0f;
        return Mathf.Clamp01(m_attackDrawTime / Mathf.Max(0.01f, weapon.m_shared.m_attack.m_drawDurationMin));
    }

    public override bool InAttack()
    {
        return m_currentAttack != null && m_currentAttack.IsActive();
    }

    // Starts a swing (or shot) with the current weapon.
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || IsDead()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null) return false;
        Attack attack = (secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack).Clone();
        if (!attack.Start(this, m_visEquipment, weapon, m_currentAttack, target)) return false;
        m_currentAttack = attack;
        return true;
    }

    protected virtual void Update()
    {
        if (m_currentAttack != null) m_currentAttack.Update(Time.deltaTime);
    }

    // A blocked hit: the blocker's power soaks damage, the blocker wears down. True when blocked.
    protected override bool BlockAttack(HitData hit, Character attacker)
    {
        // Blocking here just subtracts the blocker's block power from the total damage. The game
        // also spends stamina, scales block power by the block skill and rewards a well-timed
        // parry, so block results here are not the game's.
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (!m_blocking || blocker == null || !hit.m_blockable) return false;
        float power = blocker.m_shared.m_blockPower;
        float total = hit.GetTotalDamage();
        float left = Mathf.Max(0f, total - power);
        hit.ApplyModifier(total > 0f ? left / total : 0f);
        if (blocker.m_shared.m_useDurability)
            blocker.m_durability = Mathf.Max(0f, blocker.m_durability - blocker.m_shared.m_useDurabilityDrain * Game.m_durabilityRate);
        blocker.m_shared.m_blockEffect.Create(hit.m_point, Quaternion.identity);
        return true;
    }

}
