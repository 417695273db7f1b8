// Stand-in for the game's TeleportWorld (a portal): only its presence on an object is asked about.
using UnityEngine;

public class TeleportWorld : MonoBehaviour
{
}
