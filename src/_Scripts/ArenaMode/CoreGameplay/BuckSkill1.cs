/*
 * Casts a self-buff: whatever direction or target is given, the owner becomes the target, and when
 * the cast reaches its trigger frame the configured buff is applied to the owner. The server then
 * sends its UTC time in seconds to observers. Each observer looks up the buff's duration and
 * reports the remaining and total seconds through onSelfBuffDurationUpdate.
 */
using System;
using ArenaMode;
using Cysharp.Threading.Tasks;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class BuckSkill1 : HeroActiveSpell
    {
        public event Action<float, float> onSelfBuffDurationUpdate;
        

        protected BuckSkill1Data buckSkill1Data;

        protected override void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
            selectedTarget = SpellOwner;
        }

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            // Cast to the skill-specific data before the base load runs; a data object of another
            // type leaves this null.
            buckSkill1Data = spellData as BuckSkill1Data;
            base.LoadSpellData(spellData);
        }

        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            // Read again after the base applies synced data, so the typed reference matches the
            // new spell data.
            buckSkill1Data = spellData as BuckSkill1Data;
        }

        protected override void TriggerCast()
        {
            ApplyEffect();
            base.TriggerCast();
        }
        
        

        private void ApplyEffect()
        {
            RaiseTakeBuffEvent(new TakeBuffData(SpellOwner, SpellOwner, buckSkill1Data.buffEffectId, null));

            if (IsServer)
            {
                ClientRpcRaiseApplySelfBuff(TimeUtil.ToTimestampSeconds(DateTime.UtcNow));
            }
        }

        [ObserversRpc]
        private void ClientRpcRaiseApplySelfBuff(long serverTime)
        {
            var buffData = AContentProvider.Instance.GetBuffData(buckSkill1Data.buffEffectId);
            if (buffData == null)
                return;
            var buffDuration = buffData.Duration;
            // Clock difference in whole seconds. With a 5000 ms buff and a 1 s offset, the
            // listener receives 4 and 5.
            long timeOffset = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - serverTime;
            
            onSelfBuffDurationUpdate?.Invoke((buffDuration - timeOffset * 1000) / 1000f , buffDuration / 1000f);
        }
    }
}
