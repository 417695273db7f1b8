// Stand-in for the game's DropTable: a weighted list of items, rolled for what a tree, rock or
// chest gives.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DropTable
{
    [Serializable]
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
        public bool m_dontScale;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;
    public bool m_oneOfEach;

    public bool IsEmpty()
    {
        return m_drops.Count == 0;
    }

    public List<GameObject> GetDropList()
    {
        int amount = UnityEngine.Random.Range(m_dropMin, m_dropMax + 1);
        return GetDropList(amount);
    }

    // Picks 'amount' rolls by weight, each giving a stack between its min and max.
    public List<GameObject> GetDropList(int amount)
    {
        List<GameObject> list = new List<GameObject>();
        if (m_drops.Count == 0 || UnityEngine.Random.value > m_dropChance) return list;
        List<DropData> left = new List<DropData>(m_drops);
        for (int i = 0; i < amount && left.Count > 0; i++)
        {
            float total = 0f;
            foreach (DropData d in left) total += d.m_weight;
            float roll = UnityEngine.Random.Range(0f, total);
            DropData picked = left[left.Count - 1];
            float sum = 0f;
            foreach (DropData d in left)
            {
                sum += d.m_weight;
                if (roll <= sum)
                {
                    picked = d;
                    break;
                }
            }
            // m_dontScale is never read, so every stack is left unscaled, where the game
            // multiplies stacks not marked m_dontScale by its resource rate.
            int stack = Mathf.Max(1, UnityEngine.Random.Range(picked.m_stackMin, picked.m_stackMax + 1));
            for (int s = 0; s < stack; s++) list.Add(picked.m_item);
            if (m_oneOfEach) left.Remove(picked);
        }
        return list;
    }
}
