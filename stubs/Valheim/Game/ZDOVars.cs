// Stand-in for the game's ZDOVars: the stable hashes of the ZDO keys the game uses.
public static class ZDOVars
{
    public static readonly int s_item = "item".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_TCData = "TCData".GetStableHashCode();
    public static readonly int s_aliveTime = "alive_time".GetStableHashCode();
    public static readonly int s_spawnTime = "spawn_time".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_plantTime = "plantTime".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_owner = "owner".GetStableHashCode();
    public static readonly int s_crafterID = "crafterID".GetStableHashCode();
}
