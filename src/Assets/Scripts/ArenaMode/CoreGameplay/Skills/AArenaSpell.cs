using System;
using System.Collections.Generic;
using System.Linq;
using Core.Gameplay.Spell;
using FishNet.Connection;
using FishNet.Object;
using Helper.Math;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class AArenaSpell : NetworkBehaviour, IArenaSpell
    {
        private const float PathStep = 0.1f;
        private const float BodyHeight = 100f;

        protected IArenaSpellData spellData;
        protected IArenaCharacter spellOwner;
        protected Vector3 selectedDirection;
        protected IArenaEntity selectedTarget;
        protected Vector3 selectedPosition;

        private ISpellIndicator indicator;
        private bool castMovementLocked, castRotationLocked, channelMovementLocked, channelRotationLocked;

        public IArenaSpellData SpellData => spellData;
        public IArenaCharacter SpellOwner => spellOwner;
        public event Action<int> onChangeState;

        public abstract int CurrentState { get; }
        public abstract int CurrentCoolDown { get; }
        public abstract int CurrentChannelTime { get; }

        public abstract void Refresh(float delta);
        public abstract bool CanCast();
        public abstract bool CanCancel();
        public abstract int GetCooldown();
        public abstract void SetCooldown(int cooldown);
        public abstract void SetState(int state);

        public override void OnStartClient()
        {
            base.OnStartClient();
            if (!IsServer) ServerRpcSyncData(LocalConnection);
        }

        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcSyncData(NetworkConnection connection)
        {
            TargetRpcSyncData(connection, GetSyncData());
        }

        [TargetRpc]
        private void TargetRpcSyncData(NetworkConnection connection, BaseArenaSpellSyncData data)
        {
            ApplySyncSpellData(data);
        }

        [ObserversRpc]
        private void ClientRpcSyncData(BaseArenaSpellSyncData data)
        {
            if (!IsServer) ApplySyncSpellData(data);
        }

        private BaseArenaSpellSyncData GetSyncData()
        {
            return new BaseArenaSpellSyncData { spellDataId = spellData?.ID, owner = spellOwner as NetworkBehaviour };
        }

        protected virtual void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            spellData = AContentProvider.Instance.GetSpellData(data.spellDataId);
            DoSetSpellOwner(data.owner as IArenaCharacter);
        }

        public void SetSpellOwner(IArenaCharacter character)
        {
            DoSetSpellOwner(character);
        }

        protected virtual void DoSetSpellOwner(IArenaCharacter character)
        {
            spellOwner = character;
        }

        public virtual void LoadSpellData(IArenaSpellData spellData)
        {
            this.spellData = spellData;
            if (IsServer) ClientRpcSyncData(GetSyncData());
        }

        public virtual void LoadAdditionalData(IEnumerable<KeyValuePairData> additionalData)
        {
        }

        public virtual void SetActive(bool value)
        {
        }

        public virtual void Execute(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
            ProcessExecuteData(inputDirection, inputTarget);
        }

        protected virtual void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
            selectedDirection = inputDirection.sqrMagnitude == 0 ? SpellOwner.Transform.FaceDirection : inputDirection;
            selectedTarget = inputTarget;
        }

        public virtual void ChangeState(int nextState)
        {
            SetState(nextState);
        }

        protected void RaiseStateChanged(int state)
        {
            onChangeState?.Invoke(state);
        }

        public virtual void LateRefresh(float lateDelta)
        {
        }

        public virtual void Interrupt()
        {
            CheckAndUnlockCastMovement();
            CheckAndUnlockCastRotation();
            CheckAndUnlockChannelMovement();
            CheckAndUnlockChannelRotation();
            SpellOwner.SetCastingSpell(null);
            ChangeState((int)BaseSpellState.Cooldown);
        }

        public ISpellIndicator GetIndicator()
        {
            if (indicator == null && !string.IsNullOrEmpty(spellData?.IndicatorId))
            {
                var data = AContentProvider.Instance.GetIndicatorData(spellData.IndicatorId);
                indicator = AGameController.Instance.CreateSpellIndicator(data.IndicatorPath);
                if (indicator is Component component && spellOwner is Component owner)
                {
                    component.transform.SetParent(owner.transform, false);
                }
                indicator?.Hide();
            }
            return indicator;
        }

        public virtual bool ValidateTarget(IArenaEntity entity)
        {
            return entity != null && entity != SpellOwner && entity is not IStaticMapProp && !entity.IsRemoved
                   && entity is IArenaAttackableEntity attackable && attackable.CanTakeDamage();
        }

        protected IArenaEntity FindNearestEntity()
        {
            var position = SpellOwner.Transform.Position;
            var range = SpellData.CastRange;
            return AGameController.Instance.FindNearestEntity(position, entity => entity is IArenaAttackableEntity attackable
                && attackable.CanTakeDamage() && ValidateTarget(entity) && (entity.Transform.Position - position).sqrMagnitude <= range * range);
        }

        protected IEnumerable<IArenaEntity> OverlapsSphere(Vector3 center, float radius)
        {
            return AGameController.Instance.FilterEntity(entity =>
                Vector3.Distance(entity.Transform.Position, center) <= radius + GetRadius(entity)).ToList();
        }

        protected Vector3 ValidatePosition(Vector3 from, Vector3 to, float radius)
        {
            var props = AGameController.Instance.FilterEntity(entity => entity is IStaticMapProp { PreventBulletGoThrough: true }).ToList();
            var result = from;
            var steps = Mathf.CeilToInt(Vector3.Distance(from, to) / PathStep);
            for (int i = 1; i <= steps; i++)
            {
                var point = Vector3.MoveTowards(from, to, PathStep * i);
                var body = new Bounds(point, new Vector3(radius * 2f, BodyHeight, radius * 2f));
                if (props.Any(prop => prop.EntityCollider != null && prop.EntityCollider.ColliderDetector?.GetCollider() is { enabled: true } collider
                    && collider.bounds.Intersects(body)))
                {
                    break;
                }
                result = point;
            }
            return result;
        }

        private static float GetRadius(IArenaEntity entity)
        {
            return entity.EntityCollider != null ? entity.EntityCollider.GetBoundaryRadius() : 0f;
        }

        protected Vector3 GetProjectileOffsetPosition(Vector3 direction, Vector3 offset)
        {
            return MathHelper.ConvertDirectionToQuaternionOXZ(direction) * offset;
        }

        protected void RaiseTakeDamageEvent(TakeDamageData data)
        {
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityTakeDamage, data);
        }

        protected void RaiseTakeBuffEvent(TakeBuffData data)
        {
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityTakeBuff, data);
        }

        protected void RaiseShowVfx(ShowVfxData data)
        {
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.ShowVfx, data);
        }

        protected void CheckAndLockCastMovement() => Lock(ref castMovementLocked, SpellData.LockCastMovement, Const.LOCK_MOVEMENT_STATUS);
        protected void CheckAndLockCastRotation() => Lock(ref castRotationLocked, SpellData.LockCastRotation, Const.LOCK_ROTATION_STATUS);
        protected void CheckAndLockChannelMovement() => Lock(ref channelMovementLocked, SpellData.LockChannelMovement, Const.LOCK_MOVEMENT_STATUS);
        protected void CheckAndLockChannelRotation() => Lock(ref channelRotationLocked, SpellData.LockChannelRotation, Const.LOCK_ROTATION_STATUS);
        protected void CheckAndUnlockCastMovement() => Unlock(ref castMovementLocked, Const.LOCK_MOVEMENT_STATUS);
        protected void CheckAndUnlockCastRotation() => Unlock(ref castRotationLocked, Const.LOCK_ROTATION_STATUS);
        protected void CheckAndUnlockChannelMovement() => Unlock(ref channelMovementLocked, Const.LOCK_MOVEMENT_STATUS);
        protected void CheckAndUnlockChannelRotation() => Unlock(ref channelRotationLocked, Const.LOCK_ROTATION_STATUS);

        private void Lock(ref bool locked, bool wanted, string status)
        {
            if (!wanted || locked) return;
            locked = true;
            SpellOwner.AddStatusModifier(status);
        }

        private void Unlock(ref bool locked, string status)
        {
            if (!locked) return;
            locked = false;
            SpellOwner.RemoveStatusModifier(status);
        }
    }
}
