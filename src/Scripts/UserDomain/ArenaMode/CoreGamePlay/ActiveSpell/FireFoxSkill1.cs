/*
 * Implements a dash that drops burning trail projectiles along its path. The aim falls back to the
 * facing direction when no input is given. BeginDash clamps the end point with ValidatePosition
 * and turns the dash distance into a channel duration. Each channel update moves the owner and
 * spawns a trail every distancePerTrail of travel. Trails collect the entities standing in them
 * into hitEntities. LateRefresh burns the collected entities every applyBuffTick seconds and then
 * clears the lists, so anyone still inside is collected again. While the spell is active,
 * character-death events remove dead victims from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class FireFoxSkill1 : HeroActiveSpell
    {
        protected FoxSkill1Data foxSkill1Data;
        /// <summary>
        /// This maps each live trail to the selection captured when it spawned. Entries are added
        /// in CreateTrail and removed when the trail dies.
        /// </summary>
        protected Dictionary<IArenaProjectile, SpellExecuteData> trailDatas = new Dictionary<IArenaProjectile, SpellExecuteData>();
        
        /// <summary>
        /// hitCollider stops repeated trigger-stay calls from the same collider within one burn
        /// tick. It is cleared together with hitEntities.
        /// </summary>
        private readonly List<Collider> hitCollider = new List<Collider>();
        private readonly List<IArenaEntity> hitEntities = new List<IArenaEntity>();

        /// <summary>
        /// This is the number of seconds between burn applications.
        /// </summary>
        private float applyBuffTick = 0.05f;
        /// <summary>
        /// This accumulates dashSpeed × delta and is capped at distancePerTrail, so the equality
        /// check in DashUpdate can trigger.
        /// </summary>
        private int dashDistanceInterval;
        private float currentBuffTick;

        public override void SetActive(bool value)
        {
            base.SetActive(value);
            // Registration here is paired with removal on deactivation, so toggling keeps a single
            // listener.
            if (value)
            {
                CoreGamePlayEventManager.coreGameplayEventDispatcher.RegisterListener(CoreGameplayEventID.CharacterDie,
                    OnCharacterDie);
            }
            else
            {
                CoreGamePlayEventManager.coreGameplayEventDispatcher.RemoveListener(CoreGameplayEventID.CharacterDie,
                    OnCharacterDie);
            }
        }

        protected override void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
            if (inputDirection.sqrMagnitude == 0) inputDirection = SpellOwner.Transform.FaceDirection;
            selectedDirection = inputDirection;
        }

        protected override void FinishCast()
        {
            // The cast phase switches straight to channeling, so no base FinishCast work runs.
            ChangeState(ActiveSpellState.Channeling);
        }

        protected override void ChangeToChanneling()
        {
            hitEntities.Clear();
            BeginDash();
            // The base ChangeToChanneling is not called, so the channel timer reset, the locks and
            // the animation are all done here.
            currentChannelTime = 0;
            CheckAndLockChannelMovement();
            CheckAndLockChannelRotation();
            PlayChannelAnimation();
        }

        protected void BeginDash()
        {
            SpellOwner.SetObjectLayer(foxSkill1Data.dashLayer.LayerIndex);
            SpellOwner.StopMovement();
            SpellOwner.SetRotation(Helper.Math.MathHelper.ConvertDirectionToQuaternionOXZ(selectedDirection));
            var endPosition = SpellOwner.Transform.Position + selectedDirection.normalized * foxSkill1Data.CastRange;
            // The dash end point is pulled in by ValidatePosition using the owner's collider
            // radius, so the dash can be shorter than CastRange.
            var destination = ValidatePosition(SpellOwner.Transform.Position, endPosition,
                SpellOwner.EntityCollider.GetBoundaryRadius());
            dashDistanceInterval = 0;
            var distance = (destination - SpellOwner.Transform.Position).magnitude;
            // The channel duration is in milliseconds, with dashSpeed / 1000 treated as units per
            // second. For example, 5 units at dashSpeed 10000 gives 5 × 1000 / 10 = 500 ms.
            channelDuration =  (int)(distance * 1000f / (foxSkill1Data.dashSpeed / 1000f));
        }

        protected override void ChannelingUpdate(float delta)
        {
            base.ChannelingUpdate(delta);
            DashUpdate(delta);
        }

        protected override async void FinishChannel()
        {
            // The state leaves Channeling before the await, so no further channel updates move the
            // owner during the delay.
            ChangeState(ActiveSpellState.Finishing);
            FinishDash();
            PlayFinishChannelAnimation();
            // For 100 ms the finishing animation plays while movement and rotation stay locked,
            // and the owner still counts as casting.
            await UniTask.Delay(100);
            CheckAndUnlockChannelMovement();
            CheckAndUnlockChannelRotation();
            SpellOwner.SetCastingSpell(null);
        }

        protected virtual void FinishDash()
        {
            SpellOwner.SetObjectLayer(LayerMask.NameToLayer("Character"));
        }

        #region Trail

        private void DashUpdate(float delta)
        {
            SpellOwner.Transform.MoveDirection(selectedDirection.normalized, foxSkill1Data.dashSpeed / 1000f);
            // For example, dashSpeed 10000 and delta 0.02 add 200 per update; with
            // distancePerTrail 1000, a trail spawns every fifth update. Overshoot past the cap is
            // dropped.
            dashDistanceInterval = (int)Mathf.Min(dashDistanceInterval + foxSkill1Data.dashSpeed * delta, foxSkill1Data.distancePerTrail);
            if (dashDistanceInterval == foxSkill1Data.distancePerTrail)
            {
                dashDistanceInterval = 0;
                CreateTrail(new SpellExecuteData()
                {
                    selectedDirection = this.selectedDirection,
                    selectedTarget = this.selectedTarget
                });
            }
        }

        protected void CreateTrail(SpellExecuteData spellExecuteData)
        {
            var position = SpellOwner.Transform.Position;
            var data = AContentProvider.Instance.GetProjectileData(foxSkill1Data.trailProjectileID);
            var projectile =
                AGameController.Instance.CreateProjectile(data.EntityLogicController, position, Quaternion.identity);
            // If creation fails, nothing is subscribed and nothing is recorded in trailDatas.
            if (projectile == null) return;
            projectile.LoadProjectileData(data);
            // The handlers are attached before Initialize and activation, so the first death or
            // trigger event is caught.
            projectile.onDie += OnProjectileDie;
            projectile.EntityCollider.ColliderDetector.onTriggerStay += OnTrailTriggerStay;
            projectile.EntityCollider.ColliderDetector.onTriggerExit += OnTrailTriggerExit;
            projectile.Initialize(position, Quaternion.identity);
            projectile.SetCurrentLifeTime(foxSkill1Data.trailLifeTime);
            AGameController.Instance.AddEntityToManager(projectile);
            projectile.SetActivated(true);
            // Dictionary.Add throws if the same projectile instance is already a key.
            trailDatas.Add(projectile, spellExecuteData);
        }

        private void OnProjectileDie(IArenaProjectile projectile)
        {
            trailDatas.Remove(projectile);
        }

        #endregion

        #region Buff

        public override void LateRefresh(float lateDelta)
        {
            base.LateRefresh(lateDelta);
            ApplyBuffHitEntities(lateDelta);
        }

        private void ApplyBuffHitEntities(float lateDelta)
        {
            // The tick reset to 0 discards any overshoot. With lateDelta 0.02, burns land every
            // third late update, at 0.06 s.
            currentBuffTick += lateDelta;
            if (currentBuffTick >= applyBuffTick)
            {
                if (hitEntities.Count > 0)
                {
                    // Null entries are skipped rather than removed, and the clear that follows
                    // drops them anyway.
                    for (var i = hitEntities.Count - 1; i >= 0; i--)
                    {
                        if (hitEntities[i] != null)
                        {
                            RaiseTakeBuffEvent(new TakeBuffData(SpellOwner, hitEntities[i], foxSkill1Data.burnBuffID, null));
                        }
                    }

                    // Clearing both lists lets trigger-stay collect entities that are still inside
                    // again, so each burn tick re-checks who is standing in a trail.
                    hitEntities.Clear();
                    hitCollider.Clear();
                }

                currentBuffTick = 0;
            }
        }

        private void OnTrailTriggerStay(Collider collider, IEntityColliderDetector collisionDetector)
        {
            // The collider is recorded before the component checks, so colliders without an entity
            // are also ignored for the rest of the tick.
            if (hitCollider.Contains(collider)) return;
            hitCollider.Add(collider);

            if (!collider.TryGetComponent(out IEntityColliderDetector detector)) return;
            
            if (!detector.GetActor().TryGetComponent(out IArenaEntity entity)) return;
            
            // An entity with several colliders, or standing in several trails, is only burned once
            // per tick.
            if (hitEntities.Contains(entity)) return;

            if (!ValidateTarget(entity)) return;

            hitEntities.Add(entity);
        }

        private void OnTrailTriggerExit(Collider collider, IEntityColliderDetector collisionDetector)
        {
            hitCollider.Remove(collider);
            
            if (!collider.TryGetComponent(out IEntityColliderDetector detector)) return;
            
            if (!detector.GetActor().TryGetComponent(out IArenaEntity entity)) return;

            // Because exit also checks ValidateTarget, an entity that stopped being valid stays
            // listed until the next tick clears it.
            if (!ValidateTarget(entity)) return;
            
            hitEntities.Remove(entity);
        }

        private void OnCharacterDie(object obj)
        {
            var data = (CharacterDieData)obj;
            // A victim that is not an ArenaEntity casts to null, so no entity is removed for it.
            hitEntities.Remove(data.victim as ArenaEntity);
        }

        #endregion

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            // The same `as` cast as before: a mismatched data type leaves foxSkill1Data null.
            foxSkill1Data = spellData as FoxSkill1Data;
            base.LoadSpellData(spellData);
        }

        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            foxSkill1Data = spellData as FoxSkill1Data;
        }
    }
}
