/*
 * Runs a normal attack as a state machine that Refresh advances once per frame. Execute picks a
 * direction and target and enters Casting. CastingUpdate advances a millisecond cast clock, fires
 * TriggerCast once at the trigger point and calls FinishCast at the end. FinishCast enters
 * Cooldown, and CooldownUpdate counts down to Idle, where CanCast allows the next attack. Cast
 * length, trigger point and cooldown are all divided by the owner's AtkSpeed total, so a faster
 * owner attacks sooner. SetState on the server also raises the state-changed event on observers
 * through an RPC.
 */
using System;
using ArenaMode.CoreGameplay.Map;
using Core.Gameplay.Spell;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using ArenaMode.CoreGameplay.Character;
using Helper.Math;

namespace ArenaMode.CoreGameplay
{
    /// <summary>
    /// These int values are what currentState holds and what Refresh, CanCast and CanCancel compare
    /// against; Refresh has no update for Channeling in this class.
    /// </summary>
    public enum NormalAttackSpellState
    {
        Idle = 101,
        Casting = 102,
        Cooldown = 104,
        Channeling = 105
    }
    
    // spell logic
    public class BaseArenaNormalAttackSpell : AArenaSpell
    {
        /// <summary>
        /// Elapsed cast time in milliseconds, clamped to castDuration by CastingUpdate.
        /// </summary>
        protected int currentCastTime;
        protected int castDuration;
        protected int castTriggerFrame;
        /// <summary>
        /// Makes TriggerCast run only once per cast; ChangeToCasting clears it.
        /// </summary>
        protected bool castFrameTriggered;
        [SyncVar] public int cooldown;
        [SyncVar] public int currentState;
        [SyncVar] public int currentCooldown;

        public override int CurrentState => currentState;

        public override int CurrentCoolDown => currentCooldown;

        public override int CurrentChannelTime { get; }

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            base.LoadSpellData(spellData);
            // Loading data puts the spell back in Idle, so CanCast is true right away.
            ChangeState((int)NormalAttackSpellState.Idle);
        }

        public override void Execute(Vector3 selectedDirection, IArenaEntity selectedTarget = null)
        {
            base.Execute(selectedDirection, selectedTarget);
            // The owner keeps this as its casting spell until FinishCast clears it.
            SpellOwner.SetCastingSpell(this);
            ChangeState((int)NormalAttackSpellState.Casting);
        }

        /// <summary>
        /// A zero direction means no aim was given, so the spell auto-aims at the nearest entity
        /// or, if there is none, along the owner's facing. For example, owner at (0,0,0) and target
        /// at (3,0,4) gives direction (0.6,0,0.8). A non-zero direction keeps the passed target,
        /// even null. The y component is cleared afterwards so the aim stays on the ground plane.
        /// </summary>
        protected override void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
            if(inputDirection.sqrMagnitude == 0)
            {
                inputTarget = FindNearestEntity();
                if(inputTarget == null)
                {
                    inputDirection = SpellOwner.Transform.FaceDirection;
                }
                else
                {
                    inputDirection = Vector3.Normalize(inputTarget.Transform.Position - SpellOwner.Transform.Position);
                }
            }
            selectedDirection = inputDirection;
            selectedTarget = inputTarget;
            selectedDirection.y = 0;
        }

        public override void Interrupt()
        {
            // ChangeToCooldown here only recomputes currentCooldown; this method does not change
            // the state itself.
            base.Interrupt();
            CheckAndUnlockCastMovement();
            CheckAndUnlockCastRotation();
            ChangeToCooldown();
        }

        /// <summary>
        /// Also writes the synced cooldown field. Example: SpellData.Cooldown 1000 with AtkSpeed
        /// 1.25 gives 800 ms; the int cast drops any fraction.
        /// </summary>
        public override int GetCooldown()
        {
            float atkPace = SpellOwner.Stats.GetStatTotal(CharacterStatType.AtkSpeed);
            cooldown = (int)(SpellData.Cooldown / atkPace);
            return cooldown;
        }

        public override bool CanCast()
        {
            return CurrentState == (int)NormalAttackSpellState.Idle;
        }

        public override bool CanCancel()
        {
            return CurrentState == (int)NormalAttackSpellState.Casting;
        }
        
        /// <summary>
        /// Runs the entry step for the new state before base.ChangeState, so cast timings or the
        /// cooldown are already set when the state is recorded. Idle and Channeling have no entry
        /// step.
        /// </summary>
        public override void ChangeState(int nextState)
        {
            switch ((NormalAttackSpellState)nextState)
            {
                case NormalAttackSpellState.Casting:
                    ChangeToCasting();
                    break;
                case NormalAttackSpellState.Cooldown:
                    ChangeToCooldown();
                    break;
                case NormalAttackSpellState.Idle:
                    break;
            }
            base.ChangeState(nextState);
        }
        
        /// <summary>
        /// Example: CastDuration 500 and CastTriggerFrame 200 with AtkSpeed 2 give 250 and 100 ms.
        /// The timers are reset last, so the cast clock starts at zero.
        /// </summary>
        protected virtual void ChangeToCasting()
        {
            float atkPace = SpellOwner.Stats.GetStatTotal(CharacterStatType.AtkSpeed);
            castDuration = (int)(SpellData.CastDuration / atkPace);
            castTriggerFrame = (int)(SpellData.CastTriggerFrame / atkPace);
            FaceToTarget();
            CheckAndLockCastMovement();
            CheckAndLockCastRotation();
            PlayCastAnimation();
            castFrameTriggered = false;
            currentCastTime = 0;
            
        }

        /// <summary>
        /// Snaps the rotation to selectedDirection at once, then asks the hero to keep facing the
        /// target, or the direction if there is no target, for the duration given in the call.
        /// </summary>
        protected virtual void FaceToTarget()
        {
            spellOwner.SetRotation(MathHelper.ConvertDirectionToQuaternionOXZ(selectedDirection));
            if (selectedTarget != null)
            {
                (spellOwner as IArenaHero).FaceToEntityForAWhile(selectedTarget, 1);
            }
            else
            {
                (spellOwner as IArenaHero).FaceToDirectionForAWhile(selectedDirection, 1);
            }
        }
        
        protected virtual void PlayCastAnimation()
        {
            if (string.IsNullOrEmpty(SpellData.CastAnimation))
            {
                return;
            }
            float atkPace = SpellOwner.Stats.GetStatTotal(CharacterStatType.AtkSpeed);
            // Sets the animator float "<animation>_speed" to AtkSpeed, so the animation speeds up
            // along with the shortened cast.
            SpellOwner.SetFloatAnimator(SpellData.CastAnimation + "_speed", atkPace);
            SpellOwner.TriggerAnimator(SpellData.CastAnimation);
        }
        
        protected virtual void ChangeToCooldown()
        {
            SetCooldown(GetCooldown());
        }

        /// <summary>
        /// The updates multiply delta by 1000, so all timers here are in milliseconds.
        /// </summary>
        public override void Refresh(float delta)
        {
            switch ((NormalAttackSpellState)CurrentState)
            {
                case NormalAttackSpellState.Idle:
                    IdleUpdate(delta);
                    break;
                case NormalAttackSpellState.Casting:
                    CastingUpdate(delta);
                    break;
                case NormalAttackSpellState.Cooldown:

                    CooldownUpdate(delta);
                    break;
                case NormalAttackSpellState.Channeling:
                    break;
            }
        }

        protected virtual void IdleUpdate(float delta)
        {
            
        }

        protected virtual void CastingUpdate(float delta)
        {
            // Example: with castDuration 250, castTriggerFrame 100 and delta 0.016, the clock goes
            // 16, 32, and so on, and reaches 112 on the seventh frame, which triggers the cast.
            // The clamp lets the equality test below become true.
            currentCastTime = (int)(Mathf.Min(currentCastTime + delta * 1000, castDuration));
            if (currentCastTime >= castTriggerFrame && !castFrameTriggered)
            {
                TriggerCast();
                castFrameTriggered = true;
            }
            if (currentCastTime == castDuration)
            {
                FinishCast();
            }
            
        }
        
        /// <summary>
        /// Entering Cooldown recomputes the cooldown from the current AtkSpeed.
        /// </summary>
        protected virtual void FinishCast()
        {
            SpellOwner.SetCastingSpell(null);
            CheckAndUnlockCastMovement();
            CheckAndUnlockCastRotation();
            ChangeState((int)NormalAttackSpellState.Cooldown);
        }
        
        /// <summary>
        /// Subclasses override this to add their effect at the trigger point.
        /// </summary>
        protected virtual void TriggerCast()
        {
            PlayFinishCastAnimation();
            
        }

        protected virtual void PlayFinishCastAnimation()
        {
            if (string.IsNullOrEmpty(SpellData.FinishCastAnimation))
            {
                return;
            }
            float atkPace = SpellOwner.Stats.GetStatTotal(CharacterStatType.AtkSpeed);
            SpellOwner.SetFloatAnimator(SpellData.FinishCastAnimation + "_speed", atkPace);
            SpellOwner.TriggerAnimator(SpellData.FinishCastAnimation);
        }
        
        protected virtual void CooldownUpdate(float delta)
        {
            // The clamp at 0 lets the equality test below end the cooldown. Example: 800 ms at 16
            // ms per frame reaches 0 after 50 frames.
            SetCooldown((int)Mathf.Max((currentCooldown - delta * 1000), 0));
            if (CurrentCoolDown == 0)
            {
                ChangeState((int)NormalAttackSpellState.Idle);
            }
        }

        /// <summary>
        /// Sets the synced field and raises the event locally; on the server, observers also raise
        /// the event with the same value.
        /// </summary>
        public override void SetState(int state)
        {
            this.currentState = state;
            RaiseStateChanged(state);
            if (IsServer)
            {
                ClientRpcSetState(state);
            }
        }

        [ObserversRpc]
        private void ClientRpcSetState(int state)
        {
            RaiseStateChanged(state);
        }

        
        /// <summary>
        /// The parameter shadows the cooldown field; only currentCooldown is written.
        /// </summary>
        public override void SetCooldown(int cooldown)
        {
            this.currentCooldown = cooldown;
        }
        
        /// <summary>
        /// True when a random draw between 0 and 1 falls below rate, so a rate of 0.25 misses about
        /// a quarter of the time.
        /// </summary>
        protected bool CalculateMiss(float rate)
        {
            return MathHelper.Random(0f, 1f) < rate;
        }

        protected bool CalculateCrit(float critRate)
        {
            return MathHelper.Random(0f, 1f) < critRate;
        }

        /// <summary>
        /// Null is never valid, and static map props are always valid without the base checks.
        /// </summary>
        public override bool ValidateTarget(IArenaEntity entity)
        {
            if (entity == null) return false;
            if (entity is IStaticMapProp) return true;
            return base.ValidateTarget(entity);
        }

        /// <summary>
        /// Virtual so subclasses can change the damage source.
        /// </summary>
        protected virtual float GetAttackDamage()
        {
            return SpellOwner.GetAttackDamage();
        }
    }
}
