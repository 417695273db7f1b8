/*
 * Describes one bar for other mods: an id, callbacks read for visibility, value and maximum, an
 * optional word, a label token and a fill colour.
 */
using System;
using UnityEngine;

namespace CysaRa.Api
{
    // A fixed bar under the action bar, for mods that want a resource shown
    // next to the health bars.
    public sealed class BarSpec
    {
        public string Id = "";
        // Drawn when it returns true.
        public Func<bool> Visible;
        // Current number and what it can be full to; value 0..max.
        public Func<float> Value;
        public Func<float> Max;
        // Optional word for the bar.
        public Func<string> Word;
        public string LabelToken = "";
        public Color Fill = Color.white;
    }
}
