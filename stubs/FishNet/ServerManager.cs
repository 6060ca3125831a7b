// Stand-in for FishNet 3.x ServerManager: listens on a port of this process, authenticates, broadcasts, spawns.
using FishNet.Authenticating;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Logging;
using FishNet.Object;
using FishNet.Transporting;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FishNet.Managing.Logging
{
    public enum LoggingType : byte { Off = 0, Common = 3 }
}

namespace FishNet.Managing.Server
{
    public enum KickReason : short { Unset = 0, ExploitAttempt = 1 }

    public sealed class ServerManager
    {
        internal readonly List<NetworkConnection> Clients = new();
        private readonly NetworkManager networkManager;
        private readonly Dictionary<Type, (Delegate handler, bool requireAuthentication)> handlers = new();
        private readonly List<(GameObject go, NetworkConnection owner)> spawned = new();
        private Authenticator authenticator;
        private ushort port;
        private int nextClientId;

        internal ServerManager(NetworkManager networkManager)
        {
            this.networkManager = networkManager;
        }

        public bool Started { get; private set; }
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        public void SetAuthenticator(Authenticator value)
        {
            authenticator = value;
            if (networkManager.Initialized) InitializeAuthenticator();
        }

        internal void InitializeAuthenticator()
        {
            if (authenticator == null || authenticator.Initialized) return;
            authenticator.InitializeOnce(networkManager);
            authenticator.OnAuthenticationResult += OnAuthenticationResult;
        }

        private void OnAuthenticationResult(NetworkConnection conn, bool passed)
        {
            if (!conn.IsActive) return;
            if (!passed)
            {
                conn.Disconnect(false);
                return;
            }
            conn.Authenticated = true;
            conn.Client.Connection = conn;
        }

        public bool StartConnection(ushort port)
        {
            if (Started) return false;
            if (Net.Servers.TryGetValue(port, out ServerManager other) && other.Started && other.networkManager != null)
            {
                Debug.LogError($"Server could not start: port {port} is in use.");
                return false;
            }
            networkManager.TransportManager.Transport?.SetPort(port);
            this.port = port;
            Net.Servers[port] = this;
            Started = true;
            return true;
        }

        /// <summary>
        /// sendDisconnectMessage is ignored in this stub, and each client is dropped the same way
        /// either way.
        /// </summary>
        public bool StopConnection(bool sendDisconnectMessage)
        {
            if (!Started) return false;
            foreach (NetworkConnection conn in Clients.ToArray()) Drop(conn);
            Net.Servers.Remove(port);
            Started = false;
            return true;
        }

        internal void Accept(ClientManager client)
        {
            NetworkConnection conn = new NetworkConnection(nextClientId++, this, client);
            Clients.Add(conn);
            client.Connected(conn);
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs { ConnectionState = RemoteConnectionState.Started });
            if (authenticator == null) OnAuthenticationResult(conn, true);
        }

        internal void Drop(NetworkConnection conn)
        {
            if (!Clients.Contains(conn)) return;
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs { ConnectionState = RemoteConnectionState.Stopped });
            Clients.Remove(conn);
            foreach (var s in spawned.ToArray())
            {
                if (ReferenceEquals(s.owner, conn)) Despawn(s.go);
            }
            Net.Post(() => conn.Client.Lost(conn));
        }

        public void RegisterBroadcast<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : struct, IBroadcast
        {
            handlers.TryGetValue(typeof(T), out var old);
            handlers[typeof(T)] = (Delegate.Combine(old.handler, handler), requireAuthentication);
        }

        internal void Receive<T>(NetworkConnection conn, T message)
        {
            if (!handlers.TryGetValue(typeof(T), out var entry)) return;
            if (entry.requireAuthentication && !conn.Authenticated)
            {
                conn.Kick(KickReason.ExploitAttempt, LoggingType.Common, $"Client {conn.ClientId} sent {typeof(T).Name} unauthenticated.");
                return;
            }
            ((Action<NetworkConnection, T>)entry.handler)(conn, message);
        }

        public void Broadcast<T>(NetworkConnection connection, T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!Started || connection?.Server != this || requireAuthenticated && !connection.Authenticated)
            {
                Debug.LogWarning($"Cannot send {typeof(T).Name} to client {connection?.ClientId}.");
                return;
            }
            Net.Post(() => { if (connection.IsActive) connection.Client.Receive(message); });
        }

        /// <summary>
        /// This stub accepts any GameObject, not only one with a NetworkObject. It calls
        /// OnStartClient on every NetworkBehaviour beneath it at once, on the server's side, and
        /// has no OnStartServer. FishNet spawns through the object's NetworkObject and starts
        /// server and client callbacks separately.
        /// </summary>
        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            if (!Started)
            {
                Debug.LogWarning($"Cannot spawn {go.name}: the server is not started.");
                return;
            }
            spawned.RemoveAll(s => s.go == null);
            spawned.Add((go, ownerConnection));
            NetworkBehaviour[] behaviours = go.GetComponentsInChildren<NetworkBehaviour>(true);
            foreach (NetworkBehaviour nb in behaviours)
            {
                nb.NetworkManager = networkManager;
                nb.Owner = ownerConnection ?? NetworkConnection.Empty;
            }
            foreach (NetworkBehaviour nb in behaviours) nb.OnStartClient();
        }

        public void Despawn(GameObject go)
        {
            spawned.RemoveAll(s => s.go == go);
            UnityEngine.Object.Destroy(go);
        }
    }
}
