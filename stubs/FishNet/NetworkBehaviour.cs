// Stand-in for FishNet 3.x NetworkBehaviour, RPC/SyncVar marker attributes, Authenticator and IBroadcast.
using FishNet.Connection;
using FishNet.Managing;
using System;
using UnityEngine;

namespace FishNet.Object
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkManager networkManager;

        public NetworkManager NetworkManager
        {
            get => networkManager != null ? networkManager : InstanceFinder.NetworkManager;
            internal set => networkManager = value;
        }
        public NetworkConnection Owner { get; internal set; } = NetworkConnection.Empty;
        public NetworkConnection LocalConnection => NetworkManager?.ClientManager.Connection ?? NetworkConnection.Empty;
        public bool IsServer => NetworkManager?.IsServer == true;
        public bool IsClient => NetworkManager is { } nm && nm.ClientManager.Started && nm.ClientManager.Connection.Authenticated;
        public bool IsOwner => IsClient && Owner == LocalConnection;

        public virtual void Awake() { }
        public virtual void OnStartClient() { }
    }

    /// <summary>
    /// In this stub the RPC attributes are plain markers, so calling a marked method just runs it
    /// locally; FishNet's code generation turns such calls into network messages.
    /// </summary>
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public sealed class ObserversRpcAttribute : Attribute { }
    public sealed class TargetRpcAttribute : Attribute { }
    public sealed class ServerAttribute : Attribute { }
}

namespace FishNet.Object.Synchronizing
{
    public sealed class SyncVarAttribute : Attribute { }
}

namespace FishNet.Authenticating
{
    public abstract class Authenticator : MonoBehaviour
    {
        public bool Initialized { get; private set; }
        protected NetworkManager NetworkManager { get; private set; }
        public abstract event Action<NetworkConnection, bool> OnAuthenticationResult;

        public virtual void InitializeOnce(NetworkManager networkManager)
        {
            NetworkManager = networkManager;
            Initialized = true;
        }
    }
}

namespace FishNet.Broadcast
{
    public interface IBroadcast { }
}
