// Stand-in for the game's Player: the character a person plays. It eats (foods tick down), keeps
// stamina and eitr, knows recipes and pieces, places, repairs and removes pieces with a build
// tool, sees what it looks at, puts an item on the item stand it looks at, sleeps, and keeps
// custom data with the character.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player : Humanoid
{
    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxPlaceDistance = 5f;
    public float m_maxInteractDistance = 5f;
    public float m_maxCarryWeight = 300f;
    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_staminaRegen = 5f;
    public float m_staminaRegenDelay = 1f;
    public float m_eiterRegen = 5f;
    public float m_healthRegenTimer = 10f;
    public Transform m_eye;
    public int m_removeRayMask;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    private long m_playerID;
    private string m_playerName = "";
    private Skills m_skills;
    private List<Food> m_foods = new List<Food>();
    private float m_stamina = 50f;
    private float m_maxStamina = 50f;
    private float m_eitr;
    private float m_maxEitr;
    private float m_healthRegenCounter;
    private float m_staminaRegenTimer;
    private bool m_sleeping;
    private bool m_inBed;
    private bool m_teleporting;
    private bool m_intro;
    private bool m_placementMode;
    private CraftingStation m_currentStation;
    private Piece m_hoveringPiece;
    private PieceTable m_buildPieces;
    // The piece being placed; the stand-in places none, so it stays null.
    private GameObject m_placementGhost;
    private HashSet<string> m_knownRecipes = new HashSet<string>();
    private HashSet<string> m_uniques = new HashSet<string>();
    private List<Recipe> m_knownRecipeList = new List<Recipe>();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        m_skills = GetComponent<Skills>();
        // The eye, at head height, looks down as the game's camera does at what is in front: the
        // ground a little past two metres ahead, where the player builds.
        if (m_eye == null)
        {
            m_eye = new GameObject("EyePos").transform;
            m_eye.SetParent(transform, false);
            m_eye.localPosition = new Vector3(0f, 1.8f, 0f);
            m_eye.localRotation = Quaternion.Euler(Mathf.Atan2(1.8f, 2.2f) * Mathf.Rad2Deg, 0f, 0f);
        }
        // What the build tool's remove may hit, as the game's player has it.
        m_removeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
        m_maxHealth = m_baseHP;
        m_currentHealth = m_baseHP;
        m_maxStamina = m_baseStamina;
        m_stamina = m_baseStamina;
        if (m_playerID == 0L) m_playerID = ZDOMan.GetSessionID();
        if (m_playerID == 0L) m_playerID = UnityEngine.Random.Range(1, int.MaxValue);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public static List<Player> GetAllPlayers()
    {
        return s_players;
    }

    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    public override bool IsPlayer()
    {
        return true;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    public ZDOID GetZDOID()
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        return zdo != null ? zdo.m_uid : ZDOID.None;
    }

    public Skills GetSkills()
    {
        return m_skills;
    }

    public float GetSkillFactor(Skills.SkillType skill)
    {
        return m_skills != null ? m_skills.GetSkillFactor(skill) : 0f;
    }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (m_skills == null) return;
        float multiplier = 1f;
        m_seman.ModifyRaiseSkill(skill, ref multiplier);
        m_skills.RaiseSkill(skill, value * multiplier);
    }

    public HitData.DamageModifiers GetDamageModifiers()
    {
        return m_damageModifiers;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    // The local player's frame: food, stats, placement.
    protected override void Update()
    {
        base.Update();
        if (this != m_localPlayer || IsDead()) return;
        float dt = Time.deltaTime;
        UpdateFood(dt, false);
        UpdateStats(dt);
        UpdatePlacement(true, dt);
    }

    // --- food, health, stamina, eitr -----------------------------------------------------------

    public List<Food> GetFoods()
    {
        return m_foods;
    }

    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        if (item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
        foreach (Food food in m_foods)
        {
            if (food.m_item.m_shared.m_name == item.m_shared.m_name) return false;
        }
        return m_foods.Count < 3;
    }

    private bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, false)) return false;
        m_foods.Add(new Food
        {
            m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name,
            m_item = item,
            m_time = item.m_shared.m_foodBurnTime,
            m_health = item.m_shared.m_food,
            m_stamina = item.m_shared.m_foodStamina,
            m_eitr = item.m_shared.m_foodEitr
        });
        UpdateFood(0f, true);
        return true;
    }

    // Uses an item from an inventory: food is eaten, gear is put on or taken off.
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        // Used from the hotbar (not the bag's window), an item goes first to what the player looks
        // at: an item stand takes it.
        if (!fromInventoryGui)
        {
            GameObject hover = GetHoverObject();
            ItemStand stand = hover != null ? hover.GetComponentInParent<ItemStand>() : null;
            if (stand != null && stand.UseItem(this, item)) return;
        }
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (EatFood(item)) inventory.RemoveItem(item, 1);
            return;
        }
        if (item.IsEquipable())
        {
            if (IsItemEquiped(item)) UnequipItem(item, true);
            else EquipItem(item, true);
        }
    }

    // Foods burn down; each gives health and stamina while it lasts. The maximums follow what is eaten.
    private void UpdateFood(float dt, bool forceUpdate)
    {
        for (int i = m_foods.Count - 1; i >= 0; i--)
        {
            Food food = m_foods[i];
            food.m_time -= dt;
            if (food.m_time <= 0f) m_foods.RemoveAt(i);
        }
        float health = m_baseHP;
        float stamina = m_baseStamina;
        float eitr = 0f;
        foreach (Food food in m_foods)
        {
            health += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
        SetMaxHealth(health);
        m_maxStamina = stamina;
        m_maxEitr = eitr;
        if (m_stamina > m_maxStamina) m_stamina = m_maxStamina;
        if (m_eitr > m_maxEitr) m_eitr = m_maxEitr;
    }

    private void UpdateStats(float dt)
    {
        m_healthRegenCounter += dt;
        if (m_healthRegenCounter > m_healthRegenTimer)
        {
            m_healthRegenCounter = 0f;
            float regen = 1f;
            foreach (Food food in m_foods) regen += food.m_item.m_shared.m_foodRegen;
            float multiplier = 1f;
            m_seman.ModifyHealthRegen(ref multiplier);
            Heal(regen * multiplier, false);
        }
        m_staminaRegenTimer -= dt;
        if (m_staminaRegenTimer <= 0f && m_stamina < m_maxStamina)
        {
            float multiplier = 1f;
            m_seman.ModifyStaminaRegen(ref multiplier);
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * multiplier * dt);
        }
        if (m_eitr < m_maxEitr)
        {
            float multiplier = 1f + GetEquipmentEitrRegenModifier();
            m_seman.ModifyEitrRegen(ref multiplier);
            m_eitr = Mathf.Min(m_maxEitr, m_eitr + m_eiterRegen * multiplier * dt);
        }
    }

    public float GetEquipmentEitrRegenModifier()
    {
        float modifier = 0f;
        foreach (ItemDrop.ItemData item in m_inventory.GetEquippedItems()) modifier += item.m_shared.m_eitrRegenModifier;
        return modifier;
    }

    public float GetStamina()
    {
        return m_stamina;
    }

    public float GetMaxStamina()
    {
        return m_maxStamina;
    }

    // Spends stamina, never below none; its regeneration waits the regen delay after.
    public void UseStamina(float v)
    {
        if (v == 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public float GetMaxEitr()
    {
        return m_maxEitr;
    }

    public float GetMaxCarryWeight()
    {
        return m_maxCarryWeight;
    }

    public float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
        {
            if (item != null) armor += item.GetArmor();
        }
        return armor;
    }

    // --- where the player is -------------------------------------------------------------------

    public Heightmap.Biome GetCurrentBiome()
    {
        return Heightmap.FindBiome(transform.position);
    }

    // Under a roof: something solid overhead, up to 30 metres above the head.
    public bool InShelter()
    {
        return Physics.Raycast(transform.position + Vector3.up * 2f, Vector3.up, 30f);
    }

    public bool IsTeleporting()
    {
        return m_teleporting;
    }

    public bool InIntro()
    {
        return m_intro;
    }

    public bool IsSleeping()
    {
        return m_sleeping;
    }

    public void SetSleeping(bool sleep)
    {
        m_sleeping = sleep;
        if (m_zanim != null) m_zanim.SetBool("sleeping", sleep);
    }

    public bool InBed()
    {
        return m_inBed;
    }

    public override bool IsAttached()
    {
        return m_inBed;
    }

    public CraftingStation GetCurrentCraftingStation()
    {
        return m_currentStation;
    }

    // --- unique keys, known recipes and pieces -------------------------------------------------

    public bool HaveUniqueKey(string name)
    {
        return m_uniques.Contains(name);
    }

    public void AddUniqueKey(string name)
    {
        m_uniques.Add(name);
    }

    // What the player carries decides what can be built, so both lists follow each change.
    protected override void OnInventoryChanged()
    {
        base.OnInventoryChanged();
        UpdateKnownRecipesList();
        UpdateAvailablePiecesList();
    }

    // What the player may craft: every enabled recipe (nothing is left to discover here).
    private void UpdateKnownRecipesList()
    {
        m_knownRecipeList.Clear();
        if (ObjectDB.instance == null) return;
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (recipe != null && recipe.m_enabled && recipe.m_item != null) m_knownRecipeList.Add(recipe);
        }
    }

    // The build tool's piece list, sorted again after something was learnt.
    private void UpdateAvailablePiecesList()
    {
        if (m_buildPieces != null) m_buildPieces.UpdateAvailable(m_knownRecipes, this, false, false);
    }

    // --- building ------------------------------------------------------------------------------

    // What the build menu of the held tool offers.
    public List<Piece> GetBuildPieces()
    {
        return m_buildPieces != null ? m_buildPieces.GetPiecesInSelectedCategory() : new List<Piece>();
    }

    // Builds the piece where it is placed, marked as this player's, and takes its cost from the bag.
    private bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        GameObject built = Instantiate(piece.gameObject, pos, rot);
        Piece made = built.GetComponent<Piece>();
        if (made != null) made.SetCreator(GetPlayerID(), Splatform.PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req.m_resItem != null) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.m_amount);
        }
        return true;
    }

    public bool InPlaceMode()
    {
        return m_placementMode && m_buildPieces != null;
    }

    private void SetPlaceMode(PieceTable buildPieces)
    {
        m_buildPieces = buildPieces;
        m_placementMode = buildPieces != null;
        UpdateAvailablePiecesList();
    }

    // Follows the held build tool: with one in hand the player is in place mode and looks at the
    // piece ahead (for repair and removal).
    private void UpdatePlacement(bool takeInput, float dt)
    {
        ItemDrop.ItemData tool = GetCurrentWeapon();
        PieceTable table = tool != null ? tool.m_shared.m_buildPieces : null;
        if (table != m_buildPieces) SetPlaceMode(table);
        if (!InPlaceMode())
        {
            m_hoveringPiece = null;
            return;
        }
        m_hoveringPiece = FindHoveringPiece();
    }

    // What the player looks at: the first thing ahead of its eye, when it is within reach.
    public GameObject GetHoverObject()
    {
        Transform eye = m_eye != null ? m_eye : transform;
        foreach (RaycastHit hit in Physics.RaycastAll(eye.position, eye.forward, m_maxInteractDistance))
        {
            if (hit.collider.GetComponentInParent<Player>() != this) return hit.collider.gameObject;
        }
        return null;
    }

    private Piece FindHoveringPiece()
    {
        Transform eye = m_eye != null ? m_eye : transform;
        RaycastHit hit;
        if (Physics.Raycast(eye.position, eye.forward, out hit, m_maxPlaceDistance, m_removeRayMask))
            return hit.collider.GetComponentInParent<Piece>();
        return null;
    }

    // Mends the piece looked at and wears the tool.
    private void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        if (!InPlaceMode()) return;
        Piece piece = repairPiece != null ? repairPiece : m_hoveringPiece;
        if (piece == null) return;
        WearNTear wear = piece.GetComponent<WearNTear>();
        if (wear == null || !wear.Repair()) return;
        if (toolItem != null && toolItem.m_shared.m_useDurability)
            toolItem.m_durability = Mathf.Max(0f, toolItem.m_durability - toolItem.m_shared.m_useDurabilityDrain * Game.m_durabilityRate);
        Message(MessageHud.MessageType.TopLeft, Localization.instance != null ? Localization.instance.Localize("$msg_repaired", piece.m_name) : piece.m_name);
    }

    // Takes down the piece looked at (when it may be removed), giving its materials back.
    private bool RemovePiece()
    {
        Transform eye = m_eye != null ? m_eye : transform;
        RaycastHit hit;
        if (!Physics.Raycast(eye.position, eye.forward, out hit, 50f, m_removeRayMask)) return false;
        if (Vector3.Distance(hit.point, eye.position) >= m_maxPlaceDistance) return false;
        Piece piece = hit.collider.GetComponentInParent<Piece>();
        if (piece == null || !piece.CanBeRemoved()) return false;
        WearNTear wear = piece.GetComponent<WearNTear>();
        if (wear != null) wear.Remove(false);
        else
        {
            piece.DropResources();
            ZNetView view = piece.GetComponent<ZNetView>();
            if (view != null && view.IsValid()) view.Destroy();
            else Destroy(piece.gameObject);
        }
        return true;
    }
}
