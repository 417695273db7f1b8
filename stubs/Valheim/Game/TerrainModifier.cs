// Stand-in for the game's TerrainModifier: holds the paint kinds a terrain edit can leave.
using UnityEngine;

public class TerrainModifier : MonoBehaviour
{
    public enum PaintType
    {
        Dirt,
        Cultivate,
        Paved,
        Reset,
        ClearVegetation
    }
}
