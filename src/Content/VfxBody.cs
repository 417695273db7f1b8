/*
 * Records each particle system's authored start colour, size, particle cap and first burst count
 * once, then rescales from those records every time it is applied. A pooled body can therefore be
 * played at one size and later at another without the factors stacking. Capture must run before
 * Run, and Apply calls it itself when nothing has been recorded yet.
 */
using UnityEngine;

namespace CysaRa.Content
{
    // Remembers what each particle system of a body was made with, so a size can be applied again from there.
    internal sealed class VfxBody : MonoBehaviour
    {
        private ParticleSystem[] _parts;
        private Color[] _colour;
        private float[] _size;
        private short[] _burst;
        private int[] _most;
        private bool[] _plain;

        internal void Capture()
        {
            // Including inactive children means parts under an inactive object are recorded too.
            _parts = GetComponentsInChildren<ParticleSystem>(true);
            int n = _parts.Length;
            _colour = new Color[n];
            _size = new float[n];
            _burst = new short[n];
            _most = new int[n];
            _plain = new bool[n];
            for (int i = 0; i < n; i++)
            {
                var main = _parts[i].main;
                // Only a single-colour start colour can be rebuilt from one Color. Gradient or
                // random modes are marked not plain, and Apply leaves their colour untouched.
                _plain[i] = main.startColor.mode == ParticleSystemGradientMode.Color;
                _colour[i] = _plain[i] ? main.startColor.color : Color.white;
                _size[i] = main.startSizeMultiplier;
                _most[i] = main.maxParticles;
                var emission = _parts[i].emission;
                // Only the first burst is recorded. A system without bursts stores 0, and Apply
                // then skips it.
                _burst[i] = (short)(emission.burstCount > 0 ? emission.GetBurst(0).maxCount : 0);
            }
        }

        internal void Apply(float count, float size, float bright)
        {
            if (_parts == null) Capture();
            for (int i = 0; i < _parts.Length; i++)
            {
                ParticleSystem ps = _parts[i];
                if (ps == null) continue;
                var main = ps.main;
                // Each value is computed from the captured original, never from the current
                // setting, so applying Big after Epic gives Big.
                main.startSizeMultiplier = _size[i] * size;
                // A cap of 16 at count 2.0 becomes 32, and the floor of 8 keeps tiny caps usable.
                main.maxParticles = Mathf.Max(8, Mathf.CeilToInt(_most[i] * count));
                if (_plain[i])
                {
                    Color c = _colour[i];
                    // Alpha is scaled and held at 0.9: 0.6075 at brightness 1.35 becomes about
                    // 0.82, while 0.75 at 1.9 would be 1.43 and is held at 0.9.
                    main.startColor = new Color(c.r, c.g, c.b, Mathf.Min(0.9f, c.a * bright));
                }
                if (_burst[i] > 0)
                {
                    var emission = ps.emission;
                    var burst = emission.GetBurst(0);
                    // At least one particle is always emitted; a burst of 14 at count 1.4 gives
                    // 19.6, rounded to 20.
                    burst.count = (float)Mathf.Max(1, Mathf.RoundToInt(_burst[i] * count));
                    emission.SetBurst(0, burst);
                }
            }
        }

        internal void Run()
        {
            for (int i = 0; i < _parts.Length; i++)
            {
                if (_parts[i] == null) continue;
                // Clear before Play drops particles left from an earlier use of a pooled body. The
                // false flags leave children alone because every child system is in the array
                // itself.
                _parts[i].Clear(false);
                _parts[i].Play(false);
            }
        }
    }
}
