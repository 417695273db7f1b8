/*
 * The legendary models' pack. Headless holds on a server started in batch mode, which loads no
 * models and shows no looks.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class VaultPack
    {
        internal static bool Headless { get { return Application.isBatchMode; } }
    }
}
