// Stand-in for the game's EnvMan: the time of day from the network time, and the weather, picked
// for the player's biome by weight every m_environmentDuration seconds (or forced by the env
// command); wind follows the weather.
using System.Collections.Generic;
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public long m_dayLengthSec = 1800L;
    public long m_environmentDuration = 666L;
    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public List<BiomeEnvSetup> m_biomes = new List<BiomeEnvSetup>();
    public string m_debugEnv = "";
    public float m_debugTimeOfDay = -1f;

    private EnvSetup m_currentEnv;
    private float m_smoothDayFraction;
    private Vector3 m_windDir = Vector3.forward;
    private float m_windIntensity;
    private long m_environmentPeriod = -1L;
    private Heightmap.Biome m_currentBiome;

    private void Awake()
    {
        instance = this;
        foreach (BiomeEnvSetup biome in m_biomes)
            foreach (EnvEntry entry in biome.m_environments)
                entry.m_env = GetEnv(entry.m_environment);
        UpdateEnvironment();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        UpdateEnvironment();
    }

    private double GetTime() { return ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.time; }

    private void UpdateEnvironment()
    {
        double time = GetTime();
        m_smoothDayFraction = m_debugTimeOfDay >= 0f ? m_debugTimeOfDay : (float)(time % m_dayLengthSec / m_dayLengthSec);
        Player player = Player.m_localPlayer;
        Heightmap.Biome biome = player != null && WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(player.transform.position) : Heightmap.Biome.Meadows;
        long period = (long)(time / m_environmentDuration);
        if (!string.IsNullOrEmpty(m_debugEnv))
        {
            EnvSetup forced = GetEnv(m_debugEnv);
            if (forced != null) SetEnv(forced, period);
        }
        else if (period != m_environmentPeriod || biome != m_currentBiome || m_currentEnv == null)
        {
            m_currentBiome = biome;
            SetEnv(SelectEnvironment(biome, period) ?? GetDefaultEnv(), period);
        }
    }

    private void SetEnv(EnvSetup env, long period)
    {
        if (env == null) return;
        if (env != m_currentEnv || period != m_environmentPeriod)
        {
            System.Random random = new System.Random((int)period);
            m_windDir = Quaternion.Euler(0f, (float)random.NextDouble() * 360f, 0f) * Vector3.forward;
            m_windIntensity = Mathf.Lerp(env.m_windMin, env.m_windMax, (float)random.NextDouble());
        }
        m_currentEnv = env;
        m_environmentPeriod = period;
    }

    // The same biome and time period always give the same weather.
    private EnvSetup SelectEnvironment(Heightmap.Biome biome, long period)
    {
        foreach (BiomeEnvSetup setup in m_biomes)
        {
            if (setup.m_biome != biome || setup.m_environments.Count == 0) continue;
            float total = 0f;
            foreach (EnvEntry entry in setup.m_environments) total += entry.m_weight;
            float roll = (float)new System.Random((int)period ^ (int)biome).NextDouble() * total;
            foreach (EnvEntry entry in setup.m_environments)
            {
                if (roll <= entry.m_weight) return entry.m_env;
                roll -= entry.m_weight;
            }
        }
        return null;
    }

    public EnvSetup GetEnv(string name)
    {
        foreach (EnvSetup env in m_environments)
            if (env.m_name == name) return env;
        return null;
    }

    public EnvSetup GetDefaultEnv()
    {
        foreach (EnvSetup env in m_environments)
            if (env.m_default) return env;
        return m_environments.Count > 0 ? m_environments[0] : null;
    }

    public EnvSetup GetCurrentEnvironment() { return m_currentEnv; }

    public float GetDayFraction() { return m_smoothDayFraction; }

    public int GetDay() { return (int)(GetTime() / m_dayLengthSec); }

    public Vector3 GetWindDir() { return m_windDir; }

    public float GetWindIntensity() { return m_windIntensity; }

    public Vector4 GetWindForce() { return new Vector4(m_windDir.x, m_windDir.y, m_windDir.z, m_windIntensity); }

    public static bool IsNight()
    {
        if (instance == null) return false;
        float fraction = instance.m_smoothDayFraction;
        return fraction <= 0.25f || fraction >= 0.75f;
    }

    public static bool IsDay() { return !IsNight(); }

    public static bool IsDaylight()
    {
        EnvSetup env = instance != null ? instance.GetCurrentEnvironment() : null;
        return (env == null || !env.m_alwaysDark) && IsDay();
    }

    public static bool IsWet()
    {
        EnvSetup env = instance != null ? instance.GetCurrentEnvironment() : null;
        return env != null && env.m_isWet;
    }

    public static bool IsCold()
    {
        EnvSetup env = instance != null ? instance.GetCurrentEnvironment() : null;
        return env != null && (env.m_isCold || env.m_isColdAtNight && IsNight());
    }

    public static bool IsFreezing()
    {
        EnvSetup env = instance != null ? instance.GetCurrentEnvironment() : null;
        return env != null && (env.m_isFreezing || env.m_isFreezingAtNight && IsNight());
    }
}
