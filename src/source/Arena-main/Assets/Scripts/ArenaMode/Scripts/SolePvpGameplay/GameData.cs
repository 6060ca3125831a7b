/*
 * Plain data for one PvP match: who plays, the end result, per-player scoring and the controller
 * snapshot sent to clients.
 */
using System.Collections.Generic;

namespace ArenaMode
{
    public interface IGameData
    {
    }

    public interface IGameResult
    {
        int GameReturn { get; }
    }
}

namespace ArenaMode.SolePvpGameplay
{
    // The ended states come first: (int)state is the room process exit code.
    public enum GameState
    {
        /// <summary>
        /// Renumbering these changes the exit codes: 0 for a successful end, 1 for a failed one,
        /// with live states starting at 2.
        /// </summary>
        SuccessfulEnded = 0,
        FailedEnded = 1,
        Initialize = 2,
        WaitForPlayer = 3,
        BeginPlay = 4,
        Playing = 5
    }

    public class ArenaPvpGameResult : IGameResult
    {
        public int GameReturn { get; set; }
    }

    public class ArenaSoleGameData : IGameData
    {
        public List<MatchPlayerData> players = new List<MatchPlayerData>();
    }

    public class MatchPlayerData
    {
        public int user_id;
        public string name;
        public string hero;
        public int hero_skin;
        public string weapon;
        public bool bot;

        public string GetName()
        {
            return name;
        }
    }

    public class PlayersScoreData
    {
        // elimination order: the first out first, the winner last
        public List<int> playerPositions = new List<int>();
        public Dictionary<int, int> playerKillCount = new Dictionary<int, int>();

        public void AddPlayerPosition(int userId)
        {
            // No duplicate check is made, so adding a user twice records two positions.
            playerPositions.Add(userId);
        }

        public void AddPlayerKill(int userId)
        {
            // TryGetValue leaves kills at 0 for an unseen user, so the first kill stores 1 and the
            // second stores 2.
            playerKillCount.TryGetValue(userId, out int kills);
            playerKillCount[userId] = kills + 1;
        }
    }

    public struct GameControllerSyncData
    {
        public int currentState;
        public float currentStartCountdown;
        public long serverSyncTime;
        public int remainAlivePeto;
        public int currentGameDuration;
        public List<int> finishedPlayers;

        public GameControllerSyncData(int currentState, float currentStartCountdown, long serverSyncTime,
            int remainAlivePeto, int currentGameDuration, List<int> finishedPlayers)
        {
            this.currentState = currentState;
            this.currentStartCountdown = currentStartCountdown;
            this.serverSyncTime = serverSyncTime;
            this.remainAlivePeto = remainAlivePeto;
            this.currentGameDuration = currentGameDuration;
            // The struct stores the caller's list itself, so later changes to that list show
            // through here.
            this.finishedPlayers = finishedPlayers;
        }
    }
}
