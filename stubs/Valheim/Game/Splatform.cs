// Stand-in for the game's platform layer (Splatform): who the local user is on the distribution
// platform. Here there is one local user with a fixed id.
namespace Splatform
{
    public struct PlatformUserID
    {
        public string m_userID;

        public PlatformUserID(string userID) { m_userID = userID; }

        public override string ToString() { return m_userID ?? ""; }
    }

    public class LocalUser
    {
        public PlatformUserID PlatformUserID { get; } = new PlatformUserID("Steam_0");
    }

    public class DistributionPlatform
    {
        public LocalUser LocalUser { get; } = new LocalUser();
    }

    public static class PlatformManager
    {
        public static DistributionPlatform DistributionPlatform { get; } = new DistributionPlatform();
    }
}
