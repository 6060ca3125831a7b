/*
 * A shield skill. At the cast trigger point it adds a virtual-HP buffer equal to a percentage of
 * the owner's HP total and shows a shield effect. FinishCast then enters Channeling instead of
 * Cooldown. Damage, tracked through a subscription held while the spell is active, wears the
 * buffer down and ends the channel early when it reaches 0. FinishChannel takes back any unused
 * buffer and hides the effect. The server sends the buff start time to observers for a duration
 * display.
 */
using System;
using Core.Gameplay.Spell;
using ArenaMode.CoreGameplay.Map;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using ArenaMode.CoreGameplay.Character;

namespace ArenaMode.CoreGameplay
{
    public class LySkill2 : HeroActiveSpell
    {
        private LySkill2Data lySkill2Data;
        
        public event Action<float, float> onSelfBuffDurationUpdate;
        
        private float buffedVirtualHp;
        private IArenaVfxHandler shieldVfx;
        
        public override void LoadSpellData(IArenaSpellData spellData)
        {
            lySkill2Data = spellData as LySkill2Data;
            base.LoadSpellData(spellData);
        }
        
        /// <summary>
        /// Synced data replaces spellData, so the typed copy is taken again.
        /// </summary>
        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            lySkill2Data = spellData as LySkill2Data;
        }

        /// <summary>
        /// Left empty: this skill ignores direction and target input, and selectedDirection and
        /// selectedTarget keep their earlier values.
        /// </summary>
        protected override void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
        }
        
        public override void SetActive(bool value)
        {
            base.SetActive(value);
            if (value)
            {
                SpellOwner.onUnitTakeDamage += OnCharacterTakeDamage;
            }
            else
            {
                SpellOwner.onUnitTakeDamage -= OnCharacterTakeDamage;
            }
        }

        /// <summary>
        /// Counts how much of this shield's buffer has been used up, only while Casting or
        /// Channeling with buffer left. Example: a 300 buffer hit for 120 leaves 180; a later 250
        /// hit brings it to 0 and ends the channel.
        /// </summary>
        private void OnCharacterTakeDamage(IArenaAttackableEntity entity, float damage)
        {
            BaseSpellState state = (BaseSpellState)CurrentState;
            if (buffedVirtualHp > 0 && state is BaseSpellState.Casting or BaseSpellState.Channeling)
            {
                buffedVirtualHp = Mathf.Max(0, buffedVirtualHp - damage);
                if (buffedVirtualHp == 0)
                {
                    FinishChannel();
                }
            }
        }
        protected override void TriggerCast()
        {
            base.TriggerCast();
            ApplyEffect();
        }

        /// <summary>
        /// Unlike the base, the spell enters Channeling so the shield lasts for the channel.
        /// </summary>
        protected override void FinishCast()
        {
            CheckAndUnlockCastMovement();
            CheckAndUnlockCastRotation();
            SpellOwner.SetCastingSpell(null);
            ChangeState((int)BaseSpellState.Channeling);
        }

        protected override void FinishChannel()
        {
            base.FinishChannel();
            OnRemoveShield();
        }
        
        
        /// <summary>
        /// Removes only the unused buffer. Example: 180 left with the owner's virtual HP at 380
        /// sets it to 200.
        /// </summary>
        private void OnRemoveShield()
        {
            if (buffedVirtualHp > 0)
            {
                float currentVirtualHp = SpellOwner.Attributes.CurrentVirtualHP;
                SpellOwner.Attributes.SetCurrentVirtualHp(currentVirtualHp - buffedVirtualHp);
                buffedVirtualHp = 0;
            }
            // shieldVfx is only set by the show callback, so it is null-checked and hidden only
            // while still alive.
            if(shieldVfx != null && shieldVfx.CurrentLifeTime > 0)
            {
                shieldVfx.Hide();
            }
        }
        
        
        
        private void ApplyEffect()
        {
            ShowShieldVfx();
            DoAddShield();
        }

        private void ShowShieldVfx()
        {
            ShowVfxData showVfxData = new ShowVfxData(lySkill2Data.vfxShieldId, SpellOwner.Transform.Position,
                Quaternion.identity, spellOwner, vfxHandler =>
                {
                    shieldVfx = vfxHandler;
                });
            RaiseShowVfx(showVfxData);
        }


        /// <summary>
        /// Example: HP total 2000 with virtualHpPercent 15 gives a 300 buffer, added on top of any
        /// virtual HP already present.
        /// </summary>
        private void DoAddShield()
        {
            buffedVirtualHp = SpellOwner.Stats.GetStatTotal(CharacterStatType.HP) * lySkill2Data.virtualHpPercent / 100f;
            float currentVirtualHp = SpellOwner.Attributes.CurrentVirtualHP;
            SpellOwner.Attributes.SetCurrentVirtualHp(currentVirtualHp + buffedVirtualHp);
            if (IsServer)
            {
                ClientRpcRaiseApplySelfBuff(TimeUtil.ToTimestampSeconds(DateTime.UtcNow));
            }
        }
        
        
        /// <summary>
        /// Remaining seconds are the channel duration minus the whole seconds between the server
        /// timestamp and this machine's clock. Example: ChannelDuration 5000 and 1 s elapsed
        /// reports 4 of 5.
        /// </summary>
        [ObserversRpc]
        private void ClientRpcRaiseApplySelfBuff(long serverTime)
        {
            int maxDuration = SpellData.ChannelDuration;
            long elapsed = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - serverTime;
            onSelfBuffDurationUpdate?.Invoke((maxDuration - elapsed * 1000) / 1000f, maxDuration / 1000f);
        }
    }
}
