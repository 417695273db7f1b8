// Stand-in for the game's Door: only its presence on an object is asked about.
using UnityEngine;

public class Door : MonoBehaviour
{
}
