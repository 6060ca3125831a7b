/*
 * Each Refresh gathers the living characters whose position lies within the box collider's
 * top-down footprint. It then posts one damage event per victim, sized to clear all of its health.
 */
using System.Linq;
using Helper.Math;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    // An area of the level (its box collider, seen from above) that kills every character inside it, itself as the suspect.
    [RequireComponent(typeof(BoxCollider))]
    public class DeadZoneEntity : ArenaEntity
    {
        public override void Awake()
        {
            base.Awake();
            if (entityTransform == null) entityTransform = gameObject.AddComponent<EntityTransform>();
        }

        public override void Refresh(float deltaTime)
        {
            Bounds area = GetComponent<BoxCollider>().bounds;
            // The victims are listed in full before any event is posted.
            var victims = AGameController.Instance.FilterEntity(entity => entity is IArenaCharacter character
                && !character.IsDead() && MathHelper.IsInsideOXZ(area, entity.Transform.Position)).ToList();

            foreach (IArenaCharacter victim in victims)
            {
                // For a victim at 80 HP with 20 virtual HP, the event carries 100 damage.
                float lethalDamage = victim.Attributes.CurrentHP + victim.Attributes.CurrentVirtualHP;
                CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityTakeDamage,
                    new TakeDamageData(this, victim, lethalDamage, false, false));
            }
        }
    }
}
