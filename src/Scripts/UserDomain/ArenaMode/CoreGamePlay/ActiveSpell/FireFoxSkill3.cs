/*
 * Implements a lobbed bomb. ProcessExecuteData resolves an aim point from the given target, the
 * nearest entity, or the input direction. Casting turns the owner toward that direction, and the
 * cast trigger launches the bomb with a snapshot of the selection. When a bomb projectile dies,
 * OnProjectileDie deals area damage and shows the explosion VFX at its position, then drops its
 * entry from bombExecuteDatas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class FireFoxSkill3 : HeroActiveSpell
    {
        protected FoxSkill3Data foxSkill3Data;
        protected Dictionary<IArenaProjectile, SpellExecuteData> bombExecuteDatas = new Dictionary<IArenaProjectile, SpellExecuteData>();

        protected override void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
            if (inputTarget == null)
            {
                // With no explicit target the nearest entity is used, which may itself be null.
                inputTarget = FindNearestEntity();
            }

            // The target decides the aim only when there is no direction input.
            if (inputDirection.sqrMagnitude == 0 && inputTarget != null)
            {
                var offset = inputTarget.Transform.Position - SpellOwner.Transform.Position;
                inputDirection = offset.normalized;
                // A target beyond cast range is clamped to the range along the same line. With
                // range 6 and a target 10 units away, the point lands 6 units out.
                if (offset.sqrMagnitude > Mathf.Pow(foxSkill3Data.CastRange, 2))
                {
                    selectedPosition = SpellOwner.Transform.Position + inputDirection.normalized * SpellData.CastRange;
                }
                else
                {
                    selectedPosition = inputTarget.Transform.Position;
                }
            }
            else
            { 
                if (inputDirection.sqrMagnitude == 0) inputDirection = SpellOwner.Transform.FaceDirection;
                // The input magnitude scales the distance. For example, a half-length direction
                // with range 6 aims 3 units ahead.
                selectedPosition = SpellOwner.Transform.Position + inputDirection.normalized * SpellData.CastRange * inputDirection.magnitude;
            }
            selectedDirection = inputDirection;
            // The aim point is flattened onto the ground plane.
            selectedPosition.y = 0;
        }

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            foxSkill3Data = spellData as FoxSkill3Data;
            base.LoadSpellData(spellData);
        }

        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            foxSkill3Data = spellData as FoxSkill3Data;
        }

        protected override void ChangeToCasting()
        {
            SpellOwner.SetRotation(Helper.Math.MathHelper.ConvertDirectionToQuaternionOXZ(selectedDirection));
            base.ChangeToCasting();
        }

        protected override void TriggerCast()
        {
            // The selection is copied at trigger time, so later aiming changes do not affect a
            // bomb already in flight.
            LaunchBomb(new SpellExecuteData()
            {
                selectedDirection = this.selectedDirection,
                selectedTarget = this.selectedTarget,
                selectPosition = this.selectedPosition
            });
            base.TriggerCast();
        }

        protected virtual void LaunchBomb(SpellExecuteData spellExecuteData)
        {
            var direction = spellExecuteData.selectedDirection.normalized;
            var offset = GetProjectileOffsetPosition(direction, foxSkill3Data.bombPositionOffset);
            var position = SpellOwner.Transform.Position + offset;
            var rotation = Helper.Math.MathHelper.ConvertDirectionToQuaternionOXZ(direction);

            var data = AContentProvider.Instance.GetProjectileData(foxSkill3Data.bombProjectileID);
            var projectile =
                AGameController.Instance.CreateProjectile(data.EntityLogicController, position, rotation);
            if (projectile == null) return;
            projectile.LoadProjectileData(data);
            projectile.onDie += OnProjectileDie;
            projectile.Initialize(position, rotation);
            var parabolaProjectile = projectile as ParabolaProjectile;
            // Only a ParabolaProjectile receives the aim point. Other projectile types launch
            // without it.
            parabolaProjectile?.SetTargetPosition(spellExecuteData.selectPosition);
            projectile.SetCurrentLifeTime(-1);
            projectile.SetCurrentSpeed(foxSkill3Data.bombSpeed);
            AGameController.Instance.AddEntityToManager(projectile);
            projectile.SetActivated(true);
            bombExecuteDatas.Add(projectile, spellExecuteData);
        }

        protected virtual void OnProjectileDie(IArenaProjectile projectile)
        {
            // The explosion happens whenever the bomb dies, whatever the cause of death.
            ApplyAoe(projectile.Transform.Position);
            ShowAoeVfx(projectile.Transform.Position);
            bombExecuteDatas.Remove(projectile);
        }

        private void ShowAoeVfx(Vector3 position)
        {
            RaiseShowVfx(new ShowVfxData(foxSkill3Data.bombBlowVfxId, position, Quaternion.identity));
        }

        protected virtual void ApplyAoe(Vector3 position)
        {
            var overlapEntities = OverlapsSphere(position,  foxSkill3Data.aoeRadius / 1000f);
            if (overlapEntities == null) return;
            
            var listEntitiesInRange = overlapEntities.Where(entity => ValidateTarget(entity)).ToList();
            // Damage is computed once per explosion. FlatDamage 100, ATK 200 and DamageScale 150
            // give 400 to each target.
            var damage = SpellData.FlatDamage + SpellOwner.Stats.GetStatTotal(CharacterStatType.ATK) * (SpellData.DamageScale / 100f);
            foreach (var entity in listEntitiesInRange)
            {
                ApplyDamage(damage, entity);
            }     
        }
    }
}
