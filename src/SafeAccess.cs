/*
 * Reaches the game's private fields and methods by name. A name a game update removed gives null
 * and one warning, so the feature that needs it can stand down instead of failing to load.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace CysaRa
{
    internal static class SafeAccess
    {
        internal static AccessTools.FieldRef<T, F> FieldRef<T, F>(string name)
        {
            try
            {
                if (AccessTools.Field(typeof(T), name) != null) return AccessTools.FieldRefAccess<T, F>(name);
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("The game's " + typeof(T).Name + "." + name + " is not what CysaRa expects: " + e.Message);
                return null;
            }
            Plugin.Log?.LogWarning("The game has no " + typeof(T).Name + "." + name + ", so what needs it stays off.");
            return null;
        }

        /// A method as a delegate D. An instance method takes the object first. With no parameter
        /// types given, the only method of that name is taken.
        internal static D Call<D>(Type type, string name, Type[] parameters = null) where D : Delegate
        {
            try
            {
                MethodInfo method = AccessTools.Method(type, name, parameters);
                if (method != null) return AccessTools.MethodDelegate<D>(method);
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("The game's " + type.Name + "." + name + " is not what CysaRa expects: " + e.Message);
                return null;
            }
            Plugin.Log?.LogWarning("The game has no " + type.Name + "." + name + ", so what needs it stays off.");
            return null;
        }
    }
}
