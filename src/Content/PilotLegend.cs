/*
 * The legendaries' part of the world suite: every legend the game's item list holds must be known
 * as that legend again on an item made from it, and the legendary items lying in the world are
 * counted.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class PilotLegend
    {
        internal static IEnumerator WorldExtras(TestPilot t)
        {
            yield return t.Run("world", "legendaries in the item list and the world", c =>
            {
                var listed = 0;
                foreach (var legend in LegendLibrary.All)
                {
                    if (ObjectDB.instance.GetItemPrefab(legend.Prefab) == null)
                    {
                        continue;
                    }
                    listed++;
                    var made = PilotKit.Make(legend.Prefab, 1);
                    c.Expect(SupporterLegendaries.Of(made) == legend, legend.Prefab + " is not known as its legend");
                }
                c.Put("legends_in_item_list", listed);
                c.Put("legends_lying_in_world", Object.FindObjectsOfType<ItemDrop>()
                    .Count(d => d != null && SupporterLegendaries.Is(d.m_itemData)));
            });
        }
    }
}
