// Stand-in for the game's backend servers: match and sign-in services reading the folder named by ARENA_BACKEND_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Backend
{
    public class Match
    {
        public List<MatchPlayer> players;
    }

    public class MatchPlayer
    {
        public int user_id;
        public string name;
        public string hero;
        public int hero_skin;
        public string weapon;
        public bool bot;
    }

    public static class MatchService
    {
        public static Task<Match> GetMatchAsync(int gameId)
        {
            return BackendData.ReadAsync<Match>(Path.Combine("matches", gameId + ".json"));
        }
    }

    public static class SignInService
    {
        public static async Task<int?> GetUserIdAsync(string token)
        {
            Dictionary<string, int> tokens = await BackendData.ReadAsync<Dictionary<string, int>>("tokens.json");
            return token != null && tokens != null && tokens.TryGetValue(token, out int userId) ? userId : null;
        }
    }

    internal static class BackendData
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        // Completes at once: a read finishing on a pool thread would land on a frame that depends on the machine's load.
        internal static Task<T> ReadAsync<T>(string file) where T : class
        {
            string folder = Environment.GetEnvironmentVariable("ARENA_BACKEND_DATA");
            if (string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, file))) return Task.FromResult<T>(null);
            return Task.FromResult(JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(folder, file)), options));
        }
    }
}
