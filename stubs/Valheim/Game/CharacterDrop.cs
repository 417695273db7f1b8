// Stand-in for the game's CharacterDrop: what a creature drops when it dies (each Drop rolled by
// chance, more per star when it scales with level).
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer;
        public bool m_levelMultiplier = true;
        public bool m_dontScale;
    }

    public Vector3 m_spawnOffset = Vector3.zero;
    public List<Drop> m_drops = new List<Drop>();

    private Character m_character;

    private void Awake()
    {
        m_character = GetComponent<Character>();
    }

    public void OnDeath()
    {
        DropItems(GenerateDropList(), transform.position + m_spawnOffset, 0.5f);
    }

    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> list = new List<KeyValuePair<GameObject, int>>();
        int level = m_character != null ? Mathf.Max(1, m_character.GetLevel()) : 1;
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null) continue;
            float chance = drop.m_chance;
            if (drop.m_levelMultiplier) chance *= level;
            if (UnityEngine.Random.value > chance) continue;
            int amount = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
            if (drop.m_levelMultiplier) amount *= level;
            if (drop.m_onePerPlayer) amount = Mathf.Max(1, Player.GetAllPlayers().Count);
            if (amount > 0) list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return list;
    }

    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea)
    {
        foreach (KeyValuePair<GameObject, int> pair in drops)
        {
            for (int i = 0; i < pair.Value; i++)
            {
                Vector3 at = centerPos + new Vector3(UnityEngine.Random.Range(-dropArea, dropArea), 0.5f, UnityEngine.Random.Range(-dropArea, dropArea));
                GameObject go = Instantiate(pair.Key, at, Quaternion.identity);
                ItemDrop item = go.GetComponent<ItemDrop>();
                if (item != null) item.m_itemData.m_worldLevel = 0;
            }
        }
    }
}
