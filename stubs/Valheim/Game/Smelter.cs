// Stand-in for the game's Smelter: a smelter, kiln or furnace. Ore and fuel are put in, and each
// m_secPerProduct seconds it turns one queued ore (using m_fuelPerProduct fuel) into its product,
// which drops out at the output point. The queue and fuel live in the ZDO.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the ore queue and fuel in the ZDO and, on the owner, advances one second per UpdateSmelter
/// call, turning the front ore into its product once enough time and fuel are there.
/// </summary>
public class Smelter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public string m_name = "Smelter";
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public int m_fuelPerProduct = 4;
    public float m_secPerProduct = 10f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public Transform m_outputPoint;
    public EffectList m_oreAddedEffects = new EffectList();
    public EffectList m_fuelAddedEffects = new EffectList();
    public EffectList m_produceEffects = new EffectList();

    private static readonly int s_fuel = "fuel".GetStableHashCode();
    private static readonly int s_queued = "queued".GetStableHashCode();
    private static readonly int s_accTime = "accTime".GetStableHashCode();
    private static readonly int s_spawnOre = "SpawnOre".GetStableHashCode();
    private static readonly int s_spawnAmount = "SpawnAmount".GetStableHashCode();

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register<string>("RPC_AddOre", RPC_AddOre);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_nview.Register("RPC_EmptyProcessed", RPC_EmptyProcessed);
        InvokeRepeating("UpdateSmelter", 1f, 1f);
    }

    private ZDO Zdo()
    {
        return m_nview != null ? m_nview.GetZDO() : null;
    }

    private bool IsItemAllowed(string itemName)
    {
        return GetItemConversion(itemName) != null;
    }

    private ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion c in m_conversion)
        {
            if (c.m_from != null && c.m_from.gameObject.name == itemName) return c;
        }
        return null;
    }

    private int GetQueueSize()
    {
        return Zdo() != null ? Zdo().GetInt(s_queued, 0) : 0;
    }

    public float GetFuel()
    {
        return Zdo() != null ? Zdo().GetFloat(s_fuel, 0f) : 0f;
    }

    private void SetFuel(float fuel)
    {
        Zdo().Set(s_fuel, fuel);
    }

    private string GetQueuedOre(int i)
    {
        return Zdo().GetString("item" + i, "");
    }

    public void AddOre(string name)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_AddOre", name);
    }

    public void AddFuel()
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_AddFuel");
    }

    private void RPC_AddOre(long sender, string name)
    {
        if (!IsItemAllowed(name) || GetQueueSize() >= m_maxOre) return;
        int queued = GetQueueSize();
        Zdo().Set("item" + queued, name);
        Zdo().Set(s_queued, queued + 1);
        m_oreAddedEffects.Create(transform.position, transform.rotation);
    }

    private void RPC_AddFuel(long sender)
    {
        if (GetFuel() > m_maxFuel - 1) return;
        SetFuel(GetFuel() + 1f);
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
    }

    private void RPC_EmptyProcessed(long sender)
    {
        string ore = Zdo().GetString(s_spawnOre, "");
        int amount = Zdo().GetInt(s_spawnAmount, 0);
        if (amount > 0) Spawn(ore, amount);
        Zdo().Set(s_spawnOre, "");
        Zdo().Set(s_spawnAmount, 0);
    }

    private void RemoveOneOre()
    {
        int queued = GetQueueSize();
        for (int i = 0; i < queued - 1; i++) Zdo().Set("item" + i, GetQueuedOre(i + 1));
        Zdo().Set("item" + (queued - 1), "");
        Zdo().Set(s_queued, queued - 1);
    }

    // Each second: time gathers while there is ore and enough fuel; every m_secPerProduct makes one product.
    private void UpdateSmelter()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        float acc = Zdo().GetFloat(s_accTime, 0f);
        if (GetQueueSize() == 0 || (m_fuelItem != null && GetFuel() < m_fuelPerProduct))
        {
            Zdo().Set(s_accTime, 0f);
            return;
        }
        acc += 1f;
        while (acc >= m_secPerProduct && GetQueueSize() > 0 && (m_fuelItem == null || GetFuel() >= m_fuelPerProduct))
        {
            acc -= m_secPerProduct;
            string ore = GetQueuedOre(0);
            RemoveOneOre();
            if (m_fuelItem != null) SetFuel(GetFuel() - m_fuelPerProduct);
            QueueProcessed(ore);
        }
        Zdo().Set(s_accTime, acc);
    }

    private void QueueProcessed(string ore)
    {
        // Each product drops at once, one per piece of ore, unlike the game's smelter, which
        // gathers its output in the ZDO until it is emptied; here nothing sets s_spawnOre or
        // s_spawnAmount, so RPC_EmptyProcessed finds nothing to spawn.
        Spawn(ore, 1);
    }

    private void Spawn(string ore, int stack)
    {
        ItemConversion conversion = GetItemConversion(ore);
        if (conversion == null || conversion.m_to == null) return;
        Vector3 at = m_outputPoint != null ? m_outputPoint.position : transform.position + transform.forward;
        GameObject go = Instantiate(conversion.m_to.gameObject, at, Quaternion.identity);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop != null) drop.SetStack(stack);
        m_produceEffects.Create(at, Quaternion.identity);
    }
}
