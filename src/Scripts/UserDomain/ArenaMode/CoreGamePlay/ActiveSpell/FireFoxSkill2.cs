/*
 * Implements a burst around the caster. During casting, the area VFX shows once, when
 * currentCastTime reaches playAoeFrame. When the cast fires, the owner's movement and rotation are
 * locked, the owner gets the bonus buff, and each valid target in the radius takes damage and a
 * knockback. The locks are released in FinishCast, or in Interrupt if the cast frame had already
 * fired. On the server, the self buff also broadcasts the server time so that clients can report
 * the buff's remaining duration.
 */
using System;
using System.Linq;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class FireFoxSkill2 : BaseArenaActiveSpell
    {
        protected FoxSkill2Data foxSkill2Data;
        /// <summary>
        /// This flag stops the VFX from repeating within one cast. It is reset each time casting
        /// starts.
        /// </summary>
        private bool triggerShowAoe;
        
        public event Action<float, float> onSelfBuffDurationUpdate;

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            foxSkill2Data = spellData as FoxSkill2Data;
            base.LoadSpellData(spellData);
        }

        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            foxSkill2Data = spellData as FoxSkill2Data;
        }

        protected override void ChangeToCasting()
        {
            triggerShowAoe = false;
            base.ChangeToCasting();
        }

        protected override void CastingUpdate(float delta)
        {
            // playAoeFrame is compared directly with currentCastTime, so both must use the same
            // time unit.
            if (!triggerShowAoe && currentCastTime >= foxSkill2Data.playAoeFrame)
            {
                triggerShowAoe = true;
                ShowAoeVfx();
            }
            base.CastingUpdate(delta);
        }

        protected override void TriggerCast()
        {
            base.TriggerCast();
            // These locks are added only after the cast frame. Each must later be removed exactly
            // once, either by FinishCast or by Interrupt.
            SpellOwner.AddStatusModifier(Const.LOCK_MOVEMENT_STATUS);
            SpellOwner.AddStatusModifier(Const.LOCK_ROTATION_STATUS);

            ApplyEffectSelf();
            ApplyAoe();
        }

        protected virtual void ShowAoeVfx()
        {
            RaiseShowVfx(new ShowVfxData(foxSkill2Data.aoeVfxId, SpellOwner.Transform.Position, SpellOwner.Transform.Rotation));
        }

        protected override void FinishCast()
        {
            base.FinishCast();
            SpellOwner.RemoveStatusModifier(Const.LOCK_MOVEMENT_STATUS);
            SpellOwner.RemoveStatusModifier(Const.LOCK_ROTATION_STATUS);
        }

        public override void Interrupt()
        {
            // Interrupt removes the locks only when the cast frame has fired, since before that
            // they were never added. It skips the base Interrupt and goes straight to Finishing.
            if (CurrentState == ActiveSpellState.Casting && castFrameTriggered)
            {
                SpellOwner.RemoveStatusModifier(Const.LOCK_MOVEMENT_STATUS);
                SpellOwner.RemoveStatusModifier(Const.LOCK_ROTATION_STATUS);
            }
            ChangeState(ActiveSpellState.Finishing);
        }

        protected virtual void ApplyEffectSelf()
        {
            RaiseTakeBuffEvent(new TakeBuffData(SpellOwner, SpellOwner, foxSkill2Data.bonusBuffId, null));

            if (base.IsServer)
            {
                ClientRpcRaiseApplySelfBuff(TimeUtil.ToTimestampSeconds(DateTime.UtcNow));
            }
        }

        [ObserversRpc]
        private void ClientRpcRaiseApplySelfBuff(long serverTime)
        {
            var buffData = AContentProvider.Instance.GetBuffData(foxSkill2Data.bonusBuffId);
            if (buffData == null) return;
            var totalDuration = buffData.Duration;
            // As with the shield timer, a one-second clock offset on a 3000 ms buff reports 2.0
            // seconds remaining out of 3.0.
            var offset = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - serverTime;
            onSelfBuffDurationUpdate?.Invoke((totalDuration - offset * 1000) / 1000f, totalDuration / 1000f);
        }

        protected virtual void ApplyAoe()
        {
            var overlapEntities = OverlapsSphere(SpellOwner.Transform.Position,  foxSkill2Data.aoeRadius / 1000f);
            if (overlapEntities == null) return;
            
            var listEntitiesInRange = overlapEntities.Where(entity => ValidateTarget(entity)).ToList();
            // Damage is computed once and applied equally to every target. FlatDamage 100, ATK 200
            // and DamageScale 150 give 400.
            var damage = SpellData.FlatDamage + SpellOwner.Stats.GetStatTotal(CharacterStatType.ATK) * (SpellData.DamageScale / 100f);
            foreach (var entity in listEntitiesInRange)
            {
                ApplyDamage(damage, entity);
                // Knockback points from the owner to the target, so targets are pushed outward
                // from the caster.
                RaiseTakeBuffEvent(new TakeBuffData(spellOwner, entity, foxSkill2Data.knockbackBuffId, Vector3.Normalize(entity.Transform.Position - SpellOwner.Transform.Position)));
            }     
        }
    }
}
