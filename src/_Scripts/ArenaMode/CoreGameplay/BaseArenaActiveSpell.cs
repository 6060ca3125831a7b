/*
 * Runs an active spell through a timed cycle of states. Execute records the cooldown, marks the
 * spell as the owner's casting spell and enters Casting. Refresh is called each tick with delta in
 * seconds and advances millisecond timers for the current state. Finishing a cast or a channel
 * releases the owner and enters Cooldown, which counts down back to Ready. ChangeState runs setup
 * for the new state before passing it to the base class. Cooldown, state, remaining cooldown and
 * channel time are FishNet SyncVars that carry the server's values to clients, while the cast
 * timing fields stay local.
 */
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class BaseArenaActiveSpell : AArenaSpell
    {
        public override int CurrentState => currentState;
        public override int CurrentCoolDown => currentCooldown;
        public override int CurrentChannelTime => currentChannelTime;

        /// <summary>
        /// Elapsed cast time in milliseconds, kept local rather than synced; it is reset to 0 on
        /// entering Casting and clamped to castDuration.
        /// </summary>
        protected int currentCastTime;
        protected int castDuration;

        /// <summary>
        /// Millisecond mark within the cast at which TriggerCast fires; castFrameTriggered makes
        /// sure it fires at most once per cast.
        /// </summary>
        protected int castTriggerFrame;
        protected bool castFrameTriggered;

        protected int channelDuration;

        /// <summary>
        /// Full cooldown length in milliseconds after the cooldown-rate stat is applied; only the
        /// server recomputes it, and clients read the synced value.
        /// </summary>
        [SyncVar] public int cooldown;
        [SyncVar] public int currentState;
        [SyncVar] public int currentCooldown;
        [SyncVar] public int currentChannelTime;

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            base.LoadSpellData(spellData);
            // A freshly loaded spell starts Ready, the only state in which CanCast returns true.
            this.ChangeState((int)BaseSpellState.Ready);
        }

        public override bool CanCancel()
        {
            return SpellData.AbleToCancelWhileExecuting && CurrentState == (int)BaseSpellState.Casting;
        }

        public override void Execute(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
            base.Execute(inputDirection, inputTarget);
            // On the server this refreshes the synced cooldown value at the start of the cast.
            GetCooldown();
            SpellOwner.SetCastingSpell(this);
            this.ChangeState((int)BaseSpellState.Casting);
        }

        /// <summary>
        /// Setup for the target state runs before the base class receives the new state; Ready,
        /// Idle and any other value get no setup here.
        /// </summary>
        public override void ChangeState(int nextState)
        {
            switch ((BaseSpellState)nextState)
            {
                case BaseSpellState.Casting:
                    ChangeToCasting();
                    break;
                case BaseSpellState.Channeling:
                    ChangeToChanneling();
                    break;
                case BaseSpellState.Cooldown:
                    ChangeToCooldown();
                    break;
                default:
                    break;
            }

            base.ChangeState(nextState);
        }
        

        /// <summary>
        /// Ready has no case, so a ready spell does nothing each tick until Execute is called.
        /// </summary>
        public override void Refresh(float delta)
        {
            switch ((BaseSpellState)CurrentState)
            {
                case BaseSpellState.Idle:
                    IdleUpdate(delta);
                    break;
                case BaseSpellState.Casting:
                    CastingUpdate(delta);
                    break;
                case BaseSpellState.Channeling:
                    ChannelingUpdate(delta);
                    break;
                case BaseSpellState.Cooldown:
                    CoolDownUpdate(delta);
                    break;
                default:
                    break;
            }
        }

        protected virtual void IdleUpdate(float delta)
        {
        }
        

        protected virtual void CastingUpdate(float delta)
        {
            // Converts delta seconds to milliseconds and truncates to int. Clamping lets the
            // equality check below match exactly: at 490 ms with delta 0.016 the sum is 506, which
            // clamps to 500, and the cast finishes.
            currentCastTime = (int)Mathf.Min(currentCastTime + delta * 1000f, castDuration);

            // This runs before the finish check, so when castTriggerFrame equals castDuration the
            // trigger still fires on the final tick. A trigger frame of 0 fires on the first tick,
            // and one above castDuration never fires.
            if (currentCastTime >= castTriggerFrame && !castFrameTriggered)
            {
                TriggerCast();
                castFrameTriggered = true;
            }

            if (currentCastTime == this.castDuration)
            {
                FinishCast();
            }
        }

        protected virtual void ChannelingUpdate(float delta)
        {
            // Same clamp-then-compare pattern as casting, so FinishChannel runs on the tick where
            // the timer reaches channelDuration.
            currentChannelTime = (int)Mathf.Min(CurrentChannelTime + delta * 1000f, channelDuration);

            if (CurrentChannelTime == this.channelDuration)
            {
                FinishChannel();
            }
        }

        protected virtual void FinishCast()
        {
            CheckAndUnlockCastMovement();
            CheckAndUnlockCastRotation();
            // Releases the owner so it no longer holds this spell as its casting spell; the cast
            // then goes straight to Cooldown with no channel phase.
            SpellOwner.SetCastingSpell(null);
            this.ChangeState((int)BaseSpellState.Cooldown);
        }

        protected virtual void FinishChannel()
        {
            PlayFinishChannelAnimation();
            CheckAndUnlockChannelMovement();
            CheckAndUnlockChannelRotation();
            SpellOwner.SetCastingSpell(null);
            this.ChangeState((int)BaseSpellState.Cooldown);
        }

        protected virtual void TriggerCast()
        {
            PlayFinishCastAnimation();
        }

        protected virtual void CoolDownUpdate(float delta)
        {
            // Counts down in milliseconds and floors at 0 so the zero check below can match. For
            // example, 10 ms left with delta 0.016 gives 0, and the spell returns to Ready.
            SetCooldown((int)Mathf.Max(CurrentCoolDown - delta * 1000f, 0));
            if (CurrentCoolDown == 0)
            {
                ChangeState((int)BaseSpellState.Ready);
            }
        }

        protected virtual void ChangeToCasting()
        {
            this.castDuration = SpellData.CastDuration;
            this.castTriggerFrame = SpellData.CastTriggerFrame;
            this.castFrameTriggered = false;
            this.currentCastTime = 0;
            CheckAndLockCastMovement();
            CheckAndLockCastRotation();
            this.PlayCastAnimation();
        }

        /// <summary>
        /// Channeling is entered only through ChangeState with the Channeling value. It resets the
        /// channel timer and locks movement and rotation, which FinishChannel unlocks.
        /// </summary>
        protected virtual void ChangeToChanneling()
        {
            this.channelDuration = SpellData.ChannelDuration;
            this.currentChannelTime = 0;
            CheckAndLockChannelMovement();
            CheckAndLockChannelRotation();
            this.PlayChannelAnimation();
        }

        /// <summary>
        /// Each animation helper skips the owner's animator when the data has no trigger name.
        /// </summary>
        protected virtual void PlayChannelAnimation()
        {
            if (string.IsNullOrEmpty(SpellData.ChannelAnimation))
                return;
            SpellOwner.TriggerAnimator(SpellData.ChannelAnimation);
        }

        protected virtual void PlayFinishChannelAnimation()
        {
            if (string.IsNullOrEmpty(SpellData.FinishChannelAnimation))
                return;
            SpellOwner.TriggerAnimator(SpellData.FinishChannelAnimation);
        }

        protected virtual void PlayCastAnimation()
        {
            if (string.IsNullOrEmpty(SpellData.CastAnimation))
                return;
            SpellOwner.TriggerAnimator(SpellData.CastAnimation);
        }

        protected virtual void PlayFinishCastAnimation()
        {
            if (string.IsNullOrEmpty(SpellData.FinishCastAnimation))
                return;
            SpellOwner.TriggerAnimator(SpellData.FinishCastAnimation);
        }

        protected virtual void ChangeToCooldown()
        {
            // Recomputes the cooldown on the server and starts the countdown from it.
            SetCooldown(GetCooldown());
        }

        public override bool CanCast()
        {
            return this.CurrentState == (int)BaseSpellState.Ready;
        }

        /// <summary>
        /// Divides the data cooldown by the owner's SkillCdRate stat, so a rate of 1.25 turns 10000
        /// ms into 8000 ms, truncated to int.
        /// </summary>
        public override int GetCooldown()
        {
            if (IsServer)
            {
                float cdRate = SpellOwner.Stats.GetStatTotal(CharacterStatType.SkillCdRate);
                cooldown = (int)(SpellData.Cooldown / cdRate);
            }

            return cooldown;
        }

        public override void SetCooldown(int cooldown)
        {
            this.currentCooldown = cooldown;
        }

        /// <summary>
        /// Stores the state and fires the state-changed event locally. On the server, an observers
        /// RPC also fires the event on clients, whose currentState arrives through the SyncVar.
        /// </summary>
        public override void SetState(int state)
        {
            currentState = state;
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
        /// Entities that are not attackable are ignored, as are attackable ones that refuse damage.
        /// The reduced damage is floored at 0 before the event is raised.
        /// </summary>
        protected virtual void ApplyDamage(float inputDamage, IArenaEntity entity)
        {
            if (entity is IArenaAttackableEntity attackableEntity)
            {
                if (!attackableEntity.CanTakeDamage())
                {
                    return;
                }

                RaiseTakeDamageEvent(new TakeDamageData(SpellOwner, entity,
                    Mathf.Max(0, attackableEntity.ReduceDamage(inputDamage)), false, false));
            }
        }
    }
}
