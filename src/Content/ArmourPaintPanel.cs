/*
 * The rounded card sprites the add-on's panels are drawn with.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class ArmourPaintPanel
    {
        /// <summary>
        /// A white rounded square of size pixels with corners of the given radius, sliced so that
        /// the corners keep their shape at any size. A ring above 0 leaves only a border that many
        /// pixels wide.
        /// </summary>
        internal static Sprite MakeRounded(int size, float radius, float ring)
        {
            Texture2D picture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color32[] colours = new Color32[size * size];
            float half = size * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The distance inside the rounded square's edge, negative outside it.
                    float dx = Mathf.Max(Mathf.Abs(x + 0.5f - half) - (half - radius), 0f);
                    float dy = Mathf.Max(Mathf.Abs(y + 0.5f - half) - (half - radius), 0f);
                    float inside = radius - Mathf.Sqrt(dx * dx + dy * dy);
                    float alpha = Mathf.Clamp01(inside);
                    if (ring > 0f)
                    {
                        alpha = Mathf.Min(alpha, Mathf.Clamp01(ring - inside));
                    }
                    colours[y * size + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }
            picture.SetPixels32(colours);
            picture.wrapMode = TextureWrapMode.Clamp;
            picture.Apply(false, true);
            float border = Mathf.Min(radius + 1f, half - 1f);
            return Sprite.Create(picture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
        }
    }
}
