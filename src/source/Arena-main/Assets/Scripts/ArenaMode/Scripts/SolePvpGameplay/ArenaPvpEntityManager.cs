/*
 * Networked registry of arena entities and of which hero belongs to which user id. The entity list
 * ignores nulls and duplicates, and a reverse lookup scans the hero map. A client pulls the
 * server's map with SyncData, which asks the server by RPC and gets the pairs back as two parallel
 * lists by target RPC. It then replaces its local map and runs the stored callback once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArenaMode.CoreGameplay;
using FishNet.Connection;
using FishNet.Object;

namespace ArenaMode.SolePvpGameplay
{
    public class ArenaPvpEntityManager : NetworkBehaviour
    {
        private readonly List<IArenaEntity> entities = new List<IArenaEntity>();
        private readonly Dictionary<int, ArenaHero> userHeroes = new Dictionary<int, ArenaHero>();
        private Action onSynced;

        public IReadOnlyDictionary<int, ArenaHero> UserHeroes => userHeroes;

        public List<IArenaEntity> GetEntities()
        {
            // Returns the live list, not a copy, so changes made by callers alter the registry.
            return entities;
        }

        public void AddEntity(IArenaEntity entity)
        {
            if (entity != null && !entities.Contains(entity)) entities.Add(entity);
        }

        public void RemoveEntity(IArenaEntity entity)
        {
            entities.Remove(entity);
        }

        public void SetUserHero(int userId, ArenaHero hero)
        {
            userHeroes[userId] = hero;
        }

        public ArenaHero GetUserHero(int userId)
        {
            return userHeroes.TryGetValue(userId, out ArenaHero hero) ? hero : null;
        }

        public int GetPlayerId(ArenaHero hero)
        {
            foreach (var pair in userHeroes)
            {
                if (pair.Value == hero) return pair.Key;
            }
            // -1 means no user has this hero; if one hero is set for two users, the first in
            // dictionary order wins.
            return -1;
        }

        public void SyncData(NetworkConnection connection, Action onDone)
        {
            // A second SyncData before the reply overwrites the callback, so only the latest one
            // runs.
            onSynced = onDone;
            ServerRpcRequestSync(connection);
        }

        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcRequestSync(NetworkConnection connection)
        {
            TargetRpcSync(connection, userHeroes.Keys.ToList(), userHeroes.Values.ToList());
        }

        [TargetRpc]
        private void TargetRpcSync(NetworkConnection connection, List<int> userIds, List<ArenaHero> heroes)
        {
            userHeroes.Clear();
            for (int i = 0; i < userIds.Count; i++)
            {
                userHeroes[userIds[i]] = heroes[i];
            }

            Action done = onSynced;
            onSynced = null;
            done?.Invoke();
        }
    }
}
