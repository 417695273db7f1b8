// Stand-in for BepInEx: its door to Unity's keyboard input.
using UnityEngine;

namespace BepInEx
{
    public class UnityInput
    {
        /// <summary>The input the game runs with.</summary>
        public static UnityInput Current { get; } = new UnityInput();

        public bool GetKey(KeyCode key)
        {
            return Input.GetKey(key);
        }
    }
}
