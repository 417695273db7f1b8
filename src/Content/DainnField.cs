/*
 * An open field of Dainsleif's on its own object. Close takes it down.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class DainnField : MonoBehaviour
    {
        internal void Close()
        {
            Destroy(gameObject);
        }
    }
}
