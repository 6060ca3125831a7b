/*
 * Runs a dedicated arena room: Awake hooks the room authenticator and the disconnect event, reads
 * the command line and starts a server that runs the game loop, then quits with the game's return
 * code. Tokens are checked in ValidateToken through the sign-in service, and each authenticated
 * connection gets a spawned ArenaNetworkPlayer registered with the player manager and announced to
 * the game controller. ConnectToRoom is the client path, setting the token on the authenticator
 * before starting the client connection. Dispose undoes the hooks and stops the server, on
 * StopRoom and on destroy.
 */
using CombatSystem.Content;
using CombatSystem.Core;
using CombatSystem.GamePlay;
using Cysharp.Threading.Tasks;
using FishNet.Managing;
using FishNet.Object;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace ArenaMode
{
    public partial class ArenaRoomController : NetworkBehaviour, ITokenValidator
    {
        [SerializeField] protected NetworkManager networkManager;
        [SerializeField] protected DefaultRoomAuthenticator roomAuthenticator;
        [SerializeField] protected ArenaPlayerManager playerManager;
        [SerializeField] protected AGameController gameController;
        protected IGameData gameData;

        protected virtual void OnDestroy()
        {
            Dispose();
        }

        public NetworkManager GetNetworkManager()
        {
            return networkManager;
        }

        protected virtual void Initialize()
        {
            // The validator and event are hooked before the authenticator is set on the server
            // manager, since incoming token broadcasts are routed to ValidateToken.
            roomAuthenticator.TokenValidator = this;
            roomAuthenticator.OnUserAuthenticated += OnUserAuthenticated;
            ArenaNetworkEventManager.networkEventDispatcher.RegisterListener(NetworkEventID.NetworkPlayerDisconnect, OnPlayerDisconnect);
            networkManager.ServerManager.SetAuthenticator(roomAuthenticator);
            InitializeAsServer();
        }

        protected virtual void InitializeAsServer()
        {
            // Keys are lowercased, so "-Game_ID" still matches "-game_id"; a missing -game_id
            // leaves a null text that Convert.ToInt32 turns into 0.
            Dictionary<string, string> args = GetCommandLineArgs();
            args.TryGetValue("-game_id", out string gameIdText);
            args.TryGetValue("-port", out string serverPortText);
            args.TryGetValue("-host", out string host);

            int gameId = Convert.ToInt32(gameIdText);
            // Without -port the server uses 8001; the ushort cast wraps larger values, so 70000
            // becomes 4464.
            int serverPort = serverPortText == null ? 8001 : Convert.ToInt32(serverPortText);
            StartRoom(gameId, host ?? "127.0.0.1", (ushort)serverPort);
        }

        private Dictionary<string, string> GetCommandLineArgs()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            string[] mArgs = System.Environment.GetCommandLineArgs();

            Debug.Log(string.Join(", ", mArgs));

            // Each token starting with "-" becomes a key whose value is the next token unless that
            // is also a flag, so "app -port 9000 -batchmode" gives {-port: 9000, -batchmode:
            // null}. Values are lowercased too, and a repeated flag makes Dictionary.Add throw.
            for (int i = 0; i < mArgs.Length; i++)
            {
                string arg = mArgs[i].ToLower();
                if (arg.StartsWith("-"))
                {
                    string value = i < mArgs.Length - 1 ? mArgs[i + 1].ToLower() : null;
                    value = value?.StartsWith("-") == true ? null : value;

                    args.Add(arg, value);
                }
            }
            return args;
        }

        protected virtual void Dispose()
        {
            roomAuthenticator.TokenValidator = null;
            roomAuthenticator.OnUserAuthenticated -= OnUserAuthenticated;
            ArenaNetworkEventManager.networkEventDispatcher.RemoveListener(NetworkEventID.NetworkPlayerDisconnect, OnPlayerDisconnect);
            networkManager.ServerManager.StopConnection(true);
        }

        protected virtual void OnUserAuthenticated(FishNet.Connection.NetworkConnection connection, bool authenticated, int userId)
        {
            if (!IsServer) return;
            if (!authenticated) return;

            ArenaNetworkPlayer player;

            // A user id already in the room is treated as a replacement: the old player is
            // removed, reported as left and kicked before the new connection gets a player.
            if (playerManager.CheckExistPlayer(userId))
            {
                ArenaNetworkPlayer existingPlayer = playerManager.GetPlayer(userId);
                playerManager.RemovePlayer(userId);
                gameController.OnPlayerLeft(existingPlayer);
                if (existingPlayer != null) existingPlayer.Kick();
            }
            player = playerManager.SpawnPlayerFor(connection).GetComponent<ArenaNetworkPlayer>();
            // The id is set before the player is stored and announced, so the manager key, the RPC
            // to the client and OnPlayerJoin all see the same id.
            player.SetPlayerId(userId);
            playerManager.AddPlayer(userId, player);
            gameController.OnPlayerJoin(player);
        }

        protected virtual void OnPlayerDisconnect(object obj)
        {
            ArenaNetworkPlayer player = (ArenaNetworkPlayer)obj;
            if (player == null) return;
            // Players not found in the manager are ignored, so only registered players are
            // reported to the game controller and removed.
            if (playerManager.CheckExistPlayer(player.PlayerID))
            {
                gameController.OnPlayerLeft(player);
                playerManager.RemovePlayer(player.PlayerID);
            }
        }

        protected virtual async Task PrepareRoom()
        {
            // Waits for the graphic loader singleton to appear, then registers it so later
            // IGraphicLoader lookups resolve; both the server and client paths start this way.
            if(GraphicLoader.Instance == null)
            {
                await UniTask.WaitUntil(() => GraphicLoader.Instance != null);
            }
            ArenaServiceLocator.Register<IGraphicLoader>(GraphicLoader.Instance);
        }

        public virtual async void StartRoom(int gameId, string host = "127.0.0.1", ushort port = 8001)
        {
            await PrepareRoom();

            networkManager.gameObject.SetActive(true);
            networkManager.TransportManager.Transport.SetServerBindAddress(host, FishNet.Transporting.IPAddressType.IPv4);
            networkManager.ServerManager.StartConnection(port);
            var transport = networkManager.TransportManager.Transport;
            Debug.Log(string.Format("start room: {0} {1}", transport.GetServerBindAddress(FishNet.Transporting.IPAddressType.IPv4), transport.GetPort()));
            // StartConnection only begins startup, so the game loop waits until the server reports
            // Started.
            await UniTask.WaitUntil(() => networkManager.ServerManager.Started);
            IGameResult gameResult = await GameLoop(gameId);
            StopRoom();
            // GameReturn becomes the process exit code.
            Application.Quit(gameResult.GameReturn);
        }

        public virtual void StopRoom()
        {
            Dispose();
        }

        public virtual void DisconnectFromRoom()
        {
            networkManager.ClientManager.StopConnection();
        }

        public virtual async void ConnectToRoom(string accessToken, string host = "127.0.0.1", ushort port = 8001)
        {
            await PrepareRoom();
            roomAuthenticator.SetAuthToken(accessToken);

            networkManager.gameObject.SetActive(true);
            bool connected = networkManager.ClientManager.StartConnection(host, port);
            Debug.Log(string.Format("connection join: {0}", connected));
        }

        public virtual async Task<AuthenticatorExecuteResult> ValidateToken(string token)
        {
            // A null user id from the sign-in service maps to -1, which fails validation.
            int userId = await Backend.SignInService.GetUserIdAsync(token) ?? -1;
            bool result = userId != -1;
            // The reply is held until gameData is set, so clients that connect early stay
            // unauthenticated until the room has its game data.
            await UniTask.WaitUntil(() => gameData != null);
            return new AuthenticatorExecuteResult(result, userId);
        }

        public override void Awake()
        {
            Initialize();
            base.Awake();
        }
    }

    public struct AuthenticatorExecuteResult
    {
        public bool result;
        public int userId;

        public AuthenticatorExecuteResult(bool result, int userId)
        {
            this.result = result;
            this.userId = userId;
        }
    }
}
