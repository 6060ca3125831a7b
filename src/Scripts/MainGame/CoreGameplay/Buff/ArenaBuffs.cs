/*
 * Timed buffs on an ArenaCharacter. Apply checks the target, converts the duration from
 * milliseconds, parents the buff object under the target and registers it. The character then
 * calls Refresh each tick until time runs out, and RemoveBuff ends the buff. Subclasses hook
 * OnBegin, OnRefresh and OnEnd to add a shield, push the target, deal damage over time or add stat
 * modifiers.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class ArenaBuff : MonoBehaviour, IArenaBuff
    {
        protected IArenaBuffData buffData;
        protected TakeBuffData takeBuffData;
        protected ArenaCharacter target;
        private float remainTime;

        public string BuffId => buffData.ID;
        /// <summary>
        /// A negative Duration never expires. A Duration of 0 gives one refresh of zero length,
        /// after which the buff is removed.
        /// </summary>
        public bool IsPermanent => buffData.Duration < 0;

        public void Apply(IArenaBuffData buffData, TakeBuffData takeBuffData)
        {
            target = takeBuffData.target as ArenaCharacter;
            if (buffData == null || target == null || target.IsDead())
            {
                Destroy(gameObject);
                return;
            }
            this.buffData = buffData;
            this.takeBuffData = takeBuffData;
            remainTime = buffData.Duration / 1000f;
            transform.SetParent(target.transform, false);
            // Registering can first end an older buff with the same id. OnBegin runs afterwards,
            // once this buff is in the list.
            target.AddBuff(this);
            OnBegin();
        }

        public void Refresh(float deltaTime)
        {
            // The tick is clamped to the time left: with 0.05 s left and a 0.1 s frame, OnRefresh
            // gets 0.05.
            OnRefresh(IsPermanent ? deltaTime : Mathf.Min(deltaTime, remainTime));
            if (IsPermanent) return;
            remainTime -= deltaTime;
            if (remainTime <= 0f) target.RemoveBuff(this);
        }

        public void End()
        {
            OnEnd();
            Destroy(gameObject);
        }

        protected virtual void OnBegin()
        {
        }

        protected virtual void OnRefresh(float deltaTime)
        {
        }

        protected virtual void OnEnd()
        {
        }
    }

    public class ShieldBuff : ArenaBuff
    {
        private float shield;

        protected override void OnBegin()
        {
            // The shield is a percentage of total HP: 1000 HP and a Value of 20 give 200 extra
            // virtual HP.
            shield = target.Stats.GetStatTotal(CharacterStatType.HP) * buffData.Value / 100f;
            target.Attributes.SetCurrentVirtualHp(target.Attributes.CurrentVirtualHP + shield);
            target.onUnitTakeDamage += OnTakeDamage;
        }

        private void OnTakeDamage(IArenaAttackableEntity entity, float damage)
        {
            // Tracks the full hit, matching TakeDamage spending virtual HP first: after 150
            // damage, a 200 shield has 50 left.
            shield = Mathf.Max(0f, shield - damage);
        }

        protected override void OnEnd()
        {
            target.onUnitTakeDamage -= OnTakeDamage;
            // Only the unspent part is taken back from virtual HP.
            if (shield > 0f) target.Attributes.SetCurrentVirtualHp(target.Attributes.CurrentVirtualHP - shield);
        }
    }

    public class KnockbackBuff : ArenaBuff
    {
        private Vector3 direction;
        private float speed;

        protected override void OnBegin()
        {
            direction = takeBuffData.direction ?? Vector3.zero;
            direction.y = 0f;
            // Value is a distance spread over Duration ms: Value 3 and Duration 500 give 6 per
            // second. Max(1, …) avoids division by zero.
            speed = buffData.Value * 1000f / Mathf.Max(1, buffData.Duration);
            target.AddStatusModifier(Const.LOCK_MOVEMENT_STATUS);
        }

        protected override void OnRefresh(float deltaTime)
        {
            target.Transform.Translate(direction, speed * deltaTime);
        }

        protected override void OnEnd()
        {
            target.RemoveStatusModifier(Const.LOCK_MOVEMENT_STATUS);
        }
    }

    public class BurnBuff : ArenaBuff
    {
        protected override void OnRefresh(float deltaTime)
        {
            // Value is damage per second, scaled by the clamped tick, so a Value of 40 over a 3 s
            // buff totals 120.
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityTakeDamage,
                new TakeDamageData(takeBuffData.source, target, target.ReduceDamage(buffData.Value * deltaTime), false, false));
        }
    }

    public class StatBonusBuff : ArenaBuff
    {
        protected override void OnBegin()
        {
            if (buffData.StatModifiers != null) target.AddStatModifiers(buffData.StatModifiers);
        }

        protected override void OnEnd()
        {
            if (buffData.StatModifiers != null) target.RemoveStatModifiers(buffData.StatModifiers);
        }
    }
}
