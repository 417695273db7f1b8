// Stand-in for the game's Utils: the static helpers (prefab names, flat distances, the main
// camera, child search, ids and the save folder).
using System;
using System.IO;
using UnityEngine;

public static class Utils
{
    private static string s_saveDataPath;
    private static readonly System.Random s_uidRandom = new System.Random();

    // A clone's name without "(Clone)" or anything after the first space or bracket.
    public static string GetPrefabName(string name)
    {
        int cut = name.IndexOfAny(new[] { '(', ' ' });
        return cut >= 0 ? name.Substring(0, cut) : name;
    }

    public static string GetPrefabName(GameObject gameObject) { return GetPrefabName(gameObject.name); }

    public static float DistanceXZ(Vector3 v0, Vector3 v1)
    {
        float x = v1.x - v0.x, z = v1.z - v0.z;
        return Mathf.Sqrt(x * x + z * z);
    }

    public static float LengthXZ(Vector3 v) { return Mathf.Sqrt(v.x * v.x + v.z * v.z); }

    public static Camera GetMainCamera() { return Camera.main; }

    // Depth-first search of the children for one with that name.
    public static Transform FindChild(Transform aParent, string aName)
    {
        foreach (Transform child in aParent)
        {
            if (child.name == aName) return child;
            Transform found = FindChild(child, aName);
            if (found != null) return found;
        }
        return null;
    }

    public static long GenerateUID()
    {
        byte[] bytes = new byte[8];
        lock (s_uidRandom) s_uidRandom.NextBytes(bytes);
        return Math.Abs(BitConverter.ToInt64(bytes, 0)) | 1L;
    }

    // The folder that holds the worlds and characters folders.
    public static string GetSaveDataPath() { return s_saveDataPath ?? Application.persistentDataPath; }

    public static void SetSaveDataPath(string path) { s_saveDataPath = path; }
}
