/*
 * Static holder for data shared across the game: the room host and port to connect to, and the
 * access token. All of it is created empty at startup.
 */
namespace ArenaMode
{
    public static class APIManager
    {
        public static readonly APIData Data = new APIData();
    }

    public class APIData
    {
        public ArenaViewModel ArenaViewModel = new ArenaViewModel();
        public TokenData tokenData = new TokenData();
    }

    public class ArenaViewModel
    {
        public RoomConnectData roomConnectData = new RoomConnectData();
    }

    public class RoomConnectData
    {
        public string host;
        public int port;
    }

    public class TokenData
    {
        public string access_token;
    }
}
