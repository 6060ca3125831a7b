/*
 * Implements an accelerating charge. FinishCast unlocks movement and rotation and moves straight
 * into Channeling without the base behaviour. Entering channeling puts the owner on the dash
 * layer, resets the speed scale and subscribes to the owner's trigger hits. Each channel update
 * raises the speed scale toward its maximum and moves the owner along its facing direction.
 * Hitting a static map prop knocks the owner back and ends the channel, while hitting a valid
 * target deals damage. FinishChannel restores the Character layer and unsubscribes the hit
 * handler.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class BufenoSkill3 : HeroActiveSpell
    {
        protected BufenoSkill3Data bufenoSkill3Data;
        
        /// <summary>
        /// This is the speed multiplier in thousandths of base move speed, and it is reset to 0 at
        /// the start of every channel.
        /// </summary>
        private int currentSpeedScale;

        protected override void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
        }

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            bufenoSkill3Data = spellData as BufenoSkill3Data;
            base.LoadSpellData(spellData);
        }

        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            bufenoSkill3Data = spellData as BufenoSkill3Data;
        }

        protected override void FinishCast()
        {
            CheckAndUnlockCastMovement();
            CheckAndUnlockCastRotation();
            ChangeState(ActiveSpellState.Channeling);
        }

        protected override void ChangeToChanneling()
        {
            SpellOwner.SetObjectLayer(bufenoSkill3Data.dashingLayer.LayerIndex);
            currentSpeedScale = 0;
            base.ChangeToChanneling();
            // This subscription is undone only in FinishChannel. Any other path out of channeling
            // would leave OnTriggerHit attached, and later dashes would then stack handlers.
            SpellOwner.EntityCollider.ColliderDetector.onTriggerEnter += OnTriggerHit;
        }

        protected override void ChannelingUpdate(float delta)
        {
            base.ChannelingUpdate(delta);
            // The result is truncated to an int and capped at maxSpeedScale. For example, with
            // speedAccelerate 50 and delta 0.02, the scale rises by 1000 per update.
            currentSpeedScale = (int)Mathf.Min(currentSpeedScale +  bufenoSkill3Data.speedAccelerate * delta * 1000, bufenoSkill3Data.maxSpeedScale);
            // Speed uses the base MoveSpeed rather than the total, so buffs to move speed do not
            // change dash speed. A scale of 1500 gives 1.5 times base speed.
            var speed = SpellOwner.Stats.GetStatBaseValue(CharacterStatType.MoveSpeed) * currentSpeedScale / 1000f;
            SpellOwner.Transform.MoveDirection(SpellOwner.Transform.FaceDirection, speed);
        }

        protected override void FinishChannel()
        {
            SpellOwner.SetObjectLayer(LayerMask.NameToLayer("Character"));
            base.FinishChannel();
            SpellOwner.EntityCollider.ColliderDetector.onTriggerEnter -= OnTriggerHit;
        }

        private void OnTriggerHit(Collider collider, IEntityColliderDetector collisionDetector)
        {
            if (!collider.TryGetComponent(out IEntityColliderDetector detector)) return;
            
            if (!detector.GetActor().TryGetComponent(out IArenaEntity entity)) return;
            
            // Static props are checked before ValidateTarget, so a wall stops the dash whatever
            // the targeting rules say.
            if (entity is IStaticMapProp)
            {
                RaiseTakeBuffEvent(new TakeBuffData(SpellOwner, SpellOwner, bufenoSkill3Data.selfKnockbackBuffId, Vector3.Normalize(SpellOwner.Transform.Position - entity.Transform.Position)));
                // This ends the channel from inside the trigger callback, and the callback itself
                // is unsubscribed as part of that.
                FinishChannel();
                return;
            }
            if (!ValidateTarget(entity)) return;
            
            ApplyEffect(entity);
        }

        private void ApplyEffect(IArenaEntity entity)
        {
            // DamageScale is a percentage of total ATK. With FlatDamage 100, ATK 200 and
            // DamageScale 150, the damage is 100 + 200 × 1.5 = 400.
            var damage = SpellData.FlatDamage + SpellOwner.Stats.GetStatTotal(CharacterStatType.ATK) * (SpellData.DamageScale / 100f);
            ApplyDamage(damage, entity);
        }
    }
}
