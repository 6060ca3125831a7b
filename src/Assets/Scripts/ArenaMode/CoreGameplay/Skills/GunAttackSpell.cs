/*
 * Extends a ranged attack with a muzzle effect and a hit effect whose ids come from key/value
 * data. TriggerCast shows the muzzle effect at the owner. Each projectile hit applies damage and
 * reports it. Unless the hit missed, the hit effect is shown and the projectile removed, except on
 * static map props that don't block bullets, where the projectile keeps going.
 */
using System.Collections.Generic;
using Core.Gameplay.Spell;
using ArenaMode.CoreGameplay.Map;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class GunAttackSpell : RangeAttackSpell
    {
        protected const string HIT_VFX_ID_KEY = "hit_vfx_id";
        protected const string MUZZLE_VFX_ID_KEY = "muzzle_vfx_id";

        protected string hitVfxId;
        protected string muzzleVfxId;
        
        
        /// <summary>
        /// Unknown keys are ignored, and a repeated key overwrites the earlier value. The base load
        /// runs before the null check.
        /// </summary>
        public override void LoadAdditionalData(IEnumerable<KeyValuePairData> additionalData)
        {
            base.LoadAdditionalData(additionalData);
            if (additionalData == null) return;
            foreach (KeyValuePairData data in additionalData)
            {
                switch (data.key)
                {
                    case HIT_VFX_ID_KEY:
                        hitVfxId = data.value;
                        break;
                    case MUZZLE_VFX_ID_KEY:
                        muzzleVfxId = data.value;
                        break;
                }
            }
        }
        
        /// <summary>
        /// A miss returns before the effect and removal, so the projectile flies on. When no damage
        /// data comes back, the hit still shows the effect and removes the projectile.
        /// </summary>
        protected override void ApplyEffect(IArenaEntity entity, IArenaProjectile projectile)
        {
            
            TakeDamageData takeDamageData = DoApplyDamageEffect(entity);
            if (takeDamageData != null)
            {
                RaiseTakeDamageEvent(takeDamageData);
                if (takeDamageData.isMissed)
                {
                    return;
                }
            }
            
            if (entity is IStaticMapProp mapProp)
            {
                if (mapProp.PreventBulletGoThrough)
                {
                    RaiseShowVfx(new ShowVfxData(hitVfxId, projectile.Transform.Position, projectile.Transform.Rotation));
                    projectile.Remove();
                }
            }
            else
            {
                RaiseShowVfx(new ShowVfxData(hitVfxId, projectile.Transform.Position, projectile.Transform.Rotation));
                projectile.Remove();
            }
        }
        
        protected override void TriggerCast()
        {
            base.TriggerCast();
            RaiseShowVfx(new ShowVfxData(muzzleVfxId, SpellOwner.Transform.Position, SpellOwner.Transform.Rotation, spellOwner));
        }
    }
}
