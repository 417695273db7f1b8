// Stand-in for the game's EnvSetup: one weather (its name, whether it is wet, cold, freezing or
// dark, and its wind).
using System;

[Serializable]
public class EnvSetup
{
    public string m_name = "";
    public bool m_default;
    public bool m_isWet;
    public bool m_isFreezing;
    public bool m_isFreezingAtNight;
    public bool m_isCold;
    public bool m_isColdAtNight;
    public bool m_alwaysDark;
    public float m_windMin;
    public float m_windMax = 1f;

    public EnvSetup Clone() { return (EnvSetup)MemberwiseClone(); }
}

// Stand-in for the game's BiomeEnvSetup: the weathers of one biome and their weights.
[Serializable]
public class BiomeEnvSetup
{
    public string m_name = "";
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    public System.Collections.Generic.List<EnvEntry> m_environments = new System.Collections.Generic.List<EnvEntry>();
}

[Serializable]
public class EnvEntry
{
    public string m_environment = "";
    public float m_weight = 1f;
    public EnvSetup m_env;
}
