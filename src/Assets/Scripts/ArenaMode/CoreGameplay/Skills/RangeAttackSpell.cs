using System;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Helper.Math;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    /// <summary>
    /// Normal attack that fires projectiles from a clip that refills one bullet at a time.
    /// </summary>
    public abstract class RangeAttackSpell : BaseArenaNormalAttackSpell
    {
        public event Action<int, int> onBulletChanged;

        protected RangeAttackSpellData rangeAttackData;
        [SyncVar] public int currentBullet;
        protected float currentReloadTime;

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            rangeAttackData = spellData as RangeAttackSpellData;
            base.LoadSpellData(spellData);
            // Loading the data fills the clip to maxBullet.
            SetBullet(rangeAttackData.maxBullet);
        }

        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            rangeAttackData = spellData as RangeAttackSpellData;
        }

        public override void SetActive(bool value)
        {
            base.SetActive(value);
            if (SpellOwner is Component owner && owner.TryGetComponent(out CharacterBulletBarHandler bulletBar))
            {
                bulletBar.ShowBulletBar(value, this);
                // Re-sends the current count so the bar that was just shown starts with a value.
                SetBullet(currentBullet);
            }
        }

        public override bool CanCast()
        {
            return base.CanCast() && currentBullet > 0;
        }

        public override void Refresh(float delta)
        {
            // Reload runs only below max, one bullet per reloadDuration ms. At 60 fps about 16 ms
            // is added per frame, and any overshoot is dropped when the timer resets to 0.
            if (currentBullet < rangeAttackData.maxBullet)
            {
                currentReloadTime += delta * 1000f;
                if (currentReloadTime >= rangeAttackData.reloadDuration)
                {
                    currentReloadTime = 0;
                    SetBullet(currentBullet + 1);
                }
            }
            base.Refresh(delta);
        }

        protected override void CooldownUpdate(float delta)
        {
            // Cooldown pauses while the clip is empty; CanCast also refuses then.
            if (currentBullet > 0)
            {
                base.CooldownUpdate(delta);
            }
        }

        protected override void TriggerCast()
        {
            base.TriggerCast();
            var data = AContentProvider.Instance.GetProjectileData(rangeAttackData.projectileId);
            var rotation = MathHelper.ConvertDirectionToQuaternionOXZ(selectedDirection);
            var position = SpellOwner.Transform.Position + GetProjectileOffsetPosition(selectedDirection, rangeAttackData.projectileOffset);
            var projectile = AGameController.Instance.CreateProjectile(data.EntityLogicController, position, rotation);
            // If no projectile is created, no bullet is consumed.
            if (projectile == null) return;
            projectile.LoadProjectileData(data);
            // The hit handler is attached before the projectile is activated, so its first contact
            // is caught.
            projectile.EntityCollider.ColliderDetector.onTriggerEnter += (collider, detector) => OnProjectileHit(projectile, collider);
            projectile.Initialize(position, rotation);
            AGameController.Instance.AddEntityToManager(projectile);
            projectile.SetActivated(true);
            // Consumption goes through a virtual call so subclasses can skip it.
            ConsumeBullet();
        }

        protected virtual void ConsumeBullet()
        {
            SetBullet(currentBullet - 1);
        }

        private void OnProjectileHit(IArenaProjectile projectile, Collider collider)
        {
            // Hits after the projectile is removed are ignored.
            if (projectile.IsRemoved || !collider.TryGetComponent(out IEntityColliderDetector detector)) return;
            if (!detector.GetActor().TryGetComponent(out IArenaEntity entity) || !ValidateTarget(entity)) return;
            ApplyEffect(entity, projectile);
        }

        protected abstract void ApplyEffect(IArenaEntity entity, IArenaProjectile projectile);

        protected TakeDamageData DoApplyDamageEffect(IArenaEntity entity)
        {
            if (entity is not IArenaAttackableEntity attackable || !attackable.CanTakeDamage()) return null;
            bool isMissed = CalculateMiss(rangeAttackData.missRate);
            // A miss never crits and deals 0 damage.
            bool isCrit = !isMissed && CalculateCrit(rangeAttackData.critRate);
            // critDamageScale is a percent: 150 gives 1.5 times the attack damage.
            float damage = isMissed ? 0f : GetAttackDamage() * (isCrit ? rangeAttackData.critDamageScale / 100f : 1f);
            return new TakeDamageData(SpellOwner, entity, Mathf.Max(0, attackable.ReduceDamage(damage)), isCrit, isMissed);
        }

        protected void SetBullet(int value)
        {
            // Only the server broadcasts; onBulletChanged listeners are notified through the RPC.
            currentBullet = value;
            if (IsServer)
            {
                ClientRpcBulletChanged(value, rangeAttackData.maxBullet);
            }
        }

        [ObserversRpc]
        private void ClientRpcBulletChanged(int value, int maxValue)
        {
            currentBullet = value;
            onBulletChanged?.Invoke(value, maxValue);
        }
    }
}
