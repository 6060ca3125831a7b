/*
 * Runs one game. It fetches the match for a game id, copies the match's players into the game data
 * and awaits the game controller's result. Beside this are the token validation contract, its
 * broadcast messages and the event channel for network player disconnects.
 */
using System.Linq;
using System.Threading.Tasks;
using ArenaMode.SolePvpGameplay;
using Backend;
using FishNet.Broadcast;
using UnityEngine;

namespace ArenaMode
{
    public partial class ArenaRoomController
    {
        protected virtual async Task<IGameResult> GameLoop(int gameId)
        {
            Match match = await MatchService.GetMatchAsync(gameId);
            // A missing match or player list ends the game as FailedEnded without starting it.
            if (match?.players == null)
            {
                Debug.LogError($"No match for game {gameId}");
                return new ArenaPvpGameResult { GameReturn = (int)GameState.FailedEnded };
            }

            gameData = new ArenaSoleGameData
            {
                players = match.players.Select(p => new MatchPlayerData
                {
                    user_id = p.user_id, name = p.name, hero = p.hero, hero_skin = p.hero_skin, weapon = p.weapon, bot = p.bot
                }).ToList()
            };
            return await gameController.StartGame(gameData);
        }
    }

    public interface ITokenValidator
    {
        Task<AuthenticatorExecuteResult> ValidateToken(string token);
    }

    public struct TokenBroadcast : IBroadcast
    {
        public string token;
    }

    public struct ResponseBroadcast : IBroadcast
    {
        public bool Passed;
    }

    public enum NetworkEventID
    {
        NetworkPlayerDisconnect
    }

    public static class ArenaNetworkEventManager
    {
        /// <summary>
        /// One shared dispatcher; ArenaPlayerManager posts NetworkPlayerDisconnect to it, passing
        /// the player.
        /// </summary>
        public static readonly EventDispatcher networkEventDispatcher = new EventDispatcher();
    }
}
