// Stand-in for FishNet 3.x NetworkManager, InstanceFinder, TimeManager and transport: an in-process host, messages move once a frame.
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Managing.Transporting;
using FishNet.Transporting;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => Managing.NetworkManager.Instances.Find(n => n != null);
        public static TimeManager TimeManager => NetworkManager?.TimeManager;
    }

    internal static class Net
    {
        internal static readonly Dictionary<ushort, ServerManager> Servers = new();
        private static List<Action> queue = new();

        internal static void Post(Action message)
        {
            EngineLoop.BeforeUpdate -= Pump;
            EngineLoop.BeforeUpdate += Pump;
            queue.Add(message);
        }

        private static void Pump()
        {
            List<Action> due = queue;
            queue = new();
            foreach (Action message in due)
            {
                try { message(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace FishNet.Managing
{
    public sealed class NetworkManager : MonoBehaviour
    {
        internal static readonly List<NetworkManager> Instances = new();
        private ServerManager serverManager;
        private ClientManager clientManager;
        private TransportManager transportManager;
        private TimeManager timeManager;

        public ServerManager ServerManager => serverManager ??= new ServerManager(this);
        public ClientManager ClientManager => clientManager ??= new ClientManager(this);
        public TransportManager TransportManager => transportManager ??= new TransportManager();
        public TimeManager TimeManager => timeManager ??= new TimeManager();
        public bool IsServer => ServerManager.Started;
        internal bool Initialized { get; private set; }

        public NetworkManager()
        {
            Instances.Add(this);
        }

        private void Awake()
        {
            if (TransportManager.Transport == null) TransportManager.Transport = gameObject.AddComponent<Tugboat>();
            Initialized = true;
            ServerManager.InitializeAuthenticator();
        }

        private void OnDestroy()
        {
            Instances.Remove(this);
            ServerManager.StopConnection(false);
            ClientManager.StopConnection();
        }

        public void Log(string value) => Debug.Log(value);
    }
}

namespace FishNet.Managing.Timing
{
    public sealed class TimeManager
    {
        public long RoundTripTime { get; internal set; }
        /// <summary>
        /// TickDelta here follows the frame time, while FishNet's is one divided by its tick rate.
        /// </summary>
        public double TickDelta => EngineLoop.FrameTime;
    }
}

namespace FishNet.Managing.Transporting
{
    public sealed class TransportManager
    {
        public Transport Transport;
    }
}

namespace FishNet.Transporting
{
    public enum LocalConnectionState : byte { Stopped = 0, Starting = 1, Started = 2, Stopping = 3 }
    public enum RemoteConnectionState : byte { Stopped = 0, Started = 2 }
    public enum IPAddressType : byte { IPv4 = 0 }
    public enum Channel : byte { Reliable = 0 }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
    }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
    }

    public abstract class Transport : MonoBehaviour
    {
        [SerializeField] private string bindAddress = string.Empty;
        [SerializeField] private ushort port = 7770;

        public virtual void SetServerBindAddress(string address, IPAddressType addressType) => bindAddress = address;
        public virtual string GetServerBindAddress(IPAddressType addressType) => bindAddress;
        public virtual void SetPort(ushort value) => port = value;
        public virtual ushort GetPort() => port;
    }

    public class Tugboat : Transport { }
}
