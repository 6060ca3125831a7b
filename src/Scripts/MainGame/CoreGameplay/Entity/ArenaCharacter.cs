/*
 * Server-side character core that keeps stats, HP attributes, counted status flags and a list of
 * buffs. Each Refresh ticks the buffs, then moves and turns the character unless it is dead or
 * locked. Damage drains virtual HP before HP. Reaching zero HP runs Die once, which clears the
 * buffs, disables the collider and notifies clients, listeners and the global gameplay dispatcher.
 * HP changes made on the server are pushed to observers by RPC.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Helper.Math;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class ArenaCharacter : ArenaEntity, IArenaCharacter
    {
        [SerializeField] private CharacterHeadUI headUI;

        private readonly CharacterStats stats = new CharacterStats();
        private readonly CharacterAttributes attributes = new CharacterAttributes();
        private readonly Dictionary<string, int> statuses = new Dictionary<string, int>();
        private readonly List<ArenaBuff> buffs = new List<ArenaBuff>();
        [SyncVar] private bool isDead;
        protected IArenaSpell castingSpell;
        protected bool isMoving;
        protected Vector3 moveDirection;

        public CharacterStats Stats => stats;
        public CharacterAttributes Attributes => attributes;
        public string Name { get; private set; }

        public event Action<IArenaAttackableEntity, float> onUnitTakeDamage;
        public event Action<IArenaEntity, IArenaEntity> onUnitDie;

        public override void Awake()
        {
            base.Awake();
            // Falls back to a child search when the field is not set in the inspector.
            if (headUI == null) headUI = GetComponentInChildren<CharacterHeadUI>();
            attributes.onCurrentHpChanged += OnAttributeChanged;
            attributes.onCurrentVirtualHpChanged += OnAttributeChanged;
        }

        private void OnAttributeChanged(float value)
        {
            // The changed value itself is ignored: both HP values are resent together, and only
            // from the server.
            if (IsServer) ClientRpcSyncAttributes(attributes.CurrentHP, attributes.CurrentVirtualHP);
        }

        [ObserversRpc]
        private void ClientRpcSyncAttributes(float hp, float virtualHp)
        {
            // On a host the server already holds these values, so they are not written back.
            if (IsServer) return;
            attributes.SetCurrentHp(hp);
            attributes.SetCurrentVirtualHp(virtualHp);
        }

        public void SetTeam(ArenaTeam team)
        {
        }

        public void SetName(string characterName)
        {
            Name = characterName;
        }

        public void SetMoving(Vector3 direction)
        {
            moveDirection = direction;
            // A zero vector counts as stopping but leaves the old direction stored.
            isMoving = direction.sqrMagnitude > 0f;
        }

        public void SetStopMoving()
        {
            isMoving = false;
        }

        public void StopMovement()
        {
            isMoving = false;
        }

        public override void Refresh(float deltaTime)
        {
            // Walks backward so that a buff removing itself during its refresh does not shift the
            // entries not yet visited. The bound check guards against the list shrinking by more
            // than one.
            for (int i = buffs.Count - 1; i >= 0; i--)
            {
                if (i < buffs.Count) buffs[i].Refresh(deltaTime);
            }
            if (isDead) return;
            if (isMoving && !HasStatus(Const.LOCK_MOVEMENT_STATUS))
            {
                // Distance per tick is the MoveSpeed total times deltaTime, for example 5 × 0.02 =
                // 0.1.
                Transform.Translate(moveDirection, stats.GetStatTotal(CharacterStatType.MoveSpeed) * deltaTime);
            }
            // A null face direction, or one with no horizontal part, keeps the current rotation.
            if (!HasStatus(Const.LOCK_ROTATION_STATUS) && GetFaceDirection() is Vector3 face && (face.x != 0f || face.z != 0f))
            {
                SetRotation(MathHelper.ConvertDirectionToQuaternionOXZ(face));
            }
        }

        protected virtual Vector3? GetFaceDirection()
        {
            return isMoving ? moveDirection : null;
        }

        public bool HasStatus(string status)
        {
            return statuses.TryGetValue(status, out var count) && count > 0;
        }

        /// <summary>
        /// Counts let overlapping sources share a status: two adds and one remove leave it set.
        /// </summary>
        public void AddStatusModifier(string status)
        {
            statuses[status] = (statuses.TryGetValue(status, out var count) ? count : 0) + 1;
        }

        public void RemoveStatusModifier(string status)
        {
            // Extra removes are ignored, so the count never drops below zero.
            if (statuses.TryGetValue(status, out var count) && count > 0) statuses[status] = count - 1;
        }

        public void AddStatModifiers(IEnumerable<CharacterStatModifier> modifiers)
        {
            stats.AddModifiers(modifiers);
            // Current HP is only clamped down to the new max. With 1100 HP and the max falling to
            // 1000, HP becomes 1000, while a higher max leaves HP unchanged.
            attributes.SetCurrentHp(Mathf.Min(attributes.CurrentHP, stats.GetStatTotal(CharacterStatType.HP)));
        }

        public void RemoveStatModifiers(IEnumerable<CharacterStatModifier> modifiers)
        {
            stats.RemoveModifiers(modifiers);
            attributes.SetCurrentHp(Mathf.Min(attributes.CurrentHP, stats.GetStatTotal(CharacterStatType.HP)));
        }

        public void AddBuff(ArenaBuff buff)
        {
            // A new timed buff first ends any earlier buff with the same id. A new permanent buff
            // is simply added.
            var old = buff.IsPermanent ? null : buffs.Find(b => b.BuffId == buff.BuffId);
            if (old != null) RemoveBuff(old);
            buffs.Add(buff);
        }

        public void RemoveBuff(ArenaBuff buff)
        {
            // End runs only when the buff was still listed, so removing a buff twice ends it once.
            if (buffs.Remove(buff)) buff.End();
        }

        public void SetCastingSpell(IArenaSpell spell)
        {
            castingSpell = spell;
        }

        public void TriggerAnimator(string triggerName)
        {
            if (entityAnimator != null) entityAnimator.TriggerAnimator(triggerName);
        }

        public void SetFloatAnimator(string floatName, float value)
        {
            if (entityAnimator != null) entityAnimator.SetFloatAnimator(floatName, value);
        }

        public void SetRotation(Quaternion rotation)
        {
            Transform.SetRotation(rotation);
        }

        public float GetAttackDamage()
        {
            return stats.GetStatTotal(CharacterStatType.ATK);
        }

        public void SetObjectLayer(int layer)
        {
            gameObject.layer = layer;
            // When present, the collider's object, found through the detector, moves to the same
            // layer.
            var collider = entityCollider != null ? entityCollider.ColliderDetector?.GetCollider() : null;
            if (collider != null) collider.gameObject.layer = layer;
        }

        public bool CanTakeDamage()
        {
            return !isDead && !IsRemoved;
        }

        public float ReduceDamage(float inputDamage)
        {
            return inputDamage;
        }

        public void TakeDamage(TakeDamageData data)
        {
            if (!CanTakeDamage() || data.isMissed) return;
            // Virtual HP absorbs damage first: 50 virtual HP and 80 damage leave 0 virtual HP and
            // take 30 from HP.
            float absorbed = Mathf.Min(attributes.CurrentVirtualHP, data.damage);
            if (absorbed > 0f) attributes.SetCurrentVirtualHp(attributes.CurrentVirtualHP - absorbed);
            if (data.damage > absorbed) attributes.SetCurrentHp(attributes.CurrentHP - (data.damage - absorbed));
            // Listeners get the full damage, including the absorbed part.
            onUnitTakeDamage?.Invoke(this, data.damage);
            if (attributes.CurrentHP <= 0f) Die(data.from);
        }

        protected virtual void Die(IArenaEntity suspect)
        {
            if (isDead) return;
            isDead = true;
            isMoving = false;
            // Iterates over a copy because RemoveBuff changes the list.
            foreach (var buff in buffs.ToArray()) RemoveBuff(buff);
            if (entityCollider != null) entityCollider.SetColliderActive(false);
            TriggerAnimator("die");
            ClientRpcDie();
            onUnitDie?.Invoke(suspect, this);
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.CharacterDie,
                new CharacterDieData(suspect, this));
        }

        [ObserversRpc]
        private void ClientRpcDie()
        {
            isDead = true;
            ActiveHeadUI(false);
        }

        public bool IsDead()
        {
            return isDead;
        }

        public Task<bool> IsDeadAsync()
        {
            // Returns an already completed task wrapping the current flag.
            return Task.FromResult(isDead);
        }

        public void ActiveHeadUI(bool value)
        {
            if (headUI != null) headUI.Active(value);
        }
    }
}
