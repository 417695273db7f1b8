// Stand-in for the game's Container: a chest (or cart, or drawer) holding an Inventory, opened by
// interacting, with its privacy setting and an in-use flag while someone has it open.
using UnityEngine;

public class Container : MonoBehaviour
{
    public enum PrivacySetting
    {
        Private,
        Group,
        Public
    }

    public string m_name = "Container";
    public Sprite m_bkg;
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_checkGuardStone;
    public DropTable m_defaultItems = new DropTable();
    public GameObject m_open;
    public GameObject m_closed;
    public EffectList m_openEffects = new EffectList();
    public EffectList m_closeEffects = new EffectList();

    private Inventory m_inventory;
    private ZNetView m_nview;
    private Piece m_piece;
    private bool m_inUse;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>() ?? GetComponentInParent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_inventory = new Inventory(m_name, m_bkg, m_width, m_height);
        AddDefaultItems();
    }

    // What the chest starts with: a roll of its default items.
    private void AddDefaultItems()
    {
        if (m_defaultItems == null || m_defaultItems.IsEmpty()) return;
        foreach (GameObject prefab in m_defaultItems.GetDropList())
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            m_inventory.AddItem(item);
        }
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public bool IsInUse()
    {
        return m_inUse;
    }

    public void SetInUse(bool inUse)
    {
        if (m_inUse == inUse) return;
        m_inUse = inUse;
        if (m_open != null) m_open.SetActive(inUse);
        if (m_closed != null) m_closed.SetActive(!inUse);
        if (inUse) m_openEffects.Create(transform.position, transform.rotation);
        else m_closeEffects.Create(transform.position, transform.rotation);
    }

    // Only the builder opens a private chest.
    public bool CheckAccess(long playerID)
    {
        switch (m_privacy)
        {
            case PrivacySetting.Private:
                return m_piece == null || m_piece.GetCreator() == playerID;
            default:
                return true;
        }
    }

    // Opens the chest for the player: it shows in the inventory screen and is marked in use.
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        Player player = character as Player;
        if (player == null) return false;
        if (!CheckAccess(player.GetPlayerID()))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_cantopen");
            return true;
        }
        if (m_checkGuardStone && !PrivateArea.CheckAccess(transform.position, 0f, true, false)) return true;
        if (InventoryGui.instance != null) InventoryGui.instance.Show(this);
        else SetInUse(true);
        return true;
    }
}
