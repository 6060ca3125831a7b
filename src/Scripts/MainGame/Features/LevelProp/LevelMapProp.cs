/*
 * Defines map props configured from map data and a destructible crate built on them. LevelMapProp
 * copies the bullet-blocking flag and an optional round collider size from its data.
 * LevelCrateProp also takes its max HP from the data and loses HP on each hit that is not missed.
 * It mirrors HP to clients through an observers RPC, and when HP reaches 0 it posts a
 * CreatePowerUp event for its power-up id, if it has one, at its own position and removes itself.
 */
using System;
using System.Threading.Tasks;
using ArenaMode.CoreGameplay.Map;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay.Map
{
    public class LevelMapProp : ArenaEntity, IStaticMapProp, IDynamicMapProp
    {
        [SerializeField] protected bool preventBulletGoThrough = true;
        protected IMapPropData mapPropData;

        public bool PreventBulletGoThrough => preventBulletGoThrough;

        public virtual void LoadMapPropData(IMapPropData data)
        {
            mapPropData = data;
            preventBulletGoThrough = data.PreventBulletGoThrough;
            // Only a positive radius replaces the collider, with a sphere; otherwise the prefab's
            // collider stays.
            if (data.Radius > 0f && entityCollider != null) entityCollider.SetColliderSize(new ColliderSize { radius = data.Radius });
        }
    }
}

namespace ArenaMode.CoreGameplay
{
    public class LevelCrateProp : LevelMapProp, IArenaAttackableEntity
    {
        [SerializeField] private float maxHp = 1000f;

        public float MaxHP => maxHp;
        public float CurrentHP { get; private set; }

        public event Action onHpChange;
        public event Action<IArenaAttackableEntity, float> onUnitTakeDamage;

        public override void Awake()
        {
            base.Awake();
            // Starts full from the serialized value; LoadMapPropData later overwrites both max and
            // current HP.
            CurrentHP = maxHp;
        }

        public override void LoadMapPropData(IMapPropData data)
        {
            base.LoadMapPropData(data);
            maxHp = data.MaxHP;
            SetHp(maxHp);
        }

        public bool CanTakeDamage()
        {
            return !IsRemoved && CurrentHP > 0f;
        }

        public float ReduceDamage(float inputDamage)
        {
            return inputDamage;
        }

        public void TakeDamage(TakeDamageData data)
        {
            // Missed hits, and hits on a removed crate or one already at 0 HP, change nothing.
            if (!CanTakeDamage() || data.isMissed) return;
            SetHp(CurrentHP - data.damage);
            onUnitTakeDamage?.Invoke(this, data.damage);
            if (CurrentHP > 0f) return;
            // The power-up is posted with the crate's position before Remove runs; a null or empty
            // id posts nothing.
            if (!string.IsNullOrEmpty(mapPropData?.PowerUpId))
            {
                CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.CreatePowerUp,
                    new CreatePowerUpEventData(mapPropData.PowerUpId, Transform.Position));
            }
            Remove();
        }

        private void SetHp(float hp)
        {
            CurrentHP = Mathf.Max(0f, hp);
            onHpChange?.Invoke();
            ClientRpcSetHp(CurrentHP, maxHp);
        }

        [ObserversRpc]
        private void ClientRpcSetHp(float hp, float max)
        {
            // The server already set these values in SetHp, so it skips its own copy of the call.
            if (IsServer) return;
            maxHp = max;
            CurrentHP = hp;
            onHpChange?.Invoke();
        }

        public bool IsDead()
        {
            return CurrentHP <= 0f;
        }

        public Task<bool> IsDeadAsync()
        {
            // Completes at once with the synchronous result.
            return Task.FromResult(IsDead());
        }
    }
}
