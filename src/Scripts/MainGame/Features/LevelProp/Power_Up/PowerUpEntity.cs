/*
 * Makes a collectible power-up. After it is given its data, it registers with the game controller
 * and activates. When a trigger touches it, it hands itself to the touching actor's
 * PowerUpCollector, but only if that actor is also a living ArenaCharacter. SetCollected marks it
 * so that later touches are ignored.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class PowerUpEntity : ArenaEntity
    {
        private bool isCollected;

        public IPowerUpEntityData PowerUpData { get; private set; }

        public override void Awake()
        {
            base.Awake();
            var detector = entityCollider != null ? entityCollider.ColliderDetector : null;
            // Subscribes once in Awake, so touches are heard only if the entity has a collider
            // with a detector.
            if (detector != null) detector.onTriggerEnter += OnTouch;
        }

        public void InitializePowerUpEntity(IPowerUpEntityData data)
        {
            PowerUpData = data;
            AGameController.Instance.AddEntityToManager(this);
            SetActivated(true);
        }

        public void SetCollected()
        {
            isCollected = true;
        }

        private void OnTouch(Collider other, IEntityColliderDetector detector)
        {
            if (isCollected || IsRemoved || !IsActivated || PowerUpData == null) return;
            // Only colliders that carry a detector count; the actor that detector resolves must
            // hold both components checked below.
            if (!other.TryGetComponent(out IEntityColliderDetector otherDetector)) return;
            var actor = otherDetector.GetActor();
            if (actor.TryGetComponent(out PowerUpCollector collector) && actor.TryGetComponent(out ArenaCharacter character)
                && !character.IsDead())
            {
                collector.CollectPowerUp(this);
            }
        }
    }
}
