/*
 * Runs a networked free-for-all arena match: the server advances a state machine from Initialize
 * through WaitForPlayer and BeginPlay to Playing, then to an ended state, and clients follow
 * through RPCs. StartGame kicks off that chain and awaits an ended state before returning the
 * result. Each frame the server refreshes the active entities and purges the removed ones. Deaths
 * drive scoring and the end of the match. Joining clients receive their hero and match data, sync
 * the player and entity managers, then report ready; the server either counts them toward starting
 * or sends them the current state to catch up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArenaMode.CoreGameplay;
using ArenaMode.SolePvpGameplay;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Doozy.Runtime.Signals;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.UI;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    public class ArenaPvpGameplayController : CoreGameplayGameController, ArenaPlayerDelegate
    {
        /// <summary>
        /// Set from StartGame on the server with an "as" cast, so it is null if a different
        /// IGameData type is passed; clients get it through OnReceivedLocalPlayer.
        /// </summary>
        private ArenaSoleGameData gameData;

        [Space]
        [SerializeField] private ArenaPlayerManager playerManager;

        [SerializeField] private ArenaPvpEntityManager entityManager;
        [SerializeField] private ArenaPvpMapController mapController;

        [Space]
        [SerializeField] private PvpGameplayCameraController cameraController;

        [Space]
        [SerializeField] private PowerUpCreator powerUpCreator;

        [Space]
        [SerializeField] private ArenaMode.CoreGameplay.DeadZoneEntity deadZoneEntity;

        [Space]
        [SerializeField]
        private GameState currentState;

        /// <summary>
        /// Only read when building sync data; clients overwrite it in DoSyncGameState after
        /// subtracting elapsed seconds.
        /// </summary>
        [SerializeField] private int currentGameDuration;

        private ArenaPvpGameResult gameResult;

        /// <summary>
        /// Seconds left in the BeginPlay intro; it is set to 5 on entering BeginPlay, and reaching
        /// 0 triggers the Playing state once.
        /// </summary>
        private float currentStartCountdown;
        /// <summary>
        /// Seconds left before the server stops waiting for players and begins the intro anyway; it
        /// is set to 10 on entering WaitForPlayer.
        /// </summary>
        private float waitForPlayersTime;

        private PlayersScoreData scoreData = new PlayersScoreData();
        /// <summary>
        /// Ids of players whose clients finished syncing; OnPlayerReadied adds each id only once,
        /// so its count can be compared with the number of human players.
        /// </summary>
        private List<int> readiedPlayers = new List<int>();

        /// <summary>
        /// ChangeState(Initialize) runs synchronously and may chain straight into WaitForPlayer and
        /// BeginPlay; the method then polls each frame until FailedEnded or SuccessfulEnded is
        /// reached, whether through ChangeToEnd or ForceStop.
        /// </summary>
        public override async Task<IGameResult> StartGame(IGameData gameData)
        {
            gameResult = new ArenaPvpGameResult();
            this.gameData = gameData as ArenaSoleGameData;

            ChangeState(GameState.Initialize);

            await UniTask.WaitUntil(() =>
            {
                return currentState is GameState.SuccessfulEnded or GameState.FailedEnded;
            });

            // The result carries the ended state's integer value.
            gameResult.GameReturn = (int)currentState;

            return gameResult;
        }

        /// <summary>
        /// Only the server runs the state machine; clients change state through the observer and
        /// target RPCs below.
        /// </summary>
        private void Update()
        {
            if (IsServer)
            {
                ServerUpdate();
            }
        }

        [Server]
        private void ServerUpdate()
        {
            // Each frame handles exactly one of the three timed states; Initialize and the ended
            // states need no per-frame work.
            if (currentState == GameState.BeginPlay)
            {
                BeginPlayUpdate();
                return;
            }

            if (currentState == GameState.WaitForPlayer)
            {
                WaitForPlayerUpdate();
                return;
            }

            if (currentState == GameState.Playing)
            {
                ServerCharacterUpdate();
                return;
            }
        }

        [Server]
        private void WaitForPlayerUpdate()
        {
            // Clamped at 0, so a long frame cannot make the timer negative and the equality check
            // below still fires.
            waitForPlayersTime = Mathf.Max(0, waitForPlayersTime - Time.deltaTime);

            if (waitForPlayersTime == 0)
            {
                ChangeState(GameState.BeginPlay);
            }
        }

        [Server]
        private void BeginPlayUpdate()
        {
            // Once the countdown has hit 0, this early return stops DoStartPlayingState from being
            // started again on later frames.
            if (currentStartCountdown == 0)
            {
                return;
            }

            currentStartCountdown = Mathf.Max(0, currentStartCountdown - Time.deltaTime);
            
            if (currentStartCountdown == 0)
            {
                DoStartPlayingState();
            }
        }

        /// <summary>
        /// The switch to Playing happens 200 ms after the countdown ends, so Playing begins
        /// slightly later than the clients' intro timer.
        /// </summary>
        private async void DoStartPlayingState()
        {
            // wait intro animation finish
            await UniTask.Delay(200);
            ChangeState(GameState.Playing);
        }

        [Server]
        private void ServerCharacterUpdate()
        {
            var entities = entityManager.GetEntities();

            // The loop runs from the last index down, and only entities that are activated, not
            // flagged for removal and not yet removed get a refresh tick.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                IArenaEntity entity = entities[i];

                if (entity is { IsActivated: true, ShouldRemoved: false, IsRemoved: false })
                {
                    entity.Refresh(Time.deltaTime);
                }
            }
        }

        private void LateUpdate()
        {
            if (IsServer)
            {
                ServerLateUpdate();
            }
        }

        [Server]
        private void ServerLateUpdate()
        {
            if (currentState == GameState.Playing)
            {
                ServerCharacterLateUpdate();
            }
        }

        [Server]
        private void ServerCharacterLateUpdate()
        {
            // LateRefresh runs on the same filter as Refresh, and purging happens afterwards, so
            // an entity flagged during this frame's updates is removed before the next frame.
            var entities = entityManager.GetEntities();

            for (int i = entities.Count - 1; i >= 0; i--)
            {
                IArenaEntity entity = entities[i];

                if (entity is { IsActivated: true, ShouldRemoved: false, IsRemoved: false })
                {
                    entity.LateRefresh(Time.deltaTime);
                }
            }

            ClearRemovedEntity(entities);
        }

        /// <summary>
        /// An entity already removed is only dropped from the manager, while one merely flagged is
        /// first told to Remove() and then dropped.
        /// </summary>
        private void ClearRemovedEntity(List<IArenaEntity> entities)
        {
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                // Skips any index no longer inside the list's current length, so entities[i] is
                // never read out of range while entities are being removed.
                if (i >= entities.Count) continue;

                IArenaEntity entity = entities[i];
                if (entity.IsRemoved)
                {
                    entityManager.RemoveEntity(entity);
                }
                else if (entity.ShouldRemoved)
                {
                    entity.Remove();
                    entityManager.RemoveEntity(entity);
                }
            }
        }

        /// <summary>
        /// Each Start method sets currentState itself, and some call ChangeState again, so one call
        /// can pass through several states in a single stack; both ended states go through
        /// ChangeToEnd.
        /// </summary>
        private void ChangeState(GameState state)
        {
            switch (state)
            {
                case GameState.Initialize:
                    InitializeGame();
                    break;
                case GameState.WaitForPlayer:
                    StartWaitingForPlayers();
                    break;
                case GameState.BeginPlay:
                    StartGameIntro();
                    break;
                case GameState.Playing:
                    StartPlayGame();
                    break;
                case GameState.FailedEnded:
                case GameState.SuccessfulEnded:
                    ChangeToEnd(state);
                    break;
            }
        }

        private void StartGameIntro()
        {
            Debug.Log("Game intro ");
            // The 5-second intro length is also sent to clients, who subtract the delay in
            // delivery from it.
            currentStartCountdown = 5f;
            currentState = GameState.BeginPlay;

            if (IsServer)
            {
                // The send time goes as whole UTC seconds, so clients can work out how much of the
                // countdown has already passed.
                ClientRpcStartGameIntro(currentStartCountdown, TimeUtil.ToTimestampSeconds(DateTime.UtcNow));
            }
        }

        [ObserversRpc]
        private void ClientRpcStartGameIntro(float currentStartCountdown, long startTimeServer)
        {
            DoShowStartGameIntro(currentStartCountdown, startTimeServer);
        }

        /// <summary>
        /// Runs on clients from the RPC and from DoSyncGameState. Example: countdown 5 sent at
        /// second T and handled at T+2 gives a start window showing 3 seconds left. The elapsed
        /// time has whole-second resolution.
        /// </summary>
        protected virtual void DoShowStartGameIntro(float currentStartCountdown, long startTimeServer)
        {
            // The local player is the scene's ArenaNetworkPlayer that this client owns; if none is
            // found, no window is shown.
            var players = FindObjectsOfType<ArenaNetworkPlayer>();
            ArenaNetworkPlayer ownerPlayer = null;
            if (players != null)
            {
                foreach (var player in players)
                {
                    if (player.IsOwner)
                    {
                        ownerPlayer = player;
                        break;
                    }
                }
            }

            var timeElapse = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - startTimeServer;
            
            if (ownerPlayer == null) return;
            ShowStartWindow(ownerPlayer.PlayerID, gameData, currentStartCountdown - timeElapse);
        }

        private void ShowStartWindow(int currentPlayerId, IGameData gameData, float currentStartCountdown)
        {
            // The window data is emitted before the loading bar is hidden and the signal that
            // opens the start screen is sent.
            EventManager.EmitEvent(ArenaActionPhase.StartGameData,
                new ArenaStartGameWindowData()
                {
                    remainCountdown = currentStartCountdown,
                    ownerPlayerId = currentPlayerId,
                    gameData = gameData
                });
            ControllerPopup.HideLoadingProcessBar();
            Signal.Send(StreamId.Window.ArenaStartGameScreen);
        }

        private void StartPlayGame()
        {
            Debug.Log("Game started");
            currentState = GameState.Playing;

            // Entities stay inactive until this point, so the Refresh and LateRefresh loops skip
            // them during waiting and the intro.
            foreach (var entity in entityManager.GetEntities())
            {
                entity.SetActivated(true);
            }

            if (IsServer)
            {
                ClientRpcStartGame();
            }
        }

        private void ChangeToEnd(GameState state)
        {
            Debug.Log("Game ended");
            // SetGameEnd runs on the server here, and again on each client in DoClientEndGame.
            currentState = state;
            SetGameEnd();

            if (IsServer)
            {
                // Sends the final finishing order and kill counts to every observer; each client
                // then ends locally and disconnects.
                ClientRpcEndGame(scoreData.playerPositions, scoreData.playerKillCount);
            }
        }

        [ObserversRpc]
        private void ClientRpcEndGame(List<int> playerPositions, Dictionary<int, int> playerKillCount)
        {
            DoClientEndGame(playerPositions, playerKillCount);
        }

        /// <summary>
        /// The positions and kill counts are received but not read here; the client only ends its
        /// game and drops its server connection.
        /// </summary>
        private void DoClientEndGame(List<int> playerPositions, Dictionary<int, int> playerKillCount)
        {
            // client is in end game process. No longer need to communicate with server
            SetGameEnd();
            NetworkManager.ClientManager.Connection.Disconnect(false);
        }

        [ObserversRpc]
        private void ClientRpcStartGame()
        {
            DoClientStartGame();
        }

        private void DoClientStartGame()
        {
            // The starting alive count is the size of the players list, bots included.
            ShowActionPhaseWindow(localHero, gameData.players.Count());
        }

        private void ShowActionPhaseWindow(IArenaHero localHero, int remainPetoAlive)
        {
            ArenaActionPhaseWindowData data = new ArenaActionPhaseWindowData()
            {
                controllingHero = localHero,
                petoAlive = remainPetoAlive,
            };
            EventManager.EmitEvent(ArenaActionPhase.ActionPhaseData, data);
            ControllerPopup.HideLoadingProcessBar();
            Signal.Send(StreamId.Window.ArenaActionPhaseScreen);
        }

        /// <summary>
        /// The map is set up first because CreateUserHero pulls spawn points from mapController.
        /// The dead zone is registered after the heroes, and the chain then moves on to waiting for
        /// players.
        /// </summary>
        private void InitializeGame()
        {
            Debug.Log("initialize game");
            currentState = GameState.Initialize;

            // Initialize level first
            mapController.InitializeLevel();

            // Init game
            InitializeGameHeroes();

            AddEntityToManager(deadZoneEntity);

            ChangeState(GameState.WaitForPlayer);
        }

        /// <summary>
        /// The wait is skipped at once when the number of players already known to playerManager
        /// equals the number of non-bot entries in the match data. Example: 3 humans and 2 bots
        /// means 3 joined players start the intro immediately, while fewer leave the 10-second
        /// timer running.
        /// </summary>
        private void StartWaitingForPlayers()
        {
            waitForPlayersTime = 10f;
            currentState = GameState.WaitForPlayer;
            Debug.Log("start waiting for players");

            var joinedPlayers = playerManager.GetCurrentPlayers().Count();
            var shouldJoinPlayers = gameData.players.Where(usr => !usr.bot).Count();

            if (joinedPlayers == shouldJoinPlayers)
            {
                ChangeState(GameState.BeginPlay);
            }
        }

        private void InitializeGameHeroes()
        {
            // Null entries in the players list are skipped; bots get heroes just like humans.
            foreach (var userHero in gameData.players)
            {
                if (userHero == null) continue;

                CreateUserHero(userHero);
            }
        }

        /// <summary>
        /// The hero prefab comes from the character's EntityLogicController, is placed at a spawn
        /// point, and is registered under the user's id before it is configured and added to the
        /// managers.
        /// </summary>
        private void CreateUserHero(MatchPlayerData userHero)
        {
            // Character and weapon data are looked up by the ids stored in the match player data.
            IArenaCharacterData characterData = AContentProvider.Instance.GetCharacterData(userHero.hero);

            var spawnPoint = mapController.GetSpawnPoint();

            ArenaHero heroEntity =
                CreateCharacter(characterData.EntityLogicController, spawnPoint.position, spawnPoint.rotation) as
                    ArenaHero;

            entityManager.SetUserHero(userHero.user_id, heroEntity);

            IEquipmentData weapon = AContentProvider.Instance.GetEquipmentData(userHero.weapon);
            heroEntity.InitializeHero(weapon, characterData, userHero.hero_skin);
            heroEntity.Initialize(spawnPoint.position, spawnPoint.rotation);
            // Every hero is placed on the Free team, so no two players share a side.
            heroEntity.SetTeam(ArenaTeam.Free);
            heroEntity.SetName(userHero.GetName());

            AddEntityToManager(heroEntity);
        }

        /// <summary>
        /// Each entity is registered both with the base controller and with entityManager, which is
        /// the list the update loops and searches read.
        /// </summary>
        public override void AddEntityToManager(IArenaEntity arenaEntity)
        {
            base.AddEntityToManager(arenaEntity);
            entityManager.AddEntity(arenaEntity);
        }

        /// <summary>
        /// Runs when an entity's bush status changes. Inside a bush, the bush graphic is shown in
        /// its visible form when the entity is the local hero or when CanSeeMe(localHero) returns
        /// true; leaving the bush hides it.
        /// </summary>
        protected override void OnEntityBushVisionChange(object obj)
        {
            BushVisionHandler bushVisionHandler = (BushVisionHandler)obj;
            if (bushVisionHandler.IsInBush)
            {
                bool canVisibleMyself = localHero == bushVisionHandler.Entity || bushVisionHandler.CanSeeMe(localHero);
                bushVisionHandler.Entity.ShowBushGraphic(canVisibleMyself);
            }
            else
            {
                bushVisionHandler.Entity.HideBushGraphic();
            }
        }

        /// <summary>
        /// Unknown power-up ids and failed creation both return silently without initializing
        /// anything.
        /// </summary>
        protected override void OnCreatePowerUp(object obj)
        {
            CreatePowerUpEventData createPowerUpEventData = (CreatePowerUpEventData)obj;
            IPowerUpEntityData powerUpEntityData =
                AContentProvider.Instance.GetPowerUpEntityData(createPowerUpEventData.powerUpId);

            if (powerUpEntityData == null)
            {
                return;
            }

            var powerUpEntity = CreatePowerUpEntity(powerUpEntityData.EntityLogicController,
                createPowerUpEventData.position,
                Quaternion.identity);

            if (powerUpEntity == null)
            {
                return;
            }

            powerUpEntity.InitializePowerUpEntity(powerUpEntityData);
        }

        /// <summary>
        /// The victim is dropped from entityManager first. Non-hero victims are then simply
        /// removed, while hero deaths record a loss, credit a kill and may end the match.
        /// </summary>
        protected override void OnCharacterDie(object obj)
        {
            CharacterDieData characterDieData = (CharacterDieData)obj;
            entityManager.RemoveEntity(characterDieData.victim);

            if (!(characterDieData.victim is ArenaHero victimHero))
            {
                characterDieData.victim.Remove();
                return;
            }

            // Reverse lookup from hero to user id: the first dictionary entry whose hero is the
            // victim is passed to OnUserHeroLose.
            foreach (var pair in entityManager.UserHeroes)
            {
                if (pair.Value == (ArenaEntity)characterDieData.victim)
                {
                    OnUserHeroLose(pair.Key, pair.Value);
                    break;
                }
            }

            ArenaHero heroSuspect = null;
            // A hero that dealt the killing blow gets the kill directly. Otherwise, such as a
            // death in the dead zone, credit goes to the first logged hit on the victim by a hero
            // in the last 3 seconds. Example: a hero hit the victim 2 seconds ago, so that hero is
            // credited; at 4 seconds nobody is.
            if (characterDieData.suspect is ArenaHero heroCharacter)
            {
                heroSuspect = heroCharacter;
            }
            else
            {
                var damageLog =
                    damageLogger.FilterLog(log =>
                        log.target == characterDieData.victim && log.from is ArenaHero &&
                        (TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - log.time) <= 3f);

                if (damageLog != null && damageLog.Count() > 0)
                {
                    heroSuspect = damageLog.ToList()[0].from as ArenaHero;
                }
            }

            // heroSuspect can be null here, and LogKillScore then records nothing.
            LogKillScore(heroSuspect, victimHero);

            // When exactly one hero is still not dead, that hero's user is recorded as the winner
            // after the losers, and the match ends as SuccessfulEnded.
            var remainingPetos = GetRemainAlivePetos().ToList();
            if (remainingPetos.Count == 1)
            {
                // somebody won the game
                foreach (var pair in entityManager.UserHeroes)
                {
                    if (pair.Value == remainingPetos[0])
                    {
                        OnUserHeroWin(pair.Key, pair.Value);
                        break;
                    }
                }

                ChangeState(GameState.SuccessfulEnded);
            }
        }

        /// <summary>
        /// Only the server counts kills, and only when a killer hero was found; both heroes are
        /// turned into player ids for the score and the kill-feed RPC.
        /// </summary>
        protected virtual void LogKillScore(ArenaHero heroSuspect, ArenaHero heroVictim)
        {
            if (IsServer)
            {
                if (heroSuspect == null)
                {
                    return;
                }

                var userSuspectId = entityManager.GetPlayerId(heroSuspect);
                var userVictimId = entityManager.GetPlayerId(heroVictim);
                scoreData.AddPlayerKill(userSuspectId);
                ClientRpcShowKillLog(userSuspectId, userVictimId);
            }
        }

        [ObserversRpc]
        private void ClientRpcShowKillLog(int userSuspectId, int userVictimId)
        {
            DoShowKillLog(userSuspectId, userVictimId);
        }

        /// <summary>
        /// Matches both ids against the match data to build the kill-feed entry; the two boolean
        /// arguments are true when the killer or the victim is not the local player.
        /// </summary>
        private void DoShowKillLog(int userSuspectId, int userVictimId)
        {
            MatchPlayerData userSuspect = null;
            MatchPlayerData userVictim = null;

            foreach (var playerData in gameData.players)
            {
                if (playerData.user_id == userSuspectId)
                {
                    userSuspect = playerData;
                }
                if (playerData.user_id == userVictimId)
                {
                    userVictim = playerData;
                }
            }

            ShowKillLogData showKillLogData = new ShowKillLogData(userSuspect.hero, userVictim.hero,
                userSuspect.GetName(), userVictim.GetName(), userSuspect.weapon, userSuspectId != LocalPlayer.PlayerID,
                userVictimId != LocalPlayer.PlayerID);
            PvpGameplayEventManager.pvpGameplayEventDispatcher.PostEvent(PvpGameplayEventID.UIShowKillLog,
                showKillLogData);
        }

        /// <summary>
        /// Lazily yields each user hero that is not dead, so every call re-reads the current hero
        /// states.
        /// </summary>
        private IEnumerable<ArenaCharacter> GetRemainAlivePetos()
        {
            foreach (var heroPair in entityManager.UserHeroes)
            {
                if (!heroPair.Value.IsDead())
                {
                    yield return heroPair.Value;
                }
            }
        }

        /// <summary>
        /// Server-only: the winner's position entry is added after every loser's, so
        /// playerPositions is ordered by when each hero finished.
        /// </summary>
        protected virtual void OnUserHeroWin(int userId, ArenaCharacter character)
        {
            if (IsServer)
            {
                scoreData.AddPlayerPosition(userId);
                ObserverRpcPlayerHeroWin(userId);
            }
        }

        [ObserversRpc]
        private void ObserverRpcPlayerHeroWin(int userId)
        {
            DoPlayerHeroWin(userId);
        }

        /// <summary>
        /// Only the winning client shows the end screen, always with position 1.
        /// </summary>
        private void DoPlayerHeroWin(int userId)
        {
            if (LocalPlayer == null || LocalPlayer.PlayerID != userId)
            {
                return;
            }

            MatchPlayerData userHeroData = null;
            foreach (var playerData in gameData.players)
            {
                if (playerData.user_id == userId)
                {
                    userHeroData = playerData;
                }
            }

            if (userHeroData == null)
            {
                return;
            }

            ArenaEndGameWindowData endGameWindowData = new ArenaEndGameWindowData()
            {
                characterId = userHeroData.hero,
                characterSkinId = userHeroData.hero_skin,
                weaponId = userHeroData.weapon,
                isWin = true,
                position = 1,
            };

            EventManager.EmitEvent(ArenaActionPhase.EndGameData, endGameWindowData);
            Signal.Send(StreamId.Window.ArenaEndGameScreen);
        }

        /// <summary>
        /// The alive count is taken after the victim's death. Example: with 4 heroes still alive,
        /// the observers receive 4, and the loser's end screen shows position 5.
        /// </summary>
        protected virtual void OnUserHeroLose(int userId, IArenaCharacter character)
        {
            if (IsServer)
            {
                scoreData.AddPlayerPosition(userId);
                var remainAlivePetos = GetRemainAlivePetos().ToList();
                ObserverRpcPlayerHeroLose(userId, remainAlivePetos.Count);
            }
        }

        [ObserversRpc]
        private void ObserverRpcPlayerHeroLose(int userId, int remainAlivePeto)
        {
            DoPlayerHeroLose(userId, remainAlivePeto);
        }

        /// <summary>
        /// Every client updates its alive counter, but only the client whose player lost goes on to
        /// open the end screen.
        /// </summary>
        private void DoPlayerHeroLose(int userId, int remainAlivePeto)
        {
            PvpGameplayEventManager.pvpGameplayEventDispatcher.PostEvent(
                PvpGameplayEventID.UIPetoAliveCountUpdate, remainAlivePeto);

            if (LocalPlayer == null || LocalPlayer.PlayerID != userId)
            {
                return;
            }

            MatchPlayerData userHeroData = null;
            foreach (var playerData in gameData.players)
            {
                if (playerData.user_id == userId)
                {
                    userHeroData = playerData;
                }
            }

            if (userHeroData == null)
            {
                return;
            }

            ArenaEndGameWindowData endGameWindowData = new ArenaEndGameWindowData()
            {
                characterId = userHeroData.hero,
                characterSkinId = userHeroData.hero_skin,
                weaponId = userHeroData.weapon,
                isWin = false,
                position = remainAlivePeto + 1,
            };

            EventManager.EmitEvent(ArenaActionPhase.EndGameData, endGameWindowData);
            Signal.Send(StreamId.Window.ArenaEndGameScreen);
        }

        #region PLAYER

        /// <summary>
        /// Sets the ended state directly without ChangeToEnd, so no end RPC is sent, but the wait
        /// in StartGame still completes.
        /// </summary>
        public override void ForceStop()
        {
            currentState = GameState.FailedEnded;
        }

        public override void OnPlayerLeft(ArenaNetworkPlayer player)
        {
            player.Delegate = null;
        }

        /// <summary>
        /// Players who connect after the match has ended are kicked. Otherwise the controller
        /// becomes the player's delegate, and the owning client alone receives its hero and the
        /// match data.
        /// </summary>
        public override void OnPlayerJoin(ArenaNetworkPlayer player)
        {
            if (currentState is GameState.FailedEnded or GameState.SuccessfulEnded)
            {
                player.Kick();
                return;
            }

            player.Delegate = this;
            var playerHero = entityManager.GetUserHero(player.PlayerID);
            TargetRpcOnPlayerJoin(player.Owner, player, playerHero, gameData);
        }

        [TargetRpc]
        private void TargetRpcOnPlayerJoin(NetworkConnection connection, ArenaNetworkPlayer player,
            ArenaHero playerHero, ArenaSoleGameData gameData)
        {
            // Only the target connection continues; any other receiver returns right away.
            Debug.Log($"client receive player join {LocalConnection == connection}");
            if (LocalConnection != connection)
            {
                return;
            }

            OnReceivedLocalPlayer(player, playerHero, gameData);
        }

        /// <summary>
        /// The local hero is set before the camera focuses on it. After both managers finish
        /// syncing, name bars and HP bar colors are applied, with a false argument for the local
        /// hero and a true one for every other entity.
        /// </summary>
        protected virtual async void OnReceivedLocalPlayer(ArenaNetworkPlayer player, ArenaHero playerHero,
            ArenaSoleGameData gameData)
        {
            this.gameData = gameData;
            LocalPlayer = player;
            localHero = playerHero;

            cameraController.FocusTarget(localHero.transform);

            await SyncData(player.Owner);
            SyncPlayersNameBar();

            if (localHero.TryGetComponent(out CharacterHpBarHandler characterHpBarHandler))
            {
                characterHpBarHandler.SetColor(false);
            }

            var entities = FindObjectsOfType<ArenaEntity>();
            if (entities != null)
            {
                foreach (var entity in entities)
                {
                    if (entity is IArenaAttackableEntity attackableEntity)
                    {
                        if (entity.TryGetComponent(out CharacterHpBarHandler hpBarHandler))
                        {
                            hpBarHandler.SetColor(entity != localHero);
                        }

                        if (entity.TryGetComponent(out ArenaCharacter arenaCharacter))
                        {
                            // Head UI is shown only for characters whose async dead check returns
                            // false, and each entity is awaited in turn.
                            arenaCharacter.ActiveHeadUI(!(await attackableEntity.IsDeadAsync()));
                        }
                    }
                }
            }

            // The readiness report goes out only after all local setup above has finished.
            ServerRpcRequestPlayerReady(player, LocalConnection);
        }

        /// <summary>
        /// Each user hero with a name bar gets the name from the matching match-data entry and a
        /// color argument that is false only for the local hero.
        /// </summary>
        private void SyncPlayersNameBar()
        {
            foreach (var pair in entityManager.UserHeroes)
            {
                if (pair.Value.TryGetComponent(out CharacterNameBarHandler nameBarHandler))
                {
                    foreach (var playerData in gameData.players)
                    {
                        Debug.Log($"Sync name {playerData.user_id} {pair.Key}");
                        if (playerData.user_id == pair.Key)
                        {
                            nameBarHandler.SetName(playerData.GetName());
                            nameBarHandler.SetColor(pair.Value != localHero);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both manager syncs start at once, and the method finishes only after both completion
        /// callbacks have fired.
        /// </summary>
        private async Task SyncData(NetworkConnection connection)
        {
            bool playerManagerSyncDone = false;
            bool entityManagerSyncDone = false;
            playerManager.SyncData(connection, () => { playerManagerSyncDone = true; });
            entityManager.SyncData(connection, () => { entityManagerSyncDone = true; });

            await UniTask.WaitUntil(() => playerManagerSyncDone & entityManagerSyncDone);

            Debug.Log("sync done");
        }

        /// <summary>
        /// RequireOwnership is off, so any client may call; the check that conn owns the player
        /// object means a client can report only its own player as ready.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcRequestPlayerReady(ArenaNetworkPlayer player, NetworkConnection conn = null)
        {
            if (player == null || player.Owner != conn)
            {
                return;
            }

            OnPlayerReadied(player);
        }

        /// <summary>
        /// In WaitForPlayer the intro starts once the number of distinct ready ids equals the
        /// number of non-bot players. In BeginPlay or Playing the late client is sent the current
        /// state instead, and in any other state the report is only recorded.
        /// </summary>
        protected virtual void OnPlayerReadied(ArenaNetworkPlayer player)
        {
            Debug.Log("receive player ready");
            if (!readiedPlayers.Contains(player.PlayerID))
            {
                readiedPlayers.Add(player.PlayerID);
            }

            switch (currentState)
            {
                case GameState.WaitForPlayer:
                    // start game if all player synced
                    int joinCount = readiedPlayers.Count;
                    int shouldJoinCount = gameData.players.Where(usr => !usr.bot).Count();
                    if (joinCount == shouldJoinCount)
                    {
                        ChangeState(GameState.BeginPlay);
                    }

                    break;
                case GameState.Playing:
                case GameState.BeginPlay:
                    // sync play state to client
                    SyncGameState(player.Owner);
                    break;
            }
        }

        /// <summary>
        /// Bundles everything a late client needs: state, intro countdown, server time in whole
        /// seconds, alive count, match duration and the finishing order so far.
        /// </summary>
        protected virtual void SyncGameState(NetworkConnection owner)
        {
            long serverSyncTime = TimeUtil.ToTimestampSeconds(DateTime.UtcNow);
            var alivePetos = GetRemainAlivePetos();
            GameControllerSyncData data = new GameControllerSyncData((int)currentState, currentStartCountdown,
                serverSyncTime, alivePetos.Count(), currentGameDuration, scoreData.playerPositions);
            TargetRpcSyncGameState(owner, data);
        }

        [TargetRpc]
        private void TargetRpcSyncGameState(NetworkConnection connection, GameControllerSyncData data)
        {
            if (LocalConnection != connection)
            {
                return;
            }

            DoSyncGameState(data);
        }

        /// <summary>
        /// The client adopts the server state and shortens the duration by the elapsed seconds.
        /// Example: a duration of 120 sent 2 seconds ago becomes 118.
        /// </summary>
        protected virtual void DoSyncGameState(GameControllerSyncData data)
        {
            currentState = (GameState)data.currentState;

            var timeElapse = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - data.serverSyncTime;
            currentGameDuration = data.currentGameDuration - (int)timeElapse;

            PvpGameplayEventManager.pvpGameplayEventDispatcher.PostEvent(
                PvpGameplayEventID.UIPetoAliveCountUpdate, data.remainAlivePeto);

            // BeginPlay reuses the intro path, which subtracts the elapsed time from the
            // countdown; Playing opens the action window.
            switch ((GameState)data.currentState)
            {
                case GameState.BeginPlay:
                    DoShowStartGameIntro(data.currentStartCountdown, data.serverSyncTime);
                    break;
                case GameState.Playing:
                    DoSyncPlayingPhase(data);
                    break;
            }
        }

        /// <summary>
        /// A player who already appears in the finishing order has lost, so no action window is
        /// shown for them.
        /// </summary>
        private void DoSyncPlayingPhase(GameControllerSyncData data)
        {
            if (data.finishedPlayers.Contains(LocalPlayer.PlayerID))
            {
                Debug.Log("Spectator mode");
                return;
            }

            ShowActionPhaseWindow(localHero, data.remainAlivePeto);
        }

        public override int GetCurrentState()
        {
            return (int)currentState;
        }

        /// <summary>
        /// Creation is handed to powerUpCreator; OnCreatePowerUp treats a null result as a failure.
        /// </summary>
        public virtual PowerUpEntity CreatePowerUpEntity(string powerUpController, Vector3 position,
            Quaternion rotation)
        {
            return powerUpCreator.CreatePowerUpEntity(powerUpController, position, rotation);
        }

        /// <summary>
        /// Input is ignored outside Playing and for player ids with no hero; the 2D stick direction
        /// is mapped onto the XZ ground plane.
        /// </summary>
        [Server]
        public void CommandCharacterMove(int playerId, MoveInputData moveInputData)
        {
            if (currentState != GameState.Playing)
            {
                return;
            }

            var character = entityManager.GetUserHero(playerId);
            if (character == null) return;

            if (moveInputData.isPressing)
            {
                character.SetMoving(new Vector3(moveInputData.inputDirection.x, 0f, moveInputData.inputDirection.y));
            }
            else
            {
                character.SetStopMoving();
            }
        }

        /// <summary>
        /// Holding aims in the given direction; release ends aiming and fires, with the second
        /// Attack argument true only when the direction is zero.
        /// </summary>
        [Server]
        public void CommandCharacterAttack(int playerId, AttackInputData attackInputData)
        {
            if (currentState != GameState.Playing)
            {
                return;
            }

            var character = entityManager.GetUserHero(playerId);
            if (character == null) return;

            Vector3 inputDirection = new Vector3(attackInputData.inputDirection.x, 0f, attackInputData.inputDirection.y);
            switch ((AttackInputData.AttackInputStatus)attackInputData.status)
            {
                case AttackInputData.AttackInputStatus.holding:
                    character.SetAttacking(inputDirection);
                    break;
                case AttackInputData.AttackInputStatus.release:
                    character.SetStopAttacking();
                    character.Attack(inputDirection, inputDirection.sqrMagnitude == 0f);
                    break;
            }
        }

        /// <summary>
        /// The spell index is passed through unchecked, and the final flag is true only for a
        /// zero-length direction.
        /// </summary>
        [Server]
        public void CommandCharacterCastSpell(int playerId, CastSpellInputData castSpellInputData)
        {
            if (currentState != GameState.Playing)
            {
                return;
            }

            var character = entityManager.GetUserHero(playerId);
            if (character == null) return;

            Vector3 inputDirection = new Vector3(castSpellInputData.inputDirection.x, 0f,
                castSpellInputData.inputDirection.y);
            character.CastSpell(castSpellInputData.spellIndex, inputDirection, inputDirection.sqrMagnitude == 0f);
        }

        /// <summary>
        /// Works on a copy of the entity list and compares squared distances; on a tie the earlier
        /// entity is kept, and null is returned when nothing matches.
        /// </summary>
        public override IArenaEntity FindNearestEntity(Vector3 position, Predicate<IArenaEntity> predicate)
        {
            IArenaEntity nearestEntity = null;
            foreach (var entity in entityManager.GetEntities().ToList())
            {
                if (predicate.Invoke(entity))
                {
                    if (nearestEntity == null)
                    {
                        nearestEntity = entity;
                    }
                    else if (Vector3.SqrMagnitude(nearestEntity.Transform.Position - position) >
                             Vector3.SqrMagnitude(entity.Transform.Position - position))
                    {
                        nearestEntity = entity;
                    }
                }
            }

            return nearestEntity;
        }

        /// <summary>
        /// Lazy: the list copy is taken when enumeration begins, and matches are yielded one by one
        /// from that copy.
        /// </summary>
        public override IEnumerable<IArenaEntity> FilterEntity(Predicate<IArenaEntity> predicate)
        {
            List<IArenaEntity> arenaEntities = entityManager.GetEntities().ToList();
            foreach (var entity in arenaEntities)
            {
                if (predicate.Invoke(entity))
                {
                    yield return entity;
                }
            }
        }

        #endregion
    }
}
