// Stand-in for the game's ZSyncAnimation: the animator values a character shares over the
// network. Nothing is drawn; triggers, bools, floats and ints are kept so they can be read.
using System.Collections.Generic;
using UnityEngine;

public class ZSyncAnimation : MonoBehaviour
{
    private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

    private string m_lastTrigger = "";

    public void SetTrigger(string name)
    {
        m_lastTrigger = name;
    }

    public void SetBool(string name, bool value)
    {
        m_bools[name] = value;
    }

    public void SetFloat(string name, float value)
    {
        m_floats[name] = value;
    }

    public void SetInt(string name, int value)
    {
        m_ints[name] = value;
    }

    public bool GetBool(string name)
    {
        bool value;
        return m_bools.TryGetValue(name, out value) && value;
    }
}
