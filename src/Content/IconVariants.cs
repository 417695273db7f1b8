/*
 * An icon of its own for a made status effect: the base icon's picture under the effect's name,
 * made once per name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class IconVariants
    {
        private static readonly Dictionary<string, Sprite> Made = new Dictionary<string, Sprite>();

        // Null without a name or a base icon to draw from.
        internal static Sprite For(string name, Sprite icon)
        {
            if (string.IsNullOrEmpty(name) || icon == null || icon.texture == null) return null;
            Sprite own;
            if (Made.TryGetValue(name, out own) && own != null) return own;
            own = Sprite.Create(icon.texture, icon.rect,
                new Vector2(icon.rect.width > 0f ? icon.pivot.x / icon.rect.width : 0.5f,
                    icon.rect.height > 0f ? icon.pivot.y / icon.rect.height : 0.5f), icon.pixelsPerUnit);
            own.name = name + "_icon";
            Made[name] = own;
            return own;
        }
    }
}
