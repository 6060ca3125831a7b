/*
 * Defines the networked match controller that the room drives: it starts a match from game data
 * and resolves to a result, reacts to players joining and leaving, and creates or queries arena
 * entities by controller name. Awake claims the static Instance and registers listeners, and
 * OnDestroy releases Instance only if it still points here and then removes listeners. IsEnd is
 * raised through SetGameEnd and is read by the client entry to stop reconnect attempts once the
 * match is over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode
{
    public abstract class AGameController : NetworkBehaviour
    {
        public abstract Task<IGameResult> StartGame(IGameData gameData);
        public abstract void ForceStop();
        public abstract int GetCurrentState();
        public abstract void OnPlayerJoin(ArenaNetworkPlayer player);
        public abstract void OnPlayerLeft(ArenaNetworkPlayer player);
        public abstract void AddEntityToManager(IArenaEntity arenaEntity);
        public abstract IArenaSpell CreateSpell(string spellController);
        public abstract IArenaCharacter CreateCharacter(string characterController, Vector3 position, Quaternion rotation);
        public abstract IEquipment CreateEquipment(string equipmentController, Vector3 position, Quaternion rotation);
        public abstract IArenaProjectile CreateProjectile(string projectileController, Vector3 position, Quaternion rotation);
        public abstract IArenaBuff CreateBuff(string buffController);
        public abstract IDynamicMapProp CreateMapProp(string propController, Vector3 position, Quaternion rotation);
        public abstract IArenaVfxHandler CreateVfx(string vfxController, bool useNetwork, Vector3 position, Quaternion rotation);

        public abstract IArenaEntity FindNearestEntity(Vector3 position, Predicate<IArenaEntity> predicate);
        public abstract IEnumerable<IArenaEntity> FilterEntity(Predicate<IArenaEntity> predicate);
        public abstract ISpellIndicator CreateSpellIndicator(string indicatorPath);

        public static AGameController Instance { get; protected set; }
        public bool IsEnd { get; protected set; }
        public ArenaNetworkPlayer LocalPlayer { get; protected set; }

        protected virtual void OnDestroy()
        {
            // Clearing only when this is the current instance keeps a destroyed duplicate from
            // wiping the live singleton.
            if (Instance == this) Instance = null;
            RemoveListeners();
        }

        protected virtual void RegisterListeners() { }
        protected virtual void RemoveListeners() { }

        protected void SetGameEnd()
        {
            IsEnd = true;
        }

        public override void Awake()
        {
            // A duplicate destroys its GameObject, but Unity defers the destroy to the end of the
            // frame, so RegisterListeners still runs here and OnDestroy later removes them again.
            if (Instance == null) Instance = this;
            else Destroy(gameObject);

            RegisterListeners();

            base.Awake();
        }
    }
}
