/*
 * Holds what a start-game window needs in the deVoid framework: seconds left before the match, the
 * owning player's id and the match data.
 */
using CombatSystem.Core;
using deVoid.UIFramework;
using TMPro;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    [System.Serializable]
    public class StartGameWindowProperties : WindowProperties
    {
        public float remainCountdown;
        public int ownerPlayerId;
        public IGameData gameData;

        public StartGameWindowProperties(float remainCountdown, int ownerPlayerId, IGameData gameData)
        {
            this.remainCountdown = remainCountdown;
            this.ownerPlayerId = ownerPlayerId;
            this.gameData = gameData;
        }
    }
}
