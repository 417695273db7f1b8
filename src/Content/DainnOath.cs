/*
 * The visible thread of a sworn oath, on its own object; HognisOath destroys that object when the
 * oath is kept or lapses.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class DainnOath : MonoBehaviour
    {
    }
}
