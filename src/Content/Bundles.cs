/*
 * The add-on's asset bundles, which sit beside its dll. Present tells whether one is there; Open
 * loads it once and keeps it, or gives null when it is missing or cannot be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class Bundles
    {
        private static readonly Dictionary<string, AssetBundle> Opened =
            new Dictionary<string, AssetBundle>(StringComparer.Ordinal);

        private static string PathOf(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Bundles).Assembly.Location) ?? "", name);
        }

        internal static bool Present(string name)
        {
            return !string.IsNullOrEmpty(name) && (Opened.ContainsKey(name) || File.Exists(PathOf(name)));
        }

        internal static AssetBundle Open(string name)
        {
            AssetBundle bundle;
            if (string.IsNullOrEmpty(name)) return null;
            if (Opened.TryGetValue(name, out bundle) && bundle != null) return bundle;
            if (!File.Exists(PathOf(name))) return null;
            try { bundle = AssetBundle.LoadFromFile(PathOf(name)); }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("The asset bundle " + name + " could not be read, so what it holds is left out. " + e.Message);
                bundle = null;
            }
            if (bundle != null) Opened[name] = bundle;
            return bundle;
        }
    }
}
