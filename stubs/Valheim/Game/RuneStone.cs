// Stand-in for the game's RuneStone: a stone with a text that the player reads; it may pick one
// of several random texts.
using System;
using System.Collections.Generic;
using UnityEngine;

public class RuneStone : MonoBehaviour
{
    [Serializable]
    public class RandomRuneText
    {
        public string m_topic = "";
        public string m_label = "";
        public string m_text = "";
    }

    public string m_name = "Rune stone";
    public string m_topic = "";
    public string m_label = "";
    public string m_text = "";
    public string m_locationName = "";
    public List<RandomRuneText> m_randomTexts = new List<RandomRuneText>();

    public string GetHoverText() { return Localization.instance != null ? Localization.instance.Localize(m_name) : m_name; }

    // Reads the stone: its own text, or one of its random texts picked by where it stands.
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        string text = m_text;
        if (m_randomTexts.Count > 0)
        {
            int pick = (int)(Mathf.Abs(transform.position.x * 31f + transform.position.z * 17f)) % m_randomTexts.Count;
            text = m_randomTexts[pick].m_text;
        }
        character.Message(MessageHud.MessageType.Center, text);
        return true;
    }
}
