// Stand-in for the game's UserInfo: the local user's name and platform id, as piece creators keep them.
using Splatform;

public class UserInfo
{
    public string Name = "";
    public PlatformUserID UserId;

    public static UserInfo GetLocalUser()
    {
        return new UserInfo
        {
            Name = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerName() : "",
            UserId = PlatformManager.DistributionPlatform.LocalUser.PlatformUserID
        };
    }
}
