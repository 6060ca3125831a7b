// Stand-in for FishNet 3.x ClientManager: reaches a server of this process by port; broadcasts; ping/pong for the TimeManager.
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Transporting;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FishNet.Managing.Client
{
    public sealed class ClientManager
    {
        public NetworkConnection Connection = NetworkConnection.Empty;
        private readonly NetworkManager networkManager;
        private readonly Dictionary<Type, Delegate> handlers = new();
        private LocalConnectionState state;
        private NetworkConnection conn;
        private float nextPing;

        internal ClientManager(NetworkManager networkManager)
        {
            this.networkManager = networkManager;
        }

        public bool Started => state == LocalConnectionState.Started;
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        private void SetState(LocalConnectionState value)
        {
            state = value;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs { ConnectionState = value });
        }

        /// <summary>
        /// This stub ignores the address and only looks for a started server of this process on the
        /// given port, falling back to Stopped if there is none; FishNet passes both address and
        /// port to its transport.
        /// </summary>
        public bool StartConnection(string address, ushort port)
        {
            if (state != LocalConnectionState.Stopped) return false;
            networkManager.TransportManager.Transport?.SetPort(port);
            SetState(LocalConnectionState.Starting);
            Net.Post(() =>
            {
                if (state != LocalConnectionState.Starting) return;
                if (Net.Servers.TryGetValue(port, out var server) && server.Started) server.Accept(this);
                else SetState(LocalConnectionState.Stopped);
            });
            return true;
        }

        public bool StopConnection()
        {
            if (state == LocalConnectionState.Stopped) return false;
            NetworkConnection old = conn;
            SetState(LocalConnectionState.Stopping);
            Lost(old);
            if (old != null) Net.Post(() => old.Server.Drop(old));
            return true;
        }

        internal void Connected(NetworkConnection value)
        {
            conn = value;
            nextPing = Time.time;
            SetState(LocalConnectionState.Started);
            Ping(value);
        }

        internal void Lost(NetworkConnection value)
        {
            if (!ReferenceEquals(conn, value) || state == LocalConnectionState.Stopped) return;
            conn = null;
            Connection = NetworkConnection.Empty;
            SetState(LocalConnectionState.Stopped);
        }

        private void Ping(NetworkConnection value)
        {
            if (!ReferenceEquals(conn, value)) return;
            if (Time.time >= nextPing)
            {
                float sent = Time.time;
                nextPing = sent + 1f;
                Net.Post(() => { if (value.IsActive) Net.Post(() => Pong(value, sent)); });
            }
            Net.Post(() => Ping(value));
        }

        private void Pong(NetworkConnection value, float sent)
        {
            if (ReferenceEquals(conn, value)) networkManager.TimeManager.RoundTripTime = (long)Math.Round((Time.time - sent) * 1000f);
        }

        public void RegisterBroadcast<T>(Action<T> handler) where T : struct, IBroadcast
        {
            handlers.TryGetValue(typeof(T), out Delegate old);
            handlers[typeof(T)] = Delegate.Combine(old, handler);
        }

        internal void Receive<T>(T message)
        {
            if (handlers.TryGetValue(typeof(T), out Delegate handler)) ((Action<T>)handler)(message);
        }

        public void Broadcast<T>(T message, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            NetworkConnection target = conn;
            if (!Started)
            {
                Debug.LogWarning($"Cannot send {typeof(T).Name}: the client is not started.");
                return;
            }
            Net.Post(() => { if (target.IsActive) target.Server.Receive(target, message); });
        }
    }
}
