/*
 * A buff skill for LyHero. At the trigger point it switches the hero's normal attack to enhanced
 * and adds attack speed, attack and move speed modifiers. The higher AtkSpeed also shortens the
 * normal attack's cast and cooldown. The spell then stays Channeling until FinishChannel removes
 * the modifiers, turns off the enhancement and enters ChannelingEnd. Normal-attack kills lower
 * currentChannelTime, which lengthens the buff, up to maxBonusDuration in total. The server sends
 * the start and each extension to observers.
 */
using System;
using System.Collections.Generic;
using Core.Gameplay.Spell;
using ArenaMode.CoreGameplay.Character;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class LySkill3 : HeroActiveSpell
    {
        protected LySkill3Data lySkill3Data;

        /// <summary>
        /// Built once per data load and reused, so RemoveStatModifiers gets the same instances that
        /// AddStatModifiers got. Clearing it first keeps a reload from doubling the bonuses.
        /// </summary>
        private List<CharacterStatModifier> modifiers = new List<CharacterStatModifier>();
        
        private LyHero lyHero;

        public event System.Action<float, float> onSelfBuffDurationUpdate;

        /// <summary>
        /// Milliseconds of extension granted by kills during the current buff; reset at both start
        /// and end.
        /// </summary>
        protected int addedBonusTime;
        
        public override void LoadSpellData(IArenaSpellData spellData)
        {
            lySkill3Data = spellData as LySkill3Data;
            modifiers.Clear();
            modifiers.Add(new CharacterStatModifier()
            {
                stat = CharacterStatType.AtkSpeed,
                flatBonus = lySkill3Data.bonusAttackSpeed
            });
            modifiers.Add(new CharacterStatModifier()
            {
                stat = CharacterStatType.ATK,
                flatBonus = lySkill3Data.bonusAttackFlatDamage,
                percentBonus = lySkill3Data.bonusAttackPercentDamage
            });
            modifiers.Add(new CharacterStatModifier()
            {
                stat = CharacterStatType.MoveSpeed,
                percentBonus = lySkill3Data.bonusMoveSpeedPercent
            });
            base.LoadSpellData(spellData);
        }
        
        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            lySkill3Data = spellData as LySkill3Data;
        }

        /// <summary>
        /// The kill callback is assigned with '=', replacing any earlier handler, and only when the
        /// owner is a LyHero.
        /// </summary>
        protected override void DoSetSpellOwner(IArenaCharacter character)
        {
            base.DoSetSpellOwner(character);
            if(character != null)
            {
                lyHero = character as LyHero;
                if(lyHero)
                {
                    lyHero.onNormalAttackSpellKill = OnNormalAttackKill;
                }
            }
        }

        protected override void TriggerCast()
        {
            base.TriggerCast();
            ApplyEffect(true);
        }

        protected override void FinishCast()
        {
            CheckAndUnlockCastMovement();
            CheckAndUnlockCastRotation();
            SpellOwner.SetCastingSpell(null);
            ChangeState((int)BaseSpellState.Channeling);
        }

        /// <summary>
        /// Does its own ending instead of calling base.FinishChannel: animation, unlocks, buff
        /// removal, then ChannelingEnd.
        /// </summary>
        protected override void FinishChannel()
        {
            PlayFinishChannelAnimation();
            CheckAndUnlockChannelMovement();
            CheckAndUnlockChannelRotation();
            ApplyEffect(false);
            ChangeState((int)BaseSpellState.ChannelingEnd);
        }

        /// <summary>
        /// Casts the hero's normal attack to LyAttackSpell to toggle enhancement together with the
        /// stat bonuses.
        /// </summary>
        private void ApplyEffect(bool value)
        {
            addedBonusTime = 0;
            ((lyHero.GetNormalAttackSpell()) as LyAttackSpell).SetEnhanced(value);
            if(value)
            {
                lyHero.AddStatModifiers(modifiers);
                if(IsServer)
                {
                    ClientRpcRaiseApplySelfBuff(TimeUtil.ToTimestampSeconds(DateTime.UtcNow));
                }
            }
            else
            {
                lyHero.RemoveStatModifiers(modifiers);
            }
        }
        
        [ObserversRpc]
        private void ClientRpcRaiseApplySelfBuff(long serverTime)
        {
            int maxDuration = SpellData.ChannelDuration;
            long elapsed = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - serverTime;
            onSelfBuffDurationUpdate?.Invoke((maxDuration - elapsed * 1000) / 1000f, maxDuration / 1000f);
        }

        /// <summary>
        /// Example: with killBonusDuration 1000 and maxBonusDuration 2500, kills add 1000, 1000,
        /// then only 500; later kills return at once. currentChannelTime is lowered by the added
        /// amount, floored at 0.
        /// </summary>
        private void OnNormalAttackKill()
        {
            if(addedBonusTime == lySkill3Data.maxBonusDuration) return;
            int lastBonusTime = addedBonusTime;
            addedBonusTime = Mathf.Min(lySkill3Data.maxBonusDuration, addedBonusTime + lySkill3Data.killBonusDuration);
            Debug.Log($"before reduce channel time: {currentChannelTime}");
            currentChannelTime = Mathf.Max(0, currentChannelTime - (addedBonusTime - lastBonusTime));
            Debug.Log($"reduced channel time: {currentChannelTime}");
            if(IsServer)
            {
                ClientRpcUpdateSelfBuff(currentChannelTime, TimeUtil.ToTimestampSeconds(System.DateTime.UtcNow));
            }
        }

        /// <summary>
        /// Remaining time is ChannelDuration minus currentChannelTime, less elapsed seconds.
        /// Example: 8000 and 3000 with 0 elapsed reports 5 of 8 seconds.
        /// </summary>
        [ObserversRpc]
        private void ClientRpcUpdateSelfBuff(int currentChannelTime, long serverTime)
        {
            int current = SpellData.ChannelDuration - currentChannelTime;
            long elapsed = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - serverTime;
            onSelfBuffDurationUpdate?.Invoke((current - elapsed * 1000) / 1000f, SpellData.ChannelDuration / 1000f);
        }
    }
}
