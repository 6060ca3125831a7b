/*
 * Shows the pre-match screen: a countdown to the start and one card per player. On enable it reads
 * ArenaStartGameWindowData from EventManager, seeds the countdown and builds card data from the
 * ArenaSoleGameData player list. Update then ticks the countdown every frame. Cards are ordered
 * with blue entries first, and leftover card slots are hidden.
 */
using System.Collections.Generic;
using System.Linq;
using CombatSystem.Core;
using Game.UI;
using TMPro;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    public class ArenaStartGameWindowData
    {
        public float remainCountdown;
        public int ownerPlayerId;
        public IGameData gameData;
    }
    
    public class ArenaStartGameWindow : UIWindow
    {
        [SerializeField] private TMP_Text textStartCountDown;
        
        [SerializeField] private MatchUserInfo[] matchUserInfos;

        /// <summary>
        /// Per-player values gathered for one MatchUserInfo card.
        /// </summary>
        private struct MatchUserData
        {
            public bool isRedTeam;
            public string characterIconPath;
            public string userName;
            public string characterName;
        }
        
        /// <summary>
        /// Seconds left; it counts down in Update and never goes below zero.
        /// </summary>
        private float currentCountdownTime;
        
        private string countdownTextFormat = "Match starts in: {0}";
        
        protected override void OnEnabled()
        {
            base.OnEnabled();
            
            ArenaStartGameWindowData properties = EventManager.GetData<ArenaStartGameWindowData>(ArenaActionPhase.StartGameData);
            currentCountdownTime = properties.remainCountdown;
            textStartCountDown.text = string.Format(countdownTextFormat, (int)currentCountdownTime);

            // gameData must be an ArenaSoleGameData; the as-cast yields null for any other type,
            // and reading players then throws.
            ArenaSoleGameData gameData = properties.gameData as ArenaSoleGameData;
            ApplyMatchUserInfo(properties.ownerPlayerId, gameData.players);
        }

        private void Update()
        {
            // Clamped at zero; the int cast truncates, so 2.7 seconds displays as 2 and the final
            // second displays as 0.
            currentCountdownTime = Mathf.Max(0f, currentCountdownTime - Time.deltaTime);
            textStartCountDown.text = string.Format(countdownTextFormat, (int)currentCountdownTime);
        }

        private void ApplyMatchUserInfo(int ownerPlayerId, List<MatchPlayerData> userJoinData)
        {
            List<MatchUserData> datas = userJoinData.Select(info =>
            {
                IArenaCharacterData characterData = AContentProvider.Instance.GetCharacterData(info.hero);
                
                // An entry is blue only when it is the owner's own entry and not a bot; every
                // other player and every bot is red.
                return new MatchUserData()
                {
                    isRedTeam = info.user_id != ownerPlayerId || info.bot,
                    userName = info.GetName(),
                    characterName = characterData.Name,
                    characterIconPath = characterData.IconPath,
                };
            }).ToList();
            
            // Moves blue entries ahead of red ones: each red slot is swapped with the next blue
            // entry after it. For example, [R1, B1, R2, B2] becomes [B1, R1, R2, B2], then [B1,
            // B2, R2, R1]. Red entries may change order.
            for (int i = 0; i < datas.Count - 1; i++)
            {
                if (datas[i].isRedTeam)
                {
                    for (int j = i + 1; j < datas.Count; j++)
                    {
                        if (!datas[j].isRedTeam)
                        {
                            MatchUserData tempData = datas[i];
                            datas[i] = datas[j];
                            datas[j] = tempData;
                            break;
                        }
                    }
                }
            }
            
            // Slots beyond the player count are hidden; filled slots are reactivated, so a card
            // hidden on an earlier enable shows again.
            for (int i = 0; i < matchUserInfos.Length; i++)
            {
                if (i >= datas.Count)
                {
                    matchUserInfos[i].gameObject.SetActive(false);
                }
                else
                {
                    matchUserInfos[i].SetData(datas[i].isRedTeam, datas[i].characterIconPath, datas[i].userName, datas[i].characterName);
                    matchUserInfos[i].gameObject.SetActive(true);
                }
            }
        }
    }
}
