/*
 * Contracts for arena objects, layered from IArenaEntity through attackable entities and
 * characters to heroes. Further interfaces cover projectiles, buffs, visual effects, map props and
 * collider helpers. ArenaEntity, ArenaCharacter and ArenaHero implement the first four levels, and
 * ArenaBuff implements IArenaBuff.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArenaMode.CoreGameplay;
using UnityEngine;

namespace ArenaMode
{
    public interface IArenaEntity
    {
        AEntityTransform Transform { get; }
        AEntityCollider EntityCollider { get; }
        bool IsActivated { get; }
        bool ShouldRemoved { get; }
        /// <summary>
        /// ArenaEntity.Remove sets IsRemoved and clears IsActivated.
        /// </summary>
        bool IsRemoved { get; }
        void SetActivated(bool value);
        void Initialize(Vector3 position, Quaternion rotation);
        void Refresh(float deltaTime);
        void LateRefresh(float deltaTime);
        void Remove();
    }

    public interface IArenaAttackableEntity : IArenaEntity
    {
        /// <summary>
        /// ArenaCharacter raises this with the full damage, including any part absorbed by virtual
        /// HP.
        /// </summary>
        event Action<IArenaAttackableEntity, float> onUnitTakeDamage;
        bool CanTakeDamage();
        /// <summary>
        /// BurnBuff passes its per-tick damage through this before posting it.
        /// </summary>
        float ReduceDamage(float inputDamage);
        void TakeDamage(TakeDamageData data);
        /// <summary>
        /// ArenaCharacter's CanTakeDamage returns false once the character is dead or removed.
        /// </summary>
        bool IsDead();
        Task<bool> IsDeadAsync();
    }

    public interface IArenaCharacter : IArenaAttackableEntity
    {
        CharacterStats Stats { get; }
        CharacterAttributes Attributes { get; }
        /// <summary>
        /// ArenaHero interrupts the stored spell when another cast needs it to stop, and on death.
        /// </summary>
        void SetCastingSpell(IArenaSpell spell);
        void TriggerAnimator(string triggerName);
        void SetFloatAnimator(string floatName, float value);
        void SetRotation(Quaternion rotation);
        float GetAttackDamage();
        void SetObjectLayer(int layer);
        void StopMovement();
        /// <summary>
        /// Status modifiers are counted, so each add needs a matching remove.
        /// </summary>
        void AddStatusModifier(string status);
        void RemoveStatusModifier(string status);
    }

    public interface IArenaHero : IArenaCharacter
    {
        // Spells[i] is cast by CastSpell(i, ...); the normal attack is apart.
        IReadOnlyList<IArenaSpell> Spells { get; }
        string CharacterId { get; }
        IArenaSpell GetNormalAttackSpell();
        /// <summary>
        /// ArenaHero counts the seconds down in Refresh. While time remains, a live target takes
        /// priority over the stored direction.
        /// </summary>
        void FaceToEntityForAWhile(IArenaEntity target, float seconds);
        void FaceToDirectionForAWhile(Vector3 direction, float seconds);
    }

    public interface IArenaProjectile : IArenaEntity
    {
        event Action<IArenaProjectile> onDie;
        void LoadProjectileData(IProjectileData data);
        // milliseconds, -1 = no limit
        void SetCurrentLifeTime(float lifeTime);
        // world units per second
        void SetCurrentSpeed(float speed);
    }

    public interface IArenaBuff
    {
        // server: applies the buff described by buffData to takeBuffData.target
        void Apply(IArenaBuffData buffData, TakeBuffData takeBuffData);
    }

    public interface IArenaVfxHandler
    {
        // milliseconds left, > 0 while shown
        float CurrentLifeTime { get; }
        // lifeTime in ms (<= 0: until Hide); follows owner if not null
        void Play(float lifeTime, IArenaEntity owner);
        void Hide();
    }

    public interface IDynamicMapProp : IArenaEntity
    {
        void LoadMapPropData(IMapPropData data);
    }
}

namespace ArenaMode.CoreGameplay
{
    public interface IStaticMapProp : IArenaEntity
    {
        bool PreventBulletGoThrough { get; }
    }

    public interface IEntityColliderDetector
    {
        event Action<Collider, IEntityColliderDetector> onTriggerEnter;
        event Action<Collider, IEntityColliderDetector> onTriggerStay;
        event Action<Collider, IEntityColliderDetector> onTriggerExit;
        GameObject GetActor();
        /// <summary>
        /// ArenaCharacter.SetObjectLayer moves this collider's object to the character's layer.
        /// </summary>
        Collider GetCollider();
        void CreateCollider(IColliderSize colliderSize);
    }

    public interface IColliderSize
    {
        Vector3 Center { get; }
        // a sphere when Radius > 0, else a box of Size
        float Radius { get; }
        Vector3 Size { get; }
    }
}
