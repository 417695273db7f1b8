// Stand-in for Jotunn.Configs: how a mod describes a location to the ZoneManager. The add-on sets
// nothing in it.
namespace Jotunn.Configs
{
    public class LocationConfig
    {
    }
}
