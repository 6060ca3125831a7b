/*
 * Keeps a map from user id to player, spawns network players for connections and reports
 * disconnects. When a remote connection stops, it posts NetworkPlayerDisconnect with the
 * registered player that connection owned. SyncData lets a client replace its map with the
 * server's. The client calls a server RPC, the server replies by target RPC, and the stored
 * callback then runs once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace ArenaMode
{
    public class ArenaPlayerManager : NetworkBehaviour
    {
        [SerializeField] private string playerPrefabPath = "Prefabs/ArenaNetworkPlayer";
        private readonly Dictionary<int, ArenaNetworkPlayer> players = new Dictionary<int, ArenaNetworkPlayer>();
        private ServerManager serverManager;
        /// <summary>
        /// Holds one pending SyncData callback; calling SyncData again before the reply replaces
        /// it.
        /// </summary>
        private Action onSynced;

        private void Start()
        {
            serverManager = NetworkManager.ServerManager;
            serverManager.OnRemoteConnectionState += OnRemoteConnectionState;
        }

        private void OnDestroy()
        {
            if (serverManager != null) serverManager.OnRemoteConnectionState -= OnRemoteConnectionState;
        }

        private void OnRemoteConnectionState(NetworkConnection connection, RemoteConnectionStateArgs args)
        {
            // Only the Stopped state counts; other connection states are ignored.
            if (args.ConnectionState != RemoteConnectionState.Stopped) return;

            // a player replaced by a new login is no longer registered and has already left
            ArenaNetworkPlayer player = players.Values.FirstOrDefault(p => p != null && p.Owner == connection);
            if (player != null)
            {
                ArenaNetworkEventManager.networkEventDispatcher.PostEvent(NetworkEventID.NetworkPlayerDisconnect, player);
            }
        }

        public GameObject SpawnPlayerFor(NetworkConnection connection)
        {
            // The path is relative to a Resources folder, and the new instance is spawned with
            // this connection as owner.
            GameObject player = Instantiate(Resources.Load<GameObject>(playerPrefabPath));
            NetworkManager.ServerManager.Spawn(player, connection);
            return player;
        }

        public bool CheckExistPlayer(int userId)
        {
            return players.ContainsKey(userId);
        }

        public ArenaNetworkPlayer GetPlayer(int userId)
        {
            return players.TryGetValue(userId, out ArenaNetworkPlayer player) ? player : null;
        }

        public void RemovePlayer(int userId)
        {
            players.Remove(userId);
        }

        public void AddPlayer(int userId, ArenaNetworkPlayer player)
        {
            // Overwrites any player already stored for this user id.
            players[userId] = player;
        }

        public IEnumerable<ArenaNetworkPlayer> GetCurrentPlayers()
        {
            // Returns a live view of the map's values, so later adds and removes show through it.
            return players.Values;
        }

        public void SyncData(NetworkConnection connection, Action onDone)
        {
            onSynced = onDone;
            ServerRpcRequestSync(connection);
        }

        /// <summary>
        /// RequireOwnership false lets any client call it, not only the object's owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcRequestSync(NetworkConnection connection)
        {
            // Keys and values go as two lists. A Dictionary lists both in the same order, so index
            // i pairs them.
            TargetRpcSync(connection, players.Keys.ToList(), players.Values.ToList());
        }

        [TargetRpc]
        private void TargetRpcSync(NetworkConnection connection, List<int> userIds, List<ArenaNetworkPlayer> syncedPlayers)
        {
            players.Clear();
            for (int i = 0; i < userIds.Count; i++)
            {
                players[userIds[i]] = syncedPlayers[i];
            }

            Action done = onSynced;
            onSynced = null;
            done?.Invoke();
        }
    }
}
