// Stand-in for the game's ISocket: a peer's connection, here only the host name it tells, which is
// the player's platform id that the server's admin list holds.
public interface ISocket
{
    string GetHostName();
}
