// Stand-in for the game's ItemStand: a stand (trophy mount, weapon rack) holding one item. The item
// is kept in the ZDO by prefab name and shown as a copy of the item prefab's model. An item of a
// type it does not take is refused with the game's message, the use still counting as done. Looked
// at, it names itself and the item it holds.
using System.Collections.Generic;
using UnityEngine;

public class ItemStand : MonoBehaviour, Hoverable
{
    public string m_name = "";
    public Transform m_attachOther;
    public Transform m_dropSpawnPoint;
    public List<ItemDrop.ItemData.ItemType> m_supportedTypes = new List<ItemDrop.ItemData.ItemType>();
    public EffectList m_effects = new EffectList();

    private static readonly int s_variant = "variant".GetStableHashCode();
    private static readonly int s_quality = "quality".GetStableHashCode();

    private ZNetView m_nview;
    private GameObject m_visualItem;
    private string m_visualName = "";
    private string m_currentItemName = "";

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>() ?? GetComponentInParent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register<string, int, int>("RPC_SetVisualItem", RPC_SetVisualItem);
        m_nview.Register("RPC_DropItem", RPC_DropItem);
        InvokeRepeating("UpdateVisual", 1f, 4f);
    }

    private bool HaveAttachment()
    {
        return m_nview != null && m_nview.GetZDO() != null && m_nview.GetZDO().GetString(ZDOVars.s_item, "") != "";
    }

    private bool CanAttach(ItemDrop.ItemData item)
    {
        return m_supportedTypes.Count == 0 || m_supportedTypes.Contains(item.m_shared.m_itemType);
    }

    public string GetHoverText()
    {
        string text = HaveAttachment() ? m_name + " ( " + m_currentItemName + " )" : m_name;
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }

    // Puts the user's item on the stand (taking it from their inventory).
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (HaveAttachment() || item == null || item.m_dropPrefab == null) return false;
        if (!CanAttach(item))
        {
            user.Message(MessageHud.MessageType.Center, "$piece_itemstand_cantattach");
            return true;
        }
        user.UnequipItem(item, true);
        user.GetInventory().RemoveItem(item, 1);
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_item, item.m_dropPrefab.name);
        zdo.Set(s_variant, item.m_variant);
        zdo.Set(s_quality, item.m_quality);
        m_effects.Create(transform.position, transform.rotation);
        UpdateVisual();
        return true;
    }

    // The prefab name of the item on the stand; empty when it holds none.
    public string GetAttachedItem()
    {
        return m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().GetString(ZDOVars.s_item, "") : "";
    }

    // Takes the item off: it drops at the stand.
    private void DropItem()
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_DropItem");
    }

    private void RPC_DropItem(long sender)
    {
        if (!HaveAttachment()) return;
        ZDO zdo = m_nview.GetZDO();
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(zdo.GetString(ZDOVars.s_item, "")) : null;
        if (prefab != null)
        {
            Transform at = m_dropSpawnPoint != null ? m_dropSpawnPoint : transform;
            GameObject go = Instantiate(prefab, at.position, at.rotation);
            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop != null)
            {
                drop.m_itemData.m_variant = zdo.GetInt(s_variant, 0);
                drop.m_itemData.m_quality = zdo.GetInt(s_quality, 1);
                drop.Save();
            }
        }
        zdo.Set(ZDOVars.s_item, "");
        UpdateVisual();
    }

    private void UpdateVisual()
    {
        if (m_nview == null || m_nview.GetZDO() == null) return;
        ZDO zdo = m_nview.GetZDO();
        SetVisualItem(zdo.GetString(ZDOVars.s_item, ""), zdo.GetInt(s_variant, 0), zdo.GetInt(s_quality, 1));
    }

    private void RPC_SetVisualItem(long sender, string itemName, int variant, int quality)
    {
        SetVisualItem(itemName, variant, quality);
    }

    // Shows the item's model (its "attach" child; a bare marker when it has none) at the stand.
    private void SetVisualItem(string itemName, int variant, int quality)
    {
        if (m_visualName == itemName) return;
        m_visualName = itemName;
        if (m_visualItem != null)
        {
            Destroy(m_visualItem);
            m_visualItem = null;
        }
        if (string.IsNullOrEmpty(itemName) || ObjectDB.instance == null) return;
        GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
        if (prefab == null) return;
        m_currentItemName = prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
        Transform attach = prefab.transform.Find("attach");
        Transform parent = m_attachOther != null ? m_attachOther : transform;
        m_visualItem = attach != null ? Instantiate(attach.gameObject, parent, false) : new GameObject(itemName);
        m_visualItem.transform.SetParent(parent, false);
        m_visualItem.SetActive(true);
    }
}
