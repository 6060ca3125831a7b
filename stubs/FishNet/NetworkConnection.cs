// Stand-in for FishNet 3.x NetworkConnection: one object per client, shared by its client and server side in this process.
using FishNet.Managing.Client;
using FishNet.Managing.Logging;
using FishNet.Managing.Server;
using System;
using UnityEngine;

namespace FishNet.Connection
{
    public class NetworkConnection : IEquatable<NetworkConnection>
    {
        internal static readonly NetworkConnection Empty = new NetworkConnection(-1, null, null);
        internal readonly ServerManager Server;
        internal readonly ClientManager Client;

        internal NetworkConnection(int clientId, ServerManager server, ClientManager client)
        {
            ClientId = clientId;
            Server = server;
            Client = client;
        }

        public int ClientId { get; }
        public bool Authenticated { get; internal set; }
        internal bool IsActive => Server != null && Server.Clients.Contains(this);

        public void Disconnect(bool immediately)
        {
            if (!IsActive)
            {
                Debug.LogWarning($"Connection {ClientId} is not active.");
                return;
            }
            if (immediately) Server.Drop(this);
            else Net.Post(() => Server.Drop(this));
        }

        public void Kick(KickReason kickReason, LoggingType loggingType = LoggingType.Common, string log = "")
        {
            if (!string.IsNullOrEmpty(log) && loggingType != LoggingType.Off) Debug.Log(log);
            // kickReason goes unused here, unlike FishNet, which hands it to the server manager's
            // client kick event.
            Server?.Drop(this);
        }

        public bool Equals(NetworkConnection other) => other is not null && ClientId >= 0 && ClientId == other.ClientId;
        public override bool Equals(object obj) => Equals(obj as NetworkConnection);
        public override int GetHashCode() => ClientId;
        public static bool operator ==(NetworkConnection a, NetworkConnection b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(NetworkConnection a, NetworkConnection b) => !(a == b);
    }
}
