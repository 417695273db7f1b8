// Stand-in for the game's VisEquipment: which items a character shows in its hands and on its
// body, by prefab name; each change is applied (hashed and attached) on the next frame.
using System.Collections.Generic;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public Transform m_leftHand;
    public Transform m_rightHand;

    /// <summary>
    /// Items live only in these fields, while the game also stores them in the character's ZDO so
    /// other players see the same gear.
    /// </summary>
    private string m_leftItem = "";
    private string m_rightItem = "";
    private string m_chestItem = "";
    private string m_legItem = "";
    private string m_helmetItem = "";
    private string m_shoulderItem = "";
    private string m_utilityItem = "";
    private int m_leftItemVariant;
    private int m_shoulderItemVariant;

    private int m_currentLeftItemHash;
    private int m_currentRightItemHash;
    private int m_currentChestItemHash;
    private int m_currentLegItemHash;
    private int m_currentHelmetItemHash;
    private int m_currentShoulderItemHash;
    private int m_currentUtilityItemHash;

    private GameObject m_leftItemInstance;
    private GameObject m_rightItemInstance;
    private List<GameObject> m_chestItemInstances;
    private List<GameObject> m_legItemInstances;

    public void SetLeftItem(string name, int variant)
    {
        m_leftItem = name ?? "";
        m_leftItemVariant = variant;
    }

    public void SetRightItem(string name)
    {
        m_rightItem = name ?? "";
    }

    public void SetChestItem(string name)
    {
        m_chestItem = name ?? "";
    }

    public void SetLegItem(string name)
    {
        m_legItem = name ?? "";
    }

    public void SetHelmetItem(string name)
    {
        m_helmetItem = name ?? "";
    }

    public void SetShoulderItem(string name, int variant)
    {
        m_shoulderItem = name ?? "";
        m_shoulderItemVariant = variant;
    }

    public void SetUtilityItem(string name)
    {
        m_utilityItem = name ?? "";
    }

    private static int Hash(string name)
    {
        return string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();
    }

    private void LateUpdate()
    {
        UpdateEquipmentVisuals();
    }

    private void UpdateEquipmentVisuals()
    {
        int left = Hash(m_leftItem);
        if (left != m_currentLeftItemHash) SetLeftHandEquipped(left, m_leftItemVariant);
        int right = Hash(m_rightItem);
        if (right != m_currentRightItemHash) SetRightHandEquipped(right);
        int chest = Hash(m_chestItem);
        if (chest != m_currentChestItemHash) SetChestEquipped(chest);
        int legs = Hash(m_legItem);
        if (legs != m_currentLegItemHash) SetLegEquipped(legs);
        // Helmet, shoulder and utility items only have their hashes recorded and nothing is
        // attached for them, unlike the game, which shows helmets and capes on the character.
        m_currentHelmetItemHash = Hash(m_helmetItem);
        m_currentShoulderItemHash = Hash(m_shoulderItem);
        m_currentUtilityItemHash = Hash(m_utilityItem);
    }

    private bool SetLeftHandEquipped(int hash, int variant)
    {
        m_currentLeftItemHash = hash;
        if (m_leftItemInstance != null) Destroy(m_leftItemInstance);
        m_leftItemInstance = hash != 0 ? AttachItem(hash, variant, m_leftHand) : null;
        return true;
    }

    private bool SetRightHandEquipped(int hash)
    {
        m_currentRightItemHash = hash;
        if (m_rightItemInstance != null) Destroy(m_rightItemInstance);
        m_rightItemInstance = hash != 0 ? AttachItem(hash, 0, m_rightHand) : null;
        return true;
    }

    private bool SetChestEquipped(int hash)
    {
        m_currentChestItemHash = hash;
        Clear(m_chestItemInstances);
        m_chestItemInstances = hash != 0 ? AttachArmor(hash) : null;
        return true;
    }

    private bool SetLegEquipped(int hash)
    {
        m_currentLegItemHash = hash;
        Clear(m_legItemInstances);
        m_legItemInstances = hash != 0 ? AttachArmor(hash) : null;
        return true;
    }

    private static void Clear(List<GameObject> instances)
    {
        if (instances == null) return;
        foreach (GameObject go in instances)
        {
            if (go != null) Destroy(go);
        }
    }

    // The item's "attach" child, placed under the joint (a bare marker when it has none).
    private GameObject AttachItem(int itemHash, int variant, Transform joint, bool enableEquipEffects = true, bool backAttach = false)
    {
        // variant, enableEquipEffects and backAttach are ignored here; in the game the variant
        // picks an item's style, as for shields, and sheathed items hang on the back.
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemHash) : null;
        if (prefab == null) return null;
        Transform attach = prefab.transform.Find("attach");
        Transform parent = joint != null ? joint : transform;
        GameObject made = attach != null ? Instantiate(attach.gameObject, parent, false) : new GameObject(prefab.name);
        made.transform.SetParent(parent, false);
        made.SetActive(true);
        return made;
    }

    // The armour's "attach_skin" children, placed on the body.
    private List<GameObject> AttachArmor(int itemHash, int variant = -1)
    {
        List<GameObject> made = new List<GameObject>();
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemHash) : null;
        if (prefab == null) return made;
        foreach (Transform child in prefab.transform)
        {
            if (!child.gameObject.name.StartsWith("attach_skin")) continue;
            GameObject part = Instantiate(child.gameObject, transform, false);
            part.SetActive(true);
            made.Add(part);
        }
        return made;
    }
}
