// Stand-in for the game's CraftingStation: a workbench, forge and the like (its name and icon).
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public Sprite m_icon;
}
