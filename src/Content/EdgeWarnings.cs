/*
 * Draws a coloured vignette over the HUD that warns of low health, running out of stamina and
 * freezing. Each Tick hides the overlay when the setting is off or set aside, or when there is no
 * player or HUD, and rebuilds it when the HUD root changes. It then picks one warning by priority
 * (health first, then the stamina flash, then frost) and writes its colour and alpha to the image.
 * Build creates one full-screen RawImage per HUD root, and Edge makes the mask texture once and
 * reuses it.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace CysaRa.Content
{
    internal static class EdgeWarnings
    {
        /// <summary>The setting's section and name.</summary>
        internal const string SettingKey = "1 - Quality of Life/Screen edge warnings";

        internal static ConfigEntry<bool> Enabled;

        /// <summary>Below 30% health the border starts to throb, its strength and speed telling how close it is.</summary>
        private const float LowHealth = 0.3f;
        private const float FlashSeconds = 0.6f;

        private static GameObject _go;
        private static RawImage _image;
        private static Texture2D _texture;
        private static Transform _parent;
        private static float _flashUntil;

        /// <summary>Whether the player had stamina last frame.</summary>
        private static bool _hadStamina = true;

        private static readonly Color Hurt = new Color(0.75f, 0.05f, 0.04f);
        private static readonly Color Frost = new Color(0.45f, 0.75f, 1f);
        private static readonly Color Winded = new Color(1f, 0.9f, 0.45f);

        /// <summary>The border's last applied alpha, so the colour isn't reset every frame.</summary>
        private static float _shown = -1f;

        internal static void Tick()
        {
            Player player = Player.m_localPlayer;
            Hud hud = Hud.instance;
            if (Enabled == null || !Enabled.Value || StepAside.IsAside(SettingKey) || player == null || hud == null || hud.m_rootObject == null)
            {
                Hide();
                return;
            }
            // The overlay is rebuilt whenever the HUD root object is replaced, because the old
            // overlay was parented to the old root.
            if (_go == null || _parent != hud.m_rootObject.transform)
            {
                Build(hud.m_rootObject.transform);
                if (_go == null)
                {
                    return;
                }
            }

            float strength = 0f;
            Color colour = Hurt;
            if (!player.IsDead())
            {
                // Running out of stamina flashes the border briefly.
                bool hasStamina = player.GetStamina() >= 1f;
                // Only the drop from at least 1 to below 1 starts a flash, so staying out of
                // stamina doesn't keep retriggering it.
                if (_hadStamina && !hasStamina)
                {
                    _flashUntil = Time.time + FlashSeconds;
                }
                _hadStamina = hasStamina;

                float health = player.GetHealthPercentage();
                if (health < LowHealth)
                {
                    // Stronger and faster the lower health gets.
                    float badness = Mathf.Clamp01((LowHealth - health) / LowHealth);
                    float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * Mathf.Lerp(3f, 9f, badness));
                    strength = Mathf.Lerp(0.25f, FlashSeconds, badness) * Mathf.Lerp(FlashSeconds, 1f, pulse);
                    colour = Hurt;
                }
                else if (Time.time < _flashUntil)
                {
                    // Fades linearly from 0.45 to 0 over the 0.6 seconds; 0.3 seconds after the
                    // drop it is 0.225.
                    strength = 0.45f * ((_flashUntil - Time.time) / FlashSeconds);
                    colour = Winded;
                }
                else if (player.GetSEMan() != null && player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFreezing))
                {
                    // A cold border while freezing.
                    strength = LowHealth;
                    colour = Frost;
                }
            }

            // A near-zero strength turns the object off instead of drawing a transparent
            // full-screen image.
            if (strength <= 0.01f)
            {
                if (_go.activeSelf)
                {
                    _go.SetActive(false);
                }
                _shown = 0f;
                return;
            }
            if (!_go.activeSelf)
            {
                _go.SetActive(true);
            }
            colour.a = strength;
            // The red channel tells the three colours apart (0.75, 1 and 0.45), so switching
            // warnings at the same alpha still updates the image.
            if (Mathf.Abs(strength - _shown) > 0.005f || _image.color.r != colour.r)
            {
                _image.color = colour;
                _shown = strength;
            }
        }

        private static void Hide()
        {
            if (_go != null && _go.activeSelf)
            {
                _go.SetActive(false);
            }
            // Resetting to false means coming back while already out of stamina doesn't count as a
            // fresh drop.
            _hadStamina = false;
        }

        private static void Build(Transform parent)
        {
            // An overlay left under an old HUD root is destroyed before the new one is made.
            if (_go != null)
            {
                Object.Destroy(_go);
            }
            _parent = parent;
            _go = new GameObject("CysaRaEdgeWarnings", typeof(RectTransform));
            _go.transform.SetParent(parent, false);
            _go.transform.SetAsFirstSibling(); // behind every Hud panel, so dialogue and the map stay readable
            RectTransform full = (RectTransform)_go.transform;
            full.anchorMin = Vector2.zero;
            full.anchorMax = Vector2.one;
            full.offsetMin = Vector2.zero;
            full.offsetMax = Vector2.zero;
            _image = _go.AddComponent<RawImage>();
            // Not a raycast target, so the overlay never takes clicks meant for the HUD.
            _image.raycastTarget = false;
            _image.texture = Edge();
            _image.color = new Color(1f, 1f, 1f, 0f);
            _go.SetActive(false);
            _shown = -1f;
        }

        /// <summary>White with alpha that is 0 across the middle of the screen and rises to 1 at the edges and corners.</summary>
        private static Texture2D Edge()
        {
            if (_texture != null)
            {
                return _texture;
            }
            const int size = 128;
            _texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            _texture.wrapMode = TextureWrapMode.Clamp;
            _texture.filterMode = FilterMode.Bilinear;
            Color32[] pixels = new Color32[size * size];
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    // 0 at the middle of the screen, 1 at its edge, in each axis separately.
                    float across = Mathf.Abs((column + 0.5f) / size * 2f - 1f);
                    float down = Mathf.Abs((row + 0.5f) / size * 2f - 1f);
                    float edge = Mathf.Max(across, down);
                    // The diagonal distance, scaled so that a corner reads 1; it rounds off the
                    // coloured band where two edges meet.
                    float corner = Mathf.Sqrt(across * across + down * down) / Mathf.Sqrt(2f);
                    // The middle of the screen stays open; only the outer part of each edge is coloured.
                    float strength = Mathf.Max(Mathf.InverseLerp(0.7f, 1f, edge), Mathf.InverseLerp(0.75f, 1f, corner));
                    byte alpha = (byte)Mathf.RoundToInt(Mathf.SmoothStep(0f, 1f, strength) * 255f);
                    pixels[row * size + column] = new Color32(255, 255, 255, alpha);
                }
            }
            _texture.SetPixels32(pixels);
            // The second argument also drops the CPU copy of the pixels after upload.
            _texture.Apply(false, true); // no mipmaps
            return _texture;
        }
    }
}
