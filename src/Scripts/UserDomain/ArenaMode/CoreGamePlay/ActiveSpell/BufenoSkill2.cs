/*
 * Gives the caster a shield buff and pushes back nearby targets when the cast fires. TriggerCast
 * runs the self buff first, then the area knockback, then the base cast step. On the server, the
 * self buff also sends the server's current time in seconds to observers. Each client compares
 * that time with its own clock to work out how much of the shield remains, and reports it through
 * onSelfBuffDurationUpdate.
 */
using System;
using System.Linq;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class BufenoSkill2 : BaseArenaActiveSpell
    {
        protected BufenoSkill2Data bufenoSkill2Data;

        public event Action<float, float> onSelfBuffDurationUpdate;

        protected override void ProcessExecuteData(Vector3 inputDirection, IArenaEntity inputTarget = null)
        {
        }

        public override void LoadSpellData(IArenaSpellData spellData)
        {
            // The `as` cast leaves bufenoSkill2Data null when the data is of another type, and
            // every later read of its fields would then throw.
            bufenoSkill2Data = spellData as BufenoSkill2Data;
            base.LoadSpellData(spellData);
        }

        protected override void ApplySyncSpellData(BaseArenaSpellSyncData data)
        {
            base.ApplySyncSpellData(data);
            // This must run after the base call, because the base call is what replaces spellData
            // with the synced data.
            bufenoSkill2Data = spellData as BufenoSkill2Data;
        }

        protected override void TriggerCast()
        {
            ApplySelfEffect();
            ApplyAoe(SpellOwner.Transform.Position);
            base.TriggerCast();
        }

        private void ApplySelfEffect()
        {
            RaiseTakeBuffEvent(new TakeBuffData(SpellOwner, SpellOwner, bufenoSkill2Data.shieldBuffId, null));

            if (base.IsServer)
            {
                ClientRpcRaiseApplySelfBuff(TimeUtil.ToTimestampSeconds(DateTime.UtcNow));
            }
        }

        [ObserversRpc]
        private void ClientRpcRaiseApplySelfBuff(long serverTime)
        {
            var buffData = AContentProvider.Instance.GetBuffData(bufenoSkill2Data.shieldBuffId);
            if (buffData == null) return;
            var totalDuration = buffData.Duration;
            // The offset is in whole seconds while buff durations are in milliseconds. For
            // example, Duration 3000 with a one-second offset reports 2.0 seconds remaining out of
            // 3.0.
            var offset = TimeUtil.ToTimestampSeconds(DateTime.UtcNow) - serverTime;
            onSelfBuffDurationUpdate?.Invoke((totalDuration - offset * 1000) / 1000f, totalDuration / 1000f);
        }

        private void ApplyAoe(Vector3 position)
        {
            // aoeRadius is stored in thousandths of a world unit, so 2500 becomes a 2.5-unit
            // sphere.
            var overlapEntities = OverlapsSphere(position, bufenoSkill2Data.aoeRadius / 1000f);
            if (overlapEntities == null) return;
            
            var listEntitiesInRange = overlapEntities.Where(entity => ValidateTarget(entity)).ToList();
            foreach (var entity in listEntitiesInRange)
            {
                // Each target is pushed along the owner-to-target direction. A target at exactly
                // the owner's position gets a zero direction.
                RaiseTakeBuffEvent(new TakeBuffData(SpellOwner, entity, bufenoSkill2Data.knockBackBuffId, Vector3.Normalize(entity.Transform.Position - SpellOwner.Transform.Position)));
            }     
        }
    }
}
