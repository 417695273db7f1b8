/*
 * Materials an object owns: Own swaps a renderer's shared materials for copies made once for this
 * object, so changing them leaves every other user of the materials as it was. The copies go when
 * the object does.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class OwnedLooks : MonoBehaviour
    {
        private readonly Dictionary<Renderer, Material[]> _owned = new Dictionary<Renderer, Material[]>();

        internal static OwnedLooks On(GameObject go)
        {
            OwnedLooks looks = go.GetComponent<OwnedLooks>();
            return looks != null ? looks : go.AddComponent<OwnedLooks>();
        }

        internal Material[] Own(Renderer renderer)
        {
            if (renderer == null) return new Material[0];
            Material[] copies;
            if (_owned.TryGetValue(renderer, out copies)) return copies;
            copies = renderer.sharedMaterials;
            for (int i = 0; i < copies.Length; i++)
                if (copies[i] != null) copies[i] = new Material(copies[i]) { name = copies[i].name + "_Own" };
            renderer.sharedMaterials = copies;
            _owned[renderer] = copies;
            return copies;
        }

        private void OnDestroy()
        {
            foreach (Material[] copies in _owned.Values)
                foreach (Material m in copies)
                    if (m != null) Destroy(m);
            _owned.Clear();
        }
    }
}
